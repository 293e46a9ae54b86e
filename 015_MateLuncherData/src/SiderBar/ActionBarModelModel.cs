/*
 * Wraps one ActionBarModel under the JSON key item for side-bar action messages.
 */
using Newtonsoft.Json;

namespace MateLuncher.Data.SiderBar
{
    public class ActionBarModelModel:SiderBarBaseModel
    {
        /// <summary>
        /// 侧边栏按钮的操作
        /// </summary>
        [JsonProperty("item")]
        public ActionBarModel ActionBarModel { get; set; }
    }
}
