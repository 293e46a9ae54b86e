/*
 * Describes a file to fetch over HTTP: its type, address, int size and MD5 string, with the
 * lowercase property names used as the JSON keys.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MateLuncher.Data.Screen
{
    public class DownloadModel
    {
        public string filetype { get; set; }
        /// <summary>
        /// 文件远程http下载路径
        /// </summary>
        public string href { get; set; }
        /// <summary>
        ///文件大小
        /// </summary>
        public int filesize { get; set; }
        /// <summary>
        /// md5值
        /// </summary>
        public string md5 { get; set; }
    }
}
