using System.IO;
using System.Runtime.InteropServices;
using Com.Zenvelin.DocumentViewer.Models;

namespace Com.Zenvelin.DocumentViewer.Pdfium
{
    /// <summary>
    /// 决定 Windows 上加载哪个 pdfium.dll：Resolve 的处理者可以给出路径，
    /// 否则用程序目录下按进程位数区分的 x86/x64/arm64\pdfium.dll（bblanchon.PDFium.Win32 的输出位置）
    /// </summary>
    public static class PdfiumResolver
    {
        public static event PdfiumResolveEventHandler Resolve;

        internal static string GetPdfiumFileName()
        {
            var args = new PdfiumResolveEventArgs();
            Resolve?.Invoke(null, args);
            if (!string.IsNullOrEmpty(args.PdfiumFileName))
            {
                return args.PdfiumFileName;
            }
            var folder = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "arm64" :
                RuntimeInformation.ProcessArchitecture == Architecture.X64 ? "x64" : "x86";
            return Path.Combine(Path.GetDirectoryName(typeof(PdfiumResolver).Assembly.Location), folder, "pdfium.dll");
        }
    }
}
