using System.Windows;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Internal.Utils
{
    /// <summary>
    /// 可视化树查找
    /// </summary>
    public static class TreeHelper
    {
        /// <summary>
        /// 最近的 T 类型父元素，没有则为 null
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            return ControlsTool.FindVisualParent<T>(child);
        }
    }
}
