using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 单实例程序：第二次启动时参数交给已运行实例的 NextRun
    /// </summary>
    public interface ISingleApp
    {
        /// <summary>
        /// 运行程序的消息循环，返回退出码
        /// </summary>
        int Run();

        /// <summary>
        /// 再次启动时收到的参数
        /// </summary>
        void NextRun(string[] args);
    }

    /// <summary>
    /// 可自行重启的程序：重启时以 RestartFlag 和已重启次数为参数启动新进程
    /// </summary>
    public interface IRestartApp
    {
        /// <summary>
        /// 本次启动是否为重启
        /// </summary>
        bool IsRestart { get; set; }

        /// <summary>
        /// 已连续重启的次数
        /// </summary>
        int RestartCount { get; set; }

        int MaxRestartCount { get; }

        /// <summary>
        /// 重启参数(首个参数)
        /// </summary>
        string RestartFlag { get; }

        /// <summary>
        /// 启动参数
        /// </summary>
        List<string> Args { get; set; }
    }

    /// <summary>
    /// 程序启动前的处理：重启参数与启动路径
    /// </summary>
    public static class StartUp
    {
        /// <summary>
        /// 旧进程退出的最长等待时间
        /// </summary>
        private const int ExitWaitMilliseconds = 10000;

        /// <summary>
        /// 首个参数为重启标志时本次为重启
        /// </summary>
        public static bool IsRestartArgs(string[] args, string restartFlag)
        {
            return args != null && args.Length > 0 && !string.IsNullOrEmpty(restartFlag) && args[0] == restartFlag;
        }

        /// <summary>
        /// 重启参数中的已重启次数(第二个参数)，没有为0
        /// </summary>
        public static int GetRestartCount(string[] args)
        {
            return args != null && args.Length > 1 && int.TryParse(args[1], out int count) ? count : 0;
        }

        /// <summary>
        /// 处理重启启动：首个参数为flag时，等待正在退出的旧实例结束(超时则结束它)，
        /// 以免参数被交给即将退出的实例。第三个参数为旧进程id时只等它，否则等同名的其它进程。是重启返回true
        /// </summary>
        public static bool HandleRestart(string[] args, string flag)
        {
            if (!IsRestartArgs(args, flag))
            {
                return false;
            }
            Process current = Process.GetCurrentProcess();
            IEnumerable<Process> olds;
            if (args.Length > 2 && int.TryParse(args[2], out int oldId))
            {
                olds = Process.GetProcesses().Where(p => p.Id == oldId);
            }
            else
            {
                olds = Process.GetProcessesByName(current.ProcessName).Where(p => p.Id != current.Id);
            }
            foreach (Process old in olds)
            {
                try
                {
                    if (!old.WaitForExit(ExitWaitMilliseconds))
                    {
                        LogUtil.Log.Info("HandleRestart: 旧实例未退出，结束进程 " + old.Id);
                        old.Kill();
                        old.WaitForExit();
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error("HandleRestart", ex);
                }
            }
            return true;
        }

        /// <summary>
        /// 从其它路径(快捷方式、开机启动、文件关联)启动时当前目录不是程序目录，切换到程序目录，
        /// 使相对路径(配置、日志)在程序启动前就指向安装位置
        /// </summary>
        public static void HandleOtherStartPath(string[] args)
        {
            string appFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            if (!string.Equals(Environment.CurrentDirectory.TrimEnd(Path.DirectorySeparatorChar), appFolder, StringComparison.OrdinalIgnoreCase))
            {
                LogUtil.Log.Info($"HandleOtherStartPath: {Environment.CurrentDirectory} -> {appFolder}, args: {string.Join(" ", args ?? new string[0])}");
                Environment.CurrentDirectory = appFolder;
            }
        }

        /// <summary>
        /// 重启程序：未超过最大次数时以"重启标志 次数+1 当前进程id"启动新进程并退出当前程序
        /// </summary>
        public static void Restart(IRestartApp app)
        {
            if (app.RestartCount >= app.MaxRestartCount)
            {
                LogUtil.Log.Error($"Restart: 已重启{app.RestartCount}次，不再重启");
                return;
            }
            string exe = Process.GetCurrentProcess().MainModule.FileName;
            string args = $"{app.RestartFlag} {app.RestartCount + 1} {Process.GetCurrentProcess().Id}";
            LogUtil.Log.Info($"Restart: {exe} {args}");
            Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false });
            app.IsRestart = true;
            if (app is System.Windows.Application application)
            {
                application.Shutdown();
            }
            else
            {
                Environment.Exit(0);
            }
        }
    }
}
