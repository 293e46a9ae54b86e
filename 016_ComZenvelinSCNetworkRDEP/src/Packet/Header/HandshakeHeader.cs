/*
 * Header with major type 0x00. HandshakeType is cast to and from the minor byte, so a
 * default-constructed header reads as the numeric value 0.
 */
namespace Com.Zenvelin.SC.Network.RDEP.Packet.Header
{
    /// <summary>
    /// 握手包头
    /// </summary>
    public class HandshakeHeader : PacketHeader
    {
        public HandshakeHeader()
            : base(0x00)
        {
        }

        public HandshakeHeader(HandshakeType type)
            : this()
        {
            HandshakeType = type;
        }

        public HandshakeType HandshakeType
        {
            get { return (HandshakeType)MinorType; }
            set { MinorType = (byte)value; }
        }
    }
}
