using Com.Zenvelin.MsgCore;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// 画笔设置发往模块总线的消息 Id (宿主窗口按 MsgCore 的这些编号接收)
    /// </summary>
    public enum MsgTypeDef : long
    {
        /// <summary>
        /// 选中一笔成形 (荧光笔)，参数 "oneStroke"
        /// </summary>
        ClientMsgType_ShowOneStroke = ModuleMsgType.ShowGesture,

        /// <summary>
        /// 一笔成形开关
        /// </summary>
        ClientMsgType_ClickOneStrokeOnOff = WhiteBoardMsg.OneStrokeSet,
    }
}
