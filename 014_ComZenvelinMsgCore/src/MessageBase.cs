/*
 * Defines the JSON message envelope: a base class carries serial id, command, status and reason,
 * and a generic subclass adds a typed payload stored under the params key for Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;


namespace Com.Zenvelin.MsgCore
{
    /*
     * 消息格式基类
     */ 
    public class MessageBase
    {
        /// <summary>
        /// 序列号
        /// </summary>
        private long serialid;
        /// <summary>
        /// Serialized under the lowercase key serialid, and the other properties likewise map to
        /// lowercase keys.
        /// </summary>
        [JsonProperty("serialid")]
        public long Serialid { get => serialid; set => serialid = value; }

        /// <summary>
        /// 用于区分功能模块
        /// </summary>
        private long cmd;
        [JsonProperty("cmd")]
        public long Cmd { get => cmd; set => cmd = value; }

        /// <summary>
        /// 接口返回状况
        /// </summary>
        private string status;
        [JsonProperty("status")]
        public String Status { get => status; set => status = value; }

        /// <summary>
        /// 协议失败原因
        /// </summary>
        private string reason;
        [JsonProperty("reason")]
        public String Reason { get => reason; set => reason = value; }
    }

    /// <summary>
    /// The payload holds default(T) until MsgParams is set.
    /// </summary>
    public class MessageBase<T>:MessageBase
    {
        private  T msgParams;
        [JsonProperty("params")]
        public T MsgParams { get => msgParams; set => msgParams = value; }
    }
}
