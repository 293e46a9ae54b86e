using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Com.Zenvelin;
using Com.Zenvelin.Utils;

namespace RG.WPF.Toolkit.Base
{
    /// <summary>
    /// 课堂工具窗口助手
    /// </summary>
    public static class ClassToolWindowHelper
    {
        /// <summary>
        /// Moves the open popup's native window into, or out of, the top-most band without moving,
        /// sizing or activating it. Does nothing while the popup has no window yet.
        /// </summary>
        public static void UpdatePopupLevel(bool isTopmost, Popup popup)
        {
            if (popup?.Child == null)
                return;
            var hwndSource = PresentationSource.FromVisual(popup.Child) as HwndSource;
            if (hwndSource == null || hwndSource.Handle == IntPtr.Zero)
                return;
            NativeMethods.SetWindowPos(hwndSource.Handle, isTopmost ? SetWindowPosAfter.HWND_TOPMOST : SetWindowPosAfter.HWND_NOTOPMOST,
                0, 0, 0, 0, SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOACTIVATE);
        }
    }
}
