/*
 * A Popup whose Topmost flag is pushed onto its native window. Both a change to Topmost and the
 * opening of the popup run UpdateWindow. UpdateWindow finds the HWND hosting Child and re-applies
 * its z-order, so a value set while the popup is closed takes effect on the next open.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using Com.Zenvelin.Utils;

namespace RG.WPF.Toolkit.Controls
{
    public class PopupEx : System.Windows.Controls.Primitives.Popup
    {
        /// <summary>
        /// This reuses Window.TopmostProperty through AddOwner, with a default of false and a
        /// callback that re-applies the setting.
        /// </summary>
        public static DependencyProperty TopmostProperty = Window.TopmostProperty.AddOwner(typeof(PopupEx),
        new FrameworkPropertyMetadata(false, OnTopmostChanged));

        public bool Topmost
        {
            get { return (bool)GetValue(TopmostProperty); }
            set { SetValue(TopmostProperty, value); }
        }

        private static void OnTopmostChanged(DependencyObject d, DependencyPropertyChangedEventArgs baseValue)
        {
            var popup = d as PopupEx;
            if (popup != null)
                popup.UpdateWindow();
        }

        protected override void OnOpened(EventArgs e)
        {
            UpdateWindow();
            base.OnOpened(e);
        }

        private void UpdateWindow()
        {
            // Before the popup has been shown, Child may have no presentation source or window
            // handle, and each check then returns quietly.
            if (this.Child == null)
                return;

            var source = PresentationSource.FromVisual(this.Child);
            if (source == null)
                return;

            var hwndSource = source as HwndSource;
            if (hwndSource != null)
            {
                var hWnd = hwndSource.Handle;
                if (hWnd == IntPtr.Zero)
                    return;

                Com.Zenvelin.LRect lpRect;
                if (NativeMethods.GetWindowRect(hWnd, out lpRect) != 0
                )
                {
                    // The rectangle just read is passed back as position and size (width = Right -
                    // Left), and the insert-after value follows Topmost.
                    NativeMethods.SetWindowPos(hWnd,
                    Topmost ? Com.Zenvelin.SetWindowPosAfter.HWND_TOPMOST : Com.Zenvelin.SetWindowPosAfter.HWND_NOTOPMOST,
                    lpRect.Left, lpRect.Top, lpRect.Right - lpRect.Left, lpRect.Bottom - lpRect.Top, 0);
                }
            }
        }
    }
}
