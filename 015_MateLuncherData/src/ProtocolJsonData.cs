/*
 * Defines the JSON envelopes for protocol messages: an id, a command, typed params, an optional
 * status and a reason, plus a pver field in the two derived shapes. ToString on each envelope
 * produces compact JSON that leaves out null fields. Commands in ProtocolJsonData go through
 * CmdDataTypeConverter, which writes the member name and reads names or numbers.
 * ScreenProtocolDataBase uses StringEnumConverter for the same field.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data
{
    /// <summary>
    /// 协议数据
    /// </summary>
    public class ProtocolJsonData<T>
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("cmd")]
        [JsonConverter(typeof(CmdDataTypeConverter))]
        public CmdDataType Cmd { get; set; }

        [JsonProperty("params")]
        public T Params { get; set; }
        [JsonProperty("status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DataState? Status { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        public override string ToString()
        {
            // Ignoring nulls drops an unset Status, Reason or Params. Id is an int, so it is still
            // written, as 0 if never set.
            var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            return Newtonsoft.Json.JsonConvert.SerializeObject(this,Formatting.None, settings);
        }
    }

    public class CmdDataTypeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(CmdDataType) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            var id = reader.Value?.ToString();
            CmdDataType result;
            // TryParse here is case-sensitive and accepts names or numeric strings. "keeplive" or
            // "1" give keeplive, "KeepLive" or a null token give None, and "999" succeeds as an
            // unnamed value.
            if (Enum.TryParse<CmdDataType>(id, out result))
            {
                return result;
            }
            else
            {
                return CmdDataType.None;
            }

        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes the member name as a string, for example "shakehand"; an unnamed value writes
            // its digits.
            writer.WriteValue(value?.ToString());
        }
    }

    /// <summary>
    /// 包含pver的数据结构协议
    /// </summary>
    public class PverProtocalData : ProtocolJsonData<object>
    {
        /// <summary>
        /// Defaults to 1, so serialized messages carry pver 1 unless it is set.
        /// </summary>
        [JsonProperty("pver")]
        public int Pver { get; set; } = 1;
    }

    /// <summary>
    /// 放开了服务和宿主ID
    /// </summary>
    public class ScreenProtocolData<T> : ScreenProtocolDataBase
    {
        [JsonProperty("params")]
        public T Params { get; set; }
    }
    public class ScreenProtocolDataBase
    {
        [JsonProperty("pver")]
        public int pver { get; set; } = 1;
        [JsonProperty("cmd")]
        [JsonConverter(typeof(StringEnumConverter))]
        public CmdDataType Cmd { get; set; }

        [JsonProperty("status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DataState? Status { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }
        [JsonProperty("type")]
        public int Type { get; set; }
        public int sequence { get; set; }
        public override string ToString()
        {
            var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            return Newtonsoft.Json.JsonConvert.SerializeObject(this,Formatting.None, settings);
        }
    }
}
