/*
 * Holds the state of one multipart upload. Json.NET serializes the upload ID, key and start time;
 * the chunk list and the failure flag are internal, so they stay in memory only. Chunks is created
 * once in the constructor and never replaced, so ToString can always read its Count. Metadata has
 * no initializer and stays null until it is assigned.
 */
using System.Collections.Generic;
using System.Security;
using log4net;
using log4net.Plugin;
using Newtonsoft.Json;

namespace Com.Zenvelin.Model
{
    /// <summary>
    /// model of file init param
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    internal class FileInitModel
    {
        private string uploadId;

        private string uploadKey;

        private long createTime;

        /// <summary>
        /// Only the list's contents can change, not the reference.
        /// </summary>
        private readonly List<ChunkModel> chunks;

        /// <summary>
        /// .
        /// </summary>
        public FileInitModel()
        {
            chunks = new List<ChunkModel>();
        }

        /// <summary>
        /// 上传Id
        /// </summary>
        [JsonProperty]
        public string UploadId { get => uploadId; set => uploadId = value; }

        /// <summary>
        /// 每次上传一个文件生成的Key，不同的文件会生成的上传Key不相同
        /// </summary>
        [JsonProperty]
        public string UploadKey { get => uploadKey; set => uploadKey = value; }

        /// <summary>
        /// 初始化开始时间
        /// </summary>
        [JsonProperty]
        public long CreateTime { get => createTime; set => createTime = value; }

        /// <summary>
        /// 文件分片chunk的详情集合
        /// </summary>
        internal List<ChunkModel> Chunks => chunks;

        /// <summary>
        /// 是否有分片上传失败，失败时不合并而中断上传
        /// </summary>
        internal bool Failed { get; set; }

        /// <summary>
        /// 源文件的一些信息
        /// </summary>
        public Dictionary<string, object> Metadata { get; internal set; }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"[UploadId = {UploadId},UploadKey ={UploadKey}, CreateTime = {CreateTime}, ChunksCount = {Chunks.Count}]";
        }
    }
}
