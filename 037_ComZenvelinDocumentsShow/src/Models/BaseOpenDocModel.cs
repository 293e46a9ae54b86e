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
        App
    }

    /// <summary>
    /// 文档打开状态
    /// </summary>
    public enum OpenDocumentStates
    {
        /// <summary>
        /// 无状态。
        /// </summary>
        None,

        /// <summary>
        /// 文件不存在。
        /// </summary>
        FileNotExists,

        /// <summary>
        /// 文件无效的格式。
        /// </summary>
        IncorrectFormat,

        /// <summary>
        /// 需要进一步操作的文档，例如转换格式操作。
        /// </summary>
        NeedOperate,

        /// <summary>
        /// 开始文档的打开过程。
        /// </summary>
        StartLoadOpening,

        /// <summary>
        /// 等待用户输入密码。
        /// </summary>
        InputPassword,

        /// <summary>
        /// 打开失败。
        /// </summary>
        OpenFail,

        /// <summary>
        /// 已打开状态。
        /// </summary>
        Opened,

        /// <summary>
        /// 正在关闭中。
        /// </summary>
        Closing,


    }
}
