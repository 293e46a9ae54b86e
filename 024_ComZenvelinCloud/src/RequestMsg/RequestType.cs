/*
 * Enums exchanged in JSON messages. StringEnumConverter writes each value by its member name, such
 * as "RequestPlay", instead of its number, so renaming a member changes the text sent and read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Com.Zenvelin.Cloud.RequestMsg
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RequestType
    {
        IsFileExist,

        RequestFileInfo,

        IsCloudOpened,

        RequestPlay,

        Active,

        CancleDownload,
        /// <summary>
        /// 请求云校token
        /// </summary>
        IsCloudGetToken,

        TransportFailMessage,
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum State
    {
        NoExist,

        Exist,

        Downloading,

        Saved
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum FailType
    {
        /// <summary>
        /// 文件已启用，无法附加
        /// </summary>
        FileInUsed = 0
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum DownloadMode
    {
        TCP,

        CLoud,

        ALL
    }
}
