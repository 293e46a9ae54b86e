/*
 * Describes a chunked upload. FileInitModel carries the identifiers and owner of one upload, its
 * parent folder, the parts still queued, the parts in flight, per-part tags and a temporary path.
 * ChunkModel holds one part with its stream and MD5, and PartTagModel records a part's number,
 * size and MD5. Count adds queued and in-flight parts, so it reaches zero only when neither list
 * holds anything.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Com.Zenvelin.DocumentsShow.Interaction.WebInteraction.Model
{
    /// <summary>
    /// 文件分片初始化对象
    /// </summary>
    [JsonObject]
    public class FileInitModel
    {

        /// <summary>
        /// 文件对象存储
        /// </summary>
        [JsonProperty]
        public string UploadId { get; set; }
        /// <summary>
        /// 文件上传存储
        /// </summary>
        [JsonProperty]
        public string UploadKey { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty]
        public long CreateTime { get; set; }
        /// <summary>
        /// 所属用户ID
        /// </summary>
        [JsonProperty]
        public long UserId { get; set; }

        /// <summary>
        /// Created in the constructor and exposed without a setter, so the list is never null;
        /// being internal, it is left out of JSON.
        /// </summary>
        internal List<ChunkModel> Chunks
        {
            get
            {
                return chunks;
            }
        }
        /// <summary>
        /// 文件元数据
        /// </summary>
        public Dictionary<string, object> Metadata { get; internal set; }


        /// <summary>
        /// 父级文件夹ID
        /// </summary>
        public long ParentId
        {
            get
            {
                return parentId;
            }
            set
            {
                parentId = value;
            }
        }
        /// <summary>
        /// 分片标记记录
        /// </summary>
        internal List<PartTagModel> Tags
        {
            get
            {
                return tags;
            }
        }
        /// <summary>
        /// Queued plus in-flight parts; for example, 3 queued and 2 uploading give 5. As a public
        /// property under [JsonObject]'s default opt-out rule, Count is written to JSON too, as are
        /// the public fields below.
        /// </summary>
        public int Count
        {
            get
            {
                return Chunks.Count+CurUploadObjs.Count;
            }
        }
        /// <summary>
        /// 临时的Path 上传完成之后 存储文件
        /// </summary>
        public string FilePathTemp
        {
            get
            {
                return filePathTemp;
            }
            set
            {
                filePathTemp = value;
            }
        }
        /// <summary>
        /// 当前正在上传的Mode
        /// </summary>
        public List<Object> CurUploadObjs = new List<object>();

        /// <summary>
        /// Cap on parts in flight, the same default of 6 as DownloadPartModel.
        /// </summary>
        public int MaxActiveNum=6;

        /// <summary>
        /// 构造方法
        /// </summary>
        public FileInitModel()
        {
            // Both lists are created here, so Chunks and Tags can be used right after
            // construction.
            this.chunks = new List<ChunkModel>();
            this.tags = new List<PartTagModel>();
        }
        /// <summary>
        /// 输出包含文件上传ID,文件上传KEY，创建时间，块数量的字符串
        /// </summary>
        /// <returns>输出包含文件上传ID,文件上传KEY，创建时间，块数量的字符串</returns>

        public override string ToString()
        {
            return string.Format("[UploadId = {0},UploadKey ={1}, CreateTime = {2}, ChunksCount = {3}]", new object[]
			{
				this.UploadId,
				this.UploadKey,
				this.CreateTime,
				this.Chunks.Count
			});
        }

        private long parentId;

        private List<ChunkModel> chunks;

        private List<PartTagModel> tags;

        /// <summary>
        /// Starts as an empty string, not null.
        /// </summary>
        private string filePathTemp = "";


    }
    /// <summary>
    /// 文件分片对象
    /// </summary>
    [JsonObject]
    public class ChunkModel
    {
        /// <summary>
        /// 当前分片序号
        /// </summary>
        [JsonProperty]
        public int PartNumber { get; set; }

        /// <summary>
        /// 当前分片大小
        /// </summary>
        [JsonProperty]
        public long PartSize { get; set; }
        /// <summary>
        /// 分片文件对象ID
        /// </summary>
        [JsonProperty]
        public string UploadId { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>
        [JsonProperty]
        public  string FileName { get; set; }
        /// <summary>
        /// 分片文件流
        /// </summary>
        [JsonIgnore]
        public Stream Stream
        {
            get
            {
                return stream;
            }
            set
            {
                stream = value;
            }
        }
        /// <summary>
        /// 分片的MD5,用于文件传输过程中作为完整性校验使用
        /// </summary>
        [JsonProperty]
        public string Md5
        {
            get
            {
                return md5;
            }
            set
            {
                md5 = value;
            }
        }
        /// <summary>
        /// 构造方法
        /// </summary>
        public ChunkModel()
        {
   
        }
        /// <summary>
        /// 输出包含文件上传ID，分块编号，分块数据大小和文件名的字符串
        /// </summary>
        /// <returns>输出包含文件上传ID，分块编号，分块数据大小和文件名的字符串</returns>

        public override string ToString()
        {
            return string.Format("[UploadId = {0},PartNumber ={1}, PartSize = {2}, FileName = {3}]",new object[] {
				this.UploadId,
				this.PartNumber,
				this.PartSize,
				this.FileName
			});
        }



        private string md5;

        /// <summary>
        /// Backs the [JsonIgnore] Stream property, so part data never goes into the JSON; only the
        /// part's metadata and MD5 do.
        /// </summary>
        private Stream stream;

    }
    /// <summary>
    /// Property names are lowercase, so under default serializer settings its JSON keys are
    /// partNumber, partSize and md5.
    /// </summary>
    public class PartTagModel
    {
        public int partNumber
        {
            get; set;
        }
        public long partSize
        {
            get; set;
        }
        public string md5
        {
            get; set;
        }

       
    }
}
