using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 枚举本机的UWP应用容器(与回环豁免工具同一接口 NetworkIsolationEnumAppContainers)
    /// </summary>
    public class LoopUWPAppUtil
    {
        /// <summary>
        /// INET_FIREWALL_APP_CONTAINER
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct AppContainer
        {
            public IntPtr appContainerSid;
            public IntPtr userSid;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string appContainerName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string displayName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string description;
            public IntPtr capabilitiesCount;
            public IntPtr capabilities;
            public IntPtr binariesCount;
            public IntPtr binaries;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string workingDirectory;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string packageFullName;
        }

        [DllImport("FirewallAPI.dll")]
        private static extern uint NetworkIsolationEnumAppContainers(uint flags, out uint count, out IntPtr containers);

        [DllImport("FirewallAPI.dll")]
        private static extern uint NetworkIsolationFreeAppContainers(IntPtr containers);

        public List<AppContainer> _AppList = new List<AppContainer>();

        public void LoadApps()
        {
            _AppList.Clear();
            if (NetworkIsolationEnumAppContainers(0, out uint count, out IntPtr containers) != 0)
            {
                return;
            }
            try
            {
                int size = Marshal.SizeOf(typeof(AppContainer));
                for (int i = 0; i < count; i++)
                {
                    // The strings are copied out here, before the native block is freed.
                    _AppList.Add((AppContainer)Marshal.PtrToStructure(containers + i * size, typeof(AppContainer)));
                }
            }
            finally
            {
                NetworkIsolationFreeAppContainers(containers);
            }
        }
    }
}
