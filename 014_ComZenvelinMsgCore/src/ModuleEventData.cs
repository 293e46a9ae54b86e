/*
 * Wraps a numeric id and a string payload as an EventCore EventData, exposing the id through the
 * overridden EventId.
 */
using EventCore;
using Newtonsoft.Json;
using System;

namespace Com.Zenvelin.MsgCore
{
    /// <summary>
    /// 小助手系统事件
    /// </summary>
    public class ModuleEventData : EventData
    {
        /// <summary>
        /// 事件标识
        /// </summary>
        private readonly long eventId;
        public override long EventId => eventId;

        /// <summary>
        /// 事件参数
        /// </summary>
        private readonly string eventParams;

        public string EventParams => eventParams;

        /// <summary>
        /// A default instance has id 0 and an empty payload.
        /// </summary>
        public ModuleEventData()
        {
            this.eventId = 0 ;
            this.eventParams = string.Empty;
        }

        /// <summary>
        /// 事件处理
        /// </summary>
        /// <param name="protoId"></param>
        /// <param name="moduleMsg"></param>
        public ModuleEventData(Int64 protoId,string moduleMsg ):this()
        {
            // Runs after the parameterless constructor, so these assignments replace its defaults;
            // readonly fields may be assigned in both.
            this.eventId = protoId;
            this.eventParams = moduleMsg;
        } 
    }
}
