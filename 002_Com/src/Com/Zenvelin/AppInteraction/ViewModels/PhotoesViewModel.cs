namespace Com.Zenvelin.AppInteraction.ViewModels
{
    /// <summary>
    /// 照片列表的数据上下文
    /// </summary>
    public class PhotoesViewModel : NotifyObject
    {
    }
}
