/*
 * Window that passes its native handle to WindowSizingUtil.WindowInitialized once the handle
 * exists, and passes the same handle to WindowUnInitialized when it closes. A failure in either
 * call is logged and not rethrown.
 */
using Com.Zenvelin.Utils;
using Com.Zenvelin.Utils.LogUtil;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Com.Zenvelin.Mate.Windows
{
    /// <summary>
    /// MaxSizeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MaxSizeWindow : Window
    {
        /// <summary>
        /// Stays Zero until SourceInitialized, and Closed skips the release call while it is still
        /// Zero.
        /// </summary>
        IntPtr handle=IntPtr.Zero;
        public MaxSizeWindow()
        {
            InitializeComponent();
            this.SourceInitialized += MaxSizeWindow_SourceInitialized;
            this.Closed += MaxSizeWindow_Closed;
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
            catch(Exception ex)
            {
                Log.Error(ex);           
            }
        }

        private void MaxSizeWindow_SourceInitialized(object? sender, EventArgs e)
        {
            try
            {
                // SourceInitialized is the first event at which WindowInteropHelper returns a real
                // HWND, so the handle is read here and not in the constructor.
                this.handle = new WindowInteropHelper(this).Handle;
                if (this.handle != IntPtr.Zero)
                {
                    WindowSizingUtil.WindowInitialized(handle);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
    }
}
