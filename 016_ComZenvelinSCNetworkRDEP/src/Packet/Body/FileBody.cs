/*
 * Serialises a file, or a slice of one, as a packet body made of fragments, each starting with a
 * FileBodyFragmentType byte. WriteTo emits one description fragment followed by a FileData
 * fragment. The description fragment holds a type byte, an Int32 length, then the size, an
 * optional date, an optional 16-byte hash, and the name or type text. The FileData fragment holds
 * a type byte, an Int32 length and the raw bytes. LoadFrom reads description fragments until it
 * meets FileData, then copies the bytes into an existing temporary file or an in-memory stream.
 * Every metadata setter clears the cached description so ByteCount and WriteTo stay consistent.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Com.Zenvelin.SC.Network.RDEP.IO;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;

namespace Com.Zenvelin.SC.Network.RDEP.Packet.Body
{
    /// <summary>
    /// 文件正文
    /// </summary>
    public class FileBody : IPacketBody
    {
        /// <summary>
        /// Used both for the description text and for the byte counts written ahead of that text,
        /// so the two always agree.
        /// </summary>
        protected Encoding encoding = Settings.DefaultEncoding;

        /// <summary>
        /// 默认构造
        /// </summary>
        public FileBody()
        {
        }

        /// <summary>
        /// 编码构造
        /// </summary>
        /// <param name="encoding">Default:UTF-8</param>
        public FileBody(Encoding encoding)
            : this()
        {
            this.encoding = encoding;
        }

        /// <summary>
        /// <para>是否离开流打开</para>
        /// <para>当使用<see cref="SetFileData(System.IO.Stream,System.Int32,System.Boolean)"/>，leaveOpen=ture</para>
        /// <para>当调用Dispose时，当false则DataStream.Dispose()</para>
        /// </summary>
        protected bool leaveDataStreamOpen = false;
        /// <summary>
        /// Source of the file bytes: set by SetFileData on the sending side, or a MemoryStream
        /// created by LoadFileData on the receiving side. Reads start at its current position.
        /// </summary>
        private Stream dataStream = null;

        /// <summary>
        /// 数据流。
        /// 当<see cref="FileBody"/>调用Dispose方法时，该流会被释放。
        /// WriteTo会对这个流调用<see cref="Stream.Read(byte[],int,int)"/>，但没有调用该流的<see cref="Stream.Seek"/>
        /// </summary>
        protected Stream DataStream
        {
            get { return dataStream; }
        }

        /// <summary>
        /// Cached encoded description; null means it is rebuilt on the next access.
        /// </summary>
        private byte[] descriptionBytes;
        /// <summary>
        /// fileHash==null，则返回FileType的描述
        /// fileHash!=null，则返回FileName和FileHash的描述
        /// </summary>
        protected byte[] DescriptionBytes
        {
            get
            {
                if (descriptionBytes == null)
                {
                    // The chosen fragment type decides which fields follow; GetDescriptionType
                    // sets the order of preference.
                    FileBodyFragmentType desc = GetDescriptionType();

                    using (MemoryStream infoStream = new MemoryStream())
                    using (NetworkBinaryWriter infoWriter = new NetworkBinaryWriter(infoStream, encoding, false))
                    {
                        infoWriter.Write((byte)desc);
                        switch (desc)
                        {
                            case FileBodyFragmentType.FileType:
                                // The length counts the 8-byte FileSize plus the encoded type
                                // text; for example a 3-byte type gives 11, and the whole fragment
                                // is 1 + 4 + 11 = 16 bytes.
                                infoWriter.Write(8 + encoding.GetByteCount(FileType));//dataLength
                                infoWriter.Write(FileSize);
                                infoWriter.Write(FileType);
                                break;
                            case FileBodyFragmentType.FileNameAndDate:
                                // 16 covers the 8-byte size and the 8-byte millisecond date that
                                // come before the name.
                                infoWriter.Write(16 + encoding.GetByteCount(FileName));//dataLength
                                infoWriter.Write(FileSize);
                                // The date is written as whole milliseconds since
                                // Settings.BaseDate, with the cast dropping any fraction.
                                infoWriter.Write((long)FileDate.Subtract(Settings.BaseDate).TotalMilliseconds);
                                infoWriter.Write(FileName);
                                break;
                            case FileBodyFragmentType.FileNameAndHash:
                                // 32 covers size, date and a 16-byte hash, matching the 16 bytes
                                // that LoadFileDescription reads back.
                                infoWriter.Write(32 + encoding.GetByteCount(FileName));//dataLength
                                infoWriter.Write(FileSize);
                                infoWriter.Write((long)FileDate.Subtract(Settings.BaseDate).TotalMilliseconds);
                                infoWriter.Write(FileHash);
                                infoWriter.Write(FileName);
                                break;
                        }

                        // Captured inside the using block, because the writer owns infoStream and
                        // closes it when disposed.
                        descriptionBytes = infoStream.ToArray();
                    }
                }
                return descriptionBytes;
            }
        }

        private string fileType;
        /// <summary>
        /// 文件类型，不能为null。
        /// 如果<see cref="FileName"/>和<see cref="FileHash"/>是自由值时，保证<see cref="FileType"/>可用
        /// </summary>
        public string FileType
        {
            get { return fileType; }
            set
            {
                fileType = value;
                // Any metadata change invalidates the cached description, so the next ByteCount or
                // WriteTo rebuilds it.
                descriptionBytes = null;
            }
        }

        private string fileName;
        /// <summary>
        /// 文件名。如果文件类型没有区分名称	时，可以为空
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                descriptionBytes = null;
            }
        }


        private DateTime fileDate;
        /// <summary>
        /// 文件修改日期。如果文件类型没有区分文件名时，可以为空
        /// </summary>
        public DateTime FileDate
        {
            get { return fileDate; }
            set
            {
                fileDate = value;
                descriptionBytes = null;
            }
        }

        private byte[] fileHash;
        /// <summary>
        /// 文件Hash值。如果文件类型没有区分文件名和日期时，可以为空
        /// </summary>
        public byte[] FileHash
        {
            get { return fileHash; }
            set
            {
                fileHash = value;
                descriptionBytes = null;
            }
        }

        /// <summary>
        /// 文件流工作临时文件
        /// </summary>
        internal string TempFilePath
        {
            get { return tempFilePath; }
            set
            {
                // Changing the path drops the reference to dataStream, so later reads go to the
                // file at the new path instead.
                if (tempFilePath != value)
                {
                    tempFilePath = value;
                    dataStream = null;
                }
            }
        }

        private long fileSize;
        /// <summary>
        /// 文件原始长度
        /// </summary>
        public long FileSize
        {
            get { return fileSize; }
            set
            {
                // Negative sizes are rejected; setting the same size keeps the cached description.
                if (value < 0)
                    throw new ArgumentOutOfRangeException();

                if (fileSize != value)
                {
                    fileSize = value;
                    descriptionBytes = null;
                }
            }
        }

        private int fileDataLength;
        /// <summary>
        /// 文件数据长度
        /// </summary>
        public int FileDataLength
        {
            get { return fileDataLength; }
            // Set directly by SetFileData and LoadFileData; WriteTo treats a negative value as
            // uninitialised.
            set { fileDataLength = value; }
        }

        private string tempFilePath;


        #region IPackageBody 成员

        /// <summary>
        /// 消息正文的所占字节数
        /// </summary>
        public int ByteCount
        {
            get
            {
                // Description bytes, one FileData type byte, the 4-byte length and the data; for
                // example a 16-byte description with 100 data bytes gives 121.
                return DescriptionBytes.Length + 1/*partType*/ +
                    4 + fileDataLength;
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            if (dataStream != null)
            {
                // Streams handed in with leaveOpen stay open for their owner; streams opened or
                // created here are disposed.
                if (!leaveDataStreamOpen)
                    dataStream.Dispose();
                dataStream = null;
            }

            // The temporary file is deleted here, and any failure to delete is ignored so disposal
            // does not throw.
            if (tempFilePath != null && File.Exists(tempFilePath))
            {
                try
                {
                    File.Delete(tempFilePath);
                }
                catch { }
            }
        }

        /// <summary>
        /// 将文件的二进制信息保存到指定的路径
        /// </summary>
        /// <param name="filepath"></param>
        public void SaveFileDataTo(string filepath)
        {
            // When the data lives only in the temporary file, it is moved rather than copied. The
            // temporary file then no longer exists, and Dispose has nothing to delete.
            if (dataStream == null && !string.IsNullOrEmpty(tempFilePath))
            {
                File.Move(tempFilePath, filepath);
                return;
            }

            if (dataStream == null)
            {
                throw new InvalidOperationException();
            }

            // FileMode.Create overwrites any existing file at the target path.
            using (FileStream fileStream = new FileStream(filepath, FileMode.Create, FileAccess.Write))
            {
                this.SaveFileDataTo(fileStream);
            }
        }

        /// <summary>
        /// 将文件的二进制信息保存到指定的流
        /// </summary>
        /// <param name="stream"></param>
        public void SaveFileDataTo(Stream stream)
        {
            if (dataStream == null)
            {
                throw new InvalidOperationException();
            }

            byte[] buffer = new byte[4096];
            int count;
            // Copies from the stream's current position until Read returns 0, so the amount copied
            // is whatever remains in dataStream, not fileDataLength.
            while ((count = dataStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                stream.Write(buffer, 0, count);
            }
        }

        /// <summary>
        /// 设置要传输的文件数据
        /// </summary>
        /// <param name="filepath">文件的完全路径</param>
        /// <param name="startIndex">文件从该Index处开始传输，默认为0</param>
        /// <param name="byteCount">传输的字节数，默认为整个文件</param>
        public void SetFileData(string filepath, long startIndex, int byteCount)
        {
            SetFileData(new FileInfo(filepath), startIndex, byteCount);
        }

        /// <summary>
        /// 设置要传输的文件数据
        /// </summary>
        /// <param name="fileinfo">文件信息</param>
        /// <param name="startIndex">文件从该Index处开始传输，默认为0</param>
        /// <param name="byteCount">传输的字节数，默认为整个文件</param>
        public void SetFileData(FileInfo fileinfo, long startIndex, int byteCount)
        {
            if (!fileinfo.Exists)
                throw new FileNotFoundException();

            // The stream opened here is owned by this body, since leaveOpen is passed as false,
            // and is disposed in Dispose.
            FileStream fileStream = fileinfo.Open(FileMode.Open, FileAccess.Read);
            // FileSize becomes the whole file's length even when only byteCount bytes from
            // startIndex are sent.
            fileSize = fileStream.Length;
            fileStream.Seek(startIndex, SeekOrigin.Begin);
            SetFileData(fileStream, byteCount, false);
        }

        /// <summary>
        /// 设置要传输的文件数据
        /// </summary>
        /// <param name="stream">文件的数据流</param>
        /// <param name="count">传输的字节数，当为0时，没有数据段</param>
        /// <param name="leaveOpen">是否离开数据流打开</param>
        public void SetFileData(Stream stream, int count, bool leaveOpen)
        {
            // Reading later starts at the stream's current position; nothing here seeks it.
            this.dataStream = stream;
            this.fileDataLength = count;
            this.leaveDataStreamOpen = leaveOpen;
        }

        /// <summary>
        /// 从流装载数据。
        /// </summary>
        /// <param name="stream">数据流，基于<see cref="Packet.Header.MessageHeader"/>，提取了后的数据流</param>
        /// <param name="count">数据流的长度</param>
        public void LoadFrom(Stream stream, int count)
        {
            // Reset so that a body without any FileData fragment reports zero data bytes.
            fileDataLength = 0;

            int bytesLeft = count;
            // leaveOpen is true because the packet stream belongs to the caller and must stay
            // usable after this body is loaded.
            using (NetworkBinaryReader reader = new NetworkBinaryReader(stream, encoding, true))
            {
                while (bytesLeft > 0)
                {
                    FileBodyFragmentType fragType = (FileBodyFragmentType)reader.ReadByte();

                    if (fragType == FileBodyFragmentType.FileData)
                    {
                        // The FileData fragment consumes everything that remains, so it has to
                        // come last; bytesLeft - 1 accounts for the type byte just read.
                        LoadFileData(stream, reader, bytesLeft - 1);
                        break;
                    }

                    // Each description fragment costs its type byte, its 4-byte length and its
                    // data. Example: a count of 30 with an 11-byte FileType payload leaves 30 - 16
                    // = 14, and the FileData fragment then has 13 bytes, so its length field must
                    // say 9.
                    bytesLeft -= 1 + LoadFileDescription(reader, fragType);
                }
            }
        }

        /// <summary>
        /// 将数据写入流中。
        /// </summary>
        /// <param name="stream">数据流</param>
        public void WriteTo(Stream stream)
        {
            if (fileDataLength < 0)
                throw new InvalidOperationException("fileDataLength not initialized");

            Stream dataReadStream = null;
            bool disposeDataReadStream = false;

            // The data source is chosen in order: an explicit dataStream, then the temporary file
            // (opened here and closed at the end). A missing source is an error only when data is
            // expected.
            if (dataStream != null)
            {
                dataReadStream = dataStream;
            }
            else if (tempFilePath != null)
            {
                dataReadStream = new FileStream(tempFilePath, FileMode.Open, FileAccess.Read);
                disposeDataReadStream = true;
            }
            else if (fileDataLength > 0)
            {
                throw new InvalidOperationException("DataStream cannot be null");
            }

            // leaveOpen is true, so disposing the writer flushes but does not close the target
            // stream.
            using (NetworkBinaryWriter writer = new NetworkBinaryWriter(stream, encoding, true))
            {
                writer.Write(DescriptionBytes);
                writer.Write((byte)FileBodyFragmentType.FileData);
                // The declared length is fileDataLength, and the loop below copies at most that
                // many bytes.
                writer.Write(fileDataLength);

                if (fileDataLength > 0)
                {
                    byte[] buffer = new byte[4096];
                    int byteCount = 0;
                    int writeCount = fileDataLength;

                    if (dataReadStream == null)
                        throw new InvalidOperationException("DataStream not initialized");

                    // Each read asks for no more than the bytes still owed, so a longer source is
                    // not over-read; the loop also stops as soon as the source returns 0.
                    while (writeCount > 0 && (byteCount = dataReadStream.Read(buffer, 0, Math.Min(writeCount, buffer.Length))) > 0)
                    {
                        writer.Write(buffer, 0, byteCount);
                        writeCount -= byteCount;
                    }
                }
            }

            // Only a stream opened here for the temporary file is closed; dataStream stays with
            // the body.
            if (disposeDataReadStream)
                dataReadStream.Dispose();
        }

        #endregion

        #region object 成员

        public override string ToString()
        {
            return string.Format("[FileBody FileType={0}, FileName={1}, FileDate={2}, FileHash={3}]"
                , fileType
                , fileName
                , fileDate
                , fileHash == null ? null : BitConverter.ToString(FileHash)
                );
        }
        #endregion

        #region to be overried
        /// <summary>
        /// A non-empty hash gives FileNameAndHash; otherwise a non-empty name gives
        /// FileNameAndDate; otherwise a non-empty type gives FileType. With none of these set,
        /// building the description throws.
        /// </summary>
        protected virtual FileBodyFragmentType GetDescriptionType()
        {
            if (fileHash != null
                && fileHash.Length > 0)
            {
                return FileBodyFragmentType.FileNameAndHash;
            }
            else if (!string.IsNullOrEmpty(fileName))
            {
                return FileBodyFragmentType.FileNameAndDate;
            }
            else if (!string.IsNullOrEmpty(fileType))
            {
                return FileBodyFragmentType.FileType;
            }
            throw new RdepException("FileType not set");
        }

        protected virtual int LoadFileDescription(NetworkBinaryReader reader, FileBodyFragmentType descType)
        {
            // The Int32 length covers the fragment payload that follows it; the return value adds
            // the 4 bytes of the length field itself.
            int dataLength = reader.ReadInt32();
            switch (descType)
            {
                case FileBodyFragmentType.FileType:
                    // A payload of 8 bytes or less would leave no type text, so it is rejected.
                    if (dataLength <= 8)
                        throw new RdepException("Error FileBody fragment data length:" + dataLength.ToString());
                    FileSize = reader.ReadInt64();
                    FileType = reader.ReadString(dataLength - 8);
                    break;
                case FileBodyFragmentType.FileNameAndDate:
                    if (dataLength <= 16)
                        throw new RdepException("Error FileBody fragment data length:" + dataLength.ToString());
                    FileSize = reader.ReadInt64();
                    // Milliseconds are multiplied by 10000 to get 100-ns ticks and added to
                    // 1970-01-01 UTC.
                    FileDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Add(new TimeSpan(reader.ReadInt64() * 10000/*to tick*/));
                    FileName = reader.ReadString(dataLength - 16);
                    break;
                case FileBodyFragmentType.FileNameAndHash:
                    if (dataLength <= 32)
                        throw new RdepException("Error FileBody fragment data length:" + dataLength.ToString());
                    FileSize = reader.ReadInt64();
                    // Here the same tick conversion is added to Settings.BaseDate instead.
                    FileDate = Settings.BaseDate.Add(new TimeSpan(reader.ReadInt64() * 10000/*to tick*/));
                    // The hash is read as exactly 16 bytes, and the name takes the remaining
                    // dataLength - 32 bytes.
                    FileHash = reader.ReadBytes(16);
                    FileName = reader.ReadString(dataLength - 32);
                    break;
                default:
                    throw new RdepException("Error FileBodyFragmentType");
            }
            // Lets LoadFrom subtract the whole fragment after its type byte.
            return 4 + dataLength;//4:fileData length size
        }

        protected virtual void LoadFileData(Stream stream, NetworkBinaryReader reader, int byteCount)
        {
            bool leaveOpen = false;

            this.fileDataLength = reader.ReadInt32();

            // byteCount is everything left after the type byte, so it must equal the 4-byte length
            // field plus the data; for example 104 remaining bytes require a declared length of
            // 100.
            if (4 + fileDataLength != byteCount)
                throw new RdepException("Error FileBody's file length:" + fileDataLength);

            Stream dataWriter;
            // An existing temporary file receives the data directly. Otherwise a new MemoryStream
            // becomes dataStream, owned by this body and disposed later.
            if (!string.IsNullOrEmpty(tempFilePath) && File.Exists(tempFilePath))
            {
                dataWriter = new FileStream(tempFilePath, FileMode.Open, FileAccess.Write);
                leaveOpen = true;
            }
            else
            {
                dataWriter = dataStream = new MemoryStream();
                leaveDataStreamOpen = false;
            }

            if (fileDataLength > 0)
            {
                byte[] buffer;
                int bytesRead, bytesLeft = fileDataLength;

                // The buffer is never larger than 4096 bytes, and is smaller for short data.
                buffer = new byte[Math.Min(4096, bytesLeft)];
                while (bytesLeft > 0)
                {
                    bytesRead = stream.Read(buffer, 0, Math.Min(bytesLeft, buffer.Length));
                    // The stream ending before the declared length has arrived is an error.
                    if (bytesRead == 0)
                        throw new EndOfStreamException();
                    dataWriter.Write(buffer, 0, bytesRead);
                    bytesLeft -= bytesRead;
                }
            }

            // Here leaveOpen marks the temporary-file case. That stream is closed because the data
            // is reached again through TempFilePath.
            if (leaveOpen)
            {
                dataWriter.Dispose();
                dataWriter = null;
            }
            else if (dataWriter.CanSeek)
            {
                // Rewinds the memory stream to the start of the data, since SaveFileDataTo and
                // WriteTo read from the current position.
                dataWriter.Seek(-fileDataLength, SeekOrigin.Current);
            }
        }
        #endregion
    }//end of FileBody
}
