using Newtonsoft.Json;

namespace MateLuncher.Data.Screen
{
    /// <summary>
    /// 开始加速书写
    /// </summary>
    public class TurboStartModel
    {
        /// <summary>
        /// 笔刷大小
        /// </summary>
        [JsonProperty("size")]
        public double Size { get; set; }

        /// <summary>
        /// 笔刷左上角相对屏幕原点的x坐标，以逻辑像素为单位
        /// </summary>
        [JsonProperty("startX")]
        public double StartX { get; set; }

        /// <summary>
        /// 笔刷左上角相对屏幕原点的y坐标，以逻辑像素为单位
        /// </summary>
        [JsonProperty("startY")]
        public double StartY { get; set; }

        /// <summary>
        /// 笔刷初始坐标beginX相对webview左上角的x坐标位置，以逻辑像素为单位
        /// </summary>
        [JsonProperty("windowX")]
        public double WindowX { get; set; }

        /// <summary>
        /// 笔刷初始坐标beginY相对webview左上角的y坐标位置，以逻辑像素为单位
        /// </summary>
        [JsonProperty("windowY")]
        public double WindowY { get; set; }

        /// <summary>
        /// 笔刷初始坐标所在webview的宽度
        /// </summary>
        [JsonProperty("windowW")]
        public double WindowW { get; set; }

        /// <summary>
        /// 笔刷初始坐标所在webview的高度
        /// </summary>
        [JsonProperty("windowH")]
        public double WindowH { get; set; }

        /// <summary>
        /// 是屏幕的宽
        /// </summary>
        [JsonProperty("screenW")]
        public double ScreenW { get; set; }

        /// <summary>
        /// 是屏幕的高
        /// </summary>
        [JsonProperty("screenH")]
        public double ScreenH { get; set; }

        /// <summary>
        /// 笔刷类型
        /// </summary>
        [JsonProperty("stylusType")]
        public int StylusType { get; set; }

        /// <summary>
        /// 手指数
        /// </summary>
        [JsonProperty("fingerCount")]
        public int FingerCount { get; set; }

        /// <summary>
        /// 书写颜色
        /// </summary>
        [JsonProperty("color")]
        public string Color { get; set; } = string.Empty;

        /// <summary>
        /// 区域的ID
        /// </summary>
        [JsonProperty("regionID")]
        public int RegionId { get; set; }
    }
}
