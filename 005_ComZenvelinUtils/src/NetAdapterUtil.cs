/*
 * Gathers network adapter data from WMI, classifies each adapter through the registry, and filters
 * out loopback, 169.254 and selected virtual adapters. GetAllNetAdapter fills a static cache on
 * its first call and then subscribes to network change events. Those events set a flag and rebuild
 * the cache under locks, so later reads see the rebuilt list. GetValidNetAdapter and
 * GetPCINetAdapter read that cache, so GetAllNetAdapter must run first; GetAllMACWithDescription
 * queries PowerShell on its own.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Net.NetworkInformation;

namespace Com.Zenvelin.Utils
{
    public static class NetAdapterUtil
    {
        /// <summary>
        /// Guards the rebuild in Refresh so only one thread queries WMI at a time.
        /// </summary>
        static readonly object _lockRefresh = new object();
        /// <summary>
        /// Serializes the two change handlers with each other.
        /// </summary>
        static readonly object _lockChanged = new object();
        /// <summary>
        /// Set whenever the cache must be rebuilt. Refresh clears it before querying, so a change
        /// raised during a rebuild sets it again and triggers another rebuild.
        /// </summary>
        static bool _needRefresh = false;
        static bool _inRefresh = false;

        private static void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            // Change events raised while a rebuild is already running wait for it and then rebuild
            // again, so the cached list reflects the latest state.
            lock (_lockChanged)
            {
                _needRefresh = true;
                Refresh();
            }
        }

        private static void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            lock (_lockChanged)
            {
                _needRefresh = true;
                Refresh();
            }
        }

        /// <summary>
        /// Holds the result of the last rebuild. It stays null until GetAllNetAdapter first runs.
        /// </summary>
        private static IEnumerable<NetAdapter> _allNetAdapters;
        private const string PnpInstanceID = "PnpInstanceID";
        private const string MediaSubType = "MediaSubType";
        /// <summary>
        /// 获取ipv4的有效网卡
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<NetAdapter> GetValidNetAdapter()
        {
            // A new list is built on each call, so later cache rebuilds don't change a list
            // already returned.
            List<NetAdapter> netAdapters = new List<NetAdapter>();

            foreach (NetAdapter netAdapter in _allNetAdapters)
            {
                // These are case-insensitive substring tests on the WMI ServiceName.
                string serviceName = netAdapter.ServiceName.ToLowerInvariant();
                if (serviceName.Contains("vmnetadapter")
                    || serviceName.Contains("ppoe")
                    || serviceName.Contains("bthpan")
                    || serviceName.Contains("tapvpn")
                    || serviceName.Contains("ndisip")

                    || serviceName.Contains("sinforvnic"))  //框护虚拟网卡
                    continue;

                //没有启用的网卡
                if (!netAdapter.IPEnabled)
                    continue;
                if (netAdapter.IP == "127.0.0.1")
                    continue;
                if (netAdapter.IP.StartsWith("169.254"))  //ddr4-8g虚拟网卡ip
                    continue;

                if (string.IsNullOrWhiteSpace(netAdapter.MACAddress))
                    continue;

                netAdapters.Add(netAdapter);
            }
            return netAdapters;
        }

        /// <summary>
        /// 获取所有的网卡
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<NetAdapter> GetAllNetAdapter()
        {
            // The null check marks first use: the rebuild runs and the two change handlers are
            // subscribed only on that path.
            if (_allNetAdapters == null)
            {
                _needRefresh = true;
                Refresh();
                NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
            }
            return _allNetAdapters;
        }

        private static IEnumerable<NetAdapter> GetAllNetAdapterCore()
        {
            // Each row is the property dictionary of one Win32_NetworkAdapterConfiguration
            // instance. Null rows are skipped below.
            List<Dictionary<string, object>> moc = QueryUtil.QueryWMI(QueryUtil.Win32_NetworkAdapterConfiguration);

            List<NetAdapter> netAdapters = new List<NetAdapter>();

            foreach (Dictionary<string,object> mo in moc)
            {
                if (mo == null)
                    continue;
                NetAdapter netAdapter = new NetAdapter();
                // String interpolation turns a null property value into "", so missing values
                // become empty strings rather than null.
                netAdapter.Id = $"{mo["SettingID"]}";
                netAdapter.MACAddress = $"{mo["MACAddress"]}";
                netAdapter.ServiceName = $"{mo["ServiceName"]}";
                bool isEnabled;
                // A value that doesn't parse as true or false leaves isEnabled false.
                bool.TryParse($"{mo["IPEnabled"]}", out isEnabled);
                netAdapter.IPEnabled = isEnabled;

                object ips;
                // The first address becomes IP and the second, if present, becomes IPv6. With no
                // array or an empty one, neither is assigned.
                if (mo.TryGetValue("IPAddress",out  ips))
                {
                    string[] ipArray = ips as string[];
                    if (ipArray != null && ipArray.Length != 0)
                    {
                        netAdapter.IP = ipArray[0];
                        netAdapter.IPv6 = ipArray.Length > 1 ? ipArray[1] : "";
                    }
                }
                // Each adapter costs one registry read, keyed by its WMI SettingID.
                netAdapter.NetCardType = GetNetCardType(netAdapter.Id);
                netAdapters.Add(netAdapter);
            }

            return netAdapters;
        }

        private static void Refresh()
        {
            // Returns early without taking the lock when nothing changed. The flag is checked
            // again inside the lock because another thread may have finished a rebuild meanwhile.
            if (!_needRefresh)
            {
                return;
            }

            lock (_lockRefresh)
            {
                if (!_needRefresh)
                {
                    return;
                }
                _inRefresh = true;
                // The flag is cleared before the query so that a change raised during the query
                // sets it again.
                _needRefresh = false;
                // The whole list is swapped in one assignment, so readers see either the old
                // collection or the new one.
                _allNetAdapters = GetAllNetAdapterCore();
                _inRefresh = false;
            }
        }

        /// <summary>
        /// 获取PCI网卡
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<NetAdapter> GetPCINetAdapter()
        {
            // The filter is deferred: it runs on enumeration, against the list that was cached
            // when this method was called.
            return _allNetAdapters.Where(n => n.NetCardType == NetCardType.PCI);
        }

        /// <summary>
        /// 获取所有网卡类型
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static NetCardType GetNetCardType(string id)
        {
            string MacRegistString = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + id + @"\Connection";
            // The key is opened read-only. If it doesn't exist, the result stays Unknown.
            RegistryKey MacRootKey = Registry.LocalMachine.OpenSubKey(MacRegistString, false);
            NetCardType type = NetCardType.Unknown;
            if (MacRootKey != null)
            {
                string pnpInstanceID = MacRootKey.GetValue(PnpInstanceID, "").ToString();
                string mediaSubType = MacRootKey.GetValue(MediaSubType, -1).ToString();
                // Example: a PnpInstanceID starting with "PCI\" or "usb\" matches on its first
                // three letters, ignoring case, as PCI or USB; any other prefix stays Unknown.
                // Only ids of three characters or fewer reach the MediaSubType test. There "1"
                // maps to Virtual, "2" to WiFi, and the default -1 or any other value to Unknown.
                if (pnpInstanceID.Length > 3)
                {
                    string type4 = pnpInstanceID.Substring(0, 3).ToUpper();
 
                    switch (type4)
                    {
                        case "PCI":
                            type = NetCardType.PCI;
                            break;        
                        case "USB":
                            type = NetCardType.USB;
                            break;
                        case "BTH":
                            type = NetCardType.Bluetooth;
                            break;              
                    }
                }
                else
                {
                    switch (mediaSubType)
                    {       
                        case "1":
                            type = NetCardType.Virtual;
                            break;               
                        case "2":
                            type = NetCardType.WiFi;
                            break;             
                    }
                }
            }
            return type;
        }

        /// <summary>
        /// 使用power shell获取所有网卡的描述和Mac地址
        /// </summary>
        /// <returns>description - mac address 字符表</returns>
        public static Dictionary<string, string> GetAllMACWithDescription()
        {
            Dictionary<string, string> macDic = new Dictionary<string, string>();
            try
            {
                // Runs Get-NetAdapter in a PowerShell pipeline and reads PermanentAddress and
                // InterfaceDescription from each result object.
                using (PowerShell powerShellInstance = PowerShell.Create())
                {
                    powerShellInstance.AddCommand("Get-NetAdapter");
                    System.Collections.ObjectModel.Collection<PSObject> results = powerShellInstance.Invoke();

                    foreach (PSObject netCard in results)
                    {
                        string tempMac = netCard.Members["PermanentAddress"].Value?.ToString();
                        string tempDescription = netCard.Members["InterfaceDescription"].Value?.ToString();
                        // Descriptions are the keys, so a duplicate or null description makes Add
                        // throw. The catch then logs only the message, and the entries added so
                        // far are returned.
                        macDic.Add(tempDescription,tempMac);
                    }
                }
            }
            catch (Exception x)
            {
               
                LogUtil.Log.Error(x.Message);
            }

            return macDic;
        }
    }
}
