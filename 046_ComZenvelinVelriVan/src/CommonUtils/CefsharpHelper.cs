using CefSharp;
using CefSharp.Wpf;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using System;
using System.IO;
using System.Reflection;

namespace Com.Zenvelin.VelriVan.CommonUtils
{
    /// <summary>
    /// 浏览器内核(CefSharp)：由登录程序在线下载到 Constants.CefsharpPath，从那里加载并初始化
    /// </summary>
    public static class CefsharpHelper
    {
        /// <summary>
        /// 程序目录里没有的CefSharp程序集，从下载目录加载；没有时返回null
        /// </summary>
        public static Assembly CefsharpAssemblyResolve(string assemblyFullName)
        {
            string file = Path.Combine(Constants.CefsharpPath, new AssemblyName(assemblyFullName).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }

        /// <summary>
        /// 启动时调用：浏览器内核已下载时初始化，否则等下载完成(PipeMsgTask)后再初始化
        /// </summary>
        public static void CopyFileAndInitializeCefSharp()
        {
            try
            {
                if (Constants.CheckOnlineDownloadDataIsCanUse(Constants.OnlineDownloadTypes.CEFSHARP))
                {
                    InitializeCefSharp();
                }
            }
            catch (Exception e)
            {
                LogUtil.Log.Error("CopyFileAndInitializeCefSharp", e);
            }
        }

        /// <summary>
        /// 初始化浏览器内核，只初始化一次；失败时抛出
        /// </summary>
        public static void InitializeCefSharp()
        {
            if (Cef.IsInitialized)
            {
                return;
            }
            var settings = new CefSettings
            {
                BrowserSubprocessPath = Path.Combine(Constants.CefsharpPath, "CefSharp.BrowserSubprocess.exe"),
                CachePath = Path.Combine(Constants.CacheFolder, "CefSharp")
            };
            if (!Cef.Initialize(settings))
            {
                throw new InvalidOperationException("CefSharp 初始化失败");
            }
        }
    }
}
