using System.Windows;
using Com.Zenvelin.MateFiles.Pages;

namespace Com.Zenvelin.MateFiles.Pages.Events {
    /// <summary>
    /// 基元类型
    /// </summary>
    public enum AtomType {
        /// <summary>
        /// 选中
        /// </summary>
        Select,
        /// <summary>
        /// 属性更改
        /// </summary>
        Updated,
        /// <summary>
        /// 删除
        /// </summary>
        Deleted,
        /// <summary>
        /// 清除
        /// </summary>
        Clear,
    }

    /// <summary>
    /// 移动阶段
    /// </summary>
    public enum MoveType {
        /// <summary>
        /// 移动开始
        /// </summary>
        MoveStart,
        /// <summary>
        /// 移动中
        /// </summary>
        Moving,
        /// <summary>
        /// 移动结束
        /// </summary>
        MovedEnd
    }
}
