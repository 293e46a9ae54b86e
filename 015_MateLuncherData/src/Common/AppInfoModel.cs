/*
 * Holds program version details as three plain string properties with no defaults, so unset ones
 * stay null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace MateLuncher.Data.Common
{
    public class AppInfoModel
    {
        public string Version { get; set; }

        public string VersionTime { get; set; }

        /// <summary>
        /// 发行版本声明时间
        /// </summary>
        public string ReleaseVersionTime { get; set; }
    }
}
