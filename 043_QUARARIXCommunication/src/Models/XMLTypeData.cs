namespace QUARARIX.Communication.Models
{
    /// <summary>
    /// XML类型MType=0x0049
    /// </summary>
    public class XMLTypeData
    {
        /// <summary>
        /// XML格式
        /// </summary>
        public string XMLData { set; get; }
    }
}
