/*
 * Holds process-wide login and device state in one lazily created instance, and raises change
 * notifications so bound views and other components stay in step. Setting TokenModel drives
 * IsLogin and publishes a LoginEventData on the EventBus, which the MQTT message handler uses to
 * start or stop its session. Setting CurUser sends logout and login dot records, stores the user
 * id in GlobalConfig and publishes a UserEventData. DeviceName, ClassName and ViewName are
 * computed on each read from GlobalConfig.IsScreen, an optional class name and the hardware
 * manufacturer read through WMI. Several properties fall back to empty objects or strings instead
 * of returning null.
 */
using System;
using System.Collections.Generic;
using Com.Zenvelin.DataModel;
using System.Management;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Event;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Login.MQTTInteraction;
using Com.Zenvelin.MQTT.Msgs;
using Com.Zenvelin.Login.Events;
using EventCore;
using System.Collections.ObjectModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.Net;

namespace Com.Zenvelin.Login.Dictionaries
{
    /// <summary>
    /// 全局属性
    /// </summary>
    public class GlobalProperty : NotifyObject
    {
        /// <summary>
        /// Returned by AppType whether or not the device runs as a screen; the MQTT reply picks its
        /// From value from GlobalConfig.IsScreen instead.
        /// </summary>
        private const AppType appType = AppType.App_PC_WB;
        /// <summary>
        /// Backing field for Instance; stays null until Instance is first read.
        /// </summary>
        private static GlobalProperty instance;
        private Dictionary<string, string> configs;
        /// <summary>
        /// Starts as AccessToken.Empty so IsLogin can read TokenModel.Token without a null check.
        /// </summary>
        private AccessToken tokenModel = AccessToken.Empty;
        /// <summary>
        /// Starts as UserModel.Empty; the CurUser setter compares against that value to decide
        /// whether a logout or login record is sent.
        /// </summary>
        private UserModel curUser = UserModel.Empty;
        private string phone = "";
        private string password;
        /// <summary>
        /// Filled on the first read of LoginPhone from previously saved accounts.
        /// </summary>
        private ObservableCollection<UserInfo> loginPhone;
        private BLLCloudFile bllCloudFile;
        private bool isAutoStart;
        private int screenMode = -1; // 默认没有设置
        private List<Stage> stages;
        private bool isNetError;
        public bool IsWaitAppTransport = false;         // 等待大屏投屏
        public bool IsWaitAppTcpTransport = false;       // 等待App端转发教师端投屏到大屏
        private string _className;
        private string manufacturer;

