using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.SCP
{
    /// <summary>
    /// The attribute on the enum itself makes every use serialize as "start" or "stop".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AiModel
    {
        /// <summary>
        /// 开启
        /// </summary>
        start,
        /// <summary>
        /// 关闭
        /// </summary>
        stop
    }
}
