/*
 * Static helpers that tie the login program to the desktop and to its companion processes: desktop
 * shortcuts and the autorun registry value, starting and restarting the VelriVan whiteboard,
 * watching and relaunching MateAddin, reinstalling the PowerPoint VSTO add-in when its registered
 * version differs, and file associations through SFTA.exe. Restart paths follow one order: kill
 * the old processes, send logout over the named pipe, then launch a new process with the numeric
 * Restart argument. The only mutable state kept here is the watcher thread field used by
 * StartMateAddin. CheckVstoIsLoaded changes the static RootKEY of RegistryKeyUtil, so other
 * registry reads see the 64-bit root afterwards.
 */
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Com.Zenvelin.Login.Utils
{
    /// <summary>
    /// 工具方法
    /// </summary>
    public class UtilsTools
    {
        /// <summary>
        /// Delegates entirely to PwdConverter.PasswordStrength, so its scale and its handling of
        /// null or empty input are those of that converter.
        /// </summary>
        public static int PasswordStrength(string password)
        {
            return Com.Zenvelin.Converters.PwdConverter.PasswordStrength(password);
        }

        /// <summary>
        /// The target folder starts as LocalFolder and becomes InstallMateLuncherDirectory for
        /// RCCType "BASE". An existing 课堂小助.lnk overrides both with its own target's folder, or
        /// with LocalFolder when that target file is gone.
        /// </summary>
        public static void CreateShortcut(bool isScreen = true)
        {
            string desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string shortcutFile = Path.Combine(desktopDir, "课堂小助.lnk");
            string fileFolder = Constants.LocalFolder;
            string rccType = GlobalConfig.GetParams("RCCType", null)?.ToString() ?? "";
            switch (rccType)
            {
                case "BASE":
                    fileFolder = Constants.InstallMateLuncherDirectory;
                    break;
                case "RESTORE":
                    break;
            }
            if (File.Exists(shortcutFile))
            {
                // A target ending in \RGMate.exe is cut back to its folder, e.g. C:\App\RGMate.exe
                // becomes C:\App; a target with another file name keeps its full path.
                fileFolder = FileUtil.GetLinkPath(shortcutFile);
                if (File.Exists(fileFolder))
                {
                    fileFolder = fileFolder.Replace("\\RGMate.exe", "");
                }
                else
                {
                    fileFolder = Constants.LocalFolder;
                }
            }
            // Removing the ProductVersion text points the shortcut outside a versioned folder,
            // e.g. C:\App\<ProductVersion> becomes C:\App\ and the file C:\App\RGMate.exe.
            string filePath = Path.Combine(fileFolder.Replace(Constants.ProductVersion, ""), "RGMate.exe");
            if (isScreen)
            {
                // ToString("d") writes the enum's numeric value, so the shortcut argument is the
                // number of ScreenStart; the icon is altimeter.ico beside RGMate.exe.
                FileUtil.CreateDesktopShortcut("展台", filePath, (StartAppType.ScreenStart).ToString("d"), filePath.Replace("RGMate.exe", "altimeter.ico"));

                FileUtil.CreateDesktopShortcut("课堂小助", filePath, (StartAppType.LogonStart).ToString("d"));
                SetAutoRunExe(true);
            }
            else
            {
                // Leaving screen mode only touches shortcuts when a 展台 shortcut exists: that one
                // is deleted, the icon cache is refreshed and 课堂小助 is created again.
                shortcutFile = Path.Combine(desktopDir, "展台.lnk");
                if (File.Exists(shortcutFile))
                {
                    FileUtil.DeleteFile(shortcutFile);
                    BasicUtil.NotifyChangeExeIconStyle();
                    FileUtil.CreateDesktopShortcut("课堂小助", filePath, (StartAppType.LogonStart).ToString("d"));
                }
                // Under "BASE" the autorun value is left in place; every other RCCType removes it.
                if (!"BASE".Equals(rccType))
                {
                    SetAutoRunExe(false);
                }
            }
        }
        public static bool ShowWhiteMainWindow(bool quickOpenPPT = false, bool quickPhoto = false)
        {
            // A pending PPT start or either quick flag takes priority: IsPPTStart is cleared so
            // the next call does not repeat it, VelriVan is forced to start with the FileConvert
            // number, and false is returned.
            if (GlobalProperty.Instance.IsPPTStart || quickOpenPPT || quickPhoto)
            {
                if (GlobalProperty.Instance.IsPPTStart)
                {
                    GlobalProperty.Instance.IsPPTStart = false;
                }

                StartVelriVan(((int)StartAppType.FileConvert).ToString("d"), true);
                return false;
            }

            // Otherwise VelriVan is restarted only when the whiteboard is hidden or the launcher
            // is minimized; true is returned only on this path, false when nothing was done.
            if (!GlobalProperty.Instance.IsWhiteboardsVisible || GlobalProperty.Instance.IsMateMin)
            {
                StartVelriVan(reStart: true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts VelriVan.exe when reStart is set or no instance is running, and returns the
        /// new Process. It returns null when nothing was started or when the start failed.
        /// </summary>
        public static Process StartVelriVan(string argv = "", bool reStart = false)
        {
            // The path is tried in order: LocalFolder, then the executable of a running instance,
            // then InstallMateLuncherDirectory.
            Process process = null;
            try
            {
                Process[] processes = null;
                string velriVanPath = Path.Combine(Constants.LocalFolder, "VelriVan.exe");
                processes = BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("VelriVan.exe"));
                // When the installed copy is missing but an instance is running, that instance's
                // own executable path is used; if reading MainModule throws, the missing path is
                // kept and the fallback below handles it.
                if(processes != null && !File.Exists(velriVanPath))
                {
                    try
                    {
                        velriVanPath = processes[0].MainModule.FileName ?? "";
                    }
                    catch { }
                }
                // With reStart false and an instance already running, nothing is started and null
                // is returned.
                if (reStart || processes == null)
                {
                    // When no candidate exists, the ArgumentException is caught below, which logs
                    // it, shows the integrity message box and returns null.
                    if (!File.Exists(velriVanPath))
                    {
                        Com.Zenvelin.Utils.LogUtil.Log.Error("LoadingThreadAsync LoginApp Path Not Exists: " + velriVanPath);
                        string loginHomeDir = Constants.InstallMateLuncherDirectory;
                        if (String.IsNullOrEmpty(loginHomeDir))
                        {
                            throw new ArgumentException("白板程序不存在");
                        }
                        else
                        {
                            velriVanPath = Path.Combine(loginHomeDir, "VelriVan.exe");
                            if (!File.Exists(velriVanPath))
                            {
                                Com.Zenvelin.Utils.LogUtil.Log.Error("LoadingThreadAsync LoginApp Path From Registry Not Exists: " + velriVanPath);
                                throw new ArgumentException("白板程序不存在");
                            }
                        }
                    }

                    Com.Zenvelin.Utils.LogUtil.Log.Debug($"{velriVanPath} - {argv}");
                    process = new Process
                    {
                        StartInfo = new ProcessStartInfo(velriVanPath)
                        {
                            Arguments = argv
                        }
                    };
                    // Exited fires only with EnableRaisingEvents set, and both are set before
                    // Start so an early exit is still reported to MainApp_Exited.
                    process.Exited += MainApp_Exited;
                    process.EnableRaisingEvents = true;

                    process.Start();
                }


            }
            catch (Exception e)
            {
                process = null;

                Com.Zenvelin.Utils.LogUtil.Log.Error("LoadingThreadAsync", e);

                MateMessageBox.Show("白板程序启动失败，请检查软件的完整性，或重新安装", "");
            }
            return process;
        }

        /// <summary>
        /// Kills every VelriVan instance and waits for each to end before sending logout and
        /// relaunching, so the new instance does not meet the old one.
        /// </summary>
        public static void Restart(bool isScreen)
        {
            // Kill and WaitForExit have no timeout, so this blocks until every old instance is
            // gone.
            Process[] processes = BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("VelriVan.exe"));

            if (processes != null)
            {
                foreach (var p in processes)
                {
                    p.Kill();
                    p.WaitForExit();
                }
            }

            //不管有没有效设备，都要通知登出
            PipeInterfaces.Instances().SendLogout();

            // Screen mode relaunches this login executable itself; otherwise VelriVan is
            // relaunched directly, with reStart forced so a leftover instance does not stop it.
            if (isScreen)
            {
                string appPath = Process.GetCurrentProcess().MainModule.FileName;
                new Process
                {
                    StartInfo = new ProcessStartInfo(appPath)
                    {
                        Arguments = ((int)StartAppType.Restart).ToString("d")
                    }
                }.Start();
            }
            else
            {
                StartVelriVan(((int)StartAppType.Restart).ToString("d"), true);
            }
        }

        /// <summary>
        /// Non-null while a watcher is waiting for MateAddin to connect; StartMateAddin returns
        /// early in that state so that only one watcher exists.
        /// </summary>
        private static Thread thread;
        public static void StartMateAddin()
        {
            // Three outcomes: already connected over the pipe does nothing, no process launches
            // one, and a running but unconnected process gets a background watcher.
            try
            {
                var mateName = Path.GetFileNameWithoutExtension("MateAddin.exe");
                var hasConnected = PipeInterfaces.Instances().CheckClientConnteced(mateName);
                if (hasConnected)
                {
                    return;
                }
                Stopwatch stopwatch = new Stopwatch();
                var pptProccess = Process.GetProcessesByName(mateName);
                if (pptProccess.Length < 1)
                {
                    LunchMateAddin();
                }
                else
                {
                    Com.Zenvelin.Utils.LogUtil.Log.Debug("MateAddin.exe 已启动，未连接，创建一个等待线程");
                    if (thread != null)
                    {
                        return;
                    }
                    thread = BasicUtil.SetThreads(() =>
                    {
                        var i = 0;
                        // The check runs before each 100 ms sleep and the loop breaks once i
                        // reaches 41, so the watcher gives up after about 4.1 seconds if no
                        // connection is seen.
                        while (!hasConnected)
                        {
                            // hasConnected is captured by the lambda, so this updates the same
                            // local the outer method tested.
                            hasConnected = PipeInterfaces.Instances().CheckClientConnteced(mateName);
                            Thread.Sleep(100);
                            i++;
                            if (i > 40)//40次： 最大等待4秒，无响应则重启加载项
                            {
                                break;
                            }
                        }
                        if (!hasConnected)
                        {
                            // LunchMateAddin kills the unresponsive instance before starting a new
                            // one.
                            UtilsTools.LunchMateAddin();
                        }
                        // Cleared when the watch ends, whether the add-in connected or was
                        // relaunched, so a later disconnect starts a new watcher.
                        thread = null;
                    });
                }
            }
            catch (Exception ex)
            {
                Com.Zenvelin.Utils.LogUtil.Log.Error("StartMateAddin:" + ex);
            }
        }

        public static void InitVsto()
        {
            // Only RCCType "RESTORE2" does anything; "SAVE2", "BASE" and all other values leave
            // the add-in as it is.
            string rccType = GlobalConfig.GetParams("RCCType", null)?.ToString() ?? "";
            switch (rccType)
            {
                case "RESTORE2":
                    string vstoInitLoc = $@"../RGAddin/ReInstallVsto.bat";
                    // The relative path is resolved against the current working directory at call
                    // time, not against this executable's folder.
                    vstoInitLoc = Path.GetFullPath(vstoInitLoc);
                    Com.Zenvelin.Utils.LogUtil.Log.Debug($"{rccType},{vstoInitLoc}");
                    if (File.Exists(vstoInitLoc))
                    {
                        var isOk = CheckVstoIsLoaded();
                        Com.Zenvelin.Utils.LogUtil.Log.Debug("CheckVstoIsLoaded 1:" + isOk);
                        // Both null (no ClickOnce files) and false (version mismatch) run the
                        // reinstall batch; only true skips it.
                        if (isOk != true)
                        {
                            Process p = new Process();
                            p.StartInfo.FileName = vstoInitLoc;
                            p.StartInfo.CreateNoWindow = true;
                            p.StartInfo.UseShellExecute = false;
                            p.Start();
                            // The caller blocks for up to 20 seconds; a batch still running then
                            // is killed.
                            if (!p.WaitForExit(20000))
                            {
                                Com.Zenvelin.Utils.LogUtil.Log.Debug("Kill Process p");
                                p.Kill();
                            };
                        }
                        else
                        {
                            Com.Zenvelin.Utils.LogUtil.Log.Debug("CheckVstoIsLoaded 2:" + isOk);
                        }
                    }
                    else
                    {
                        Com.Zenvelin.Utils.LogUtil.Log.Error(vstoInitLoc);
                    }
                    break;
                case "SAVE2":
                    break;
                case "BASE":
                    break;
            }
        }

        public static bool LunchMateAddin()
        {
            try
            {
                // Every running MateAddin is killed without waiting for it to end; the 500 ms
                // pause below is the only delay before the new instance starts.
                var pptProccess = Process.GetProcessesByName(Path.GetFileNameWithoutExtension("MateAddin.exe"));
                if (pptProccess != null && pptProccess.Length > 0)
                {
                    Com.Zenvelin.Utils.LogUtil.Log.Debug("杀掉 MateAddin进程");
                    foreach (var p in pptProccess)
                    {
                        p.Kill();
                    }
                    System.Threading.Thread.Sleep(500);
                }
                // Returns true once the start call is made, false when MateAddinFile is missing or
                // any step throws.
                if (!File.Exists(Constants.MateAddinFile))
                {
                    Com.Zenvelin.Utils.LogUtil.Log.Debug("启动MateAdddin失败: MateAddinFile is Null:" + Constants.MateAddinFile);
                    return false;
                }
                Com.Zenvelin.Utils.LogUtil.Log.Debug("LunchMateAddin:");
                Com.Zenvelin.Utils.BasicUtil.StartProcess(Constants.MateAddinFile, "");
                return true;
            }
            catch (Exception ex)
            {
                Com.Zenvelin.Utils.LogUtil.Log.Error("LunchMateAddin", ex);
            }
            return false;
        }

        public static void RestartAllByLastedVersion(Window owner)
        {
            List<Process> processesList = new List<Process>();

            // ConvertProcessesToList turns a null from RunningInstance into an empty list, so
            // Count and AddRange below work when nothing is running.
            var processinstances = ConvertProcessesToList(BasicUtil.RunningInstance("POWERPNT"));
            var wpsInstances = ConvertProcessesToList(BasicUtil.RunningInstance("wps"));

            if (processinstances.Count() > 0 || wpsInstances.Count() > 0)
            {
                MsgInfo msgInfo = new MsgInfo
                {
                    WindowType = WindowType.NORMAL,
                    FirstMsg = "提示",
                    SecMsg = "需要关闭PowerPoint和WPS才能继续重启",
                    OkContent = "我已确认关闭",
                    BtnType = MessageBoxButton.OK,
                    Owner = owner
                };

                var result = MateMessageBox.Show(msgInfo);
                // Any answer but OK to the first prompt aborts the whole restart without killing
                // anything.
                if (result == MessageBoxResult.OK)
                {
                    // The process list is read again because the user may have closed PowerPoint
                    // or WPS after the first prompt; if none remain, they are not added to the
                    // kill list.
                    processinstances = ConvertProcessesToList(BasicUtil.RunningInstance("POWERPNT"));
                    wpsInstances = ConvertProcessesToList(BasicUtil.RunningInstance("wps"));
                    if (processinstances.Count() > 0 || wpsInstances.Count() > 0)
                    {
                        var fininalResult = MateMessageBox.Show(new MsgInfo
                        {
                            WindowType = WindowType.NORMAL,
                            FirstMsg = "提示",
                            SecMsg = "PowerPoint或WPS未关闭成功，\r\n需要强制关闭才能继续重启，是否需要强制关闭？",
                            OkContent = "确认强制关闭",
                            BtnType = MessageBoxButton.OK,
                            Owner = owner
                        });

                        // Only after this second confirmation are the remaining PowerPoint and WPS
                        // processes added to the list and killed with the others.
                        if (fininalResult == MessageBoxResult.OK)
                        {
                            processesList.AddRange(processinstances);
                            processesList.AddRange(wpsInstances);
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                else
                {
                    return;
                }
            }


            List<Process> tmpProcess = ConvertProcessesToList(BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("VelriVan.exe")));
            processesList.AddRange(tmpProcess);

            tmpProcess = ConvertProcessesToList(BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("MateAddin.exe")));
            processesList.AddRange(tmpProcess);

            tmpProcess = ConvertProcessesToList(BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("Altimeter.exe")));
            processesList.AddRange(tmpProcess);

            // Each process is killed and waited for without a timeout before logout is sent, so
            // the new instance starts after all old ones are gone.
            foreach (var p in processesList)
            {
                p.Kill();
                p.WaitForExit();
            }

            PipeInterfaces.Instances().SendLogout();

            var latedInstallDic = Constants.LatestInstallDirectory;
            // With LatestInstallDirectory D:\New the launch is D:\New\LoginMain.exe; when it is
            // null or empty, this process's own executable is started again with the Restart
            // number.
            var exePath = string.IsNullOrEmpty(latedInstallDic) ? Process.GetCurrentProcess().MainModule.FileName : Path.Combine(latedInstallDic, "LoginMain.exe");
            new Process
            {
                StartInfo = new ProcessStartInfo(exePath)
                {
                    Arguments = ((int)StartAppType.Restart).ToString("d")
                }
            }.Start();
        }

        public static void SetDefaultExe(string extend, string progID, bool isNotifyRefresh = true)
        {
            // The action runs SFTA.exe from InstallMateLuncherDirectory hidden and does not wait
            // for it; for progID P and extend .pptx the arguments are "P .pptx".
            Action action = () =>
            {
                try
                {
                    string exePath = Path.Combine(Constants.InstallMateLuncherDirectory, "SFTA.exe");
                    string argument = progID + " " + extend;
                    if (!System.IO.File.Exists(exePath))
                    {
                        Com.Zenvelin.Utils.LogUtil.Log.Error("SetDefaultExe SFTA.exe Not Exists: " + exePath);
                        return;
                    }
                    ProcessStartInfo info = new ProcessStartInfo
                    {
                        FileName = exePath,
                        WorkingDirectory = Environment.CurrentDirectory,
                        UseShellExecute = true,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = argument
                    };
                    Process SFTAProcess = new Process();
                    SFTAProcess.EnableRaisingEvents = true;
                    SFTAProcess.StartInfo = info;
                    SFTAProcess.Start();
                }
                catch (Exception ex)
                {
                    Com.Zenvelin.Utils.LogUtil.Log.Error("SetDefaultExe Process Exe Error: " + ex);
                }
            };

            // The action is handed to BasicUtil.SetDefaultExe together with the extension, progID
            // and refresh flag; this method does not run it itself.
            BasicUtil.SetDefaultExe(extend, progID, action, isNotifyRefresh);

        }

        /// <summary>
        /// Writes or removes the VelriVan value under the product autorun key. The folder is
        /// resolved as in CreateShortcut but ignores any existing shortcut. Failures are only
        /// logged.
        /// </summary>
        private static void SetAutoRunExe(bool isAutoRun)
        {
            try
            {
                string filePath = string.Empty;

                // For "RESTORE" and any value other than "BASE" the path stays empty and falls
                // back to LocalFolder below.
                string rccType = GlobalConfig.GetParams("RCCType", null)?.ToString() ?? "";
                switch (rccType)
                {
                    case "BASE":
                        filePath = Constants.InstallMateLuncherDirectory;
                        break;
                    case "RESTORE":
                        break;
                }
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    filePath = Constants.LocalFolder;
                }
                filePath = filePath.Replace(Constants.ProductVersion, "");

                var lm_file_path = Path.Combine(filePath, "RGMate.exe");

                string SetName = "VelriVan";

                if (isAutoRun)
                {
                    // The value is the quoted RGMate.exe path followed by the Autorun number, so a
                    // path containing spaces still runs as one command.
                    var text = String.Format("\"{0}\" {1}", lm_file_path, (StartAppType.Autorun).ToString("d"));
                    Com.Zenvelin.Utils.RegistryKeyUtil.AddValue(Com.Zenvelin.Utils.RegistryKeyUtil.PRODUCT_AUTORUN_KEY, SetName, text, RegistryValueKind.String);
                }
                else
                {
                    Com.Zenvelin.Utils.RegistryKeyUtil.DeleteValue(Com.Zenvelin.Utils.RegistryKeyUtil.PRODUCT_AUTORUN_KEY, SetName);
                }
            }
            catch (Exception ex)
            {
                Com.Zenvelin.Utils.LogUtil.Log.Error("LoginMain SetAutoRunExe Error: " + ex);
            }
        }

        /// <summary>
        /// 从文件中获取vsto版本号
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetVstoVersion(string filePath)
        {
            // The version is the version attribute of the root's assemblyIdentity child in the
            // asm.v1 namespace; a missing file returns "", and a parse error or a missing element
            // or attribute is logged and also returns "".
            Com.Zenvelin.Utils.LogUtil.Log.Debug(Path.GetFullPath(filePath));
            if (File.Exists(filePath))
            {
                try
                {
                    //导入xml
                    XElement xml_element = XElement.Load(filePath);
                    //确保获取值的过程中，明确xml的命名空间
                    XNamespace xml_namespace = "urn:schemas-microsoft-com:asm.v1";
                    //先定位到节点，在取出值
                    return xml_element.Element(xml_namespace + "assemblyIdentity").Attribute("version").Value;
                }
                catch (Exception e)
                {
                    Com.Zenvelin.Utils.LogUtil.Log.Error(e);
                }
            }
            return "";
        }

        /// <summary>
        /// 检查重装状态
        /// </summary>
        private static bool? CheckVstoIsLoaded()
        {
            // Returns true, false or null; after the call RootKEY stays set to LocalMachine64 for
            // any later RegistryKeyUtil use.
            Com.Zenvelin.Utils.RegistryKeyUtil.RootKEY = RegistryKeyUtil.LocalMachine32;
            var vstoValue = Com.Zenvelin.Utils.RegistryKeyUtil.GetRegistryValue(@"SOFTWARE\Microsoft\Office\PowerPoint\Addins\SollaRo", "Manifest", RegistryValueKind.String);

            Com.Zenvelin.Utils.RegistryKeyUtil.RootKEY = RegistryKeyUtil.LocalMachine64;
            var vstoValue64 = Com.Zenvelin.Utils.RegistryKeyUtil.GetRegistryValue(@"SOFTWARE\Microsoft\Office\PowerPoint\Addins\SollaRo", "Manifest", RegistryValueKind.String);

            // Only the 32-bit view decides the result; the 64-bit value is used only to log a
            // mismatch.
            if (vstoValue != null && vstoValue.EndsWith("|vstolocal"))//镜像中注册的vsto
            {
                Com.Zenvelin.Utils.LogUtil.Log.Debug("vstolocal 方式在镜像中注册的：" + vstoValue);
                if (vstoValue != vstoValue64)
                {
                    Com.Zenvelin.Utils.LogUtil.Log.Error("64位和32位HKLM中的路径不同，这里可能会出问题，当前还未验证。");
                }
                return true;
            }
            else
            {
                var directory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Apps", "2.0");
                DirectoryInfo directoryInfo = new DirectoryInfo(directory); //获取指定目录
                // ClickOnce files under LocalApplicationData\Apps\2.0 are searched only at the top
                // level; a missing folder counts the same as no files and gives null.
                FileInfo[] files = directoryInfo.Exists ? directoryInfo.GetFiles("Velrivan_*.*") : new FileInfo[0];//获取数组
                if (files.Length < 1)
                {
                    Com.Zenvelin.Utils.LogUtil.Log.Debug("未注册");
                    return null;
                }
                string last = null;
                var oldDate = DateTime.Now;
                foreach (var file in files) //遍历
                {
                    // Picks the file with the latest LastWriteTime and keeps the name text after
                    // the "Velrivan_" prefix for comparison.
                    if (string.IsNullOrWhiteSpace(last))
                    {
                        last = file.Name.Replace("Velrivan_", "");
                        oldDate = file.LastWriteTime;
                    }
                    else
                    {
                        if (oldDate < file.LastWriteTime)
                        {
                            last = file.Name.Replace("Velrivan_", "");
                            oldDate = file.LastWriteTime;
                        }
                    }
                }
                // The manifest path is relative to the working directory; if it is missing,
                // GetVstoVersion returns "", so any file found makes the result false.
                var addingVersion = Path.GetFullPath("../RGAddin/SollaRo.vsto");
                var newVersion = GetVstoVersion(addingVersion);
                Com.Zenvelin.Utils.LogUtil.Log.Debug("ComparVersion: [" + newVersion + "- " + last + "]");
                //不是版本号一致(最新的那个文件也是这个版本号)，而不是comparer
                if (last != newVersion)
                {
                    Com.Zenvelin.Utils.LogUtil.Log.Debug("ComparVersion: [" + newVersion + "- " + last + "]");
                    return false;
                }
            }
            return true;
        }

        private static List<Process> ConvertProcessesToList(Process[] processes)
        {
            // A null array becomes an empty list, so callers can count and concatenate without
            // null checks.
            if (processes == null)
            {
                return new List<Process>();
            }
            return processes.ToList();
        }

        //进程退出
        private static void MainApp_Exited(object sender, EventArgs e)
        {
            // Runs when a VelriVan started by StartVelriVan ends; it only logs the event
            // arguments, which carry no exit code.
            Com.Zenvelin.Utils.LogUtil.Log.ErrorFormat("MainApp_Exited:{0}", e);
        }

    }
}
