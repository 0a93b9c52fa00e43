// Small replacement of Lidgren.Network: NetServer, a peer that accepts incoming connections.
namespace Lidgren.Network
{
    public class NetServer : NetPeer
    {
        public NetServer(NetPeerConfiguration config)
            : base(config)
        {
        }

        internal override bool AcceptsConnections
        {
            get { return true; }
        }
    }
}
