/*
 * Plain value holding a window handle with its title and class name.
 */
using System;

namespace Com.Zenvelin.Cloud
{
    public struct WindowInfo
    {
        public IntPtr HWnd;

        public string SzWindowName;

        public string SzClassName;
    }
}
