/*
 * Requests part of a side-bar resource by resource id, slice count and slice index, all Int32. The
 * inherited ToString returns the JSON form with the keys resID, slice and index.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.SiderBar
{
    public class FileModel : SiderBarBaseModel
    {
        /// <summary>
        /// 资源ID
        /// </summary>
        [JsonProperty("resID")]
        public Int32 ResoureceID { get; set; }

        /// <summary>
        /// 切片的数量
        /// </summary>
        [JsonProperty("slice")]
        public Int32 Slice { get; set; }

        /// <summary>
        /// 获取切片索引
        /// </summary>
        [JsonProperty("index")]
        public Int32 Index { get; set; }
    }
}
