/*
 * State of one multi-part upload: server-issued UploadId and UploadKey, owner and parent ids, the
 * Chunks list, in-flight objects in CurUploadObjs, and a PartTagModel per part in Tags. Count adds
 * Chunks to CurUploadObjs, so it is zero only when both lists are empty. ChunkModel describes a
 * single part, including its file, stream and MD5, and counts its resends in ReUploadNum.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Com.Zenvelin.Cloud.WebInteraction.Model
{
    /// <summary>
    /// Under OptOut every public member is serialized, so the public fields CurUploadObjs and
    /// MaxActiveNum and the properties ParentId, FilePathTemp, Metadata and Count go to JSON too;
    /// the internal Chunks, Tags and Failed do not.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class FileInitModel
    {
        private string uploadId;
        private string uploadKey;
        private long createTime;
        private long userId;
        private long parentId;
        private string filePathTemp = "";
        public List<object> CurUploadObjs = new List<object>();

        /// <summary>
        /// Starts at 2.
        /// </summary>
        public int MaxActiveNum = 2;

        /// <summary>
        /// Created once in the constructor and exposed without a setter, so callers change the
        /// list's contents but never replace the list.
        /// </summary>
        private readonly List<ChunkModel> chunks;

        private readonly List<PartTagModel> tags;

        [JsonProperty]
        public string UploadId
        {
            get { return uploadId; }
            set { uploadId = value; }
        }

        [JsonProperty]
        public string UploadKey
        {
            get { return uploadKey; }
            set { uploadKey = value; }
        }


        [JsonProperty]
        public long CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }
        [JsonProperty]
        public long UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        internal List<ChunkModel> Chunks
        {
            get { return chunks; }
        }

        /// <summary>
        /// Null until it is set from within this assembly; the constructor does not create it.
        /// </summary>
        public Dictionary<string, object> Metadata { get; internal set; }

        public long ParentId
        {
            get { return parentId; }
            set { parentId = value; }
        }
        internal List<PartTagModel> Tags
        {
            get
            {
                return tags;
            }
        }

        /// <summary>
        /// Example: 3 entries in Chunks and 2 in CurUploadObjs give 5.
        /// </summary>
        public int Count
        {
            get
            {
                return Chunks.Count + CurUploadObjs.Count;
            }
        }

        public string FilePathTemp
        {
            get { return filePathTemp; }
            set { filePathTemp = value; }
        }

        /// <summary>
        /// Set when a chunk was given up after its resends; the upload is then reported failed
        /// instead of completed.
        /// </summary>
        internal bool Failed { get; set; }


        public FileInitModel()
        {
            chunks = new List<ChunkModel>();
            tags = new List<PartTagModel>();
        }

        public override string ToString()
        {
            return string.Format("[UploadId = {0},UploadKey ={1}, CreateTime = {2}, ChunksCount = {3}]",
                UploadId, UploadKey, CreateTime, Chunks.Count);
        }
    }

    /// <summary>
    /// One upload part. Stream is kept out of JSON by JsonIgnore, and ReUploadNum, being internal,
    /// is also not serialized.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class ChunkModel
    {
        private int partNumber;

        private long partSize;

        private long partNewSize;

        private string uploadId;

        private string fileName;

        private string md5;

        private System.IO.FileInfo fileFullName;

        /// <summary>
        /// Only stored here: nothing in this class opens or closes the stream.
        /// </summary>
        private System.IO.Stream stream;

        [JsonProperty]
        public int PartNumber
        {
            get { return partNumber; }
            set { partNumber = value; }
        }

        [JsonProperty]
        public long PartSize
        {
            get { return partSize; }
            set { partSize = value; }
        }

        [JsonProperty]
        public string UploadId
        {
            get { return uploadId; }
            set { uploadId = value; }
        }

        [JsonProperty]
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        [JsonIgnore]
        public System.IO.Stream Stream
        {
            get { return stream; }
            set { stream = value; }
        }

        [JsonProperty]
        public string Md5
        {
            get { return md5; }
            set { md5 = value; }
        }
        [JsonProperty]
        public System.IO.FileInfo FileFullName
        {
            get { return fileFullName; }
            set { fileFullName = value; }
        }
        [JsonProperty]
        public long PartNewSize
        {
            get { return partNewSize; }
            set { partNewSize = value; }
        }

        /// <summary>
        /// Times this chunk has been resent after a failed send.
        /// </summary>
        internal int ReUploadNum { get; set; }

        public ChunkModel()
        {
        }

        public override string ToString()
        {
            return string.Format("[UploadId = {0},PartNumber ={1}, PartSize = {2}, FileName = {3}]",
                UploadId, PartNumber, PartSize, FileName);
        }
    }
}
