/*
 * Query that GetDuowenResult sends as JSON, with each property written under its lowercase key.
 * The constructor defaults match the fixed query string Recognize builds: os windows, multi 0,
 * count 10, box 0. SK has no default and stays null until set.
 */
using Newtonsoft.Json;

namespace Com.Zenvelin.AiApi.Model
{
    public class DuowenQueryModel
    {
        public DuowenQueryModel()
        {
            OS = "windows";
            Multi = 0;
            Count = 10;
            Box = 0;
        }

        /// <summary>
        /// 唯一标识符
        /// </summary>
        [JsonProperty("sk")]
        public string SK { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        [JsonProperty("os")]
        public string OS { get; set; }

        /// <summary>
        /// 是否识别包含多个字符
        /// </summary>
        [JsonProperty("multi")]
        public int Multi { get; set; }

        /// <summary>
        /// 返回候选词的个数(0-30)
        /// </summary>
        [JsonProperty("count")]
        public int Count { get; set; }

        /// <summary>
        /// 提交接口类型：0为提交字符串，1为提交图像
        /// </summary>
        [JsonProperty("box")]
        public int Box { get; set; }
    }
}
