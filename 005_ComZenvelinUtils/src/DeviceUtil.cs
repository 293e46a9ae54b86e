/*
 * Collects touch-input information from WPF's tablet device list, Win32 GetSystemMetrics and
 * SystemParameters, logs every value, and reduces it to a three-state answer about touch device
 * registration; HasSuccessRegisterTableDevice depends on the tuple order that GetTableDeviceInfo
 * returns.
 */
using System;
using System.Management;
using System.Windows.Input;
using System.Windows;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 设备工具操作类
    /// </summary>
    public class DeviceUtil
    {
        /// <summary>
        /// GetSystemMetrics 检测触摸屏触控支持
        /// </summary>
        /// <returns></returns>
        public static Tuple<string, int, int, bool, TabletDeviceCollection> GetTableDeviceInfo()
        {
            // Tuple order: digitizer flags as a hex string, maximum touch points, tablet PC type,
            // SystemParameters.IsTabletPC, and the tablet device collection.
            TabletDeviceCollection tbdc = Tablet.TabletDevices;
            LogUtil.Log.Info($"TabletDevice Count:{tbdc.Count}");
            string SM_DIGITIZER = Convert.ToString(NativeMethods.GetSystemMetrics((int)SystemMetricCode.SM_DIGITIZER), 16);    //SM_DIGITIZER-触摸屏硬件
            int SM_MAXIMUMTOUCHES = NativeMethods.GetSystemMetrics((int)SystemMetricCode.SM_MAXIMUMTOUCHES);                  //SM_MAXIMUMTOUCHES-支持点数
            int SM_TABLETPC = NativeMethods.GetSystemMetrics((int)SystemMetricCode.SM_TABLETPC);                              //SM_TABLETPC-类型（1平板PC、2笔记本PC、否则台式机）
            bool SystemParametersIsTabletPC = SystemParameters.IsTabletPC;
            LogUtil.Log.Info("GetSystemMetrics(SM_DIGITIZER)：" + SM_DIGITIZER);
            LogUtil.Log.Info($"GetSystemMetrics(SM_MAXIMUMTOUCHES)：{SM_MAXIMUMTOUCHES}");
            LogUtil.Log.Info($"GetSystemMetrics(SM_TABLETPC)：{SM_TABLETPC}");
            LogUtil.Log.Info($"System.Windows.SystemParameters.IsTabletPC：{SystemParametersIsTabletPC}");
            return new Tuple<string, int, int, bool, TabletDeviceCollection>(SM_DIGITIZER, SM_MAXIMUMTOUCHES, SM_TABLETPC, SystemParametersIsTabletPC, tbdc);
        }

        /// <summary>
        /// 判断是否注册点播设备
        /// true 注册成功、
        /// false 注册失败、
        /// null 未检测到触摸设备，不存在支持情况
        /// </summary>
        /// <returns></returns>
        public static bool? HasSuccessRegisterTableDevice()
        {
            var tDevInfo = GetTableDeviceInfo();
            // Null only when every signal is empty: digitizer flags are "0", neither touch count
            // nor tablet type is positive, and WPF reports no tablet PC; any single signal moves
            // on to the device count test.
            if (tDevInfo.Item1.Equals("0") && tDevInfo.Item2 <= 0 && tDevInfo.Item3 <= 0 && !tDevInfo.Item4)
            {
                //ⅰ、非平板产品、非笔记本、无触摸设备情况下  扫描不到设备、
                return null;
            }
            //ⅱ、检测到触发设备，但未成功注册(摄像头点播)情况：该弹框未关流程工具前、但关掉IWB后触发设备枚举值会从 TabletDevices 集合值中500、600 对应个数清除掉： 可根据该相关数据字段判断
            else if (tDevInfo.Item5.Count == 0)
            {
                // Touch hardware is reported but WPF lists no tablet devices: a small window
                // showing the count is opened before false is returned, so this must run on a
                // thread that can create WPF windows.
                Window win = new Window()
                {
                    Name = "table",
                    Content = $"TabletDevice Count:{tDevInfo.Item5.Count.ToString()}",
                    Width = 200,
                    Height = 100,
                    Title = "table"
                };
                win.Show();
                return false;
            }
            // True means at least one touch signal was found and WPF lists one or more tablet
            // devices.
            return true;
        }
    }
}
