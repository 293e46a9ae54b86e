using CefSharp;
using System.Linq;

namespace Com.Zenvelin.CefHandler
{
    /// <summary>
    /// Keeps the embedded browser to a single window by refusing popups.
    /// </summary>
    public class CefLifeSpanHandler : ILifeSpanHandler
    {
        /// <summary>
        /// Call to run a window close. This will cause the window to be
        /// destroyed. Use false [0] (default) to do nothing or true [1] to
        /// close the main browser window.
        /// </summary>
        /// <param name="chromiumWebBrowser"></param>
        /// <param name="browser"></param>
        /// <returns></returns>
        public bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
            // Returning false lets the default close go ahead.
            return false;
        }
        /// <summary>
        /// Called directly after the browser control has created the CefBrowser instance
        /// </summary>
        /// <param name="chromiumWebBrowser"></param>
        /// <param name="browser"></param>
        public void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
        }
        /// <summary>
        ///  Called just before a browser is destroyed. Release all references to your
        /// browser object and do not attempt to execute any methods on the
        /// browser object (other than GetIdentifier or IsSame) after this
        /// callback returns. This callback will be invoked for browser views that
        /// are not using an alloy style runtime. IBrowserHost.TryCloseBrowser
        /// respond to manual close attempts.
        /// </summary>
        /// <param name="chromiumWebBrowser"></param>
        /// <param name="browser"></param>
        public void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
        }
        /// <summary>
        /// Called on the UI thread before a popup (window.open) is created. Blink
        /// will free the popup parameter unless you call Retain()
        /// to prevent this.Set to true [1] to prevent the popup from
        /// being created.Set to false [0] to have Chromium create the popup
        /// window.
        /// </summary>
        /// <param name="chromiumWebBrowser"></param>
        /// <param name="browser"></param>
        /// <param name="frame"></param>
        /// <param name="targetUrl"></param>
        /// <param name="targetFrameName"></param>
        /// <param name="targetDisposition"></param>
        /// <param name="userGesture"></param>
        /// <param name="popupFeatures"></param>
        /// <param name="windowInfo"></param>
        /// <param name="browserSettings"></param>
        /// <param name="noJavascriptAccess"></param>
        /// <param name="newBrowser"></param>
        /// <returns></returns>
        public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            // Returning true cancels the popup, so window.open and target links do not open any
            // new window.
            newBrowser = null;
            //取消弹出
            return true;
        }
    }
}
