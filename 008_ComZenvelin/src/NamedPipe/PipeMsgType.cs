/*
 * Lists the uint codes that tag named-pipe messages between the login process and its client
 * programs; the inline comments group them by which program sends or receives them. Several
 * members reuse another member's value, so a handler working on the numeric code sees both names
 * as one message. Result (0x1000) doubles as a flag bit, under five further names, that is ORed
 * onto a type for sending and removed on receipt.
 */
namespace Com.Zenvelin.NamedPipe
{
    //一定要与NamedPipeSever项目下的相同
    public enum PipeMsgType : uint
    {
        /// <summary>
        /// None is the default of the type, so an uninitialised PipeMsgType field reads as None.
        /// </summary>
        None = 0,
        Login = 1,
        Logout = 2,
        Token = 3,
        TokenInvalid = 4,
        /// <summary>
        /// 退出登录进程
        /// </summary>
        PostExit = 5,
        /// <summary>
        /// 获得云课本版本号
        /// </summary>
        GetVersion = 6,
        /// <summary>
        /// 弹出更新页面
        /// </summary>
        ShowUpdate = 7,
        /// <summary>
        /// 用户信息通知：显示登录成功并显示用户的头像、姓名
        /// </summary>
        UserInfo = 8,
        /// <summary>
        /// 首先需要清除白板内容，然后需要将云课本对用户白板不再控制并具有最高权限
        ///①系统的UI写“开启教学演示”；
        ///②显示主窗口UI，静默上传本地白板，并推送给投屏端“演示已开始”消息, 并删除本地白板墨迹;
        /// </summary>
        ShowMainWindow = 9,
        /// <summary>
        /// 展台相关消息
        /// </summary>
        ShowcaseKey = 10,
        /// <summary>
        /// PPT消息相关,
        /// </summary>
        PPT = 11,
        /// <summary>
        /// 在PPT中存在将PPT同步到云盘的文件
        /// </summary>
        PPTToCloud = 12,
        /// <summary>
        /// 弹出关于消息
        /// </summary>
        ShowAboutWindow = 15,
        /// <summary>
        /// 弹出白板登陆页
        /// </summary>
        ShowWhiteLogin = 16,

        /// <summary>
        /// 关闭白板页面
        /// </summary>
        CloseWhiteLogin = 17,
        /// <summary>
        /// 呼出白板控制测量ruler的工具（双击教学演示呼出）
        /// </summary>
        AlimeterWhiteBoard = 18,
        /// <summary>
        /// 初始化云盘隐藏状态
        /// </summary>
        InitHideCloud = 19,
        //强制退出到桌面
        ReturnDesktop = 20,
        //弹出云课本设置页面
        ShowSetWindow = 21,

        //本地有暂停标签交互 以及CPPTToWhiteBoard特殊过渡
        PPTPlayedMutex = 22,
        //白板可见 通知插件服务启动PPT控制
        WhiteboardVisible = 23,
        //所有登录页被隐藏信息 
        WhiteLoginHided = 25,
        /// <summary>
        /// 主屏幕位置信息
        /// </summary>
        PrimaryScreen = 26,
        /// <summary>
        /// 投屏端的App端展示图片添加到白板
        /// </summary>
        AppPhotoDisplayInWb = 27,

        /// <summary>
        /// 所有课程资源页面
        /// </summary>
        ShowResourceWindow = 28,
        /// <summary>
        /// 资源库登录框显示
        /// </summary>
        ShowResouceLoginWindow = 30,
        /// <summary>
        /// 资源库登录框关闭
        /// </summary>
        CloseResouceLoginWindow = 31,
        /// <summary>
        /// 将资源库选中的图片添加到当前白板
        /// </summary>
        AddImgResourceToWhiteBoard = 32,
        /// <summary>
        /// 显示PPT登录界面
        /// </summary>
        PPTOpenLogin = 33,
        //获取配置
        GetUserConfig = 34,
        //设置配置信息
        SetUserConfig = 35,
        //通知Bar文件显示图标
        ShowNotifyIcon = 36,
        //白板是否被加载过了
        WhiteBoardIsLoad = 37,
        //输入完姓名确认
        UserNameEdit = 38,
        //PPT给云课本发消息(经登录程序原样转给MateAddin，同 MATE_MSG_OPEN_MATE_WPS_OR_EXE)
        PPTToMateAddinMsg = MATE_MSG_OPEN_MATE_WPS_OR_EXE,
        //云课本插件发消息给PPT(经登录程序原样转给PPT，同 MATE_MSG_MATE_ADDIN_TO_PPT)
        MateAddinToPPTMsg = MATE_MSG_MATE_ADDIN_TO_PPT,
        //插件服务同步当前配置
        SyncConfig = 41,

