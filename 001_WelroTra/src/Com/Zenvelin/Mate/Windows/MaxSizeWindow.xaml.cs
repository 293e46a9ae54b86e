/*
 * Registers the window's native handle with WindowSizingUtil once the handle exists and releases
 * it when the window closes, logging any failure from either call instead of letting it escape.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Mate.Windows
{
    /// <summary>
    /// MaxSizeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MaxSizeWindow : Window
    {
        /// <summary>
        /// Native handle captured in SourceInitialized and reused by the Closed handler. It stays
        /// zero if the source never initialized, so Closed then skips the release.
        /// </summary>
        nint handle;
        public MaxSizeWindow()
        {
            InitializeComponent();

            // The native handle only exists from SourceInitialized on, so registration can't
            // happen here in the constructor.
            this.SourceInitialized += MaxSizeWindow_SourceInitialized;
            Closed += MaxSizeWindow_Closed;
        }

        private void MaxSizeWindow_Closed(object? sender, EventArgs e)
        {
            try
            {
                if (handle != IntPtr.Zero)
                {
                    WindowSizingUtil.WindowUnInitialized(handle);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
            }
        }

        private void MaxSizeWindow_SourceInitialized(object? sender, EventArgs e)
        {
            try
            {
                // 窗口初始化时允许最大化只到工作区大小
                handle = new WindowInteropHelper(this).Handle;
                if (handle != IntPtr.Zero)
                {
                    WindowSizingUtil.WindowInitialized(handle);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
            }
        }

    }
}
