/*
 * Entry point that prepares the process and then hands off to the single-instance StartUp. A
 * static constructor hooks assembly resolution before Main runs. Main kills login processes when
 * HandleRestart returns true, then deals with a lingering instance and other start paths, and runs
 * StartUp with the arguments. CefSharp assemblies are resolved by a helper. Resource and JiebaNet
 * lookups quietly return null. Any other unresolved name brings up a prompt offering to open the
 * download site.
 */
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.VelriVan.CommonUtils;
using Com.Zenvelin.Utils;
using static Com.Zenvelin.Utils.LogUtil;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace Com.Zenvelin.VelriVan {
    public class StartUp : SingletonStartUp<App> {
    }

    public class Program {
        /// <summary>
        /// The static constructor runs before Main, so the resolver is active before Main needs any
        /// dependent assembly.
        /// </summary>
        static Program() {

            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                if (Com.Zenvelin.Utils.StartUp.HandleRestart(args, Com.Zenvelin.VelriVan.App.SRestartFlag))
                {
                    KillLoginProcess();
                }

                KillClosingVelriVanProcess();
                Com.Zenvelin.Utils.StartUp.HandleOtherStartPath(args);
                StartUp startup = new StartUp();
                startup.Run(args);
            }
            catch (Exception error)
            {
                // Any startup failure is only logged; Main then returns.
                LogUtil.Log.Error(error);
            }
        }

        /// <summary>
        /// An existing instance is killed only when no window titled 正在启动 is found; any exception
        /// is ignored.
        /// </summary>
        private static void KillClosingVelriVanProcess()
        {
            try
            {
                Process instance = BasicUtil.RunningInstance();
                if (instance == null)
                {
                    return;
                }

                IntPtr windowPtr = NativeMethods.FindWindow(null, "正在启动");
                if (windowPtr == IntPtr.Zero)
                {
                    instance.Kill();
                }
            }
            catch (Exception)
            {
            }
        }

        private static void KillLoginProcess()
        {
            // GetFileNameWithoutExtension turns "LoginMain.exe" into "LoginMain" for the lookup;
            // each match is killed and waited on in turn.
            Process[] ps = BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("LoginMain.exe"));
            if (ps == null)
            {
                return;
            }

            foreach (Process item in ps)
            {
                item.Kill();
                item.WaitForExit();
            }
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name.StartsWith("CefSharp"))
            {
                return CefsharpHelper.CefsharpAssemblyResolve(args.Name);
            }

            string assemblyName = args.Name.Split(new[] { ',' })[0];
            if (assemblyName.EndsWith("resources"))
            {
                return null;
            }

            if (assemblyName.StartsWith("JiebaNet"))
            {
                return null;
            }

            Console.WriteLine(assemblyName);

            // The resolver returns null whatever the user answers.
            if(MessageBox.Show("检测到安装目录不完整，是否访问官网进行重新下载安装？", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = "https://whiteboard.example",
                        UseShellExecute = true
                    }
                }.Start();
            }
            return null;
        }
    }
}
