// PPT消息模型：PPT插件(041)经管道发给登录程序(038)，两端共用这一份
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Com.Zenvelin.Login.Interaction.Net.NetMsgModel
{
    /// <summary>
    /// Unlike Info4Pipe, this class does not use MemberSerialization.OptIn. Any property added
    /// without an attribute would still be serialized, under its C# name. Each current property
    /// pins an explicit camelCase key, so the output does not depend on naming settings.
    /// </summary>
    public class PPTMsg
    {
        /// <summary>
        /// When the key is absent from incoming JSON, the long keeps its default of 0.
        /// </summary>
        [JsonProperty(PropertyName = "cloudFileId")]
        public long CloudFileId { get; set; }

        [JsonProperty(PropertyName = "fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Transition is taken as a free string, and no set of allowed values is checked here.
        /// </summary>
        [JsonProperty(PropertyName = "transition")]
        public string Transition { get; set; }

        /// <summary>
        /// Page and PageSum are independent ints. Nothing here checks that Page is positive or
        /// within PageSum. For example, page 3 of 10 serializes as "page":3,"pageSum":10.
        /// </summary>
        [JsonProperty(PropertyName = "page")]
        public int Page { get; set; }

        [JsonProperty(PropertyName = "pageSum")]
        public int PageSum { get; set; }

        /// <summary>
        /// A null Message is written as "message":null under default Newtonsoft settings, not
        /// omitted.
        /// </summary>
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
    }

    /// <summary>
    ///  Ppt推流对象，用在插件和RGBle之间进行PPT的交互
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Info4Pipe : EventCore.EventData
    {
        /// <summary>
        /// 当前播放的文件路径+文件名
        /// </summary>
        [JsonProperty]
        public String FullName { get; set; }

        /// <summary>
        /// 当前播放文件的MD5值
        /// </summary>
        [JsonProperty]
        public String MD5 { get; set; }

        /// <summary>
        /// 就当前操作的类型
        /// </summary>
        [JsonProperty]
        public PPTActionType InfoActionType { get; set; }

        /// <summary>
        /// 当前页数
        /// </summary>
        [JsonProperty]
        public int CurPageIndex { get; set; }

        /// <summary>
        ///  总页数
        /// </summary>
        [JsonProperty]
        public int TotalPageCount { get; set; }

        /// <summary>
        /// 当前播放的窗口句柄
        /// </summary>
        [JsonProperty]
        public IntPtr PlayWndHandle { get; set; }

        /// <summary>
        /// 是否是新的PPT正在播放
        /// </summary>
        [JsonProperty]
        public bool IsNewPPTPlayed { get; set; }

        /// <summary>
        /// 当前正在播放的PPT 文件列表,仅在RGBle端才有效
        /// </summary>
        [JsonProperty]
        public List<String> OpenedPPTFile { get; set; }

        /// <summary>
        /// 当前播放的PPT文件列表
        /// </summary>
        [JsonProperty]
        public List<Info4Pipe> CurPlayedPPT { get; set; }

        /// <summary>
        ///  当前PPT Application的句柄，唯一确定一个PPT Application
        /// </summary>
        [JsonProperty]
        public IntPtr PresentationHandle { get; set; }

        /// <summary>
        ///  当前播放文档的句柄，唯一确定一个文档
        /// </summary>
        [JsonProperty]
        public IntPtr PresentationFileHandle { get; set; }

        /// <summary>
        /// 是否是Microsoft打开的PPT， 分两种情况：
        /// WPS中打开的ppt，判断FullName与在WPS播放的ppt路径相同的，会执行播放操作
        /// Microsoft中打开的ppt，判断FullName与在Microsoft播放的ppt路径相同的，会执行播放操作
        /// </summary>
        [JsonProperty]
        public bool? IsMicrosoftOpenPPT { get; set; }
    }
}
