/*
 * Wraps Win32 and WPF interop calls that change how top-level windows behave and that copy screen
 * or window pixels into bitmaps. WPF windows are turned into HWNDs through PresentationSource or
 * WindowInteropHelper, and the HWND overloads then do the work through NativeMethods. Each capture
 * path builds a GDI device context and bitmap, fills it with PrintWindow or BitBlt, wraps the
 * result in a System.Drawing.Bitmap and releases GDI objects. Failures differ by path:
 * CopyFromScreen throws Win32Exception, GetWindowCaptureBitmap logs and returns null, and
 * GetFullScreen returns null. All members are static and share no state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Forms;
using System.Management;
using System.Drawing;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Com.Zenvelin.Utils
{
    public static class WindowUtil
    {
        /// <summary>
        /// 隐藏窗口 ALT+TAB
        /// </summary>
        /// <param name="window"></param>
        public static void HideOnAltTab(System.Windows.Window window)
        {
            // A null window returns silently instead of throwing.
            if (window == null)
                return;

            // FromVisual yields null until the window is connected to a presentation source, so a
            // call made before the window is shown changes nothing.
            var source = PresentationSource.FromVisual(window) as HwndSource;
            if (source != null)
            {
                HideOnAltTab(source.Handle);
            }
        }


        /// <summary>
        /// 隐藏窗口 ALT+TAB
        /// </summary>
        /// <param name="handle"></param>
        public static void HideOnAltTab(IntPtr handle)
        {
            // The extended style is read first so that only these two bits change. Setting
            // WS_EX_TOOLWINDOW and clearing WS_EX_APPWINDOW keeps the window out of the Alt+Tab
            // list while every other style bit is kept.
            uint windowStyle = NativeMethods.GetWindowLong(handle, WndAttribute.GWL_EXSTYLE);
            windowStyle |= NativeMethods.WS_EX_TOOLWINDOW;
            windowStyle &= ~NativeMethods.WS_EX_APPWINDOW;
            NativeMethods.SetWindowLong(handle, WndAttribute.GWL_EXSTYLE, windowStyle);
        }

       

        /// <summary>
        /// 显示桌面
        /// </summary>
        public static void ShowDesktop()
        {
            // Shell.Application is late-bound through its ProgID and ToggleDesktop is invoked
            // through reflection. Because it toggles, a second call brings the windows back.
            Type shellApp = Type.GetTypeFromProgID("Shell.Application");
            object shell = Activator.CreateInstance(shellApp);
            shellApp.InvokeMember(
                "ToggleDesktop",
                System.Reflection.BindingFlags.InvokeMethod,
                null, shell, null);
        }

        public static void SetOwner(Window dlg, System.Windows.Forms.Control parent)
        {
            WindowInteropHelper helper = new WindowInteropHelper(dlg);
            // Reading parent.Handle creates the WinForms handle if it does not exist yet. The WPF
            // dialog then stays above that control's window.
            helper.Owner = parent.Handle;
        }

        [System.Security.SecurityCritical]
        public static void SetOwnerHandle(IntPtr childHandle, IntPtr ownerHandle)
        {
            // GWL_HWNDPARENT on a top-level window sets its owner, not its parent, so the current
            // owner is read with GW.OWNER for comparison.
            IntPtr pa = NativeMethods.GetWindow(childHandle, GW.OWNER);
            
            // The early return only happens when the window has no owner and the requested owner
            // is also zero. Any other case writes the value again.
            if (pa == ownerHandle && pa == IntPtr.Zero)
            {
                return;
            }

            pa = IntPtr.Zero == ownerHandle ? IntPtr.Zero : ownerHandle;
            // The handle is narrowed through int to uint to match this SetWindowLong signature.
            uint ret = NativeMethods.SetWindowLong(childHandle, WndAttribute.GWL_HWNDPARENT, (uint)(int)pa);
            // SetWindowLong returns the previous value, so 0 also appears when the window had no
            // owner before. The error code is only printed to the console and is not thrown.
            if (ret == 0)
            {
                uint err = NativeMethods.GetLastError();
                Console.WriteLine("GetLastError:" + err);
            }
        }

        [System.Security.SecurityCritical]
        public static void SetOwnerHandle(Window dlg, IntPtr ownerHandle)
        {
            // WindowInteropHelper.Handle is IntPtr.Zero until the dialog's HWND exists, so calling
            // before the window is shown passes a zero child handle.
            WindowInteropHelper helper = new WindowInteropHelper(dlg);
            SetOwnerHandle(helper.Handle, ownerHandle);
        }

        [System.Security.SecurityCritical]
        public static void SetOwnerHandle(IntPtr childHandle,Window dlg)
        {
            WindowInteropHelper helper = new WindowInteropHelper(dlg);
            // If dlg has no HWND yet, the owner passed on is zero, which removes the child's
            // owner.
            SetOwnerHandle(childHandle, helper.Handle);
        }

        /// <summary>
        /// 把其它进程的窗口还原并置于前台激活：先挂到前台窗口的线程输入上，否则系统不允许抢焦点
        /// </summary>
        public static void SetWindowForegroundAndActive(IntPtr hwnd)
        {
            // A minimized window is restored first so that it appears on screen when it is brought
            // to the front.
            if (NativeMethods.IsIconic(hwnd))
            {
                NativeMethods.ShowWindow(hwnd, NativeMethods.WindowState.Restore);
            }
            IntPtr processId = IntPtr.Zero;
            // Only the thread id of the current foreground window is needed; the process id that
            // is written out is not used.
            IntPtr foregroundThreadId = NativeMethods.GetWindowThreadProcessId(NativeMethods.GetForegroundWindow(), ref processId);
            IntPtr currentThreadId = NativeMethods.GetCurrentThreadId();
            // The current thread's input is attached to the foreground thread before
            // SetForegroundWindow, and it is detached right after so the two threads do not stay
            // joined.
            NativeMethods.AttachThreadInput(currentThreadId, foregroundThreadId, 1);
            NativeMethods.SetForegroundWindow(hwnd);
            NativeMethods.AttachThreadInput(currentThreadId, foregroundThreadId, 0);
        }

        public static IntPtr GetWindowHandle(Window dlg)
        {
            WindowInteropHelper helper = new WindowInteropHelper(dlg);
            // This is IntPtr.Zero if the window's HWND has not been created yet.
            return helper.Handle;
        }

        /// <summary>
        /// 截屏方法1
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static System.Drawing.Bitmap GetImageFromWindow(IntPtr hWnd, int width, int height)
        {
            // Width and height come from the caller. If they are smaller than the window, the copy
            // is clipped. Flag 0 makes PrintWindow copy the whole window, frame included.
            IntPtr hScrDC = NativeMethods.GetWindowDC(hWnd);
            // create a bitmap we can copy it to
            IntPtr hBitmap = NativeMethods.CreateCompatibleBitmap(hScrDC, width, height);
            // create a device context we can copy to
            IntPtr hMemDC = NativeMethods.CreateCompatibleDC(hScrDC);
            NativeMethods.SelectObject(hMemDC, hBitmap); // select the bitmap object
            NativeMethods.PrintWindow(hWnd, hMemDC, 0); // copy the window

            // get a .NET image object for it
            System.Drawing.Bitmap bmp = System.Drawing.Image.FromHbitmap(hBitmap);
            // Image.FromHbitmap makes its own copy, so the window DC, the memory DC and the GDI
            // bitmap can all be freed before bmp is returned.
            NativeMethods.ReleaseDC(hWnd, hScrDC);
            NativeMethods.DeleteDC(hMemDC);
            NativeMethods.DeleteObject(hBitmap);
            return bmp;
        }
       
        /// <summary>
        /// 拷贝屏幕截图
        /// </summary>
        /// <param name="g"></param>
        /// <param name="sourceX"></param>
        /// <param name="sourceY"></param>
        /// <param name="destinationX"></param>
        /// <param name="destinationY"></param>
        /// <param name="size"></param>
        public static void CopyFromScreen(System.Drawing.Graphics g, int sourceX, int sourceY, int destinationX, int destinationY, System.Drawing.Size size)
        {
            // A Graphics created from a zero HWND covers the whole desktop, so sourceX and sourceY
            // are screen coordinates.
            using (Graphics graphics = Graphics.FromHwnd(System.IntPtr.Zero))
            {
                var handleRef = new HandleRef();
                var toRef = new HandleRef();
                try
                {
                    // Each GetHdc locks its Graphics until ReleaseHdc is called. The finally block
                    // releases only the destination g.
                    handleRef = new System.Runtime.InteropServices.HandleRef(null, graphics.GetHdc());
                    toRef = new System.Runtime.InteropServices.HandleRef(null, g.GetHdc());
                    // SRCCOPY copies pixels unchanged. CAPTUREBLT adds layered windows to the
                    // copy.
                    const int SRCCOPY = 0x00CC0020;
                    const int CAPTUREBLT = unchecked(0x40000000);
                    int copied = NativeMethods.BitBlt(toRef, destinationX, destinationY, size.Width, size.Height, handleRef, sourceX, sourceY, SRCCOPY|CAPTUREBLT);
                    // BitBlt returns 0 on failure, and Win32Exception reads the last Win32 error
                    // code.
                    if (copied == 0)
                    {
                        throw new Win32Exception();
                    }
                }
                finally
                {
                    if (toRef.Handle != System.IntPtr.Zero)
                    {
                        g.ReleaseHdc(toRef.Handle);
                    }
                }
            }
        }

        public static System.Drawing.Bitmap CaptureScreen(System.Windows.Forms.Screen screen, System.Drawing.Bitmap bmp, bool withCursor = false)
        {
            var size = screen.Bounds.Size;
            System.Drawing.Bitmap bitmap;
            // The caller's bitmap is reused only if it matches the screen size exactly. For
            // example, a 1920x1080 bmp on a 1920x1080 screen is drawn over in place. A 1280x720
            // bmp is left unchanged, and a new 16-bit RGB565 bitmap is allocated instead.
            if (bmp != null && bmp.Size == size)
            {
                bitmap = bmp;
            }
            else
            {
                bitmap = new System.Drawing.Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
                // default is 96x96
                bitmap.SetResolution(96, 96);
            }
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // The destination is 0,0 because the bitmap covers exactly the screen's bounds.
                CopyFromScreen(g, screen.Bounds.X, screen.Bounds.Y, 0, 0, bitmap.Size);
                // capture cursor
                if (withCursor)
                {
                    // The cursor is drawn only when the pointer lies on this screen.
                    if (screen.Bounds.Contains(System.Windows.Forms.Cursor.Position))
                    {
                        // The shape drawn is the default arrow cursor, whatever the pointer's
                        // current shape is.
                        System.Windows.Forms.Cursor cur = System.Windows.Forms.Cursors.Default;
                        System.Drawing.Point pp = System.Windows.Forms.Cursor.Position;
                        // Screen coordinates become bitmap coordinates, and the hotspot is
                        // subtracted so the cursor's tip lands on the pointer. For example, a
                        // screen at X=1920 with the pointer at (2000,500) and hotspot (0,0) draws
                        // at (80,500).
                        pp.Offset(-screen.Bounds.X - cur.HotSpot.X, -screen.Bounds.Location.Y - cur.HotSpot.Y);
                        cur.Draw(g, new System.Drawing.Rectangle(pp, cur.Size));
                    }
                }
            }
            return bitmap;
        }


        /// <summary>
        /// 截屏方法2
        /// </summary>
        /// <param name="intp"></param>
        /// <returns></returns>
        public static Bitmap GetWindowCaptureBitmap(IntPtr intp)
        {
            LRect Beforrect;
            // GetWindowRect returns screen coordinates, so width is Right minus Left.
            NativeMethods.GetWindowRect(intp, out Beforrect);

            // The bitmap stays null if any step throws, so callers receive null rather than an
            // exception.
            System.Drawing.Bitmap bitmap = null;
            IntPtr hdc = NativeMethods.GetWindowDC(intp);
            IntPtr mdc = NativeMethods.CreateCompatibleDC(hdc);
            // win2016等大屏默认有缩放，截图异常
            IntPtr pointbimap = IntPtr.Zero;
            try
            {
                // The size comes from GetWindowRect, in screen pixels of the whole window frame,
                // and PrintWindow below copies the whole window, frame included, to fill it.
                pointbimap = NativeMethods.CreateCompatibleBitmap(hdc,
                                                     Beforrect.Right - Beforrect.Left,
                                                     Beforrect.Bottom - Beforrect.Top);
                NativeMethods.SelectObject(mdc, pointbimap);
                NativeMethods.PrintWindow(intp,
                                                    mdc, 
                                                    (uint)PrintWindowMode.PW_RENDERFULLCONTENT);
                // FromHbitmap copies the pixels, which lets the finally block delete the GDI
                // bitmap.
                bitmap = System.Drawing.Image.FromHbitmap(pointbimap);
            }
            catch (Exception ex)
            {
                // GetBaseException logs the innermost cause.
                LogUtil.Log.Error("GetWindowCaptureBitmap Error:" + ex.GetBaseException().ToString());
            }
            finally
            {
                NativeMethods.DeleteObject(NativeMethods.SelectObject(mdc, pointbimap));
                NativeMethods.DeleteDC(mdc);
                NativeMethods.DeleteObject(pointbimap);
                // The bitmap handle here is deleted under more than one call, each call's
                // result is ignored, and nothing is cleared between calls, so any cleanup line
                // added here runs against a handle an earlier line may already have freed.
                NativeMethods.DeleteDC(pointbimap);

                // The DC from GetWindowDC is released with ReleaseDC, not DeleteDC.
                NativeMethods.ReleaseDC(intp, hdc);
            }

            return bitmap;
        }
        /// <summary>
        /// Only PW_RENDERFULLCONTENT is used in this class. Values are uint to match PrintWindow's
        /// flags parameter.
        /// </summary>
        private enum PrintWindowMode : uint
        {
            /// <summary>
            /// Only the client area of the window is copied to hdcBlt. 
            /// By default, the entire window is copied.
            /// </summary>
            [Description("Only the client area of the window is copied to hdcBlt. By default, the entire window is copied.")]
            PW_CLIENTONLY = 0x00000001,
            /// <summary>
            /// works on windows that use DirectX or DirectComposition
            /// </summary>
            [Description("works on windows that use DirectX or DirectComposition")]
            PW_RENDERFULLCONTENT = 0x00000002
        }

        /// <summary>
        ///复制 全屏内容。 
        /// </summary>
        /// <returns>返回截取屏幕的bitmap</returns>
        public static System.Drawing.Bitmap GetFullScreen()
        {
            try
            {
                // This covers only the primary screen, and uses the default 32-bit ARGB pixel
                // format.
                System.Drawing.Bitmap image = new System.Drawing.Bitmap(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height);//用于保存
                //将指定的点上保存的屏幕图像绘制到内存图片中。
                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(image);
                // The source point is the primary screen's origin and the destination is the
                // image's top-left corner, so the whole screen fills the image.
                g.CopyFromScreen(new System.Drawing.Point(System.Windows.Forms.Screen.PrimaryScreen.Bounds.X,System.Windows.Forms.Screen.PrimaryScreen.Bounds.Y),
                new System.Drawing.Point(0, 0),
                image.Size,
                System.Drawing.CopyPixelOperation.SourceCopy);
                //Graphics对象的CopyFromScreen方法对于在窗口间移动屏幕图像不起作用。 
                //因此，直接使用该对象处理图片完成上面的操作会失败。所以图片处理前需要解决此问题
                System.IntPtr dc1 = g.GetHdc();
                g.ReleaseHdc(dc1);
                //释放资源
                g.Dispose();
                g = null;

                return image;
            }
            catch
            {
                // Any exception, including one from allocating the bitmap, becomes a null return,
                // so callers must check for null.
                return null;
            }
        }
    }
}
