/*
 * Header with major type 0x01 whose minor byte is read and written as a FilePacketType by plain
 * casts, so unknown values pass through unchecked.
 */
namespace Com.Zenvelin.SC.Network.RDEP.Packet.Header
{
    /// <summary>
    /// 文件传输数据包头
    /// </summary>
    public class FileHeader : PacketHeader
    {
        public FileHeader()
            : base(0x01)
        {
        }

        public FileHeader(FilePacketType type)
            : base(0x01, (byte)type)
        {
        }

        public FilePacketType PacketType
        {
            get { return (FilePacketType)MinorType; }
            set { MinorType = (byte)value; }
        }
    }
}
