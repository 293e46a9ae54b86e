// 文档打开状态：文档展示(037)、云盘(024)与登录程序(038)的消息共用这一份
namespace Com.Zenvelin.DocumentsShow.Models
{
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

        /// <summary>
        /// 正在打开(云盘 024 的叫法，同 StartLoadOpening)。
        /// </summary>
        Opening = StartLoadOpening,

        /// <summary>
        /// 开始转换格式。
        /// </summary>
        ConvertBegin = Closing + 1,

        /// <summary>
        /// 转换完成。
        /// </summary>
        ConvertEd,

        /// <summary>
        /// 转换失败。
        /// </summary>
        ConvertFailed,

        /// <summary>
        /// 文档已修改。
        /// </summary>
        Changed,

        /// <summary>
        /// 系统不支持打开。
        /// </summary>
        SystemNotSupport,
    }
}
