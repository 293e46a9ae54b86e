/*
 * Detects hardware traits through one lazily created instance reached by Query. IsZenvelin asks
 * WMI for the BIOS manufacturer, then the baseboard manufacturer, and looks for either of two
 * vendor substrings. IsTouchable combines three GetSystemMetrics readings with WPF's tablet flag.
 * UtilTools.IsZenvelinScreen calls both and needs both to be true. Neither method caches its
 * answer, so every call repeats the WMI queries or metric reads.
 */
using System;
using System.Management;
using System.Windows;
using VireCopyTool;

namespace Com.Zenvelin.Tasks
{
    /// <summary>
    /// 查询设备
    /// </summary>
    public class QueryDeviceTask
    {
        public const int SM_TABLETPC = 86; //平板模式
        public const int SM_DIGITIZER = 94; //输入设备的功能
        public const int SM_MAXIMUMTOUCHES = 95;  //检测设备的触摸数

        private static QueryDeviceTask instance = null;

        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "GetSystemMetrics")]
        public static extern int GetSystemMetrics(int n);
        /// <summary>
        /// 单例
        /// </summary>
        public static QueryDeviceTask Query
        {
            get
            {
                // The instance is created on the first read of Query and the same object is
                // returned afterwards.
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
        /// 通过系统信息 判断是否指定厂商设备
        /// </summary>
        /// <returns></returns>
        public bool IsZenvelin()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS");
                foreach (ManagementObject share in searcher.Get())
                {
                    // Lower-casing makes the match ignore case, so "ZENVELIN Corp" matches
                    // "zenvelin". A null Manufacturer makes ToString throw, which the catch below
                    // handles.
                    string strManufacturer = share["Manufacturer"].ToString().ToLower();

                    if (strManufacturer.Contains("zenvelin") || strManufacturer.Contains("norlarel"))
                    {
                        return true;
                    }
                }

                // The baseboard is checked only when no BIOS entry matched, so a match in either
                // source alone gives true.
                searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
                foreach (ManagementObject share in searcher.Get())
                {
                    string strManufacturer = share["Manufacturer"].ToString().ToLower();
                    if (strManufacturer.Contains("zenvelin") || strManufacturer.Contains("norlarel"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // On any WMI failure the message is shown to the user and logged, and the method
                // answers false.
                MessageBox.Show(ex.Message);
                RGLog.AddErr(ex);
            }

            return false;
        }

        /// <summary>
        /// 设备是否可触屏
        /// </summary>
        /// <returns></returns>
        public bool IsTouchable()
        {
            // The digitizer flags are written as hex text, so only a zero reading gives "0"; for
            // example 0xC1 becomes "c1".
            string result = Convert.ToString(GetSystemMetrics(SM_DIGITIZER), 16);       //输入设备的功能
            int maxTouch = GetSystemMetrics(SM_MAXIMUMTOUCHES); //检测设备的触摸数
            int tabletValue = GetSystemMetrics(SM_TABLETPC);    //平板模式
            bool isTabletPC = SystemParameters.IsTabletPC;
            // Touch counts as available unless the digitizer reads 0 and the maximum touch count
            // is zero or less; either tablet indicator also makes it true. Digitizer 0, 0 touches,
            // tablet 0 and IsTabletPC false give false, while digitizer 0 with 10 touches gives
            // true.
            bool isTouchable = !(result.Equals("0") && maxTouch <= 0) || tabletValue > 0 || isTabletPC;
            if (isTouchable)
            {
                return isTouchable;
            }
            return false;
        }


    }
}
