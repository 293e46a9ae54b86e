/*
 * A control command from the teaching client, written by name, with a free-form string parameter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.UClass
{
    /// <summary>
    /// 教学管理客户端发送来的命令
    /// </summary>
    public class UClassControlModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public UClassControlType Control { get; set; }
        public string Parameter { get; set; }
    }

    
}
