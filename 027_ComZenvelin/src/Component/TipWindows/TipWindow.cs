namespace Com.Zenvelin.Component.TipWindows
{
    /// <summary>
    /// 提示窗：callers name the self-closing notice TipWindow; it is NetErrorWindow, whose Show and
    /// CloseMsg they call.
    /// </summary>
    public class TipWindow : NetErrorWindow
    {
    }
}
