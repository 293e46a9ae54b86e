/*
 * Reads screen metrics for layout: the display's horizontal DPI through Win32 GDI calls, the
 * primary screen's pixel size, and that size as a ratio to a 1920x1080 baseline. DPI and ScalSize
 * are computed on first read and the cached value is returned afterwards, while ScreenSize reads
 * the screen again on every get.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

namespace Com.Zenvelin.DocumentViewer.Helper
{
    /// <summary>
    /// 屏幕分辨的DPI值
    /// </summary>
    public class DpiHelper
    {
        /// <summary>
        /// Zero means not yet read; after the first DPI get, later DPI changes on the system are
        /// not picked up.
        /// </summary>
        private static int _dpi = 0;     //当前屏幕分辨的DPI值

        //得到HDC
        [DllImport("User32.dll")]
        private static extern IntPtr GetDC(HandleRef hWnd);
        //释放HDC
        [DllImport("User32.dll")]
        private static extern int ReleaseDC(HandleRef hWnd, HandleRef hDC);
        //获得设备信息
        [DllImport("GDI32.dll")]
        private static extern int GetDeviceCaps(HandleRef hDC, int nIndex);

        /// <summary>
        /// 当前屏幕分辨的DPI值
        /// </summary>
        public static int DPI
        {
            get
            {
                if (_dpi == 0)
                {
                    // A zero window handle makes GetDC return the device context of the whole
                    // screen, which is handed back with ReleaseDC once the capability has been
                    // read.
                    HandleRef hWnd_ = new HandleRef(null, IntPtr.Zero);
                    HandleRef hDC_ = new HandleRef(null, GetDC(hWnd_));
                    //获取当前系统的水平DPI
                    _dpi = GetDeviceCaps(hDC_, 88);
                    ReleaseDC(hWnd_, hDC_);
                }
                return _dpi;
            }
        }

        static Size scalSize = new Size();

        public static Size ScalSize
        {
            get
            {
                // A zero width means not yet computed. For example, a 2560x1440 primary screen
                // gives 2560/1920 and 1440/1080, both rounded to 1.3333.
                if (scalSize.Width == 0)
                {
                    double width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;//当前分辨率宽度
                    double height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;//当前分辨率高度
                    float x = (float)Math.Round(width / 1920.0, 4);
                    float y = (float)Math.Round(height / 1080.0, 4);
                    scalSize = new Size(x, y);
                }
                return scalSize;
            }
        }

        public static Size ScreenSize
        {
            get
            {
                double width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;//当前分辨率宽度
                double height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;//当前分辨率高度
                return new Size(width, height);
            }
        }
        
    }
}
