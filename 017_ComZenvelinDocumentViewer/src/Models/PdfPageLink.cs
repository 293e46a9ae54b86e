using System.Windows;

namespace Com.Zenvelin.DocumentViewer.Models
{
    /// <summary>
    /// 页面上的链接：Bounds 为页面坐标（点，左上角为原点），
    /// 跳转到文档内的页（TargetPage，从0开始）或打开 Uri
    /// </summary>
    public class PdfPageLink
    {
        public PdfPageLink(Rect bounds, int? targetPage, string uri)
        {
            Bounds = bounds;
            TargetPage = targetPage;
            Uri = uri;
        }

        public Rect Bounds { get; private set; }

        public int? TargetPage { get; private set; }

        public string Uri { get; private set; }
    }
}
