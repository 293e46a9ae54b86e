/*
 * Holds a multi-screen state int and a URL format string whose {0} placeholder takes a host, for
 * example through string.Format.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MateLuncher.Data.SIM
{
    /// <summary>
    /// SIM请求切换Web多组合视图
    /// </summary>
    public class WebMultiScreenModel
    {
        /// <summary>
        /// 支持的格式{width}x{height}，例如：1x1、1x2、1x3、2x4
        /// </summary>
        public const string multiformaturl = @"http://{0}:8089/web-multi-screen/index.html";
        public int MultiScreenState { get; set; }
    }
}
