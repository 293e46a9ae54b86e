using Newtonsoft.Json;

namespace Com.Zenvelin.DataModel
{
    /// <summary>
    /// 数据传输参数
    /// </summary>
    public class DataModel
    {
        /// <summary>
        /// json 序列化
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Serializes the runtime type, so subclass members are included too.
            return JsonConvert.SerializeObject(this);
        }
    }
}
