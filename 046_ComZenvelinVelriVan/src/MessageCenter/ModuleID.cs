using Com.Zenvelin.MsgCore;

namespace Com.Zenvelin.VelriVan.MessageCenter
{
    /// <summary>
    /// 主程序转给各模块的总线事件号，取自 ModuleMsgType
    /// </summary>
    public enum ModuleID : long
    {
        //打开/关闭资源窗口(ParentHandleModel)
        CloudModule = ModuleMsgType.OpenResource,
        //电子白板信息
        ConnectModule = ModuleMsgType.InfoOnAlimeterWhiteBoard,
        //截图预览
        ScreenCaptureModule = ModuleMsgType.ShowAppPic,
        //手势配置
        TouchModule = ModuleMsgType.ShowGesture,
        //保存PPT到云盘
        PPTModule = ModuleMsgType.SavePPTToCloud,
        //在线下载进度
        OnlineDownloadModule = ModuleMsgType.OnlineDownloadSendMsg,
    }
}
