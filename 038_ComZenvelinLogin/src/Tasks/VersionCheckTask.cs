/*
 * Drives the client update cycle on top of an IVersionTask: check for a version, download the
 * package, then either install it silently or show an update window, while exposing the state as
 * bindable properties. Instance builds one shared object, attaches a BaseVersionTask and calls
 * Init, which subscribes to the task's get-version, get-version-failed and download-completed
 * events. The get-version handler either starts a download or moves on to installing. The download
 * handler installs silently or shows a window. When the installer process exits, the installed
 * version is read back and the check runs again. The HasNewVersion setter also controls a
 * ten-minute re-check timer: it stops the timer once a new version is known and starts it
 * otherwise.
 */
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using log4net;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Windows;
using Com.Zenvelin.Login.Tasks.VersionTask;
using System.Threading;
using Com.Zenvelin.Constant;

namespace Com.Zenvelin.Login.Tasks
{
    public class VersionCheckTask : NotifyObject, ITask, IDisposable
    {
        #region attributes
         
        /// <summary>
        /// Created on the first set of HasNewVersion to false; each tick calls
        /// versionTask.CheckVersion every 600000 ms, which is ten minutes.
        /// </summary>
        System.Timers.Timer verTimer; 
        #endregion

        #region properties
  
        /// <summary>
        /// 当前版本是平台存储的升级包的版本
        /// </summary>
        public virtual AppVersion UpdateVersion
        {
            // Null until Instance assigns versionTask.
            get { return versionTask == null ? null :  versionTask.UpdateVersion;  }
        }

        private bool hasNewVersion;

        /// <summary>
        /// 是否有最新版本
        /// </summary>
        public virtual bool HasNewVersion
        {
            get { return hasNewVersion; }
            set
            {
                // Change notifications fire only on a real change, but the timer logic below runs
                // on every assignment.
                if (hasNewVersion != value)
                {
                    hasNewVersion = value;
                    this.RaisePropertyChanged(() => HasNewVersion);
                    this.RaisePropertyChanged(() => ShowVersion, ()=> VersionDescribe, ()=>HasNewVersionForNotify); // 版本描述需要修改为最新版
                }
                // True tells versionTask that the download was checked and stops polling; false
                // creates the timer if needed and starts it.
                if (hasNewVersion)
                {                    
                    versionTask.CheckedDownLoadCompleted();
                    if (verTimer != null) verTimer.Stop();
                }
                else
                {
                    if (verTimer == null)
                    {
                        verTimer = BasicUtil.SetTimers(() =>
                        {
                            versionTask.CheckVersion();
                        }, 600000L, false);
                    }
                    verTimer.Start();
                    Log.Info("verTimer is Start! ");

                }
                // These notifications are raised on every set, whether or not the value changed.
                this.RaisePropertyChanged(() => HasDownloaded, () => HasNewVersionForNotify);
                this.RaisePropertyChanged(() => HasNewVersion);                
            }
        }

        /// <summary>
        /// 通知使用的最终判断逻辑
        /// </summary>
        public bool HasNewVersionForNotify
        {
            get
            {
                // 如果小于最低版本就不弹通知
                if (versionTask.IsMinUpdateVersion)
                {
                    return false;
                }
                // This reads versionTask's own flag, not this class's hasNewVersion field.
                return versionTask.HasNewVersion;
            }
        }

        private bool hasDownloaded;

        /// <summary>
        /// 是否升级包已下载
        /// </summary>
        public virtual bool HasDownloaded
        {
            get { return hasDownloaded; }
            set
            {
                if (hasDownloaded != value)
                {
                    hasDownloaded = value;
                    this.RaisePropertyChanged(() => HasDownloaded);
                }
            }
        }

        private bool isDownLoading;

        /// <summary>
        /// 升级包正在下载中
        /// </summary>
        public virtual bool InDownLoading
        {
            get { return isDownLoading; }
            set
            {
                if (isDownLoading != value)
                {
                    isDownLoading = value;
                    this.RaisePropertyChanged(() => InDownLoading);
                }
            }
        }

