using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Com.Zenvelin.Login.Utils
{
    /// <summary>
    /// 托盘图标在屏幕上的位置
    /// </summary>
    public static class NotifyIconHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct NOTIFYICONIDENTIFIER
        {
            public uint cbSize;
            public IntPtr hWnd;
            public uint uID;
            public Guid guidItem;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("shell32.dll")]
        private static extern int Shell_NotifyIconGetRect(ref NOTIFYICONIDENTIFIER identifier, out RECT iconLocation);

        /// <summary>
        /// 图标的屏幕矩形(像素)；取不到时为鼠标所在位置
        /// </summary>
        public static Rectangle GetIconRect(NotifyIcon icon)
        {
            try
            {
                // NotifyIcon 不公开它的消息窗口和图标id
                var window = typeof(NotifyIcon).GetField("window", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(icon) as NativeWindow;
                var id = (int)typeof(NotifyIcon).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(icon);
                var identifier = new NOTIFYICONIDENTIFIER
                {
                    cbSize = (uint)Marshal.SizeOf(typeof(NOTIFYICONIDENTIFIER)),
                    hWnd = window.Handle,
                    uID = (uint)id,
                };
                if (Shell_NotifyIconGetRect(ref identifier, out RECT rect) == 0)
                {
                    return Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
                }
            }
            catch (Exception ex)
            {
                Com.Zenvelin.Utils.LogUtil.Log.Error("GetIconRect", ex);
            }
            return new Rectangle(Control.MousePosition, new Size(16, 16));
        }
    }
}
