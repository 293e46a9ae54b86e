using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Ink;

namespace Com.Zenvelin.Constant
{
    /// <summary>
    /// 全局常量：文件夹与文件、服务地址、版本、运行状态。
    /// 程序目录下 Config\config.ini 的 DataFolder 指定数据目录；服务地址、端口与环境取自数据目录
    /// Config\iibMate.ini 的 Default 节(IsTest、BaseService、MqHostPort、AuthBaseUrl、AIServiceAddress、HandwritingAddress、HelpUrl)
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// 在线下载的资源类型
        /// </summary>
        public enum OnlineDownloadTypes
        {
            NONE = 0,
            None = NONE,
            All,
            CEFSHARP,       //浏览器内核
            CefSharp = CEFSHARP,
            ClassInCourse,  //课中工具
            Cscenter,       //客服中心
            Math,           //数学公式
            MathBoard,      //数学画板
            Mathboard = MathBoard,
            OnlineDownLoad, //课件在线资源
            Stamp,          //印章
            WEBPAGE,        //网页
            语文 = CEFSHARP, //主程序(046)收到它下载完成时检查并初始化浏览器内核
        }

        /// <summary>
        /// 在线下载的步骤；同一步骤的各个名称取同一个值，进程间按值传递
        /// </summary>
        public enum OnlineDownloadSteps
        {
            None = 0,
            Default = None,
            ONLINE_DOWNLOAD_START,
            Run = ONLINE_DOWNLOAD_START,
            ONLINE_DOWNLOAD_DOWNLOADING,
            Download = ONLINE_DOWNLOAD_DOWNLOADING,
            download_progress = ONLINE_DOWNLOAD_DOWNLOADING,
            ONLINE_DOWNLOAD_INSTALLING,
            UnZip = ONLINE_DOWNLOAD_INSTALLING,
            unzipping = ONLINE_DOWNLOAD_INSTALLING,
            ONLINE_DOWNLOAD_COMPLETED,
            Success = ONLINE_DOWNLOAD_COMPLETED,
            CompleteSuccess = ONLINE_DOWNLOAD_COMPLETED,
            ONLINE_DOWNLOAD_ERROR,
            Fail = ONLINE_DOWNLOAD_ERROR,
            Failed = ONLINE_DOWNLOAD_ERROR,
            fail_download = ONLINE_DOWNLOAD_ERROR,
            ONLINE_DOWNLOAD_INIT_ERROR,     //初始化失败(网络异常)
            CONNECT_SERVER_FAILURE = ONLINE_DOWNLOAD_INIT_ERROR,
            LOAD_BROWSER_FAILURE,
            Cancel,
            Timeout,
            全部下载完成 = ONLINE_DOWNLOAD_COMPLETED,
            下载失败 = ONLINE_DOWNLOAD_ERROR,
        }

        /// <summary>
        /// 登录程序页面
        /// </summary>
        public enum PageControlType
        {
            LOGIN,
            LOGOUT,
        }

        private const string ConfigFileName = "iibMate.ini";

        /// <summary>
        /// iibMate.ini 与各模块配置共用的节
        /// </summary>
        public const string SectionName = "Default";

        /// <summary>
        /// 画笔设置的配置键前缀
        /// </summary>
        public const string SavePenMode = "SavePenMode";

        /// <summary>
        /// 古诗播放音量的配置键
        /// </summary>
        public const string SavePoetryVoluemMode = "SavePoetryVoluemMode";

        /// <summary>
        /// 下载占位文件名
        /// </summary>
        public const string DownTempFileName = "down.utmp";

        /// <summary>
        /// 手势方向判定时离水平/竖直方向允许的角度
        /// </summary>
        public const double GestureXLimits = 30;

