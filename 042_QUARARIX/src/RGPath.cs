using System;
using System.IO;

namespace QUARARIX
{
    /// <summary>
    /// 服务用到的路径
    /// </summary>
    public class RGPath
    {
        public static RGPath Instance { get; } = new RGPath();

        /// <summary>
        /// 配置文件：服务自身的QUARARIX.exe.config，含log4net配置和appSettings
        /// </summary>
        public string ConfigPath { get; } = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;

        /// <summary>
        /// 日志目录，log4net按日期在其下建子目录（与配置文件中appender的file一致）
        /// </summary>
        public string SCCSLogPath { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
    }
}
