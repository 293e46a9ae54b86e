using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Com.Zenvelin.Login.Interaction.Net.Helpers
{
    /// <summary>
    /// 网络工具
    /// </summary>
    public static class NetUtils
    {
        /// <summary>
        /// 在[min, max]中找一个本机未被占用的端口。isTcp为true只查TCP，false只查UDP，null两者都查
        /// </summary>
        public static bool TryGetPort(out int port, int min, int max, bool? isTcp = null)
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            HashSet<int> used = new HashSet<int>();
            if (isTcp != false)
            {
                foreach (var item in properties.GetActiveTcpListeners()) used.Add(item.Port);
                foreach (var item in properties.GetActiveTcpConnections()) used.Add(item.LocalEndPoint.Port);
            }
            if (isTcp != true)
            {
                foreach (var item in properties.GetActiveUdpListeners()) used.Add(item.Port);
            }
            for (port = min; port <= max; port++)
            {
                if (!used.Contains(port))
                {
                    return true;
                }
            }
            port = -1;
            return false;
        }

        /// <summary>
        /// 本机已连通网卡的IPv4地址
        /// </summary>
        public static List<IpInfo> GetHostIPs()
        {
            List<IpInfo> ips = new List<IpInfo>();
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus != OperationalStatus.Up || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                foreach (var address in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ips.Add(new IpInfo
                        {
                            Ip = address.Address.ToString(),
                            Name = adapter.Name,
                            IsWireless = adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211,
                        });
                    }
                }
            }
            return ips;
        }

        /// <summary>
        /// 大屏端使用的IP：优先无线网卡
        /// </summary>
        public static string GetCurIP(List<IpInfo> ips)
        {
            return (ips.FirstOrDefault(i => i.IsWireless) ?? ips.FirstOrDefault())?.Ip ?? IPAddress.Loopback.ToString();
        }
    }
}