        /// <summary>
        /// 当前版本号
        /// </summary>
        public virtual string ShowVersion
        {
            get { return Constant.Constants.ShowVersion; }
        }

        /// <summary>
        /// 最新版
        /// </summary>
        public string ShowNewVersion
        {
            get
            {
                // HasNewVersion 为真  UpdateVersion 为最新值， 是否大于最低版本， 小于没有升级信息
                if (versionTask.IsMinUpdateVersion)
                {
                    return string.Empty;
                }
                // Empty when no update information has been received.
                return UpdateVersion == null ? string.Empty : UpdateVersion.Version;

            }
        }

        /// <summary>
        /// 版本描述
        /// </summary>
        public virtual string VersionDescribe
        {
            // Gives an empty string unless a new version is flagged and its data is present.
            get { return HasNewVersion && UpdateVersion != null ? UpdateVersion.Remark : ""; }
        }

        public bool IsInit
        {
            get
            {
                return isInit;
            }
        }

        private Window ownerWindow;
        public Window OwnerWindow
        {
            get { return ownerWindow; }
            set
            {
                ownerWindow = value;
            }
        }
        #endregion
               
        #region methods
        /// <summary>
        /// Protected, so objects come through Instance or a subclass such as RestoreVersionTask.
        /// </summary>
        protected VersionCheckTask()
        {
        }

        static VersionCheckTask main;

        /// <summary>
        /// Set by Instance before Init; most members dereference it, so an object built without it
        /// throws on use.
        /// </summary>
        protected Com.Zenvelin.Login.Tasks.VersionTask.IVersionTask versionTask;
        /// <summary>
        /// 获取升级任务
        /// </summary>
        /// <returns></returns>
        public static VersionCheckTask Instance()
        {
            if (main == null)
            {
                // A missing setting becomes "", which selects the plain VersionCheckTask.
                string rcc = GlobalConfig.GetParams("RCCType", null)?.ToString() ?? "";
                if (rcc == "BASE" || rcc == "RESTORE")
                {
                    main = new RestoreVersionTask();
                }
                else
                {
                    main = new VersionCheckTask();
                }
                // Both variants use the same BaseVersionTask; Init must come after this line
                // because it subscribes to that task's events.
                main.versionTask = new BaseVersionTask();
                main.Init();

            }

            return main;
        }
        /// <summary>
        /// 释放升级任务
        /// </summary>
        public static void UnInstance()
        {
            if (main == null)
                return;

            // Events are detached before the reference is dropped; the next Instance call builds a
            // new object.
            main.UnInit();
            main = null;
        }
        bool isInit;
        /// <summary>
        /// 初始化
        /// </summary>
        public virtual void Init()
        {
            // The flag stops a second Init from subscribing the handlers twice.
            if (isInit) return;
            isInit = true;
            versionTask.GetVersionFailEvent += VersionTaskGetVersionFailEvent;
            versionTask.GetVersionEvent += VersionTaskGetVersionEvent;
            versionTask.DownCompletedEvent += VersionTaskDownCompletedEvent;
        }

        /// <summary>
        /// 反初始化
        /// </summary>
        public virtual void UnInit()
        {
            if (!isInit)
                return;
            isInit = false;
            versionTask.GetVersionFailEvent -= VersionTaskGetVersionFailEvent;
            versionTask.GetVersionEvent -= VersionTaskGetVersionEvent;
            versionTask.DownCompletedEvent -= VersionTaskDownCompletedEvent;
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            UnInit();
        }

        /// <summary>
        /// 自动检测版本
        /// </summary>
        public virtual void AutoCheckVersion()
        {
            try
            {
                // Failures from the check are logged, not thrown to the caller.
                versionTask.CheckVersion();
            }
            catch (Exception ex)
            {
                Log.Error("AutoCheckVersion", ex);
            }
        }

