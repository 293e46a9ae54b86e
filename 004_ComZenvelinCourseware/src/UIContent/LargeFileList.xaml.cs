using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Com.Zenvelin.Courseware.UIContent
{
    /// <summary>
    /// 课件列表：按宽度换行排列，只显示 IsVisibility 为 true 的课件；项模板取自上层资源 FileItemTemplate
    /// </summary>
    public partial class LargeFileList : UserControl
    {
        public LargeFileList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示课件（按分类筛过的）
        /// </summary>
        public void SetFiles(IEnumerable<CoursewareModel> files)
        {
            listFiles.ItemsSource = files?.Where(f => f.IsVisibility).ToList();
        }

        /// <summary>
        /// 滚动到顶部，在布局完成后执行
        /// </summary>
        public void ScollToHome()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ScrollViewer scroll = ControlsTool.FindVisualChild<ScrollViewer>(listFiles, false);
                scroll?.ScrollToHome();
            }), DispatcherPriority.Loaded);
        }

        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
    }
}
