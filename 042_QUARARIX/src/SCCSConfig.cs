using System.Configuration;

namespace QUARARIX
{
    /// <summary>
    /// 服务配置，读取配置文件appSettings中的TcpPort和PortName
    /// </summary>
    public class SCCSConfig
    {
        public static SCCSConfig Instance { get; } = new SCCSConfig();

        /// <summary>
        /// TCP监听端口
        /// </summary>
        public int TcpPort { get; } = int.Parse(ConfigurationManager.AppSettings["TcpPort"]);

        /// <summary>
        /// 串口号
        /// </summary>
        public string PortName { get; } = ConfigurationManager.AppSettings["PortName"];
    }
}
