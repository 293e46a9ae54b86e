// Plain stand-in for CefSharp.Wpf's ChromiumWebBrowser (the Chromium browser library is not served): a WPF control
// that keeps the address and handlers it is given and shows nothing. With no browser engine behind it, no page
// loads, so the load, initialization and keyboard events are never raised.
using System;
using System.Windows;
using System.Windows.Controls;
using CefSharp.Enums;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser, IDisposable
    {
        private readonly NoBrowser browser = new NoBrowser();

        public string Address { get; set; }

        public IContextMenuHandler MenuHandler { get; set; }

        public IDragHandler DragHandler { get; set; }

        public IKeyboardHandler KeyboardHandler { get; set; }

        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged;

        public event EventHandler<VirtualKeyboardRequestedEventArgs> VirtualKeyboardRequested;

        public void Load(string url)
        {
            Address = url;
        }

        public IBrowser GetBrowser()
        {
            return browser;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The browser a page would run in; with no engine every call does nothing.
        /// </summary>
        private class NoBrowser : IBrowser, IBrowserHost
        {
            public IBrowserHost GetHost()
            {
                return this;
            }

            public void Reload(bool ignoreCache = false)
            {
            }

            public void StopLoad()
            {
            }

            public void SetFocus(bool focus)
            {
            }

            public void SendFocusEvent(bool setFocus)
            {
            }

            public IntPtr GetWindowHandle()
            {
                return IntPtr.Zero;
            }
        }
    }

    public class VirtualKeyboardRequestedEventArgs : EventArgs
    {
        public TextInputMode TextInputMode { get; set; }
    }
}
