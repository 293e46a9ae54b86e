using Com.Zenvelin.Cloud.ViewModels;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Com.Zenvelin.Cloud.Windows
{
    /// <summary>
    /// 文件交给PPT插件、文档显示或系统程序打开时的提示，显示3秒后自行隐藏。
    /// CloudGlobal 只留一个实例反复使用，所以隐藏而不关闭
    /// </summary>
    public partial class WinCloudFileOpenBox : Window
    {
        private readonly DispatcherTimer hideTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };

        public WinCloudFileOpenBox(Window owner)
        {
            InitializeComponent();
            if (owner != null)
            {
                Owner = owner;
            }
            hideTimer.Tick += (s, e) => { hideTimer.Stop(); Hide(); };
        }

        /// <summary>
        /// 云盘文件传 file，本地文件传 nativeFile
        /// </summary>
        public void ShowMsg(CloudFileModel file, NativeFileModel nativeFile = null)
        {
            txtMessage.Text = string.Format(SR.GetString("正在打开“{0}”，请稍候..."), file != null ? file.Name : nativeFile?.Name);
            Show();
            hideTimer.Stop();
            hideTimer.Start();
        }
    }
}
