using EventCore;

namespace Com.Zenvelin.AppInteraction.Event
{
    /// <summary>
    /// 切换显示的照片页：Index 为页码(0 为取景页)
    /// </summary>
    public class ChangePhotoEventMsg : EventData
    {
        public int Index { get; set; }
    }
}
