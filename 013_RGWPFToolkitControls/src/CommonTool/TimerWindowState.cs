namespace RG.WPF.Toolkit.Controls.CommonTool
{
    /// <summary>
    /// 计时器窗口状态：倒计时/正计时 各有 正常、最小、最大 三种
    /// </summary>
    public enum TimerWindowState
    {
        DownNormal,
        DownMin,
        DownMax,
        UpNormal,
        UpMin,
        UpMax,

        // The timer program (001) reads and sets the same states under these names: its nudge on
        // a repeated launch groups the normal views (None, OpenCirc) apart from the small ones
        // (MinCirc, CloseMax), and on losing focus it steps a maximised timer through its normal
        // view down to its small one (OpenMax -> OpenCirc -> CloseMax, otherwise None -> MinCirc).
        None = DownNormal,
        MinCirc = DownMin,
        OpenCirc = UpNormal,
        CloseMax = UpMin,
        OpenMax = UpMax,
    }
}
