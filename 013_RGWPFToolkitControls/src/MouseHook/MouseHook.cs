using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RG.WPF.Toolkit.MouseHook
{
    /// <summary>
    /// 全局鼠标钩子(WH_MOUSE_LL)：报告任意位置的点击和移动，坐标为屏幕像素
    /// </summary>
    public class MouseHook
    {
        private const int WH_MOUSE_LL = 14;
        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_MBUTTONDOWN = 0x0207;

        public delegate void MouseClickHandler(object sender, MouseEventArgs e);

        public delegate void MouseMoveHandler(object sender, MouseEventArgs e);

        /// <summary>
        /// 按下鼠标任一键
        /// </summary>
        public event MouseClickHandler MouseClickEvent;

        public event MouseMoveHandler MouseMoveEvent;

        private delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Kept in a field so the delegate handed to Windows is not collected while hooked.
        /// </summary>
        private readonly LowLevelMouseProc hookProc;
        private IntPtr hookHandle = IntPtr.Zero;

        [StructLayout(LayoutKind.Sequential)]
        private struct MSLLHOOKSTRUCT
        {
            public int X;
            public int Y;
            public int MouseData;
            public int Flags;
            public int Time;
            public IntPtr ExtraInfo;
        }

        public MouseHook()
        {
            hookProc = HookProc;
        }

        /// <summary>
        /// Installs the hook once; the events are raised on the thread that called this, which
        /// must pump messages.
        /// </summary>
        public void SetHook()
        {
            if (hookHandle != IntPtr.Zero)
                return;
            using (var module = Process.GetCurrentProcess().MainModule)
            {
                hookHandle = SetWindowsHookEx(WH_MOUSE_LL, hookProc, GetModuleHandle(module.ModuleName), 0);
            }
        }

        public void UnHook()
        {
            if (hookHandle == IntPtr.Zero)
                return;
            UnhookWindowsHookEx(hookHandle);
            hookHandle = IntPtr.Zero;
        }

        private IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                var data = (MSLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(MSLLHOOKSTRUCT));
                int message = wParam.ToInt32();
                MouseButtons button = message == WM_LBUTTONDOWN ? MouseButtons.Left
                    : message == WM_RBUTTONDOWN ? MouseButtons.Right
                    : message == WM_MBUTTONDOWN ? MouseButtons.Middle : MouseButtons.None;
                if (button != MouseButtons.None)
                {
                    MouseClickEvent?.Invoke(this, new MouseEventArgs(button, 1, data.X, data.Y, 0));
                }
                else if (message == WM_MOUSEMOVE)
                {
                    MouseMoveEvent?.Invoke(this, new MouseEventArgs(MouseButtons.None, 0, data.X, data.Y, 0));
                }
            }
            return CallNextHookEx(hookHandle, nCode, wParam, lParam);
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelMouseProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);
    }
}
