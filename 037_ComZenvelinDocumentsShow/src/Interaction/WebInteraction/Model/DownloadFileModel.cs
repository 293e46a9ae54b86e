/*
 * Holds the bookkeeping for a chunked download. DownloadPartModel tracks one destination file: the
 * parts still to fetch, the parts in flight, a cap on concurrent requests and the temp folder the
 * parts land in. DownChunkModel describes one part with its number, nominal size, temp file, bytes
 * to read and the destination path that leads back to its DownloadPartModel.
 */
using Com.Zenvelin.DocumentsShow.Events;
using Com.Zenvelin.DocumentsShow.Interaction.WebInteraction.Model;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.SQLite.Model;
using EventCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Com.Zenvelin.DocumentsShow.Interaction.WebInteraction.Model
{
    /// <summary>
    /// 文件分片下载
    /// </summary>

    public class DownloadPartModel
    {
        #region 属性
        /// <summary>
        /// 文件分片列表
        /// </summary>
        internal List<DownChunkModel> Chunks
        {
            get
            {
                return chunks;
            }
        }
        
        public string FileName { get; set; }

        public string PartDir { get; set; }

        /// <summary>
        /// Parts with a request in flight. The list itself serves as the lock that guards moves
        /// between Chunks and this list.
        /// </summary>
        public List<Object> CurDownloadObjs=new List<object>();

        /// <summary>
        /// Cap on parts in flight, read by the dispatch loop in MateWebInterfaces.
        /// </summary>
        public int MaxActiveNum = 6;

        #endregion

        private List<DownChunkModel> chunks;

        /// <summary>
        /// 初始化
        /// </summary>
        public DownloadPartModel() {
            chunks = new List<DownChunkModel>();
          
        }
        /// <summary>
        /// 输出包含文件名，文件字节数的字符串
        /// </summary>
        /// <returns>输出包含文件名，文件字节数的字符串</returns>

        public override string ToString()
        {
            return string.Format("[FileName = {0}, ChunksCount = {1}]",this.FileName,this.Chunks.Count);
        }
    }
    /// <summary>
    /// 文件分片对象
    /// </summary>
    [JsonObject]
    public class DownChunkModel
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
        /// 分片文件名称
        /// </summary>
        [JsonProperty]
        public  string FileName { get; set; }
        /// <summary>
        /// 读取长度
        /// </summary>
        public int ReadLength { get; set; }

        /// <summary>
        /// Destination path of the whole file, used as the key to find the owning
        /// DownloadPartModel. Under [JsonObject] with default settings, this and ReadLength are
        /// serialized too, although they carry no [JsonProperty].
        /// </summary>
        public string DesFilePath { get; set; }


        /// <summary>
        /// 输出包含文件名，文件字节数的字符串
        /// </summary>
        /// <returns>输出包含文件名，文件字节数的字符串</returns>

        public override string ToString()
        {
            return string.Format("[FileName = {0},PartNumber ={1}, PartSize = {2}]",this.FileName,this.PartNumber,this.PartSize);
        }
    }
}
