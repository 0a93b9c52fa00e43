/*
 * Encrypts and decrypts save data as UTF-8 text with one AES setup fixed at construction, and
 * signs bytes with an HMAC keyed from the same hash chain. The constructor hashes a fixed string
 * to get the 32-byte AES key, hashes that result again for the HMAC key, and takes the 16-byte MD5
 * of the key as the IV.
 */
using System.Security.Cryptography;
using System.Text;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// Encrypts the save files (AES) and signs them (HMAC-SHA1, 20 bytes).
    /// </summary>
    public class EncryptionService
    {
        private class Nested
        {
            public static readonly EncryptionService instance = new EncryptionService();
        }

        public static EncryptionService Instance
        {
            get { return Nested.instance; }
        }

        private readonly byte[] hmacKey;
        private readonly SymmetricAlgorithm codec;

        private EncryptionService()
        {
            var secret = SHA256.HashData(Encoding.UTF8.GetBytes("Gravity.ColorRoad.SaveData"));
            hmacKey = SHA256.HashData(secret);
            codec = Aes.Create();
            codec.Key = secret;
            codec.IV = MD5.HashData(secret);
        }

        public byte[] EncodeString(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            using (var encryptor = codec.CreateEncryptor())
            {
                return encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
            }
        }

        public string DecodeString(byte[] data)
        {
            return DecryptString(data, codec);
        }

        public byte[] GetHmac(byte[] data)
        {
            return HMACSHA1.HashData(hmacKey, data);
        }

        /// <summary>
        /// Static so a caller can decrypt with any SymmetricAlgorithm; data must be one whole
        /// ciphertext produced under that algorithm's key and IV.
        /// </summary>
        public static string DecryptString(byte[] data, SymmetricAlgorithm codec)
        {
            using (var decryptor = codec.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
