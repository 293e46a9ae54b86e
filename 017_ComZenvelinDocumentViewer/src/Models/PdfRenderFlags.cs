/*
 * Bit flags that are OR-ed together to pick render options, with None as 0.
 */
using System;
using Com.Zenvelin.DocumentViewer.Pdfium;
using System.Windows;
using System.Windows.Interop;

namespace Com.Zenvelin.DocumentViewer.Models
{
    [Flags]
    public enum PdfRenderFlags
    {
        None = 0,
        /// <summary>
        /// ForPrinting is listed first but holds 0x0800, so declaration order does not follow bit
        /// order.
        /// </summary>
        ForPrinting = 0x0800,
        Annotations = 0x0001,
        LcdText = 0x0002,
        NoNativeText = 0x0004,
        Grayscale = 0x0008,
        LimitImageCacheSize = 0x0200,
        ForceHalftone = 0x0400,
        Transparent = 0x1000,
        CorrectFromDpi = 0x2000
    }
}
