/*
 * Entry point that hooks assembly resolution in the static constructor, handles a crash-restart
 * command line, then hands the arguments to a single-instance launcher for App. When HandleRestart
 * returns true for the restart flag, any running LoginMain processes are killed first. Assemblies
 * that cannot be found are either passed to the CefSharp helper, ignored, or make the user see a
 * prompt to reinstall.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Com.Zenvelin.VelriVan.CommonUtils;
using Com.Zenvelin.VelriVan.Windows;
using Com.Zenvelin.Utils;
using static Com.Zenvelin.Utils.LogUtil;
using System.Diagnostics;

namespace Com.Zenvelin.VelriVan
{
    public class Program
    {
        /// <summary>
        /// Runs before Main, so every assembly load that fails later goes through the handler
        /// below.
        /// </summary>
        static Program()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                if (StartUp.HandleRestart(args, App.SRestartFlag))
                {
                    KillLoginProcess();
                }
                SingletonStartUp<App> app = new SingletonStartUp<App>();
                app.Run(args);    
            }
            catch (Exception e)
            {
                LogUtil.Log.Error(e);
            }
        }

        /// <summary>
        /// Looks processes up by "LoginMain" without its extension and waits for each one to end
        /// after killing it; a null result means none were found.
        /// </summary>
        private static void KillLoginProcess()
        {
            string loginProNameNoEx = Path.GetFileNameWithoutExtension("LoginMain.exe");
            Process[] process = BasicUtil.RunningInstance(loginProNameNoEx);
            if (process == null)
            {
                return;
            }
            foreach (Process item in process)
            {
                item.Kill();
                item.WaitForExit();
            }
        }

        /// <summary>
        /// Only names starting with "CefSharp" get an assembly back from here; resource satellites
        /// and JiebaNet return null quietly, and any other name prompts the user.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name.StartsWith("CefSharp"))
            {
                return CefsharpHelper.CefsharpAssemblyResolve(args.Name);
            }
            string assemblyName = args.Name.Split(',')[0] ;
            if (assemblyName.EndsWith("resources"))
            {
                return null;
            }
            if (assemblyName.StartsWith("JiebaNet"))
            {
                return null;
            }
            // Yes opens the download page through the shell; null is returned either way, so the
            // load still fails.
            if (MessageBox.Show("检测到安装目录不完整，是否访问官网进行重新下载安装？", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Process process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "https://setup.example",
                        UseShellExecute = true
                    }
                };
                process.Start();
            }
            return null;
        }
    }
}
