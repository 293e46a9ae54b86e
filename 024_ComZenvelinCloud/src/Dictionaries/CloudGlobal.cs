/*
 * Shared state for the cloud file views, reached through the lazily created Instance: lists of
 * file models, network, pen and board flags, the token, the main window and a static key-value
 * store. Constructing it registers NegChangedHandle for network-change events and starts a
 * background loop. Each time Constants.IsCheckNUIDialog is set, that loop looks for a PowerPoint
 * or Office prompt window and brings it to the front. A network change updates IsNetError and
 * marks each file in CloudFileModels that is in a transfer state. Every list property creates an
 * empty list on first read, so its getter does not return null.
 */
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.SQLite.Bll;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Com.Zenvelin.Constant;
using System;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Cloud.Windows;
using System.Threading.Tasks;
using System.Threading;

namespace Com.Zenvelin.Cloud.Dictionaries
{
    /// <summary>
    /// 文件数据模型
    /// </summary>
    public class CloudGlobal : NotifyObject
    {
        #region Properties

        private static CloudGlobal instance;
        /// <summary>
        /// 单例实例
        /// </summary>
        public static CloudGlobal Instance
        {
            get
            {
                // The first read runs the constructor, so it subscribes to network events and
                // starts the watching loop; later reads return that same object. A CloudGlobal
                // made with new instead gets its own subscription and its own loop.
                if (instance == null)
                {
                    instance = new CloudGlobal();
                }
                return instance;
            }
        }
        private static BLLCloudFile bll;
        /// <summary>
        /// 云校本地数据库操作对象
        /// </summary>
        public static BLLCloudFile Bll
        {
            // Created with the argument true on first read and shared from then on; being static,
            // it exists apart from any CloudGlobal object.
            get
            {
                if (bll == null)
                {
                    bll = new BLLCloudFile(true);
                }

                return bll;
            }
        }

        private static Com.Zenvelin.DataModel.UserModel cloudUserModel;

        /// <summary>
        /// Never null to callers: until a model is stored, or after null is stored, this returns
        /// UserModel.Empty.
        /// </summary>
        public static Com.Zenvelin.DataModel.UserModel CloudUserModel
        {
            get
            {
                if (cloudUserModel == null)
                {
                    return Com.Zenvelin.DataModel.UserModel.Empty;
                }
                else
                {
                    return cloudUserModel;
                }
            }
            set
            {
                cloudUserModel = value;
            }
        }
        /// <summary>
        /// 列表文件模型——为了记录上次的滚动条位置，一直保留着
        /// </summary>
        private CloudFileCollection cloudFileModels;

        /// <summary>
        /// 列表文件模型——为了记录上次的滚动条位置，一直保留着
        /// </summary>
        public CloudFileCollection CloudFileModels
        {
            get
            {
                if (cloudFileModels == null)
                {
                    cloudFileModels = new CloudFileCollection();
                }
                return cloudFileModels;
            }
            // Setting null is allowed; the next read then creates a new empty collection. Unlike
            // ShowFileModels, this setter raises no PropertyChanged, and neither do those of
            // AllModels, UploadListModels and NoUpListModels.
            set
            {
                if (cloudFileModels != value)
                {
                    cloudFileModels = value;
                }
            }
        }
        /// <summary>
        /// 显示文件模型
        /// </summary>
        private CloudFileCollection showFileModels;

        /// <summary>
        /// 显示文件模型
        /// </summary>
        public CloudFileCollection ShowFileModels
        {
            get
            {
                if (showFileModels == null)
                {
                    showFileModels = new CloudFileCollection();
                }
                return showFileModels;
            }
            // Raises PropertyChanged on every set, even when the same collection is assigned
            // again, so bindings re-read it.
            set
            {
                if (showFileModels != value)
                {
                    showFileModels = value;
                }
                RaisePropertyChanged("ShowFileModels");
            }
        }

        /// <summary>
        /// 列表文件模型——为了记录上次的滚动条位置，一直保留着
        /// </summary>
        private CloudFileCollection allModels;

        /// <summary>
        /// 列表文件模型——为了记录上次的滚动条位置，一直保留着
        /// </summary>
        public CloudFileCollection AllModels
        {
            get
            {
                if (allModels == null)
                {
                    allModels = new CloudFileCollection();
                }
                return allModels;
            }
            set
            {
                if (allModels != value)
                {
                    allModels = value;
                }
            }
        }

        private List<CloudFileModel> uploadListModels;
        /// <summary>
        /// 上次列表文件模型
        /// </summary>
        public List<CloudFileModel> UploadListModels
        {
            get
            {
                if (uploadListModels == null)
                {
                    uploadListModels = new List<CloudFileModel>();
                }
                return uploadListModels;
            }
            set
            {
                if (uploadListModels != value)
                {
                    uploadListModels = value;
                }
            }
        }

        private CloudFileCollection folderListModels;
        /// <summary>
        /// 当前目录文件夹列表文件模型
        /// </summary>
        public CloudFileCollection FolderListModels
        {
            get
            {
                if (folderListModels == null)
                {
                    folderListModels = new CloudFileCollection();
                }
                return folderListModels;
            }
            // As with ShowFileModels, PropertyChanged fires on each set, changed or not.
            set
            {
                if (folderListModels != value)
                {
                    folderListModels = value;
                }
                RaisePropertyChanged("FolderListModels");
            }
        }

