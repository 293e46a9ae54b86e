namespace Com.Zenvelin.MateFiles.Shapes.Multipoint
{
    /// <summary>
    /// 多点笔迹的命中结果 (-1 为未命中)
    /// </summary>
    public enum CtrlHit
    {
        Move = ControlIdentifier.Center,
    }
}
