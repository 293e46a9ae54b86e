/*
 * Holds an image's width, height and file id, and writes itself out as JSON through Newtonsoft
 * when turned into a string.
 */
using Newtonsoft.Json;
namespace Com.Zenvelin.Mate.Interaction.WebInteraction.Model
{
    [JsonObject(MemberSerialization.OptOut)]
    public class CloudImgModel
    {
        private double width;
        private double height;
        private string fileId;
        [JsonProperty]
        public double Width { get => width; set => width = value; }
        [JsonProperty]
        public double Height { get => height; set => height = value; }
        [JsonProperty]
        public string FileId { get => fileId; set => fileId = value; }
        public override string ToString()
        {
            // The JSON keys are the property names Width, Height and FileId, because no other
            // names are set; a null FileId is written as null.
            return JsonConvert.SerializeObject(this);
        }
    }
}
