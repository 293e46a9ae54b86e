namespace RG.WPF.Chinese.Controls
{
    /// <summary>
    /// 格子向卡片发出的编辑、移动请求
    /// </summary>
    public enum CharacterEventMode
    {
        InsertLeft,
        InsertRigth,
        Backspace,
        MoveLeft,
        MoveRight,
        Selected,
        Deleting,
        DeletingBack,
        Speech,
        PlayAnimation,
        GotFocus,
        LostFocus,
        TextChanged
    }
}
