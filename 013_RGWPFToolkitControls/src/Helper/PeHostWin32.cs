/*
 * Declares the user32 calls and constants used to read the cursor position and to change a
 * window's extended style.
 */
using log4net;
using System;
using System.Runtime.InteropServices;

namespace RG.WPF.Toolkit.Controls.Helper
{
    public class PeHostWin32
    {
        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to select the extended window style;
        /// WS_EX_LAYERED and WS_EX_TRANSPARENT are bits OR-ed into that value.
        /// </summary>
        public static int GWL_EXSTYLE = (-20);
        public static int WS_EX_LAYERED = 0x80000;
        public static int WS_EX_TRANSPARENT = 0x00000020;
        /// <summary>
        /// 对全鼠标屏幕坐标进行定位
        /// </summary>
        /// <param name="pt"></param>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetCursorPos(out POINT pt);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int newVal);
        /// <summary>
        /// Two 32-bit ints in declaration order, matching the native POINT layout that GetCursorPos
        /// fills with screen coordinates in physical pixels.
        /// </summary>
        public struct POINT
        {
            public int X;
            public int Y;
            public POINT(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }
        }
    }
}