        /// <summary>
        /// 开始升级
        /// </summary>
        /// <param name="runas">是否使用管理员权限</param>
        /// <param name="isSlideInstall">是否使用静默升级</param>
        public virtual void StartUpdate(bool runas = false, bool isSlideInstall = true)
        {
            try
            {
                if (UpdateVersion == null)
                {
                    Log.Info(string.Format("version and UpdateVersion are null return!!@"));
                }

                // filename is the downloaded package; destFileName is the installer path that
                // versionTask reports.
                var filename = UpdateVersion.FullName;
                var temp = Path.GetDirectoryName(filename);
                DirectoryInfo downloadDirInfo = new DirectoryInfo(temp);
                var destFileName = versionTask.GetInstallVersionFullPath();
                if (File.Exists(destFileName))
                {
                    // If a process with the installer's file name is already running, its windows
                    // are brought to the front and no second install starts.
                    Process[] ps = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(destFileName));

                    if (ps != null && ps.Length > 0)
                    {
                        foreach (Process p in ps)
                        {
                            if (p.MainWindowHandle != IntPtr.Zero)
                            {
                                NativeMethods.SetForegroundWindow(p.MainWindowHandle);
                            }
                        }
                        return;
                    }
                    else
                    {
                        Log.Info(string.Format("即将更新 ， 路径 {0}", destFileName));
                        try
                        {
                            // Verb "runas" asks the shell for elevation, which needs
                            // UseShellExecute true; "/S" is passed only when isSlideInstall is
                            // true.
                            ProcessStartInfo startInfo = new ProcessStartInfo
                            {
                                FileName = destFileName,
                                Verb = runas ? "runas" : "",
                                WorkingDirectory = Environment.CurrentDirectory,
                                UseShellExecute = true,
                                Arguments = isSlideInstall ? "/S" : ""
                            };
                            Process installProc = new Process();
                            // Exited fires only when EnableRaisingEvents is true.
                            installProc.EnableRaisingEvents = true;
                            installProc.StartInfo = startInfo;
                            installProc.EnableRaisingEvents = true;
                            installProc.Exited += InstallProc_Exited;
                            // InInstalling is set before Start so the event handlers skip their
                            // own work during an install; it is cleared in the catch below and in
                            // InstallProc_Exited.
                            versionTask.InInstalling = true; 
                            installProc.Start();
                        }
                        catch (Exception ex)
                        {
                            versionTask.InInstalling = false;
                            Log.Error("StartUpdate Process Exception Error:" + ex);
                            // This one HResult takes the restore path; any other start failure
                            // marks versionTask as having an error.
                            if (ex.HResult == -2147467259)//Win 7 及以下，Win XP 是-2147024865
                            {
                                //如果被移除，则恢复
                                if (!File.Exists(filename))
                                {
                                    if (Directory.Exists(temp))
                                        FileUtil.DelectDir(temp, false);
                                    downloadDirInfo.MoveTo(temp);
                                }
                            }
                            else 
                            {
                                Log.Info("启动升级包出错");
                                versionTask.HasError = true;                                
                            }
                            return;
                        }
                    }
                }
                else
                {
                    // With no installer file on disk, the package is marked not downloaded.
                    versionTask.HasDownloaded = false;
                }

            }
            catch (Exception ex)
            {
                Log.Error("StartUpdate:" + runas, ex);
                versionTask.InInstalling = false;
                Log.Info("升级包准备升级出错");
                versionTask.HasError = true;                
            }
        }

        /// <summary>
        /// 开始下载
        /// </summary>
        public virtual void StartDownLoad()
        {
            versionTask.StartDownLoad();
            // A result of -1 or lower means the current version is older; setting HasNewVersion
            // then stops the polling timer.
            if (BasicUtil.CompareToVersion(versionTask.CurrentVersion, UpdateVersion.Version) <= -1)
            {
                HasNewVersion = true;
            }
        }

