/*
 * Finds the first element of type T in a WPF visual tree by searching depth-first. It checks the
 * given node before its children, and it visits the children in index order.
 */
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.DocumentViewer.Controls
{
    class VisualTreeHelperEx
    {
        public static T FindChild<T>(DependencyObject o) where T: DependencyObject
        {
            if (o is T)
            {
                return (T) o;
            }
            else
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); ++i)
                {
                    T child = FindChild<T>(VisualTreeHelper.GetChild(o, i));
                    if (null != child)
                    {
                        return child;
                    }
                }
                // Reached only when neither this node nor any node below it is a T, so the caller
                // must handle a null result.
                return null;
            }
        }
    }
}
