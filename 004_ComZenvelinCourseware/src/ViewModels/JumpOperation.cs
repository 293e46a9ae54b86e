namespace Com.Zenvelin.Courseware.ViewModels
{
    /// <summary>
    /// 翻页操作
    /// </summary>
    public enum JumpOperation
    {
        GoHome,
        GoPrePrevious,
        GoNext,
        GoEnd
    }
}
