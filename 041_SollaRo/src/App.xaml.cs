/*
 * Sets up the WPF application object for use inside a host. Start configures shutdown, loads
 * App.xaml and runs the startup steps by hand. OnStartup applies global settings through utility
 * classes, then wires four exception hooks that only write to LogUtil.Log and never mark an
 * exception as handled.
 */
using Com.Zenvelin.Utils;
using System;
using System.Windows;

namespace SollaRo
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 加载项里没有Run：ThisAddIn在宿主界面线程上创建并启动，窗口都关了也不退出
        /// </summary>
        internal void Start()
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            InitializeComponent();
            // Run is never called, so startup is triggered here by hand, and base.OnStartup then
            // raises Startup with null event args.
            OnStartup(null);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            ScreenUtil.BaseSize = new System.Drawing.SizeF(1920, 1080);
            NativeMethods.SetAlignment(false);
            NetWorkUtil.SetCertificatePolicy();
            // Application.DispatcherUnhandledException and Dispatcher.UnhandledException both fire
            // for the same UI-thread exception, so such an exception is logged twice, and neither
            // handler sets Handled.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // This event fires for every thrown exception, including ones caught later, so the log
            // also records errors that were handled.
            AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;
            Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            base.OnStartup(e);
        }

        private void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            LogUtil.Log.Error("Dispatcher_UnhandledException",e.Exception);
        }

        private void CurrentDomain_FirstChanceException(object sender, System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs e)
        {
            LogUtil.Log.Error("CurrentDomain_FirstChanceException", e.Exception);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogUtil.Log.Error("CurrentDomain_UnhandledException", e.ExceptionObject as Exception);
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            LogUtil.Log.Error("App_DispatcherUnhandledException", e.Exception);
        }
    }
}
