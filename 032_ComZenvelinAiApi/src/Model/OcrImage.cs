/*
 * Stroke data sent with OCR uploads; ToString serializes the whole object, and UploadImgOcr posts
 * that JSON as the json form field.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Com.Zenvelin.AiApi.Model
{
    public class OcrImage
    {
        /// <summary>
        /// 点阵数组
        /// </summary>
        [JsonProperty("point")]
        public int[,] Point { get; set; }

        /// <summary>
        /// 线条数组
        /// </summary>
        [JsonProperty("lines")]
        public int[,] Lines { get; set; }

        /// <summary>
        /// 所有笔画
        /// </summary>
        [JsonProperty("strokes")]
        public List<int[,]> Strokes { get; set; }

        /// <summary>
        /// Json.NET writes each int[,] as nested arrays, one inner array per row, so {{1,2},{3,4}}
        /// becomes [[1,2],[3,4]].
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