        //PPT将当前文档保存到我的云盘
        PPTSaveToMyCloud = 42,

        /// <summary>
        /// 主窗口的白板模式插件下载完毕通知。
        ///  插件下载完了由MateAddin发送此命名告诉LoginMain，后者控制按钮的可用性。
        /// 支持同时下载多个插件.
        /// </summary>
        MateAddinToLoginMain = 43,
        /// <summary>
        /// 窗口最小化推送
        /// </summary>
        WindowMinimized = 44,
        /// <summary>
        /// 模块是否启动成功
        /// </summary>
        ModulesIsLoad = 45,
        //退出窗口图标不闪烁，跟退出窗口关闭相同
        ExitWindowClose = 46,
        //登录的里面打开资源
        LoginOpenResouce = 47,
        /// <summary>
        /// NetError (48), SendIsNetError (86), MSG_PIPE_TYPE_NET_ERROR (152) and SetNetError (163)
        /// are separate codes in different groups; a receiver matches only the one its sender uses.
        /// </summary>
        NetError = 48,
        //白板退出按钮通过Pipe返回结果
        WhiteboardBackToPPT = 49,
        /// <summary>
        /// 开始在线升级（下载，解压）消息
        /// </summary>
        StartOnlineDownloadMsg = 50,
        /// <summary>
        /// 在线升级推送给LoginMain消息
        /// </summary>
        OnlineDownloadSendMsg = 51,
        //设置进度条位置
        AttachParentHandle = 52,
        //修改姓名 600px
        EditUserInfo= 53,
        //登录进程(服务端)经PipeInterfaces发给各客户端
        PushToken = 60,
        PushLoginUser = 61,
        OpenWhiteBoardLogin = 62,
        OpenResourceLogin = 63,
        /// <summary>
        /// Exit (64) and EXIT (97) differ only in letter case yet carry different codes, as do
        /// Logout (2) and LOGOUT (93); parsing a name without case sensitivity can therefore give
        /// the wrong member.
        /// </summary>
        Exit = 64,
        CloseWhiteBoardLogin = 65,
        CheckVersion = 66,
        ShowUpdateWindow = 67,
        ShowUAboutWindow = 68,
        PPTPlyedMuetex = 69,
        FrmWhiteLoginHided = 70,
        OpenResource = 71,
        OpenLoginResourceWin = 72,
        SendShareToolConfig = 73,
        WindowMizimized = 74,
        ExitCloseWindow = 75,
        ResSetShareToolConfig = 76,
        SendAppPhotoDisplayInWb = 77,
        SendMateActionLWindow = 78,
        RsSaveImgByCutScreen = 79,
        SendIsPPTOpenLoginWindow = 80,
        SendNotifyIconVisible = 81,
        SendWhiteBoardIsLoad = 82,
        SendModulesIsLoad = 83,
        SendIsScreenSwitch = 84,
        SendPPTSaveToCloud = 85,
        SendIsNetError = 86,
        SendIsUpdating = 87,
        SendUpdateProcess = 88,
        SendUpdateProcessmin = 89,

