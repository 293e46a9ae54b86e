// Plain stand-in for the Eloam camera SDK (a native device SDK, not served): the global device and HID key
// calls that 002's ShowCaseMonitor makes. A camera is a device: the stand-in reports that the SDK could not
// start its device watch (result 0), keeps the callbacks it is given and never calls them, as no device plugs
// in or presses a key here. The callbacks are the caller's own delegate types (ELOAM_DEVCHANGECALLBACK,
// ELOAM_HIDDEVCALLBACK), taken here as Delegate.
using System;

namespace Com.Zenvelin.Login.KeyMonitor
{
    public static class EloamDll
    {
        private static Delegate devChangeCallback;
        private static Delegate hidCallback;

        /// <summary>
        /// Starts watching video devices being plugged in or removed; 1 means success
        /// </summary>
        public static int EloamGlobal_InitDevs(Delegate fun, IntPtr userData)
        {
            devChangeCallback = fun;
            return 0;
        }

        public static void EloamGlobal_DeinitDevs()
        {
            devChangeCallback = null;
        }

        /// <summary>
        /// Starts listening to the device keys
        /// </summary>
        public static int EloamGlobal_InitHidDev(Delegate fun, IntPtr userData)
        {
            hidCallback = fun;
            return 0;
        }

        public static void EloamGlobal_DeinitHidDev()
        {
            hidCallback = null;
        }

        /// <summary>
        /// Friendly name (a native string) of the device of a type at an index; none here
        /// </summary>
        public static IntPtr EloamGlobal_GetFriendlyName(int type, int idx)
        {
            return IntPtr.Zero;
        }
    }
}
