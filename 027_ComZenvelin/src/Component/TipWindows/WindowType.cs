namespace Com.Zenvelin.Component.TipWindows
{
    /// <summary>
    /// MsgInfo.WindowType 的取值：InitEventHandle 对 TIP 显示提示窗，其它显示消息框
    /// </summary>
    public static class WindowType
    {
        public const int NORMAL = 0;

        public const int TIP = 1;
    }
}
