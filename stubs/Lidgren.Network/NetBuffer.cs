// Small replacement of Lidgren.Network: NetBuffer, a growing byte buffer read and written in
// little-endian bytes (the library packs bits; whole bytes are enough here).
using System;
using System.Text;

namespace Lidgren.Network
{
    public class NetBuffer
    {
        protected byte[] m_data = new byte[16];
        protected int m_lengthBytes;
        protected int m_readPosition;

        public byte[] Data
        {
            get { return m_data; }
        }

        public int LengthBytes
        {
            get { return m_lengthBytes; }
        }

        private void EnsureSize(int bytes)
        {
            if (m_data.Length < bytes)
                Array.Resize(ref m_data, Math.Max(bytes, m_data.Length * 2));
        }

        private void WriteRaw(ulong v, int count)
        {
            EnsureSize(m_lengthBytes + count);
            for (int i = 0; i < count; i++)
                m_data[m_lengthBytes++] = (byte)(v >> (8 * i));
        }

        private ulong ReadRaw(int count)
        {
            if (m_readPosition + count > m_lengthBytes)
                throw new IndexOutOfRangeException("Trying to read past the buffer size");
            ulong v = 0;
            for (int i = 0; i < count; i++)
                v |= (ulong)m_data[m_readPosition++] << (8 * i);
            return v;
        }

        public void Write(byte source) { WriteRaw(source, 1); }
        /// <summary>
        /// Writes a bool as a whole byte, and ReadBoolean reads one byte back; Lidgren's NetBuffer
        /// packs a bool into a single bit, so fields written after it sit at different offsets
        /// there than in this stub.
        /// </summary>
        public void Write(bool value) { WriteRaw(value ? 1UL : 0UL, 1); }
        public void Write(ushort source) { WriteRaw(source, 2); }
        public void Write(int source) { WriteRaw((uint)source, 4); }
        public void Write(uint source) { WriteRaw(source, 4); }
        public void Write(long source) { WriteRaw((ulong)source, 8); }

        public void Write(byte[] source)
        {
            Write(source, 0, source.Length);
        }

        public void Write(byte[] source, int offset, int count)
        {
            EnsureSize(m_lengthBytes + count);
            Buffer.BlockCopy(source, offset, m_data, m_lengthBytes, count);
            m_lengthBytes += count;
        }

        /// <summary>Writes the UTF-8 byte count as a variable-length uint, then the bytes; null writes as empty.</summary>
        public void Write(string source)
        {
            byte[] bytes = string.IsNullOrEmpty(source) ? new byte[0] : Encoding.UTF8.GetBytes(source);
            WriteVariableUInt32((uint)bytes.Length);
            Write(bytes);
        }

        private void WriteVariableUInt32(uint value)
        {
            while (value >= 0x80)
            {
                Write((byte)(value | 0x80));
                value >>= 7;
            }
            Write((byte)value);
        }

        public byte ReadByte() { return (byte)ReadRaw(1); }
        public bool ReadBoolean() { return ReadRaw(1) != 0; }
        public ushort ReadUInt16() { return (ushort)ReadRaw(2); }
        public int ReadInt32() { return (int)(uint)ReadRaw(4); }
        public uint ReadUInt32() { return (uint)ReadRaw(4); }
        public long ReadInt64() { return (long)ReadRaw(8); }

        public byte[] ReadBytes(int numberOfBytes)
        {
            if (m_readPosition + numberOfBytes > m_lengthBytes)
                throw new IndexOutOfRangeException("Trying to read past the buffer size");
            byte[] result = new byte[numberOfBytes];
            Buffer.BlockCopy(m_data, m_readPosition, result, 0, numberOfBytes);
            m_readPosition += numberOfBytes;
            return result;
        }

        private uint ReadVariableUInt32()
        {
            uint result = 0;
            int shift = 0;
            while (true)
            {
                byte b = ReadByte();
                result |= (uint)(b & 0x7f) << shift;
                if ((b & 0x80) == 0)
                    return result;
                shift += 7;
            }
        }

        public string ReadString()
        {
            int length = (int)ReadVariableUInt32();
            return length == 0 ? string.Empty : Encoding.UTF8.GetString(ReadBytes(length));
        }
    }
}
