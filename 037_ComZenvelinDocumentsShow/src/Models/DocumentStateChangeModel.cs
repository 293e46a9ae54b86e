using System;
namespace Com.Zenvelin.DocumentsShow.Models
{
    /// <summary>
    /// Describes one state change of a document, holding its state before and after. ModifyTime
    /// defaults to when this object is created.
    /// </summary>
    public class DocumentStateChangeModel
    {
        /// <summary>
        /// 文件原始状态
        /// </summary>
        public OpenDocumentStates OpenDocumentOriginalState;

        /// <summary>
        /// 文件状态
        /// </summary>
        public OpenDocumentStates OpenDocumentState;

        /// <summary>
        /// 文件来源类型
        /// </summary>
        public OpenDocSourceTypes OpenDocSourceType;

        /// <summary>
        /// 文件路径
        /// </summary>
        public string DocFilePath = string.Empty;

        /// <summary>
        /// 文件修改时间
        /// </summary>
        public DateTime ModifyTime = DateTime.Now;
    }
}
