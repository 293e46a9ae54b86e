using CefSharp;

namespace Com.Zenvelin.CefHandler
{
    /// <summary>
    /// Opens popups (window.open, target links) in the same browser instead of a new window.
    /// </summary>
    public class CefLifeSpanToLocalHandler : CefLifeSpanHandler, ILifeSpanHandler
    {
        bool ILifeSpanHandler.OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            newBrowser = null;
            chromiumWebBrowser.Load(targetUrl);
            return true;
        }
    }
}
