/*
 * Reports on and changes display settings through Win32 calls and WMI. GetAllScreen lists the
 * display adapters with EnumDisplayDevices, reads each one's registry-stored mode with
 * EnumDisplaySettings, and wraps every adapter that has a non-zero size in a MyScreen. The
 * primary-screen lookups, SetPrimaryScreen and the info strings are built on that list.
 * ChangeResolution edits the current mode of the primary display, tests it, and then applies it,
 * with one retry on a bad mode. User32 holds the P/Invoke declarations and the flag values those
 * calls need.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 屏幕助手对象
    /// </summary>
    public partial class ScreenHelper
    {
        /// <summary>
        /// The logger is keyed by the declaring type. ChangeResolution writes its whole step log to
        /// it at the end.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// SM_CMONITORS is the GetSystemMetrics index for the number of display monitors on the
        /// desktop.
        /// </summary>
        private const int SM_CMONITORS = 80;

        [DllImport("user32", EntryPoint = "GetSystemMetrics")]
        public extern static int GetSystemMetrics(int nIndex);

        /// <summary>
        /// 获取DPI
        /// </summary>
        public static string GetDpi()
        {
            // Builds one line for each screen that WinForms reports, giving whether it is primary
            // and a scale factor relative to 96 DPI.
            StringBuilder satagBuilder = new StringBuilder();
            foreach (var item in Screen.AllScreens)
            {
                //左上角位置
                var point = new System.Drawing.Point(item.Bounds.Left + 1, item.Bounds.Top + 1);
                //2：MONITOR_DEFAULTTONEAREST
                var handle = User32.MonitorFromPoint(point, 2);
                // The scale stays at 1 only if the lookup below fails before assigning it.
                double scale = 1;
                try
                {
                    // The returned HRESULT is ignored. On systems where Shcore.dll or this export
                    // is missing, the call throws, and the catch falls back.
                    User32.GetDpiForMonitor(handle, DpiType.Effective, out uint dpix, out uint dpiy);
                    // The effective DPI is turned into a scale. For example, 144 / 96.0 = 1.5 and
                    // 120 / 96.0 = 1.25.
                    scale = dpix / 96.0;
                }
                catch
                {
                    // The fallback reads the DPI of the desktop device context, so every screen
                    // gets the same scale in that case.
                    var picture = Graphics.FromHwnd(IntPtr.Zero);
                    scale = picture.DpiX / 96.0;
                }

                satagBuilder.AppendLine($"主屏：{item.Primary},DPI:{scale}");
            }
            return satagBuilder.ToString();
        }

        public static bool IsExtendScreen()
        {
            // The count comes from GetSystemMetrics, not from WMI or GetAllScreen, so the three
            // counts can differ.
            var count = GetScreenCount();
            return count > 1;
        }

        public static int GetScreenCount()
        {
            return GetSystemMetrics(SM_CMONITORS);
        }

        /// <summary>
        /// This grows by one for each WmiMonitorID instance every time GetMonitorInfo runs, so
        /// calling it twice doubles the count.
        /// </summary>
        public static int ScreenCount { get; private set; }

        /// <summary>
        /// 获取显示器的信息
        /// </summary>
        public static string GetMonitorInfo()
        {
            StringBuilder result = new StringBuilder();
            // WmiMonitorID lives in the root\WMI namespace, not the default one, which is why the
            // namespace is given here.
            ManagementObjectSearcher wmiSearcher = new ManagementObjectSearcher(@"root\WMI", "Select * from WmiMonitorID");
            foreach (ManagementObject mo in wmiSearcher.Get())
            {
                ScreenCount++;
                var tess = mo.GetText(TextFormat.Mof);

                var instanceName = mo["InstanceName"] as string;
                // UserFriendlyName is a fixed-size array with one character code per element,
                // padded with zeros.
                var userFriendlyName = mo["UserFriendlyName"] as ushort[];

                string userFriendlyNameStr = string.Empty;
                if (userFriendlyName != null && userFriendlyName.Length > 0)
                {
                    // Zero padding is dropped and each element is cut down to one byte before
                    // decoding. For example, {65, 66, 0, 0} gives "AB". Codes above 255 would lose
                    // their high byte.
                    var bytes = userFriendlyName.Where(item => item != 0).Select(item => (byte)item).ToList();
                    userFriendlyNameStr = Encoding.UTF8.GetString(bytes.ToArray());
                }

                // Each monitor gives two lines, its instance name and its friendly name, followed
                // by a blank line.
                result.AppendLine($"InstanceName:{instanceName}" + Environment.NewLine + $"名称:{userFriendlyNameStr}");
                result.AppendLine();
            }
            string info = result.ToString();
            return info;
        }

        /// <summary>
        /// 获取屏幕信息
        /// </summary>
        public static string GetScreenInfo()
        {
            StringBuilder result = new StringBuilder();
            // Only adapters that GetAllScreen kept are listed. The frequency and log-pixel values
            // come from the registry-stored mode, not the live one.
            foreach (var item in GetAllScreen())
            {
                string info = $"主屏：{item.IsPrimary},分辨率：{item.ScreenWidth}x{item.ScreenHeight}" +
                    $",位置：({item.XPosition},{item.YPosition}),刷新频率：{item.DeviceMode.dmDisplayFrequency}HZ" +
                    $"{Environment.NewLine}注册表：{item.ScreenDevice.DeviceKey}," +
                    $"{Environment.NewLine}dmLogPixels:{item.DeviceMode.dmLogPixels}";
                result.AppendLine(info);
                result.AppendLine();
            }
            return result.ToString();
        }

        /// <summary>
        /// 获取所有屏幕
        /// </summary>
        public static List<MyScreen> GetAllScreen()
        {
            // The loop asks for adapter i = 0, 1, 2 and so on until the API returns false or
            // throws. The devices gathered this way are then turned into screens.
            List<ScreenWinApi.DISPLAY_DEVICE> devices = new List<ScreenWinApi.DISPLAY_DEVICE>();
            List<MyScreen> screens = new List<MyScreen>();
            bool finished = false;
            int i = 0;
            while (!finished)
            {
                try
                {
                    ScreenWinApi.DISPLAY_DEVICE dispDevice = new ScreenWinApi.DISPLAY_DEVICE();
                    // cb must hold the struct size before each call, or EnumDisplayDevices rejects
                    // the request.
                    dispDevice.cb = Marshal.SizeOf(typeof(ScreenWinApi.DISPLAY_DEVICE));
                    // A null device name enumerates display adapters, not the monitors on one
                    // adapter.
                    finished = !User32.EnumDisplayDevices(null, i, ref dispDevice, 0);
                    if (!finished)
                        devices.Add(dispDevice);
                }
                catch (Exception)
                {
                    // An exception ends the enumeration, keeping the devices found before it.
                    finished = true;
                }
                i++;
            }
            devices.ForEach(d =>
            {
                ScreenWinApi.DEVMODE m2 = NewDevMode();

                // 获取设备详细信息
                User32.EnumDisplaySettings(d.DeviceName, User32.ENUM_REGISTRY_SETTINGS, ref m2);

                // Adapters whose mode has zero width or height are skipped, for example when the
                // call fails and leaves the empty mode in place. Indexes in the returned list
                // therefore do not match adapter numbers.
                if (m2.dmPelsWidth > 0 && m2.dmPelsHeight > 0)
                {
                    screens.Add(new MyScreen()
                    {
                        DeviceMode = m2,
                        ScreenDevice = d,
                        DeviceName = d.DeviceName,
                        IsPrimary = (d.StateFlags & ScreenWinApi.DisplayDeviceStateFlags.PrimaryDevice) == ScreenWinApi.DisplayDeviceStateFlags.PrimaryDevice,
                        ScreenWidth = m2.dmPelsWidth,
                        ScreenHeight = m2.dmPelsHeight,
                        XPosition = m2.dmPosition.x,
                        YPosition = m2.dmPosition.y
                    });
                }
            });
            return screens;
        }

        /// <summary>
        /// 设置主屏幕
        /// </summary>
        /// <param name="deviceName"></param>
        public static void SetPrimaryScreen(string deviceName)
        {
            // The list is enumerated once to find the current primary. GetScreen below enumerates
            // it again.
            List<MyScreen> screens = GetAllScreen();
            var primaryScreen = GetPrimaryScreen(screens);
            // The device name is compared exactly. If it is already the primary, no settings are
            // touched.
            if (primaryScreen.ScreenDevice.DeviceName == deviceName)
                return;//主屏没有改变
            // This is null when no kept screen has the name.
            MyScreen newPrimaryScreen = GetScreen(deviceName);
            SwitchPrimaryScreen(newPrimaryScreen, primaryScreen);
        }

        /// <summary>
        /// 获取原来主屏
        /// </summary>
        /// <param name="devices"></param>
        public static MyScreen GetPrimaryScreen(List<MyScreen> devices)
        {
            // Returns the first screen whose primary bit is set, or null when none is set or the
            // list is empty.
            foreach (var item in devices)
            {
                if ((item.ScreenDevice.StateFlags & ScreenWinApi.DisplayDeviceStateFlags.PrimaryDevice) == ScreenWinApi.DisplayDeviceStateFlags.PrimaryDevice)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// 获取原来主屏
        /// </summary>
        public static MyScreen GetPrimaryScreen()
        {
            // The same as the overload above, but it enumerates the screens itself, so each call
            // queries the system again.
            var devices = GetAllScreen();
            foreach (var item in devices)
            {
                if ((item.ScreenDevice.StateFlags & ScreenWinApi.DisplayDeviceStateFlags.PrimaryDevice) == ScreenWinApi.DisplayDeviceStateFlags.PrimaryDevice)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// 获取非主屏幕
        /// </summary>
        /// <param name="devices"></param>
        public static List<MyScreen> GetUnPrimaryScreen(List<MyScreen> devices)
        {
            // Returns every screen without the primary bit, in list order. An empty input gives an
            // empty list.
            List<MyScreen> result = new List<MyScreen>();
            foreach (var item in devices)
            {
                if (!((item.ScreenDevice.StateFlags & ScreenWinApi.DisplayDeviceStateFlags.PrimaryDevice) ==
                    ScreenWinApi.DisplayDeviceStateFlags.PrimaryDevice))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// 获取屏幕
        /// </summary>
        /// <param name="deviceName"></param>
        public static MyScreen GetScreen(string deviceName)
        {
            var allScreens = GetAllScreen();
            // The match is exact and case-sensitive. The first match is returned, or null if there
            // is none.
            return allScreens.Where(p => p.ScreenDevice.DeviceName == deviceName).FirstOrDefault();
        }

        /// <summary>
        /// 切换主屏幕
        /// </summary>
        /// <param name="newPrimary"></param>
        /// <param name="oldPrimary"></param>
        public static void SwitchPrimaryScreen(MyScreen newPrimary, MyScreen oldPrimary)
        {
            // The order is the new primary first, then the old primary, which also receives the
            // new one, and only then CommitChange with both.
            MoveNewPrimary(newPrimary);
            MoveOldPrimary(newPrimary, oldPrimary);
            CommitChange(newPrimary, oldPrimary);
        }

        public static void SwitchScreen(MyScreen one, int x1, int y1, MyScreen two, int x2, int y2)
        {
            // Both screens are moved to the given coordinates before the single CommitChange. Note
            // that the second screen is passed first.
            MoveScreen(one, x1, y1);
            MoveScreen(two, x2, y2);
            CommitChange(two, one);
        }


        /// <summary>
        /// 改变分辨率
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public static bool ChangeResolution(int width, int height)
        {
            // The flag is set to true only when the registry update succeeds, or when the bad-mode
            // retry returns 0. Every other outcome returns false.
            var flag = false;
            var mode = NewDevMode();
            StringBuilder sb = new StringBuilder();
            // A null device name reads the current mode of the display device that the calling
            // thread runs on. Only the width and height are then replaced, and the other fields
            // are kept.
            if (User32.EnumDisplaySettings(null, User32.ENUM_CURRENT_SETTINGS, ref mode))
            {
                sb.AppendLine("当前配置:" + mode.ToString());
                mode.dmPelsWidth = width;//屏幕宽度
                mode.dmPelsHeight = height;//屏幕高度
                //获取最佳配置
                sb.AppendLine("尝试获取最佳配置");
                int ret = 0;
                // This is a fresh DISPLAY_DEVICE, so its DeviceName is null.
                ScreenWinApi.DISPLAY_DEVICE firstItem = new ScreenWinApi.DISPLAY_DEVICE();
                mode = ScreenDevice.FindBestFrequencyDeviceMode(firstItem, mode);
                sb.AppendLine("最佳配置为： " + mode.ToString());
                // CDS_TEST only checks whether the mode could be set, and changes nothing.
                ret = User32.ChangeDisplaySettings(ref mode, User32.CDS_TEST);
                sb.AppendLine("CDS_TEST:" + ret);
                // Only DISP_CHANGE_FAILED stops here. Any other test result, including a bad mode,
                // goes on to the real change.
                if (ret == (int)ScreenWinApi.DisplayChangeResult.DISP_CHANGE_FAILED)
                    sb.Append("不能执行你的请求");
                else
                {
                    // CDS_UPDATEREGISTRY applies the mode and also stores it as the saved setting.
                    ret = User32.ChangeDisplaySettings(ref mode, User32.CDS_UPDATEREGISTRY);

                    sb.AppendLine("CDS_UPDATEREGISTRY:" + ret);
                    switch (ret)
                    {
                        case (int)ScreenWinApi.DisplayChangeResult.DISP_CHANGE_SUCCESSFUL:
                            sb.AppendLine("成功, Width:" + width.ToString() + "  Height:" + height.ToString());
                            flag = true;
                            break;
                        // A restart result leaves the flag false even though the setting was
                        // stored.
                        case (int)ScreenWinApi.DisplayChangeResult.DISP_CHANGE_RESTART:
                            sb.AppendLine("你需要重新启动电脑设置才能生效");
                            break;
                        // On a bad mode, a supported mode is looked up and applied through
                        // ChangeDisplaySettingsEx with a null device name and flags 0. That
                        // applies it dynamically without saving it to the registry.
                        case (int)ScreenWinApi.DisplayChangeResult.DISP_CHANGE_BADMODE:
                            sb.AppendLine("DISP_CHANGE_BADMODE，尝试获取最佳配置并重新设置");

                            try
                            {
                                try
                                {
                                    firstItem = new ScreenWinApi.DISPLAY_DEVICE();
                                    mode = ScreenDevice.FindBestSupportedDeviceMode(firstItem, mode);
                                    log.Info("最佳配置为： " + mode.ToString());
                                    firstItem = new ScreenWinApi.DISPLAY_DEVICE();
                                    ret = User32.ChangeDisplaySettingsEx(firstItem.DeviceName, ref mode, IntPtr.Zero, 0, IntPtr.Zero);

                                    // 0 is DISP_CHANGE_SUCCESSFUL. Any other code counts as
                                    // failure.
                                    if (ret != 0)
                                    {
                                        sb.AppendLine("失败");
                                    }
                                    else
                                    {
                                        sb.AppendLine("成功, Width:" + width.ToString() + "  Height:" + height.ToString());
                                        flag = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    sb.AppendLine(ex.Message);
                                    log.Error(ex);
                                }
                            }
                            catch (Exception ex)
                            {
                                sb.AppendLine("ex:" + ex.Message);
                            }

                            break;
                        default:
                            sb.Append("改变屏幕分辨率失败");
                            break;
                    }
                }
            }
            // The whole step log is written as a single Info entry, whatever the outcome.
            log.Info(sb);
            return flag;
        }


        /// <summary>
        /// Builds an empty DEVMODE ready for EnumDisplaySettings. The two name fields are set to 32
        /// characters to match their marshalled size, and dmSize is set to that size, which the API
        /// needs before it fills the struct.
        /// </summary>
        public static ScreenWinApi.DEVMODE NewDevMode()
        {
            ScreenWinApi.DEVMODE mode = new ScreenWinApi.DEVMODE();
            mode.dmDeviceName = new String(new char[32]);
            mode.dmFormName = new String(new char[32]);
            mode.dmSize = (short)Marshal.SizeOf(mode);
            return mode;
        }
    }
    /// <summary>
    /// Describes one adapter kept by GetAllScreen. The size and position are copied from the
    /// registry-stored mode of that adapter.
    /// </summary>
    public class MyScreen
    {
        /// <summary>
        /// EnumDisplaySettings(d.DeviceName, ENUM_CURRENT_SETTINGS, out m2); 获得的设备模式，一个屏幕对象一个设备模式
        /// </summary>
        public ScreenWinApi.DEVMODE DeviceMode;

        /// <summary>
        /// The StateFlags of this adapter record are what the primary-screen lookups test. Its
        /// DeviceName is what GetScreen matches against.
        /// </summary>
        public ScreenWinApi.DISPLAY_DEVICE ScreenDevice { get; set; }


        /// <summary>
        /// This is a copy of ScreenDevice.DeviceName made when the object is built.
        /// </summary>
        public string DeviceName { get; set; }

        public bool IsPrimary { get; set; }


        public int ScreenWidth { get; set; }
        public int ScreenHeight { get; set; }

        /// <summary>
        /// Desktop coordinates come from dmPosition. The primary display sits at (0, 0), and others
        /// can be negative when they lie to its left or above it.
        /// </summary>
        public int XPosition { get; set; }

        public int YPosition { get; set; }

        public int Scale { get; set; }
    }

    /// <summary>
    /// Holds the user32 and shcore P/Invoke declarations together with the flag and mode-number
    /// constants passed to them.
    /// </summary>
    public class User32
    {
        /// <summary>
        /// CDS_UPDATEREGISTRY:此参数值指示系统应该更新数据库中注册显示设置。
        /// </summary>
        public const int CDS_UPDATEREGISTRY = 0x01;
        /// <summary>
        /// CDS_TEST:此参数值指示系统仅确定在调用此函数时是否系统可以更改为请求的指定显示设置。
        /// </summary>
        public const int CDS_TEST = 0x02;
        /// <summary>
        /// ENUM_REGISTRY_SETTINGS:检索显示设备配置中存储在系统注册表中的设置，设置为默认值
        /// </summary>
        public const uint ENUM_REGISTRY_SETTINGS = 0xFFFFFFFE;
        /// <summary>
        /// ENUM_CURRENT_SETTINGS:检索与显示设备的当前配置相关的设置，情况象默认值
        /// </summary>
        public const uint ENUM_CURRENT_SETTINGS = 0xFFFFFFFF;

        /// <summary>
        /// 请求显示的默认模式。对于横向的显示器和某些类型的投影仪等，这是零度旋转。
        /// </summary>
        public const int DMDO_DEFAULT = 0;
        /// <summary>
        /// 请求90度旋转显示。
        /// </summary>
        public const int DMDO_90 = 1;
        /// <summary>
        /// 请求旋转180度的显示。
        /// </summary>
        public const int DMDO_180 = 2;
        /// <summary>
        /// 请求 270 度旋转的显示，例如在轮换在投影仪示例中所述 (请参阅注释中的部分) 。
        /// </summary>
        public const int DMDO_270 = 3;


        /// <summary>
        /// 改变显示设置中
        /// </summary>
        /// <param name="devMode"></param>
        /// <param name="flags"></param>
        [DllImport("user32.dll")]
        public static extern int ChangeDisplaySettings(ref ScreenWinApi.DEVMODE devMode, int flags);
        /// <summary>
        /// 改变主屏幕的位置
        /// </summary>
        /// <param name="lpszDeviceName">设备名称，空表示当前主屏幕</param>
        /// <param name="lpDevMode">Devmode对象</param>
        /// <param name="hwnd">句柄为空即可</param>
        /// <param name="dwFlags">为0即可</param>
        /// <param name="lParam">为0即可</param>
        [DllImport("user32.dll")]
        public static extern int ChangeDisplaySettingsEx(String lpszDeviceName, [In] ref ScreenWinApi.DEVMODE lpDevMode, IntPtr hwnd, Int32 dwFlags, IntPtr lParam);



        /// <summary>
        /// This returns false once iDevNum is past the last device. GetAllScreen relies on that to
        /// end its loop.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool EnumDisplayDevices(String lpDevice, Int32 iDevNum, ref ScreenWinApi.DISPLAY_DEVICE lpDisplayDevice, Int32 dwFlags);
        /// <summary>
        /// modeNum is either a mode index from 0 upward or one of ENUM_CURRENT_SETTINGS or
        /// ENUM_REGISTRY_SETTINGS.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool EnumDisplaySettings(String deviceName, uint modeNum, ref ScreenWinApi.DEVMODE devMode);





        /// <summary>
        /// With dwFlags set to 2, the monitor nearest the point is returned even when the point
        /// lies outside every monitor.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern IntPtr MonitorFromPoint([In] System.Drawing.Point pt, [In] uint dwFlags);

        /// <summary>
        /// The HRESULT return is declared as IntPtr and is not checked by GetDpi. The effective
        /// type gives the DPI after the user's scaling setting.
        /// </summary>
        [DllImport("Shcore.dll")]
        public static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] DpiType dpiType, out uint dpix, out uint dpiy);
    }
}
