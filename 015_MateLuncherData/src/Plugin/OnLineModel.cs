/*
 * Reports an IP address as online or offline; the state is written as "on" or "off".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace MateLuncher.Data.Plugin
{
    public class OnLineModel
    {
        public string IPAddress { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public OnLineState State { get; set; }
    }

    public enum OnLineState
    {
        off,
        on
    }
}
