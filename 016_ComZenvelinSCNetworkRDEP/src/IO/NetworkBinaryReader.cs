/*
 * Reads fixed-size numbers, raw bytes, strings and dates from a stream in big-endian order. Every
 * fixed-size read first fills the shared 8-byte buffer through FillMyBuffer, which loops until the
 * exact count has arrived or throws EndOfStreamException. On a little-endian host it then reverses
 * the bytes before converting them with BitConverter. Strings carry no length of their own, so the
 * caller passes the byte count. Dispose and Close close the stream only when leaveOpen is false,
 * but they always drop the reference, so no read works afterwards.
 */
using System;
using System.IO;
using System.Text;

namespace Com.Zenvelin.SC.Network.RDEP.IO
{
    /// <summary>
    /// 以.NET网络字节顺序(Big-endian)，读取双精度、长、和其他基元数据类型的二进制值，并且支持以特定编码读取字符串
    /// </summary>
    public class NetworkBinaryReader : IDisposable
    {
        // Vars
        /// <summary>
        /// 读取的基础流
        /// </summary>
        protected Stream stream;
        /// <summary>
        /// 流的基础字符编码
        /// </summary>
        protected Encoding encoding;
        /// <summary>
        /// 是否离开流打开
        /// </summary>
        protected bool leaveOpen = false;
        /// <summary>
        /// 缓存
        /// </summary>
        protected readonly byte[] buffer = new byte[8];


        //public methods
        /// <summary>
        /// 初始化Reader
        /// </summary>
        /// <param name="input">输入流</param>
        /// <param name="encoding">流的基础字符编码</param>
        /// <param name="leaveOpen">是否离开流打开</param> 
		public NetworkBinaryReader(Stream input, Encoding encoding, bool leaveOpen)
        {
            this.stream = input;
            this.encoding = encoding;
            this.leaveOpen = leaveOpen;
        }

        /// <summary>
        /// 初始化Reader
        /// </summary>
        /// <param name="input">输入流</param>
        /// <param name="encoding">流的基础字符编码</param>
        public NetworkBinaryReader(Stream input, Encoding encoding)
            : this(input, encoding, false) { }

        /// <summary>
        /// 初始化Reader
        /// </summary>
        /// <param name="input">输入流</param>
        public NetworkBinaryReader(Stream input)
			:this(input, Settings.DefaultEncoding, false){}

        /// <summary>
        /// 初始化Reader
        /// </summary>
        /// <param name="encoding">流的基础字符编码</param>
        public NetworkBinaryReader(Encoding encoding) 
        {
            // This constructor leaves stream null and sets leaveOpen, so disposal never closes
            // anything; reads need the protected stream field assigned first.
            this.encoding = encoding;
            this.leaveOpen = true;
        }

        /// <summary>
        /// 关闭读取流
        /// </summary>
        public void Close()
        {
            this.Dispose(true);
        }
        /// <summary>
        /// 资源释放
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The stream is closed only on explicit disposal, and only when this reader owns it.
            if (disposing && !leaveOpen && this.stream != null)
            {
                this.stream.Close();
            }

