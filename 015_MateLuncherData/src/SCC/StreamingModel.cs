using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.SCC
{
    /// <summary>
    /// Serialized by name. unknow is the zero value, but SCHInfoModel starts at D_OPS.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum StreamingModel
    {
        unknow,
        /// <summary>
        /// 物理模式
        /// </summary>
        D_OPS,
        /// <summary>
        /// 逻辑模式
        /// </summary>
        copy,
        extend,
        /// <summary>
        /// 单主屏
        /// </summary>
        onlyone
    }
}
