using Newtonsoft.Json;

namespace Com.Zenvelin.DataModel
{
    /// <summary>
    /// 保存到云盘实体
    /// </summary>
    public class PPTSaveToCloudModel
    {
        /// <summary>
        /// 连接唯一标识
        /// </summary>
        public string Uuid { get; set; }

        /// <summary>
        /// 文件目录
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// 进度
        /// </summary>
        public double DProgress { get; set; }

        /// <summary>
        /// 消息类型
        /// </summary>
        public MsgType SetType { get; set; }

        /// <summary>
        /// 发送方
        /// </summary>
        public int SendSource { get; set; }

        /// <summary>
        /// 传输的FilePath是否是云盘路径
        /// </summary>
        public bool IsCloudFile { get; set; }
    }

    /// <summary>
    /// 消息类型
    /// </summary>
    public enum MsgType
    {
        /// <summary>
        /// 获取文件名
        /// </summary>
        GetFileName,

        /// <summary>
        /// 获取进度
        /// </summary>
        GetProgress,

        /// <summary>
        /// 开始上传
        /// </summary>
        BeginUpload,

        /// <summary>
        /// 打开文件查看
        /// </summary>
        OpenFileWatch,

        /// <summary>
        /// 停止上传
        /// </summary>
        StopUpload,
        /// <summary>
        /// 显示同步持续窗口
        /// </summary>
        ShowSyncWindow,
        /// <summary>
        /// 同步出错
        /// </summary>
        SyncError,
        AddShape,
        DeleteShape,
        MoveShape,
        UpdateShape,
        CloudPPT_Open,
        DELETEFILE,
        DISMISS,
        OPERATESUCCESS,
        REGISTEREDFILE,
        UPLOADSUCCESS,
        UpdateProgress,
        WB_PPTSaveForTOCloud,
        CancelUpload,
        CloseSyncCloudProgress,
        SaveAsName,
        SetCloudMyResUploading,
        SyncCloud,
        SyncCloudError,
        CloudProgress,
        CloudSaveStart,
        LocalFileSaveFail,
        LocalFileSaveStart,
        LocalFileSaveSuccess,
        StartPost
    }
}
