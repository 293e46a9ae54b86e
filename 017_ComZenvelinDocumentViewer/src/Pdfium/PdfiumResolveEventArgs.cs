using System;

namespace Com.Zenvelin.DocumentViewer.Pdfium
{
    /// <summary>
    /// 由 PdfiumResolver.Resolve 的处理者填写 pdfium.dll 的完整路径
    /// </summary>
    public class PdfiumResolveEventArgs : EventArgs
    {
        public string PdfiumFileName { get; set; }
    }
}
