namespace RG.WPF.SolidGeometry.Constans
{
    /// <summary>
    /// Display and editing mode; Default is the first member, so it is the zero value.
    /// </summary>
    public enum GeometryMode
    {
        Default,//默认
        Stretch,//拉伸
        Rotate,//旋转
        Fill,//插入文本或视频
        Unfold,//面展开
        Expand = Unfold,//展开（白板卡片的叫法）
        Model = Default,//模型显示，同默认
        None = Default,//无编辑状态，同默认
    }
}
