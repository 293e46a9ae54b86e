/*
 * Adds a boolean "delivered" field, read and written through Newtonsoft.Json, to the sidebar base
 * model.
 */
using Newtonsoft.Json;

namespace MateLuncher.Data.SiderBar
{
    public class QuerySiderBarAndroidAnswerModel : SiderBarBaseModel
    {
        [JsonProperty("delivered")]
        public bool Delivered { get; set; }
    }
}