        /// <summary>
        /// 当前待传列表文件模型———当没有网络的时候把文件存放在这里
        /// </summary>
        private List<CloudFileModel> noUpListModels;

        /// <summary>
        /// 当前待传列表文件模型———当没有网络的时候把文件存放在这里
        /// </summary>
        public List<CloudFileModel> NoUpListModels
        {
            get
            {
                if (noUpListModels == null)
                {
                    noUpListModels = new List<CloudFileModel>();
                }
                return noUpListModels;
            }
            set
            {
                if (noUpListModels != value)
                {
                    noUpListModels = value;
                }
            }
        }
        private CloudFileModel currentFile;
        /// <summary>
        /// 当前正在使用的课件的数据模型
        /// </summary>
        public CloudFileModel CurrentFile
        {
            get { return currentFile; }
            // Notifies only when a different object is assigned; reassigning the same model raises
            // nothing.
            set
            {
                if (currentFile != value)
                {
                    currentFile = value;
                    RaisePropertyChanged("CurrentFile");
                }
            }
        }


        private bool isBoardOpen;

        public bool IsBoardOpen
        {
            get { return isBoardOpen; }
            // Raises PropertyChanged on every set, even when the value is unchanged; IsStylusOver
            // behaves the same way.
            set
            {
                isBoardOpen = value;
                RaisePropertyChanged("IsBoardOpen");
            }
        }

        /// <summary>
        /// Plain auto-property: changing it raises no PropertyChanged.
        /// </summary>
        public bool IsPPT { get; set; }

        private bool isNetError;
        /// <summary>
        /// 网络是否出问题
        /// </summary>
        public bool IsNetError
        {
            get { return isNetError; }
            // Written by NegChangedHandle on each network event; notifies only on an actual
            // change.
            set
            {
                if (isNetError != value)
                {
                    isNetError = value;
                    RaisePropertyChanged("IsNetError");
                }
            }
        }
        private string token;
        /// <summary>
        /// 云校
        /// </summary>
        public string Token
        {
            get
            {
                return token;
            }

            // Stored as given, with no notification; null and empty values are accepted.
            set
            {
                token = value;
            }
        }


        private Window mainWindow;

        public Window MainWindow
        {
            get { return mainWindow; }
            set { mainWindow = value; }
        }

        private bool isStylusOver;

        /// <summary>
        /// 鼠标离开桌面 - 笔迹扩展使用
        /// </summary>
        public bool IsStylusOver
        {
            get { return isStylusOver; }
            set
            {
                isStylusOver = value;
                RaisePropertyChanged("IsStylusOver");
            }
        }
        /// <summary>
        /// 客户端当前主屏幕相对 1920x1080 的缩放比例
        /// </summary>
        public System.Windows.Size MainScale
        {
            // Recomputed on each read from the primary screen size in WPF device-independent
            // units. Example: 1280x720 gives (0.667, 0.667); 2560x1080 gives (1.333, 1.0).
            get
            {
                return new System.Windows.Size(SystemParameters.PrimaryScreenWidth / 1920, SystemParameters.PrimaryScreenHeight / 1080);
            }
        }

        public bool IsPPTDownloadEventInited { get; set; }

        public bool IsDownloadEventInited { get; set; }

        public static bool IsInitSqlEnd { get; set; }


        private List<CloudFileModel> filesDownloading;

        public List<CloudFileModel> FilesDownloading
        {
            get
            {
                if (filesDownloading == null)
                {
                    filesDownloading = new List<CloudFileModel>();
                }
                return filesDownloading;
            }
            set
            {
                filesDownloading = value;
            }
        }

        public DateTime BeginScrollTime = DateTime.MinValue;

        private static Dictionary<string, object> curParams;
        /// <summary>
        /// Static, so all CloudGlobal objects and callers share one store, which SetParams and
        /// GetParams read and write.
        /// </summary>
        internal static Dictionary<string, object> CurParams
        {
            get
            {
                if (curParams == null)
                {
                    curParams = new Dictionary<string, object>();
                }
                return curParams;
            }
            set { curParams = value; }
        }

        #endregion Properties

        #region Event

        /// <summary>
        /// Never cancelled; the watcher loop polls until the token reports cancellation.
        /// </summary>
        public CancellationToken ShowWindowToken = new CancellationToken(false);

        /// <summary>
        /// 构造方法
        /// 1.订阅事件
        /// </summary>
        public CloudGlobal()
        {
            // Subscribes this object's NegChangedHandle to network-change events on the shared bus
            // before the watching loop starts.
            EventCore.EventBus.GetInstance().Register<Com.Zenvelin.Event.NetChangedEventData>(this.NegChangedHandle);
            // Returns at once: the loop runs on a thread-pool thread and, given ShowWindowToken,
            // does not stop while the process runs.
            ShowPPTMsgWindow(ShowWindowToken);
        }


        #endregion Event

        #region Methods

