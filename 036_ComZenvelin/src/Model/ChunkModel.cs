/*
 * Describes and reads one part of a file for a multipart upload. ChunkModel holds the part's
 * number, size, upload ID and file name for Json.NET. It also holds a stream, which is kept out of
 * the JSON. PartialStream is a FileStream that exposes only the window from BgnPosition to
 * BgnPosition + PartSize. Its Length, Position, Read and Seek are measured and clamped inside that
 * window, so the chunk reads as a stream that starts at zero.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security;
using Com.Zenvelin.Extensions;
using log4net;
using log4net.Plugin;
using Newtonsoft.Json;

namespace Com.Zenvelin.Model
{
    /// <summary>
    /// model of file chunk
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    internal class ChunkModel
    {
        private int partNumber;

        private long partSize;

        private string uploadId;

        private string fileName;

        /// <summary>
        /// ChunkModel has no dispose logic, so closing this stream is left to the code that sets
        /// it.
        /// </summary>
        private Stream stream;

        /// <summary>
        /// .
        /// </summary>
        public ChunkModel()
        {
        }

        /// <summary>
        /// 分片的编号 从1开始。
        /// </summary>
        [JsonProperty]
        public int PartNumber { get => partNumber; set => partNumber = value; }

        /// <summary>
        /// 分片的大小。
        /// </summary>
        [JsonProperty]
        public long PartSize { get => partSize; set => partSize = value; }

        /// <summary>
        /// 在分片初始化的时候返回的上传ID，用于唯一标识一个文件或上传。
        /// </summary>
        [JsonProperty]
        public string UploadId { get => uploadId; set => uploadId = value; }

        /// <summary>
        /// 关联的文件名
        /// </summary>
        [JsonProperty]
        public string FileName { get => fileName; set => fileName = value; }

        /// <summary>
        /// 数据流
        /// </summary>
        [JsonIgnore]
        public Stream Stream
        {
            get => stream;
            set => stream = value;
        }

        /// <summary>
        /// 分片失败后已重传的次数
        /// </summary>
        internal int ReUploadNum { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            // Stream and ReUploadNum are left out, so logging a chunk does not touch its data.
            return $"[UploadId = {UploadId},PartNumber ={PartNumber}, PartSize = {PartSize}, FileName = {FileName}]";
        }
    }

    /// <summary>
    /// partial read stream
    /// </summary>
    internal class PartialStream : FileStream
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private long bgnPosition;

        private long partSize;

        /// <summary>
        /// start position
        /// </summary>
        public long BgnPosition
        {
            get => bgnPosition;
            set
            {
                if (value != bgnPosition)
                {
                    bgnPosition = value;
                    // Moves the file pointer by the new start value relative to wherever it
                    // currently is. On a freshly opened stream at position 0, this lands exactly
                    // on the chunk start.
                    base.Seek(bgnPosition, SeekOrigin.Current);
                }
            }
        }

        /// <summary>
        /// the length of this chunk stream
        /// </summary>
        public long PartSize { get => partSize; set => partSize = value; }

        /// <inheritdoc />
        public override long Length
        {
            get
            {
                // Counts the bytes left in the file after the start, capped at PartSize. A
                // 1000-byte file with start 800 and PartSize 400 gives 200.
                long length = base.Length - BgnPosition;
                if (length > PartSize)
                {
                    length = PartSize;
                }

                return length;
            }
        }

        /// <inheritdoc />
        public override long Position
        {
            // The getter is relative to the chunk start. The setter goes through the overridden
            // Seek, so it is clamped to the window.
            get => base.Position - BgnPosition;
            set => Seek(value, SeekOrigin.Begin);
        }

        /// <inheritdoc />
        [SecuritySafeCritical]
        public PartialStream(string path, FileMode mode)
            : base(path, mode)
        {
        }

        /// <inheritdoc />
        [SecuritySafeCritical]
        public PartialStream(string path, FileMode mode, FileAccess access)
            : base(path, mode, access)
        {
        }

        /// <inheritdoc />
        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                // Requests at most what is left of the chunk. With PartSize 400, Position 350 and
                // count 100, only 50 bytes are requested, and at Position 400 none are. The cast
                // stays in int range because that branch runs only when the remainder is not
                // larger than count. While PartSize is still 0, nothing is read.
                int blockLength = count < PartSize - Position ? count : (int)(PartSize - Position);
                if (blockLength < 0)
                {
                    return 0;
                }

                blockLength = base.Read(buffer, offset, blockLength);
                return blockLength;
            }
            catch (Exception e)
            {
                // Errors are logged and then rethrown to the reader.
                e.WriteToConsoleLine();
                log.Error("PartialStream Read", e);
                throw;
            }
        }

        /// <inheritdoc />
        public override long Seek(long offset, SeekOrigin origin)
        {
            // Any other origin value leaves 0, which the clamp below turns into the chunk start.
            long position = 0L;
            switch (origin)
            {
                case SeekOrigin.Begin:
                    position = BgnPosition + offset;
                    break;

                case SeekOrigin.Current:
                    // base.Position is absolute in the file, so this offset applies to the real
                    // file pointer.
                    position = base.Position + offset;
                    break;

                case SeekOrigin.End:
                    // End means the end of the chunk, not the end of the file.
                    position = BgnPosition + PartSize + offset;
                    break;
            }

            // 小于起始位置
            if (position < BgnPosition)
            {
                position = BgnPosition;
            }
            else if (position > BgnPosition + PartSize)
            {
                // With start 800 and PartSize 400, Seek(500, Begin) targets 1300 and stops at
                // 1200, returning 400. Seek(-50, End) goes to 1150 and returns 350.
                position = BgnPosition + PartSize;
            }

            // FileStream's own Position setter calls back into this Seek, so the file is sought
            // directly.
            base.Seek(position, SeekOrigin.Begin);
            // Returned relative to the chunk start, not as the absolute file offset.
            return Position;
        }
    }
}
