namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// 画笔设置发往模块总线的消息 Id (接在 MsgCore.ModuleMsgType 的编号之后)
    /// </summary>
    public enum MsgTypeDef : long
    {
        /// <summary>
        /// 选中一笔成形 (荧光笔)
        /// </summary>
        ClientMsgType_ShowOneStroke = 305,

        /// <summary>
        /// 一笔成形开关
        /// </summary>
        ClientMsgType_ClickOneStrokeOnOff = 306,
    }
}
