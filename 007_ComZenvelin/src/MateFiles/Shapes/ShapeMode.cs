namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 组合命中结果: NONE 未命中, B 命中整体
    /// </summary>
    public enum ShapeMode
    {
        NONE = -1,
        B = ControlIdentifier.Center,
    }
}
