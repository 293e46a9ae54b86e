/*
 * Pairs the parsed protocol JSON with its source text. TcpHead.ToJsonTypeData builds it.
 */
using MateLuncher.Data;

namespace MateLuncher.Communication.Models
{
    public class JsonTypeData
    {
        public ProtocolJsonData<object> JsonData { get; }

        public string Json { get; }

        public JsonTypeData(ProtocolJsonData<object> jsonData, string json)
        {
            JsonData = jsonData;
            Json = json;
        }
    }
}
