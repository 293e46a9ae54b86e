// Plain stand-in for CefSharp's Cef / CefSettings (the Chromium browser library is not served): initializing keeps the
// settings and marks the library as started; no browser process is launched.
namespace CefSharp
{
    public abstract class CefSettingsBase
    {
        public string BrowserSubprocessPath { get; set; }

        public string CachePath { get; set; }
    }

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static CefSettingsBase Settings { get; private set; }

        public static bool Initialize(CefSettingsBase settings)
        {
            Settings = settings;
            IsInitialized = true;
            return true;
        }
    }
}

namespace CefSharp.Wpf
{
    public class CefSettings : CefSettingsBase
    {
    }
}
