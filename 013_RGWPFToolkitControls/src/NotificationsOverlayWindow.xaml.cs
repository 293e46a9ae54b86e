/*
 * A window code-behind whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// NotificationsOverlayWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NotificationsOverlayWindow : System.Windows.Window
    {
        public NotificationsOverlayWindow()
        {
            InitializeComponent();
        }
    }
}
