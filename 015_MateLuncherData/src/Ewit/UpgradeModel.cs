using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MateLuncher.Data.Ewit
{
    /// <summary>
    /// code and msg report the download result. FileName includes the extension, and Md5 is the
    /// checksum of the downloaded package.
    /// </summary>
    public class UpgradeModel
    {
        /// <summary>
        /// 要下载的文件名字带后缀
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// facs下载下来的小包md5
        /// </summary>
        public string Md5 { get; set; }
        /// <summary>
        /// EWIT下载到本地的状态，表明是否下载成功
        /// </summary>
        public int code { get; set; }
        /// <summary>
        /// EWIT下载到本地的状态信息0：分发下载成功label
        /// </summary>
        public string msg { get; set; }
        
    }
}
