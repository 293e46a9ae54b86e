using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace MateLuncher.Data.Screen
{
    /// <summary>
    /// Sent as "completed", "downloading" or "failed". completed is the zero value, so a report
    /// without this field reads as completed.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DownloadStatus
    {
        /// <summary>
        /// 完成
        /// </summary>
        completed,
        /// <summary>
        /// 下载中
        /// </summary>
        downloading,
        /// <summary>
        /// 失败
        /// </summary>
        failed
    }
    /// <summary>
    /// Carries the same filetype, href and md5 keys as DownloadModel, so a report can be matched to
    /// its request.
    /// </summary>
    public class ReportModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public DownloadStatus downloadstatus { get; set; }
        /// <summary>
        /// 下载进度
        /// </summary>

        public int percent { get; set; }
        /// <summary>
        /// 文件类型
        /// </summary>
        public string filetype { get; set; }
        /// <summary>
        /// 文件远程http下载路径
        /// </summary>
        public string href { get; set; }

        /// <summary>
        /// md5值
        /// </summary>
        public string md5 { get; set; }

    }
}
