/*
 * Answers a side-bar query with the position field plus the full button list under item.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MateLuncher.Data.SiderBar
{
    public class QuerySiderBarAnswerModel : QuerySiderBarModel
    {
        /// <summary>
        /// 所有列表
        /// </summary>
        [JsonProperty("item")]
        public List<SiderBarItemModel> SlideBars { get; set; }
    }
}
