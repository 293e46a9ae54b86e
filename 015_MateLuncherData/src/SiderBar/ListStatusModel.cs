using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.SiderBar
{
    /// <summary>
    /// 批量操作侧边栏
    /// </summary>
    public class ListStatusModel : SiderBarBaseModel
    {
        /// <summary>
        /// 新的状态 999---表示都显示，0--都不显示
        /// </summary>
        [JsonProperty("newStatus")]
        public Int32 NewStatus { get; set; } = 999;

        /// <summary>
        /// 模块显示状态列表
        /// </summary>
        [JsonProperty("item")]
        public List<StatusModel> StatusModels { get; set; }

    }
}
