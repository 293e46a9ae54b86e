/*
 * Reports pen-surface capabilities: version, finger count and supported stylus types as an Int32
 * array. JsonProperty maps them to camelCase keys, so the JSON reads version, fingerCount and
 * stylus.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using MateLuncher.Data.SCH;

namespace MateLuncher.Data.Screen
{
    public class TurboQueryModel
    {
        /// <summary>
        /// ePaper的版本
        /// </summary>
        [JsonProperty("version")]
        public Int32 Version { get; set; }

        /// <summary>
        /// ePaper是否支持那几个手指触碰
        /// </summary>
        [JsonProperty("fingerCount")]
        public Int32 FingerCount { get; set; }

        /// <summary>
        /// ePaper支持的笔类型
        /// </summary>
        [JsonProperty("stylus")]
        public Int32[] Stylus { get; set; }

    }
}
