/*
 * Declares a kernel32 P/Invoke binding that lets managed code set a process's minimum and maximum
 * working set size.
 */
using System;
using System.Runtime.InteropServices;

namespace Altimeter.Helpers
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);
    }
}
