using Com.Zenvelin.DocumentViewer.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.DocumentViewer.Models
{
    /// <summary>
    /// Page Link
    /// </summary>
    public class PageLink
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PageLink"/> class.
        /// </summary>
        /// <param name="link">The link.</param>
        /// <param name="bounds">The bounds.</param>
        public PageLink(PdfPageLink link, Rect bounds)
        {
            // Pairs the link with the area on the page that responds to it.
            this.Link = link;
            // Bounds is the clickable rectangle of the link on the page image.
            this.Bounds = bounds;          
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the link.
        /// </summary>
        public PdfPageLink Link
        {
            get;
        }
        /// <summary>
        /// Gets the bounds.
        /// </summary>
        public Rect Bounds
        {
            get;
        }
       
        #endregion Properties
    }
}
