/*
 * Tracks the main application's update cycle as bindable state. CheckVersion asks the web
 * interface for the latest AppVersion, and GetAppFileEnd decides whether that version is newer and
 * looks for an installer already on disk. StartDownLoad drives a DownLoadInterface, and the
 * completion handlers settle the flags and raise DownCompletedEvent. The flags HasNewVersion,
 * HasDownloaded, InDownLoading and InLoading are shared by these steps, and their setters also
 * notify OperaContent so the action text follows them. The loadInterface field is the running
 * download: StartDownLoad creates it, and completion, StopDownLoad or UnInit release it. A
 * successful check has to come before StartDownLoad, which does nothing until HasNewVersion is
 * true.
 */
using System;
using System.ComponentModel;
using System.IO;

using log4net;

using Com.Zenvelin.Constant;
using Com.Zenvelin.Event;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Login.WebInteraction;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;

namespace Com.Zenvelin.Login.Tasks.VersionTask
{
    public class BaseVersionTask : NotifyObject, IVersionTask
    {
        public bool IsInit => isInit;
        /// <summary>
        /// Returns whichever of the built-in product version and InstalledVersion is higher. When
        /// no installed version is recorded, or the installed one is not higher, the product
        /// version wins. For example, product 2.0.0 and installed 2.1.0 give 2.1.0.
        /// </summary>
        public string CurrentVersion
        {
            get
            {
                if (string.IsNullOrEmpty(InstalledVersion))
                {
                    return Constants.ProductVersion;
                }
                if (BasicUtil.CompareToVersion(Constants.ProductVersion, InstalledVersion) < 0)
                {
                    return InstalledVersion;
                }
                return Constants.ProductVersion;
            }
        }

        public double ProValue
        {
            get
            {
                return proValue;
            }
            set
            {
                proValue = value;
                RaisePropertyChanged("ProValue");
            }
        }

        public AppVersion UpdateVersion
        {
            get
            {
                return updateVersion;
            }
            set
            {
                updateVersion = value;
            }
        }

        /// <summary>
        /// Notifies only on a real change, and also refreshes OperaContent because the action text
        /// depends on this flag.
        /// </summary>
        public virtual bool HasNewVersion
        {
            get
            {
                return hasNewVersion;
            }
            set
            {
                if (hasNewVersion != value)
                {
                    hasNewVersion = value;
                    RaisePropertyChanged("HasNewVersion");
                    RaisePropertyChanged("OperaContent");
                }
            }
        }

        /// <summary>
        /// Reads as true only while a new version is also flagged, so clearing HasNewVersion hides
        /// a finished download without touching this field. Setting false always zeroes ProValue,
        /// even when the flag was already false.
        /// </summary>
        public bool HasDownloaded
        {
            get
            {
                return (hasDownloaded && HasNewVersion);
            }
            set
            {
                if (value == false)
                {
                    ProValue = 0;
                }
                if (hasDownloaded != value)
                {
                    hasDownloaded = value;
                    RaisePropertyChanged("HasDownloaded");
                    RaisePropertyChanged("OperaContent");
                }
            }
        }

        public bool InDownLoading
        {
            get
            {
                return isDownLoading;
            }
            set
            {
                isDownLoading = value;
                RaisePropertyChanged("InDownLoading");
                RaisePropertyChanged("OperaContent");
            }
        }

        /// <summary>
        /// Chooses the text by priority: downloaded or checking first, then a running download
        /// (offering cancel), then an available update with its version number, and otherwise the
        /// default text. UpdateVersion is dereferenced only in the new-version branch, and
        /// GetAppFileEnd sets HasNewVersion only when UpdateVersion is non-null.
        /// </summary>
        public string OperaContent
        {
            get
            {
                if (HasDownloaded)
                {
                    return SR.GetString("Login.Version.IsLoading");
                }
                if (InLoading)
                {
                    return SR.GetString("Login.Version.IsLoading");
                }
                if (InDownLoading)
                {
                    return SR.GetString("Cancel");
                }
                if (HasNewVersion)
                {
                    return (SR.GetString("Login.Version.CanUpdateTo") + " V" + UpdateVersion.Version);
                }
                return SR.GetString("Login.Version.IsLoading");
            }
        }

