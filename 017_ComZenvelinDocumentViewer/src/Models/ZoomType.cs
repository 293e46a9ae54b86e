using Com.Zenvelin.DocumentViewer.Pdfium;
using System.Windows;
using System.Windows.Interop;

namespace Com.Zenvelin.DocumentViewer.Models
{
    /// <summary>
    /// Fixed is 0, so an unset ZoomType field reads as Fixed.
    /// </summary>
    public enum ZoomType
    {
        Fixed,
        FitToWidth,
        FitToHeight,
        FitToMaxWidth,
        FitToMaxHeight
    }
}
