/*
 * Screen link roles. JSON uses the member names, such as "owner", while the Description attributes
 * hold display text that serialization does not use.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.SCC
{
    // 屏幕当前链接状态
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ScreenStateModel
    {
        [Description("未知")]
        unknow,
        [Description("主屏")]
        owner,
        [Description("副屏")]
        sub,
        [Description("单屏")]
        onlyone,
        [Description("无Box")]
        nobox
    }
}
