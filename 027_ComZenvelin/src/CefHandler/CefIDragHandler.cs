/*
 * CefSharp drag handler that blocks every drag entering the browser and leaves draggable regions
 * untouched.
 */
using CefSharp;
using CefSharp.Enums;
using System.Collections.Generic;

namespace Com.Zenvelin.CefHandler
{
    public class CefIDragHandler : IDragHandler
    {
        public CefIDragHandler()
        {

        }
        public bool OnDragEnter(IWebBrowser chromiumWebBrowser, IBrowser browser, IDragData dragData, DragOperationsMask mask)
        {
            // Returning true cancels the drag, so dragged files or text never reach the page.
            return true;
        }

        public void OnDraggableRegionsChanged(IWebBrowser browserControl, IBrowser browser, IList<DraggableRegion> regions)
        {

        }

        public void OnDraggableRegionsChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IList<DraggableRegion> regions)
        {
        }
    }
}
