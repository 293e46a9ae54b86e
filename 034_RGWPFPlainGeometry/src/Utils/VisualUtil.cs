/*
 * Visual-tree and coordinate helpers for WPF elements. FindParent walks VisualTreeHelper parents
 * upward to the first ancestor of type T, and TryFindParent reports the result as a bool.
 * GetPixelBounds and PointFromVisual convert through screen coordinates with PointToScreen and
 * PointFromScreen, which need the visuals to be shown in a presentation source.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.Utils;

namespace RG.WPF.PlainGeometry.Utils
{
    public static class VisualUtil
    {
        /// <summary>
        /// 递归父类确定目标容器并转换类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T FindParent<T>(DependencyObject obj) where T : class
        {
            if (obj == null)
                return null;
            DependencyObject parent = obj;
            do
            {
                // The walk starts at the parent, so obj itself is never returned even when it is a
                // T. IsAssignableFrom lets subclasses and interface implementations match, and
                // reaching the root returns null.
                parent = VisualTreeHelper.GetParent(parent);
                if (parent == null)
                    return null;
            } while (!typeof(T).IsAssignableFrom(parent.GetType()));
            return parent as T;
        }

        public static bool TryFindParent<T>(DependencyObject obj, out T parent) where T : class
        {
            parent = FindParent<T>(obj);
            if (parent == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 转换到物理分辨率
        /// </summary>
        /// <param name="visual"></param>
        /// <returns></returns>
        public static RectangleGeometry GetPixelBounds(this FrameworkElement visual)
        {
            RectangleGeometry geometry = new RectangleGeometry();
            try
            {
                // When PointToScreen throws, for example because the element is not shown in a
                // presentation source, the error is logged and a zero-sized rect at (0,0) is
                // returned.
                geometry.Rect = new Rect(
                   visual.PointToScreen(new Point(0, 0)),
                   visual.PointToScreen(new Point(visual.ActualWidth, visual.ActualHeight))
                    );
            }
            catch (Exception)
            {
                LogUtil.Log.Error("GetPixelBounds - Error - " + visual.GetType());
                geometry.Rect = new Rect();
            }
            return geometry;
        }

        public static Point PointFromVisual(this Visual visual, Visual other, Point point)
        {
            // Maps point from other's coordinates to screen coordinates and then into visual's
            // coordinates. Both visuals must be shown on screen.
            return visual.PointFromScreen(
                other.PointToScreen(point)
                );
        }

    }
}
