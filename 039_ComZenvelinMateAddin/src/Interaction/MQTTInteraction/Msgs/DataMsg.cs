using System.Collections.Generic;
using Com.Zenvelin.MateAddin.Models;
using Com.Zenvelin.MQTTInteraction.Model;
using Newtonsoft.Json;

namespace Com.Zenvelin.MateAddin.Interaction.MQTTInteraction.Msgs
{
    /// <summary>
    /// 与手机端往来的操作消息(拍照、相册、扫图、识字)
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DataMsg : MqttMsg
    {
        /// <summary>
        /// 操作类型
        /// </summary>
        [JsonProperty("action")]
        public ActionType Action { get; set; }

        /// <summary>
        /// 请求标识
        /// </summary>
        [JsonProperty("requestId")]
        public string RequestId { get; set; }

        /// <summary>
        /// 发起端类型
        /// </summary>
        [JsonProperty("appType")]
        public string AppType { get; set; }

        /// <summary>
        /// 手机端返回的内容
        /// </summary>
        [JsonProperty("data")]
        public DataMsgContent Data { get; set; } = new DataMsgContent();
    }

    /// <summary>
    /// 手机端返回的内容
    /// </summary>
    public class DataMsgContent
    {
        /// <summary>
        /// 手机端取消了操作
        /// </summary>
        [JsonProperty("isCancel")]
        public bool IsCancel { get; set; }

        /// <summary>
        /// 图片地址
        /// </summary>
        [JsonProperty("pictureUrls")]
        public List<string> PictureUrls { get; set; } = new List<string>();

        /// <summary>
        /// 识别出的文字文件地址
        /// </summary>
        [JsonProperty("fileUrls")]
        public List<string> FileUrls { get; set; } = new List<string>();
    }
}
