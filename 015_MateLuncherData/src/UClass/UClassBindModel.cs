/*
 * Reports the own and bound names and how the binding was set. SetIPSourceType starts at None and
 * is written by name, matching the same three fields in SCHInfoModel.
 */
using MateLuncher.Data.SCH;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.UClass
{
   public class UClassBindModel
    { 
        /// <summary>
        /// 本机串名
        /// </summary>
        public string OwnIP { get; set; }

        /// <summary>
        /// 绑定的串名
        /// </summary>
        public string SubIP { get; set; }

        /// <summary>
        /// 绑定信息是否已经设定
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SetIPSourceType SetIPSourceType { get; set; } = SetIPSourceType.None;

       
        
    }
}
