/*
 * Error codes for PDF handling, where Success is 0 and each later member counts up by one in
 * declaration order.
 */
using Com.Zenvelin.DocumentViewer.Pdfium;
using System.Windows;
using System.Windows.Interop;

namespace Com.Zenvelin.DocumentViewer.Models
{
    public enum PdfError
    {
        Success = 0,
        Unknown,
        CannotOpenFile,
        InvalidFormat,
        PasswordProtected,
        UnsupportedSecurityScheme,
        /// <summary>
        /// PageNotFound is 6, and Damaged below adds no new value, so a switch on 2 must not list
        /// both names.
        /// </summary>
        PageNotFound,
        /// <summary>
        /// PDFium 的 FPDF_ERR_FORMAT 不区分“不是 PDF”与“已损坏”，两者同值
        /// </summary>
        Damaged = InvalidFormat
    }
}
