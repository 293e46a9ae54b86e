using Com.Zenvelin.AppInteraction.Interaction.Net;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Interaction.Net.Helpers;
using Com.Zenvelin.Net;
using Com.Zenvelin.Utils;
using System;
using System.Net;

namespace Com.Zenvelin.Login.Interaction.Net
{
    /// <summary>
    /// 与移动端的局域网交互：控制通道和文件通道两个TCP服务，端口和本机IP经MQTT告诉移动端
    /// </summary>
    public class AppInteract
    {
        private static AppInteract istance;

        public static AppInteract Istance => istance ?? (istance = new AppInteract());

        public static void UnIstance()
        {
            if (istance != null)
            {
                istance.StopTcpServers();
                istance = null;
            }
        }

        /// <summary>
        /// 启动控制通道(10001-10011)和文件通道(10012-10022)服务
        /// </summary>
        public void IniTcpServers()
        {
            var global = GlobalProperty.Instance;
            global.HostIPs = NetUtils.GetHostIPs();
            global.CurIP = NetUtils.GetCurIP(global.HostIPs);
            global.ControlServer = StartServer(10001, 10011, NetMsgProcesser.InstanceControl, out int ctrlPort);
            global.ControlServerPort = ctrlPort;
            global.FileServer = StartServer(10012, 10022, NetMsgProcesser.InstanceFile, out int filePort);
            global.FileServerPort = filePort;
            LogUtil.Log.Info($"IniTcpServers IP:{global.CurIP} Ctrl:{ctrlPort} File:{filePort}");
        }

        private static AsyncTcpServer StartServer(int min, int max, NetMsgProcesser processer, out int port)
        {
            try
            {
                if (NetUtils.TryGetPort(out port, min, max, true))
                {
                    var server = new AsyncTcpServer(IPAddress.Any, port);
                    server.DataReceived += processer.OnReceived;
                    server.ClientDisconnected += processer.OnDisconnected;
                    server.Start();
                    return server;
                }
                LogUtil.Log.Error($"IniTcpServers 没有可用的端口 {min}-{max}");
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("IniTcpServers", ex);
            }
            port = 0;
            return null;
        }

        private void StopTcpServers()
        {
            var global = GlobalProperty.Instance;
            global.ControlServer?.Stop();
            global.FileServer?.Stop();
            global.ControlServer = null;
            global.FileServer = null;
            NetMsgProcesser.InstanceControl.ClearAllData();
            NetMsgProcesser.InstanceFile.ClearAllData();
        }
    }
}