        static Constants()
        {
            LocalFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
            Dictionary<string, string> local = FileUtil.GetSysIni(Path.Combine(LocalFolder, "Config", "config.ini"), SectionName);
            BaseFolder = local.TryGetValue("DataFolder", out string dataFolder) && !string.IsNullOrWhiteSpace(dataFolder)
                ? dataFolder
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zenvelin");
            // Read straight from the file: GlobalConfig's own initialisation reads Constants first.
            settings = FileUtil.GetSysIni(Path.Combine(ConfigFolder, ConfigFileName), SectionName);
            EnvirType = int.TryParse(GetSetting("IsTest"), out int envirType) ? envirType : 0;
            BaseService = GetSetting("BaseService") ?? (IsTest ? "test-service.example" : "service.example");
            MqHostPort = int.TryParse(GetSetting("MqHostPort"), out int port) ? port : 1884;
        }

        private static readonly Dictionary<string, string> settings;

        private static string GetSetting(string key)
        {
            return settings.TryGetValue(key, out string value) && !string.IsNullOrWhiteSpace(value) ? value : null;
        }

        #region 文件夹与文件
        /// <summary>
        /// 程序目录
        /// </summary>
        public static string LocalFolder { get; }

        /// <summary>
        /// 数据目录
        /// </summary>
        public static string BaseFolder { get; }

        public static string ConfigFolder => Path.Combine(BaseFolder, "Config");

        public static string LogFolder => Path.Combine(BaseFolder, "Log");

        /// <summary>
        /// 临时文件夹，以分隔符结尾
        /// </summary>
        public static string TempFolder => Path.Combine(BaseFolder, "Temp") + Path.DirectorySeparatorChar;

        /// <summary>
        /// 下载文件夹，以分隔符结尾
        /// </summary>
        public static string DownloadFolder => Path.Combine(BaseFolder, "Download") + Path.DirectorySeparatorChar;

        public static string CacheFolder => Path.Combine(BaseFolder, "Cache");

        public static string ThumbsFolder => Path.Combine(BaseFolder, "Thumbs");

        public static string NativeThumbsFolder => Path.Combine(BaseFolder, "NativeThumbs");

        public static string UpdateFolder => Path.Combine(BaseFolder, "Update");

        public static string TcpTempFileDirPath => Path.Combine(BaseFolder, "TcpTemp");

        public static string ShowcaseDirPath => Path.Combine(BaseFolder, "Showcase");

        /// <summary>
        /// 展台拍照保存的文件夹
        /// </summary>
        public static string ShowcasePhotoPathforUser => Path.Combine(ShowcaseDirPath, "Photo");

        /// <summary>
        /// 展台上次关闭时的页面内容
        /// </summary>
        public static string FileConentRecord => Path.Combine(ShowcaseDirPath, "FileContent.json");

        /// <summary>
        /// 展台上次关闭时的参数
        /// </summary>
        public static string ParameterRecord => Path.Combine(ShowcaseDirPath, "LastParams.json");

        public static string PoetryResources => Path.Combine(BaseFolder, "PoetryResources");

        /// <summary>
        /// 在线下载的浏览器内核目录
        /// </summary>
        public static string CefsharpPath => Path.Combine(BaseFolder, "CefSharp");

        private static string OnlineDownloadFolder => Path.Combine(BaseFolder, "OnlineDownload");

        public static string DatabaseFile => Path.Combine(BaseFolder, "Database", "iibMate.db");

        public static string HanziDbFile => Path.Combine(LocalFolder, "hanzi.db");

        public static string ECDictDbFile => Path.Combine(LocalFolder, "ecdict.db");

        public static string MateAddinFile => Path.Combine(LocalFolder, "MateAddin.exe");

        /// <summary>
        /// 我的资源文件夹
        /// </summary>
        public static string GetMyResourceFolder()
        {
            return Path.Combine(BaseFolder, "MyResource");
        }

        /// <summary>
        /// 用户的资源文件夹
        /// </summary>
        public static string GetMyResourceFolder(long userId)
        {
            return Path.Combine(GetMyResourceFolder(), userId.ToString());
        }