        //各客户端发给登录进程(LoginMain)
        LOGIN = 90,
        WHITE_LOGIN = 91,
        WHITE_BOARD_LOGIN_WINDOW_CLOSE = 92,
        LOGOUT = 93,
        /// <summary>
        /// GET_TOKEN (94), GetToken (157) and Token (3) are three distinct codes; only the number
        /// travels over the pipe, so each sender and receiver pair must use the same one.
        /// </summary>
        GET_TOKEN = 94,
        GET_USER_INFO = 95,
        REFLESH_TOKEN = 96,
        EXIT = 97,
        CHECK_VERSION = 98,
        SHOWUPDATE_WINS = 99,
        SHOWABOUT_WINS = 100,
        CLOUD_PPT = 101,
        CLOUD_LOGIN = 102,
        WHITEBOARD_VISIBLE_CHADNGED = 103,
        ALIMETER = 104,
        SETWND = 105,
        WHITEBOARD_WINSTATECHG = 106,
        SHARE_OPEN_LOGIN = 107,
        SHARE_OPEN_LOGIN_CLOSE = 108,
        WHITEBOARD_SEND_MSG = 109,
        MATE_MSG_PPT_OPEN_LOGIN = 110,
        MATE_MSG_GET_USER_CONFIG = 111,
        MATE_MSG_SET_USER_CONFIG = 112,
        MATE_MSG_TRAYICON_VISIBLECHANGE = 113,
        MATE_MSG_WHITEBOARD_ISLOAD = 114,
        MATE_MSG_MODULE_ISLOAD = 115,
        MATE_MSG_USER_NAME_EDIT = 116,
        MATE_MSG_OPEN_MATE_WPS_OR_EXE = 117,
        MATE_MSG_MATE_ADDIN_TO_PPT = 118,
        MATE_MSG_MATE_ADDIN_MSG = 119,
        MATE_MSG_REQ_ONLINE_DOWNLOAD = 120,
        USER_EDIT_INFO = 121,
        MATE_MSG_DEFAULT_OPEN_WAY = 122,
        NOTIFY_ACTIVATED = 123,
        GET_WHITEBOARD_STATUS = 124,
        ONLINE_DOWNLOAD_PROGRESS_NOTICE = 125,

        //主程序(VelriVan)收发
        ShowErrorNetConfigWindow = 126,
        NotifyUserInfoChanged = 127,
        MsgTypeExeOpenCloud = 128,
        SETTINGS_WINDOW_SHOW = 129,
        UPDATE_USER_NAME = 130,
        MSG_PIPE_TYPE_LOGOUT = 131,
        MSG_PIPE_TYPE_SEND_TOKEN = 132,
        MSG_PIPE_TYPE_TOKEN_INVILAD = 133,
        MSG_PIPE_TYPE_EXIT_TO_UPDATE = 134,
        MSG_PIPE_TYPE_CHECK_VERSION = 135,
        MSG_PIPE_TYPE_SEND_LOGIN_USER = 136,
        MSG_PIPE_SHOW_MAIN_WINDOW = 137,
        MSG_PIPE_SHOW_SCREEN_SHOT = 138,
        MSG_PIPE_SEND_PPT_TO_CLOUD = 139,
        /// <summary>
        /// Shares 128 with MsgTypeExeOpenCloud; C# rejects duplicate case labels, so a switch
        /// handles both names with a single case.
        /// </summary>
        MSG_PIPE_GESTURE_CLOUD_REAPTE_WHITEBOARD = MsgTypeExeOpenCloud, //打开云盘(我的资源)，PPTPrimaryNoDesktop启动时主程序经登录程序发给自己
        MSG_PIPE_TYPE_USERGUIDE = 141,
        /// <summary>
        /// Shares 104 with ALIMETER, so the same single case handles both names.
        /// </summary>
        MSG_PIPE_ALIMETER_WHITE_BOARD = ALIMETER, //展台模式("AlimeterWhiteBoard")，登录程序Send2WhiteBoard发来
        MSG_PIPE_PRIMARY_SCREEN = 143,
        MSG_PIPE_PPT_MUTEX_VIEW = 144,
        MSG_PIPE_APP_PHOTOSHOT_DISPLAY_WB = 145,
        MSG_PIPE_OPEN_RESOURCE = 146,
        MSG_PIPE_TOKEN_CHECK_FAILED = 147,
        MSG_PIPE_TYPE_SET_USERCONFIG = 148,
        MSG_SEND_SAVE_TO_CLOUD = 149,
        MSG_PIPE_TYPE_WINDOWMINIMIZED = 150,
        MSG_PIPE_TYPE_WHITEBOARTD_CLOSE = 151,
        MSG_PIPE_TYPE_NET_ERROR = 152,
        MSG_PIPE_TYPE_ONNLINE_DOWNLOAD = 153,
        MSG_PIPE_TYPE_USER_INFO_EDIT = 154,
        ShowHabook = 155,

