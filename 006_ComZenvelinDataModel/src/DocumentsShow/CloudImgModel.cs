/*
 * Holds a whiteboard image's width, height and file ID as read from JSON; ToString writes the
 * object back out as JSON, so logging an instance shows all three values.
 */
using Newtonsoft.Json;
///云白板图片下载对象(037、030、039共用这一份)
namespace Com.Zenvelin.DocumentsShow.Interaction.WebInteraction.Model
{
    [JsonObject]
    public class CloudImgModel
    {
        /// <summary>
        /// 图片宽度
        /// </summary>
        [JsonProperty]
        public double Width { get; set; }

        /// <summary>
        /// 图片高度
        /// </summary>
        [JsonProperty]
        public double Height { get; set; }
        
        /// <summary>
        /// 文件ID用于请求下载文件接口时作为参数使用
        /// </summary>
        [JsonProperty]
        public string FileId { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
