/*
 * Asks the local SCH to open or close its guide; the type is written by name, with string content.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.UClass
{
    /// <summary>
    /// 本地SCH的操作,SCH根据产品的定制，进行相应的UI操做
    /// </summary>
    public class UClassLocalSCH
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public UClassLocalSCHType UClassLocalSCHType { get; set; }
        public string Content { get; set; }
    }
}
