using System.Windows;
using System.Windows.Controls;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// 需要在线下载组件的工具按钮：记录下载状态和进度
    /// </summary>
    public class DisableButton : Button
    {
        public enum DownloadStates
        {
            /// <summary>
            /// 已可用
            /// </summary>
            None,
            /// <summary>
            /// 需要下载
            /// </summary>
            Download,
            /// <summary>
            /// 下载中
            /// </summary>
            Downloading
        }

        public static readonly DependencyProperty DownloadStateProperty =
            DependencyProperty.Register("DownloadState", typeof(DownloadStates), typeof(DisableButton), new PropertyMetadata(DownloadStates.None));

        public DownloadStates DownloadState
        {
            get { return (DownloadStates)GetValue(DownloadStateProperty); }
            set { SetValue(DownloadStateProperty, value); }
        }

        /// <summary>
        /// 下载进度 0-100
        /// </summary>
        public static readonly DependencyProperty ProgressValueProperty =
            DependencyProperty.Register("ProgressValue", typeof(double), typeof(DisableButton), new PropertyMetadata(0d));

        public double ProgressValue
        {
            get { return (double)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }
    }
}
