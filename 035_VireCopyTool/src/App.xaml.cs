/*
 * Decides at startup whether the process keeps running. OnStartup logs, then calls SetRCCGuest,
 * which looks for an acpi.ini file under the Windows folder and records a cloud type string in
 * GlobalConfig under RCCType. Startup continues only when that file exists and its Config section
 * is read without an exception. In that case the first command-line argument, or "0", is stored
 * under StartType before the base WPF startup runs; otherwise the process exits with code 0. Later
 * GlobalConfig.GetParams calls read the values stored here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace VireCopyTool
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 启动时判断云端类型
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            RGLog.AddInfo("启动了,版本时间：2022-7-6 15:20:00");
            if (SetRCCGuest())
            {
                // With no command-line arguments the start type is the string "0".
                string str = e.Args.Length > 0 ? e.Args[0] : "0";
                GlobalConfig.SetParams(GlobalConfig.StartType, str);
                base.OnStartup(e);
            }
            else
            {
                RGLog.AddInfo("非云办公模式，直接退出");
                // Environment.Exit ends the process before base.OnStartup runs, so no window is
                // ever created.
                Environment.Exit(0);
            }

        }

        private bool SetRCCGuest()
        {
            string windowpath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // For a Windows folder of C:\Windows this gives C:\Windows\RCC-Guest-Tool\acpi.ini.
            string iniPath = Path.Combine(windowpath, @"RCC-Guest-Tool\acpi.ini");
            // RCCType is cleared first, so a missing ini file leaves it empty and the method
            // returns false.
            GlobalConfig.SetParams(GlobalConfig.RCCType, "");

            if (File.Exists(iniPath))
            {
                string systemdrive = Environment.GetEnvironmentVariable("systemdrive");
                //Path.GetPathRoot方法: 获取指定路径字符串的根目录信息。
                string pathRoot = Path.GetPathRoot(UtilTools.LocalFolder);  //获取程序运行目录所在的根目录
                // The system drive plus a backslash, for example "C:\", is compared with the root
                // of the program folder, ignoring case. A program run from "D:\" is marked SAVE2.
                if (!(systemdrive + @"\").Equals(pathRoot, StringComparison.OrdinalIgnoreCase))
                {
                    GlobalConfig.SetParams(GlobalConfig.RCCType, "SAVE2");
                }
                try
                {
                    //读取标识节点
                    Dictionary<string, string> iniDict = UtilTools.GetSysIni(iniPath, "Config");
                    // GetValue returns null for a missing "run" key, and the ?. keeps ToUpper from
                    // running on it. "base" in any letter case counts.
                    string val = iniDict.GetValue("run", null);
                    if (val?.ToUpper() == "BASE")
                    {
                        GlobalConfig.SetParams(GlobalConfig.RCCType, "BASE");
                        return true;
                    }
                    val = iniDict.GetValue("vmtype", null);
                    // A missing vmtype falls back to "SAVE", and any value found is stored
                    // upper-cased, so "save2" becomes "SAVE2".
                    val = val ?? "SAVE";
                    GlobalConfig.SetParams(GlobalConfig.RCCType, val.ToUpper());
                    return true;
                }
                catch
                {
                    // Any exception while reading the ini clears the type and falls through to
                    // return false, which makes OnStartup exit.
                    GlobalConfig.SetParams(GlobalConfig.RCCType, "");
                }

            }
            return false;
        }
    }
}
