using Com.Zenvelin.DataModel;

namespace Com.Zenvelin.DocumentsShow.Models
{
    /// <summary>
    /// 文档打开来源
    /// </summary>
    public enum OpenDocSourceTypes
    {
        /// <summary>
        /// 未知或无效来源。
        /// </summary>
        None,

        /// <summary>
        /// 从 “我的资料” - > “我的文件中” 打开。
        /// </summary>
        MyResource,

        /// <summary>
        /// 从资料库打开。
        /// </summary>
        ResourceLib,

        /// <summary>
        /// 本地文件打开。
        /// </summary>
        NativeFile,

        /// <summary>
        /// 通过应用打开。
        /// 应用共享 或 从文件夹的应用文件列表打开。
        /// </summary>
        App,

        /// <summary>
        /// 从云盘文件列表打开。
        /// </summary>
        CloudDisk,

        /// <summary>
        /// 白板打开时从本地文件列表打开。
        /// </summary>
        WhiteBoard,

        /// <summary>
        /// 白板打开时从云盘文件列表打开。
        /// </summary>
        FromCloudPPT
    }
}
