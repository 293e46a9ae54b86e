using Microsoft.Win32;
using System;
using System.IO;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Word工具类
    /// </summary>
    public static class WordUtil
    {
        /// <summary>
        /// 获取office(WINWORD.EXE)或WPS(wps.exe)的安装路径：先看指定目录，再查注册表App Paths，WPS再查金山安装目录；找不到返回空
        /// </summary>
        /// <param name="isOffice">true:office，false:WPS</param>
        public static string GetOfficeWpsInstallPath(bool isOffice, string exeDirectoryPath)
        {
            string exeName = isOffice ? "WINWORD.EXE" : "wps.exe";
            try
            {
                if (!string.IsNullOrEmpty(exeDirectoryPath) && File.Exists(Path.Combine(exeDirectoryPath, exeName)))
                {
                    return Path.GetFullPath(Path.Combine(exeDirectoryPath, exeName));
                }
                foreach (var view in new[] { RegistryView.Registry32, RegistryView.Registry64 })
                {
                    foreach (var hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
                    {
                        using (var key = RegistryKey.OpenBaseKey(hive, view).OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exeName, false))
                        {
                            var path = key?.GetValue(null)?.ToString();
                            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                            {
                                return path;
                            }
                        }
                    }
                }
                if (!isOffice)
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Kingsoft\Office\6.0\common", false))
                    {
                        var root = key?.GetValue("InstallRoot")?.ToString();
                        if (!string.IsNullOrEmpty(root) && File.Exists(Path.Combine(root, "office6", exeName)))
                        {
                            return Path.Combine(root, "office6", exeName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("GetOfficeWpsInstallPath Error: " + ex.GetBaseException());
            }
            return string.Empty;
        }
    }
}
