using System.Collections.Generic;

namespace Com.Zenvelin.Web.Model
{
    /// <summary>
    /// 分片下载中的一个文件：待下载的分片、正在下载的分片与分片临时目录
    /// </summary>
    public class DownloadPartModel
    {
        /// <summary>
        /// 目标文件路径
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 分片文件所在的临时目录，分片文件以分片序号命名
        /// </summary>
        public string PartDir { get; set; }

        /// <summary>
        /// 待下载的分片
        /// </summary>
        public List<DownChunkModel> Chunks { get; } = new List<DownChunkModel>();

        /// <summary>
        /// 正在下载的分片
        /// </summary>
        public List<DownChunkModel> CurDownloadObjs { get; } = new List<DownChunkModel>();

        /// <summary>
        /// 同时下载的分片数上限
        /// </summary>
        public int MaxActiveNum { get; set; } = 6;
    }

    /// <summary>
    /// 一个下载分片
    /// </summary>
    public class DownChunkModel
    {
        /// <summary>
        /// 分片序号，从1开始
        /// </summary>
        public long PartNumber { get; set; }

        /// <summary>
        /// 分片大小
        /// </summary>
        public long PartSize { get; set; }

        /// <summary>
        /// 本分片要读取的字节数（最后一片为剩余长度）
        /// </summary>
        public int ReadLength { get; set; }

        /// <summary>
        /// 分片文件路径
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 目标文件路径
        /// </summary>
        public string DesFilePath { get; set; }

        public override string ToString()
        {
            return $"{DesFilePath} #{PartNumber} ({PartSize}) -> {FileName}";
        }
    }
}
