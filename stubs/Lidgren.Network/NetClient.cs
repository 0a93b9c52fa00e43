// Small replacement of Lidgren.Network: NetClient, a peer with at most one connection, to the server.
using System.Net;

namespace Lidgren.Network
{
    public class NetClient : NetPeer
    {
        public NetClient(NetPeerConfiguration config)
            : base(config)
        {
        }

        public NetConnection ServerConnection
        {
            get { lock (sync) return connections.Count > 0 ? connections[0] : null; }
        }

        public NetConnectionStatus ConnectionStatus
        {
            get
            {
                var conn = ServerConnection;
                return conn == null ? NetConnectionStatus.Disconnected : conn.Status;
            }
        }

        public override NetConnection Connect(IPEndPoint remoteEndPoint)
        {
            if (ServerConnection != null)
            {
                LogWarning("Connect attempt failed; Already connected");
                return null;
            }
            return base.Connect(remoteEndPoint);
        }

        public void Disconnect(string byeMessage)
        {
            var conn = ServerConnection;
            if (conn == null)
            {
                LogWarning("Disconnect requested when not connected!");
                return;
            }
            conn.Disconnect(byeMessage);
        }

        /// <summary>
        /// When there is no server connection this returns FailedNotConnected without a warning;
        /// Lidgren's NetClient also logs a "no server connection" warning in that case.
        /// </summary>
        public NetSendResult SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method)
        {
            return SendMessage(msg, ServerConnection, method, 0);
        }
    }
}
