using System.Windows;

namespace Com.Zenvelin.MateFiles.Pages {
    #region 页面大小类型枚举
    /// <summary>
    /// 页面大小枚举
    /// </summary>
    public enum PageSizeType {
        /// <summary>
        /// 16:9
        /// </summary>
        Size16_9,

        /// <summary>
        /// 4:3
        /// </summary>
        Size4_3,

        /// <summary>
        /// 其它比例
        /// </summary>
        Other
    }
    #endregion
}
