/*
 * Base for typed packets. It writes the 4-byte header, then the body length as an int through
 * NetworkBinaryWriter, then the body bytes; ByteCount totals those parts.
 */
using System.IO;
using System.Security.Cryptography;

using Com.Zenvelin.SC.Network.RDEP.IO;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;

namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    /// <summary>
    /// 数据包
    /// </summary>
    public abstract class RdepPacket<H, B>
        where H : PacketHeader
        where B : IPacketBody
    {
        #region 属性

        public abstract H Header { get; }

        public abstract B Body { get; set; }

        #endregion

        #region IMessage 成员

        /// <summary>
        /// Subclasses such as HandshakePacket narrow this.
        /// </summary>
        public virtual bool AllowEncrypt
        {
            get { return true; }
        }

        public int ByteCount
        {
            // The header size is counted twice: four header bytes plus the four-byte int length
            // prefix. A 10-byte body gives 18.
            get { return PacketHeader.ByteCount * 2 + Body.ByteCount; }
        }

        #endregion

        public virtual void WriteTo(Stream stream)
        {
            Header.WriteTo(stream);

            using (NetworkBinaryWriter writer = new NetworkBinaryWriter(stream,
                Settings.DefaultEncoding, true))
            {
                writer.Write(Body.ByteCount);
            }

            Body.WriteTo(stream);
        }
    }
}
