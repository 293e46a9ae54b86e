namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 命中的按钮 (HitShape 的返回值, -1 为未命中)
    /// </summary>
    public enum HitButton
    {
        RotateButtons = ControlIdentifier.Rotate,
    }
}
