/*
 * Starts and stops the on-screen keyboard process "osk". When IsWow64Process reports true,
 * file-system redirection is switched off around Process.Start and restored right after. StartOSK
 * first scans running processes for an existing OSK on older Windows versions. IsWin8orWin10
 * compares the OS version with 6.2.
 */
using System;
using System.Diagnostics;

namespace Com.Zenvelin.Utils
{
    public class OskUtil
    {
        public static void ForceStartOSK()
        {
            try
            {
                bool is64BitProcess = false;
                // The Win32 IsWow64Process call reports true for a 32-bit process on 64-bit
                // Windows. In that case redirection is disabled so "osk" is looked up in the
                // native system folder rather than the redirected one.
                NativeMethods.IsWow64Process(Process.GetCurrentProcess().Handle, out is64BitProcess);
                if (is64BitProcess)
                {
                    IntPtr ptrWow64Value = new IntPtr();
                    NativeMethods.Wow64DisableWow64FsRedirection(ref ptrWow64Value);
                    Process.Start("osk");
                    // Redirection is restored straight after the start, so it stays off only for
                    // this one call.
                    NativeMethods.Wow64RevertWow64FsRedirection(ptrWow64Value);
                }
                else
                    Process.Start("osk");
            }
            catch(Exception e)
            {
                // Failures are logged and not rethrown.
                BasicUtil.log.Error("ForceStartOSK", e);
            }
        }

        public static void StopOSK()
        {
            KillProcess("osk");
        }

        /// <summary>
        /// 杀死进程
        /// </summary>
        /// <param name="processName"></param>
        public static void KillProcess(string processName)
        {
            Process process = new Process();
            try
            {
                var processes = Process.GetProcessesByName(processName);
                // Kills every process with that name. The first failure ends the loop and is
                // logged, so any remaining processes keep running.
                foreach (var p in processes)
                {
                    p.Kill();
                }
            }
            catch (System.Exception exception)
            {
                BasicUtil.log.Error("杀死进程" + processName + "失败/r/n失败原因：" + exception.ToString());
            }
        }


        public static void StartOSK()
        {
            Process[] processAry = Process.GetProcesses();

            foreach (Process item in processAry)
            {
                // Only a running OSK on a version whose major number is below 6 stops the start.
                // On 6.x and later, or when none is running, a new osk is launched regardless.
                if (item.ProcessName.ToUpper() == "OSK")
                {
                    if (Environment.OSVersion.Version.Major < 6) //win7及以下系统不支持关闭osk进程，否则杀软报警且会导致手机不识别
                    {
                        return;
                    }
                }
            }

            try
            {
                bool is64BitProcess = false;
                NativeMethods.IsWow64Process(Process.GetCurrentProcess().Handle, out is64BitProcess);
                if (is64BitProcess)
                {
                    IntPtr ptrWow64Value = new IntPtr();
                    NativeMethods.Wow64DisableWow64FsRedirection(ref ptrWow64Value);
                    Process.Start("osk");
                    NativeMethods.Wow64RevertWow64FsRedirection(ptrWow64Value);
                }
                else
                    Process.Start("osk");
            }
            catch (Exception e)
            {
                BasicUtil.log.Error(e.ToString());
            }
        }

        //判断操作系统win8或win10系统
        public static bool IsWin8orWin10()
        {
            Version v1 = new Version("6.2");
            Version v2 = Environment.OSVersion.Version;
            // Example: 6.1 compares below 6.2 and returns false, while 6.2, 6.3 and 10.0 return
            // true.
            if (v2.CompareTo(v1) >= 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
