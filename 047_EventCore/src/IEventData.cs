using System;

namespace EventCore
{
    /// <summary>
    /// 事件总线上传递的事件数据
    /// </summary>
    public interface IEventData
    {
        /// <summary>
        /// 事件标识，按标识注册的处理器以它匹配
        /// </summary>
        long EventId { get; }

        /// <summary>
        /// 事件产生时间
        /// </summary>
        DateTime EventTime { get; }

        /// <summary>
        /// 事件源，触发时作为 sender 传给处理器
        /// </summary>
        object EventSource { get; }
    }
}
