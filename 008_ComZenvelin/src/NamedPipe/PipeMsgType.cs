namespace Com.Zenvelin.NamedPipe
{
    //一定要与NamedPipeSever项目下的相同
    public enum PipeMsgType : uint
    {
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
        //PPT给云课本发消息
        PPTToMateAddinMsg = 39,
        //云课本插件发消息给PPT
        MateAddinToPPTMsg = 40,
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
        /// Numbers 13, 14, 24 and 29 are unused. Values are fixed by the pipe protocol and must
        /// match the server's enum.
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
        Result = 0x1000
    }
}
