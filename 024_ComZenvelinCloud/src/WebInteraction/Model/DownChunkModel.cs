/*
 * Describes one part of a file download. Under OptOut, Json.NET serializes every public property,
 * including ReadLength and DesFilePath, because none is marked JsonIgnore.
 */
using Newtonsoft.Json;

namespace Com.Zenvelin.Cloud.WebInteraction.Model
{
    [JsonObject(MemberSerialization.OptOut)]
    public class DownChunkModel
    {
        [JsonProperty]
        public int PartNumber { get; set; }

        [JsonProperty]
        public long PartSize { get; set; }

        [JsonProperty]
        public string FileName { get; set; }

        public int ReadLength { get; set; }

        public string DesFilePath { get; set; }

        public DownChunkModel()
        {
        }

        public override string ToString()
        {
            return string.Format("[FileName = {0},PartNumber ={1}, PartSize = {2}]", FileName, PartNumber, PartSize);
        }
    }
}
