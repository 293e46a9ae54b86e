namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 图形改变方式 (MoveTo 的 index): 两者都按比例缩放并旋转, 其余为平移, 与批注跟随的 9/11 相同
    /// </summary>
    public static class ShapeChangedType
    {
        public const int ResizeBottomRight = (int)ControlIdentifier.RightBottom;

        public const int Move = 11;
    }
}
