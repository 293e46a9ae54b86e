/*
 * Holds a body as one byte array, filled from a stream with exactly the requested count and
 * written back unchanged. ByteCount is the array length, or zero when there is no array.
 */
using System.IO;

namespace Com.Zenvelin.SC.Network.RDEP.Packet.Body
{
    /// <summary>
    /// 数据包体
    /// </summary>
    public abstract class PacketBody : IPacketBody
    {
        protected byte[] bytes;

        #region IPacketBody 成员

        public virtual int ByteCount
        {
            get { return bytes == null ? 0 : bytes.Length; }
        }

        public virtual void LoadFrom(Stream stream, int count)
        {
            if (count < 0)
            {
                throw new System.ArgumentOutOfRangeException("count");
            }

            // A buffer whose length already matches is reused and overwritten in place; a count of
            // zero yields an empty array.
            if (bytes == null || bytes.Length != count)
            {
                bytes = new byte[count];
            }

            int readedCount = 0;
            // Stream.Read may return fewer bytes than asked, so reading repeats until count is
            // reached; a return of zero means the stream ended early.
            while (readedCount < count)
            {
                int length = stream.Read(bytes, readedCount, count - readedCount);
                if (length == 0)
                {
                    throw new EndOfStreamException();
                }
                readedCount += length;
            }
        }

        public virtual void WriteTo(Stream stream)
        {
            if (bytes != null && bytes.Length != 0)
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        #endregion

        #region 构造函数

        protected PacketBody()
        {
        }

        #endregion
    }
}
