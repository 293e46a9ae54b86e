/*
 * Header with major type 0x7F. TextType is cast to and from the minor byte and defaults to numeric
 * 0.
 */
namespace Com.Zenvelin.SC.Network.RDEP.Packet.Header
{
    public class TextHeader : PacketHeader
    {
        public TextHeader()
            : base(0x7F)
        {
        }

        public TextHeader(TextType type)
            : this()
        {
            TextType = type;
        }

        public TextType TextType
        {
            get { return (TextType)MinorType; }
            set { MinorType = (byte)value; }
        }
    }
}
