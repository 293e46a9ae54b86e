namespace Com.Zenvelin.MsgCore
{
    /**
     * 各模块协议封装类型
     */
    public class ModuleMsgType
    {
        //基础协议：小助手初始化完成
        public const long BaseType = 0L;

        //Token设置
        public const long SetToken = 1L;

        //Service服务设置
        public const long SetService = 2L;

        //EDU用户信息
        public const long SetUserInfo = 3L;

        //快捷方式-同行播报分享Mate消息
        public const long MateMsg = 4L;
        
        //客户端消息
        public const long AppMsg = 5;

        /**
         * 演台讲台通讯消息
         */
        public const long Showcase = 6;
        //namepipe转发消息
        public const long NamePipeMsg = 10;
        //云盘消息
        public const long CloudMsg = 12;
        //打开PC端资源
        public const long OpenResource = 13;
        //电子白板信息
        public const long InfoOnAlimeterWhiteBoard = 14;
        //资源关闭
        public const long CloseResource = 15;
        //截图预览

        public const long ShowAppPic = 16;
        //小助手关闭
        public const long MateClose = 17;
        // Gesture界面
        public const long ShowGesture = 18;
        //跳转我的资源
        public const long CloudGoToMySource = 19;

        //保存PPT到云盘
        public const long SavePPTToCloud = 20;

        // 窗口最小化
        public const long WindowMinimize = 21;

        //电子白板PC情景模式，删除所有页面
        public const long PcModeWhiteBoardDeletePage = 22;

        //窗口关闭指令
        public const long WindowClose = 23L;

        // 物理实验窗口打开
        public const long PhysicsMsg = 24L;

        // TURBOWin更改发送的消息
        public const long TurboWinChangedMsg = 25L;

        //Json字典数据
        public const long SetJsonInfo = 100;

        // 客户端消息弹窗
        public const long TipWindowMsg = 301;

        // 离线下载切换信息
        public const long OnlineDownloadSendMsg = 302;

        // 小助手开始上传日志
        public const long StartUploadLog = 303;

        // 触控笔插拔事件
        public const long StyluspluglnDownEvent = 304;
    }
}
