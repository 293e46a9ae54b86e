/*
 * Wraps an output stream so that only the first encryptLength bytes written are encrypted: they
 * are buffered, encrypted in one TransformFinalBlock call and sent on as ciphertext, and every
 * later byte passes straight through. Wrap, called directly or by the three-argument constructor,
 * must run before Write, and it resets the buffer and state so one instance can be reused on
 * another stream. ChangedSize holds the ciphertext length minus the plaintext length and can be
 * read only once encryption has happened.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Com.Zenvelin.SC.Network.RDEP.Crypto
{
    public class WriteEncryptStream : Stream
    {
        /// <summary>
        /// Ciphertext length minus encryptLength; for example, 16 plaintext bytes becoming 32 gives
        /// 16.
        /// </summary>
        protected int changedSize;

        protected ICryptoTransform encryptor;

        protected Stream baseStream;

        protected int encryptLength;

        /// <summary>
        /// Holds plaintext until encryptLength bytes arrive; it is kept across Wrap calls and
        /// truncated rather than reallocated.
        /// </summary>
        protected MemoryStream ms;

        /// <summary>
        /// Once true, Write stops buffering and sends every byte through unchanged.
        /// </summary>
        protected bool hasEncrypted;

        public WriteEncryptStream(ICryptoTransform encryptor)
        {
            if (encryptor == null)
            {
                throw new ArgumentNullException();
            }

            this.encryptor = encryptor;
        }

        public WriteEncryptStream(ICryptoTransform encryptor, Stream stream, int encryptLength)
            : this(encryptor)
        {
            this.Wrap(stream, encryptLength);
        }

        internal Stream BaseStream
        {
            get { return this.baseStream; }
        }

        public int ChangedSize
        {
            get
            {
                // Before encryption there is no size difference to report.
                if (!this.hasEncrypted)
                {
                    throw new InvalidOperationException();
                }

                return this.changedSize;
            }
        }

        public event EventHandler Encrypted;

        protected void OnEncrypted(EventArgs e)
        {
            if (this.Encrypted != null)
            {
                this.Encrypted(this, e);
            }
        }

        public void Wrap(Stream stream, int encryptLength)
        {
            if (stream == null)
            {
                throw new ArgumentNullException();
            }

            this.baseStream = stream;
            this.encryptLength = encryptLength;
            this.changedSize = 0;
            this.hasEncrypted = false;

            if (this.ms == null)
            {
                this.ms = new MemoryStream();
            }
            else
            {
                // Clears bytes left over from a previous wrapped stream.
                this.ms.SetLength(0);
            }
        }

        public override bool CanRead
        {
            get { return this.baseStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return this.baseStream.CanWrite; }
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

        /// <summary>
        /// Only the reference to the wrapped stream is dropped; it is not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.ms != null)
            {
                this.ms.Dispose();
            }
            this.ms = null;
            this.baseStream = null;

            base.Dispose(disposing);
        }

        public override void Flush()
        {
            // Bytes still buffered below encryptLength are not written by this.
            this.baseStream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (this.baseStream == null)
            {
                throw new InvalidOperationException();
            }

            int wc = 0;

            if (!this.hasEncrypted)
            {
                // Takes only what fills the buffer: with encryptLength 16, 10 bytes buffered and
                // count 20, wc is 6, the buffer reaches 16 and is encrypted, and the other 14
                // bytes are written in plain from offset + 6.
                wc = Math.Min(this.encryptLength - (int)this.ms.Length, count);
                this.ms.Write(buffer, offset, wc);

                if (this.ms.Length == this.encryptLength)
                {
                    byte[] eb = this.encryptor.TransformFinalBlock(this.ms.ToArray(), 0, this.encryptLength);
                    this.changedSize = eb.Length - this.encryptLength;
                    this.hasEncrypted = true;

                    // Raised before the ciphertext reaches the wrapped stream, so handlers can
                    // already read ChangedSize.
                    this.OnEncrypted(EventArgs.Empty);

                    this.baseStream.Write(eb, 0, eb.Length);
                }

                // Every byte of this call went into the buffer, so nothing remains to pass
                // through.
                if (wc == count)
                {
                    return;
                }
            }

            // After encryption wc stays 0, so the whole buffer is written.
            this.baseStream.Write(buffer, offset + wc, count - wc);
        }
    }
}
