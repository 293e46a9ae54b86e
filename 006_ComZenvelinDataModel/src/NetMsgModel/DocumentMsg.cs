// 打开PPT的管道消息：资源库(004)、云盘(024)与登录程序(038)共用这一份
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Com.Zenvelin.DataModel.NetMsgModel
{
    /// <summary>
    /// 请求状态
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RequestType
    {
        /// <summary>
        /// 是否存在
        /// </summary>
        IsFileExist = 0,
        /// <summary>
        /// 请求文档信息
        /// </summary>
        RequestFileInfo,
        /// <summary>
        /// 是否是云关播
        /// </summary>
        IsCloudOpened,
        /// <summary>
        /// 请求文档
        /// </summary>
        RequestPlay,
        /// <summary>
        /// 是否激活等
        /// </summary>
        Active,
        /// <summary>
        /// 取消下载
        /// </summary>
        CancleDownload,

        /// <summary>
        /// 请求token
        /// </summary>
        IsCloudGetToken,
        /// <summary>
        /// 文件传输失败原因
        /// </summary>
        TransportFailMessage
    }

    /// <summary>
    /// 下载模式
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DownloadMode
    {
        /// <summary>
        /// With StringEnumConverter these go over the wire as the names "TCP", "CLoud" and "ALL",
        /// so renaming a member, including its odd casing, changes the JSON.
        /// </summary>
        TCP = 0x00,
        CLoud = 0x01,
        ALL = 0x02
    }

    /// <summary>
    /// 状态信息
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum State
    {
        /// <summary>
        /// 老师端没这个文件
        /// </summary>
        NoExist = 0,
        /// <summary>
        /// 老师端存在
        /// </summary>
        Exist = 0x01,
        /// <summary>
        /// 下载中
        /// </summary>
        Downloading = 0x02,
        /// <summary>
        /// 教显中
        /// </summary>
        Saved
    }

    /// <summary>
    /// 传输失败原因
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FailType
    {
        /// <summary>
        /// 文件被其他程序占用
        /// </summary>
        FileInUsed = 0x00,
        /// <summary>
        /// 没有失败
        /// </summary>
        DEFAULT = -1,
    }
}
