using System.Windows;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.WhiteBoard.Enums;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools {
    /// <summary>
    /// 课堂工具接口
    /// </summary>
    public interface IClassTool {
        /// <summary>
        /// 编辑模式
        /// </summary>
        ClassToolEditMode ClassToolEditMode { get; set; }

    }
}
