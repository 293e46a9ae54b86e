using Com.Zenvelin.MsgCore;

namespace Com.Zenvelin.Cloud
{
    /// <summary>
    /// 云盘收发的事件号，值取自 ModuleMsgType
    /// </summary>
    public enum MsgCode : long
    {
        /// <summary>
        /// PPT侧发来的云盘请求(PPTDownloadFileMsg)
        /// </summary>
        PPTSync = ModuleMsgType.CloudMsg,

        /// <summary>
        /// 文档交给外部程序打开后，主窗口最小化
        /// </summary>
        TeacherMateFinshPPTDocumentDetector = ModuleMsgType.WindowMinimize,

        /// <summary>
        /// 图片显示到白板(AppPicPath...)
        /// </summary>
        MateToPenEventCode = ModuleMsgType.ShowAppPic,
    }

    /// <summary>
    /// 本地文件列表发给白板/主窗口的事件号，值取自 ModuleMsgType
    /// </summary>
    public enum BoardActionEvents : long
    {
        MinimizeEvent = ModuleMsgType.WindowMinimize,

        OpenWhiteBoard = ModuleMsgType.ShowAppPic,
    }

    /// <summary>
    /// DataLayer.GetName 重名编号的起始值：“名称 (2)”
    /// </summary>
    public static class FileReNameStyle
    {
        public const int Chinese = 2;
    }
}
