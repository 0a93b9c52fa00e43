// Small replacement of Lidgren.Network: NetXorEncryption, the library's simplest message cipher
// (each byte XORed with the key's bytes in turn).
using System.Text;

namespace Lidgren.Network
{
    public class NetXorEncryption
    {
        private readonly byte[] m_key;

        public NetXorEncryption(NetPeer peer, string key)
        {
            m_key = Encoding.UTF8.GetBytes(key);
        }

        public bool Encrypt(NetOutgoingMessage msg)
        {
            Apply(msg);
            return true;
        }

        public bool Decrypt(NetIncomingMessage msg)
        {
            Apply(msg);
            return true;
        }

        private void Apply(NetBuffer msg)
        {
            byte[] data = msg.Data;
            for (int i = 0; i < msg.LengthBytes; i++)
                data[i] ^= m_key[i % m_key.Length];
        }
    }
}
