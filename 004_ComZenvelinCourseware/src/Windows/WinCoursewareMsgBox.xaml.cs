using Com.Zenvelin.Courseware.Dictionaries;
using Com.Zenvelin.Courseware.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.Courseware.Windows
{
    /// <summary>
    /// 打开课件时的下载进度框：进度取自 CoursewareGlobal.SuccessPartCount；取消时标记课件与外链资源取消下载，
    /// 恢复打开按钮。关闭时一并关闭遮罩层
    /// </summary>
    public partial class WinCoursewareMsgBox : Window
    {
        private readonly CoursewareModel file;
        private readonly List<CoursewareModel> externalResources;
        private readonly Button btnOpen;

        public WinCoursewareMsgBox(Window owner, CoursewareModel file, List<CoursewareModel> externalResources, Button btnOpen, Window layerWindow)
        {
            InitializeComponent();
            this.file = file;
            this.externalResources = externalResources;
            this.btnOpen = btnOpen;
            DataContext = CoursewareGlobal.Instance;
            tbFileName.Text = file.Name;
            // 在宿主窗口中间显示
            if (owner != null)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = owner.Left + (owner.ActualWidth - Width) / 2;
                Top = owner.Top + (owner.ActualHeight - Height) / 2;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // 延后关闭：遮罩层自身关闭时会先关掉本框，此时不能再调它的 Close
            Closed += (s, e) => Dispatcher.BeginInvoke(new Action(() => layerWindow?.Close()));
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            file.IsCancel = true;
            externalResources?.ForEach(f => f.IsCancel = true);
            btnOpen.IsHitTestVisible = true;
            Close();
        }
    }
}