        /// <summary>
        /// Set while a version check is in flight; each assignment also notifies ShowOpearBtn.
        /// </summary>
        public bool InLoading
        {
            get
            {
                return inLoading;
            }
            set
            {
                inLoading = value;
                RaisePropertyChanged("InLoading");
                RaisePropertyChanged("OperaContent");
                RaisePropertyChanged("ShowOpearBtn");
            }
        }

        public bool HasError
        {
            get
            {
                return hasError;
            }
            set
            {
                hasError = value;
                RaisePropertyChanged("HasError");
            }
        }

        public bool InInstalling
        {
            get
            {
                return inInstalling;
            }
            set
            {
                if (inInstalling != value)
                {
                    inInstalling = value;
                    RaisePropertyChanged("InInstalling");
                }
            }
        }

        public bool IsRestartSoftware
        {
            get
            {
                return isRestartSoftware;
            }
            set
            {
                if(isRestartSoftware != value) {
                    isRestartSoftware = value;
                    RaisePropertyChanged("IsRestartSoftware");
                }
            }
        }

        /// <summary>
        /// False when no version is offered. Otherwise true when the offered version is above the
        /// product version or above CurrentVersion, and only a comparison result of exactly -1
        /// counts.
        /// </summary>
        public bool IsMinUpdateVersion
        {
            get
            {
                if (UpdateVersion == null) return false;
                if (BasicUtil.CompareToVersion(Constants.ProductVersion, UpdateVersion.Version) == -1)
                    return true;
                if (string.IsNullOrEmpty(CurrentVersion))
                    return false;
                if (BasicUtil.CompareToVersion(CurrentVersion, UpdateVersion.Version) == -1)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Assigned from outside. An empty value makes CurrentVersion fall back to the product
        /// version and makes CheckInstalledVersionUpUpdateVersion return false.
        /// </summary>
        public string InstalledVersion { get; set; }
        public GlobalProperty Global => GlobalProperty.Instance;

        private double proValue;
        protected AppVersion updateVersion;

        private bool isInit = false;

        /// <summary>
        /// The active download. CheckedDownLoadCompleted uses its presence to tell a transfer that
        /// is still running from a finished file on disk.
        /// </summary>
        private DownLoadInterface loadInterface;

        private bool hasNewVersion = false;
        private bool hasDownloaded = false;
        private bool isDownLoading = false;
        private bool inLoading = false;
        private bool hasError = false;

        private bool inInstalling = false;
        private bool isRestartSoftware = false;

        public event EventHandler<AsyncCompletedEventArgs> DownCompletedEvent;//按照升级计划下载完成后，发送该事件

        /// <summary>
        /// GetVersionEvent fires after a check finds a newer version, and GetVersionFailEvent fires
        /// when it does not.
        /// </summary>
        public event EventHandler GetVersionEvent;
        public event EventHandler GetVersionFailEvent;

        public BaseVersionTask()
        {
        }

        /// <summary>
        /// Only flips isInit, so repeated calls are ignored.
        /// </summary>
        public virtual void Init()
        {
            if (isInit)
            {
                return;
            }
            isInit = true;
        }

        /// <summary>
        /// Stops and drops any running download, but leaves its handlers attached and InDownLoading
        /// unchanged.
        /// </summary>
        public virtual void UnInit()
        {
            if (!isInit)
            {
                return;
            }
            isInit = false;

            if (loadInterface != null)
            {
                loadInterface.Stop();
                loadInterface = null;
            }
        }

        /// <summary>
        /// Ignored during a download so a check cannot reset flags under an active transfer. The
        /// flags are cleared before the request, and GetAppFileEnd handles the result as a
        /// continuation. The catch only sees exceptions raised while starting the request, not
        /// failures of the request itself.
        /// </summary>
        public virtual void CheckVersion()
        {
            if (InDownLoading) return;
            try
            {
                HasError = false;
                InLoading = true;
                HasNewVersion = false;
                HasDownloaded = false;
                Log.Info(String.Format("即将请求接口获取版本更新信息 appTrype = {0} , Version = {1}", AppType.MAIN, Constants.ProductVersion));
                WebInterfaces.Main.GetAppFilePage(AppType.MAIN.ToString(), Constants.ProductVersion).ContinueWith(GetAppFileEnd);
            }
            catch (Exception ex)
            {
                InLoading = false;
                Log.Error("CheckVersion", ex);
            }
        }

        #region START下载新的版本

        /// <summary>
        /// Returns early when nothing new is flagged or the file is already downloaded.
        /// </summary>
        public virtual void StartDownLoad()
        {
            if (!HasNewVersion)
            {
                Log.Debug("无最新版本：" + CurrentVersion);
                return;
            }

            if (HasDownloaded)
            {
                Log.Debug("最新版本已下载：" + updateVersion.Version);
                return;
            }

            // Uses one folder per version: for example, version 2.1.0 goes to
            // UpdateFolder\UpdateTemp\V2.1.0, the same folder that GetUpdateVersionFullPath looks
            // in.
            string folder = Path.Combine(Constants.UpdateFolder, string.Format(@"UpdateTemp\V{0}", updateVersion.Version));
            // Handlers are attached only when the loader is created, so repeated calls invoke
            // StartDown on the same loader instead of stacking handlers.
            if (loadInterface == null)
            {
                loadInterface = new DownLoadInterface(updateVersion.FileAddress, folder, updateVersion.Md5)
                {
                    UpVersion = updateVersion.Version
                };
                loadInterface.DownloadProgressChanged += DownloadProgressChanged;
                loadInterface.DownloadFileCompleted += DownloadFileCompleted;
            }

            loadInterface.StartDown();
            InDownLoading = true;
        }

        /// <summary>
        /// Copies the loader's percentage into ProValue, which notifies bindings.
        /// </summary>
        private void DownloadProgressChanged(object sender, MyProgressChangedEventArgs e)
        {
            this.ProValue = e.ProgressPercentage;
        }

        /// <summary>
        /// Hands a successful finish to DownLoadCompleted. A finish that is neither cancelled nor
        /// tagged SUCCESS ends here without calling DownLoadCompleted, so DownCompletedEvent is not
        /// raised for it.
        /// </summary>
        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (!e.Cancelled)
                {
                    if (e.UserState == null)
                    {
                        Log.Info("DownloadFileCompleted UserState Is Null");
                        return;
                    }
                    if ((CompleteStatus)e.UserState == CompleteStatus.SUCCESS)
                    {
                        DownLoadCompleted(sender, e);
                    }
                }
                else
                {
                    // A WebException while GlobalProperty reports the network as up is flagged as
                    // an error. With the network down, only the flags are reset.
                    if (e.Error is System.Net.WebException && !Global.IsNetError)
                    {
                        Log.Info("未断网，但是请求异常");
                        HasError = true;
                    }
                    // Clearing both flags makes OperaContent fall back, and StartDownLoad will not
                    // run again until a new check succeeds.
                    HasDownloaded = false;
                    HasNewVersion = false;
                    DownLoadCompleted(sender, e);
                }
            }
            catch (Exception ex)
            {
                Log.Error("DownloadFileCompleted", ex);
            }
            finally
            {
                // The loader is always detached, stopped and dropped here, so the next
                // StartDownLoad builds a fresh one.
                if (loadInterface != null)
                {
                    loadInterface.DownloadProgressChanged -= DownloadProgressChanged;
                    loadInterface.DownloadFileCompleted -= DownloadFileCompleted;
                    loadInterface.Stop();
                }
                loadInterface = null;
                InDownLoading = false;
            }
        }

