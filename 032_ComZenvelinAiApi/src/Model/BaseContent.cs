/*
 * Generic reply envelope: success and msg map by name, while Content binds to a key named Content.
 */
using Newtonsoft.Json;

namespace Com.Zenvelin.AiApi.Model
{
    public class BaseContent<T>
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("msg")]
        public string Message { get; set; }

        public T Content { get; set; }
    }
}
