using Com.Zenvelin.Courseware.ViewModels;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Com.Zenvelin.Courseware.Windows
{
    /// <summary>
    /// 课件下载完、交给PPT插件或系统程序打开时的提示，显示3秒后自行关闭。
    /// 不设 Owner：提示显示时宿主窗口随即关闭，所属窗口会随它关闭
    /// </summary>
    public partial class WinCoursewareFileOpenBox : Window
    {
        private readonly DispatcherTimer closeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };

        public WinCoursewareFileOpenBox(Window owner, CoursewareModel file)
        {
            InitializeComponent();
            txtMessage.Text = string.Format(SR.GetString("正在打开“{0}”，请稍候..."), file?.Name);
            closeTimer.Tick += (s, e) => Close();
            Loaded += (s, e) => closeTimer.Start();
            Closed += (s, e) => closeTimer.Stop();
        }
    }
}
