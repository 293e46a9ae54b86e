using System.Collections.ObjectModel;

namespace Com.Zenvelin.DocumentViewer.Models
{
    /// <summary>
    /// Pdf Bookmark
    /// </summary>
    public class PdfBookmarkCollection : Collection<PdfBookmark>
    {


        /// <summary>
        /// Initializes a new instance of the <see cref="PdfBookmarkCollection"></see> class.
        /// </summary>
        public PdfBookmarkCollection()
            : base()
        {
        }
    }
}
