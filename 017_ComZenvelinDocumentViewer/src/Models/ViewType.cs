using Com.Zenvelin.DocumentViewer.Pdfium;
using System.Windows;
using System.Windows.Interop;

namespace Com.Zenvelin.DocumentViewer.Models
{
    /// <summary>
    /// Page layout modes, where SinglePage is value 0 and so the default.
    /// </summary>
    public enum ViewType
    {
        SinglePage,
        Facing,
        BookView
    }
}
