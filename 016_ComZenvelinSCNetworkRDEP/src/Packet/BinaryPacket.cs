/*
 * Carries raw bytes in a packet whose header has major type 0x02, and exposes the header's minor
 * byte as MessageType. The typed Header and Body overrides feed RdepPacket's size and write logic.
 * The explicit IPacket members hand out the same objects as PacketHeader and IPacketBody.
 */
using Com.Zenvelin.SC.Network.RDEP.Packet.Body;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;

namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    public class BinaryPacket : RdepPacket<BinaryHeader, BinaryBody>, IPacket
    {
        public BinaryPacket()
        {
        }

        #region 属性

        private BinaryHeader header = new BinaryHeader();
        public override BinaryHeader Header
        {
            get { return header; }
        }

        PacketHeader IPacket.Header
        {
            get { return this.Header; }
        }

        public byte MessageType
        {
            get { return header.MinorType; }
            set { header.MinorType = value; }
        }

        private BinaryBody body = new BinaryBody();
        public override BinaryBody Body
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

        /// <summary>
        /// The value printed as MessageVersion is the header's minor byte, the same byte
        /// MessageType reads and writes.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[BinaryPacket MessageVersion={0}, DataByteCount={1}]",
                MessageType, Body.ByteCount);
        }

        #endregion
    }
}
