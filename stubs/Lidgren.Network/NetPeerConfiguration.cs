// Small replacement of Lidgren.Network: NetPeerConfiguration.
using System.Net;

namespace Lidgren.Network
{
    public class NetPeerConfiguration
    {
        public NetPeerConfiguration(string appIdentifier)
        {
            AppIdentifier = appIdentifier;
            LocalAddress = IPAddress.Any;
            ConnectionTimeout = 25.0f;
            ResendHandshakeInterval = 1.0f;
            MaximumHandshakeAttempts = 3;
        }

        public string AppIdentifier { get; private set; }

        /// <summary>Binds the socket to the IPv6 any address (dual mode) instead of IPv4.</summary>
        public bool EnableIPv6 { get; set; }

        public IPAddress LocalAddress { get; set; }

        public int Port { get; set; }

        /// <summary>Seconds without a packet from the remote end before the connection is dropped.</summary>
        public float ConnectionTimeout { get; set; }

        /// <summary>Seconds between connect attempts; after MaximumHandshakeAttempts the connect fails (Disconnected).</summary>
        public float ResendHandshakeInterval { get; set; }

        public int MaximumHandshakeAttempts { get; set; }
    }
}
