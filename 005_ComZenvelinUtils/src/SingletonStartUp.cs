using System.Linq;
using System.Reflection;
using Microsoft.VisualBasic.ApplicationServices;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 单实例启动WPF程序：Run(args) 在本进程创建并运行 TApp；已有实例时，
    /// 新进程的参数交给已运行实例的 NextRun，新进程随即退出
    /// </summary>
    public class SingletonStartUp<TApp> : WindowsFormsApplicationBase where TApp : System.Windows.Application, ISingleApp, new()
    {
        private TApp app;

        public SingletonStartUp()
        {
            IsSingleInstance = true;
        }

        /// <summary>
        /// 同 StartUp.HandleRestart，供 SingletonStartUp 的子类名调用
        /// </summary>
        public static bool HandleRestart(string[] args, string flag)
        {
            return StartUp.HandleRestart(args, flag);
        }

        /// <summary>
        /// 同 StartUp.Restart
        /// </summary>
        public static void Restart(IRestartApp restartApp)
        {
            StartUp.Restart(restartApp);
        }

        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            string[] args = eventArgs.CommandLine.ToArray();
            app = new TApp();
            // The App.xaml resources load in the generated InitializeComponent.
            typeof(TApp).GetMethod("InitializeComponent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[0], null)?.Invoke(app, null);
            if (app is IRestartApp restartApp)
            {
                restartApp.Args = args.ToList();
                restartApp.IsRestart = StartUp.IsRestartArgs(args, restartApp.RestartFlag);
                restartApp.RestartCount = restartApp.IsRestart ? StartUp.GetRestartCount(args) : 0;
            }
            app.Run();
            // false: the WinForms message loop of the base class is not started.
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            string[] args = eventArgs.CommandLine.ToArray();
            LogUtil.Log.Debug($"OnStartupNextInstance: {string.Join(",", args)}");
            app?.Dispatcher.BeginInvoke(new System.Action(() => app.NextRun(args)));
        }
    }
}
