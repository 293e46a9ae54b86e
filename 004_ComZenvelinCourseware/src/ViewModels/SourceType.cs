namespace Com.Zenvelin.Courseware.ViewModels
{
    /// <summary>
    /// 课件的资源类型，由扩展名得出
    /// </summary>
    public enum SourceType
    {
        课件 = 1,
        文档 = 2,
        图片 = 3,
        音频 = 4,
        视频 = 5,
        其他 = 6
    }
}
