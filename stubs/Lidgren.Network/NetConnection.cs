// Small replacement of Lidgren.Network: one connection of a NetPeer to a remote end point.
using System.Net;

namespace Lidgren.Network
{
    public class NetConnection
    {
        private const double HeartbeatInterval = 1.0;

        private readonly NetPeer peer;
        private volatile NetConnectionStatus status;
        internal double lastReceived;
        private double lastSent;
        private int handshakeAttempts;

        internal NetConnection(NetPeer peer, IPEndPoint remoteEndPoint)
        {
            this.peer = peer;
            RemoteEndPoint = remoteEndPoint;
            lastReceived = NetPeer.Now;
        }

        public IPEndPoint RemoteEndPoint { get; private set; }

        public NetConnectionStatus Status
        {
            get { return status; }
        }

        /// <summary>
        /// Removes the connection at once and queues a Disconnected status on the caller's thread;
        /// Lidgren's Disconnect first reports Disconnecting and finishes the disconnect later on
        /// its network thread.
        /// </summary>
        public void Disconnect(string byeMessage)
        {
            lock (peer.sync)
                Drop(byeMessage, true);
        }

        internal void SetStatus(NetConnectionStatus newStatus, string reason)
        {
            if (status == newStatus)
                return;
            status = newStatus;
            var b = new NetBuffer();
            b.Write((byte)newStatus);
            b.Write(reason);
            peer.Enqueue(NetIncomingMessageType.StatusChanged, this, b);
        }

        internal void Drop(string reason, bool tellRemote)
        {
            if (!peer.connections.Remove(this))
                return;
            if (tellRemote)
            {
                var b = new NetBuffer();
                b.Write(reason);
                SendPacket(NetPeer.PacketDisconnect, b.Data, b.LengthBytes);
            }
            SetStatus(NetConnectionStatus.Disconnected, reason);
        }

        internal void SendPacket(byte kind, byte[] payload, int count)
        {
            lastSent = NetPeer.Now;
            peer.SendTo(RemoteEndPoint, kind, payload, count);
        }

        internal void SendHandshake()
        {
            handshakeAttempts++;
            var b = new NetBuffer();
            b.Write(peer.Configuration.AppIdentifier);
            SendPacket(NetPeer.PacketConnect, b.Data, b.LengthBytes);
        }

        internal void Heartbeat(double now)
        {
            var config = peer.Configuration;
            if (status == NetConnectionStatus.InitiatedConnect)
            {
                if (now - lastSent < config.ResendHandshakeInterval)
                    return;
                if (handshakeAttempts >= config.MaximumHandshakeAttempts)
                    Drop("Failed to establish connection - no response from remote host", false);
                else
                    SendHandshake();
            }
            else if (status == NetConnectionStatus.Connected)
            {
                if (now - lastReceived > config.ConnectionTimeout)
                    Drop("Connection timed out", true);
                else if (now - lastSent >= HeartbeatInterval)
                    SendPacket(NetPeer.PacketHeartbeat, new byte[0], 0);
            }
        }
    }
}
