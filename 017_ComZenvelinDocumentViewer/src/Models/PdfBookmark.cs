namespace Com.Zenvelin.DocumentViewer.Models
{
    /// <summary>
    /// 书签：标题、目标页（从0开始）与子书签
    /// </summary>
    public class PdfBookmark
    {
        public string Title { get; set; }

        public int PageIndex { get; set; }

        public PdfBookmarkCollection Children { get; } = new PdfBookmarkCollection();
    }
}