        /// <summary>
        /// Runs as the continuation of CheckVersion's request, and a null Content means no update
        /// is offered. For example, CurrentVersion 2.0.0 and an offered 2.1.0 set HasNewVersion,
        /// then an earlier download is looked for before GetVersionEvent is raised. InLoading is
        /// cleared last so the text reflects the final flags.
        /// </summary>
        protected virtual void GetAppFileEnd(Task<ResultBase<AppVersion>> task)
        {
            updateVersion = task.Result.Content;
            if (updateVersion == null)
            {
                Log.Info("GetAppFileEnd and version is null");
            }
            else
            {
                Log.Info("GetAppFileEnd and version is " + updateVersion);
            }
            HasNewVersion = (updateVersion != null && BasicUtil.CompareToVersion(CurrentVersion, updateVersion.Version) < 0);
            // Set independently of HasNewVersion: true when the installed version already reaches
            // the offered one.
            IsRestartSoftware = CheckInstalledVersionUpUpdateVersion();
            if (HasNewVersion)
            {
                CheckedDownLoadCompleted();
                GetVersionEvent?.Invoke(this, System.EventArgs.Empty);
            }
            else
            {
                GetVersionFailEvent?.Invoke(this, System.EventArgs.Empty);
            }
            InLoading = false;
        }

