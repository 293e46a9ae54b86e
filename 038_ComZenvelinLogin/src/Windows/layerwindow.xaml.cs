/*
 * Keeps a window out of the Alt+Tab list. The native handle is taken in Loaded because the
 * window's HwndSource exists only once the window has been shown.
 */
using Com.Zenvelin.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// LayerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LayerWindow : Window
    {
        public LayerWindow()
        {
            InitializeComponent();
            this.Loaded += PPTShowDialogWindow_Loaded;
        }

        private void PPTShowDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WindowUtil.HideOnAltTab((PresentationSource.FromVisual(this) as HwndSource).Handle);
        }
    }
}
