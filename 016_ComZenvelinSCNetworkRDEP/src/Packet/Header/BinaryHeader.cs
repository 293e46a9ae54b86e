/*
 * Header for binary packets, with the major type byte fixed at 0x02.
 */
namespace Com.Zenvelin.SC.Network.RDEP.Packet.Header
{
    /// <summary>
    /// 二进制传输数据包头
    /// </summary>
    public class BinaryHeader : PacketHeader
    {
        public BinaryHeader()
            : base(0x02)
        {
        }
    }
}
