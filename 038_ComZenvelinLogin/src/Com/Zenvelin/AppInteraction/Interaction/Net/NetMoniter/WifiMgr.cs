using Com.Zenvelin.Utils;
using System;
using System.Diagnostics;
using System.IO;

namespace Com.Zenvelin.AppInteraction.Interaction.Net.NetMoniter
{
    /// <summary>
    /// 无线网络信息(由系统的 netsh wlan 查询)
    /// </summary>
    public class WifiMgr
    {
        /// <summary>
        /// 取当前连接的WiFi名称，最多查询times次；没有连接WiFi时ssid为空
        /// </summary>
        public void EnumerateAvailarleNetwork(ref string ssid, int times)
        {
            for (int i = 0; i < times && string.IsNullOrEmpty(ssid); i++)
            {
                try
                {
                    ssid = QueryConnectedSsid();
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error("EnumerateAvailarleNetwork", ex);
                }
            }
            ssid = ssid ?? "";
        }

        private static string QueryConnectedSsid()
        {
            ProcessStartInfo info = new ProcessStartInfo("netsh", "wlan show interfaces")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
            };
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit(5000);
                using (StringReader reader = new StringReader(output))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // "    SSID                   : name"，不取 BSSID 行
                        string[] parts = line.Split(new[] { ':' }, 2);
                        if (parts.Length == 2 && parts[0].Trim() == "SSID")
                        {
                            return parts[1].Trim();
                        }
                    }
                }
            }
            return "";
        }
    }
}
