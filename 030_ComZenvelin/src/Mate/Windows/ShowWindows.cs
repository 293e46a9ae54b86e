using System.ComponentModel;
using System.Windows;

namespace Com.Zenvelin.Mate.Windows
{
    /// <summary>
    /// 白板窗口：FileListControl 把白板编辑控件放进来显示。
    /// 关闭时只隐藏，窗口和内容留给下次打开；SetClose(true) 才真正关闭。
    /// </summary>
    public class ShowWindows : Window
    {
        private bool isClose = false;

        public ShowWindows()
        {
            Title = SR.GetString("MateDisplayName");
        }

        public void SetContent(UIElement element)
        {
            Content = element;
        }

        public void SetClose(bool close)
        {
            isClose = close;
            if (isClose)
            {
                Close();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!isClose)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
