/*
 * Sizes a Window from a content width and height plus a margin, and adds a drag-to-move option
 * along with stored title and caption height values. WindowWidth, WindowHeight and WindowMargin
 * each recompute Window.Width or Window.Height as the content size plus the margin on that axis.
 * Because each change reads the current values of the others, they can be set in any order. NaN,
 * the default size, sets the window's size to automatic.
 */
using System;
using System.Windows;
using System.Windows.Input;
namespace RG.WPF.Toolkit.Controls.Helper
{
    /// <summary>
    /// Window助手类
    /// 1.实现窗体宽度、高度、Margin设置
    /// 2.窗体标题设置
    /// 3.CaptionHeight高度
    /// </summary>
    public static class WindowHelper
    {
        #region WindowWidth 窗体宽度注入
        /// <summary>
        /// 注册窗体宽度附加属性
        /// </summary>
        public static DependencyProperty WindowWidthProperty = DependencyProperty.RegisterAttached("WindowWidth", typeof(double), typeof(WindowHelper),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure, OnWindowWidthChanged));

        public static double GetWindowWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(WindowWidthProperty);
        }
        /// <summary>
        /// The attribute only lists this property for Window targets in design tools; it does not
        /// limit what SetValue accepts.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(Window))]
        public static void SetWindowWidth(DependencyObject obj, double value)
        {
            obj.SetValue(WindowWidthProperty, value);
        }

        /// <summary>
        /// Example: WindowWidth 400 with margin Left 10 and Right 20 gives Window.Width 430.
        /// Targets that are not a Window just store the value.
        /// </summary>
        private static void OnWindowWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;
            if (window != null)
            {
                // Boxed Equals treats NaN as equal to NaN, unlike ==, so this catches the reset to
                // an automatic width.
                if (e.NewValue.Equals(double.NaN))
                {
                    window.Width = double.NaN;
                    return;
                }

                Thickness margin = GetWindowMargin(d);
                //Width = Width + Margin.Left + Margin.Right
                window.Width = (double)e.NewValue + margin.Left + margin.Right;
            }

        }
        #endregion

        #region WindowHeight 窗体高度注入
        /// <summary>
        /// 注册窗体高度附加属性
        /// </summary>
        public static DependencyProperty WindowHeightProperty = DependencyProperty.RegisterAttached("WindowHeight", typeof(double), typeof(WindowHelper),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsParentMeasure, OnWindowHeightChanged));

        public static double GetWindowHeight(DependencyObject obj)
        {
            return (double)obj.GetValue(WindowHeightProperty);
        }

        public static void SetWindowHeight(DependencyObject obj, double value)
        {
            obj.SetValue(WindowHeightProperty, value);
        }

        /// <summary>
        /// Works like the width callback on the vertical axis: WindowHeight 300 with margin Top 5
        /// and Bottom 5 gives Window.Height 310.
        /// </summary>
        private static void OnWindowHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;
            if (window != null)
            {
                if (e.NewValue.Equals(double.NaN))
                {
                    window.Height = double.NaN;
                    return;
                }

                Thickness margin = GetWindowMargin(d);
                //Height = Height + Margin.Top + Margin.Bottom
                window.Height = (double)e.NewValue + margin.Top + margin.Bottom;
            }

        }
        #endregion

        #region Window Margin 窗体的边距
        /// <summary>
        /// 注册窗体边距附加属性
        /// </summary>
        public static DependencyProperty WindowMarginProperty = DependencyProperty.RegisterAttached("WindowMargin", typeof(Thickness), typeof(WindowHelper),
           new FrameworkPropertyMetadata(new Thickness(0), FrameworkPropertyMetadataOptions.AffectsMeasure, OnWindowMarginChanged));

        public static Thickness GetWindowMargin(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(WindowMarginProperty);
        }

        public static void SetWindowMargin(DependencyObject obj, Thickness value)
        {
            obj.SetValue(WindowMarginProperty, value);
        }

        /// <summary>
        /// Reapplies only the axes whose content size is set. A NaN width or height leaves that
        /// dimension of the window unchanged, so a margin alone never sizes the window.
        /// </summary>
        private static void OnWindowMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;
            if (window != null)
            {
                double width = WindowHelper.GetWindowWidth(d);
                double height = WindowHelper.GetWindowHeight(d);
                Thickness margin = (Thickness)e.NewValue;
                if (!double.IsNaN(width))
                {
                    window.Width = width + margin.Left + margin.Right;
                }
                if (!double.IsNaN(height))
                {
                    window.Height = height + margin.Top + margin.Bottom;
                }
            }
        }
        #endregion

        #region  Window Title 窗体标题
        /// <summary>
        /// 注册窗体标题附加属性
        /// </summary>
        public static DependencyProperty WindowTitleProperty = DependencyProperty.RegisterAttached("WindowTitle", typeof(string), typeof(WindowHelper));

        /// <summary>
        /// Title and caption height are only stored; nothing in this class reads them.
        /// </summary>
        public static string GetWindowTitle(DependencyObject obj)
        {
            return (string)obj.GetValue(WindowTitleProperty);
        }

        public static void SetWindowTitle(DependencyObject obj, string value)
        {
            obj.SetValue(WindowTitleProperty, value);
        }
        #endregion

        #region Window CaptionHeight 窗体标题高度
        /// <summary>
        /// 注册窗体标题栏高度附加属性
        /// </summary>
        public static DependencyProperty CaptionHeightProperty = DependencyProperty.RegisterAttached("CaptionHeight", typeof(double), typeof(WindowHelper));

        public static double GetCaptionHeight(DependencyObject obj)
        {
            return (double)obj.GetValue(CaptionHeightProperty);
        }

        public static void SetCaptionHeight(DependencyObject obj, double value)
        {
            obj.SetValue(CaptionHeightProperty, value);
        }
        #endregion

        #region Window IsAlien 特殊样式
        /// <summary>
        /// 注册窗体异形附加属性
        /// </summary>
        public static DependencyProperty IsAlienProperty = DependencyProperty.RegisterAttached("IsAlien", typeof(bool), typeof(WindowHelper), new FrameworkPropertyMetadata(false, OnIsAlienChanged));

        public static bool GetIsAlien(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsAlienProperty);
        }

        public static void SetIsAlien(DependencyObject obj, bool value)
        {
            obj.SetValue(IsAlienProperty, value);
        }

        /// <summary>
        /// Any change of the value, to true or to false, adds another MouseLeftButtonDown handler
        /// on the Window; no handler is removed here.
        /// </summary>
        private static void OnIsAlienChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;
            if (window != null)
            {
                window.MouseLeftButtonDown += delegate (object s, MouseButtonEventArgs ee)
                {
                    // DragMove is called only while the left button is down, which DragMove
                    // requires.
                    if (ee.LeftButton == MouseButtonState.Pressed)
                    {
                        window.DragMove();
                    }
                };
            }
        }
        #endregion
    }
}
