/*
 * Keeps a packet header as a fixed 4-byte array. Byte 0 is always 0xFF, byte 1 is the encrypted
 * size in 16-byte units, byte 2 is the major type chosen by the subclass, and byte 3 is the minor
 * type. WriteTo emits those four bytes as they stand.
 */
using System;

namespace Com.Zenvelin.SC.Network.RDEP.Packet.Header
{
    /// <summary>
    /// 数据包头基类
    /// </summary>
    public abstract class PacketHeader : IMessage
    {
        public const int CryptoLengthScale = 16;
        public const int ByteCount = 4;

        private readonly byte[] bytes;

        protected PacketHeader(byte majorType)
        {
            bytes = new byte[ByteCount];
            bytes[0] = 0xFF;
            bytes[2] = majorType;
        }

        protected PacketHeader(byte majorType, byte minorType)
            : this(majorType)
        {
            bytes[3] = minorType;
        }

        #region 属性

        /// <summary>
        /// 被加密的字节数 / CryptoLengthScale （0：不加密）
        /// </summary>
        public byte EncryptByteCount
        {
            get { return bytes[1]; }
            set
            {
                // Values above 127 are refused, which caps the encrypted region at 127 × 16 = 2032
                // bytes.
                if (value > 127)
                {
                    throw new ArgumentOutOfRangeException();
                }
                bytes[1] = value;
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// Stays 0 under the one-argument constructor until a subclass or the parser sets it.
        /// </summary>
        protected internal byte MinorType
        {
            get { return bytes[3]; }
            set { bytes[3] = value; }
        }

        public void WriteTo(System.IO.Stream stream)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        int IMessage.ByteCount
        {
            get { return ByteCount; }
        }

        #endregion
    }
}
