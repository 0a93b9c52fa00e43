/*
 * Wraps a single Lidgren NetClient for the game. Init builds the client from a shared
 * configuration and announces it through Initialized. Start, Connect, Disconnect and Shutdown
 * forward to that client and do nothing while none exists. GetMessage drains every queued incoming
 * message: it logs library debug and status messages, and hands data messages to
 * ProcessDataMessage. There the MessageCodec runs over the message, a 16-bit type is read, and the
 * handler registered for that type in NetworkMessageHandlers is called. Each message is recycled
 * to the client after handling.
 */
using System;
using System.Net;
using System.Reflection;

using Lidgren.Network;

namespace Gravity.ColorRoad
{
    public class NetworkCore
    {
        private static readonly ILogger logger = new UnityLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Lazy singleton: the static constructor runs on first access to Nested.instance, that is
        /// the first Instance read, and the runtime runs it once even with several threads.
        /// </summary>
        private class Nested
        {
            internal static readonly NetworkCore instance;

            static Nested()
            {
                instance = new NetworkCore();
            }
        }

        private NetworkCore()
        {
            // Lidgren connects only peers whose configurations share this application identifier.
            config = new NetPeerConfiguration(NetworkID);
            handlers = new NetworkMessageHandlers();
        }

        private NetClient client;
        private IPEndPoint serverEndPoint;
        private NetPeerConfiguration config;
        private NetworkMessageHandlers handlers;

        /// <summary>
        /// Rebuilt with every client that Init creates.
        /// </summary>
        private MessageCodec messageDecoder;

        private const string NetworkID = "ColorRoad";

        public event Action Initialized;

        public NetClient Client
        {
            get { return client; }
        }

        public NetworkMessageHandlers Handlers
        {
            get { return handlers; }
        }

        public static NetworkCore Instance
        {
            get { return Nested.instance; }
        }

        /// <summary>
        /// The host must be a numeric address literal, since GetIPAddress only parses; "::1", for
        /// example, switches on IPv6. The configuration is shared, so once EnableIPv6 is set it
        /// stays set for later clients.
        /// </summary>
        public void Init(string serverHost, int port)
        {
            IPAddress ipAddress = GetIPAddress(serverHost);

            if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                // required for ipv6
                config.EnableIPv6 = true;
            }

            serverEndPoint = new IPEndPoint(ipAddress, port);

            logger.Info("NetworkCore initialized, server={0}, ipv6={1}", serverEndPoint, config.EnableIPv6);

            client = new NetClient(config);
            messageDecoder = new MessageCodec(client);

            if (Initialized != null)
            {
                Initialized();
            }
        }

        /// <summary>
        /// Builds a client without setting an endpoint, so Connect uses whatever an earlier
        /// Init(host, port) stored.
        /// </summary>
        public void Init()
        {
            client = new NetClient(config);
            messageDecoder = new MessageCodec(client);

            if (Initialized != null)
            {
                Initialized();
            }
        }

        /// <summary>
        /// Lidgren requires the peer to be started before Connect, and again after Shutdown.
        /// </summary>
        public void Start()
        {
            logger.Info("Start Client");

            if (client == null)
            {
                return;
            }

            client.Start();
        }

        public void Shutdown()
        {
            logger.Info("Client Shutdown");

            if (client == null)
            {
                return;
            }

            client.Shutdown("Client Shutdown");
        }

        public void Connect()
        {
            logger.Info("Client Connect");

            if (client == null)
            {
                return;
            }

            client.Connect(serverEndPoint);
        }

        public void Disconnect()
        {
            logger.Info("Client Disconnect");

            if (client == null)
            {
                return;
            }

            client.Disconnect("Client Disconnect");
        }

        /// <summary>
        /// Non-blocking: reads until the queue is empty, so it must be called regularly;
        /// ConnectionController calls it every frame.
        /// </summary>
        public void GetMessage()
        {
            if (client == null)
            {
                return;
            }

            NetIncomingMessage im;
            while ((im = client.ReadMessage()) != null)
            {
                switch (im.MessageType)
                {
                    // handle debug messages
                    case NetIncomingMessageType.VerboseDebugMessage:
                    case NetIncomingMessageType.DebugMessage:
                    case NetIncomingMessageType.WarningMessage:
                    case NetIncomingMessageType.ErrorMessage:
                        string text = im.ReadString();
                        logger.Debug(text);
                        break;

                    case NetIncomingMessageType.StatusChanged:
                        // Lidgren writes the status byte before the reason string, so they are
                        // read in that order. Status changes are only logged here;
                        // ConnectionController polls ConnectionStatus instead.
                        NetConnectionStatus status = (NetConnectionStatus)im.ReadByte();

                        string reason = im.ReadString();
                        logger.Debug("StatusChanged {0}: {1}", status, reason);
                        break;

                    case NetIncomingMessageType.Data:
                        ProcessDataMessage(im);
                        break;

                    default:
                        logger.Warn("Unhandled type: {0} {1} bytes", im.MessageType, im.LengthBytes);
                        break;
                }

                // Every message is returned to the client's pool, data messages included, so
                // handlers must not keep im after their call returns.
                client.Recycle(im);
            }
        }

        public static IPAddress GetIPAddress(string host)
        {
            // Throws FormatException for a host name; no DNS lookup is made.
            return IPAddress.Parse(host);
        }

        /// <summary>
        /// The codec runs before the type is read, and the handler then reads the rest of the
        /// payload from the same message. Unknown types are logged as ClientServiceMsgType values
        /// so the name shows.
        /// </summary>
        private void ProcessDataMessage(NetIncomingMessage im)
        {
            messageDecoder.DecodeMessage(im);

            ushort type = im.ReadUInt16();

            NetworkMessageDelegate handler = handlers.GetHandler(type);
            if (handler != null)
            {
                handler(im);
            }
            else
            {
                logger.Warn("Unhandled data message, type: {0} size: {1} bytes", 
                    (ClientServiceMsgType)type, im.LengthBytes);
            }
        }
    }
}
