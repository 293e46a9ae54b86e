using System;

namespace EventCore
{
    /// <summary>
    /// 事件数据基类。EventId 默认为 0，按类型触发的事件不必设置；固定标识的子类重写 EventId。
    /// </summary>
    public class EventData : IEventData
    {
        /// <summary>
        /// 事件标识
        /// </summary>
        public virtual long EventId { get; protected set; }

        /// <summary>
        /// 事件产生时间，构造时取当前时间
        /// </summary>
        public DateTime EventTime { get; protected set; }

        /// <summary>
        /// 事件源
        /// </summary>
        public object EventSource { get; protected set; }

        /// <summary>
        /// 事件目标
        /// </summary>
        public object Target { get; protected set; }

        public EventData() : this(null, null)
        {
        }

        public EventData(object sender, object target)
        {
            EventTime = DateTime.Now;
            EventSource = sender;
            Target = target;
        }
    }

    /// <summary>
    /// 带内容的事件数据
    /// </summary>
    public class EventData<T> : EventData
    {
        /// <summary>
        /// 事件内容
        /// </summary>
        public T Content { get; protected set; }

        public EventData()
        {
        }

        public EventData(long eventId, T content)
        {
            EventId = eventId;
            Content = content;
        }
    }
}
