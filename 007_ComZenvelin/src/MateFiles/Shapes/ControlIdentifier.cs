namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 选中框操作点序号: 0 为旋转, 1-9 为 3x3 的缩放点 (5 为中心, 即移动), 与画布 UpdateCursor 的光标一致
    /// </summary>
    public enum ControlIdentifier
    {
        Rotate = 0,
        LeftTop = 1,
        Top = 2,
        RightTop = 3,
        Left = 4,
        Center = 5,
        Right = 6,
        LeftBottom = 7,
        Bottom = 8,
        RightBottom = 9,
    }
}
