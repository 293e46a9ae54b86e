/*
 * Answers hardware questions through one lazily created instance. IsZenvelin checks the
 * Manufacturer of WMI BIOS, baseboard and computer-system objects, then falls back to a marker
 * file, while IsTouchable reads three Windows system metrics. Each check catches its own
 * exceptions and answers false, so callers such as GlobalConfig.InitConfig get no exceptions from
 * here.
 */
using Com.Zenvelin.Utils;
using System;
using System.IO;
using System.Management;

namespace Com.Zenvelin.Constant.Tasks
{
    /// <summary>
    /// 查询设备信息
    /// </summary>
    public class QueryDeviceTask
    {
        /// <summary>
        /// GetSystemMetrics indexes for tablet PC, digitizer capability and the maximum number of
        /// touch points.
        /// </summary>
        private const int SM_TABLETPC = 86;
        private const int SM_DIGITIZER = 94;
        private const int SM_MAXIMUMTOUCHES = 95;

        private static QueryDeviceTask instance;

        /// <summary>
        /// Created on first access; the object holds no state, so every caller shares the same
        /// helper.
        /// </summary>
        public static QueryDeviceTask Query
        {
            get
            {
                if (instance == null)
                {
                    instance = new QueryDeviceTask();
                }
                return instance;
            }
        }

        private QueryDeviceTask()
        {
        }

        /// <summary>
        /// 通过BIOS、主板、计算机系统的制造商判断设备
        /// </summary>
        public bool IsZenvelin()
        {
            // Checks run in this order and stop at the first match; the file check runs only when
            // no WMI class matched.
            if (QueryManufacturer("Win32_BIOS"))
            {
                return true;
            }
            if (QueryManufacturer("Win32_BaseBoard"))
            {
                return true;
            }
            if (QueryManufacturer("Win32_ComputerSystem"))
            {
                return true;
            }
            return IsCloudOPS();
        }

        public bool IsCloudOPS()
        {
            try
            {
                return File.Exists("C:\\Windows\\RG-RCC-Guest-Tool\\acpi.ini");
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// 是否支持触摸
        /// </summary>
        public bool IsTouchable()
        {
            try
            {
                // The digitizer flags become a hex string that equals "0" only when no flag is
                // set; any non-zero flag, touch count or tablet value counts as touch support.
                string digitizer = Convert.ToString(NativeMethods.GetSystemMetrics(SM_DIGITIZER), 16);
                int maximumTouches = NativeMethods.GetSystemMetrics(SM_MAXIMUMTOUCHES);
                int tabletPC = NativeMethods.GetSystemMetrics(SM_TABLETPC);
                if (!digitizer.Equals("0") || maximumTouches > 0 || tabletPC > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool QueryManufacturer(string query)
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM " + query);
                foreach (ManagementBaseObject item in searcher.Get())
                {
                    // A missing Manufacturer value throws here, and the catch below returns false
                    // for the whole class, leaving later objects unchecked.
                    string manufacturer = item["Manufacturer"].ToString().ToLower();
                    // Matching is on lowercase substrings, so "Zenvelin Inc" matches as well.
                    if (manufacturer.Contains("zenvelin") || manufacturer.Contains("rjn"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
            }
            return false;
        }
    }
}
