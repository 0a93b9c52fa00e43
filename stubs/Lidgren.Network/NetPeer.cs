// Small replacement of Lidgren.Network: NetPeer, one UDP socket with a thread that receives
// packets, runs the handshake (app identifier checked), sends heartbeats and times out silent
// connections. Packets are a kind byte then the payload.
// Unlike the library, ReadMessage waits a moment (ReplyWait) for the answer to a packet just sent,
// so a host whose frames run faster than the wall clock still gets loopback answers in step.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
    public class NetPeer
    {
        internal const byte PacketConnect = 1, PacketConnectResponse = 2, PacketDisconnect = 3, PacketData = 4, PacketHeartbeat = 5;

        internal readonly object sync = new object();
        internal readonly List<NetConnection> connections = new List<NetConnection>();
        private readonly Queue<NetIncomingMessage> received = new Queue<NetIncomingMessage>();
        private Socket socket;
        private Thread thread;
        private volatile NetPeerStatus status;
        private double replyDeadline;

        public const double ReplyWait = 0.5;

        public NetPeer(NetPeerConfiguration config)
        {
            Configuration = config;
        }

        public NetPeerConfiguration Configuration { get; private set; }

        public NetPeerStatus Status
        {
            get { return status; }
        }

        public int Port { get; private set; }

        public List<NetConnection> Connections
        {
            get { lock (sync) return new List<NetConnection>(connections); }
        }

        public int ConnectionsCount
        {
            get { lock (sync) return connections.Count; }
        }

        /// <summary>
        /// A plain peer in this stub never accepts an incoming connect, and a subclass has to
        /// override this to accept one; Lidgren decides by the configuration's
        /// AcceptIncomingConnections setting, which its NetServer turns on.
        /// </summary>
        internal virtual bool AcceptsConnections
        {
            get { return false; }
        }

        internal static double Now
        {
            get { return Environment.TickCount64 / 1000.0; }
        }

        public void Start()
        {
            if (status != NetPeerStatus.NotRunning)
                return;

            if (Configuration.EnableIPv6)
            {
                socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
                socket.DualMode = true;
                socket.Bind(new IPEndPoint(IPAddress.IPv6Any, Configuration.Port));
            }
            else
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                socket.Bind(new IPEndPoint(Configuration.LocalAddress, Configuration.Port));
            }
            Port = ((IPEndPoint)socket.LocalEndPoint).Port;

            status = NetPeerStatus.Running;
            thread = new Thread(Run) { IsBackground = true, Name = "Lidgren " + Configuration.AppIdentifier };
            thread.Start();
        }

        /// <summary>
        /// Drops every connection, closes the socket and joins the receive thread before returning;
        /// Lidgren's Shutdown only requests shutdown and lets its network thread finish it later.
        /// </summary>
        public void Shutdown(string bye)
        {
            if (status != NetPeerStatus.Running)
                return;

            lock (sync)
            {
                foreach (var conn in connections.ToArray())
                    conn.Drop(bye, true);
                status = NetPeerStatus.NotRunning;
                socket.Close();
            }
            if (thread != Thread.CurrentThread)
                thread.Join();
        }

        public NetOutgoingMessage CreateMessage()
        {
            return new NetOutgoingMessage();
        }

        public NetIncomingMessage ReadMessage()
        {
            lock (sync)
            {
                double wait;
                while (received.Count == 0 && (wait = replyDeadline - Now) > 0)
                    Monitor.Wait(sync, TimeSpan.FromSeconds(wait));
                return received.Count > 0 ? received.Dequeue() : null;
            }
        }

        /// <summary>
        /// Does nothing in this stub; Lidgren's Recycle returns the message to the peer's pool for
        /// reuse.
        /// </summary>
        public void Recycle(NetIncomingMessage msg)
        {
        }

        public NetSendResult SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method)
        {
            return SendMessage(msg, recipient, method, 0);
        }

        /// <summary>
        /// Ignores the delivery method and the sequence channel: each message goes out as one plain
        /// UDP datagram with no acknowledgement, resend or ordering, unlike Lidgren's reliable and
        /// sequenced methods.
        /// </summary>
        public NetSendResult SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method, int sequenceChannel)
        {
            lock (sync)
            {
                if (recipient == null || recipient.Status != NetConnectionStatus.Connected)
                    return NetSendResult.FailedNotConnected;
                recipient.SendPacket(PacketData, msg.Data, msg.LengthBytes);
                return NetSendResult.Sent;
            }
        }

        public virtual NetConnection Connect(IPEndPoint remoteEndPoint)
        {
            if (remoteEndPoint == null)
                throw new ArgumentNullException("remoteEndPoint");
            if (status != NetPeerStatus.Running)
                throw new InvalidOperationException("Must call Start() first");

            lock (sync)
            {
                var conn = new NetConnection(this, Normalize(remoteEndPoint));
                connections.Add(conn);
                conn.SetStatus(NetConnectionStatus.InitiatedConnect, "Locally requested connect");
                conn.SendHandshake();
                return conn;
            }
        }

        internal void Enqueue(NetIncomingMessageType type, NetConnection conn, NetBuffer content)
        {
            var im = new NetIncomingMessage(type, content.Data, 0, content.LengthBytes);
            im.SenderConnection = conn;
            im.SenderEndPoint = conn != null ? conn.RemoteEndPoint : null;
            received.Enqueue(im);
            replyDeadline = 0;
            Monitor.PulseAll(sync);
        }

        /// <summary>
        /// Always queues the warning; Lidgren hands out a WarningMessage only while that message
        /// type is enabled in the peer's configuration.
        /// </summary>
        internal void LogWarning(string text)
        {
            var b = new NetBuffer();
            b.Write(text);
            lock (sync)
                Enqueue(NetIncomingMessageType.WarningMessage, null, b);
        }

        internal void SendTo(IPEndPoint target, byte kind, byte[] payload, int count)
        {
            var packet = new byte[count + 1];
            packet[0] = kind;
            if (kind == PacketConnect || kind == PacketData)
                replyDeadline = Now + ReplyWait;
            Buffer.BlockCopy(payload, 0, packet, 1, count);
            try
            {
                socket.SendTo(packet, target);
            }
            catch (SocketException)
            {
            }
        }

        private static IPEndPoint Normalize(IPEndPoint ep)
        {
            return ep.Address.IsIPv4MappedToIPv6 ? new IPEndPoint(ep.Address.MapToIPv4(), ep.Port) : ep;
        }

        private void Run()
        {
            var buffer = new byte[65536];
            while (status == NetPeerStatus.Running)
            {
                try
                {
                    if (socket.Poll(20000, SelectMode.SelectRead))
                    {
                        EndPoint from = new IPEndPoint(Configuration.EnableIPv6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                        int count = socket.ReceiveFrom(buffer, ref from);
                        if (count > 0)
                        {
                            lock (sync)
                                ReceivePacket(Normalize((IPEndPoint)from), buffer, count);
                        }
                    }
                }
                catch (SocketException)
                {
                    // a closed remote port (ICMP unreachable) shows up here on some systems
                }
                catch (ObjectDisposedException)
                {
                    break;
                }

                lock (sync)
                {
                    if (status != NetPeerStatus.Running)
                        break;
                    foreach (var conn in connections.ToArray())
                        conn.Heartbeat(Now);
                }
            }
        }

        private void ReceivePacket(IPEndPoint from, byte[] data, int count)
        {
            NetConnection conn = connections.Find(c => c.RemoteEndPoint.Equals(from));
            replyDeadline = 0;
            var payload = new NetBuffer();
            payload.Write(data, 1, count - 1);

            switch (data[0])
            {
                case PacketConnect:
                    string appIdentifier = payload.ReadString();
                    if (conn != null)
                    {
                        conn.SendPacket(PacketConnectResponse, data, 0);
                    }
                    else if (!AcceptsConnections || appIdentifier != Configuration.AppIdentifier)
                    {
                        var reason = new NetBuffer();
                        reason.Write(AcceptsConnections ? "Wrong application identifier!" : "Connection not accepted");
                        SendTo(from, PacketDisconnect, reason.Data, reason.LengthBytes);
                    }
                    else
                    {
                        conn = new NetConnection(this, from);
                        connections.Add(conn);
                        conn.SendPacket(PacketConnectResponse, data, 0);
                        conn.SetStatus(NetConnectionStatus.Connected, "Connected");
                    }
                    break;

                case PacketConnectResponse:
                    if (conn != null && conn.Status == NetConnectionStatus.InitiatedConnect)
                        conn.SetStatus(NetConnectionStatus.Connected, "Connected");
                    break;

                case PacketDisconnect:
                    if (conn != null)
                        conn.Drop(payload.ReadString(), false);
                    return;

                case PacketData:
                    if (conn != null && conn.Status == NetConnectionStatus.Connected)
                        Enqueue(NetIncomingMessageType.Data, conn, payload);
                    break;
            }

            if (conn != null)
                conn.lastReceived = Now;
        }
    }
}