        //检查是否有已下载的新版本
        public void CheckedDownLoadCompleted()
        {
            // A live loader means a transfer is still running. Removing each handler before adding
            // it keeps exactly one subscription of each.
            if (loadInterface != null)
            {
                loadInterface.DownloadProgressChanged -= DownloadProgressChanged;
                loadInterface.DownloadFileCompleted -= DownloadFileCompleted;
                loadInterface.DownloadProgressChanged += DownloadProgressChanged;
                loadInterface.DownloadFileCompleted += DownloadFileCompleted;
                InDownLoading = true;
            }
            else
            {
                // Otherwise a file at the expected path counts as downloaded and becomes
                // UpdateVersion.FullName, with no Md5 check made here.
                string updateFile = GetUpdateVersionFullPath();
                if (File.Exists(updateFile))
                {
                    updateVersion.FullName = updateFile;
                    HasDownloaded = true;
                }
                else
                {
                    HasDownloaded = false;
                }
            }
        }

        public string GetUpdateVersionFullPath()
        {
            string fromfolder = Path.Combine(Constants.UpdateFolder, string.Format(@"UpdateTemp\V{0}", UpdateVersion.Version));
            string fromfileName = string.Format(@"update_V{0}.{1}", updateVersion.Version, "exe");
            string filePath = Path.Combine(fromfolder, fromfileName);
            return filePath;
        }

        public string GetInstallVersionFullPath()
        {
            string fileFullName = UpdateVersion.FullName;

            DirectoryInfo info = new DirectoryInfo(Path.GetDirectoryName(fileFullName));
            string installPath = Path.Combine(info.Parent.FullName, "V0.0.0");
            string installedPath = Path.Combine(installPath, Path.GetFileName(fileFullName));

            // The move is skipped when the target file already exists or the source file is gone.
            // Any old V0.0.0 folder is removed first because DirectoryInfo.MoveTo fails when the
            // target directory exists.
            if (!File.Exists(installedPath) && File.Exists(fileFullName))
            {
                //尝试移动文件
                try
                {
                    if (Directory.Exists(installPath))
                    {
                        FileUtil.DelectDir(installPath, false);
                    }
                    info.MoveTo(installPath);
                }
                catch (Exception ex)
                {
                    Log.Error("MoveTo UpdateFolder Error: " + ex);
                    // If the move fails, the installer is used where it was downloaded.
                    installedPath = fileFullName;
                }
            }
            return installedPath;
        }

        /// <summary>
        /// True only when both versions are known and the installed one is equal or higher;
        /// installed 2.1.0 against an offered 2.1.0 gives true.
        /// </summary>
        public bool CheckInstalledVersionUpUpdateVersion()
        {
            if (string.IsNullOrEmpty(InstalledVersion)) return false;
            if (this.UpdateVersion == null) return false;
            return BasicUtil.CompareToVersion(InstalledVersion, this.UpdateVersion.Version) >= 0;
        }

        /// <summary>
        /// A cancelled result clears HasDownloaded. Otherwise the sender's string form is stored as
        /// the installer path, which is an empty string for a null sender. The finally block raises
        /// DownCompletedEvent in both cases, with the original sender and arguments.
        /// </summary>
        protected virtual void DownLoadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled)
                {
                    HasDownloaded = false;
                    Log.Error("DownLoadCompleted", e.Error);
                }
                else
                {
                    HasDownloaded = true;
                    if (updateVersion != null)
                    {
                        updateVersion.FullName = sender + "";
                        Log.Info("DownLoadCompleted :  " + UpdateVersion.FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("DownLoadCompleted", ex);
            }
            finally
            {
                InDownLoading = false;
                DownCompletedEvent?.Invoke(sender, e);
            }
        }
        #endregion
        #region 取消升级
        /// <summary>
        /// Stops and discards the loader without unsubscribing it, and clears the downloading flag
        /// and progress. HasDownloaded is left unchanged.
        /// </summary>
        public virtual void StopDownLoad()
        {
            if (loadInterface != null)
            {
                loadInterface.Stop();
                loadInterface = null;
            }
            InDownLoading = false;
            ProValue = 0;
        }
        #endregion
    }
}