            // Cleared in every case, so a disposed reader fails on its next read instead of
            // reaching the stream.
            this.stream = null;
        }
        /// <summary>
        /// 资源释放
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// 从当前流中读取下一个字节并使流的当前位置提升 1 个字节
        /// </summary>
        public virtual byte ReadByte()
        {
            // Single bytes go through Stream.ReadByte, where -1 signals the end of the stream.
            FillMyBuffer(1);
            return buffer[0];
        }
        /// <summary>
        /// 从当前流中读取指定数量的字节并将其写入字节数组中
        /// </summary>
        /// <param name="numBytes">读取的字节数</param>
        public virtual byte[] ReadBytes(int numBytes)
        {
            // The full array is allocated up front; a numBytes of 0 returns an empty array without
            // touching the stream.
            byte[] bytes = new byte[numBytes];
            int index = 0;
            while (index < numBytes)
            {
                // Read may return fewer bytes than asked, so the loop continues until all numBytes
                // have arrived; a return of 0 before that means the stream ended.
                int readBytes = this.stream.Read(bytes, index, numBytes - index);
                if (readBytes == 0)
                {
                    throw new EndOfStreamException("Attempted to read past the end of the stream.");
                }
                index += readBytes;
            }
            return bytes;
        }
        /// <summary>
        /// 从当前流中读取指定数量的字节并从流中读取一个字符串，然后根据指定的编码方式将流编码为字符串
        /// </summary>
        /// <param name="numBytes">读取的字节数</param>
        public virtual string ReadString(int numBytes)
        {
            // numBytes counts encoded bytes, not characters, so with a multi-byte encoding fewer
            // characters come back.
            return this.encoding.GetString(this.ReadBytes(numBytes));
        }
        /// <summary>
        /// 从当前流中读取 8 字节浮点值，并使流的当前位置提升 8 个字节
        /// </summary>
        public virtual double ReadDouble()
        {
            this.FillMyBuffer(8);
            // Network order is big-endian, so on a little-endian host the bytes are flipped before
            // conversion.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(this.buffer, 0, 8);
            }
            return BitConverter.ToDouble(this.buffer, 0);
        }
        /// <summary>
        /// 从当前流中读取 2 字节带符号整数，并使流的当前位置提升 2 个字节
        /// </summary>
        public virtual short ReadInt16()
        {
            this.FillMyBuffer(2);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(this.buffer, 0, 2);
            }
            return BitConverter.ToInt16(this.buffer, 0);
        }
        /// <summary>
        /// 从当前流中读取 4 字节带符号整数，并使流的当前位置提升 4 个字节
        /// </summary>
        public virtual int ReadInt32()
        {
            this.FillMyBuffer(4);
            if (BitConverter.IsLittleEndian)
            {
                // For example, the bytes 00 00 01 02 become 02 01 00 00 after reversal and convert
                // to 258.
                Array.Reverse(this.buffer, 0, 4);
            }
            return BitConverter.ToInt32(this.buffer, 0);
        }
        /// <summary>
        /// 从当前流中读取 8 字节带符号整数，并使流的当前位置提升 8 个字节
        /// </summary>
        public virtual long ReadInt64()
        {
            this.FillMyBuffer(8);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(this.buffer, 0, 8);
            }
            return BitConverter.ToInt64(this.buffer, 0);
        }
        /// <summary>
        /// 从当前流中读取 4 字节浮点值，并使流的当前位置提升 4 个字节
        /// </summary>
        public virtual float ReadSingle()
        {
            this.FillMyBuffer(4);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(this.buffer, 0, 4);
            }
            return BitConverter.ToSingle(this.buffer, 0);
        }
        /// <summary>
        /// 从当前流中读取 2 字节无符号整数，并使流的当前位置提升 2 个字节
        /// </summary>
        public virtual ushort ReadUInt16()
        {
            this.FillMyBuffer(2);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(this.buffer, 0, 2);
            }
            // The unsigned conversion reads a leading FF byte as a large positive value; for
            // example FF FF becomes 65535.
            return BitConverter.ToUInt16(this.buffer, 0);
        }
        /// <summary>
        /// 从当前流中读取 4 字节无符号整数，并使流的当前位置提升 4 个字节
        /// </summary>
        public virtual uint ReadUInt32()
        {
            this.FillMyBuffer(4);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(this.buffer, 0, 4);
            }
            return BitConverter.ToUInt32(this.buffer, 0);
        }
        /// <summary>
        /// 从当前流中读取 8 字节无符号整数，并使流的当前位置提升 8 个字节
        /// </summary>
        public virtual ulong ReadUInt64()
        {
            this.FillMyBuffer(8);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(this.buffer, 0, 8);
            }
            return BitConverter.ToUInt64(this.buffer, 0);
        }
        /// <summary>
        /// 从当前流中读取 8 字节无符号整数，并使流的当前位置提升 8 个字节，最后通过偏移基础时间转换为时间格式。
        /// </summary>
        public virtual DateTime ReadDate()
        {
            // The wire value is a signed count of milliseconds from Settings.BaseDate, the same
            // form that NetworkBinaryWriter.Write(DateTime) produces.
            return Settings.BaseDate.AddMilliseconds(this.ReadInt64());
        }

        // private methods
        /// <summary>
        /// 在<see cref="NetworkBinaryReader"/>中填充一定数量的字节
        /// </summary>
        /// <param name="numBytes">要填充的字节数</param>
        private void FillMyBuffer(int numBytes)
        {
            int index = 0;
            int read = 0;
            // A length of 1 uses the single-byte read, whose end-of-stream signal is -1 rather
            // than 0.
            if (numBytes == 1)
            {
                read = this.stream.ReadByte();
                if (read == -1)
                {
                    throw new EndOfStreamException("Attempted to read past the end of the stream.");
                }
                this.buffer[0] = (byte)read;
            }
            else
            {
                do
                {
                    // Each pass asks only for the bytes still missing and appends them at index;
                    // partial reads are normal on network streams.
                    read = this.stream.Read(this.buffer, index, numBytes - index);
                    if (read == 0)
                    {
                        throw new EndOfStreamException("Attempted to read past the end of the stream.");
                    }
                    index += read;
                }
                while (index < numBytes);
            }
        }
    }//end of class  NetworkBinaryReader
}
