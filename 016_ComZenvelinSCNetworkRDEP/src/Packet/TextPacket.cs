/*
 * A text packet that pairs a TextHeader (major type 0x7F) with a TextBody, and the TextType
 * constructor writes the header's minor byte. The explicit IPacket members return the same header
 * and body as their base types.
 */
using Com.Zenvelin.SC.Network.RDEP.Packet.Body;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;

namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    /// <summary>
    /// 文本传输包
    /// </summary>
    public class TextPacket : RdepPacket<TextHeader, TextBody>, IPacket
    {
        public TextPacket()
        {
        }

        public TextPacket(TextType type)
            : this()
        {
            header.TextType = type;
        }

        #region 属性

        private TextHeader header = new TextHeader();
        public override TextHeader Header
        {
            get { return header; }
        }

        PacketHeader IPacket.Header
        {
            get { return this.Header; }
        }

        private TextBody body = new TextBody();
        /// <summary>
        /// The setter replaces the body object that ByteCount and WriteTo use next.
        /// </summary>
        public override TextBody Body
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

        public override string ToString()
        {
            return string.Format("[TextPacket Body={0}]", body);
        }

        #endregion
    }
}
