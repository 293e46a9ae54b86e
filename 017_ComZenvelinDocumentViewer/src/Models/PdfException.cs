using System;

namespace Com.Zenvelin.DocumentViewer.Models
{
    /// <summary>
    /// PDFium 打开或渲染失败，Error 为 FPDF_GetLastError 对应的错误
    /// </summary>
    public class PdfException : Exception
    {
        public PdfException(PdfError error)
            : base("PDF error: " + error)
        {
            Error = error;
        }

        public PdfError Error { get; private set; }
    }
}
