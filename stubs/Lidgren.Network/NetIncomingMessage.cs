// Small replacement of Lidgren.Network: a message handed out by NetPeer.ReadMessage.
using System.Net;

namespace Lidgren.Network
{
    public class NetIncomingMessage : NetBuffer
    {
        internal NetIncomingMessage(NetIncomingMessageType type, byte[] data, int offset, int count)
        {
            MessageType = type;
            Write(data, offset, count);
        }

        public NetIncomingMessageType MessageType { get; private set; }

        public NetConnection SenderConnection { get; internal set; }

        public IPEndPoint SenderEndPoint { get; internal set; }
    }
}
