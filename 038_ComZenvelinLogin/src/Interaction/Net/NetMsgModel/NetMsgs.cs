using Newtonsoft.Json;
using System.Collections.Generic;

namespace Com.Zenvelin.Login.Interaction.Net.NetMsgModel
{
    /// <summary>
    /// 结果码
    /// </summary>
    public static class ErrorResult
    {
        /// <summary>
        /// 成功
        /// </summary>
        public const int C_0 = 0;
    }

    /// <summary>
    /// 文件传输请求(3001)
    /// </summary>
    public class FileTransRequest
    {
        public long RequestId { get; set; }

        public string FileName { get; set; }

        public long FileSize { get; set; }
    }

    /// <summary>
    /// 文件传输回复(3001开启、3002分片、3003合并)
    /// </summary>
    public class FileTransResponse
    {
        public long RequestId { get; set; }

        public int ResultCode { get; set; }

        /// <summary>
        /// 新版传输开启的端口，0为未开启
        /// </summary>
        public int Port { get; set; }

        public int SliceIndex { get; set; }

        public int SliceCount { get; set; }
    }

    /// <summary>
    /// 手机端经TCP传图的消息(2007-2009)，与白板读取的图片消息同格式
    /// </summary>
    public class AppTransportPicMsgs
    {
        [JsonProperty("clientId")]
        public string ClientID { get; set; }

        [JsonProperty("fileId")]
        public string FileId { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("images")]
        public List<AppTransportPicMsg> Images { get; set; } = new List<AppTransportPicMsg>();

        [JsonProperty("success")]
        public bool Success { get; set; }
    }

    /// <summary>
    /// 一张图片
    /// </summary>
    public class AppTransportPicMsg
    {
        [JsonProperty("fileId")]
        public string FileId { get; set; }

        [JsonProperty("width")]
        public double Width { get; set; }

        [JsonProperty("height")]
        public double Height { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }
    }

    /// <summary>
    /// 大屏端的一个IP
    /// </summary>
    public class IpInfo
    {
        [JsonProperty("ip")]
        public string Ip { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("isWireless")]
        public bool IsWireless { get; set; }
    }
}
