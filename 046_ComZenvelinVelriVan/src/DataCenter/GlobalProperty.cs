using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Event;
using Com.Zenvelin.VelriVan.EventCenter;
using Com.Zenvelin.VelriVan.Windows;
using EventCore;
using System.Windows;

namespace Com.Zenvelin.VelriVan.DataCenter
{
    /// <summary>
    /// 主程序全局属性
    /// </summary>
    public class GlobalProperty : NotifyObject
    {
        private static GlobalProperty instance;
        private UserModel userInfo = UserModel.Empty;
        private string token = "";
        private bool needShowTip;
        private bool isShowBanner;
        private bool isNetError;

        public static GlobalProperty Instance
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
            // 模块按 UserId 判断是否登录(-1为未登录)
            GlobalConfig.SetParams("UserId", userInfo.Id);
        }

        /// <summary>
        /// 登录用户；赋null时为未登录用户。赋值后写入GlobalConfig的UserId并发出LoginEventData
        /// </summary>
        public UserModel UserInfo
        {
            get { return userInfo; }
            set
            {
                userInfo = value ?? UserModel.Empty;
                GlobalConfig.SetParams("UserId", userInfo.Id);
                EventBus.GetInstance().AsycTriggerAction(new LoginEventData(userInfo));
                RaisePropertyChanged("UserInfo");
            }
        }

        public string Token
        {
            get { return token; }
            set { token = value ?? ""; RaisePropertyChanged("Token"); }
        }

        /// <summary>
        /// 主窗口，与 GlobalConfig 的 "MainWindow" 是同一个
        /// </summary>
        public Window MainWindow
        {
            get { return GlobalConfig.GetParams("MainWindow") as Window; }
            set { GlobalConfig.SetParams("MainWindow", value); }
        }

        /// <summary>
        /// 问卷/云空间提示窗口，用时创建
        /// </summary>
        public BannerWindow BannerWin
        {
            get
            {
                if (GlobalConfig.GetParams("BannerWindow") == null && Application.Current != null)
                {
                    GlobalConfig.SetParams("BannerWindow", new BannerWindow());
                }
                return GlobalConfig.GetParams("BannerWindow") as BannerWindow;
            }
            set { GlobalConfig.SetParams("BannerWindow", value); }
        }

        /// <summary>
        /// 客服中心窗口，用时创建
        /// </summary>
        public CsCenterWindow CsCenterWin
        {
            get
            {
                if (GlobalConfig.GetParams("CsCenterWindow") == null && Application.Current != null)
                {
                    GlobalConfig.SetParams("CsCenterWindow", new CsCenterWindow());
                }
                return GlobalConfig.GetParams("CsCenterWindow") as CsCenterWindow;
            }
            set { GlobalConfig.SetParams("CsCenterWindow", value); }
        }

        /// <summary>
        /// 最后选中的模块(DisplayName)
        /// </summary>
        public string LastSelectModule { get; set; } = string.Empty;

        public bool HasNewVersion { get; set; }

        public string NewVersion { get; set; } = "";

        /// <summary>
        /// 是否显示新版本提示
        /// </summary>
        public bool NeedShowTip
        {
            get { return needShowTip; }
            set { needShowTip = value; RaisePropertyChanged("NeedShowTip"); }
        }

        /// <summary>
        /// 是否显示问卷入口
        /// </summary>
        public bool IsShowBanner
        {
            get { return isShowBanner; }
            set { isShowBanner = value; RaisePropertyChanged("IsShowBanner"); }
        }

        /// <summary>
        /// 网络是否异常；改变时通知GlobalNotifyProperty并发出NetChangedEventData
        /// </summary>
        public bool IsNetError
        {
            get { return isNetError; }
            set
            {
                if (isNetError != value)
                {
                    GlobalNotifyProperty.NetError = value;
                    isNetError = value;
                    RaisePropertyChanged("IsNetError");
                    EventBus.GetInstance().TriggerAction(new NetChangedEventData(isNetError));
                }
            }
        }

        /// <summary>
        /// 云空间不足不再提示
        /// </summary>
        public bool IsNoRemind { get; set; }
    }
}
