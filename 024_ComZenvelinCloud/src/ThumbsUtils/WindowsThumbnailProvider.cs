using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Com.Zenvelin.Cloud.ThumbsUtils
{
    /// <summary>
    /// 由 Windows 外壳(IShellItemImageFactory)取文件的缩略图，取不到返回 null
    /// </summary>
    public static class WindowsThumbnailProvider
    {
        private const string IShellItemGuid = "43826d1e-e718-42ee-bc55-a1e261c37bfe";

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateItemFromParsingName(string path, IntPtr pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.Interface)] out IShellItemImageFactory factory);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        [ComImport, Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItemImageFactory
        {
            [PreserveSig]
            int GetImage(NativeSize size, ThumbnailOptions flags, out IntPtr phbm);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeSize
        {
            public int Width;
            public int Height;
        }

        /// <summary>
        /// 取 width×height 以内的缩略图；调用方负责 Dispose
        /// </summary>
        public static Bitmap GetThumbnail(string fileName, int width, int height, ThumbnailOptions options)
        {
            IShellItemImageFactory factory = null;
            IntPtr hBitmap = IntPtr.Zero;
            try
            {
                SHCreateItemFromParsingName(fileName, IntPtr.Zero, new Guid(IShellItemGuid), out factory);
                if (factory.GetImage(new NativeSize { Width = width, Height = height }, options, out hBitmap) != 0 || hBitmap == IntPtr.Zero)
                {
                    return null;
                }
                return Image.FromHbitmap(hBitmap);
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (hBitmap != IntPtr.Zero)
                {
                    DeleteObject(hBitmap);
                }
                if (factory != null)
                {
                    Marshal.ReleaseComObject(factory);
                }
            }
        }
    }
}
