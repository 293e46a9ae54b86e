using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Com.Zenvelin.Extensions
{
    public static class ControlsExtension
    {
        /// <summary>
        /// 向上查找指定类型的父控件 (可视树; 没有可视父级时取逻辑父级)
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject obj, bool includeSelf = false) where T : DependencyObject
        {
            if (obj != null && !includeSelf)
            {
                obj = VisualTreeHelper.GetParent(obj) ?? (obj as FrameworkElement)?.Parent;
            }
            while (obj != null && !(obj is T))
            {
                obj = VisualTreeHelper.GetParent(obj) ?? (obj as FrameworkElement)?.Parent;
            }
            return obj as T;
        }

        /// <summary>
        /// 查找弹出窗过程树
        /// </summary>
        /// <param name="child"></param>
        /// <param name="popupRootFinder"></param>
        /// <returns></returns>
        public static bool TryFindPopupRoot(this DependencyObject child, out DependencyObject popupRootFinder)
        {
            popupRootFinder = FindPopupRoot(child);
            return popupRootFinder != null;
        }

        /// <summary>
        /// 查找弹出窗过程树
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public static DependencyObject FindPopupRoot(this DependencyObject child)
        {
            // The search starts at the child itself, so a child that is itself the popup root's own
            // child is still found; the loop stops at the first visual ancestor whose logical
            // parent is a Popup.
            var current = child;
            while (current != null)
            {
                if (LogicalTreeHelper.GetParent(current) is Popup)
                    break;
                current = VisualTreeHelper.GetParent(current);
            }
            // Null when no ancestor sits under a Popup, which is what TryFindPopupRoot tests for.
            return current;
        }

        /// <summary>
        /// 查找指定名称的可视控件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <param name="childName"></param>
        /// <param name="foundChild"></param>
        /// <returns></returns>
        public static bool TryFindChild<T>(this DependencyObject parent, string childName, out T foundChild) where T : DependencyObject
        {
            foundChild = null;
            if (parent == null)
            {
                return false;
            }

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // Only an exact type match counts; a subclass of T is not matched and is searched
                // into instead. Children of a matching element are searched when its name does not match.
                if (child.GetType() != typeof(T))
                {
                    if (TryFindChild(child, childName, out foundChild))
                        return true;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        foundChild = child as T;
                        return true;
                    }
                    if (TryFindChild(child, childName, out foundChild))
                        return true;
                }
                else
                {
                    // child element found.
                    foundChild = child as T;
                    return true;
                }
            }
            return false;
        }
    }
}
