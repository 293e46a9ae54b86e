/*
 * Extends StatusModel's itemID and status with a title; the Action property maps to the JSON key
 * actionParam.
 */
using Newtonsoft.Json;
using System;

namespace MateLuncher.Data.SiderBar
{
    public class ActionBarModel : StatusModel
    {
        /// <summary>
        /// title
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// 操作后面一部分，被action控制访问
        /// </summary>
        [JsonProperty("actionParam")]
        public string Action { get; set; }
    }
}
