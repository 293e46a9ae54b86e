namespace RG.WPF.SolidGeometry.Utils
{
    /// <summary>
    /// Kinds of recorded editing operation; the names match GeometryMode but there is no Default
    /// member.
    /// </summary>
    public enum OperationType
    {
        Stretch,//拉伸
        Rotate,//旋转
        Fill,//插入文本或视频
        Unfold,//面展开
        Animation = Unfold,//展开动画（白板卡片的叫法）
    }

}
