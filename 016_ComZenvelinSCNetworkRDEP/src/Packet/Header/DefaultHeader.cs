/*
 * A concrete header that takes any major type, and optionally a minor type, directly from its
 * caller.
 */
namespace Com.Zenvelin.SC.Network.RDEP.Packet.Header
{
    public class DefaultHeader : PacketHeader
    {
        public DefaultHeader(byte majorType)
            : base(majorType)
        {
        }

        public DefaultHeader(byte majorType, byte minorType)
            : base(majorType, minorType)
        {
        }
    }
}
