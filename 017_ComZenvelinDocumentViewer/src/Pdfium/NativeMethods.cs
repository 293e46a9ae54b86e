using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Com.Zenvelin.DocumentViewer.Pdfium
{
    /// <summary>
    /// PDFium 原生接口（bblanchon.PDFium 包中的 pdfium.dll / libpdfium.so）。
    /// Windows 上从程序目录的 x86/x64/arm64 子目录预先加载 pdfium.dll；Mono 下由
    /// Com.Zenvelin.DocumentViewer.dll.config 的 dllmap 指向 libpdfium.so。
    /// PDFium 不是线程安全的，所有调用都要锁住 SyncRoot。
    /// </summary>
    internal static class NativeMethods
    {
        private const string PdfiumLib = "pdfium";

        public static readonly object SyncRoot = new object();

        public const int FPDFBitmap_BGRA = 4;
        public const uint PDFACTION_GOTO = 1;
        public const uint PDFACTION_URI = 3;

        static NativeMethods()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                var path = PdfiumResolver.GetPdfiumFileName();
                if (File.Exists(path))
                {
                    LoadLibrary(path);
                }
            }
            FPDF_InitLibrary();
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport(PdfiumLib)]
        private static extern void FPDF_InitLibrary();

        [DllImport(PdfiumLib, EntryPoint = "FPDF_LoadDocument")]
        private static extern IntPtr FPDF_LoadDocument(byte[] filePath, byte[] password);

        /// <summary>
        /// 路径与密码都按 UTF-8 传入（PDFium 的约定），中文路径也能打开
        /// </summary>
        public static IntPtr FPDF_LoadDocument(string filePath, string password)
        {
            return FPDF_LoadDocument(ToUtf8(filePath), string.IsNullOrEmpty(password) ? null : ToUtf8(password));
        }

        [DllImport(PdfiumLib)]
        public static extern void FPDF_CloseDocument(IntPtr document);

        [DllImport(PdfiumLib)]
        public static extern uint FPDF_GetLastError();

        [DllImport(PdfiumLib)]
        public static extern int FPDF_GetPageCount(IntPtr document);

        [DllImport(PdfiumLib)]
        public static extern int FPDF_GetPageSizeByIndex(IntPtr document, int pageIndex, out double width, out double height);

        [DllImport(PdfiumLib)]
        public static extern IntPtr FPDF_LoadPage(IntPtr document, int pageIndex);

        [DllImport(PdfiumLib)]
        public static extern void FPDF_ClosePage(IntPtr page);

        [DllImport(PdfiumLib)]
        public static extern double FPDF_GetPageHeight(IntPtr page);

        [DllImport(PdfiumLib)]
        public static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr firstScan, int stride);

        // FPDF_DWORD 是 unsigned long：Windows 上 32 位、Linux 64 位上 64 位，按指针宽度传入两边都对
        [DllImport(PdfiumLib)]
        public static extern int FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, UIntPtr color);

        [DllImport(PdfiumLib)]
        public static extern void FPDFBitmap_Destroy(IntPtr bitmap);

        [DllImport(PdfiumLib)]
        public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);

        [DllImport(PdfiumLib)]
        public static extern bool FPDFLink_Enumerate(IntPtr page, ref int startPos, out IntPtr linkAnnot);

        [DllImport(PdfiumLib)]
        public static extern bool FPDFLink_GetAnnotRect(IntPtr linkAnnot, out FS_RECTF rect);

        [DllImport(PdfiumLib)]
        public static extern IntPtr FPDFLink_GetDest(IntPtr document, IntPtr link);

        [DllImport(PdfiumLib)]
        public static extern IntPtr FPDFLink_GetAction(IntPtr link);

        [DllImport(PdfiumLib)]
        public static extern uint FPDFAction_GetType(IntPtr action);

        [DllImport(PdfiumLib)]
        public static extern IntPtr FPDFAction_GetDest(IntPtr document, IntPtr action);

        [DllImport(PdfiumLib)]
        public static extern uint FPDFAction_GetURIPath(IntPtr document, IntPtr action, byte[] buffer, UIntPtr bufLen);

        [DllImport(PdfiumLib)]
        public static extern int FPDFDest_GetDestPageIndex(IntPtr document, IntPtr dest);

        [StructLayout(LayoutKind.Sequential)]
        public struct FS_RECTF
        {
            public float Left;
            public float Top;
            public float Right;
            public float Bottom;
        }

        private static byte[] ToUtf8(string value)
        {
            return Encoding.UTF8.GetBytes(value + "\0");
        }
    }
}
