/*
 * Answers a side-bar action with the item from ActionBarModelModel plus a success flag and a
 * message, written as item, success and message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.SiderBar
{
    public class ActionAnswerModel : ActionBarModelModel
    {
        /// <summary>
        /// 操作成功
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
