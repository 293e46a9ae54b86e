using Newtonsoft.Json;
using System;

namespace MateLuncher.Data.SiderBar
{
    /// <summary>
    /// 侧边栏按钮状态操作
    /// </summary>
    public class StatusModel : SiderBarBaseModel
    {
        /// <summary>
        /// 侧边栏按钮ItemID
        /// </summary>
        [JsonProperty("itemID")]
        public Int32 ItemID { get; set; }

        /// <summary>
        /// 1显示0隐蔽
        /// </summary>
        [JsonProperty("status")]
        public Int32 Status { get; set; }
    }
}