        //白板插件(MateAddin)收发
        ToMateAddinMsgType = MATE_MSG_OPEN_MATE_WPS_OR_EXE, //PPT的消息，登录程序原样转来
        /// <summary>
        /// Numbering resumes at 157 after ToMateAddinMsgType, which takes 117 from
        /// MATE_MSG_OPEN_MATE_WPS_OR_EXE, the same value PPTToMateAddinMsg carries.
        /// </summary>
        GetToken = 157,
        PipeMsgUserInfo = 158,
        AddImgToWhiteboard = 159,
        SetupConfigInfo = 160,
        SetWhriteBoardBK = 161,
        SetSyncFileMsg = 162,
        SetNetError = 163,
        ALToWBAttention = 164,
        MateAddinShowToWB = 165,
        OnlineDownloadStep = 166,
        PPTSaveShareErrorExit = 167,
        SetMateAddinMsgToLogin = 168,

        //PPT插件收发
        LogOff = 170,
        SetToken = 171,
        /// <summary>
        /// Equals CLOUD_PPT (101) rather than following LogOff and SetToken in the 170s;
        /// OnSystemReboot resumes at 173.
        /// </summary>
        AllProcessMsg = CLOUD_PPT, //PPT进程联动消息("PPT")，登录程序按 CLOUD_PPT 读
        OnSystemReboot = 173,
        LoginSuccess = 174,
        WhiteBoardWindowClose = 175,
        PPTSaveToCloud = 176,

        //云盘收发
        PPTDownloadFile = 180,
        DownloadFile = 181,
        ALLCloud = 182,
        CloudDownload = 183,
        STUDENT_DOWNLOAD_FILE = 184,
        DOWNLOAD_FILE = 185,
        C_S_PPT_CourseWare = 186,
        FileListOperate = 187,
        CLOUD = 188,
        PPTSYNC = 189,
        AMPROCESSMETHODS = 190,
        CLOUAMSHOWFILES = 191,
        UI_PPT_DOWNLOAD_FILE = 192,
        PPT_DOWNLOAD_FILE = 193,

        //课件收发
        RequestPPTDownloadFile = 194,

        //白板收发
        OnlineDownload = 195,
        DLPNotifyPPTShareStatus = 196,
        SetCloud = 197,
        RefreshController = 198,
        LoginWhiteBoard = 199,
        ExcuteSelfEvent = 200,
        
        //推送
        /// <summary>
        /// 更新当前操控状态和信息.OnlineUpdate
        /// </summary>
        UpdateNowState = 201, 
        /// <summary>
        /// 运行某个exe,通过命令行方式. OnlineUpdate
        /// </summary>
        RunProcess = 202,
        /// <summary>
        /// 最小化外部Sdk程序. OnlineUpdate
        /// </summary>
        MinProcess = 203,
        //保留上述范围以后根据情况使用
        /// <summary>
        /// 通用返回值，回复通用消息,如成功，失败等
        /// </summary>
        Result = 0x1000,
        /// <summary>
        /// 标志位：与消息类型按位或后发送，接收方去掉它再按类型处理。各程序对这一位的叫法不同，取同一个值
        /// </summary>
        FromService = Result,
        /// <summary>
        /// Result, FromService, Encode, MsgArgId, WithReply and PIPE_PACK all equal 0x1000 (4096).
        /// No other member here exceeds 203 (0xCB), so the flag never overlaps a type: Token (3)
        /// sent with it becomes 4099, and masking the bit off gives 3 again. A message of type
        /// Result itself would reduce to None (0).
        /// </summary>
        Encode = Result,
        MsgArgId = Result,
        WithReply = Result,
        /// <summary>
        /// The largest combined code is 0x1000 | 0xCB = 4299, well within int range, so passing a
        /// code as the int type argument of NamePipeHandler loses nothing.
        /// </summary>
        PIPE_PACK = Result,
    }
}