        /// <summary>
        /// 通知消息弹出
        /// </summary>
        /// <param name="isLogoutWayOrClickWay">退出登录当前不考虑</param>
        public virtual void ShowNotyWindow(bool isLogoutWayOrClickWay = false, int handel = 0)
        {
            Log.Info("ShowNotyWindow");
            // Nothing is shown until a package has been downloaded.
            if (HasDownloaded )
            {
                // If the package file exists, both a local window and the pipe peer's window are
                // shown; otherwise only the version is sent over the pipe again.
                if (File.Exists(UpdateVersion.FullName))
                {
                    // Copies the About window's placement onto the update window; other values
                    // leave the current setting as it is.
                    switch (Constants.AboutWindowStartLocation)
                    {
                        case AboutWindowStartLocation.LocationInScreen:
                            Constant.Constants.StartUpdateWindowStartLocation = UpdateWindowStartLocation.LocationInScreen;
                            break;
                        case AboutWindowStartLocation.CenterParent:
                            Constant.Constants.StartUpdateWindowStartLocation = UpdateWindowStartLocation.CenterParent;
                            break;
                    }
                    ShowUpdateWindow(isLogoutWayOrClickWay, handel);
                    PipeInterfaces.Instances().ShowUpdateWindow(
                      null,
                      Constants.StartUpdateWindowStartLocation,
                      0);
                }
                else
                {
                    PipeInterfaces.Instances().CheckVersion(ShowNewVersion, null);
                }
            }                    
        }

        /// <summary>
        /// 关于界面弹出
        /// </summary>
        public virtual void ShowAboutWindow(int handle = 0)
        {
            AboutWindowd.Show(OwnerWindow, versionTask, handle);
        }
        #endregion
        /// <summary>
        /// Saves version, path and forced flag into GlobalConfig for the next start, but only when
        /// the package file exists, then sets HasNewVersion, which stops polling.
        /// </summary>
        private void writeNeedUpdate(AppVersion version)
        {
            if (version == null)
            {
                Log.Error("writeNeedUpdate : version is null ");
                return;
            }
            if (File.Exists(version.FullName))
            {
                GlobalConfig.IsNeedUpdateVersion = version.Version;
                GlobalConfig.IsNeedUpdatePath = version.FullName;
                GlobalConfig.IsNeedUpdate = version.IsNeedUpdate;
                this.Log.InfoFormat("WriteNeedUpdate Version is {0} ,Path is {1},IsNeedUpdate is {2}", version.Version, version.FullName, version.IsNeedUpdate);
                HasNewVersion = true;
            }
            else
            {
                Log.Error("VersionCheckTaskInfo :强制升级的文件不存在 :" + version.FullName);
            }
        }

        /// <summary>
        /// Sends the version over the pipe, shows the upgrade window unless in screen mode, and
        /// saves the forced-update data when the version demands it.
        /// </summary>
        private void notAutoAndCanNotUpdate(AppVersion version, int handle = 0)
        {
            //如果 版本更新工具被杀死 此时，需要再次弹出升级通知
            PipeInterfaces.Instances().CheckVersion(ShowNewVersion, null);
            Log.Info("VersionCheckTaskInfo: 发送版本信息给VelriVan  " + version.Version);
            if (GlobalConfig.IsScreen == false) //PC或者电子班牌
            {
                Log.Info("VersionCheckTaskInfo : PC模式 弹出提示");
                Constant.Constants.StartUpdateWindowStartLocation = UpdateWindowStartLocation.LocationInScreen;
                UpgradeWindow.Show(OwnerWindow, version, handle);
            }
            if (version.IsNeedUpdate)
            {
                Log.Info("VersionCheckTaskInfo: 需要强制升级  写入配置文件，下次开启软件的时候升级");
                writeNeedUpdate(version);
            }
        }

