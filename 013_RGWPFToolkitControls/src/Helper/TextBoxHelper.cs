/*
 * Declares attached properties that describe a watermark for an input box: its text, brush,
 * alignment, trimming and wrapping. None of them has a change callback, so they only store values
 * for whatever template or code reads them. Only WatermarkForeground inherits, and a change to it
 * also marks rendering as affected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.Toolkit.Controls.Helper
{
    /// <summary>
    /// TextBox输入辅助类
    /// </summary>
    public class TextBoxHelper
    {
        #region Watermark 水印文字
        /// <summary>
        /// 当输入框为空时显示
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached("Watermark",
            typeof(string), typeof(TextBoxHelper), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// 用于获取输入框中的水印文字字符串
        /// </summary>
        /// <param name="obj">输入框Control</param>
        /// <returns></returns>
        public static string GetWatermark(DependencyObject obj)
        {
            // Returns an empty string when no watermark was set on the object.
            return (string)obj.GetValue(WatermarkProperty);
        }
        /// <summary>
        /// 用于设置输入框中的水印文字字符串
        /// </summary>
        /// <param name="obj">输入框Control</param>
        /// <param name="value">水印文字</param>
        public static void SetWatermark(DependencyObject obj, string value)
        {
            // Only stores the value. Nothing is redrawn here, and the value reaches readers
            // exactly as given, null included.
            obj.SetValue(WatermarkProperty, value);
        }
        #endregion
        #region Watermark default foreground color 水印文字颜色
        /// <summary>
        /// 设置水印文字颜色
        /// </summary>
        public static readonly DependencyProperty WatermarkForegroundProperty = DependencyProperty.RegisterAttached(
            "WatermarkForeground", typeof(Brush), typeof(TextBoxHelper), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Because the brush inherits, setting it on a container reaches every descendant that does
        /// not set its own; the default is Brushes.Transparent.
        /// </summary>
        public static Brush GetWatermarkForeground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(WatermarkForegroundProperty);
        }

        public static void SetWatermarkForeground(DependencyObject obj, Brush value)
        {
            // A change re-renders the element it is set on, as the AffectsRender option requests.
            obj.SetValue(WatermarkForegroundProperty, value);
        }
        #endregion
        #region Watermark alignment 水印文字对齐方式
        /// <summary>
        /// 设置水印文字对齐方式
        /// </summary>
        public static readonly DependencyProperty WatermarkAlignmentProperty = DependencyProperty.RegisterAttached(
           "WatermarkAlignment", typeof(TextAlignment), typeof(TextBoxHelper), new PropertyMetadata(TextAlignment.Left));
        /// <summary>
        /// Defaults to TextAlignment.Left when unset.
        /// </summary>
        public static TextAlignment GetWatermarkAlignment(DependencyObject obj)
        {
            return (TextAlignment)obj.GetValue(WatermarkAlignmentProperty);
        }
        public static void SetWatermarkAlignment(DependencyObject obj, TextAlignment value)
        {
            // Stored on any DependencyObject, not only on text boxes.
            obj.SetValue(WatermarkAlignmentProperty, value);
        }
        #endregion

        #region Watermark TextTrimming 水印文字截断
        /// <summary>
        /// 设置水印文字截断方式
        /// </summary>
        public static readonly DependencyProperty WatermarkTrimmingProperty = DependencyProperty.RegisterAttached("WatermarkTrimming",
            typeof(TextTrimming), typeof(TextBoxHelper), new PropertyMetadata(TextTrimming.None));
        /// <summary>
        /// Defaults to TextTrimming.None, so a long watermark is not cut with an ellipsis unless
        /// set.
        /// </summary>
        public static TextTrimming GetWatermarkTrimming(DependencyObject obj)
        {
            return (TextTrimming)obj.GetValue(WatermarkTrimmingProperty);
        }
        /// <summary>
        /// This setter name uses a capital M, unlike the getter; it stays for code callers.
        /// XAML finds attached setters by name, so it uses SetWatermarkTrimming below.
        /// </summary>
        public static void SetWaterMarkTrimming(DependencyObject obj, TextTrimming value)
        {
            // Same effect as SetWatermarkTrimming; both write the one WatermarkTrimmingProperty.
            obj.SetValue(WatermarkTrimmingProperty, value);
        }
        public static void SetWatermarkTrimming(DependencyObject obj, TextTrimming value)
        {
            obj.SetValue(WatermarkTrimmingProperty, value);
        }
        #endregion

        #region Watermark TextWrapping 水印文字沿边界折叠
        /// <summary>
        /// 设置水印文字沿边界折叠
        /// </summary>
        public static readonly DependencyProperty WatermarkWrappingProperty = DependencyProperty.RegisterAttached(
            "WatermarkWrapping", typeof(TextWrapping), typeof(TextBoxHelper), new PropertyMetadata(TextWrapping.NoWrap));
        /// <summary>
        /// Defaults to TextWrapping.NoWrap, so a long watermark stays on one line unless set.
        /// </summary>
        public static TextWrapping GetWatermarkWrapping(DependencyObject obj)
        {
            return (TextWrapping)obj.GetValue(WatermarkWrappingProperty);
        }
        public static void SetWatermarkWrapping(DependencyObject obj, TextWrapping value)
        {
            // Does not inherit, so it must be set on each element that reads it.
            obj.SetValue(WatermarkWrappingProperty, value);
        }
        #endregion



    }
}
