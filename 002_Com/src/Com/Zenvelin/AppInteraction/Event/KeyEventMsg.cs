using EventCore;

namespace Com.Zenvelin.AppInteraction.Event
{
    /// <summary>
    /// 高拍仪按键消息：KeyValue 为按键值("8"拍照、"9"打开窗口)，或设备插拔("Open"/"Closed")
    /// </summary>
    public class KeyEventMsg : EventData
    {
        public string KeyValue { get; set; }
    }
}
