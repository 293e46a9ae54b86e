using Com.Zenvelin.MsgCore;

namespace Com.Zenvelin.MateAddin.Models
{
    /// <summary>
    /// 事件总线上本程序发出的事件Id
    /// </summary>
    public enum EventTypeEnum : long
    {
        /// <summary>
        /// 在线下载进度(OnlineDownloadHelper 按此Id侦听)
        /// </summary>
        AppInitAll = ModuleMsgType.OnlineDownloadSendMsg
    }
}
