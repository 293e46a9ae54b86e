namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 轮廓的绘制方式
    /// </summary>
    public enum PaintStyle
    {
        Fill,
        Stroke,
        FillAndStroke,
    }
}
