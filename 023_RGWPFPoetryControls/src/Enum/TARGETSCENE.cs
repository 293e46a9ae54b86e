namespace RG.WPF.Poetry.Controls.Enum
{
    /// <summary>
    /// WHITEBOARD is 0, so an unset value means the whiteboard.
    /// </summary>
    public enum TARGETSCENE
    {
        WHITEBOARD,
        POWERPOINT
    }
}
