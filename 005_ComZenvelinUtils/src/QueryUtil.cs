/*
 * Runs a WMI query that selects every instance of one class and returns each instance as a
 * dictionary from property name to property value. The string constants are class names that can
 * be passed to QueryWMI. The query runs in the searcher's default namespace, so only classes found
 * there are returned.
 */
using System.Collections.Generic;
using System.Management;

namespace Com.Zenvelin.Utils
{
	public static class QueryUtil
    {
        /// <summary>
        /// 主板
        /// </summary>
        public static readonly string Win32_BaseBoard = "Win32_BaseBoard";
        /// <summary>
        /// 网卡-无线
        /// </summary>
        public static readonly string Win32_NetworkAdapter = "Win32_NetworkAdapter";

        /// <summary>
        /// 显卡
        /// </summary>
        public static readonly string Win32_VideoController = "Win32_VideoController";

        /// <summary>
        /// 操作系统
        /// </summary>
        public static readonly string Win32_OperatingSystem = "Win32_OperatingSystem";
        /// <summary>
        /// 计算机产品
        /// </summary>
        public static readonly string Win32_ComputerSystemProduct = "Win32_ComputerSystemProduct";

        /// <summary>
        /// 网卡-有限 
        /// </summary>
        public static readonly string Win32_NetworkAdapterConfiguration = "Win32_NetworkAdapterConfiguration";

        /// <summary>
        /// BIOS
        /// </summary>
        public static readonly string Win32_BIOS = "Win32_BIOS";
        /// <summary>
        /// 计算机系统
        /// </summary>
        public static readonly string Win32_ComputerSystem = "Win32_ComputerSystem";
        /// <summary>
        /// 物理内存
        /// </summary>
        public static readonly string Win32_PhysicalMemory = "Win32_PhysicalMemory";
        /// <summary>
        /// 磁盘驱动器
        /// </summary>
        public static readonly string Win32_DiskDrive = "Win32_DiskDrive";

        /// <summary>
        /// 根据指定的项目名称查询WMI 各个项目的名称获取方式 http://www.softpedia.com/progScreenshots/WMI-Information-Viewer-Screenshot-2992.html
        /// 获取到是所有该项目下的所有字段的名称值
        /// 例如获取 Win32_NetworkAdapter 项目 能得到该项目下所有 字段的名称和值 即可得到mac 地址或者网卡其他信息
        /// 其他类似  包括显卡信息
        /// </summary>
        /// <param name="item"> 传递的项目类别名称 类别名称请查看 http://www.softpedia.com/get/Programming/Other-Programming-Files/WMI-Information-Viewer.shtml 
        /// 也可以使用<see cref="QueryUtil"/>类中事先写好的常量
        /// </param>
        public static List<Dictionary<string, object>> QueryWMI(string item)
        {
            // The class name is joined into the WQL text as it is, so it must be one bare class
            // name, for example "Win32_BIOS" gives "Select * from Win32_BIOS".
            SelectQuery query = new SelectQuery("Select * from " + item);
            ManagementObjectSearcher search = new ManagementObjectSearcher(query);
            var list = new List<Dictionary<string, object>>();
            // Get() runs the query and returns every matching instance. If no instances match, the
            // loop does not run and the method returns an empty list.
            foreach (ManagementObject share in search.Get())
            {
                if (share == null)
                {
                    continue;
                }
                Dictionary<string, object> dd = new Dictionary<string, object>();
                // Properties holds every property the instance reports, including those whose
                // Value is null. Those are stored with a null value, not skipped.
                foreach (PropertyData item1 in share.Properties)
                {
                    if (item1 == null)
                    {
                        continue;
                    }
                    // Dictionary.Add throws if a name occurs twice. The comparer is
                    // case-sensitive.
                    dd.Add(item1.Name, item1.Value);
                }
                // Instances with no properties are left out, so the list index does not always
                // match the order of instances that WMI returned.
                if (dd.Count > 0)
                {
                    list.Add(dd);
                }
            }
            return list;
        }
    }
}
