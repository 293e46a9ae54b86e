/*
 * Handwriting recognition reply: adds an error code and the candidate list to fields inherited
 * from ResultBase, such as Code and Message.
 */
using Com.Zenvelin.Web.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Com.Zenvelin.AiApi.Model
{
    public class DuoWenRecognizeContent : ResultBase
    {
        /// <summary>
        /// 识别出错码
        /// </summary>
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty("cands")]
        public List<string> Cands { get; set; }
    }
}
