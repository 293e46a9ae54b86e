/*
 * A shared singleton body that carries no bytes: it reports size zero, writes nothing, and accepts
 * a load only of zero bytes.
 */
using System;
using System.IO;

namespace Com.Zenvelin.SC.Network.RDEP.Packet.Body
{
    /// <summary>
    /// 空数据包体
    /// </summary>
    public class EmptyPacketBody : IPacketBody
    {
        public static EmptyPacketBody Instance
        {
            get { return instance; }
        }

        private static EmptyPacketBody instance = new EmptyPacketBody();

        private EmptyPacketBody()
        {
        }

        #region IPacketBody 成员

        public void LoadFrom(Stream stream, int count)
        {
            // Only a zero count is accepted, and the stream is never touched.
            if (count != 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
        }

        public void WriteTo(Stream stream)
        {
        }

        public int ByteCount
        {
            get { return 0; }
        }

        #endregion
    }
}
