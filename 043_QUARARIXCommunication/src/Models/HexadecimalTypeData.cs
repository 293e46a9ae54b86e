namespace QUARARIX.Communication.Models
{
    /// <summary>
    /// 16进制类型MType=0x0030
    /// </summary>
    public class HexadecimalTypeData
    {
        /// <summary>
        /// 数据内容
        /// </summary>
        public byte[] Datas { set; get; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public HexadecimalTypeData()
        {
        }
    }
}
