using Newtonsoft.Json;
using System;

namespace MateLuncher.Data.SiderBar
{
    /// <summary>
    /// 侧边栏单一按钮结构
    /// </summary>
    public class SiderBarItemModel : SiderBarBaseModel
    {
        /// <summary>
        /// 侧边栏按钮ItemID
        /// </summary>
        [JsonProperty("itemID")]
        public Int64 ItemID { get; set; }

        /// <summary>
        /// 来源 1服连接1670之前的老应用, 2平台升级之后的新应用 3教学机本地（白板）应用
        /// </summary>
        [JsonProperty("fromApp")]
        public Int32 FromApp { get; set; }

        /// <summary>
        /// 显示位置 左侧渲染--1 右侧渲染--2
        /// </summary>
        [JsonProperty("position")]
        public Int32 Position { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// 显示优先级 1--10
        /// </summary>
        [JsonProperty("priority")]
        public Int32 Priority { get; set; }

        /// <summary>
        /// 返回JSON 类型{"action":"source", "actionParam":"currentsource"}
        /// </summary>
        [JsonProperty("actionParam")]
        public string ActionParam { get; set; }

        /// <summary>
        /// 应用别名
        /// </summary>
        [JsonProperty("alias")]
        public string Alia { get; set; }

        /// <summary>
        /// 1显示0隐蔽
        /// </summary>
        [JsonProperty("status")]
        public Int32 Status { get; set; }

        /// <summary>
        /// Normal icon address; IconUrl2 holds the highlighted one. ItemID is Int64 here but Int32
        /// in StatusModel and ActionBarModel, so ids passed between them must stay within the Int32
        /// range. IconResId is also Int64.
        /// </summary>
        [JsonProperty("iconUrl")]
        public string IconUrl { get; set; }
        /// <summary>
        /// 高亮地址
        /// </summary>
        [JsonProperty("iconUrl2")]
        public string IconUrl2 { get; set; }

        /// <summary>
        /// iconUrl文件存在于SCC110上的资源ID，后续逻辑可通过该字段判断第1步需要访问SCC1000侧边栏服务还是直接访问OPS服务器。以目前签署的协议上限为准。
        /// </summary>
        [JsonProperty("iconResId")]
        public Int64 IconResId { get; set; }

        /// <summary>
        /// iconUrl文件的md5值，后续逻辑可通过该字段判断第2步访问该图片时是否需要清除OPS图片缓存。
        /// </summary>
        [JsonProperty("iconMD5")]
        public string MD5 { get; set; }
    }
}
