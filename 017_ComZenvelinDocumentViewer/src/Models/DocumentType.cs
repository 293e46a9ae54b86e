/*
 * Names two document kinds, Word (0) and Pdf (1).
 */
using Com.Zenvelin.DocumentViewer.Pdfium;
using System.Windows;
using System.Windows.Interop;

namespace Com.Zenvelin.DocumentViewer.Models
{
    public enum DocumentType
    {
        Word,
        Pdf
    }
}
