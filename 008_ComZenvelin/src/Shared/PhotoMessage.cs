// 手机传图消息模型：登录程序(038)收到后经管道交给白板(007)，两端共用这一份
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace Com.Zenvelin.WhiteBoard.MsgModel
{
    /// <summary>
    /// Because of OptIn, Json.NET reads and writes only members tagged JsonProperty, under the
    /// camelCase names given. Serializable separately marks the class for runtime serialization.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class PhotoMsg
    {
        public PhotoMsg()
        {
        }
        [JsonProperty("clientId")]
        public string ClientID
        {
            get;
            set;
        }

        [JsonProperty("fileId")]
        public string FileId
        {
            get;
            set;
        }

        [JsonProperty("fileName")]
        public string FileName
        {
            get;
            set;
        }

        /// <summary>
        /// Images and PictureUrls stay null when their keys are absent, because no default list is
        /// created.
        /// </summary>
        [JsonProperty("images")]
        public List<ImageMsg> Images
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to false when the key is missing from the JSON.
        /// </summary>
        [JsonProperty("success")]
        public bool Success
        {
            get;
            set;
        }

        /// <summary>
        /// 手机经MQTT传来的图片地址，由登录程序下载后交给白板
        /// </summary>
        [JsonProperty("pictureUrls")]
        public List<string> PictureUrls
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Follows the same opt-in scheme: PageId and sortTime carry no JsonProperty, so they are never
    /// read from or written to JSON and must be filled in locally.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ImageMsg
    {
        public ImageMsg()
        {
        }
        [JsonProperty("fileId")]
        public string FileId { get; set; }
        /// <summary>
        /// A missing width or height leaves the value at 0.
        /// </summary>
        [JsonProperty("width")]
        public double Width { get; set; }
        [JsonProperty("height")]
        public double Height { get; set; }
        [JsonProperty("fileName")]
        public string FileName { get; set; }
        /// <summary>
        /// 需要前台自行获取，不从服务器接收。
        /// </summary>
        public string PageId { get; set; }

        /// <summary>
        /// 做排序的依据字段
        /// </summary>
        public DateTime sortTime { get; set; }
    }
}
