/*
 * Exposes the base body's byte buffer as Data without copying, so both sides share one array.
 */
namespace Com.Zenvelin.SC.Network.RDEP.Packet.Body
{
    /// <summary>
    /// 不做任何处理的二进制数据包
    /// </summary>
    public class BinaryBody : PacketBody
    {
        #region 属性

        public byte[] Data
        {
            get { return bytes; }
            set { bytes = value; }
        }

        #endregion
    }
}
