/*
 * Wraps one teaching operation request, written by name, such as "OpenWhiteBoard".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.UClass
{
    /// <summary>
    /// 教学管理加给课操作
    /// </summary>
    public class UClassOperationModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public UClassOperationType UClassOperation { get; set; }
    }
}
