namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 边界矩形的命中区域
    /// </summary>
    public static class BoundRect
    {
        /// <summary>
        /// 命中内容区 (移动)
        /// </summary>
        public const int Content = (int)ControlIdentifier.Center;
    }
}
