/*
 * Carries a single RTSP stream address in its url string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MateLuncher.Data.SIM
{
   public class RTSPUrlModel
    {
        public string url { get; set; }
    }
}
