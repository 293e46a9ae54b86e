using EventCore;

namespace Com.Zenvelin.AppInteraction.Event
{
    /// <summary>
    /// 图片操作消息：Command 为 Rotate、Reduce 或 Enlarge
    /// </summary>
    public class PicControlEventMsg : EventData
    {
        public string Command { get; set; }
    }
}