        /// <summary>
        /// 弹出升级弹框 静默升级
        /// </summary>
        /// <param name="isLogoutWayOrClickWay"></param>
        /// <param name="handle"></param>
        private void ShowUpdateWindow(bool isLogoutWayOrClickWay = false,int handle =0)
        {
            // A user- or logout-triggered call always shows the window and skips the silent path.
            if (isLogoutWayOrClickWay)
            {
                Log.Info("VersionCheckTaskInfo:  isLogoutWayOrClickWay = true ,弹出更新窗口");
                UpgradeWindow.Show(OwnerWindow, UpdateVersion, handle);
                return;
            }
            // Only an exact -1, meaning the current version is older, triggers a silent install
            // here.
            if (BasicUtil.CompareToVersion(versionTask.CurrentVersion, UpdateVersion.Version) == -1)
            {
                Log.Info("大屏、PC 模式关闭自动更新 可静默直接静默");
                StartUpdate(isSlideInstall: true);
                return;
            }
            Constants.NewVersion = UpdateVersion.Version;
            // With auto update off, the user is prompted. With it on, the update is saved for the
            // next start and a window is also shown outside screen mode.
            if (!GlobalConfig.IsAutoUpdate)
            {
                notAutoAndCanNotUpdate(UpdateVersion, handle);
            }
            else
            {
                Log.Info("VersionCheckTaskInfo: 自动更新开启，无法静默升级，  写入配置文件，下次开启软件的时候升级");
                writeNeedUpdate(UpdateVersion);
                if (GlobalConfig.IsScreen == false) //PC 或者电子班牌
                {
                    Constants.StartUpdateWindowStartLocation = UpdateWindowStartLocation.LocationInScreen;
                    UpgradeWindow.Show(OwnerWindow, UpdateVersion, handle);

                }
            }
        }

        private string GetLastedTorlaTraVersion()
        {
            string attr = Path.Combine(Path.GetDirectoryName(Constants.InstallMateLuncherDirectory), "TorlaTra.exe");
            if (!File.Exists(attr))
            {
                attr = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "TorlaTra.exe");
            }

