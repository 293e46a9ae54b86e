using System;
using System.IO;
using System.Reflection;
using log4net;
using System.Security;
using Com.Zenvelin.Extensions;

namespace Com.Zenvelin.Cloud.WebInteraction.Model
{
    /// <summary>
    /// FileStream that shows one window of a file, BgnPosition to BgnPosition + PartSize, as if it
    /// were a whole stream.
    /// </summary>
    class PartialStream : FileStream
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private long bgnPosition;

        private long partSize;

        [SecuritySafeCritical]
        public PartialStream(string path, FileMode mode) :
            base(path, mode)
        {
        }

        [SecuritySafeCritical]
        public PartialStream(string path, FileMode mode, FileAccess access) :
            base(path, mode, access)
        {
        }

        /// <summary>
        /// Only a changed value seeks, to the absolute file offset where the window begins.
        /// </summary>
        public long BgnPosition
        {
            get
            {
                return bgnPosition;
            }
            set
            {
                if (value != bgnPosition)
                {
                    bgnPosition = value;
                    base.Seek(bgnPosition, SeekOrigin.Begin);
                }
            }
        }

        public long PartSize
        {
            get { return partSize; }
            set { partSize = value; }
        }

        /// <summary>
        /// Bytes left after BgnPosition, capped at PartSize. Example: file 250, BgnPosition 200,
        /// PartSize 100 gives 50.
        /// </summary>
        public override long Length
        {
            get
            {
                long length = base.Length - BgnPosition;

                if (length > PartSize)
                {
                    length = PartSize;
                }

                return length;
            }
        }

        /// <summary>
        /// Relative to BgnPosition in both directions; setting 0 moves the file to BgnPosition, and a
        /// set value is kept inside the window as Seek does.
        /// </summary>
        public override long Position
        {
            get { return base.Position - BgnPosition; }
            set { Seek(value, SeekOrigin.Begin); }
        }

        /// <summary>
        /// Never reads past the window. Example: PartSize 100, Position 90, count 32 reads at most
        /// 10. Exceptions are logged and rethrown to the caller.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                int len = count < PartSize - Position ? count : (int)(PartSize - Position);
                if (len < 0)
                {
                    return 0;
                }

                len = base.Read(buffer, offset, len);

                return len;
            }
            catch (Exception ex)
            {
                ex.WriteToConsoleLine();
                log.Error("PartialStream Read", ex);
                throw;
            }
            return 0;
        }

        /// <summary>
        /// Current adds to the absolute file position. The result is clamped into the window, and
        /// the return value is relative.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            long newPos = 0;

            switch (origin)
            {
                case SeekOrigin.Begin:
                    newPos = BgnPosition + offset;
                    break;

                case SeekOrigin.Current:
                    newPos = base.Position + offset;
                    break;

                case SeekOrigin.End:
                    newPos = BgnPosition + PartSize + offset;
                    break;
            }

            if (newPos < BgnPosition)
            {
                newPos = BgnPosition;
            }
            else if (newPos > BgnPosition + PartSize)
            {
                newPos = BgnPosition + PartSize;
            }

            // FileStream's own Position setter calls back into this Seek, so the file is sought
            // directly.
            base.Seek(newPos, SeekOrigin.Begin);

            return Position;
        }

        /// <summary>
        /// Absolute seek on the file itself, with no window offset or clamping.
        /// </summary>
        public void SeekHome(long offset = 0)
        {
            base.Seek(offset, System.IO.SeekOrigin.Begin);
        }
    }
}
