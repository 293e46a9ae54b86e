using Newtonsoft.Json;

namespace MateLuncher.Data.SiderBar
{
    /// <summary>
    /// Json转换实体基类
    /// </summary>
    public class SiderBarBaseModel
    {
        /// <summary>
        /// 回到Json对象
        /// </summary>
        /// <returns>JSON对像</returns>
        public override string ToString()
        {
            // Uses default settings, so null properties are written as null, unlike the protocol
            // envelopes.
            return JsonConvert.SerializeObject(this);
        }

    }
}
