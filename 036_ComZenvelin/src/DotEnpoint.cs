namespace Com.Zenvelin
{
    /// <summary>
    /// 日志
    /// </summary>
    internal enum DataTypeEnum
    {
        /// <summary>
        /// .
        /// </summary>
        Operator = 1,
    }

    /// <summary>
    /// 登录类型
    /// </summary>
    public enum LoginType
    {
        /// <summary>
        /// .
        /// </summary>
        QrCode = 1,

        /// <summary>
        /// .
        /// </summary>
        UserPwd = 2,

        /// <summary>
        /// .
        /// </summary>
        QuickLogin = 3,

        /// <summary>
        /// .
        /// </summary>
        RefleshToken = 4,

        /// <summary>
        /// 旧验证码登录
        /// </summary>
        PhoneCode = 5,
    }

    /// <summary>
    /// 文件选中的类型
    /// </summary>
    public enum SelectFileType
    {
        /// <summary>
        /// 单击选择
        /// </summary>
        Click = 1,

        /// <summary>
        /// 拖拽添加
        /// </summary>
        Darg = 2,

        /// <summary>
        /// .
        /// </summary>
        Quick = 3,

        In = 4,
        Directory = 5,
        MouseControl = 6,
        ToolBoxTxtOrg = 7,
    }

    /// <summary>
    /// 文件的操作类型
    /// </summary>
    public enum OperaFileType
    {
        /// <summary>
        /// .
        /// </summary>
        Drag = 1,

        /// <summary>
        /// .
        /// </summary>
        Select = 2,

        /// <summary>
        /// .
        /// </summary>
        Paste = 3,

        /// <summary>
        /// .
        /// </summary>
        Preview = 4,

        /// <summary>
        /// .
        /// </summary>
        Download = 5,

        /// <summary>
        /// 文件 打开
        /// </summary>
        Open = 6,

        Base = 7,
        FILE_FILE = 8,
        MOVE = 9,
        Other = 10,
        cloud = 11,

        //资源库的预览、保存到我的资源、打开
        预览 = Preview,
        保存 = 12,
        打开 = Open,
    }

    /// <summary>
    /// 埋点枚举表
    /// </summary>
    public enum DotOperaType
    {
        /// <summary>
        /// 点击每个登录按钮埋点
        /// </summary>
        BgnLogin = 1001,

        /// <summary>
        /// 当登陆框 转圈圈后弹窗提示报错的--的降低
        /// </summary>
        LoginError = 1002,

        /// <summary>
        /// 点击切换登录类型其他地方则取消
        /// </summary>
        CancleLogin = 1007,

        /// <summary>
        /// 高优--当用户点击 确定按钮后登录成功---后台已统计
        /// </summary>
        EndLogin = 1003,

        /// <summary>
        /// 用户名换抢修扫码登陆 兼容搬时的情况
        /// </summary>
        LoginUser = 1004,

        /// <summary>
        /// 切换手机号验证码登录
        /// </summary>
        LoginPhone = 1023,

        /// <summary>
        /// 切换邮箱验证码登录
        /// </summary>
        LoginCode = 1024,

        /// <summary>
        /// 退出登录 已统计 右键 已统计
        /// </summary>
        Logout = 1005,

        /// <summary>
        /// 退出登录页--没复高优， 这个搬屏可以较验账号登出动作完成的时间--已统计
        /// </summary>
        LogoutEnd = 1006,

        /// <summary>
        /// 开始注册--------高优--点击开始注册
        /// </summary>
        BgnRegister = 1011,

        /// <summary>
        /// 点击开始注册后，除在个页面取消注册，
        /// </summary>
        CancleRegister = 1012,

        /// <summary>
        /// ---高优--当注册结束 成功
        /// </summary>
        CompleteRegister = 1013,

        /// <summary>
        /// 复制数据已统计
        /// </summary>
        UserProfile = 1014,

        /// <summary>
        /// 开始忘记密码重置
        /// </summary>
        BgnResetPwd = 1021,

        /// <summary>
        /// 忘记密码重置动作已取消
        /// </summary>
        CancleResetPwd = 1022,

        /// <summary>
        /// 忘记密码重置动作已完成--现在做补埋点
        /// </summary>
        CompleteResetPwd = 1026,

        /// <summary>
        /// 直接关闭登录弹框
        /// </summary>
        CloseLoginWindow = 1025,

        /// <summary>
        /// 手机验证码的校验
        /// </summary>
        PhoneCodeVerify = 1031,

        /// <summary>
        /// 账号密码登录的验证码
        /// </summary>
        PasswordLogin = 1032,

        /// <summary>
        /// 二维码登录的验证码
        /// </summary>
        QrCodeLogin = 1033,

        /// <summary>
        /// 登录时，用户点击“当前教师加入新的学校教学环境”
        /// </summary>
        CodeLogin = 1034,

        /// <summary>
        /// 登录时，用户点击“申请加入该学校”
        /// </summary>
        JoinSchool = 1041,

        /// <summary>
        /// 退出学校
        /// </summary>
        ExitSchool = 1042,

        /// <summary>
        /// ppt授课 打开ppt
        /// </summary>
        OpenPPT = 2001,

        /// <summary>
        /// 关闭授课ppt
        /// </summary>
        ClosePPT = 2002,

        /// <summary>
        /// PPT内登录事件
        /// </summary>
        PPTLogin = 2005,

        /// <summary>
        /// PPT内部退出登录
        /// </summary>
        PPTLogout = 2006,

        /// <summary>
        /// 多指手势触发
        /// </summary>
        MulitGestureInPPT = 2007,

        /// <summary>
        /// 汉字识写
        /// </summary>
        PPTHanzi = 2011,

        /// <summary>
        /// 英语词典插件
        /// </summary>
        PPTCidian = 2012,

        /// <summary>
        /// 智绘数理几何插件
        /// </summary>
        PPTGeometry = 2013,

        /// <summary>
        /// 三线三格插件
        /// </summary>
        PPTSiXianSange = 2014,

        /// <summary>
        /// 古诗词插件
        /// </summary>
        PPTPoetry = 2015,

        /// <summary>
        /// 物理插件
        /// </summary>
        PPTPhysics = 2016,

        /// <summary>
        /// 数学电子卷子启用次数
        /// </summary>
        PPTMath = 2017,

        /// <summary>
        /// PPT内置化学方程式
        /// </summary>
        PPTChemicalEquation = 2018,

        /// <summary>
        /// ppt展示模式 开始放映
        /// </summary>
        ShowPPT = 2101,

        /// <summary>
        /// PPT展示模式 结束放映
        /// </summary>
        EndShowPPT = 2102,

        /// <summary>
        /// ppt展示模式 放映下一页
        /// </summary>
        ShowPPTNext = 2103,

        /// <summary>
        /// 用于某页计算某页PPT闪播放映时长(授课+展示+重复展示)
        /// </summary>
        ShowPPTTime = 2104,

        /// <summary>
        /// 直接点击PPT文件放映（没有唤起小牛助手）
        /// </summary>
        QuickOpenPPT = 2105,

        /// <summary>
        /// 开始拍照
        /// </summary>
        BgnPhoto = 2501,

        /// <summary>
        /// 取消拍照
        /// </summary>
        CanclePhoto = 2502,

        /// <summary>
        /// 完成拍照
        /// </summary>
        CompletePhoto = 2503,

        /// <summary>
        /// 开始选择文件
        /// </summary>
        BgnAlbum = 2504,

        /// <summary>
        /// 取消选择文件
        /// </summary>
        CancleAlbum = 2505,

        /// <summary>
        /// 完成选择文件
        /// </summary>
        CompleteAlbum = 2506,

        /// <summary>
        /// 开始扫描
        /// </summary>
        BgnScan = 2507,

        /// <summary>
        /// 取消扫描页
        /// </summary>
        CancleScan = 2508,

        /// <summary>
        /// 完成扫描
        /// </summary>
        CompleteScan = 2509,

        /// <summary>
        /// 开始识字
        /// </summary>
        BgnLiteracy = 2510,

        /// <summary>
        /// 取消识字
        /// </summary>
        CancleLiteracy = 2511,

        /// <summary>
        /// 完成识字
        /// </summary>
        CompleteLiteracy = 2512,

        /// <summary>
        /// 另存为
        /// </summary>
        SaveAsCloud = 2513,

        /// <summary>
        /// 切换盒子、一体机、PC模式
        /// </summary>
        ModelChanged = 3001,

        /// <summary>
        /// 切换语文、英语、数学等软件模式
        /// </summary>
        SoftwareModeChanged = 3002,

        /// <summary>
        /// 上报日志-点击日志上报按钮
        /// </summary>
        LogUploadClick = 3003,

        /// <summary>
        /// 帮助---点击帮助按钮
        /// </summary>
        HelpClick = 3004,

        /// <summary>
        /// 设置---点击设置按钮
        /// </summary>
        SettingClick = 3005,

        /// <summary>
        /// 关于---点击关于按钮
        /// </summary>
        AboutClick = 3006,

        /// <summary>
        /// 退出----点击退出按钮
        /// </summary>
        LogoutClick = 3007,

        /// <summary>
        /// 添加文件
        /// </summary>
        AddFile = 3101,

        /// <summary>
        /// 添加文件夹
        /// </summary>
        AddFolder = 3102,

        /// <summary>
        /// 文件选中
        /// </summary>
        SelectFile = 3103,

        /// <summary>
        /// 开始移动文件
        /// </summary>
        BgnMoveFile = 3104,

        /// <summary>
        /// 取消移动文件
        /// </summary>
        CancleMoveFile = 3105,

        /// <summary>
        /// 完成移动文件
        /// </summary>
        CompleteMoveFile = 3106,

        /// <summary>
        /// 删除文件
        /// </summary>
        DeleteFile = 3107,

        /// <summary>
        /// 打开文件
        /// </summary>
        OpenFile = 3108,

        /// <summary>
        /// 打开文件夹
        /// </summary>
        OpenFolder = 3109,

        /// <summary>
        /// 搜索文件
        /// </summary>
        SerchFile = 3110,

        /// <summary>
        /// 开始重命名文件
        /// </summary>
        BgnRenameFile = 3111,

        /// <summary>
        /// 取消重命名文件
        /// </summary>
        CancleRenameFile = 3112,

        /// <summary>
        /// 完成重命名文件
        /// </summary>
        CompleteRenameFile = 3113,

        /// <summary>
        /// 重命名文件失败
        /// </summary>
        ErrorRenameFile = 3114,

        /// <summary>
        /// 切换文件列表类型
        /// </summary>
        ChangeListType = 3115,

        /// <summary>
        /// 下载文件
        /// </summary>
        DownFile = 3116,

        /// <summary>
        /// 选择文件类型
        /// </summary>
        SelectFileType = 3117,

        /// <summary>
        /// 希沃本地自动另存为
        /// </summary>
        SaveAsFile = 3118,

        /// <summary>
        /// 复制文件
        /// </summary>
        CopyFile = 3119,

        /// <summary>
        /// 选中文件个数
        /// </summary>
        SelectFileCount = 3120,

        /// <summary>
        /// 文件上传状态
        /// </summary>
        UploadFileState = 3121,

        /// <summary>
        /// 文件打开状态
        /// </summary>
        OpenFileState = 3122,

        /// <summary>
        /// 文件浏览云管理时长
        /// </summary>
        BrowseCloudTime = 3123,

        /// <summary>
        /// 打开U盘文件
        /// </summary>
        OpenUSBFile = 3124,

        /// <summary>
        /// 打开已下载文件
        /// </summary>
        OpenMyReFile = 3125,

        /// <summary>
        /// 打开小札传输文件
        /// </summary>
        OpenPhoneFile = 3126,

        /// <summary>
        /// 增加本地文件视图打开节点
        /// </summary>
        OpenLocalFile = 3127,

        /// <summary>
        /// 增加桌面文件视图节点
        /// </summary>
        OpenDeskTopFile = 3128,

        /// <summary>
        /// 资源库文件操作
        /// </summary>
        RepositoryFileOpera = 3201,

        /// <summary>
        /// 选中文件过滤条件
        /// </summary>
        SelectCondition = 3202,

        /// <summary>
        /// 进入资源文件选择
        /// </summary>
        EnterSelect = 3203,

        /// <summary>
        /// 另存文件
        /// </summary>
        SaveCoursewareState = 3204,

        /// <summary>
        /// 打开文件
        /// </summary>
        OpenCoursewareState = 3205,

        /// <summary>
        /// 过滤文件的时长
        /// </summary>
        ConditionTime = 3206,

        /// <summary>
        /// 浏览课件时长
        /// </summary>
        BrowseCoursewareTime = 3207,

        /// <summary>
        /// 浏览课件缩略图模式时长
        /// </summary>
        BrowseCoursewarePreTime = 3208,

        /// <summary>
        /// 判断是否支持鹰眼
        /// </summary>
        IsSupportTurbo = 3300,

        /// <summary>
        /// 打开白板
        /// </summary>
        OpenBoard = 3301,

        /// <summary>
        /// 关闭白板
        /// </summary>
        CloseBoard = 3302,

        /// <summary>
        /// 新建白板页
        /// </summary>
        PageCreated = 3303,

        /// <summary>
        /// 删除白板页
        /// </summary>
        PageDeleted = 3304,

        /// <summary>
        /// 切换白板页
        /// </summary>
        PageChanged = 3305,

        /// <summary>
        /// 修改白板页的底色
        /// </summary>
        PageColorChanged = 3306,

        /// <summary>
        /// 选择扩展笔
        /// </summary>
        ChoosePen = 3307,

        /// <summary>
        /// 白板使用时长
        /// </summary>
        UseWhiteBoardTime = 3308,

        /// <summary>
        /// 白板缩略图使用时长
        /// </summary>
        UseWhtteBoardThumbTime = 3309,

        /// <summary>
        /// 白板列表使用时长
        /// </summary>
        UseWhtieBoardListTime = 3310,

        /// <summary>
        /// 切换工具
        /// </summary>
        ToolChanged = 3311,

        /// <summary>
        /// 修改笔记样式
        /// </summary>
        PenTypeChanged = 3312,

        /// <summary>
        /// 修改笔记颜色
        /// </summary>
        PenColorChanged = 3313,

        /// <summary>
        /// 修改笔记粗细
        /// </summary>
        PenSizeChanged = 3314,

        /// <summary>
        /// 返回桌面
        /// </summary>
        ReturnDeskTop = 3315,

        /// <summary>
        /// 隐藏工具
        /// </summary>
        HideTool = 3316,

        /// <summary>
        /// 显示工具
        /// </summary>
        ShowTool = 3317,

        /// <summary>
        /// 打开资源库
        /// </summary>
        OpenResource = 3318,

        /// <summary>
        /// 打开计时
        /// </summary>
        OpenTimer = 3319,

        /// <summary>
        /// 一笔画开启
        /// </summary>
        OneStrokeOn = 3320,

        /// <summary>
        /// 触发撤销
        /// </summary>
        UndoActive = 3321,

        /// <summary>
        /// 白板复制
        /// </summary>
        BoardCopy = 3322,

        /// <summary>
        /// 白板粘贴
        /// </summary>
        BoardPaste = 3323,

        /// <summary>
        /// 页面放大
        /// </summary>
        PageScalChange = 3324,

        /// <summary>
        /// 页面平移
        /// </summary>
        PageTransChange = 3325,

        /// <summary>
        /// 笔类型/橡皮/通用批注或画笔
        /// </summary>
        PenOrEraserType = 3326,

        /// <summary>
        /// 新建形状
        /// </summary>
        AddShape = 3327,

        /// <summary>
        /// 形状编辑次数
        /// </summary>
        ChangedShape = 3328,

        /// <summary>
        /// 删除形状
        /// </summary>
        DeleteShape = 3329,

        /// <summary>
        /// 批注
        /// </summary>
        Remark = 3330,

        /// <summary>
        /// 橡皮擦擦除
        /// </summary>
        EraserErase = 3331,

        /// <summary>
        /// 白板多指
        /// </summary>
        MulitGetsureInWhiteBoard = 3332,

        /// <summary>
        /// 清空笔迹
        /// </summary>
        CleanPen = 3333,

        /// <summary>
        /// 手写笔橡皮擦
        /// </summary>
        StylusEraser = 3334,

        /// <summary>
        /// 手写笔页面切换
        /// </summary>
        StylusPage = 3335,

        /// <summary>
        /// 插入文本数
        /// </summary>
        InsertText = 3336,

        /// <summary>
        /// 插入图片数
        /// </summary>
        InsertImage = 3337,

        /// <summary>
        /// 计时器倒计时时长
        /// </summary>
        CountDownTimeClicked = 3340,

        /// <summary>
        /// 计时器倒计时模式点击
        /// </summary>
        CountDownModeClicked = 3341,

        /// <summary>
        /// 计时器正计时模式点击
        /// </summary>
        ReckonTimeModeClicked = 3342,

        /// <summary>
        /// 计时器开始按钮点击
        /// </summary>
        TimerStartClicked = 3343,

        /// <summary>
        /// 计时器停止按钮点击
        /// </summary>
        TimerStopClicked = 3344,

        /// <summary>
        /// 计时器重置按钮点击
        /// </summary>
        TimerResetClicked = 3345,

        /// <summary>
        /// 计时器放大按钮点击
        /// </summary>
        TimerFullScreenClicked = 3346,

        /// <summary>
        /// 汉字字卡视图
        /// </summary>
        HanziCard = 3401,

        /// <summary>
        /// 英语词典字卡
        /// </summary>
        ECDict = 3402,

        /// <summary>
        /// 数理几何字卡
        /// </summary>
        CubeCard = 3403,

        /// <summary>
        /// 字母字卡
        /// </summary>
        Letter = 3404,

        /// <summary>
        /// 搜索
        /// </summary>
        Search = 3405,

        /// <summary>
        /// 套索开始
        /// </summary>
        LassoBegin = 3406,
        /// <summary>
        /// 套索结束
        /// </summary>
        LassoEnd = 3407,
        /// <summary>
        /// 古诗词字卡
        /// </summary>
        PoetryCard = 3408,
        /// <summary>
        /// 古诗词搜索
        /// </summary>
        PoetrySearch = 3409,
        /// <summary>
        /// 物理字卡(直接点击)
        /// </summary>
        PhysicsClick = 3430,
        /// <summary>
        /// 物理字卡(线)
        /// </summary>
        PhysicsLine = 3431,
        /// <summary>
        /// 物理字卡(平抛器)
        /// </summary>
        PhysicsFlatThrow = 3432,
        /// <summary>
        /// 数学电子卷子
        /// </summary>
        MathBoard = 3433,
        /// <summary>
        /// 化学字卡
        /// </summary>
        ChemistryCard = 3434,
        /// <summary>
        /// 内置化学方程式
        /// </summary>
        InsertChemistryCard = 3435,
        /// <summary>
        /// 几何图形-直线
        /// </summary>
        Line = 3410,
        /// <summary>
        /// 几何图形-三角形
        /// </summary>
        Triangle = 3411,
        /// <summary>
        /// 几何图形-直角三角形
        /// </summary>
        RightTriangle = 3412,
        /// <summary>
        /// 几何图形-矩形
        /// </summary>
        Rectangle = 3413,
        /// <summary>
        /// 几何图形-五边形
        /// </summary>
        Pentagon = 3414,
        /// <summary>
        /// 几何图形-六边形
        /// </summary>
        Hexagon = 3415,
        /// <summary>
        /// 几何图形-多边形
        /// </summary>
        Polygon = 3416,
        /// <summary>
        /// 几何图形-圆
        /// </summary>
        Circle = 3417,
        /// <summary>
        /// 几何图形-椭圆
        /// </summary>
        Ellipse = 3418,
        /// <summary>
        /// 几何图形-扇形
        /// </summary>
        Pie = 3419,

        /// <summary>
        /// Enums serialize as their numbers here, so these values are the codes sent in reports. Do
        /// not renumber them. C# allows two members to share a value, so check for uniqueness when
        /// adding new ones.
        /// </summary>
        BeginSplit = 3441,
        ChangePenColor = 3442,
        SplitWriting = 3443,
        EraserManual = 3444,
        EraserAuto = 3445,
        SplitTime = 3446,
        EndSplit = 3447,
        /// <summary>
        /// Each InPPT entry is its whiteboard counterpart plus 7, e.g. BeginSplit 3441 and
        /// BeginSplitInPPT 3448.
        /// </summary>
        BeginSplitInPPT = 3448,
        ChangePenColorInPPT = 3449,
        SplitWritingInPPT = 3450,
        EraserManualInPPT = 3451,
        EraserAutoInPPT = 3452,
        SplitTimeInPPT = 3453,
        EndSplitInPPT = 3454,

        /// <summary>
        /// 打开文档
        /// </summary>
        OpenDocument = 3501,

        /// <summary>
        /// 打开展台服务
        /// </summary>
        StartAltimeter = 4001,

        /// <summary>
        /// 关闭展台服务
        /// </summary>
        StopAltimeter = 4002,

        /// <summary>
        /// 拍照
        /// </summary>
        Photo = 4003,

        /// <summary>
        /// 开始演示
        /// </summary>
        StartShow = 4004,

        /// <summary>
        /// 停止演示
        /// </summary>
        StopShow = 4005,

        /// <summary>
        /// 切换视频源
        /// </summary>
        ChangSource = 4006,

        /// <summary>
        /// 展台多指
        /// </summary>
        MulitGetsureInAltimeter = 4007,

        /// <summary>
        /// 展示图片
        /// </summary>
        ShowPhoto = 4008,

        /// <summary>
        /// 启用纠正
        /// </summary>
        EnableAutoModifyAnagle = 4009,

        /// <summary>
        /// 启用增强
        /// </summary>
        EnableAutoEnhancePhoto = 4010,

        /// <summary>
        /// 操作系统版本
        /// </summary>
        SystemVersion = 5000,

        /// <summary>
        /// Mac 地址
        /// </summary>
        MacAddress = 5001,

        /// <summary>
        /// 硬盘序列号
        /// </summary>
        SerialNumber = 5002,

        /// <summary>
        /// 主机组合码 UUID
        /// </summary>
        UUID = 5003,

        /// <summary>
        /// BIOS 序列号
        /// </summary>
        BIOSSerialNumber = 5004,

        /// <summary>
        /// BaseBoard 序列号
        /// </summary>
        BaseBoardSerailNumber = 5005,

        /// <summary>
        /// 操作系统位数
        /// </summary>
        OSArchitecture = 5006,

        /// <summary>
        /// 操作系统版本号
        /// </summary>
        OSVersion = 5007,

        /// <summary>
        /// 系统装机方式
        /// </summary>
        SystemMode = 5008,

        /// <summary>
        /// 已注册组织
        /// </summary>
        Organization = 5009,

        /// <summary>
        /// 已注册用户
        /// </summary>
        UserName = 5010,

        /// <summary>
        /// 系统装机日期
        /// </summary>
        InstallDate = 5011,

        /// <summary>
        /// 系统装机方式
        /// </summary>
        Name = 5012,

        /// <summary>
        /// CPU 型号
        /// </summary>
        ProcessorName = 5013,

        /// <summary>
        /// CPU 物理核心数量
        /// </summary>
        NumberOfCores = 5014,

        /// <summary>
        /// 显卡 型号
        /// </summary>
        VideoControllerName = 5015,

        /// <summary>
        /// 物理内存大小总和
        /// </summary>
        TotalPhysicalMemory = 5016,

        /// <summary>
        /// 内存条容量
        /// </summary>
        PhysicalMemoryCapacity = 5017,

        /// <summary>
        /// 硬盘大小
        /// </summary>
        DiskDriveSize = 5018,

        /// <summary>
        /// 硬盘型号
        /// </summary>
        DiskDriveModel = 5019,

        /// <summary>
        /// 屏幕分辨率
        /// </summary>
        Resolution = 5020,

        /// <summary>
        /// 屏幕 显示缩放 ，(DPI缩放)
        /// </summary>
        DPI = 5021,

        /// <summary>
        /// 屏幕刷新率
        /// </summary>
        FPS = 5022,

        /// <summary>
        /// 判断机器是否为厂商内部电脑
        /// </summary>
        IsZenvelin = 5023,

        /// <summary>
        /// 判断机器是否为云运维安装
        /// </summary>
        IsZenvelinCloudOPS = 5024,

        /// <summary>
        /// 搬时动态序列号
        /// </summary>
        OpsSn = 5025,

        /// <summary>
        /// Office版本
        /// </summary>
        OfficeVersion = 5100,

        /// <summary>
        /// WPS版本
        /// </summary>
        WPSVersion = 5101,

        /// <summary>
        /// Office的激活状态
        /// </summary>
        OfficeLicenseStatus = 5102,

        /// <summary>
        /// 周围打开左侧栏的时间
        /// </summary>
        SiderBarRunProcess = 6001,

        /// <summary>
        /// 其他操作过程 执行时长
        /// </summary>
        SiderBarRunOrherProcess = 6002,

        /// <summary>
        /// 屏幕上选中划线
        /// </summary>
        SelectLineInScreen = 7001,

        /// <summary>
        /// 屏幕上选中题干
        /// </summary>
        SelectAtomInScreen = 7002,

        /// <summary>
        /// 屏幕上选中题干划线
        /// </summary>
        SelectAtomAndLineInScreen = 7003,

        /// <summary>
        /// 电子卷子中选中划线
        /// </summary>
        SelectLineInPc = 7004,

        /// <summary>
        /// 电子卷子中选中题干
        /// </summary>
        SelectAtomInPc = 7005,

        /// <summary>
        /// 电子卷子中选中题干划线
        /// </summary>
        SelectAtomAndLineInPc = 7006,

        /// <summary>
        /// 屏幕上编辑划线
        /// </summary>
        EditLineInScreen = 7007,

        /// <summary>
        /// 电子卷子中编辑划线
        /// </summary>
        EditLineInPc = 7008,

        //互动端
        StartApp = 8001,
        AltimeterDotOpera_ChangePage = 8002,
        FCAM_FRAME_AUTO_RECTIFY = 8003,
        FCAM_FRAME_FAST_SHOOT = 8004,
        FCAM_FRAME_SELECT_CAMERA = 8005,
        Camera_Takephoto = 8006,
        Camera_CancelLV = 8007,
        Camera_Exit = 8008,

        //课件
        操作资源_预览操作 = 8009,
        操作资源_保存操作 = 8010,
        操作资源_打开操作 = 8011,
        浏览_PC端课件列表 = 8012,
        浏览_PC端课件预览 = 8013,
        SectionVersionOK = 8014,
        SectionVersionChange = 8015,
        ShowSectionVersion = 8016,

        //白板
        AiOffice = 8017,
        whiteboard_copy = 8018,
        主讲端白板点击白板页图标按钮 = 8019,
        DotPagePointClickOneStroke = 8020,
        AddStaveBgImgCard = 8021,
        ADD_PLAIN_LINE = 8022,
        ADD_PLAIN_TRIANGLE = 8023,
        ADD_PLAIN_RECTANGLETRIANGLE = 8024,
        ADD_PLAIN_QUADRANGLE = 8025,
        ADD_PLAIN_PENTAGON = 8026,
        ADD_PLAIN_HEXAGON = 8027,
        ADD_PLAIN_ELLIPSE = 8028,
        ADD_PLAIN_CIRCLE = 8029,
        ADD_PLAIN_FAN = 8030,
        ADD_PLAIN_POLYGON = 8031,
        Chemist = 8032,
        ole = 8033,
        ModifyLine = 8034,
        ChinaDict = 8035,
        SingleEn = 8036,
        Poet = 8037,
        Verse = 8038,
        Lasso = 8039,
        LassoInputWord = 8040,
        BOARD_SCREEN_LINE_SELECT_SINGLE = 8041,
        BOARD_DOT_LINE_SELECT_SINGLE = 8042,
        BOARD_SCREEN_ELEMENT_SELECT_SINGLE = 8043,
        BOARD_DOT_ELEMENT_SELECT_SINGLE = 8044,
        BOARD_SCREEN_ELEMENT_SELECT_MULTI = 8045,
        BOARD_DOT_ELEMENT_SELECT_MULTI = 8046,
        几何图线段 = 8047,
        几何图三角形 = 8048,
        几何图直角三角形 = 8049,
        几何图矩形 = 8050,
        几何图五边形 = 8051,
        几何图六角形 = 8052,
        几何图圆 = 8053,
        PPT_Zoom_Roll = 8054,
        Choose_Line_Bezier = 8055,
        Choose_Line_Normal = 8056,
        Choose_Text_Normal = 8057,
        Choose_Edit_Normal = 8058,
        PenSize_Change = 8059,
        PenColor_Change = 8060,
        MetroeUnitMode = 8061,
        MetroeRestoreMode = 8062,
        ChooseInkKind = 8063,
        NewInkSiteType = 8064,
        DesktopControlOperation = 8065,
        WhiteboardControlOperation = 8066,
        CLICK_FUNCTION_CARD = 8067,
        SET_FUNCTION = 8068,
        DotBoardOperation = 8069,
        draw_triangle = 8070,
        draw_rectangle = 8071,
        draw_pentagon = 8072,
        draw_hexagon = 8073,
        draw_polygon = 8074,
        draw_ellipse = 8075,
        draw_circle = 8076,
        draw_line = 8077,
        GENERCIC_CLICK_EVENT = 8078,
        Drawingboard_ToolSelect = 8079,
        PPT_SLIDE_INKPEN_IGNORE = 8080,
        INKPEN_DERAW = 8081,
        PPT_INKPEN_DERAW = 8082,
        INKPEN_DERAW_DUAL_SCREEN = 8083,
        白板工具打开 = 8084,
        SetIsSupportTurbo = 8085,
        TeacherUnionId = 8086,
        PPTSplitViewOpen = 8087,
        WhiteBoardSplitViewOpen = 8088,
        PPTSplitViewDuration = 8089,
        WhiteBoardSplitViewDuration = 8090,
        PPTSplitViewClose = 8091,
        WhiteBoardSplitViewClose = 8092,
        PPTSplitViewPenColor = 8093,
        WhiteBoardSplitViewPenColor = 8094,
        PPTSplitViewEraser = 8095,
        WhiteBoardSplitViewEraser = 8096,
        ObjectColor_GuideLine_PapaerClass_Click = 8097,
        ObjectColor_GuideLine_DIYClass_Click = 8098,
        Text_BlankPage_Click = 8099,
        Image_InsertImage_Click = 8100,
        HideTools = 8101,
        UnHideTools = 8102,
        HanziTool_Click = 8103,
        LineTools_Click = 8104,
        ECDict_Click = 8105,
        ShowPoetry = 8106,
        Chemist_Click = 8107,
        physics_Click = 8108,
        physics_LineTool_Click = 8109,
        physics_Flat_LineTool_Click = 8110,
        mathboard_Click = 8111,
        Geometry3D_Click = 8112,
        WhiteBoardReturnDestop = 8113,
        PPTClose = 8114,
        OpenCloud = 8115,

        //工具控件
        DotOpTimerWindow = 8116,
        DotOpTimerView = 8117,
        DotOpTimerPause = 8118,
        DotOpTimerReset = 8119,
        DotOpTimer = 8120,

        //云盘
        进入目录 = 8121,
        OperationBaseWebFile = 8122,
        文件拖动操作次数 = 8123,
        DRAG_FILE = 8124,
        UPLOAD = 8125,
        UPLOAD_FILE = 8126,
        EVENT_CASELOCAL_3116 = 8127,
        ClickFileBack = 8128,
        ClickOtherFile = 8129,
        主页_下载 = 8130,
        主页_开始编辑 = 8131,
        主页_编辑的课件是否被实际打开 = 8132,
        File_Copy = 8133,
        File_Copy_Paste = 8134,
        File_selcted = 8135,
        FileDown = 8136,
        Driver_FolderClick = 8137,
        Driver_SwitchViewModel = 8138,
        Desktop_OpenMiniTypeClick = 8139,
        Driver_OpenMiniTypeClick = 8140,
        Other_OpenMiniTypeClick = 8141,
        openCloudSelectDir = 8142,
        cloudPCOpenSelectDirConfirm = 8143,
        cloudPCOpenSelectDirCancle = 8144,

        //互动
        PAGE_UPLOAD_ID = 8145,
        PAGE_PREVIEW_AND_OPEN_TYPE = 8146,
        PAGE_ADD_TYPE = 8147,
        PAGE_DEL_TYPE = 8148,

        //文档展示
        DOCUMENT_SHOW = 8149,
        Brower = 8150,
        ShowOpen = 8151,

        //登录
        A_LOGOUT = 8152,
        A_Login_End = 8153,
        MAINCLOSE = 8154,
        MAIN_ONLINE_HELP = 8155,
        MAIN_ABOUT = 8156,
        MAIN_SETTING = 8157,
        MAIN_EXIT = 8158,
        EXIT_POPUP = 8159,
        LocalLogin = 8160,
        SelectAccount = 8161,
        LOGIN_WINDOW_SHOW_DOT = 8162,
        EXIT_SCHOOL_DOT = 8163,
        STUDENT_OPEN_WHITEBOARD = 8164,
        CutConnectClick = 8165,

        //白板插件
        canceltakePhoto = 8166,
        canceltakeAlbum = 8167,
        canceltakeRecognizeWord = 8168,
        canceltakeScan = 8169,
        takeAlbumImageData = 8170,
        takePhotoImageData = 8171,
        takeScanImageData = 8172,
        recognizeWordData = 8173,
        takeAlbum = 8174,
        takePhoto = 8175,
        scanDocument = 8176,
        recognizeWord = 8177,
        MessageBoxScoreSubmit = 8178,
        MessageBoxScore = 8179,
        MessageBoxOfflineCheckBox = 8180,
        PHYSICS_TOOL = 8181,
        POETRY = 8182,
        ThreeD = 8183,

        //PPT插件
        LOCAL_FILE_SAVE = 8184,
        MateRibbonBtnWords = 8185,
        MateRibbonBtn4Line = 8186,
        GeneralOperatePPTSave = 8187,
        MateRibbonBtnMath = 8188,
        MateRibbonBtnPhysical = 8189,
        MateRibbonBtnPoetry = 8190,
        MateRibbonBtnChemist = 8191,
        InsertCube = 8192,
        InsertHanzi = 8193,
        InsertEnglish = 8194,
        InsertLetter = 8195,
        InsertPoetry = 8196,
        InsertPhysicsFlatThrow = 8197,
        InsertMath = 8198,
        InsertChemist = 8199,

        //主程序
        MODULE_CHANGED = 8200,
        SHOWCLOUD = 8201,
        AppModuleChange = 8202,
        BannerError = 8203,
        CloudUploadCourseBegin = 8204,
        BannerCommit = 8205,
        BannerClick = 8206,
        CheckBannerDot = 8207,
        Click3001 = 8208,
        Session3123 = 8209,
    }
}
