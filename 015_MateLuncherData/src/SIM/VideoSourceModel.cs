/*
 * Requests a video source switch; the constructor sets only source_str and leaves the int source
 * at 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MateLuncher.Data.SIM
{
    /// <summary>
    /// SIM请求切换视频源
    /// </summary>
    public class VideoSourceModel
    {
        public string source_str { get; set; }

        public int source { get; set; }

        public VideoSourceModel(string source_) { source_str = source_; }
    }
}
