using Lidgren.Network;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// Scrambles a whole data message (type and arguments) with the key the server shares; the
    /// server stand-in links this file.
    /// </summary>
    public class MessageCodec
    {
        public const string Key = "ColorRoad.MessageCodec";

        private readonly NetXorEncryption encryption;

        public MessageCodec(NetPeer peer)
        {
            encryption = new NetXorEncryption(peer, Key);
        }

        public void EncodeMessage(NetOutgoingMessage om)
        {
            encryption.Encrypt(om);
        }

        public void DecodeMessage(NetIncomingMessage im)
        {
            encryption.Decrypt(im);
        }
    }
}
