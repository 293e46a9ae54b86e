using System;
using System.IO;
using System.Reflection;
using CefSharp;
using CefSharp.Wpf;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.MateAddin.Utils
{
    /// <summary>
    /// 浏览器内核(CefSharp)由登录程序在线下载并解压到 Constants.CefsharpPath，本程序从该目录加载并初始化
    /// </summary>
    public static class CefsharpHelper
    {
        /// <summary>
        /// 启动时调用：内核已下载则初始化；未下载时等在线下载完成的消息(OnlineDownloadSendMsg)再初始化
        /// </summary>
        public static void CopyFileAndInitializeCefSharp()
        {
            try
            {
                if (Constants.CheckOnlineDownloadDataIsCanUse(Constants.OnlineDownloadTypes.CefSharp))
                {
                    InitializeCefSharp();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("CopyFileAndInitializeCefSharp Error: " + ex.GetBaseException());
            }
        }

        /// <summary>
        /// 初始化内核(进程内只做一次)，失败时抛出异常由调用方处理
        /// </summary>
        public static void InitializeCefSharp()
        {
            if (Cef.IsInitialized)
            {
                return;
            }
            CefSettings settings = new CefSettings
            {
                BrowserSubprocessPath = Path.Combine(Constants.CefsharpPath, "CefSharp.BrowserSubprocess.exe"),
                CachePath = Path.Combine(Constants.BaseFolder, "CefCache")
            };
            Cef.Initialize(settings);
            LogUtil.Log.Info("InitializeCefSharp: " + Constants.CefsharpPath);
        }

        /// <summary>
        /// CefSharp 的程序集从内核目录加载，目录里没有时返回null
        /// </summary>
        public static Assembly CefsharpAssemblyResolve(string name)
        {
            string file = Path.Combine(Constants.CefsharpPath, new AssemblyName(name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }
    }
}
