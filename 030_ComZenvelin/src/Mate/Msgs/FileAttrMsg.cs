/*
 * Holds a file id, page id, property name and value, message id, file and page versions and a
 * timestamp, all as strings that Newtonsoft maps to camel-case JSON keys.
 */
using Newtonsoft.Json;

namespace Com.Zenvelin.Mate.Msgs
{
    public class FileAttrMsg
    {
        [JsonProperty("fileId")]
        public string FileId { get; set; }
        [JsonProperty("pageId")]
        public string PageId { get; set; }
        [JsonProperty("propertyName")]
        public string PropertyName { get; set; }
        [JsonProperty("propertyValue")]
        public string PropertyValue { get; set; }
        [JsonProperty("messageId")]
        public string MessageId { get; set; }
        [JsonProperty("fileVer")]
        public string FileVer { get; set; }
        [JsonProperty("pageVer")]
        public string PageVer { get; set; }
        /// <summary>
        /// Because it is a string, the timestamp is passed through in whatever format the JSON
        /// holds, without being parsed.
        /// </summary>
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }
    }
}
