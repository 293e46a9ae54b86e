/*
 * Signature for handlers that receive the raising object and a PdfiumResolveEventArgs.
 */
using Com.Zenvelin.DocumentViewer.Pdfium;
using System.Windows;
using System.Windows.Interop;

namespace Com.Zenvelin.DocumentViewer.Models
{
    public delegate void PdfiumResolveEventHandler(object sender, PdfiumResolveEventArgs e);
}
