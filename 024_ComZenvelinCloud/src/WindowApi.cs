using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Cloud
{
    /// <summary>
    /// 云盘用到的窗口API：查找窗口、前置窗口，以及取前台资源管理器窗口(或桌面)所在的文件夹
    /// </summary>
    public static class WindowApi
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// 前台是资源管理器窗口时返回它打开的文件夹，是桌面时返回桌面路径，否则返回空串
        /// </summary>
        public static string GetForegroundWindowPath()
        {
            try
            {
                IntPtr hwnd = GetForegroundWindow();
                var className = new StringBuilder(256);
                GetClassName(hwnd, className, className.Capacity);
                switch (className.ToString())
                {
                    case "Progman":
                    case "WorkerW":
                        return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    case "CabinetWClass":
                    case "ExploreWClass":
                        Type shellType = Type.GetTypeFromProgID("Shell.Application");
                        if (shellType == null)
                        {
                            return "";
                        }
                        dynamic shell = Activator.CreateInstance(shellType);
                        foreach (dynamic window in shell.Windows())
                        {
                            if (new IntPtr((long)window.HWND) == hwnd)
                            {
                                string path = window.Document.Folder.Self.Path;
                                return Directory.Exists(path) ? path : "";
                            }
                        }
                        return "";
                    default:
                        return "";
                }
            }
            catch (Exception e)
            {
                LogUtil.Log.Error("GetForegroundWindowPath", e);
                return "";
            }
        }
    }
}
