/*
 * Asks to open or close FTP; open is an Int32 flag and ftpurl gives the path.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;

namespace MateLuncher.Data.Ewit
{
    public class FtpOpenModel
    {
        /// <summary>
        /// 是否开启ftp 1开启，0关闭
        /// </summary>
        public Int32 open { get; set; }
        /// <summary>
        /// ftp路径
        /// </summary>
        public string ftpurl { get; set; }
    }
}
