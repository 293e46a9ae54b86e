/*
 * A handshake packet with major type 0x00 whose minor byte holds the HandshakeType. The body is
 * created lazily on first read and dropped whenever the type changes. A packet moved to another
 * handshake step therefore starts with an empty body.
 */
using Com.Zenvelin.SC.Network.RDEP.Packet.Body;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;

namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    public class HandshakePacket : RdepPacket<HandshakeHeader, HandshakeBody>, IPacket
    {
        public HandshakePacket()
        {
        }

        public HandshakePacket(HandshakeType type)
        {
            HandshakeType = type;
        }

        #region 属性

        private HandshakeHeader header = new HandshakeHeader();
        public override HandshakeHeader Header
        {
            get { return header; }
        }

        PacketHeader IPacket.Header
        {
            get { return this.Header; }
        }

        public HandshakeType HandshakeType
        {
            get { return header.HandshakeType; }
            set
            {
                header.HandshakeType = value;
                // Clearing the body here makes the next Body read create a fresh HandshakeBody
                // rather than keep data meant for the old type.
                body = null;
            }
        }

        public override bool AllowEncrypt
        {
            // Compares the enum's numeric values, so only types ordered after Ready allow
            // encryption.
            get { return header.HandshakeType > HandshakeType.Ready; }
        }

        private HandshakeBody body;
        public override HandshakeBody Body
        {
            get
            {
                if (body == null)
                {
                    body = new HandshakeBody();
                }
                return body;
            }
            set { body = value; }
        }

        IPacketBody IPacket.Body
        {
            get { return this.Body; }
        }

        #endregion
    }
}
