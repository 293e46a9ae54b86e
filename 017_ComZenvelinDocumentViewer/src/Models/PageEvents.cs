/*
 * Carries the data of three routed events: a page index change with the old and new index, a
 * roaming move with an offset and zoom value, and an internal page size change with a size and
 * page index. The first two take the routed event and source when built, and the third is built
 * empty.
 */
using System.Windows;

namespace Com.Zenvelin.DocumentViewer.Models
{
    /// <summary>
    /// pageindex changed event
    /// </summary>
    public class PageIndexChangedEventArgs : RoutedEventArgs
    {
        #region Constructors

        public PageIndexChangedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// the old pageindex
        /// </summary>
        public int OldValue { get; set; }

        /// <summary>
        /// the new pageindex
        /// </summary>
        public int NewValue { get; set; }

        #endregion Properties
    }


    public class PageRoamingEventArgs : RoutedEventArgs
    {
        #region Constructors

        public PageRoamingEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
        #endregion Constructors

        #region Properties

        public Point Offset { get; set; }
        public double ZoomValue { get; set; }
        #endregion Properties
    }

    internal class PageSizeChangedEventArgs : RoutedEventArgs
    {
        #region Constructors

        /// <summary>
        /// Leaves RoutedEvent and Source unset, so the routed event has to be assigned before these
        /// arguments are raised.
        /// </summary>
        public PageSizeChangedEventArgs()
        {

        }
        #endregion Constructors

        #region Properties

        public Size Size { get; set; }
        public int Index { get; set; }

        #endregion Properties
    }   
}
