/*
 * Turns a GDI+ bitmap into a WPF Cursor: CreateBmpCursor wraps the bitmap's icon handle in this
 * SafeHandle and passes it to CursorInteropHelper.Create, and releasing the handle destroys the
 * icon through user32.
 */
using System;
using System.Drawing;
using System.Windows.Input;
using System.Windows.Interop;

namespace Com.Zenvelin.Utils
{
    public class BitmapCursor : System.Runtime.InteropServices.SafeHandle
    {
        [System.Runtime.InteropServices.DllImport("user32")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public static Cursor CreateBmpCursor(Bitmap cursorBitmap)
        {
            BitmapCursor safeHandle = new BitmapCursor(cursorBitmap);
            return CursorInteropHelper.Create(safeHandle);
        }

        /// <summary>
        /// -1 serves as the invalid value, and true makes this object own the icon, so
        /// ReleaseHandle runs when the handle is released.
        /// </summary>
        protected BitmapCursor(Bitmap cursorBitmap) : base(new IntPtr(-1), true)
        {
            this.handle = cursorBitmap.GetHicon();
        }
        public override bool IsInvalid
        {
            get
            {
                return handle == new IntPtr(-1);
            }
        }
        protected override bool ReleaseHandle()
        {
            var rtn = DestroyIcon(this.handle);
            this.handle = new IntPtr(-1);
            return rtn;
        }
    }
}
