/*
 * Zoom modes, where Fixed is value 0 and so the default.
 */
using Com.Zenvelin.DocumentViewer.Pdfium;
using System.Windows;
using System.Windows.Interop;

namespace Com.Zenvelin.DocumentViewer.Models
{
    public enum ZoomType
    {
        Fixed,
        FitToWidth,
        FitToHeight,
        /// <summary>
        /// The Max variants are values separate from FitToWidth and FitToHeight, so a switch must
        /// handle each one.
        /// </summary>
        FitToMaxWidth,
        FitToMaxHeight,
        /// <summary>
        /// 整页可见（适应宽度与适应高度中较小的缩放）
        /// </summary>
        FitBest
    }
}
