using System;
using System.IO;
using System.Security.Cryptography;

namespace Com.Zenvelin.SC.Network.RDEP.Crypto
{
    /// <summary>
    /// Read-only stream, the counterpart of <see cref="WriteEncryptStream"/>: decrypts the first
    /// cipherLength bytes of the base stream as one final block, serves the plain bytes, then
    /// passes every later byte through unchanged.
    /// </summary>
    public class ReadDecryptStream : Stream
    {
        protected Stream baseStream;

        protected byte[] plainBytes;

        protected int plainPosition;

        protected int changedSize;

        protected ReadDecryptStream(Stream stream, byte[] plainBytes, int cipherLength)
        {
            this.baseStream = stream;
            this.plainBytes = plainBytes;
            this.changedSize = plainBytes.Length - cipherLength;
        }

        /// <summary>
        /// Reads and decrypts the cipherLength bytes at once, so ChangedSize is known on return.
        /// </summary>
        public static ReadDecryptStream Create(Stream stream, int cipherLength, ICryptoTransform decryptor)
        {
            if (stream == null || decryptor == null)
            {
                throw new ArgumentNullException();
            }

            byte[] cipher = new byte[cipherLength];
            int index = 0;
            while (index < cipherLength)
            {
                int count = stream.Read(cipher, index, cipherLength - index);
                if (count == 0)
                {
                    throw new EndOfStreamException();
                }
                index += count;
            }

            return new ReadDecryptStream(stream, decryptor.TransformFinalBlock(cipher, 0, cipherLength), cipherLength);
        }

        /// <summary>
        /// Plain length less cipher length, e.g. -16 when padding added a whole block.
        /// </summary>
        public int ChangedSize
        {
            get { return this.changedSize; }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int left = this.plainBytes.Length - this.plainPosition;
            if (left > 0)
            {
                int rc = Math.Min(left, count);
                Array.Copy(this.plainBytes, this.plainPosition, buffer, offset, rc);
                this.plainPosition += rc;
                return rc;
            }

            return this.baseStream.Read(buffer, offset, count);
        }
    }
}