            if (!File.Exists(attr))
            {
                return Constants.ProductVersion;
            }
            FileVersionInfo fi = FileVersionInfo.GetVersionInfo(attr);
            return $"{fi.FileMajorPart}.{fi.FileMinorPart}.{fi.FileBuildPart}.{fi.FilePrivatePart}";
        }
        /// <summary>
        /// 升级包安装完成
        /// 该事件不一定会触发， RG升级程序有可能因某种原因而无法启动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InstallProc_Exited(object sender, EventArgs e)
        {
            try
            {
                versionTask.InInstalling = false;
                string installedVersion = GetLastedTorlaTraVersion();
                Log.Info("TorlaTra.exe Version: " + installedVersion);
                if (string.IsNullOrEmpty(installedVersion))
                {
                    Log.Info("TorlaTra.exe 版本号获取失败");
                    return;
                }

                // An installed version lower than the update version means the install did not
                // take, so the restart flag and the re-check are skipped.
                if (BasicUtil.CompareToVersion(installedVersion, UpdateVersion.Version) <= -1)
                {
                    Log.Info("检测到程序未升级成功，或升级后有最新版本");
                    return;
                }
                Log.Info("检测到程序升级成功，已升级版本号：" + installedVersion);

                // Records the installed version, derives the restart flag from it, and then checks
                // again for any newer version.
                versionTask.InstalledVersion = installedVersion;
                versionTask.IsRestartSoftware = versionTask.CheckInstalledVersionUpUpdateVersion();

                versionTask.CheckVersion();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                // Runs even after the early returns, so versionTask's downloaded flag always
                // reflects whether the package file is still on disk.
                string destFileName = versionTask.GetUpdateVersionFullPath();
                versionTask.HasDownloaded = File.Exists(destFileName);
            }
        }

        /// <summary>
        /// 已下载成功
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void VersionTaskDownCompletedEvent(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // Cleared first so the flag is reset even if a later step throws.
                InDownLoading = false;
                if (e.Cancelled)
                {
                    // On cancel, both flags are reset; setting HasNewVersion to false restarts the
                    // ten-minute polling.
                    HasDownloaded = false;
                    HasNewVersion = false;
                    Log.Info("VersionTaskDownCompletedEvent", e.Error);
                }
                else
                {
                    HasDownloaded = true;
                    if (UpdateVersion != null)
                    {
                        //có phiên bản mới
                        UpdateVersion.FullName = sender?.ToString() ?? "";
                        Log.Info("VersionTaskDownCompletedEvent :  " + UpdateVersion.FullName);
                        // If the installed version already covers the update, the flow stops and
                        // waits for a restart.
                        versionTask.IsRestartSoftware = versionTask.CheckInstalledVersionUpUpdateVersion();
                        if (versionTask.IsRestartSoftware)
                        {

                            Log.Info("VersionTaskDownCompletedEvent 已安装新版：" + versionTask.InstalledVersion);
                            return;
                        }
                        HasDownloaded = true;
                        PipeInterfaces.Instances().CheckVersion(ShowNewVersion, null);
                        // No window or install is started while an installer is running.
                        if (versionTask.InInstalling)
                        {
                            Log.Info("VersionTaskDownCompletedEvent 正在安装新版本");
                            return;
                        }

                        // Below the minimum version this step is skipped; otherwise an open About
                        // or upgrade window gets the notification path.
                        if (!versionTask.IsMinUpdateVersion)
                        {
                            if (AboutWindowd.GetWindowIsVisible() || UpgradeWindow.GetWindowIsVisible())
                            {
                                //登录退出当前不考虑
                                ShowNotyWindow(true);
                                return;
                            }
                        }
                        // Same rule as ShowUpdateWindow: an older current version installs
                        // silently, and any other result goes to the window logic.
                        if (BasicUtil.CompareToVersion(versionTask.CurrentVersion, UpdateVersion.Version) == -1)
                        {
                            StartUpdate(isSlideInstall: true);
                            return;
                        }
                        ShowUpdateWindow();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// 获取成功
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void VersionTaskGetVersionEvent(object sender, EventArgs e)
        {
            // Nothing signals this event, so the wait always lasts the full second before the
            // state is updated.
            if (AboutWindowd.GetWindowIsVisible())
            {
                AutoResetEvent wait = new AutoResetEvent(false);
                wait.WaitOne(1000);
                wait.Dispose();
            }
            // Assigning these runs the setters' side effects, such as stopping or starting the
            // polling timer.
            HasNewVersion = versionTask.HasNewVersion;
            HasDownloaded = versionTask.HasDownloaded;
            if (HasNewVersion)
            {
                PipeInterfaces.Instances().CheckVersion(ShowNewVersion, null);
            }
            // During an install, no download or window is started.
            if (versionTask.InInstalling)
            {
                Log.Info("InInstalling Return");
                return;
            }
            versionTask.IsRestartSoftware = versionTask.CheckInstalledVersionUpUpdateVersion();
            if (versionTask.IsRestartSoftware)
            {

                Log.Info("已安装新版，等待重启：" + versionTask.InstalledVersion);
                return;
            }

            // A downloaded package goes to the window or install logic; otherwise the download
            // starts now.
            if (HasDownloaded)
            {
                if (!versionTask.IsMinUpdateVersion)
                {
                    if (AboutWindowd.GetWindowIsVisible() || UpgradeWindow.GetWindowIsVisible())
                    {
                        //登录退出当前不考虑
                        ShowNotyWindow(true);
                        return;
                    }
                }
                ShowUpdateWindow();
            }
            else
            {
                StartDownLoad();
            }
        }

        /// <summary>
        /// 获取失败
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void VersionTaskGetVersionFailEvent(object sender, EventArgs e)
        {
            //如果关于界面处于显示状态
            if (AboutWindowd.GetWindowIsVisible())
            {
                // Nothing signals this event, so the wait always lasts one second.
                AutoResetEvent wait = new AutoResetEvent(false);
                wait.WaitOne(1000);
                wait.Dispose();
            }
            // Setting false starts the polling timer, so a failed check is retried after ten
            // minutes.
            HasNewVersion = false;
        }
    }
}
