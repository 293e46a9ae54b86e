using Com.Zenvelin.Utils;
using System.Windows;
using System.Windows.Interop;

namespace Com.Zenvelin.Courseware.Windows
{
    /// <summary>
    /// 打开课件时盖住主界面的遮罩层，随下载进度框关闭
    /// </summary>
    public partial class PPTShowDialogWindow : Window
    {
        public PPTShowDialogWindow()
        {
            InitializeComponent();
            this.Loaded += PPTShowDialogWindow_Loaded;
        }

        private void PPTShowDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Alt+Tab 不显示；窗口加载后才有句柄
            WindowUtil.HideOnAltTab((PresentationSource.FromVisual(this) as HwndSource).Handle);
        }
    }
}
