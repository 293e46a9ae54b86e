using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Automation;
using System.Windows.Threading;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Win+P 投影方式(QueryDisplayConfig 的拓扑)
    /// </summary>
    public enum DisplayConfigTopologyId : uint
    {
        Internal = 0x1,
        Clone = 0x2,
        Extend = 0x4,
        External = 0x8,
    }

    /// <summary>
    /// 基础工具：线程、定时器、进程、版本、时间戳、文件关联
    /// </summary>
    public static class BasicUtil
    {
        public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly DateTime UnixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private const string FileExtsKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\";

        #region 线程与定时器
        /// <summary>
        /// 在后台线程上执行
        /// </summary>
        public static Thread SetThreads(Action action, string name = null)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    log.Error("SetThreads " + name, ex);
                }
            })
            {
                IsBackground = true,
                Name = name
            };
            thread.Start();
            return thread;
        }

        /// <summary>
        /// 在后台线程上执行，把param传给action
        /// </summary>
        public static Thread SetThreads<T>(Action<T> action, T param)
        {
            return SetThreads(() => action(param), action.Method.Name);
        }

        /// <summary>
        /// 启动定时器，interval毫秒后执行；autoReset为true时周期执行
        /// </summary>
        public static System.Timers.Timer SetTimers(Action action, double interval, bool autoReset = false)
        {
            System.Timers.Timer timer = new System.Timers.Timer(interval) { AutoReset = autoReset };
            timer.Elapsed += (s, e) =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    log.Error("SetTimers", ex);
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// 在当前线程的Dispatcher上启动定时器；isOnce为true时只执行一次
        /// </summary>
        public static DispatcherTimer SetDispatcherTimer(Action action, int interval, bool isOnce)
        {
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(interval) };
            timer.Tick += (s, e) =>
            {
                if (isOnce)
                {
                    timer.Stop();
                }
                action();
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// 定时检测界面线程是否卡死：每10秒投递一次空操作，2秒内未执行即记录
        /// </summary>
        public static void TimedCheckDispatcherHang(Dispatcher dispatcher)
        {
            Task.Run(async () =>
            {
                while (!dispatcher.HasShutdownStarted)
                {
                    await Task.Delay(10000);
                    var operation = dispatcher.InvokeAsync(() => { });
                    if (await Task.WhenAny(operation.Task, Task.Delay(2000)) != operation.Task)
                    {
                        log.Error("TimedCheckDispatcherHang: 界面线程超过2秒未响应");
                    }
                }
            });
        }
        #endregion

        #region 进程与窗口
        /// <summary>
        /// 与当前进程同名的另一个运行实例，没有返回null
        /// </summary>
        public static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            return Process.GetProcessesByName(current.ProcessName).FirstOrDefault(p => p.Id != current.Id);
        }

        /// <summary>
        /// 指定名称(不含扩展名)的运行中进程(含当前进程)，没有返回null
        /// </summary>
        public static Process[] RunningInstance(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            return processes.Length == 0 ? null : processes;
        }

        /// <summary>
        /// 把已运行实例的窗口(按标题查找，找不到用主窗口)显示到前台，成功返回true
        /// </summary>
        public static bool HandleRunningInstance(Process instance, string title)
        {
            IntPtr hwnd = NativeMethods.FindWindow(null, title);
            if (hwnd == IntPtr.Zero)
            {
                hwnd = instance.MainWindowHandle;
            }
            if (hwnd == IntPtr.Zero)
            {
                return false;
            }
            NativeMethods.ShowWindowAsync(hwnd, (int)NativeMethods.WindowState.SW_SHOWNORMAL);
            return NativeMethods.SetForegroundWindow(hwnd);
        }

        public static bool CheckWindowExists(IntPtr hwnd)
        {
            return hwnd != IntPtr.Zero && NativeMethods.IsWindow(hwnd);
        }

        public static bool CheckWindowExists(int hwnd)
        {
            return CheckWindowExists(new IntPtr(hwnd));
        }

        /// <summary>
        /// 窗口(含子元素)中名称包含text的界面元素名称，经UI自动化查找
        /// </summary>
        public static List<string> FindWindowInfo(IntPtr hwnd, string text)
        {
            try
            {
                AutomationElementCollection elements = AutomationElement.FromHandle(hwnd).FindAll(TreeScope.Subtree, Condition.TrueCondition);
                return elements.Cast<AutomationElement>().Select(e => e.Current.Name)
                    .Where(n => !string.IsNullOrEmpty(n) && n.Contains(text)).ToList();
            }
            catch (Exception ex)
            {
                log.Error("FindWindowInfo", ex);
                return null;
            }
        }

        public static Process StartProcess(string fileName, string arguments)
        {
            try
            {
                return Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                log.Error("StartProcess " + fileName, ex);
                return null;
            }
        }
        #endregion

        #region 版本与时间
        /// <summary>
        /// 比较版本号：v1小于v2返回-1，相等0，大于1；先去掉前缀(默认"V")，按"."逐段比较，缺少的段为0
        /// </summary>
        public static int CompareToVersion(string v1, string v2, string prefix = "V")
        {
            string[] a = TrimVersion(v1, prefix);
            string[] b = TrimVersion(v2, prefix);
            for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                string x = i < a.Length ? a[i] : "0";
                string y = i < b.Length ? b[i] : "0";
                int result = long.TryParse(x, out long nx) && long.TryParse(y, out long ny)
                    ? nx.CompareTo(ny)
                    : string.CompareOrdinal(x, y);
                if (result != 0)
                {
                    return result < 0 ? -1 : 1;
                }
            }
            return 0;
        }

        private static string[] TrimVersion(string version, string prefix)
        {
            version = (version ?? "").Trim();
            if (!string.IsNullOrEmpty(prefix) && version.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                version = version.Substring(prefix.Length);
            }
            return version.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// 时间转时间戳(毫秒，自1970-01-01 UTC)
        /// </summary>
        public static long ConvertDateTimeToLong(DateTime time)
        {
            return (long)(time.ToUniversalTime() - UnixStart).TotalMilliseconds;
        }

        /// <summary>
        /// 时间戳(毫秒)转本地时间
        /// </summary>
        public static DateTime ConvertLongToDateTime(long time)
        {
            return UnixStart.AddMilliseconds(time).ToLocalTime();
        }

        /// <summary>
        /// 当前时间戳(毫秒)
        /// </summary>
        public static long GetTickTimes()
        {
            return ConvertDateTimeToLong(DateTime.Now);
        }

        public static string GetCurTime()
        {
            return DateTime.Now.ToString("HH:mm:ss.fff");
        }

        /// <summary>
        /// 大端字节转整数，length为字节数
        /// </summary>
        public static int ByteArrayToInt(byte[] bytes, int length)
        {
            int value = 0;
            for (int i = 0; i < length; i++)
            {
                value = (value << 8) | bytes[i];
            }
            return value;
        }
        #endregion

        #region 文件关联
        [DllImport("Shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern uint AssocQueryString(uint flags, uint str, string pszAssoc, string pszExtra, [Out] StringBuilder pszOut, ref uint pcchOut);

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// 扩展名(如 .pptx)默认打开程序的路径，没有返回null
        /// </summary>
        public static string GetDefaultExecutableByFileExtension(string extension)
        {
            const uint ASSOCSTR_EXECUTABLE = 2;
            uint length = 0;
            AssocQueryString(0, ASSOCSTR_EXECUTABLE, extension, null, null, ref length);
            if (length == 0)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder((int)length);
            AssocQueryString(0, ASSOCSTR_EXECUTABLE, extension, null, sb, ref length);
            return sb.ToString();
        }

        /// <summary>
        /// 通知资源管理器文件关联已改变，刷新图标
        /// </summary>
        public static void NotifyChangeExeIconStyle()
        {
            const int SHCNE_ASSOCCHANGED = 0x08000000;
            SHChangeNotify(SHCNE_ASSOCCHANGED, 0, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// 用户为扩展名选择的打开程序是否为progId
        /// </summary>
        public static bool CheckIsDefaultExe(string extension, string progId)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(FileExtsKey + extension + @"\UserChoice"))
            {
                return string.Equals(key?.GetValue("ProgId") as string, progId, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// 设置默认打开程序：执行设置动作，需要时通知刷新
        /// </summary>
        public static void SetDefaultExe(string extension, string progId, Action action, bool isNotifyRefresh)
        {
            action?.Invoke();
            log.Info($"SetDefaultExe {extension} -> {progId}");
            if (isNotifyRefresh)
            {
                NotifyChangeExeIconStyle();
            }
        }

        /// <summary>
        /// 取消扩展名到progId的关联：删除用户选择(仅当为progId)与打开方式列表中的progId
        /// </summary>
        public static void DeleteFileExtsExtensionRegistry(string extension, string progId, bool isNotifyRefresh)
        {
            try
            {
                if (CheckIsDefaultExe(extension, progId))
                {
                    Registry.CurrentUser.DeleteSubKeyTree(FileExtsKey + extension + @"\UserChoice", false);
                }
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(FileExtsKey + extension + @"\OpenWithProgids", true))
                {
                    key?.DeleteValue(progId, false);
                }
            }
            catch (Exception ex)
            {
                log.Error("DeleteFileExtsExtensionRegistry " + extension, ex);
            }
            if (isNotifyRefresh)
            {
                NotifyChangeExeIconStyle();
            }
        }
        #endregion

        #region 投影方式
        [DllImport("user32.dll")]
        private static extern int GetDisplayConfigBufferSizes(uint flags, out uint numPathArrayElements, out uint numModeInfoArrayElements);

        [DllImport("user32.dll")]
        private static extern int QueryDisplayConfig(uint flags, ref uint numPathArrayElements, [Out] byte[] pathInfoArray,
            ref uint numModeInfoArrayElements, [Out] byte[] modeInfoArray, out DisplayConfigTopologyId currentTopologyId);

        /// <summary>
        /// 当前投影方式(仅电脑屏幕/复制/扩展/仅第二屏幕)，获取失败返回null
        /// </summary>
        public static DisplayConfigTopologyId? GetProjectRole()
        {
            const uint QDC_DATABASE_CURRENT = 0x4;
            // DISPLAYCONFIG_PATH_INFO is 72 bytes and DISPLAYCONFIG_MODE_INFO 64 bytes; only the
            // topology is read, so the arrays stay raw.
            if (GetDisplayConfigBufferSizes(QDC_DATABASE_CURRENT, out uint pathCount, out uint modeCount) != 0)
            {
                return null;
            }
            byte[] paths = new byte[pathCount * 72];
            byte[] modes = new byte[modeCount * 64];
            if (QueryDisplayConfig(QDC_DATABASE_CURRENT, ref pathCount, paths, ref modeCount, modes, out DisplayConfigTopologyId topology) != 0)
            {
                return null;
            }
            return topology;
        }
        #endregion
    }
}