        /// <summary>
        /// Ignores event data that is not NetChangedEventData. On an error, a file is flagged only
        /// if its HasSync is DownLoad, UpLoad, UpLoading or DownLoading; other files, and every
        /// file once the error clears, get false. Example: IsError true gives true for an UpLoading
        /// file and false for a Normal one. Any exception is logged and swallowed.
        /// </summary>
        private void NegChangedHandle(object sender, EventCore.IEventData eventData)
        {
            try
            {
                Com.Zenvelin.Event.NetChangedEventData netChanged = eventData as Com.Zenvelin.Event.NetChangedEventData;
                if (netChanged != null)
                {
                    this.IsNetError = netChanged.IsError;
                    if (this.CloudFileModels != null)
                    {
                        this.CloudFileModels.ToList().ForEach(
                            f => f.IsNetError = (netChanged.IsError && (f.HasSync == ViewModels.HasSync.DownLoad || f.HasSync == HasSync.UpLoad || f.HasSync == HasSync.UpLoading || f.HasSync == HasSync.DownLoading))
                            );
                    }
                }


            }
            catch (Exception ex)
            {
                this.Log.Error("Cloud NegChangedHandle", ex);
            }
        }

        private Windows.WinCloudFileOpenBox openMsg;

        public Windows.WinCloudFileOpenBox OpenMsg
        {
            get
            {
                // Built on first read with a null argument; assigning null makes the next read
                // build a fresh one.
                if (openMsg == null)
                {
                    openMsg = new Windows.WinCloudFileOpenBox(null);
                }
                return openMsg;
            }
            set { openMsg = value; }
        }

        private List<long> cancleFiles;

        public List<long> CancleFiles
        {
            get
            {
                if (cancleFiles == null)
                {
                    cancleFiles = new List<long>();
                }

                return cancleFiles;
            }
            set
            {
                cancleFiles = value;
            }
        }


        /// <summary>
        /// A null, empty or whitespace key is ignored. A null value removes the key; any other
        /// value adds or replaces it. Example: SetParams("a", 1) then SetParams("a", null) leaves
        /// GetParams("a", 5) returning 5.
        /// </summary>
        public static void SetParams(string key, object value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            if (value == null)
            {
                CurParams.Remove(key);
            }
            else
            {
                CurParams[key] = value;
            }
        }

        /// <summary>
        /// Returns defaultValue for a blank or absent key; otherwise the stored object as it is,
        /// which callers must cast.
        /// </summary>
        public static object GetParams(string key, object defaultValue = null)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return defaultValue;
            }

            object ret = null;

            if (!CurParams.TryGetValue(key, out ret))
            {
                return defaultValue;
            }

            return ret;
        }

        /// <summary>
        /// Clears IsSelect on items of CloudFileModels only; ShowFileModels, AllModels and
        /// FolderListModels are not visited.
        /// </summary>
        public void ClearSelectModel()
        {
            foreach (var item in CloudFileModels)
            {
                if (item.IsSelect)
                {
                    item.IsSelect = false;
                }
            }
        }


        #endregion Methods


        /// <summary>
        /// Every 200 ms, while Constants.IsCheckNUIDialog is true, tries seven class and title
        /// pairs in the order written and stops at the first window found. That window is brought
        /// to the foreground and the flag is cleared, so at most one window is raised each time the
        /// flag is set. If none is found, the flag stays set and the search repeats.
        /// </summary>
        private void ShowPPTMsgWindow(CancellationToken token)
        {Task.Run(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    if (Constants.IsCheckNUIDialog)
                    {
                        IntPtr hwnd = WindowApi.FindWindow("NUIDialog",  "Microsoft PowerPoint Security Statement");
                        if (hwnd == IntPtr.Zero)
                        {
                            hwnd = WindowApi.FindWindow("NUIDialog",  "Microsoft Office Security Options");
                        }
                        if (hwnd == IntPtr.Zero)
                        {
                            hwnd = WindowApi.FindWindow("NUIDialog",  "Microsoft PowerPoint 安全声明");
                        }
                        if (hwnd ==IntPtr.Zero)
                        {
                            hwnd = WindowApi.FindWindow("NUIDialog",  "Microsoft Office 安全选项");
                        }
                        if (hwnd ==IntPtr.Zero)
                        {
                            hwnd = WindowApi.FindWindow("#32770", "Microsoft Office PowerPoint");
                        }
                        if (hwnd ==IntPtr.Zero)
                        {
                            hwnd = WindowApi.FindWindow("#32770", "Microsoft PowerPoint");
                        }
                        if (hwnd ==IntPtr.Zero)
                        {
                            hwnd = WindowApi.FindWindow("#32770", "警告");
                        }
                        if (hwnd != IntPtr.Zero)
                        {
                            Com.Zenvelin.Cloud.WindowApi.SetForegroundWindow(hwnd);
                            hwnd=  IntPtr.Zero;
                            Constants.IsCheckNUIDialog = false;
                        }
                    }
                    // Sleeps on every pass, flag set or not, so the idle loop checks the flag five
                    // times a second.
                    System.Threading.Thread.Sleep(200);
                }
            });
        }
    }
}
