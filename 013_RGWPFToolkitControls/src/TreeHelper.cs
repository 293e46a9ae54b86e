using System.Collections.Generic;
using System.Windows;
using Com.Zenvelin.Utils;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// 可视化树查找，交给 ControlsTool 完成
    /// </summary>
    public static class TreeHelper
    {
        /// <summary>
        /// Nearest ancestor of type T, or null. A content element such as a Run has no visual
        /// parent, so the walk first climbs its logical parents to the element hosting it, which
        /// itself may be the match (a Run inside a StylusPlugInTextBlock finds that text block).
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            bool includeSelf = false;
            while (child is ContentElement contentElement)
            {
                child = ContentOperations.GetParent(contentElement) ?? LogicalTreeHelper.GetParent(contentElement);
                includeSelf = true;
            }
            return ControlsTool.FindVisualParent<T>(child, includeSelf);
        }

        /// <summary>
        /// Every descendant of type T in depth-first order; the visual tree is walked either way.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(this DependencyObject source, bool forceUsingTheVisualTreeOnly) where T : FrameworkElement
        {
            return source == null ? new List<T>() : ControlsTool.GetChildObjects<T>(source);
        }
    }
}
