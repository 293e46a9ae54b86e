namespace QUARARIX.Communication.Models
{
    /// <summary>
    /// Json类型MType=0x0029
    /// </summary>
    public class JsonTypeData
    {
        /// <summary>
        /// json字符串
        /// </summary>
        public string Json { get; }

        /// <summary>
        /// 生成对象
        /// </summary>
        /// <param name="json">Json字符串</param>
        public JsonTypeData(string json)
        {
            // The string is stored as given; null or malformed JSON is not rejected here.
            Json = json;
        }
    }
}
