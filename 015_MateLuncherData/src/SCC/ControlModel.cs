/*
 * Screen blanking commands; the type-level converter makes every use serialize as "powoff" or
 * "recover".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.SCC
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ControlModel
    {
        /// <summary>
        /// 黑屏不关窗
        /// </summary>
        powoff,
        /// <summary>
        /// 取消黑屏
        /// </summary>
        recover

    }
}
