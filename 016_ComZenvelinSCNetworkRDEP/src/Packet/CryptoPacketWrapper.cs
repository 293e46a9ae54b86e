/*
 * Writes another packet's body through an encrypting stream, while the header and length prefix go
 * straight to the underlying stream. WriteTo subscribes to the encrypting stream's Encrypted
 * event. The handler unsubscribes itself, works out the encrypted size and stamps it into the
 * header's EncryptByteCount just for the header write. It then writes the length and records the
 * total size. ByteCount can be read only after that handler has run.
 */
using System;
using System.IO;
using System.Security.Cryptography;

using Com.Zenvelin.SC.Network.RDEP.Crypto;
using Com.Zenvelin.SC.Network.RDEP.IO;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;

namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    [PacketParserIgnoreAttribute]
    public class CryptoPacketWrapper : IPacket
    {
        protected IPacket basePacket;
        protected ICryptoTransform ct;
        protected int cryptoLength;
        /// <summary>
        /// Stays -1 until the Encrypted handler computes the size; ByteCount throws while it is
        /// negative.
        /// </summary>
        private int byteCount = -1;

        public CryptoPacketWrapper(IPacket p, ICryptoTransform ct, int cryptoLength)
        {
            if (p == null)
            {
                throw new ArgumentNullException();
            }
            basePacket = p;
            this.ct = ct;
            this.cryptoLength = cryptoLength;
        }

        #region IMessage 成员

        public bool AllowEncrypt
        {
            get { return false; }
        }

        public int ByteCount
        {
            get
            {
                if (byteCount < 0)
                {
                    throw new InvalidOperationException();
                }
                return byteCount;
            }
        }

        #endregion

        #region IPacket 成员

        public Com.Zenvelin.SC.Network.RDEP.Packet.Header.PacketHeader Header
        {
            get { return basePacket.Header; }
        }

        public IPacketBody Body
        {
            get { return basePacket.Body; }
        }

        public void WriteTo(Stream stream)
        {
            using (WriteEncryptStream writeStream =
                new WriteEncryptStream(ct, stream, cryptoLength))
            {
                writeStream.Encrypted += BufferedEncryptStream_Encrypted;

                basePacket.Body.WriteTo(writeStream);
            }
        }

        private void BufferedEncryptStream_Encrypted(object sender, EventArgs e)
        {
            WriteEncryptStream writeStream = (WriteEncryptStream)sender;
            writeStream.Encrypted -= BufferedEncryptStream_Encrypted;

            // 校验
            if ((cryptoLength + writeStream.ChangedSize) % PacketHeader.CryptoLengthScale != 0)
            {
                throw new RdepException(
                    string.Format("加密后的数据长度不是{0}的整数倍", PacketHeader.CryptoLengthScale));
            }
            // The encrypted length is cryptoLength plus ChangedSize, already checked to be whole
            // 16-byte blocks. For example, 32 plus 0 stores 2, whereas 32 plus 4 would have thrown
            // above.
            basePacket.Header.EncryptByteCount = (byte)(
                (cryptoLength + writeStream.ChangedSize) / PacketHeader.CryptoLengthScale);

            basePacket.Header.WriteTo(writeStream.BaseStream);
            // Restoring 0 means the wrapped header is marked as encrypted only for this one write.
            basePacket.Header.EncryptByteCount = 0;

            // Eight bytes cover the header and the int length prefix, added to the plain body size
            // and the growth that encryption caused.
            byteCount = PacketHeader.ByteCount * 2 + basePacket.Body.ByteCount
                + writeStream.ChangedSize;

            using (NetworkBinaryWriter writer = new NetworkBinaryWriter(writeStream.BaseStream,
                    Settings.DefaultEncoding, true))
            {
                writer.Write(basePacket.Body.ByteCount + writeStream.ChangedSize);
            }
        }

        #endregion
    }
}