        /// <summary>
        /// 安装程序登记的安装目录(HKLM\SOFTWARE\VelriVan InstPath，32位视图)
        /// </summary>
        public static string InstallMateLuncherDirectory
        {
            get
            {
                try
                {
                    return RegistryKeyUtil.GetItemValue(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\VelriVan", "InstPath");
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error("InstallMateLuncherDirectory", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// 安装目录下版本号最高的版本文件夹；版本文件夹与程序目录同级，没有返回null
        /// </summary>
        public static string LatestInstallDirectory
        {
            get
            {
                DirectoryInfo root = Directory.GetParent(LocalFolder);
                if (root == null || !root.Exists)
                {
                    return null;
                }
                string latest = null;
                foreach (DirectoryInfo dir in root.GetDirectories())
                {
                    if (System.Version.TryParse(dir.Name.TrimStart('V', 'v'), out _)
                        && (latest == null || BasicUtil.CompareToVersion(dir.Name, Path.GetFileName(latest)) > 0))
                    {
                        latest = dir.FullName;
                    }
                }
                return latest;
            }
        }
        #endregion

        #region 服务地址
        /// <summary>
        /// 0 正式环境，1 测试环境(iibMate.ini 的 IsTest)
        /// </summary>
        public static int EnvirType { get; }

        public static bool IsTest => EnvirType == 1;

        /// <summary>
        /// 服务主机(也是MQTT服务器)，登录后由服务端下发
        /// </summary>
        public static string BaseService { get; set; }

        /// <summary>
        /// MQTT端口，登录后由服务端下发
        /// </summary>
        public static int MqHostPort { get; set; }

        public static string BaseUrl => "https://" + BaseService;

        public static string AuthBaseUrl => GetSetting("AuthBaseUrl") ?? BaseUrl;

        public static string AIServiceAddress => GetSetting("AIServiceAddress") ?? BaseUrl;

        /// <summary>
        /// 手写识别服务地址(iibMate.ini 的 HandwritingAddress)，未设置时为null，由调用方用自己的地址
        /// </summary>
        public static string HandwritingAddress => GetSetting("HandwritingAddress");

        public static string HelpUrl => GetSetting("HelpUrl") ?? BaseUrl + "/help";
        #endregion

        #region 版本
        /// <summary>
        /// 当前程序版本，如 2.1.0
        /// </summary>
        public static string ProductVersion
        {
            get
            {
                System.Version version = (System.Reflection.Assembly.GetEntryAssembly() ?? typeof(Constants).Assembly).GetName().Version;
                return version.ToString(3);
            }
        }

        public static string Version => ProductVersion;

        public static string ShowVersion => "V" + ProductVersion;

        public static string ShowProductVersion => "V" + ProductVersion;

        /// <summary>
        /// 服务端最新版本
        /// </summary>
        public static string NewVersion { get; set; }
        #endregion

        #region 运行状态
        public static PlatformInfo PlatformInfo => platformInfo.Value;

        private static readonly Lazy<PlatformInfo> platformInfo = new Lazy<PlatformInfo>(() =>
        {
            PlatformInfo info = new PlatformInfo();
            try
            {
                info.UUID = QueryUtil.QueryWMI(QueryUtil.Win32_ComputerSystemProduct).FirstOrDefault()?["UUID"]?.ToString();
                NetAdapterUtil.GetAllNetAdapter();
                info.MacAddress = NetAdapterUtil.GetValidNetAdapter().FirstOrDefault()?.MACAddress;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("PlatformInfo", ex);
            }
            return info;
        });

        /// <summary>
        /// 管道客户端默认名称：进程名
        /// </summary>
        public static string ClientName => System.Diagnostics.Process.GetCurrentProcess().ProcessName;

        /// <summary>
        /// .pptx 默认用微软Office打开为true，WPS为false，未知为null
        /// </summary>
        public static bool? IsMicrosoftOpenPPT => isMicrosoftOpenPPT.Value;

        private static readonly Lazy<bool?> isMicrosoftOpenPPT = new Lazy<bool?>(() => PPTUtil.IsDefaultOfficeToOpenPPT("default.pptx"));

        public static bool IsTouchable { get; set; }
        public static bool IsPPT { get; set; }
        public static bool IsAltimeter { get; set; }
        public static bool IsPen { get; set; }
        public static bool IsBoardOpend { get; set; }
        public static bool IsCheckNUIDialog { get; set; }
        public static bool IsShowAndHideWindow { get; set; }
        public static bool IsScreenLogoutMode { get; set; }
        public static bool? IsCloudEmpty { get; set; }
        public static string UserID { get; set; }

        public static bool IsSplitView { get; set; }
        public static bool IsSplitInEraser1 { get; set; }
        public static bool IsSplitInEraser2 { get; set; }
        // Stored as object: a static field typed with a PresentationCore class would load WPF as
        // soon as Constants is first touched, also in processes without WPF.
        private static object splitControl1;
        private static object splitControl2;
        public static UIElement SplitControl1 { get => splitControl1 as UIElement; set => splitControl1 = value; }
        public static UIElement SplitControl2 { get => splitControl2 as UIElement; set => splitControl2 = value; }
        public static Rect SplitViewRect1 { get; set; }
        public static Rect SplitViewRect2 { get; set; }

        public static AboutWindowStartLocation AboutWindowStartLocation { get; set; } = AboutWindowStartLocation.Default;
        public static UpdateWindowStartLocation StartUpdateWindowStartLocation { get; set; } = UpdateWindowStartLocation.Center;

        /// <summary>
        /// 白板识别的手势
        /// </summary>
        public static List<ApplicationGesture> GestureEnableList => new List<ApplicationGesture>
        {
            ApplicationGesture.Left, ApplicationGesture.Right, ApplicationGesture.Up, ApplicationGesture.Down,
        };

        /// <summary>
        /// 关联打开方式的扩展名与ProgId
        /// </summary>
        public static readonly Dictionary<string, string> ExtensionProgIds = new Dictionary<string, string>
        {
            { ".doc", "VelriVan.doc" }, { ".docx", "VelriVan.docx" }, { ".pdf", "VelriVan.pdf" },
        };

        /// <summary>
        /// 可上传到云盘的扩展名
        /// </summary>
        public static readonly List<string> AllowUpFileExtension = new List<string>
        {
            ".ppt", ".pptx", ".doc", ".docx", ".xls", ".xlsx", ".pdf", ".jpg", ".jpeg", ".png", ".bmp", ".mp3", ".mp4", ".txt",
        };

        /// <summary>
        /// 本地资源可打开的扩展名
        /// </summary>
        public static readonly List<string> AllowNativeFileExtension = AllowUpFileExtension;
        #endregion

        /// <summary>
        /// 写入iibMate.ini
        /// </summary>
        public static void UpdateConfig(string key, string value)
        {
            GlobalConfig.UpdateConfig(key, value);
        }

        /// <summary>
        /// 在线下载的资源是否已在本地可用
        /// </summary>
        public static bool CheckOnlineDownloadDataIsCanUse(OnlineDownloadTypes type)
        {
            switch (type)
            {
                case OnlineDownloadTypes.NONE:
                case OnlineDownloadTypes.All:
                    return false;
                case OnlineDownloadTypes.CEFSHARP:
                    return File.Exists(Path.Combine(CefsharpPath, "CefSharp.dll"));
                default:
                    string folder = Path.Combine(OnlineDownloadFolder, ((int)type).ToString());
                    return Directory.Exists(folder) && Directory.EnumerateFileSystemEntries(folder).Any();
            }
        }

        /// <summary>
        /// 资源是否需要下载
        /// </summary>
        public static bool CheckDataIsNeedDownload(OnlineDownloadTypes type)
        {
            return !CheckOnlineDownloadDataIsCanUse(type);
        }
    }
}
