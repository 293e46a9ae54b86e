using Newtonsoft.Json;
using System;

namespace MateLuncher.Data.SiderBar
{
    /// <summary>
    /// 查询侧边栏结构
    /// </summary>
    public class QuerySiderBarModel : SiderBarBaseModel
    {
        /// <summary>
        /// 侧边栏显示位置 左侧--1 右侧--2，查询时无意义
        /// </summary>
        [JsonProperty("position")]
        public Int32 Position { get; set; }
    }
}
