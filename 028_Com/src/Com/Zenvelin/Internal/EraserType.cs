namespace Com.Zenvelin.Internal
{
    /// <summary>
    /// 橡皮擦形状
    /// Normal is the round eraser (a circle at each end of the sweep joined by a band); it is the
    /// default value, which the whiteboard's eraser passes.
    /// </summary>
    public enum EraserType
    {
        Normal = 0,
        Rectangle = 1,
    }
}
