using System.Collections.Generic;
using Newtonsoft.Json;

namespace MateLuncher.Data.Screen
{
    /// <summary>
    /// Uses the same l/t/r/b keys as TurboRegionModel, but sends a list of SingleRegion bounds
    /// under one regionID. Operate is a free string, not an enum. UnRegions is null when "regions"
    /// is absent.
    /// </summary>
    public class UnTurboRegion
    {
        /// <summary>
        /// 区域ID
        /// </summary>
        [JsonProperty("regionID")]
        public int RegionID { get; set; }
        /// <summary>
        /// 加速书写禁用模式，禁止放开标记
        /// </summary>
        [JsonProperty("op")]
        public string Operate { get; set; }
        /// <summary>
        /// 区域集合对象
        /// </summary>
        [JsonProperty("regions")]
        public List<SingleRegion> UnRegions { get; set; }
    }
    /// <summary>
    /// 区域对象
    /// </summary>
    public class SingleRegion
    {
        /// <summary>
        /// 左边边界
        /// </summary>
        [JsonProperty("l")]
        public int Left { get; set; }

        /// <summary>
        /// 顶部边界
        /// </summary>
        [JsonProperty("t")]
        public int Top { get; set; }

        /// <summary>
        /// 右边边界
        /// </summary>
        [JsonProperty("r")]
        public int Right { get; set; }

        /// <summary>
        /// 底部边界
        /// </summary>
        [JsonProperty("b")]
        public int Bottom { get; set; }
    }
}
