using Newtonsoft.Json;

namespace MateLuncher.Data.Screen
{
    /// <summary>
    /// 加速书写区域信息对象
    /// </summary>
    public class TurboRegionModel
    {
        /// <summary>
        /// 区域ID
        /// </summary>
        [JsonProperty("regionID")]
        public int RegionID { get; set; }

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
