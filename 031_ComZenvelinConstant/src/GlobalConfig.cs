/*
 * Defines start-location, start-type, app-type and whiteboard-type enums, and GlobalConfig, a
 * static cache of the "Default" section of iibMate.ini in Constants.ConfigFolder. The first read
 * of the private Configs dictionary runs InitConfig. InitConfig loads the file through ReadConfig
 * and fills the cached fields, querying QueryDeviceTask when device keys are absent and saving
 * derived defaults. Each persisted setter updates its field and calls UpdateConfig, which rewrites
 * the whole file through WriteConfig. GetNewestConfigValue re-reads the file, GetConfigValue does
 * not, and CurParams holds objects that stay in memory.
 */
using Com.Zenvelin.Constant.Tasks;
using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Com.Zenvelin.Constant
{
    /// <summary>
    /// AboutWindow出场位置
    /// </summary>
    public enum AboutWindowStartLocation
    {
        /// <summary>
        /// Center and LowerRight take 0 and 1; Default and BottomRight below are aliases of them,
        /// not new values.
        /// </summary>
        Center,     //屏幕中央 默认
        LowerRight, //右下角
        Default = Center,
        BottomRight = LowerRight,
        /// <summary>
        /// Numbering resumes after the alias BottomRight (1), so LocationInScreen is 2 and the
        /// following members run 3 to 7 up to MainWindow; inserting a member above shifts every
        /// later value.
        /// </summary>
        LocationInScreen, //屏幕内指定位置
        CenterParent,     //父窗口中央
        Outside,          //白板外部打开
        WindowCenter,     //窗口中央
        WithInComputer,   //电脑模式窗口内
        MainWindow,       //主窗口打开
    }

    /// <summary>
    /// UpdateWindow出场位置
    /// </summary>
    public enum UpdateWindowStartLocation
    {
        /// <summary>
        /// Implicit values run from Center 0 to WindowCenter 7, and 右下角 is an alias of LowerRight
        /// (2).
        /// </summary>
        Center,     //屏幕中央
        LowerLeft,  //左下角
        LowerRight, //右下角
        LocationInScreen, //屏幕内指定位置
        CenterParent,     //父窗口中央
        MainWindow,       //主窗口打开
        WiThComputer,     //电脑模式窗口内
        WindowCenter,     //窗口中央
        右下角 = LowerRight,
        /// <summary>
        /// The explicit 8 and 9 follow directly after WindowCenter (7), so a new implicit member
        /// placed after WindowCenter would take 8 and share it with 右上角.
        /// </summary>
        右上角 = 8,
        不修改原坐标 = 9,
    }

    /// <summary>
    /// 启动类型
    /// </summary>
    public enum StartType
    {
        /// <summary>
        /// Values are explicit and 3 is skipped; casting an int that matches no member, such as 3,
        /// still yields a StartType that has no name.
        /// </summary>
        MainWindow = 0,         //主程序
        Altimeter = 1,          //计时器
        WhiteMate = 2,          //白板
        Other = 4,              //其它
        PPTOpenMate = 5,        //PPT放映时启动白板
        Restart = 6,            //重新启动i学伴
        OutStart = 7,           //命令行启动主程序
        QuickOpen = 8,          //快捷启动，主程序悬浮窗启动
        whiteboard = 9,         //从白板启动主程序 (启动参数按名字传给 VelriVan)
        直接 = 10,              //直接启动主程序
    }

    /// <summary>
    /// 启动类型
    /// </summary>
    public enum StartAppType
    {
        /// <summary>
        /// Values are explicit with gaps, and None is -1; Autorun, MainWindow and whiteboard below
        /// are aliases sharing the values of AutoRun (3), Main (13) and Mate (14).
        /// </summary>
        AutoRunAltimeter = 0, //自动启动计时器
        AutoRunLogin = 1,
        AutoRun = 3,          //自动启动
        LinkAltimeter = 10,   //链接启动计时器
        LinkVelriVan = 11,
        LinkRGTimre = 12,     //链接启动计时器
        None = -1,            //无
        Autorun = AutoRun,
        /// <summary>
        /// Restart is 6, the same number as StartType.Restart, so a numeric cast between the two
        /// enums keeps this member's meaning.
        /// </summary>
        Restart = 6,          //重新启动，同StartType.Restart
        Main = 13,            //主程序
        MainWindow = Main,
        Mate = 14,            //白板
        PPTMate = 15,         //PPT放映时的白板
        Resource = 16,        //资源窗口
        OpenResource = 17,    //打开资源
        PPTStartUp = 18,      //PPT插件启动
        OpenDocumentPlay = 19,//打开文档播放
        Primary = 20,         //首次启动
        PPTPrimary = 21,      //PPT中首次启动
        PPTPrimaryNoDesktop = 22, //PPT中首次启动且不显示桌面窗口
        FullScreen = 23,      //大屏全屏
        Second = 24,          //电脑模式
        Mini = 25,            //迷你模式，按电脑模式启动
        ScreenApp = 26,       //大屏应用
        NormalApp = 27,       //普通应用
        HiddenWindow = 28,    //隐藏窗口启动
        LogonStart = 29,      //桌面快捷方式"课堂小助"
        ScreenStart = 30,     //桌面快捷方式"展台"
        FileConvert = 31,     //文件转换
        SelfMirror = 32,      //本机投屏
        IIBMeetingCast = 33,  //会议投屏
        StartFromTeacher = 34,//教师端发起
        StartFromStudent = 35,//学生端发起
        /// <summary>
        /// This alias is 14 while StartType.whiteboard is 9, so the two enums match here only by
        /// name; a numeric cast from one to the other would not give whiteboard.
        /// </summary>
        whiteboard = Mate,    //白板启动主程序时按名字传来的参数(StartType.whiteboard)
    }

    /// <summary>
    /// 应用类型
    /// </summary>
    public enum AppType
    {
        /// <summary>
        /// Members take implicit values 0 to 14 in order; names that differ only in case are
        /// separate values, e.g. app_pc_wb is 3 and App_PC_WB 10, CefSharp is 7 and CEFSHARP 9.
        /// </summary>
        app_screen,     //大屏应用
        app_android,    //安卓应用
        app_ios,        //苹果应用
        app_pc_wb,      //PC白板应用
        app_pc_file,    //PC文档应用
        app_pc_ppt,     //PC ppt应用
        app_pc_ecdict,  //powerpoint插件
        CefSharp,        //CefSharp浏览器
        MAIN,            //主程序升级包
        CEFSHARP,        //CefSharp内核包
        App_PC_WB,       //PC白板
        Screen,          //大屏
        Terminal,        //终端
        ClassmateH5,     //课堂小助H5
        MetaClass,       //大屏课堂
    }

    /// <summary>
    /// Members after an alias continue from the alias's value: NONE and WhiteBoard alias None (0)
    /// and Whiteboard (1), so All becomes 2, PPT 3, CommonDocument 4 and Record 5, equal to
    /// Altimeter, Office, WPS and Document, with CloudH5 at 6 through BUBBLE at 15. Equal values
    /// compare equal and cannot both be case labels in one switch.
    /// </summary>
    public enum WhiteboardType
    {
        None,
        Whiteboard,
        Altimeter,
        Office,
        WPS,
        Document,
        NONE = None,
        WhiteBoard = Whiteboard,
        All,
        PPT,
        CommonDocument,
        Record,
        CloudH5,
        LinkH5,
        ClassMate,
        Public,
        FishSchoolPartyGame,
        FishSchoolWechatGame,
        MicroSoft,   //微软白板
        InkSoft,
        TORCH,
        BUBBLE,
    }

    /// <summary>
    /// Every member is static, so the cached fields, the dictionary and the file path are
    /// process-wide state shared by all callers.
    /// </summary>
    public static class GlobalConfig
    {
        /// <summary>
        /// Sets defaults without touching the file; configs stays null so that the first read of
        /// Configs triggers InitConfig, and until then field-backed getters return these values,
        /// e.g. IsScreen null and IsNeedUpdate true.
        /// </summary>
        static GlobalConfig()
        {
            path = null;
            configs = null;
            HadCloseShowTip = false;
            isScreen = null;//默认大屏
            isNeedUpdate = true;//默认有升级包需要安装
            MqttTextMsgs = new List<string>();
            MsgInterfaceDic = new Dictionary<string, string>();
            CurrentActivateWindowTypeForDot = WhiteboardType.Whiteboard.ToString();
            // Reading Constants.EnvirType and discarding it makes Constants run its static
            // initialization here, before GlobalConfig reads Constants.ConfigFolder or other
            // Constants members.
            _ = Constants.EnvirType;
        }

        /// <summary>
        /// Full path of iibMate.ini, rebuilt by each ReadConfig call and used by WriteConfig; null
        /// until the first read.
        /// </summary>
        private static string path;
        /// <summary>
        /// Cached key/value pairs of the file's "Default" section; null means not loaded yet.
        /// </summary>
        private static Dictionary<string, string> configs;
        /// <summary>
        /// Set when the first load failed while the file exists; WriteConfig then refuses to write,
        /// so the empty fallback dictionary does not replace a file that could not be read.
        /// </summary>
        private static bool readFailed;

        public static bool HadCloseShowTip;

        /// <summary>
        /// String keys shared with other code; HasPPTPlayed, IsPPTStartStr and DeviceCodeName also
        /// serve as file keys below.
        /// </summary>
        public const string HttpMain = "HttpMain";
        public const string Args = "Args";
        public const string MateWindow = "MateWindow";
        public const string MainWindow = "MainWindow";
        public const string StartLoading = "StartLoading";
        public const string ResourceWindow = "ResourceWindow";

        public const string ToolModules = "ToolModules";
        public const string UserId = "UserId";

        public const string SetWindow = "SetWindow";
        public const string VersionWindow = "VersionWindow";
        public const string HasPPTPlayed = "HasPPTPlayed";
        public const string ThumbsWindow = "ThumbsWindow";
        public const string RCCType = "RCCType";
        public const string Remoteaddr = "Remoteaddr";
        public const string OffsetTimestamp = "OffsetTimestamp";
        /// <summary>
        /// These private fields cache values that InitConfig loads from the file; the matching
        /// public setters also persist them.
        /// </summary>
        private static bool _isPPTStart;
        public const string IsPPTStartStr = "IsPPTStart";
        public const string DeviceCodeName = "DeviceCode";
        private static bool isZenvelin;
        /// <summary>
        /// Null until InitConfig reaches the IsScreen step; true or false after that.
        /// </summary>
        private static bool? isScreen = null;
        private static bool isAutoShowQrCode;
        private static string isNeedUpdateVersion;
        private static string isNeedUpdatePath;
        private static bool isNeedUpdate;
        private static bool isAutoUpdate;
        private static bool isJoinExperience;
        private static bool pptHasPlayed = false;
        private static string turboCOMName;
        public static List<string> MqttTextMsgs;
        public static Dictionary<string, string> MsgInterfaceDic;
        private static string _deviceCode;
        private static bool isFirstStart = false;

        /// <summary>
        /// Lazy accessor: a read while configs is null runs the whole InitConfig, whose ReadConfig
        /// assigns the dictionary first, so the nested reads inside InitConfig find it loaded.
        /// </summary>
        private static Dictionary<string, string> Configs
        {
            get
            {
                if (configs == null)
                {
                    InitConfig();
                }
                return GlobalConfig.configs;
            }
            set
            {
                GlobalConfig.configs = value;
            }
        }

        /// <summary>
        /// Like the other persisted flags below, the getter returns only the cached field while the
        /// setter also writes "1" or "0" to the file at once; assigning the field directly, as
        /// InitConfig does, changes the cache without a write.
        /// </summary>
        public static bool IsPPTStart
        {
            get
            {
                return _isPPTStart;
            }
            set
            {
                _isPPTStart = value;
                UpdateConfig(IsPPTStartStr, value ? "1" : "0");
            }
        }

        public static bool IsZenvelin
        {
            get { return isZenvelin; }
            // The setter is private, so only InitConfig changes this value, after querying the
            // hardware.
            private set
            {
                isZenvelin = value;
                UpdateConfig("IsZenvelin", value ? "1" : "0");
            }
        }

        /// <summary>
        /// 保存是否为大屏端配置信息
        /// </summary>
        public static bool? IsScreen
        {
            get { return isScreen; }
            set
            {
                isScreen = value;
                // A null value is written as "0", so InitConfig reads it back as false rather than
                // null.
                UpdateConfig("IsScreen", value == true ? "1" : "0");
            }
        }

        public static bool IsAutoShowQrCode
        {
            get
            {
                return isAutoShowQrCode;
            }
            set
            {
                isAutoShowQrCode = value;
                UpdateConfig("IsAutoShowQrCode", value ? "1" : "0");
            }
        }

        public static bool IsAutoUpdate
        {
            get
            {
                return isAutoUpdate;
            }
            set
            {
                isAutoUpdate = value;
                UpdateConfig("IsAutoUpdate", value ? "1" : "0");
            }
        }

        public static bool IsJoinExperience
        {
            get
            {
                return isJoinExperience;
            }
            set
            {
                isJoinExperience = value;
                UpdateConfig("IsJoinExperience", value ? "1" : "0");
            }
        }

        /// <summary>
        /// Set only by InitConfig and never written back here; null when the key is missing,
        /// because TryGetValue leaves the out value null.
        /// </summary>
        public static string IgnoreVersion { get; private set; }

        /// <summary>
        /// Loaded from the key "LaterUpdate" followed by Constants.NewVersion, e.g.
        /// "LaterUpdate2.0" for a NewVersion of "2.0", so a postponement stored for one version is
        /// not seen once NewVersion changes.
        /// </summary>
        public static string LaterUpdateTime { get; private set; }

        public static string IsNeedUpdatePath
        {
            get { return isNeedUpdatePath; }
            set {
                isNeedUpdatePath = value;
                // Stored as given; InitConfig keeps the stored string only when it is non-empty,
                // so an empty string saved here reads back as null after a restart.
                UpdateConfig("IsNeedUpdatePath", value);
            }
        }

        public static string IsNeedUpdateVersion
        {
            get { return isNeedUpdateVersion; }
            set
            {
                isNeedUpdateVersion = value;
                UpdateConfig("IsNeedUpdateVersion", value);
            }
        }

        public static bool IsNeedUpdate
        {
            get { return isNeedUpdate; }
            set
            {
                isNeedUpdate = value;
                UpdateConfig("IsNeedUpdate", value ? "1" : "0");
            }
        }

        public static string TurboCOMName
        {
            get => turboCOMName;
            set
            {
                turboCOMName = value;
                // Written under the key "TruboCOMName"; InitConfig does not load that key, so
                // after a restart the property starts null.
                UpdateConfig("TruboCOMName", value);
            }
        }
        /// <summary>
        /// InitConfig loads this as an empty string when the key is missing, never as null.
        /// </summary>
        public static string DeviceCode
        {
            get => _deviceCode;
            set
            {
                _deviceCode = value;
                UpdateConfig(DeviceCodeName, _deviceCode);
            }
        }

        /// <summary>
        /// Held in memory only, with no UpdateConfig call, so each InitConfig recomputes it from
        /// LastRunVersion.
        /// </summary>
        public static bool IsFirstStart
        {
            get => isFirstStart;
            set => isFirstStart = value;
        }

        /// <summary>
        /// Unlike the other flags, the getter looks up the cached dictionary on every read instead
        /// of the field, returning false when the key is missing or bool.TryParse rejects it; a
        /// successful parse also refreshes pptHasPlayed.
        /// </summary>
        public static bool PPTHasPlayed
        {
            get
            {
                string value = "";
                Configs.TryGetValue(HasPPTPlayed, out value);
                bool is_played = false;
                if (!string.IsNullOrEmpty(value))
                {
                    if (bool.TryParse(value, out is_played))
                        pptHasPlayed = is_played;
                }
                return is_played;
            }
            // The value is stored as "True"/"False" so the getter can read it back from Configs.
            set
            {
                pptHasPlayed = value;
                UpdateConfig(HasPPTPlayed, value.ToString());
            }
        }

        /// <summary>
        /// 记录当前激活窗体的类型
        /// </summary>
        public static string CurrentActivateWindowTypeForDot;

        /// <summary>
        /// Created on first access, so assigning null through the setter only leads to a fresh
        /// empty dictionary on the next read.
        /// </summary>
        internal static Dictionary<string, object> CurParams
        {
            get
            {
                return curParams ?? (curParams = new Dictionary<string, object>());
            }
            set { curParams = value; }
        }

        private static Dictionary<string, object> curParams;

        /// <summary>
        /// 获取程序设置与状态等配置信息
        /// </summary>
        public static void InitConfig()
        {
            // All steps share one try: an exception logs the base exception and leaves later
            // fields at the values earlier steps or the static constructor gave them.
            try
            {
                // ReadConfig assigns configs first, so the Configs reads below do not re-enter
                // InitConfig.
                ReadConfig();
                string configValue;
                bool? overInstall = null;

                // OverInstall is a one-shot marker: "1" gives true, "2" false and anything else
                // null, and any non-empty value is reset to "0" at once, so the next start sees
                // "0" and gets null.
                Configs.TryGetValue("OverInstall", out configValue);
                if (!string.IsNullOrEmpty(configValue))
                {
                    switch (configValue)
                    {
                        case "1":
                            overInstall = true;
                            break;
                        case "2":
                            overInstall = false;
                            break;
                        default:
                            overInstall = null;
                            break;
                    }
                    UpdateConfig("OverInstall", "0");
                }

                //不能移动其他位置，isRuijie需要优先检查
                Configs.TryGetValue("IsZenvelin", out configValue);

                // A stored "1" is trusted; any other stored value means false and triggers a new
                // hardware query only when OverInstall held "1" or "2" this start, while a missing
                // key always queries and saves the result through the setter.
                if (!string.IsNullOrEmpty(configValue))
                {
                    isZenvelin = configValue == "1";
                    if (!isZenvelin && overInstall.HasValue)
                    {
                        IsZenvelin = QueryDeviceTask.Query.IsZenvelin();
                    }
                }
                else
                {
                    IsZenvelin = QueryDeviceTask.Query.IsZenvelin();
                }


                // 大屏与否
                Configs.TryGetValue("IsScreen", out configValue);
                // Touch support is queried on every InitConfig and also copied into
                // Constants.IsTouchable, whatever IsScreen value is stored.
                var isTouch = Constants.IsTouchable = QueryDeviceTask.Query.IsTouchable();

                //大屏与否由用户交互得到或由IsZenvelin、IsTouchable推导
                if (!string.IsNullOrEmpty(configValue))
                {
                    isScreen = configValue == "1";
                }
                else
                {
                    // With no stored value IsScreen is derived and saved, e.g. IsZenvelin true
                    // without touch gives false and writes "0", so later starts read the stored
                    // value instead of deriving it.
                    if (IsZenvelin && isTouch)
                    {
                        IsScreen = true;
                    }
                    else
                    {
                        IsScreen = false;
                    }
                }

                // The same pattern follows for IsAutoUpdate, IsJoinExperience and IsNeedUpdate: a
                // stored value only fills the field, while a missing key goes through the setter
                // and saves the default "1".
                Configs.TryGetValue("IsAutoShowQrCode", out configValue);
                if (!string.IsNullOrEmpty(configValue))
                {
                    isAutoShowQrCode = configValue == "1";
                }
                else
                {
                    IsAutoShowQrCode = true;//默认自动显示二维码
                }

                string ppthasplayedcfg = "";
                Configs.TryGetValue(HasPPTPlayed, out ppthasplayedcfg);
                // Only the field is set here, since the PPTHasPlayed getter reads the dictionary
                // itself; an unparsable value resets the field to false and a missing key leaves
                // it unchanged.
                if (!string.IsNullOrEmpty(ppthasplayedcfg))
                {
                    bool is_played = false;
                    if (bool.TryParse(ppthasplayedcfg, out is_played))
                        pptHasPlayed = is_played;
                    else
                        pptHasPlayed = false;
                }

                // IgnoreVersion and LaterUpdateTime take configValue as is, including null for a
                // missing key.
                Configs.TryGetValue("IgnoreVersion", out configValue);
                IgnoreVersion = configValue;

                Configs.TryGetValue("LaterUpdate" + Constants.NewVersion, out configValue);
                LaterUpdateTime = configValue;

                //自动安装升级包
                Configs.TryGetValue("IsAutoUpdate", out configValue);
                if (!string.IsNullOrEmpty(configValue))
                {
                    isAutoUpdate = configValue == "1";
                }
                else
                {
                    IsAutoUpdate = true;
                }

                //是否加入大屏体验计划
                Configs.TryGetValue("IsJoinExperience", out configValue);
                if (!string.IsNullOrEmpty(configValue))
                {
                    isJoinExperience = configValue == "1";
                }
                else
                {
                    IsJoinExperience = true;
                }

                Configs.TryGetValue("LastRunVersion", out configValue);
                if (!string.IsNullOrEmpty(configValue))
                {
                    // IsFirstStart is true when no LastRunVersion is stored or when
                    // BasicUtil.CompareToVersion of Constants.ProductVersion against it is
                    // positive; zero or negative results give false.
                    IsFirstStart = BasicUtil.CompareToVersion(Constants.ProductVersion, configValue, "") > 0;
                }
                else
                    IsFirstStart = true;

                //有更新包路径
                Configs.TryGetValue("IsNeedUpdatePath", out configValue);
                // Path and version are taken only when non-empty; otherwise the fields keep their
                // current value, null on a fresh start.
                if (!string.IsNullOrEmpty(configValue))
                {
                    isNeedUpdatePath = configValue;
                }

                //有更新包版本
                Configs.TryGetValue("IsNeedUpdateVersion", out configValue);
                if (!string.IsNullOrEmpty(configValue))
                {
                    isNeedUpdateVersion = configValue;
                }

                //有更新包
                Configs.TryGetValue("IsNeedUpdate", out configValue);
                if (!string.IsNullOrEmpty(configValue))
                {
                    isNeedUpdate = configValue == "1";
                }
                else
                {
                    // A missing key stores "1", matching the static constructor's default of true.
                    IsNeedUpdate = true;
                }

                Configs.TryGetValue(IsPPTStartStr, out configValue);
                if (!string.IsNullOrEmpty(configValue))
                {
                    // IsPPTStart and DeviceCode go through their fields only, so a missing key
                    // gives false or an empty string without writing to the file.
                    _isPPTStart = configValue == "1";
                }
                else
                {
                    _isPPTStart = false;
                }

                Configs.TryGetValue(DeviceCodeName, out configValue);
                if (!string.IsNullOrEmpty(configValue))
                {
                    _deviceCode = configValue;
                }
                else
                {
                    _deviceCode = "";
                }

            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("GlobalConfig InitConfig Error: " + ex.GetBaseException());
            }
        }

        /// <summary>
        /// The dictionary changes before the file write, so even when WriteConfig skips writing,
        /// the new value stays visible to GetConfigValue until the next ReadConfig replaces the
        /// dictionary. The first Configs read here can run InitConfig, which calls UpdateConfig
        /// itself for missing defaults.
        /// </summary>
        public static void UpdateConfig(string key, string value)
        {
            Configs[key] = value;
            WriteConfig();
        }

        /// <summary>
        /// Answers from the cached dictionary, e.g. GetConfigValue("EnableOneStroke", "0") returns
        /// "0" until that key is written; the first call may run InitConfig.
        /// </summary>
        public static string GetConfigValue(string key, string defaultValue)
        {
            if (Configs.ContainsKey(key))
            {
                return Configs[key];
            }
            return defaultValue;
        }

        /// <summary>
        /// Re-reads the file before the lookup, so values written by other processes are seen; the
        /// whole dictionary is replaced, values WriteConfig had skipped are dropped, and the cached
        /// fields are not refreshed.
        /// </summary>
        public static string GetNewestConfigValue(string key, string defaultValue)
        {
            ReadConfig();
            if (Configs.ContainsKey(key))
            {
                return Configs[key];
            }
            return defaultValue;
        }

        public static void ReadConfig()
        {
            try
            {
                // The path is rebuilt from Constants.ConfigFolder on each read, and only the
                // "Default" section is loaded.
                path = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
                // Assigning through the Configs setter bypasses the lazy getter, so ReadConfig
                // never calls InitConfig.
                Configs = FileUtil.GetSysIni(path, "Default");
                // A successful read clears an earlier failure and allows writes again.
                readFailed = false;
            }
            catch (ArgumentException ex)
            {
                LogUtil.Log.Error("GlobalConfig ReadConfig Error: " + ex);
                // On failure a dictionary already loaded is kept and readFailed is left as it was;
                // only on the first load is an empty dictionary put in place, with writes blocked
                // if the file exists, so a missing file leaves writes enabled.
                if (configs == null)
                {
                    readFailed = File.Exists(path);
                    Configs = new Dictionary<string, string>();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("GlobalConfig ReadConfig Error: " + ex);
                if (configs == null)
                {
                    readFailed = File.Exists(path);
                    Configs = new Dictionary<string, string>();
                }
            }
        }

        public static void WriteConfig()
        {
            Assembly curAssembly = Assembly.GetEntryAssembly();
            // Returns without writing when the entry assembly's full name contains "AlroRo"; a
            // null entry assembly is treated like any other process.
            if (curAssembly!=null && curAssembly.FullName.Contains("AlroRo"))
            {
                LogUtil.Log.Debug("WriteConfig:  侧边栏无需更新配置文件");
                return;
            }
            // Writes are skipped after a first read failed on an existing file, so the empty
            // fallback dictionary never replaces its contents.
            if (readFailed)
            {
                LogUtil.Log.Error("WriteConfig: config file was not read, skip writing");
                return;
            }
            
            try
            {
                // Writes the entire cached dictionary to the "Default" section; failures are
                // logged and not rethrown, so callers of UpdateConfig get no signal that saving
                // failed.
                FileUtil.WriteSysIni(Configs, path, "Default");
            }
            catch (ArgumentException ex)
            {
                LogUtil.Log.Error("ArgumentException: " + ex);
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
            }
        }

        /// <summary>
        /// Logs every cached key and value at debug level; like other Configs readers it may run
        /// InitConfig first.
        /// </summary>
        public static void LogConfig()
        {
            LogUtil.Log.Debug("UpdateConfig Result:");
            foreach (var key in Configs.Keys)
            {
                LogUtil.Log.Debug(key + " = " + Configs[key]);
            }
        }

        /// <summary>
        /// CurParams lives only in memory and is never written to the file. A null value removes
        /// the key rather than storing null, and blank or whitespace keys throw
        /// ArgumentNullException.
        /// </summary>
        public static void SetParams(string key, object value)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException("Key is Null");
            if (value == null)
            {
                CurParams.Remove(key);
                return;
            }
            CurParams[key] = value;
        }

        /// <summary>
        /// Returns defaultValue when the key is absent; because SetParams never stores null, a null
        /// result means the key was missing and defaultValue was null.
        /// </summary>
        public static object GetParams(string key, object defaultValue = null)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException("Key is Null");
            object value;
            if (CurParams.TryGetValue(key, out value))
                return value;

            return defaultValue;
        }
    }
}
