/*
 * Answers a sliced file request. It echoes resID, slice and index from FileModel and adds
 * totalSlice, the slice data as a string, a success flag and a message. ToString, inherited from
 * SiderBarBaseModel, serializes all of them.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.SiderBar
{
    public class FileAnswerModel : FileModel
    {
        /// <summary>
        /// 总切片数
        /// </summary>
        [JsonProperty("totalSlice")]
        public Int32 TotalSlice { get; set; }

        /// <summary>
        /// 获取的数量
        /// </summary>
        [JsonProperty("data")]
        public string Data { get; set; }

        /// <summary>
        /// 操作是否成功
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// 描述信息
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
