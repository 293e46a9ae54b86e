/*
 * Lets a stylus drag scroll a ScrollViewer. Setting CanRoll to true on a ScrollViewer hooks
 * Loaded, and Loaded in turn hooks the stylus down, move and up handlers. Stylus down records the
 * start point and offsets in _captures, move scrolls by the distance dragged times SpeedFactor,
 * and stylus up, hiding or unloading drops the record and releases stylus capture. Elements marked
 * with BanRoll are grouped under their ScrollViewer in _banRollDict, and a drag that starts inside
 * any of them is not recorded. Both dictionaries are static and shared by every ScrollViewer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Com.Zenvelin.Utils;

namespace RG.WPF.Toolkit.Controls.Helper
{
    /// <summary>
    /// ScrollViewer助手类
    /// 1.支持触笔拖动滚动
    /// 2.支持设置禁止拖动滚动的区域
    /// 3.支持设置拖动速度系数
    /// </summary>
    public class ScrollViewerHelper
    {
        #region CanRoll 允许触笔拖动滚动
        /// <summary>
        /// 注册允许拖动滚动附加属性
        /// </summary>
        public static readonly DependencyProperty CanRollProperty = DependencyProperty.RegisterAttached(
            "CanRoll", typeof(bool), typeof(ScrollViewerHelper), new UIPropertyMetadata(false, CanRollPropertyChanged));

        public static bool GetCanRoll(DependencyObject d)
        {
            return (bool)d.GetValue(CanRollProperty);
        }

        public static void SetCanRoll(DependencyObject d, bool value)
        {
            d.SetValue(CanRollProperty, value);
        }
        #endregion

        #region BanRoll 禁止拖动滚动的区域
        /// <summary>
        /// 注册禁止拖动滚动附加属性，设置在ScrollViewer内部的元素上
        /// </summary>
        public static readonly DependencyProperty BanRollProperty = DependencyProperty.RegisterAttached(
            "BanRoll", typeof(bool), typeof(ScrollViewerHelper), new UIPropertyMetadata(false, OnBanRollPropertyChanged));

        public static bool GetBanRoll(DependencyObject d)
        {
            return (bool)d.GetValue(BanRollProperty);
        }

        public static void SetBanRoll(DependencyObject d, bool value)
        {
            d.SetValue(BanRollProperty, value);
        }

        /// <summary>
        /// Registers or unregisters the element under the nearest ScrollViewer that
        /// ControlsTool.FindVisualParent finds when the value changes. If the element has no such
        /// ScrollViewer at that moment, nothing is recorded. A list leaves the dictionary once its
        /// last element is unbanned, so no entry is left holding an empty list.
        /// </summary>
        private static void OnBanRollPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element == null)
                return;
            ScrollViewer scroll = ControlsTool.FindVisualParent<ScrollViewer>(element, false);
            if (scroll == null)
                return;
            bool isBan = (bool)e.NewValue;
            List<FrameworkElement> elements;
            if (_banRollDict.TryGetValue(scroll, out elements))
            {
                if (isBan)
                {
                    elements.Add(element);
                    return;
                }
                elements.Remove(element);
                if (elements.Count == 0)
                {
                    _banRollDict.Remove(scroll);
                }
            }
            else if (isBan)
            {
                elements = new List<FrameworkElement>();
                elements.Add(element);
                _banRollDict.Add(scroll, elements);
            }
        }
        #endregion

        #region SpeedFactor 拖动速度系数
        /// <summary>
        /// 注册拖动速度系数附加属性
        /// </summary>
        public static readonly DependencyProperty SpeedFactorProperty = DependencyProperty.RegisterAttached(
            "SpeedFactor", typeof(double), typeof(ScrollViewerHelper), new PropertyMetadata(1d));

        /// <summary>
        /// Read from the ScrollViewer itself during a move. With 2, a 30 unit stylus move scrolls
        /// 60 units; the default 1 scrolls by exactly the distance moved.
        /// </summary>
        public static double GetSpeedFactor(DependencyObject d)
        {
            return (double)d.GetValue(SpeedFactorProperty);
        }

        public static void SetSpeedFactor(DependencyObject d, double value)
        {
            d.SetValue(SpeedFactorProperty, value);
        }
        #endregion

        /// <summary>
        /// 正在拖动的ScrollViewer及其记录的触点
        /// </summary>
        private static Dictionary<object, MouseCapture> _captures = new Dictionary<object, MouseCapture>();

        /// <summary>
        /// ScrollViewer及其内部禁止拖动滚动的元素
        /// </summary>
        private static Dictionary<ScrollViewer, List<FrameworkElement>> _banRollDict = new Dictionary<ScrollViewer, List<FrameworkElement>>();

        /// <summary>
        /// Setting true only subscribes Loaded, so the stylus handlers are attached the next time
        /// the ScrollViewer raises Loaded. Setting false runs Scroll_Unload directly, which,
        /// because CanRoll is now false, also removes the Loaded and boundary feedback handlers.
        /// </summary>
        private static void CanRollPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scroll = d as ScrollViewer;
            if (scroll == null)
                return;
            if (e.NewValue.Equals(true))
            {
                scroll.Loaded += Scroll_Loaded;
                scroll.ManipulationBoundaryFeedback += Scroll_ManipulationBoundaryFeedback;
                return;
            }
            Scroll_Unload(scroll, new RoutedEventArgs());
        }

        /// <summary>
        /// Marking boundary feedback handled stops the window from being nudged when a touch
        /// manipulation reaches the end of the scroll range.
        /// </summary>
        private static void Scroll_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private static void Scroll_Loaded(object sender, RoutedEventArgs e)
        {
            var scroll = sender as ScrollViewer;
            if (scroll == null)
                return;
            scroll.Unloaded += Scroll_Unload;
            scroll.PreviewStylusDown += Scroll_PreviewStylusDown;
            scroll.PreviewStylusMove += Scroll_PreviewStylusMove;
            scroll.PreviewStylusUp += Scroll_PreviewStylusUp;
            scroll.IsVisibleChanged += Scroll_IsVisibleChanged;
        }

        /// <summary>
        /// Any visibility change releases a stylus capture the ScrollViewer holds. When it becomes
        /// hidden its drag record is also dropped, so later moves are ignored until a new stylus
        /// down.
        /// </summary>
        private static void Scroll_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var scroll = sender as ScrollViewer;
            if (scroll == null)
                return;
            if (Equals(e.NewValue, false))
            {
                _captures.Remove(sender);
            }
            if (scroll.IsStylusCaptured)
            {
                Stylus.Capture(null);
            }
        }

        private static void Scroll_PreviewStylusMove(object sender, StylusEventArgs e)
        {
            var scroll = sender as ScrollViewer;
            MouseCapture capture;
            // Only the stylus that started the recorded drag scrolls the view; other devices, and
            // ScrollViewers without a record, pass through.
            if (scroll == null || !_captures.TryGetValue(sender, out capture) || capture.StylusId != e.StylusDevice.Id)
                return;
            Point point = e.GetPosition(scroll);
            // Offsets are measured from the point recorded at stylus down, not from the previous
            // move, and are applied to the offsets recorded then. Example: recorded VerticalOffset
            // 100 and Y 50, current Y 80, factor 1 gives offsetY 30, and the view scrolls to 70,
            // so the content follows the pen.
            double offsetY = point.Y - capture.Point.Y;
            double offsetX = point.X - capture.Point.X;
            //移动距离过小时不滚动
            if (Math.Abs(offsetY) <= 5d && Math.Abs(offsetX) <= 5d)
                return;
            // Capture is taken only after the 5 unit threshold is passed, so a tap still reaches
            // inner elements; after that, moves keep arriving even outside the ScrollViewer.
            if (!scroll.IsStylusCaptured)
            {
                scroll.CaptureStylus();
            }
            double speedFactor = GetSpeedFactor(scroll);
            scroll.ScrollToVerticalOffset(capture.VerticalOffset - offsetY * speedFactor);
            scroll.ScrollToHorizontalOffset(capture.HorizontalOffset - offsetX * speedFactor);
            // Handling the move keeps child elements from acting on the drag.
            e.Handled = true;
        }

        /// <summary>
        /// Ends a drag by removing the record and releasing stylus capture. A null capture is
        /// looked up first, and nothing happens when the ScrollViewer has no record.
        /// </summary>
        private static void Restore(ScrollViewer scroll, MouseCapture capture)
        {
            if (scroll == null)
                return;
            if (capture == null && !_captures.TryGetValue(scroll, out capture))
                return;
            _captures.Remove(scroll);
            if (scroll.IsStylusCaptured)
            {
                Stylus.Capture(null);
            }
        }

        private static void Scroll_PreviewStylusUp(object sender, StylusEventArgs e)
        {
            var scroll = sender as ScrollViewer;
            MouseCapture capture;
            if (scroll == null || !_captures.TryGetValue(sender, out capture))
                return;
            // The drag ends when the lifted stylus is the one that started it, or when exactly one
            // touch is still over the ScrollViewer.
            if (capture.StylusId == e.StylusDevice.Id || scroll.TouchesOver.Count() == 1)
            {
                Restore(scroll, capture);
            }
        }

        private static void Scroll_PreviewStylusDown(object sender, StylusDownEventArgs e)
        {
            var scroll = sender as ScrollViewer;
            if (scroll == null)
                return;
            LogUtil.Log.Debug(string.Format("ScrollViewerHelper 触点数量 {0}", scroll.TouchesOver.Count()));
            MouseCapture capture;
            // If a drag is already recorded, a new contact while one or more touches are over the
            // ScrollViewer is ignored, so the first stylus keeps control. Otherwise capture is
            // released and the record is replaced below.
            if (_captures.TryGetValue(sender, out capture))
            {
                if (scroll.TouchesOver.Count() >= 1)
                {
                    LogUtil.Log.Debug("多触点");
                    return;
                }
                if (scroll.IsStylusCaptured)
                {
                    Stylus.Capture(null);
                }
            }
            // Requires the template part PART_ScrollContentPresenter; without it no drag is
            // recorded.
            var presenter = scroll.Template.FindName("PART_ScrollContentPresenter", scroll) as ScrollContentPresenter;
            if (presenter == null)
                return;
            // Contacts outside the presenter's bounds, such as on the scroll bars, do not start a
            // drag.
            Point point = e.GetPosition(presenter);
            //触点不在内容区域内
            if (point.X < 0d || point.Y < 0d || point.X > presenter.ActualWidth || point.Y > presenter.ActualHeight)
                return;
            List<FrameworkElement> elements;
            if (_banRollDict.TryGetValue(scroll, out elements))
            {
                //触点落在禁止拖动滚动的元素内
                foreach (FrameworkElement element in elements)
                {
                    // Each banned element is hit-tested against its own bounds, edges included; a
                    // contact inside any of them leaves no record.
                    point = e.GetPosition(element);
                    if (point.X >= 0d && point.X <= element.ActualWidth && point.Y >= 0d && point.Y <= element.ActualHeight)
                        return;
                }
            }
            // The offsets and the point relative to the ScrollViewer are stored as the fixed
            // origin for every later move of this stylus.
            _captures[sender] = new MouseCapture
            {
                Presenter = presenter,
                VerticalOffset = scroll.VerticalOffset,
                HorizontalOffset = scroll.HorizontalOffset,
                Point = e.GetPosition(scroll),
                StylusDevice = e.StylusDevice
            };
            LogUtil.Log.Debug("记录触点: " + e.StylusDevice.Id.ToString());
        }

        /// <summary>
        /// Runs on Unloaded and when CanRoll becomes false. While CanRoll is still true, the Loaded
        /// and boundary feedback handlers stay, so loading the ScrollViewer again reattaches the
        /// stylus handlers. Removing a handler that is not attached does nothing.
        /// </summary>
        private static void Scroll_Unload(object sender, RoutedEventArgs e)
        {
            var scroll = sender as ScrollViewer;
            if (scroll == null)
                return;
            _captures.Remove(scroll);
            if (!GetCanRoll(scroll))
                scroll.Loaded -= Scroll_Loaded;
            scroll.Unloaded -= Scroll_Unload;
            scroll.IsVisibleChanged -= Scroll_IsVisibleChanged;
            scroll.PreviewStylusUp -= Scroll_PreviewStylusUp;
            scroll.PreviewStylusMove -= Scroll_PreviewStylusMove;
            scroll.PreviewStylusDown -= Scroll_PreviewStylusDown;
            if (!GetCanRoll(scroll))
                scroll.ManipulationBoundaryFeedback -= Scroll_ManipulationBoundaryFeedback;
        }

        /// <summary>
        /// 拖动开始时记录的触点信息
        /// </summary>
        internal class MouseCapture
        {
            public ScrollContentPresenter Presenter { get; set; }

            /// <summary>
            /// Returns -1 when no stylus device was stored.
            /// </summary>
            public int StylusId
            {
                get
                {
                    if (StylusDevice != null)
                        return StylusDevice.Id;
                    return -1;
                }
            }

            public double VerticalOffset { get; set; }

            public double HorizontalOffset { get; set; }

            public Point Point { get; set; }

            public StylusDevice StylusDevice { get; set; }
        }
    }
}
