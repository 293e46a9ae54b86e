/*
 * Models a JSON message envelope carrying an id, a command, typed parameters, an optional status
 * and a reason, alongside two payload models for state and info data. The command is read and
 * written by its enum name through a custom converter, and the status by name through the
 * library's string enum converter. ToString gives the compact JSON form of an envelope.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace QUARARIX.Data
{
    /// <summary>
    /// 数据协议
    /// </summary>
    public class ProtocolJsonData<T>
    {
        /// <summary>
        /// id
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }
        /// <summary>
        /// cmd
        /// </summary>
        [JsonProperty("cmd")]
        [JsonConverter(typeof(CmdDataTypeConverter))]
        public CmdDataType Cmd { get; set; }
        /// <summary>
        /// params
        /// </summary>
        [JsonProperty("params")]
        public T Params { get; set; }
        /// <summary>
        /// status
        /// </summary>
        [JsonProperty("status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DataState? Status { get; set; }
        /// <summary>
        /// reason
        /// </summary>
        [JsonProperty("reason")]
        public string Reason { get; set; }

        public override string ToString()
        {
            // Ignoring nulls leaves an unset Status or Reason, or null Params, out of the output
            // instead of writing explicit nulls.
            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            return JsonConvert.SerializeObject(this, Formatting.None, jsonSerializerSettings);
        }
    }

    /// <summary>
    /// cmd 以名称收发；未知名称或 null 读作 None
    /// </summary>
    public class CmdDataTypeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(CmdDataType) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            CmdDataType result;
            // A JSON null gives no value, so TryParse fails and None is returned; matching is
            // case-sensitive, so "quararix_info" also falls to None, while numeric text parses
            // too, so "2" yields QUARARIX_Info.
            if (Enum.TryParse<CmdDataType>(reader.Value?.ToString(), out result))
            {
                return result;
            }
            return CmdDataType.None;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes the name, so QUARARIX_State is sent as the string "QUARARIX_State"; a null
            // value writes a JSON null.
            writer.WriteValue(value?.ToString());
        }
    }

    /// <summary>
    /// QUARARIX 状态
    /// </summary>
    public class QUARARIXStateModel
    {
        /// <summary>
        /// 异常代码
        /// </summary>
        public int ErrorCode { get; set; }
        /// <summary>
        /// 错误信息
        /// </summary>
        public string Error { get; set; }
    }

    /// <summary>
    /// QUARARIX 消息信息
    /// </summary>
    public class QUARARIXInfoModel
    {
        /// <summary>
        /// 客户端连接数量
        /// </summary>
        public int ClientCount { get; set; }
        /// <summary>
        /// 队列数量
        /// </summary>
        public long QueueCount { get; set; }
        /// <summary>
        /// 启动时间
        /// </summary>
        public string StartTime { get; set; }
        /// <summary>
        /// 信息
        /// </summary>
        public string Info { get; set; }

    }
}
