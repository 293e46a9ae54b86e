/*
 * Writes numbers, bytes, strings and dates to a stream in big-endian order, as the counterpart of
 * NetworkBinaryReader. Each numeric overload gets the host-order bytes from BitConverter, reverses
 * them on a little-endian host and writes them in one call. Strings and character arrays are
 * written as their encoded bytes only, with no length prefix, so the caller must write any length
 * separately, as FileBody does. Dispose flushes a borrowed stream or closes an owned one, then
 * drops the reference.
 */
using System;
using System.IO;
using System.Text;

namespace Com.Zenvelin.SC.Network.RDEP.IO
{
    /// <summary>
    /// 以.NET网络字节顺序(Big-endian)，写入双精度、长、和其他基元数据类型的二进制值，并且支持以特定编码写入字符串
    /// </summary>
    public class NetworkBinaryWriter : IDisposable
    {
        // Vars
        /// <summary>
        /// 写入的基础流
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
        /// 初始化Writer
        /// </summary>
        /// <param name="output">输出流</param>
        /// <param name="encoding">流的基础字符编码</param>
        /// <param name="leaveOpen">是否离开流打开</param>
        public NetworkBinaryWriter(Stream output, Encoding encoding, bool leaveOpen)
        {
            this.stream = output;
            this.encoding = encoding;
            this.leaveOpen = leaveOpen;
        }

        /// <summary>
        /// 初始化Writer
        /// </summary>
        /// <param name="output">输出流</param>
        /// <param name="encoding">流的基础字符编码</param>
        public NetworkBinaryWriter(Stream output, Encoding encoding) : this(output, encoding, false) { }


        /// <summary>
        /// 初始化Writer
        /// </summary>
        /// <param name="output">输出流</param>
        public NetworkBinaryWriter(Stream output) : this(output, Settings.DefaultEncoding) {}

        /// <summary>
        /// 关闭写入流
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
            // When leaveOpen is set the stream belongs to the caller, so it is flushed to push out
            // buffered bytes but stays open; otherwise this writer closes it.
            if (disposing && this.stream != null)
            {
                if (this.leaveOpen)
                {
                    this.stream.Flush();
                }
                else
                {
                    this.stream.Close();
                }
            }
            // Cleared in every case, so any later write on a disposed writer fails.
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
        /// 将一个字节值写入当前流中
        /// </summary>
        /// <param name="value">一个字节值</param>
        public virtual void Write(byte value)
        {
            // A one-element array is allocated on each call.
            stream.Write(new byte[] { value }, 0, 1);
        }
        /// <summary>
        /// 将一个字节数组写入当前流中
        /// </summary>
        /// <param name="value">字节数组</param>
        public virtual void Write(byte[] value)
        {
            // value must be non-null, and its whole length is written.
            stream.Write(value, 0, value.Length);
        }
        /// <summary>
        /// 将一个字节数组写入当前流中
        /// </summary>
        /// <param name="buffer">字节数组</param>
        /// <param name="index">字节数组中开始写入的起始点</param>
        /// <param name="count">要写入的字节数</param>
        public virtual void Write(byte[] buffer, int index, int count)
        {
            stream.Write(buffer, index, count);
        }
        /// <summary>
        /// 将字符数组写入当前流，对流使用指定的编码，并根据所使用的编码推进该流的当前位置
        /// </summary>
        /// <param name="chars">非空字符数组</param>
        public virtual void Write(char[] chars)
        {
            // Null is rejected explicitly; an empty array writes nothing.
            if (chars == null)
            {
                throw new ArgumentNullException("chars");
            }
            // Only the encoded bytes are written, so the reading side must be given the byte
            // count, not the character count.
            byte[] bytes = this.encoding.GetBytes(chars, 0, chars.Length);
            stream.Write(bytes, 0, bytes.Length);
        }
        /// <summary>
        /// 将一个字符串写入当前流中
        /// </summary>
        /// <param name="value">要写入的字符串</param>
        public virtual void Write(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // The byte count depends on the encoding. Callers that need a length prefix compute it
            // with the same encoding, as FileBody does with GetByteCount.
            byte[] bytes = this.encoding.GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
        }
        /// <summary>
        /// 将一个8字节浮点值值写入当前流中，并将流的位置提升 8 个字节
        /// </summary>
        /// <param name="value">浮点值</param>
        public virtual void Write(double value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            // Reverses the host's little-endian bytes into network order.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            stream.Write(bytes, 0, bytes.Length);
        }
        /// <summary>
        /// 将一个2字节带符号整数值值写入当前流中，并将流的位置提升 2 个字节
        /// </summary>
        /// <param name="value">带符号整数值</param>
        public virtual void Write(short value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            stream.Write(bytes, 0, bytes.Length);
        }
        /// <summary>
        /// 将一个4字节带符号整数值值写入当前流中，并将流的位置提升 4 个字节
        /// </summary>
        /// <param name="value">带符号整数值</param>
        public virtual void Write(int value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                // For example, 258 yields 02 01 00 00 on a little-endian host and is written as 00
                // 00 01 02.
                Array.Reverse(bytes);
            }
            stream.Write(bytes, 0, bytes.Length);
        }
        /// <summary>
        /// 将一个8字节带符号整数值值写入当前流中，并将流的位置提升 8 个字节
        /// </summary>
        /// <param name="value">带符号整数值</param>
        public virtual void Write(long value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            stream.Write(bytes, 0, bytes.Length);
        }
        /// <summary>
        /// 将一个4字节浮点值值写入当前流中，并将流的位置提升 4 个字节
        /// </summary>
        /// <param name="value">浮点值</param>
        public virtual void Write(float value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            stream.Write(bytes, 0, bytes.Length);
        }
        /// <summary>
        /// 将一个2字节无符号整数值值写入当前流中，并将流的位置提升 2 个字节
        /// </summary>
        /// <param name="value">无符号整数值</param>
        public virtual void Write(ushort value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                // Unsigned values take the same path, writing 2, 4 or 8 bytes according to the
                // type.
                Array.Reverse(bytes);
            }
            stream.Write(bytes, 0, bytes.Length);
        }
        /// <summary>
        /// 将一个4字节无符号整数值值写入当前流中，并将流的位置提升 4 个字节
        /// </summary>
        /// <param name="value">无符号整数值</param>
        public virtual void Write(uint value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            stream.Write(bytes, 0, bytes.Length);
        }
        /// <summary>
        /// 将一个8字节无符号整数值值写入当前流中，并将流的位置提升 8 个字节
        /// </summary>
        /// <param name="value">无符号整数值</param>
        public virtual void Write(ulong value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            stream.Write(bytes, 0, bytes.Length);
        }
        /// <summary>
        /// 通过转换之前偏移转换，将一个8字节无符号整数值值写入当前流中，并将流的位置提升 8 个字节
        /// </summary>
        /// <param name="value">无符号整数值</param>
        public virtual void Write(DateTime value)
        {
            // Milliseconds since Settings.BaseDate, truncated toward zero by the cast: 1.9 ms
            // after the base is written as 1, and dates before the base give negative values.
            this.Write((Int64)value.Subtract(Settings.BaseDate).TotalMilliseconds);
        }
    }//end of class  NetworkBinaryWriter
}
