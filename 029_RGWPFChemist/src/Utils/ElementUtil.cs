/*
 * WPF helpers for layout, geometry and change notification. Two attached boolean flags sit
 * alongside a measure of a Canvas's content extent, and that measure reads IsParasite to leave
 * flagged children out. Canvas.Left/Top setters ignore NaN and null. The outline geometry helper
 * needs a loaded element with a positive actual size and takes its corner radius from
 * ControlsHelper. INotifyPropertyChanged helpers store a value and raise PropertyChanged by
 * reading the event's backing field through reflection.
 */
using log4net.Util;
using RG.WPF.Chemist.Models;
using RG.WPF.Toolkit.Controls.Helper;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.Chemist.Utils
{
    public static class ElementUtil
    {
        /// <summary>
        /// Attached flag, default false; GetRenderSize still measures flagged children but leaves
        /// their size out of the result.
        /// </summary>
        public static readonly DependencyProperty IsParasiteProperty =
            DependencyProperty.RegisterAttached("IsParasite", typeof(bool), typeof(ElementUtil), new UIPropertyMetadata(false));

        /// <summary>
        /// Attached flag, default false; in this file it is only stored and read through the
        /// accessors below.
        /// </summary>
        public static readonly DependencyProperty CanReturnFocusProperty =
            DependencyProperty.RegisterAttached("CanReturnFocus", typeof(bool), typeof(ElementUtil), new UIPropertyMetadata(false));

        public static bool GetIsParasite(DependencyObject d)
        {
            return (bool)d.GetValue(IsParasiteProperty);
        }

        public static void SetIsParasite(DependencyObject d, bool value)
        {
            d.SetValue(IsParasiteProperty, value);
        }

        public static bool GetCanReturnFocus(DependencyObject d)
        {
            return (bool)d.GetValue(CanReturnFocusProperty);
        }

        public static void SetCanReturnFocus(DependencyObject d, bool value)
        {
            d.SetValue(CanReturnFocusProperty, value);
        }

        /// <summary>
        /// Returns the extent from the canvas origin to the far right and bottom edges of its
        /// children. Every child must be a FrameworkElement, or the foreach cast throws. Since the
        /// size starts at 0 and only grows through Max, a canvas with no children gives 0x0.
        /// </summary>
        public static System.Windows.Size GetRenderSize(this Canvas canvas, System.Windows.Size constraint)
        {
            var size = new System.Windows.Size();

            foreach (FrameworkElement fe in canvas.Children)
            {
                var left = Canvas.GetLeft(fe);
                var top = Canvas.GetTop(fe);

                // Unset Canvas.Left/Top read back as NaN, and Canvas places such children at 0, so
                // they are counted at 0.
                left = double.IsNaN(left) ? 0 : left;
                top = double.IsNaN(top) ? 0 : top;

                // Every child is measured, flagged ones included, so each has a current
                // DesiredSize afterwards.
                fe.Measure(constraint);
                if (GetIsParasite(fe)) continue;

                var rsz = fe.DesiredSize;
                if (double.IsNaN(rsz.Width) || double.IsNaN(rsz.Height)) continue;

                // E.g. a child at Left 10 with Top unset and a desired size of 30x20 gives width
                // 40 and height 20; a second child at 50,5 sized 10x10 raises the width to 60.
                size.Width = Math.Max(size.Width, left + rsz.Width);
                size.Height = Math.Max(size.Height, top + rsz.Height);
            }

            return size;
        }

        #region 设置坐标

        /// <summary>
        /// A null element or NaN value is ignored and the old position stays.
        /// </summary>
        public static void UpdateLeft(this UIElement element, double left)
        {
            if (element == null || double.IsNaN(left)) return;

            element.SetValue(Canvas.LeftProperty, left);
        }

        public static void UpdateTop(this UIElement element, double top)
        {
            if (element == null || double.IsNaN(top)) return;

            element.SetValue(Canvas.TopProperty, top);
        }

        public static void UpdateLocation(this UIElement element, double left, double top)
        {
            // Both values must be valid; if either is NaN, neither coordinate is written.
            if (element == null || double.IsNaN(left) || double.IsNaN(top)) return;

            element.SetValue(Canvas.LeftProperty, left);
            element.SetValue(Canvas.TopProperty, top);
        }

        public static void UpdateLocation(this UIElement element, System.Windows.Point point)
        {
            UpdateLocation(element, point.X, point.Y);
        }
        #endregion

        #region 获取图形

        /// <summary>
        /// Returns false with null geometry until the element is loaded and has positive
        /// ActualWidth and ActualHeight. The geometry is in the element's own coordinates, starting
        /// at 0,0.
        /// </summary>
        public static bool TryGetGeometry(this FrameworkElement element, out Geometry geometry)
        {
            geometry = null;
            if (!element.IsLoaded || element.ActualWidth <= 0d || element.ActualHeight <= 0d) return false;

            CornerRadius radius = ControlsHelper.GetCornerRadius(element);
            // Only a radius of exactly 0 on all four corners takes the plain rectangle path; any
            // nonzero corner goes to the rounded outline.
            if (radius.Equals(new CornerRadius(0))) //空值也不行
            {
                geometry = new RectangleGeometry(new System.Windows.Rect(0d, 0d, element.ActualWidth, element.ActualHeight));
                return true;
            }

            double width = element.ActualWidth, height = element.ActualHeight;
            geometry = GetRoundRectangleGeometry(radius, width, height);

            return true;
        }

        public static Geometry GetRoundRectangleGeometry(System.Windows.CornerRadius radius, double width, double height)
        {
            // Traces the outline clockwise from the end of the top-left curve and lets IsClosed
            // join it back. E.g. 100x50 with all radii 10 goes (10,0) to (90,0), arcs to (100,10),
            // then (100,40) arc (90,50), (10,50) arc (0,40), (0,10) arc (10,0).
            var start = new System.Windows.Point(radius.TopLeft, 0);
            PathFigure figure = new PathFigure()
            {
                IsClosed = true,
                StartPoint = start,
            };
            figure.AddSegment(radius.TopRight, new System.Windows.Point(width - radius.TopRight, 0), new System.Windows.Point(width, radius.TopRight));                               // 右上角
            figure.AddSegment(radius.BottomRight, new System.Windows.Point(width, height - radius.BottomRight), new System.Windows.Point(width - radius.BottomRight, height));     // 右下角
            figure.AddSegment(radius.BottomLeft, new System.Windows.Point(radius.BottomLeft, height), new System.Windows.Point(0, height - radius.BottomLeft));                      // 左下角
            figure.AddSegment(radius.TopLeft, new System.Windows.Point(0, radius.TopLeft), new System.Windows.Point(radius.TopLeft, 0));                                          // 左上角

            //用路径图形生成最外层区域 (去掉区域边的细线)  
            PathGeometry geometry = new PathGeometry()
            {
                Figures = { figure }
            };
            return geometry;
        }

        /// <summary>
        /// 添加一段绘制
        /// </summary>
        /// <param name="figure"></param>
        /// <param name="radius">圆角半径</param>
        /// <param name="point1">绘制线</param>
        /// <param name="point2">对于圆角最后绘制的点</param>
        private static void AddSegment(this PathFigure figure, double radius, System.Windows.Point point1, System.Windows.Point point2)
        {
            // The straight edge is always added. With radius 0 the arc is skipped, point1 is then
            // the corner itself, and the next edge starts there.
            figure.Segments.Add(new LineSegment() { Point = point1 });

            if (radius != 0)
            {
                // A small clockwise arc with equal x and y radius gives a quarter circle between
                // the two corner points.
                var segment = new ArcSegment() { Size = radius.ToSize(), IsLargeArc = false, SweepDirection = SweepDirection.Clockwise, Point = point2 };
                figure.Segments.Add(segment);
            }
        }

        private static System.Windows.Size ToSize(this double value)
        {
            return new System.Windows.Size(value, value);
        }
        #endregion

        #region 属性通知模拟
        /// <summary>
        /// 淡化的通知属性值改变, 不去判断是否进行赋值
        /// </summary>
        public static void Coerce<T>(this INotifyPropertyChanged notify, ref T field, T value, [CallerMemberName]string propertyName = null)
        {
            // Assigns with no comparison and then raises the event even if the value did not
            // change.
            field = value;

            // A field-like event is backed by a private instance field of the same name. For
            // non-public fields GetField searches only the runtime type itself, not its base
            // classes, so if no such field is found the value is still assigned but no event is
            // raised.
            FieldInfo propertyChangedField = notify.GetType().GetField("PropertyChanged", BindingFlags.NonPublic | BindingFlags.Instance);
            if (propertyChangedField == null) return;

            // The handler is null when nothing is subscribed, and then nothing is raised.
            var propertyChanged = propertyChangedField.GetValue(notify) as PropertyChangedEventHandler;
            propertyChanged?.Invoke(notify, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 淡化的通知属性值改变, 会先判断value是否和field一致
        /// </summary>
        public static void Update<T>(this INotifyPropertyChanged notify, ref T field, T value, [CallerMemberName]string propertyName = null)
        {
            // object.Equals compares value types by value after boxing and treats null as equal to
            // null, so an unchanged value raises nothing.
            if (Equals(field, value)) return;

            Coerce(notify, ref field, value, propertyName);
        }
        #endregion

    }
}
