/*
 * A file-transfer packet that pairs a FileHeader (major type 0x01) with a FileBody, with the minor
 * byte carrying the FilePacketType. Dispose and both SaveFile overloads are forwarded to the body,
 * so the packet owns the body's resources. The explicit IPacket members expose the same header and
 * body through their base types.
 */
using System;
using System.IO;

using Com.Zenvelin.SC.Network.RDEP.Packet.Body;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;

namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    /// <summary>
    /// 文件传输包
    /// </summary>
    public class FilePacket : RdepPacket<FileHeader, FileBody>, IPacket, IDisposable
    {
        public FilePacket()
        {
        }

        public FilePacket(FilePacketType packetType)
            : this()
        {
            header.PacketType = packetType;
        }

        #region 属性

        private FileHeader header = new FileHeader();
        public override FileHeader Header
        {
            get { return header; }
        }

        PacketHeader IPacket.Header
        {
            get { return this.Header; }
        }

        private FileBody body = new FileBody();
        public override FileBody Body
        {
            get { return body; }
            set { body = value; }
        }

        IPacketBody IPacket.Body
        {
            get { return this.Body; }
        }

        #endregion

        #region 方法

        #region IDisposable 成员

        /// <summary>
        /// Disposes whichever body is current, including one assigned through the Body setter.
        /// </summary>
        public void Dispose()
        {
            body.Dispose();
        }

        #endregion

        public void SaveFile(string filepath)
        {
            body.SaveFileDataTo(filepath);
        }

        public void SaveFile(Stream stream)
        {
            body.SaveFileDataTo(stream);
        }

        public override string ToString()
        {
            return string.Format("[FilePacket Body={0}]", body);
        }

        #endregion
    }
}