        /// <summary>
        /// Created on demand by Whiteboards; IsWhiteboardsVisible reads it directly and treats null
        /// as no whiteboards.
        /// </summary>
        private HashSet<WhiteboardType> whiteboards;
        /// <summary>
        /// Creates the single instance on first access; the constructor is private, so this getter
        /// is how other code obtains it.
        /// </summary>
        static public GlobalProperty Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GlobalProperty();
                }
                return instance;
            }
        }

        private GlobalProperty()
        {
            configs = new Dictionary<string, string>();

            InitEventHanlder();
        }

        private void InitEventHanlder()
        {
           

        }

        // token对象
        public AccessToken TokenModel
        {
            get
            {
                return tokenModel;
            }
            // A null value is replaced with AccessToken.Empty before the comparison, so clearing
            // the token acts as a logout. Only a change raises IsLogin, which is computed from the
            // token. It also forwards the token through UpdateTokens, where LogMsgInterfaces
            // stores its string as the MQTT password, or stops the MQTT task when the token is
            // empty.
            set
            {
                if (value == null)
                {
                    value = AccessToken.Empty;
                }
                if (tokenModel != value)
                {
                    tokenModel = value;
                    // 更新是否登录
                    RaisePropertyChanged("IsLogin");
                    // 更新投屏用的token
                    UpdateTokens(value);
                }
            }
        }

        public DateTime LoginTime { get; set; }

        public AppType AppType
        {
            get
            {
                return appType;
            }
        }

        // 文件操作对象
        public BLLCloudFile BllCloudFile
        {
            get
            {
                if (bllCloudFile == null)
                {
                    bllCloudFile = new BLLCloudFile(true);
                }
                return bllCloudFile;
            }
        }

        // 用户信息
        public UserModel CurUser
        {
            // Never returns null; a null field is reset to UserModel.Empty so callers such as
            // HeadBgColor can read members directly.
            get
            {
                if (curUser == null)
                {
                    curUser = UserModel.Empty;
                }
                return curUser;
            }
            // The order matters. The previous user's logout record is sent before the field
            // changes. The new id is then written to GlobalConfig under UserId, and only a
            // non-empty new user copies its phone and sends the login-end record. UserEventData
            // subscribers and the CurUser notification run last, so they see the new user and the
            // already updated Phone.
            set
            {
                if (curUser != value)
                {
                    if (value == null)
                    {
                        value = UserModel.Empty;
                    }
                    if (curUser != UserModel.Empty)
                    {
                        //退出登录
                        GernerMethod.SendDotModel(DotOperaType.A_LOGOUT);
                    }
                    curUser = value;
                    GlobalConfig.SetParams("UserId", curUser.Id);

                    if (curUser != UserModel.Empty)
                    {
                        Phone = curUser.Phone;
                        //登录
                        GernerMethod.SendDotModel(DotOperaType.A_Login_End);
                    }
                    UserEventData eventData = new UserEventData(curUser);
                    EventBus.GetInstance().AsycTriggerAction(eventData);
                    RaisePropertyChanged("CurUser");
                }
            }
        }

        // 密码
        public string Password
        {
            // Null, empty and whitespace-only passwords all read as an empty string; for example "
            // " returns "".
            get
            {
                if (string.IsNullOrWhiteSpace(password))
                {
                    return "";
                }
                return password;
            }
            // Raises IsAllow alongside Password so any binding on that name is re-evaluated
            // whenever the password changes.
            set
            {
                password = value;
                RaisePropertyChanged("Password");
                RaisePropertyChanged("IsAllow");
            }
        }

        // 手机号
        public string Phone
        {
            get
            {
                if (phone == null)
                {
                    phone = "";
                }
                return phone;
            }
            set
            {
                phone = value;
                RaisePropertyChanged("Phone");
            }
        }

        // 背景颜色 随机取
        public string HeadBgColor
        {
            // Uses the current user's own color only when a user is present; otherwise it falls
            // back to a fixed color string.
            get
            {
                if (CurUser.IsEmpty() == false)
                {
                    return CurUser.HeadBgColor;
                }
                return "#3196fa";
            }
        }

        // 登录过的账号
        public ObservableCollection<UserInfo> LoginPhone
        {
            // Built once from LoginTask's saved account list and cached; later changes to that
            // source are not seen until the setter replaces the collection.
            get
            {
                if (loginPhone == null)
                {
                    List<UserInfo> list = LoginTask.Instance().GetOldUserInfo();
                    // Sort uses UserInfo's default comparison, so the order shown depends on how
                    // UserInfo compares itself.
                    list.Sort();
                    loginPhone = new ObservableCollection<UserInfo>(list);
                }
                return loginPhone;
            }
            // Replacing the collection raises no change notification.
            set
            {
                loginPhone = value;
            }
        }

        // 是否已经在启动开机启动判断
        public bool IsAutoStart
        {
            get
            {
                return isAutoStart;
            }
            set
            {
                isAutoStart = value;
            }
        }

        // 是否已经初始化
        public bool IsCloudInited { get; set; }

        // 判断网络饿否正常
        public bool IsNetError
        {
            get
            {
                return isNetError;
            }
            set
            {
                // Only a real change is propagated. The value is mirrored into
                // GlobalNotifyProperty.NetError before the field changes. NetChangedEventData is
                // raised with the synchronous TriggerAction, so its handlers finish before the
                // setter returns.
                if (isNetError != value)
                {
                    GlobalNotifyProperty.NetError = value;
                    isNetError = value;
                    RaisePropertyChanged("IsNetError");
                    EventBus.GetInstance().TriggerAction(new NetChangedEventData(isNetError));
                }
            }
        }
        // 是否登录
        public bool IsLogin
        {
            get
            {
                // Logged in means the token string is non-empty; because this value is computed,
                // the TokenModel setter raises its change notification.
                return !string.IsNullOrEmpty(TokenModel.Token);
            }
        }

        // 是否显示首页弹层
        public bool IsShowMainPopupUser
        {
            get
            {
                // True only for a logged-in session on a device configured as a screen.
                return IsLogin && GlobalConfig.IsScreen == true;
            }
        }

        // 是否采用智慧教学模式
        public int ScreenMode
        {
            get
            {
                return screenMode;
            }
            set
            {
                screenMode = value;
            }
        }

        // 是否是大屏
        public bool IsScreen
        {
            get
            {
                return GlobalConfig.IsScreen == true;
            }
        }

        // 课程进度
        public List<Stage> Stages
        {
            get
            {
                return stages;
            }
            set
            {
                stages = value;
                RaisePropertyChanged("Stages");
            }
        }

        /// <summary>
        /// 文件下载服务端对象
        /// </summary>
        public AsyncTcpServer FileServer { get; set; }

        /// <summary>
        /// 控制通道服务端对象
        /// </summary>
        public AsyncTcpServer ControlServer { get; set; }

        /// <summary>
        /// 文件服务端口
        /// </summary>
        public int FileServerPort { get; set; }

        /// <summary>
        /// 控制通道端口
        /// </summary>
        public int ControlServerPort { get; set; }

        /// <summary>
        /// 大屏端使用的WiFi信息
        /// </summary>
        public string CurIP { get; set; }
        public string CurSSID { get; set; }

        /// <summary>
        /// 大屏端所有ip列表，用于提示下课时的二维码登录
        /// </summary>
        public List<Com.Zenvelin.Login.Interaction.Net.NetMsgModel.IpInfo> HostIPs { get; set; }
        /// <summary>
        /// 设备名，用于辅助判断和json中的DeviceName(设备名称)
        /// </summary>
        public string DeviceName
        {
            // For example, on a non-screen device whose manufacturer reads as "X", the name is
            // "X电脑"; if the manufacturer lookup yields nothing, it is just "电脑".
            get
            {
                if (GlobalConfig.IsScreen == true)
                {
                    return "教室大屏";
                }
                else
                {
                    return Manufacturer + "电脑";
                }
            }
        }

        /// <summary>
        /// 班级名称，用于json中出现的ClassName(班级名称)
        /// </summary>
        public string ClassName
        {
            // An explicitly set class name wins; otherwise the device name is used.
            get
            {
                if (!string.IsNullOrEmpty(_className))
                {
                    return _className;
                }
                return DeviceName;
            }
            // While logged in, a new class name is pushed to the mobile side at once by
            // republishing the screen response through LogMsgInterfaces.Reply2App.
            set
            {
                _className = value;
                if (IsLogin)
                {
                    LogMsgInterfaces.Instances().Reply2App();
                }
            }
        }

        /// <summary>
        /// 电脑名称标记
        /// </summary>
        public string ViewName
        {
            // Same precedence as ClassName, but the fallback is a fixed label for non-screen
            // devices instead of the manufacturer-based DeviceName.
            get
            {
                if (!String.IsNullOrEmpty(_className))
                {
                    return  _className;
                }
                return (GlobalConfig.IsScreen == true) ? "教室大屏" : "办公电脑";
            }
        }

        /// <summary>
        ///  设备的厂家
        /// </summary>
        public string Manufacturer
        {
            get
            {
                // Queries WMI Win32_ComputerSystem and caches the first non-empty Manufacturer
                // value. When none is found it returns an empty string without caching, so each
                // later read queries WMI again.
                if (string.IsNullOrEmpty(manufacturer))
                {
                    //定义ManagementClass
                    ManagementClass cimobject = new ManagementClass("Win32_ComputerSystem");
                    ManagementObjectCollection moc = cimobject.GetInstances();
                    if (moc.Count != 0)
                    {
                        foreach (ManagementObject mo in moc)
                        {
                            // A missing property value becomes an empty string, so it is skipped
                            // rather than cached.
                            string m = mo["Manufacturer"] ?.ToString() ?? "";
                            if (!string.IsNullOrEmpty(m))
                            {
                                manufacturer = m;
                                return manufacturer;
                            }
                        }
                    }
                    return "";
                }
                return manufacturer;
            }
        }

      

        /// <summary>
        /// 是否安装MateAddin
        /// </summary>
        public bool MateAddinPipeConnected { get; set; }

        /// <summary>
        /// 安装了的白板类型
        /// </summary>
        public HashSet<WhiteboardType> Whiteboards
        {
            // Never returns null; the set is created on first access so callers can add to it
            // directly.
            get
            {
                if (whiteboards == null)
                {
                    whiteboards = new HashSet<WhiteboardType>();
                }
                return whiteboards;
            }
        }

        /// <summary>
        /// 判断当前是否有可用白板 有则为true
        /// </summary>
        public bool IsWhiteboardsVisible
        {
            get
            {
                // Reads the field, not Whiteboards, so checking visibility never creates the set;
                // it stays false until something has been added.
                return whiteboards != null && whiteboards.Count > 0;
            }
        }

        /// <summary>
        /// Mateapp是否显示
        /// </summary>
        public bool IsMateVisible { get; set; } = false;

        /// <summary>
        /// Mateapp是否最小化
        /// </summary>
        public bool IsMateMin { get; set; }

        /// <summary>
        /// 是否正在启动投屏模块
        /// </summary>
        public bool IsPPTStart { get; set; } = false;

        public bool IsWhritBoardLoad { get; set; }

        /// <summary>
        /// 是否启动共享模块 0
        /// 播放共享模块
        /// </summary>
        public bool IsModuleLoad { get; set; }




        /// <summary>
        /// Publishes the new token asynchronously; LogMsgInterfaces.LoginEventHanlder is one of its
        /// subscribers.
        /// </summary>
        private void UpdateTokens(AccessToken token)
        {
            LoginEventData eventData = new LoginEventData(token);
            EventBus.GetInstance().AsycTriggerAction(eventData);
        }

    }
}
