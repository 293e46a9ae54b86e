/*
 * Detects whether PowerPoint from Office or WPS is present, where its executable lives, what
 * version and license state it has, and whether the SollaRo PowerPoint add-in is registered and
 * set to load. Most lookups go through the private resolver GetOfficeWpsInstallPath. It tries an
 * optional directory, App Paths registry entries, a WPS install root, the ProgID open command and,
 * for Office, the packaged desktop install. The version lookup matches that resolved path against
 * uninstall entries, and the version-number and license checks use the resulting text. A bool?
 * convention runs throughout: true for Office, false for WPS, null for unknown or failed.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// PPT工具类
    /// </summary>
    public static class PPTUtil
    {
        /// <summary>
        /// Shared logger named after PPTUtil. The methods that catch exceptions write them here and
        /// then return null, false, an empty string or None instead of rethrowing, so callers learn
        /// of failures only through those values.
        /// </summary>
        public static readonly log4net.ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 检查是否安装Office
        /// </summary>
        /// <returns></returns>
        public static bool CheckIsInstallOffice()
        {
            try
            {
                // Installed means the resolver produced a non-empty path. With no directory hint
                // it relies only on the registry lookups and the packaged desktop fallback, so a
                // copy that leaves none of those traces reads as not installed.
                var path = GetOfficeWpsInstallPath(true);
                if (!string.IsNullOrEmpty(path))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                log.Error("CheckOffice:" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 检查是否安装WPS
        /// </summary>
        /// <returns></returns>
        public static bool CheckIsInstallWPS()
        {
            try
            {
                // Same test for WPS, but the resolver never uses the packaged desktop fallback for
                // WPS. Only App Paths, the WPS install root and the ProgID open command can make
                // this true.
                var path = GetOfficeWpsInstallPath(false);
                if (!string.IsNullOrEmpty(path))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                log.Error("IsWpsInstall" + ex?.ToString());
                return false;
            }
        }

        /// <summary>
        /// 检查插件是否安装 null:检查失败 true:安装 false:未安装
        /// </summary>
        /// <returns></returns>
        public static bool? CheckAddInInstsall()
        {
            try
            {
                RegistryKey cu = Registry.CurrentUser;
                // Only the existence of the SollaRo key under the current user is tested; none of
                // its values are read. The second probe uses the Wow6432Node path inside the same
                // current-user hive, and a registry exception turns into null.
                RegistryKey r = cu.OpenSubKey(@"SOFTWARE\Microsoft\Office\PowerPoint\Addins\SollaRo", false);
                if (r != null)//64位
                {
                    return true;
                }
                r = cu.OpenSubKey(@"Software\Wow6432Node\Microsoft\Office\PowerPoint\Addins\SollaRo", false);
                if (r != null)//32位
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.Error("CheckAddInInstsall:" + ex?.ToString());
                return null;
            }
        }

        /// <summary>
        /// 检查WPS插件是否安装 null:检查失败 true:安装 false:未安装
        /// </summary>
        /// <returns></returns>
        public static bool? CheckWPSAddinInstall()
        {
            try
            {
                // The WPS add-in also needs the PowerPoint add-in key. Both a false and a null
                // (failed) result from CheckAddInInstsall yield false here, so a failed first
                // check is not reported as null at this step.
                if (!CheckAddInInstsall().Equals(true))
                {
                    return false;
                }
                RegistryKey cu = Registry.CurrentUser;
                var r = cu.OpenSubKey(@"Software\Kingsoft\Office\WPP\AddinsWL", false);
                // The Wow6432Node key is consulted only when the first key is absent. If the first
                // key exists without the SollaRo value, the result is false.
                if (r != null)//64位
                {
                    // Only the presence of a value named SollaRo counts; its data is not
                    // inspected.
                    if (r.GetValue("SollaRo") != null)
                    {
                        r.Close();
                        r.Dispose();
                        return true;
                    }
                }
                else
                {
                    r = cu.OpenSubKey(@"Software\Wow6432Node\Kingsoft\Office\WPP\AddinsWL", false);
                    if (r != null)//32位
                    {
                        if (r.GetValue("SollaRo") != null)
                        {
                            r.Close();
                            r.Dispose();
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                log.Error("CheckAddInInstsall:" + ex?.ToString());
                return null;
            }
        }

        /// <summary>
        /// 检查Addin是否被加载 null:检查失败或者未安装任何office或WPS插件 true:知冲没有问题(至少有2个加载) false:加载存在问题(只有一个插件可加载)
        /// </summary>
        /// <returns></returns>
        public static bool? CheckAddinLoad()
        {
            // Collects LoadBehavior strings from the same seven hive, path and flag combinations
            // that LoadPPTAddin writes, in the same order.
            List<string> values = new List<string>();
            try
            {
                #region WPS 或office 64官方正常(计算机当前账户HKEY_CURRENT_USER\Software\Microsoft\Office\PowerPoint\Addins\SollaRo)
                var path = @"SOFTWARE\Microsoft\Office\PowerPoint\Addins\SollaRo";
                #region  CurrentUser
                // The first three reads are added even when null, the later four only when
                // non-null. The checks below ignore null and empty entries, so both forms behave
                // the same.
                var value = RegistryKeyUtil.GetItemValue(RegistryHive.CurrentUser, path, "LoadBehavior", false);
                values.Add(value);
                #endregion
                #region LocalMachine
                value = RegistryKeyUtil.GetItemValue(RegistryHive.LocalMachine, path, "LoadBehavior", false);
                values.Add(value);
                #endregion
                #region LocalMachine32
                value = RegistryKeyUtil.GetItemValue(RegistryHive.LocalMachine, path, "LoadBehavior", true);
                values.Add(value);
                #endregion
                #endregion

                #region  PPT切换(.7z)32位
                var path1 = @"SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\Microsoft\Office\PowerPoint\AddIns\SollaRo";
                var path2 = @"SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\Wow6432Node\Microsoft\Office\PowerPoint\AddIns\SollaRo";
                #region 
                value = RegistryKeyUtil.GetItemValue(RegistryHive.LocalMachine, path1, "LoadBehavior", true);
                if (value != null)
                {
                    values.Add(value);
                }
                #endregion
                #region
                value = RegistryKeyUtil.GetItemValue(RegistryHive.LocalMachine, path1, "LoadBehavior", false);
                if (value != null)
                {
                    values.Add(value);
                }
                #endregion
                #region
                value = RegistryKeyUtil.GetItemValue(RegistryHive.LocalMachine, path2, "LoadBehavior", true);
                if (value != null)
                {
                    values.Add(value);
                }
                #endregion
                #region
                value = RegistryKeyUtil.GetItemValue(RegistryHive.LocalMachine, path2, "LoadBehavior", false);
                if (value != null)
                {
                    values.Add(value);
                }
                #endregion
                #endregion
                // No LoadBehavior found at any location is reported as null; for example [null,
                // null, null] returns null.
                if (!(values.Where(p => !string.IsNullOrEmpty(p)).Count() > 0))
                {
                    return null;
                }
                // Any non-empty value other than "3" marks a load problem, and true needs every
                // non-empty value to be "3". Example: ["3", null, "2"] returns false, while ["3",
                // null, null] returns true, so one location set to 3 is enough when the others are
                // absent.
                if (values.Exists(p => !string.IsNullOrEmpty(p) && p != "3"))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("CheckAddinLoad:" + ex.GetBaseException()?.ToString());
                return null;
            }
        }

        /// <summary>
        /// 加载PPT插件
        /// </summary>
        /// <returns></returns>
        public static bool? LoadPPTAddin()
        {
            try
            {
                #region WPS 或office 64官方正常(计算机当前账户HKEY_CURRENT_USER\Software\Microsoft\Office\PowerPoint\Addins\SollaRo)
                var path = @"SOFTWARE\Microsoft\Office\PowerPoint\Addins\SollaRo";
                #region  CurrentUser
                // Each of the seven locations that CheckAddinLoad reads gets LoadBehavior set to 3
                // as a DWORD. A location whose key comes back null is skipped, and the same regkey
                // variable is reused for every step.
                RegistryKey regkey = RegistryKeyUtil.GetRegistryKey(RegistryHive.CurrentUser, path, false, true);
                if (regkey != null)//LoadBehavior到3
                {
                    regkey.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                }
                #endregion
                #region LocalMachine
                regkey = RegistryKeyUtil.GetRegistryKey(RegistryHive.LocalMachine, path, false, true);
                if (regkey != null)//LoadBehavior到3
                {
                    regkey.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                }
                #endregion
                #region LocalMachine32
                regkey = RegistryKeyUtil.GetRegistryKey(RegistryHive.LocalMachine, path, true, true);
                if (regkey != null)//LoadBehavior到3
                {
                    regkey.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                }
                #endregion
                #endregion

                #region  PPT切换(.7z)32位PPT插件
                var path1 = @"SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\Microsoft\Office\PowerPoint\AddIns\SollaRo";
                var path2 = @"SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\Wow6432Node\Microsoft\Office\PowerPoint\AddIns\SollaRo";
                #region 
                regkey = RegistryKeyUtil.GetRegistryKey(RegistryHive.LocalMachine, path1, true, true);
                if (regkey != null)//LoadBehavior到3
                {
                    regkey.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                }
                #endregion
                #region
                regkey = RegistryKeyUtil.GetRegistryKey(RegistryHive.LocalMachine, path1, false, true);
                if (regkey != null)//LoadBehavior到3
                {
                    regkey.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                }
                #endregion
                #region
                regkey = RegistryKeyUtil.GetRegistryKey(RegistryHive.LocalMachine, path2, true, true);
                if (regkey != null)//LoadBehavior到3
                {
                    regkey.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                }
                #endregion
                #region
                regkey = RegistryKeyUtil.GetRegistryKey(RegistryHive.LocalMachine, path2, false, true);
                if (regkey != null)//LoadBehavior到3
                {
                    regkey.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                }
                #endregion
                #endregion
                regkey?.Close();
                regkey?.Dispose();
                // True is returned however many locations were written, including none, so it does
                // not confirm that the add-in is registered. CheckAddinLoad reads back the
                // outcome.
                return true;
            }
            catch (Exception ex)
            {
                // An exception stops the sequence partway. Values written before it stay in the
                // registry, and the result is null.
                log.Error("LoadPPTAddin Error: " + ex.GetBaseException()?.ToString());
                return null;
            }
        }

        /// <summary>
        /// 目标文件是否默认用office打开
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool? IsDefaultOfficeToOpenPPT(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            // Only the extension is used, e.g. D:\a\deck.pptx gives .pptx, and the file itself is
            // never checked for existence.
            string exeExtion = Path.GetExtension(path);//扩展名如：.pptx
            var exePath = BasicUtil.GetDefaultExecutableByFileExtension(exeExtion);
            if (!string.IsNullOrEmpty(exePath))
            {
                if (File.Exists(exePath))
                {
                    // True when the associated executable exists and its path contains
                    // powerpnt.exe in any letter case. An existing executable with another name
                    // gives false. No association or a missing executable falls through to null.
                    if (exePath.ToLower().Contains("POWERPNT.EXE".ToLower()))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 目录是否office或WPS安装根路径根据注册表
        /// </summary>
        /// <param name="exeDirectoryPath"></param>
        /// <returns>true:office false:wps false:匹配失败</returns>
        public static bool? CheckPathIsWpsOrOfficeFromRegistryKey(string exeDirectoryPath)
        {
            if (string.IsNullOrEmpty(exeDirectoryPath))
            {
                return null;
            }
            try
            {
                // Passing the directory into the resolver lets an executable sitting directly in
                // it be picked first. Example: a directory C:\Apps\Office16 holding a Microsoft
                // POWERPNT.EXE resolves to c:\apps\office16\powerpnt.exe, which contains
                // c:\apps\office16, so the result is true.
                var officeInstallpath = GetOfficeWpsInstallPath(true, exeDirectoryPath).ToLower();
                if (!string.IsNullOrEmpty(officeInstallpath) && officeInstallpath.Contains(exeDirectoryPath.ToLower()))
                {
                    return true;
                }
                // The WPS check runs only when the Office path did not contain the directory, so a
                // directory that matches both is reported as Office.
                var wpsInstallpath = GetOfficeWpsInstallPath(false, exeDirectoryPath).ToLower();
                if (!string.IsNullOrEmpty(wpsInstallpath) && wpsInstallpath.Contains(exeDirectoryPath.ToLower()))
                {
                    return false;
                }
                // Neither path contains the directory, so each install path is scored by how many
                // backslash-separated segments agree with the directory position by position.
                // Example: C:\Program Files\Tools splits into c:, program files, tools. The Office
                // path c:\program files\office\powerpnt.exe matches at positions 0 and 1 for a
                // score of 2, and a WPS path d:\wps\wps.exe scores 0, so the result is true.
                if (!string.IsNullOrEmpty(officeInstallpath) || !string.IsNullOrEmpty(wpsInstallpath))
                {
                    // DirectoryInfo.FullName makes a relative directory absolute before splitting,
                    // so its segments line up with the install paths; the install paths themselves
                    // are only lowercased.
                    DirectoryInfo d = new DirectoryInfo(exeDirectoryPath);
                    exeDirectoryPath = d.FullName;
                    var fileSplitedPath = exeDirectoryPath.ToLower().Split(new char[] { '\\' });
                    int officeRelatedMcount = 0;
                    int wpsRelatedMcount = 0;

                    if (!string.IsNullOrEmpty(officeInstallpath))
                    {
                        var splitOfficeInstallpath = officeInstallpath.Split(new char[] { '\\' });
                        for (int i = 0; i < splitOfficeInstallpath.Length; i++)
                        {
                            if (fileSplitedPath.Length > i && fileSplitedPath[i] == splitOfficeInstallpath[i])
                            {
                                officeRelatedMcount++;
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(wpsInstallpath))
                    {
                        var splitwpsInstallpath = wpsInstallpath.Split(new char[] { '\\' });
                        for (int i = 0; i < splitwpsInstallpath.Length; i++)
                        {
                            if (fileSplitedPath.Length > i && fileSplitedPath[i] == splitwpsInstallpath[i])
                            {
                                wpsRelatedMcount++;
                            }
                        }
                    }
                    // A tie, including both scores being 0, returns false and so reports WPS.
                    return officeRelatedMcount > wpsRelatedMcount;
                }
            }
            catch (Exception ex)
            {
                log.Error("CheckPathIsWpsOrOfficeFromRegistryKey Error:" + ex.GetBaseException()?.ToString());
            }
            // Null means there was no input, neither product resolved, or an exception was logged.
            return null;
        }

        /// <summary>
        /// 获取本机Office或者本机WPS的安装信息(根据注册表)/PPT文件版本信息(仅Office 获取不到时)(起到兼容作用)
        /// </summary>
        /// <param name="isOfficeOpenPPT"></param>
        /// <param name="exeDirectoryPath"></param>
        /// <returns></returns>
        public static string GetOfficeWpsInstallVersionInfoFromRegistry(bool? isOfficeOpenPPT, string exeDirectoryPath = "")
        {
            // A null product choice returns an empty string without touching the registry.
            if (isOfficeOpenPPT == null)
            {
                return string.Empty;
            }
            string version = string.Empty;
            try
            {
                // The resolved executable path is lowercased once, so every later StartsWith and
                // Contains test here compares case-insensitively. An empty path ends the lookup
                // with an empty string.
                var officeWPSInstallPath = GetOfficeWpsInstallPath(isOfficeOpenPPT, exeDirectoryPath).ToLower();
                if (string.IsNullOrEmpty(officeWPSInstallPath))
                {
                    return version;
                }
                if (isOfficeOpenPPT == true)
                {
                    // Uninstall entries are scanned in the 64-bit local-machine view first, then
                    // the 32-bit view. The first entry whose location is a prefix of the resolved
                    // path wins.
                    List<RegistryView> views = new List<RegistryView>
                {
                    RegistryView.Registry64,
                    RegistryView.Registry32,
                };
                    foreach (var v in views)
                    {
                        RegistryKey masterKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, v);
                        masterKey = masterKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", false);

                        foreach (var subName in masterKey.GetSubKeyNames())
                        {
                            RegistryKey subkey = masterKey.OpenSubKey(subName, false);
                            // InstallLocation is preferred. When it is absent, the directory of
                            // UninstallString stands in, and an UninstallString that
                            // Path.GetDirectoryName throws on just skips the entry.
                            var val = subkey.GetValue("InstallLocation");//Microsoft Office专业增强版 2016
                            if (val == null)
                            {
                                val = subkey.GetValue("UninstallString");//Microsoft Office 专业增强版 2010
                                if (val == null)
                                {
                                    continue;
                                }
                                try
                                {
                                    val = Path.GetDirectoryName(val.ToString());
                                }
                                catch
                                {
                                    continue;
                                }
                            }
                            var InstallLocation = val.ToString();
                            // An InstallLocation that exists but is empty skips the entry without
                            // trying UninstallString, because that fallback only runs when the
                            // value is missing.
                            if (string.IsNullOrEmpty(InstallLocation))
                            {
                                continue;
                            }
                            // Prefix match on lowercased text: location C:\Office\ matches the
                            // resolved path c:\office\root\office16\powerpnt.exe, while D:\Other\
                            // does not, and the scan moves on.
                            if (!officeWPSInstallPath.StartsWith(InstallLocation.ToLower()))
                            {
                                continue;
                            }
                            var name = subkey.GetValue("DisplayName").ToString();
                            var verInfo = subkey.GetValue("DisplayVersion").ToString();
                            // The result has the form DisplayName(DisplayVersion), e.g.
                            // Suite(15.0.1). TryGetOfficeVersionOrderNo splits this shape on
                            // parentheses, and CheckOfficeIsLicensed searches it for " 365".
                            version = name + "(" + verInfo + ")";
                            log.Info("RegistryCurrentOfficeVersion:" + version);
                            return version;
                        }
                    }

                    #region Office 365
                    if (officeWPSInstallPath.ToLower().Contains("Microsoft.Office.Desktop.PowerPoint".ToLower()))
                    {
                        var splitedOfficePath = officeWPSInstallPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var fe in splitedOfficePath)
                        {
                            if (fe.ToLower().Contains("Microsoft.Office.Desktop.PowerPoint".ToLower()))
                            {
                                version = fe;
                                return version;
                            }
                        }
                    }
                    #endregion
                }
                else if (isOfficeOpenPPT == false)
                {
                    // WPS is looked up under one fixed uninstall key, first in the current-user
                    // hive and then the local-machine hive, both through the 64-bit view. Its
                    // LocationRoot must be a prefix of the resolved path.
                    var hives = new List<RegistryHive>
                {
                    RegistryHive.CurrentUser,
                    RegistryHive.LocalMachine
                };
                    foreach (var hive in hives)
                    {
                        RegistryKey masterKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);//WPS安装默认64位
                        masterKey = masterKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Kingsoft Office", false);
                        if (masterKey == null)
                        {
                            continue;
                        }

                        var OfficePath = masterKey.GetValue("LocationRoot");
                        if (OfficePath == null)
                        {
                            continue;
                        }
                        var InstallLocation = OfficePath.ToString();
                        if (string.IsNullOrEmpty(InstallLocation))
                        {
                            continue;
                        }
                        if (!officeWPSInstallPath.StartsWith(InstallLocation.ToLower()))
                        {
                            continue;
                        }

                        var name = masterKey.GetValue("DisplayName").ToString();
                        var verInfo = masterKey.GetValue("DisplayVersion").ToString();
                        version = name + "(" + verInfo + ")";
                        // Avoids a doubled suffix when DisplayName already carries the version.
                        // Name Suite (9.1) with version 9.1 ends with (9.1), so the name is used
                        // alone instead of Suite (9.1)(9.1).
                        if (name.EndsWith("(" + verInfo + ")"))
                        {
                            version = name;
                        }
                        log.Info("RegistryCurrentWPSVersion:" + version);
                        return version;
                    }
                }
                var fileVersion = FileUtil.GetFileVersionInfo(officeWPSInstallPath);
                if (fileVersion != null)
                {
                    version = fileVersion.ProductName + "(" + fileVersion.ProductMajorPart.ToString() + "." + fileVersion.ProductMinorPart.ToString() + "." + fileVersion.ProductBuildPart.ToString() + "." + fileVersion.ProductPrivatePart.ToString() + ")";
                    log.Info((isOfficeOpenPPT == true ? "FileCurrentOfficeVersion:" : "FileCurrentWPSVersion:") + version);
                    return version;
                }
            }
            catch (Exception ex)
            {
                log.Error("GetOfficeWpsInstallVersionInfoFromRegistry Error:" + ex.GetBaseException()?.ToString());
            }
            return version;
        }

        /// <summary>
        /// 检查office 激活状态
        /// </summary>
        /// <param name="dotStr">激活时起到特殊对Office365 dotStr="officeVersion:"+版本</param>
        /// <param name="exeDirectoryPath">如果office或WPS不确定是哪一个，但是可以确定exe路径，请从参数传递</param>
        /// <returns></returns>
        public static OfficeLicenseStates CheckOfficeIsLicensed(ref string dotStr, string exeDirectoryPath = "")
        {
            ManagementObjectSearcher mos = null;
            OfficeLicenseStates ret = OfficeLicenseStates.None;
            StringBuilder sb = new StringBuilder();
            try
            {
                // The version string decides Office365 before any WMI query. Text containing "
                // 365", with the leading space, returns at once with dotStr set to officeVersion:
                // plus that text, and no licensing rows are read.
                var officeVersion = GetOfficeWpsInstallVersionInfoFromRegistry(true, exeDirectoryPath);
                if (!string.IsNullOrEmpty(officeVersion))
                {
                    if (officeVersion.Contains(" 365"))
                    {
                        dotStr = "officeVersion:" + officeVersion;
                        return OfficeLicenseStates.Office365;
                    }
                }
                // notContainNumber counts licensing classes that returned no rows or threw. The
                // starting state UnLicenseAndCanUse is kept when rows exist but none report status
                // 1 and no expiry reason is found.
                int notContainNumber = 0;
                ret = OfficeLicenseStates.UnLicenseAndCanUse;
                var Licensed = new List<string>();
                var UnLicensed = new List<string>();
                var tableNames = new List<string>()
                {
                    "SoftwareLicensingProduct",
                    "OfficeSoftwareProtectionProduct"
                };
                foreach (var item in tableNames)
                {
                    try
                    {
                        // Each WMI licensing class in root\CIMV2 is queried for rows that have a
                        // product key and a Name containing Office. A class that is absent or
                        // fails to query only increments notContainNumber and does not stop the
                        // other class from being read.
                        mos = new ManagementObjectSearcher("root\\CIMV2", " Select Name, LicenseStatus, LicenseStatusReason, ProductKeyID, KeyManagementServiceProductKeyID, GracePeriodRemaining from " + item + " where ProductKeyID <> '' and ProductKeyID <> null and Name like '%Office%' ");
                        var searchData = mos.Get();
                        if (searchData.Count == 0)
                        {
                            notContainNumber++;
                            continue;
                        }
                        foreach (var i in searchData)
                        {
                            var mosc = i as ManagementBaseObject;
                            // Missing properties get fixed defaults: LicenseStatus -1,
                            // LicenseStatusReason "-1", KeyManagementServiceProductKeyID the text
                            // "null" and GracePeriodRemaining 0. This keeps the string comparisons
                            // below away from null values.
                            var LicenseStatus = mosc["LicenseStatus"] == null ? -1 : Convert.ToInt32(mosc["LicenseStatus"].ToString());
                            var LicenseStatusReason = mosc["LicenseStatusReason"] == null ? "-1" : mosc["LicenseStatusReason"].ToString();
                            var KeyManagementServiceProductKeyID = mosc["KeyManagementServiceProductKeyID"] == null ? "null" : mosc["KeyManagementServiceProductKeyID"].ToString();
                            var GracePeriodRemaining = mosc["GracePeriodRemaining"] == null ? 0 : Convert.ToInt32(mosc["GracePeriodRemaining"]);
                            // Each row is appended to the diagnostic text returned through dotStr
                            // as semicolon-separated fields ending in a pipe, e.g.
                            // Name:X;LicenseStatus:1;LicenseStatusReason:0;GracePeriodRemaining:0;KeyManagementServiceProductKeyID:null|.
                            sb.Append("Name:" + (mosc["Name"] == null ? "null" : mosc["Name"].ToString()) + ";");
                            sb.Append("LicenseStatus:" + LicenseStatus.ToString() + ";");
                            sb.Append("LicenseStatusReason:" + LicenseStatusReason + ";");
                            sb.Append("GracePeriodRemaining:" + GracePeriodRemaining.ToString() + ";");
                            sb.Append("KeyManagementServiceProductKeyID:" + KeyManagementServiceProductKeyID + "|");
                            // A single row with status 1 in either class makes the result License,
                            // and later rows cannot lower it.
                            if (LicenseStatus == 1)
                            {
                                ret = OfficeLicenseStates.License;
                            }
                            //KeyManagementServiceProductKeyID是密钥管理服务产品密钥ID,是office激活之后才有的，LicenseStatusReason是许可证状态原因，如果KeyManagementServiceProductKeyID为空说明正在宽限期内，如果LicenseStatusReason=3221549065 说明宽限期已过期
                            if (KeyManagementServiceProductKeyID != "" && KeyManagementServiceProductKeyID != "null")
                            {
                                Licensed.Add(LicenseStatusReason);
                            }
                            else
                            {
                                UnLicensed.Add(LicenseStatusReason);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        notContainNumber++;
                    }
                }

                // Without a status-1 row, rows carrying a key management ID take priority. When
                // any exist, only their reasons are checked for the expiry code, and rows without
                // an ID are checked only when there are none with one. Example: Licensed=["0"]
                // with the expiry code only in UnLicensed stays UnLicenseAndCanUse.
                if (ret != OfficeLicenseStates.License)
                {
                    #region 统一处理
                    if (Licensed.Count > 0)
                    {
                        //由于官方默认设置是试用阶段，只能判断是否正在试用阶段的宽限期365天有没有到期
                        foreach (var a in Licensed)
                        {
                            if (a == "3221549065")
                            {
                                ret = OfficeLicenseStates.GracePeriodExpired;
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (UnLicensed.Count > 0)
                        {
                            foreach (var p in UnLicensed)
                            {
                                if (p == "3221549065")
                                {
                                    ret = OfficeLicenseStates.GracePeriodExpired;
                                    break;
                                }
                            }
                        }
                    }
                    #endregion
                }
                //统一处理
                if (notContainNumber == tableNames.Count)
                {
                    // When both classes were empty or failed, whatever state was set above is
                    // replaced with None.
                    ret = OfficeLicenseStates.None;
                }
            }
            catch (Exception ex)
            {
                log.Error("CheckOfficeIsLicensed Error: " + ex.GetBaseException()?.ToString());
                ret = OfficeLicenseStates.None;
            }
            finally
            {
                mos?.Dispose();
            }
            // dotStr is overwritten with the row dump on every path that reaches here, including
            // after a logged exception, so the caller's incoming value is replaced. It keeps the
            // officeVersion: text only on the Office365 early return.
            dotStr = sb.ToString();
            return ret;
        }

        /// <summary>
        /// 获取office powerPoint最大的版本orderno,没有返回-1
        /// </summary>
        /// <returns></returns>
        public static int GetMaxInstallOfficePowerPntVersionOrderNo()
        {
            // Finds the highest PowerPoint version number across the 64-bit and 32-bit
            // local-machine views. Only version subkeys whose PowerPoint InstallRoot Path names an
            // existing directory count.
            List<RegistryView> views = new List<RegistryView>
            {
                RegistryView.Registry64,
                RegistryView.Registry32,
            };
            var path = @"SOFTWARE\Microsoft\Office";
            var max = -1;
            try
            {
                foreach (var v in views)
                {
                    RegistryKey masterKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, v);
                    masterKey = masterKey.OpenSubKey(path, false);
                    if (masterKey == null)
                    {
                        continue;
                    }

                    var subJunNames = masterKey.GetSubKeyNames();
                    foreach (var subJunname in subJunNames)
                    {
                        RegistryKey subkey = masterKey.OpenSubKey(subJunname + @"\PowerPoint\InstallRoot", false);
                        if (subkey != null)
                        {
                            var p = subkey.GetValue("Path");
                            if (p != null && !string.IsNullOrEmpty(p.ToString()))
                            {
                                if (Directory.Exists(p.ToString()))
                                {
                                    // The subkey name is read as an invariant-culture decimal and
                                    // rounded up: 16.0 gives 16, and 14.5 would give 15. A name
                                    // that is not a number throws, which ends the scan in the
                                    // catch below and returns the maximum found so far without the
                                    // fallback.
                                    var version = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(subJunname, CultureInfo.InvariantCulture)));
                                    if (max < version)
                                    {
                                        max = version;
                                    }
                                }
                            }
                        }
                    }
                }
                // A maximum below 16, including none, is raised to 16 when a packaged desktop
                // PowerPoint path is found. -1 remains only when no version subkey qualified and
                // no desktop path was found.
                if (max < 16)//支持微软office365 WPS
                {
                    var officePath = GetDesktopOfficeInstallPath();
                    if (!string.IsNullOrEmpty(officePath))
                    {
                        max = 16;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("GetMaxInstallOfficePowerPntVersionOrderNo Error: " + ex.GetBaseException()?.ToString());
            }
            return max;
        }

        /// <summary>
        /// 检查office版本是否已知不能正常工作版本(传入序号idx而不是发布id:版本|发布id|发布名|类型)
        /// 版本明细
        /// Office 95 ---7.0
        /// Office 97 ---8.0
        /// Office 2000--9.0
        /// Office XP---10.0
        /// Office 2003--11.0
        /// Office 2007--12.0
        /// Office 2010--14.0
        /// Office 2013--15.0
        /// Office 2016--16.0
        /// </summary>
        /// <param name="version"></param>
        /// <param name="actualVersion"></param>
        /// <param name="exeDirectoryPath"></param>
        /// <returns></returns>
        public static bool IsProblemVersionInOffice(out string actualVersion, string version = null, string exeDirectoryPath = "")
        {
            actualVersion = null;
            try
            {
                // An explicit version text is parsed first. Without one,
                // TryGetOfficeVersionOrderNo falls back to the registry scan and then to the
                // uninstall version string.
                if (TryGetOfficeVersionOrderNo(version, out int ver, exeDirectoryPath))
                {
                    actualVersion = ver.ToString();
                    // Major version 14 or lower counts as a problem version: 14 gives true, while
                    // 15 and 16 give false. When no number can be derived, the result is false
                    // with actualVersion null.
                    return ver <= 14;
                }
            }
            catch (Exception ex)
            {
                log.Error($"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name} Error: {ex.GetBaseException()}");
                return false;
            }
            return false;
        }

        /// <summary>
        /// 是否WPS版本已知不能正常工作版本(传入序号idx而不是发布id:版本|发布id|发布名|类型)
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static bool IsProblemVersionInWPS(out string actualVersion, string version = null, string exeDirectoryPath = "")
        {
            try
            {
                // A non-empty version argument is used as given; otherwise the resolved WPS
                // version text is fetched. The problem test is a case-insensitive substring match
                // on one fixed version text, so the version may carry a name and parentheses
                // around it. Any failure leaves actualVersion null and returns false.
                if (TryGetWPSVersionInfo(ref version, exeDirectoryPath))
                {
                    actualVersion = version;
                    return version.ToLower().Contains("11.1.0.10463");
                }
            }
            catch (Exception ex)
            {
                log.Error($"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name} Error: {ex.GetBaseException()}");
            }
            actualVersion = null;
            return false;
        }

        #region private
        /// <summary>
        /// 获取office或WPS的安装路径(根据注册表)(释义：用office打开PPT：POWERPNT.EXE,用WPS打开PPT：wpp.exe)
        /// </summary>
        /// <param name="isOfficeOpenPPT">null:判断失败</param>
        /// <returns></returns>
        private static string GetOfficeWpsInstallPath(bool? isOfficeOpenPPT, string exeDirectoryPath = "")
        {
            if (isOfficeOpenPPT == null)
            {
                return string.Empty;
            }
            try
            {
                // Step one: an executable directly inside the hinted directory, confirmed to come
                // from the requested product, wins over every registry source.
                var front = GetInstallPathByExeDirectoryPath(isOfficeOpenPPT, exeDirectoryPath);
                if (!string.IsNullOrEmpty(front))
                {
                    log.Info("通过打开PPT文件夹路径，获取到安装路径:" + front);
                    return front;
                }
                #region 查询64和32机器下PPT的路径来打开(少安装限制)
                // Step two: App Paths entries, tried in the 32-bit view before the 64-bit view and
                // in the current user before the local machine. The first existing file whose
                // origin matches the requested product is returned.
                List<RegistryView> views = new List<RegistryView>
                {
                    RegistryView.Registry32,
                    RegistryView.Registry64,
                };
                List<RegistryHive> bases = new List<RegistryHive>() { RegistryHive.CurrentUser, RegistryHive.LocalMachine };//计算机\HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\App Paths\wps.exe,office对应的是POWERPNT

                foreach (var v in views)
                {
                    foreach (var b in bases)
                    {
                        RegistryKey masterKey = RegistryKey.OpenBaseKey(b, v);
                        RegistryKey subkey = null;
                        if (isOfficeOpenPPT == true)
                        {
                            subkey = masterKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\powerpnt.exe\", false);
                        }
                        else
                        {
                            subkey = masterKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\wps.exe\", false);
                        }
                        if (subkey != null)
                        {
                            // GetValue(null) reads the key's default value, which is taken as the
                            // executable path.
                            var val = subkey.GetValue(null);
                            if (val != null)
                            {
                                var exePath = val.ToString();
                                if (File.Exists(exePath))
                                {
                                    // For WPS the App Paths entry is wps.exe, which the name
                                    // fallback in CheckExePathIsOfficeOrWps does not recognise. It
                                    // is therefore accepted only when its version resource names
                                    // Kingsoft as the company.
                                    var val1 = CheckExePathIsOfficeOrWps(exePath);
                                    if (val1 == isOfficeOpenPPT)
                                    {
                                        return exePath;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                #region 金山WPS安装路径
                if (isOfficeOpenPPT == false)
                {
                    // Step three, WPS only: the install root from the current user's Kingsoft
                    // settings plus office6\wps.exe, subject to the same origin check.
                    var kingSoftInstall = Registry.CurrentUser.OpenSubKey(@"Software\Kingsoft\Office\6.0\common");
                    if (kingSoftInstall != null)
                    {
                        if (kingSoftInstall.GetValue("InstallRoot") != null)
                        {
                            var kinginstallpath = kingSoftInstall.GetValue("InstallRoot").ToString();
                            var longpath = kinginstallpath + @"\office6\wps.exe";
                            if (File.Exists(longpath) && CheckExePathIsOfficeOrWps(longpath) == isOfficeOpenPPT)
                            {
                                return longpath;
                            }
                        }
                    }
                }
                #endregion

                #region 根据扩展后缀
                //RegistryHive.CurrentUser【】 RegistryHive.ClassesRoot【√】
                #region wps
                //计算机\HKEY_CLASSES_ROOT\.ppt【默认值：WPP.PPT.6】
                //计算机\HKEY_CLASSES_ROOT\WPP.PPT.6\DefaultIcon【默认值】
                //计算机\HKEY_CLASSES_ROOT\WPP.PPT.6\shell\Open\command【默认值：.....去掉参数位%1){"K:\\Program\\WPS Office2015 32位-32位-特别适用\\office6\\wps.exe"  "%1"】
                //计算机\HKEY_CLASSES_ROOT\WPP.PPT.6\shell\ppt印象\command【默认值：.....去掉参数位%1){"K:\\Program\\WPS Office2015 32位-32位-特别适用\\office6\\wps.exe"  "%1"】
                //extend:KEY="HKEY_CLASSES_ROOT\Software\Classes\WPP.PPT.6\shell\Open\command",VALUE=""
                #endregion

                #region office
                //计算机\HKEY_CLASSES_ROOT\.ppt【默认值：PowerPoint.Show.8】
                //计算机\HKEY_CLASSES_ROOT\PowerPoint.Show.8\shell\Open\command【默认值："C:\Program Files (x86)\Microsoft Office\Office12\POWERPNT.EXE" /s】
                //extend:KEY="HKEY_CLASSES_ROOT\Software\Classes\PowerPoint.Show.8\shell\Open\command",VALUE="""C:\Program Files (x86)\Microsoft Office\Office12\POWERPNT.EXE"" /s"
                #endregion

                string keyValue = isOfficeOpenPPT == true ? "PowerPoint.Show.8\\shell\\Open\\command" : "WPP.PPT.6\\shell\\Open\\command";
                // Step four: the open command of the ProgID for the requested product under
                // ClassesRoot.
                var shellOpenCMd = Registry.ClassesRoot.OpenSubKey(keyValue, false);
                if (shellOpenCMd != null)
                {
                    var val1 = shellOpenCMd.GetValue("");
                    if (val1 != null)
                    {
                        var vall = val1.ToString();
                        if (!string.IsNullOrEmpty(vall))
                        {
                            // The executable is taken as the first piece between double quotes:
                            // "C:\X\POWERPNT.EXE" /s splits into C:\X\POWERPNT.EXE and " /s". An
                            // unquoted command stays whole with its arguments, so File.Exists
                            // fails and the next step runs.
                            var spl = vall.Split(new char[] { '\"' }, StringSplitOptions.RemoveEmptyEntries);
                            var path = spl[0];
                            log.Info("获取到" + keyValue + "注册表默认值:" + vall);
                            if (File.Exists(path))
                            {
                                var val2 = CheckExePathIsOfficeOrWps(path);
                                if (val2 == isOfficeOpenPPT)
                                {
                                    return path;
                                }
                                // An existing executable of the other product ends the search with
                                // an empty string, so the desktop fallback below is not tried in
                                // that case.
                                return string.Empty;
                            }
                        }
                    }
                }
                #endregion
                if (isOfficeOpenPPT == true)
                {
                    // Step five, Office only: the packaged desktop install, returned without the
                    // origin check that earlier candidates pass.
                    return GetDesktopOfficeInstallPath();
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                log.Error("GetOfficeWpsInstallPath Error: " + ex.GetBaseException()?.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// 根据目录路径来查找Office或WPS.exe是否存在
        /// </summary>
        /// <param name="openPPTExeType"></param>
        /// <param name="exeDirectoryPath"></param>
        /// <returns></returns>
        private static string GetInstallPathByExeDirectoryPath(bool? openPPTExeType, string exeDirectoryPath)
        {
            // Returns an empty string unless both a product choice and an existing directory are
            // given.
            if (string.IsNullOrEmpty(exeDirectoryPath) || !openPPTExeType.HasValue || !Directory.Exists(exeDirectoryPath))
            {
                return string.Empty;
            }
            string exeName = string.Empty;
            switch (openPPTExeType)
            {
                case true:
                    {
                        exeName = @"POWERPNT.EXE";
                        break;
                    }
                case false:
                    {
                        exeName = @"wpp.exe";
                        break;
                    }
            }
            // Office is looked for as POWERPNT.EXE and WPS as wpp.exe inside exactly this
            // directory; subdirectories are not searched.
            var filepath = Path.Combine(exeDirectoryPath, exeName);
            var pathType = CheckExePathIsOfficeOrWps(filepath);
            if (pathType == openPPTExeType)
            {
                // FileInfo.FullName makes the returned path absolute even when the directory was
                // given relative.
                FileInfo f = new FileInfo(filepath);
                filepath = f.FullName;
                return filepath;
            }
            return string.Empty;
        }

        /// <summary>
        /// 检查Exe文件属于office还是wps
        /// </summary>
        /// <param name="exeFilePath"></param>
        /// <returns>office返回True,wps返回false，否则Null</returns>
        private static bool? CheckExePathIsOfficeOrWps(string exeFilePath)
        {
            if (string.IsNullOrEmpty(exeFilePath) || !File.Exists(exeFilePath))
            {
                return null;
            }
            try
            {
                // The version resource's company name decides first, Microsoft before Kingsoft, as
                // case-insensitive substrings. Only when neither appears does the file name
                // decide. Example: a file named app.exe whose version info names Microsoft still
                // returns true.
                var fInfo = FileUtil.GetFileVersionInfo(exeFilePath);
                if (fInfo != null)
                {
                    if (fInfo.CompanyName.ToLower().Contains("Microsoft".ToLower()))
                    {
                        return true;
                    }
                    else if (fInfo.CompanyName.ToLower().Contains("Kingsoft".ToLower()))
                    {
                        return false;
                    }
                }
                // The name fallback is a substring test, so any file name containing powerpnt.exe
                // or wpp.exe in any letter case qualifies. Other names, and any exception, give
                // null.
                var itemName = Path.GetFileName(exeFilePath);
                if (itemName.ToLower().Contains("POWERPNT.EXE".ToLower()))
                {
                    return true;
                }
                else if (itemName.ToLower().Contains("wpp.exe".ToLower()))
                {
                    return false;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 根据本地office版本号来转化为ordno
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private static bool TryGetOfficeVersionOrderNo(string version, out int versionNo, string exeDirectoryPath = "")
        {
            // versionNo stays -1 on every false return except a failed int.TryParse, which sets it
            // to 0.
            versionNo = -1;
            if (string.IsNullOrEmpty(version))//未知，再去注册表获取
            {
                // With no version supplied, the registry scan of numbered PowerPoint installs is
                // tried first and returns directly. The uninstall version text is consulted only
                // when that scan gives -1.
                versionNo = GetMaxInstallOfficePowerPntVersionOrderNo();
                if (versionNo != -1)
                {
                    return true;
                }
                version = GetOfficeWpsInstallVersionInfoFromRegistry(true, exeDirectoryPath);
                if (string.IsNullOrEmpty(version))
                {
                    return false;
                }
            }
            // The number is the first dot-separated part of the last piece between parentheses.
            // Suite(15.0.1) splits into Suite and 15.0.1, giving 15. A bare 16.0 has no
            // parentheses and yields 16.
            var splited = version.Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
            var verStr = splited.Last();
            if (string.IsNullOrEmpty(verStr))
            {
                return false;
            }
            var splitedVer = verStr.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            var firstVer = splitedVer.FirstOrDefault();
            if (string.IsNullOrEmpty(firstVer))
            {
                return false;
            }
            return int.TryParse(firstVer, out versionNo);
        }

        /// <summary>
        /// 获取WPS已知不能正常工作版本，传入null表示未知
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private static bool TryGetWPSVersionInfo(ref string version, string exeDirectoryPath = "")
        {
            if (!string.IsNullOrEmpty(version))
            {
                return true;
            }
            version = GetOfficeWpsInstallVersionInfoFromRegistry(false, exeDirectoryPath);
            return !string.IsNullOrEmpty(version);
        }

        /// <summary>
        /// 获取UWP应用程序的PowerPoint安装路径
        /// </summary>
        /// <returns></returns>
        private static string GetDesktopOfficeInstallPath()
        {
            try
            {
                // First source: the app list from LoopUWPAppUtil. Only the first entry whose
                // container or display name mentions the desktop apps package is examined, and the
                // loop breaks after it whether or not a path was built.
                LoopUWPAppUtil loo = new LoopUWPAppUtil();
                loo.LoadApps();
                var appcollect = loo._AppList;
                foreach (var u in appcollect)
                {
                    if (u.appContainerName.ToLower().Contains("Microsoft Office Desktop Apps".ToLower()) || u.displayName.ToLower().Contains("Microsoft Office Desktop Apps".ToLower()))
                    {
                        var wDir = u.workingDirectory;
                        if (!string.IsNullOrEmpty(wDir))
                        {
                            StringBuilder sb = new StringBuilder();
                            // The working directory is rebuilt segment by segment, and the package
                            // folder is renamed by inserting .powerpoint after its
                            // Microsoft.Office.Desktop part. Example:
                            // C:\Apps\Microsoft.Office.Desktop_1_x86__k becomes
                            // C:\Apps\Microsoft.Office.Desktop.powerpoint_1_x86__k, and then
                            // \Office16\POWERPNT.EXE is appended.
                            var or = wDir.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var oo in or)
                            {
                                if (oo.ToLower().Contains("Microsoft.Office.Desktop".ToLower()))
                                {
                                    var head = string.Empty;
                                    var splitHeads = oo.Split(new char[] { '_' });
                                    foreach (var sp in splitHeads)
                                    {
                                        if (sp.ToLower().Contains("Microsoft.Office.Desktop".ToLower()))
                                        {
                                            head = head + sp + ".powerpoint_";
                                        }
                                        else
                                        {
                                            head = head + sp + "_";
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(head))
                                    {
                                        // Drops the trailing underscore left by the loop above.
                                        head = head.Remove(head.Length - 1, 1);
                                    }
                                    sb.Append(head);
                                }
                                else
                                {
                                    sb.Append(oo + "\\");
                                }
                            }
                            sb.Append(@"\Office16\POWERPNT.EXE");
                            var s1 = sb.ToString();
                            if (File.Exists(s1))
                            {
                                return s1;
                            }
                        }
                        break;
                    }
                }
                // Second source: package repository entries under the current user's classes, in
                // the 64-bit view and then the 32-bit view.
                List<RegistryView> views = new List<RegistryView>
                {
                    RegistryView.Registry64,
                    RegistryView.Registry32,
                };

                foreach (var v in views)
                {
                    RegistryKey masterKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, v);
                    masterKey = masterKey.OpenSubKey(@"SOFTWARE\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages", false);

                    if (masterKey == null)
                    {
                        continue;
                    }
                    else
                    {
                        foreach (var q in masterKey.GetSubKeyNames())
                        {
                            #region Microsoft.Office.Desktop.PowerPoint处理
                            // Only the first package whose name contains
                            // Microsoft.Office.Desktop.PowerPoint is examined, and the method
                            // returns from inside this block whatever happens there.
                            if (q.ToLower().Contains("Microsoft.Office.Desktop.PowerPoint".ToLower()))
                            {
                                #region 获取路径
                                //HKEY_CURRENT_USER\SOFTWARE\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages\Microsoft.Office.Desktop.PowerPoint_xxxx\PowerPoint\Capabilities\FileAssociations .ppt
                                RegistryKey masterKey1 = masterKey.OpenSubKey(q + "\\PowerPoint\\Capabilities\\FileAssociations", false);
                                if (masterKey1 != null)
                                {
                                    var val = masterKey1.GetValue(".ppt");
                                    if (val != null)
                                    {
                                        // The package's .ppt association names a ProgID. Its open
                                        // command is split on double quotes as in
                                        // GetOfficeWpsInstallPath, and the first piece is returned
                                        // if that file exists.
                                        var NamePath = Registry.ClassesRoot.OpenSubKey(val.ToString() + "\\shell" + "\\Open\\command");
                                        if (NamePath != null)
                                        {
                                            var val1 = NamePath.GetValue("");
                                            if (val1 != null)
                                            {
                                                var vall = val1.ToString();
                                                if (!string.IsNullOrEmpty(vall))
                                                {
                                                    var spl = vall.Split(new char[] { '\"' }, StringSplitOptions.RemoveEmptyEntries);
                                                    var path = spl[0];
                                                    if (File.Exists(path))
                                                    {
                                                        return path;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Last resort: the package name placed under the fixed WindowsApps
                                // folder on drive C.
                                string officeUWP = @"C:\Program Files\WindowsApps\" + q + @"\Office16\POWERPNT.exe";
                                if (File.Exists(officeUWP))
                                {
                                    return officeUWP;
                                }
                                return string.Empty;
                                #endregion
                            }
                            #endregion
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error($"GetDesktopOfficeInstallPath Error: {ex.GetBaseException()}");
            }
            return string.Empty;
        }
        /// <summary>
        /// License states returned by CheckOfficeIsLicensed. NoActivate and EvaluationMode share
        /// values with UnLicenseAndCanUse and GracePeriodExpired, so they compare equal to them and
        /// cannot appear next to them as separate switch cases.
        /// </summary>
        public enum OfficeLicenseStates
        {
            //
            // 摘要:
            //     Unknown status.
            None = 0,
            License = 1,
            UnLicenseAndCanUse = 2,
            GracePeriodExpired = 3,//试用准备过期
            Office365 = 4,
            // Other spellings of the states above: not activated, and trial (grace period).
            NoActivate = UnLicenseAndCanUse,
            EvaluationMode = GracePeriodExpired,
        }
        #endregion
    }
}
