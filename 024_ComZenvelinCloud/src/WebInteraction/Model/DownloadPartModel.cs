/*
 * Groups the parts of one download: a file's Chunks, objects in CurDownloadObjs, the part folder
 * and the length; MaxActiveNum starts at 6.
 */
using System.Collections.Generic;

namespace Com.Zenvelin.Cloud.WebInteraction.Model
{
    public class DownloadPartModel
    {
        public List<object> CurDownloadObjs = new List<object>();

        public int MaxActiveNum = 6;

        internal List<DownChunkModel> Chunks { get; }

        public string FileName { get; set; }

        public string PartDir { get; set; }

        /// <summary>
        /// Stays null until assigned.
        /// </summary>
        public long? FileLength { get; set; }

        public DownloadPartModel()
        {
            Chunks = new List<DownChunkModel>();
        }

        public override string ToString()
        {
            return string.Format("[FileName = {0}, ChunksCount = {1}]", FileName, Chunks.Count);
        }
    }
}
