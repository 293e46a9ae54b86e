/*
 * CefSharp keyboard handler that consumes no keys, so every key event gets CEF's default handling.
 */
using CefSharp;
using System;

namespace Com.Zenvelin.CefHandler
{
    public class CefKeyBoardHandler : IKeyboardHandler
    {
        public bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            if (type == KeyType.KeyUp)
            {
                if (System.Enum.IsDefined(typeof(System.Windows.Forms.Keys), windowsKeyCode))
                {
                }

            }
            return false;
        }

        public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            // False passes the key on to the renderer without treating it as consumed, and
            // isKeyboardShortcut is left unchanged.
            return false;
        }
    }
}
