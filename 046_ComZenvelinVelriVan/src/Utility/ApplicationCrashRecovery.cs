using Com.Zenvelin.Utils;
using System;
using System.Runtime.InteropServices;

namespace Com.Zenvelin.VelriVan.Utility
{
    /// <summary>
    /// Windows 应用重启与恢复(kernel32)
    /// </summary>
    public static class CrashRecoveryApi
    {
        [Flags]
        public enum RestartFlags
        {
            NONE = 0,
            RESTART_NO_CRASH = 1,
            RESTART_NO_HANG = 2,
            RESTART_NO_PATCH = 4,
            RESTART_NO_REBOOT = 8
        }

        public delegate int ApplicationRecoveryCallback(IntPtr pvParameter);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegisterApplicationRestart(string pwzCommandline, RestartFlags dwFlags);

        [DllImport("kernel32.dll")]
        public static extern int RegisterApplicationRecoveryCallback(ApplicationRecoveryCallback pRecoveyCallback, IntPtr pvParameter, int dwPingInterval, int dwFlags);

        [DllImport("kernel32.dll")]
        public static extern int ApplicationRecoveryInProgress(out bool pbCancelled);

        [DllImport("kernel32.dll")]
        public static extern void ApplicationRecoveryFinished(bool bSuccess);
    }

    /// <summary>
    /// 崩溃后由系统重启程序；崩溃时先通知 OnApplicationCrashed
    /// </summary>
    public static class ApplicationCrashRecovery
    {
        // 回调必须一直被引用，否则被回收后系统调用会失败
        private static CrashRecoveryApi.ApplicationRecoveryCallback recoveryCallback;

        public static event Action OnApplicationCrashed;

        /// <summary>
        /// 崩溃或无响应后，系统以 commandLine 为参数重启程序(程序至少运行60秒后才生效)
        /// </summary>
        public static void RegisterApplicationRestart(string commandLine, CrashRecoveryApi.RestartFlags flags)
        {
            int result = CrashRecoveryApi.RegisterApplicationRestart(commandLine, flags);
            LogUtil.Log.Debug("RegisterApplicationRestart:" + result);
        }

        public static void RegisterApplicationRecoveryCallback()
        {
            if (recoveryCallback == null)
            {
                recoveryCallback = HandleApplicationCrash;
            }
            int result = CrashRecoveryApi.RegisterApplicationRecoveryCallback(recoveryCallback, IntPtr.Zero, 5000, 0);
            LogUtil.Log.Debug("RegisterApplicationRecoveryCallback:" + result);
        }

        private static int HandleApplicationCrash(IntPtr pvParameter)
        {
            try
            {
                CrashRecoveryApi.ApplicationRecoveryInProgress(out bool cancelled);
                OnApplicationCrashed?.Invoke();
            }
            finally
            {
                CrashRecoveryApi.ApplicationRecoveryFinished(true);
            }
            return 0;
        }
    }
}
