using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MateLuncher.Data.SIM
{
    /// <summary>
    /// SIM请求显示Toast对像
    /// </summary>
    public class ToastModel
    {
        /// <summary>
        /// 1显示，0隐藏
        /// </summary>
        public int action { get; set; }
        /// <summary>
        /// 1常规批示，2进度条形式
        /// </summary>
        public int show_type { get; set; }
        /// <summary>
        /// 显示的文字信息
        /// </summary>
        public string tip { get; set; }
        /// <summary>
        /// 显示的时长（秒）
        /// </summary>
        public int show_time { get; set; }
    }
}
