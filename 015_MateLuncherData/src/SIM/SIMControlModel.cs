/*
 * Reuses UClassControlType for SIM control, so the control travels as names such as "Open" or
 * "Exit".
 */
using MateLuncher.Data.UClass;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.SIM
{
    /// <summary>
    /// 教学管理控制Simc切换之前最后画面的时间
    /// </summary>
    public class SIMControlModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public UClassControlType Control { get; set; }
    }
}
