/*
 * Declares an inheritable ShareToolName attached property. Set once on a container, every
 * descendant reads the same value through GetShareToolName unless it sets its own. The default is
 * ShareToolName.none and there is no change callback, so the value only matters to code that reads
 * it.
 */
using System.Windows;
using System.Windows.Controls;

namespace RG.WPF.Toolkit.Controls.Helper
{
    /// <summary>
    /// 分享工具栏助手
    /// </summary>
    public static class ShareToolBarHelper
    {
        /// <summary>
        /// 工具名
        /// </summary>
        public static readonly DependencyProperty ShareToolNameProperty = DependencyProperty.RegisterAttached(
            "ShareToolName", typeof(ShareToolName), typeof(ShareToolBarHelper),new FrameworkPropertyMetadata(ShareToolName.none,FrameworkPropertyMetadataOptions.Inherits));

        public static ShareToolName GetShareToolName(DependencyObject d)
        {
            return (ShareToolName)d.GetValue(ShareToolNameProperty);
        }

        public static void SetShareToolName(DependencyObject d, ShareToolName value)
        {
            d.SetValue(ShareToolNameProperty, value);
        }
    }
}
