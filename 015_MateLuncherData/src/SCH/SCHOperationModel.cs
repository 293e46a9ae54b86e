/*
 * Wraps one SCH operation request, written by name such as "PlayScreen"; when unset it is None.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.SCH
{
    /// <summary>
    /// 教学管理加给课操作
    /// </summary>
    public class SCHOperationModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public SCHOperationType SCHOperation { get; set; }
    }
}
