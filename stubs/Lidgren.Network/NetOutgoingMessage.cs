// Small replacement of Lidgren.Network: a message made by NetPeer.CreateMessage to be sent.
namespace Lidgren.Network
{
    public class NetOutgoingMessage : NetBuffer
    {
        internal NetOutgoingMessage()
        {
        }
    }
}
