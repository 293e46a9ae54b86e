using Com.Zenvelin.Constant;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using log4net;

namespace Com.Zenvelin.Login
{
    public class LoginAppTask : NotifyObject
    {
        private Process process;

        private bool isInit = false;

        public bool IsInit
        {
            get { return isInit; }
        }

        private bool isDispose = false;

        public bool IsDispose
        {
            get { return isDispose; }
        }

        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public LoginAppTask()
        {
#if DEBUG
            log4net.Config.XmlConfigurator.Configure();
#endif
        }

        #region 接口

        /// <summary>
        /// 释放。<see cref="IDispose">释放机制</see>
        /// </summary>
        public void Dispose()
        {
            UnInit();
        }

        /// <summary>
        /// 初始化组件。<see cref="Init">初始化机制</see>
        /// </summary>
        public void Init()
        {
            if (isInit)
            {
                return;
            }
            isInit = true;
            // 启动登录程序
            StartLoginApp();
        }

        /// <summary>
        /// 取消初始化组件。<see cref="UnInit">取消初始化机制</see>
        /// </summary>
        public void UnInit()
        {
            // 避免重复调用
            if (!isInit)
            {
                return;
            }
            isInit = false;
            PipeInterfaces.UnInstances();
        }

        private static LoginAppTask loginTaskInt;

        public static LoginAppTask GetLoginTaskInt()
        {
            return loginTaskInt ?? (loginTaskInt = new LoginAppTask());
        }

        /// <summary>
        /// 启动登录程序
        /// </summary>
        public void StartLoginApp()
        {
            BasicUtil.SetThreads(LoadingThreadAsync);
        }

        public void GetLoginInfo()
        {
            this.LoadingThreadAsync();
            PipeInterfaces.Instances().SendLogin();
        }

        public void GetTokenInfo()
        {
            Process[] processes = BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("LoginMain.exe"));
            if (processes == null)
            {
                return;
            }
            PipeInterfaces.Instances().SendToken();
        }

        #endregion 接口

        /// <summary>
        /// 启动教学登录客户端程序
        /// </summary>
        private void LoadingThreadAsync()
        {
            try
            {
                Process[] processes = BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("LoginMain.exe"));
                if (processes == null)
                {
                    // 教学登录客户端程序路径
                    string path = Path.Combine(Constants.LocalFolder, "LoginMain.exe");

                    path = path.Replace("/", "\\");

                    if (!File.Exists(path))
                    {
                        log.Error("LoadingThreadAsync LoginApp Path Not Exists: " + path);

                        string luncherPath = Constants.InstallMateLuncherDirectory;

                        if (!string.IsNullOrEmpty(luncherPath))
                        {
                            path = Path.Combine(luncherPath, "LoginMain.exe");
                            if (!File.Exists(path))
                            {
                                log.Error("LoadingThreadAsync LoginApp Path From Registry Not Exists: " + path);
                                throw new ArgumentException("登录程序不存在(" + path + ")");
                            }
                        }
                        else
                        {
                            throw new ArgumentException("登录程序不存在(" + path + ")");
                        }
                    }
                    log.Info("LoadingThreadAsync LoginApp Path: " + path);

                    process = new Process()
                    {
                        StartInfo = new ProcessStartInfo("explorer.exe")
                        {
                            Arguments = path,
                        }
                    };
                    process.Start();
                    Thread.Sleep(100);
                    // explorer.exe 只负责拉起登录程序，退出监听挂在登录程序自己的进程上
                    for (int i = 0; i < 50 && processes == null; i++)
                    {
                        processes = BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("LoginMain.exe"));
                        if (processes == null)
                        {
                            Thread.Sleep(100);
                        }
                    }
                }
                if (processes != null)
                {
                    process = processes[0];
                    process.EnableRaisingEvents = true;
                    process.Exited += new EventHandler(Process_Exited);
                }
                StartPipe(true);
            }
            catch (Exception exp)
            {
                log.Error("LoadingThreadAsync", exp);
                if (Constants.IsPPT || Constants.IsAltimeter)
                {
                    return;
                }
                MateMessageBox.Show("登录程序启动失败，请检查软件的完整性，或重新安装", "", MessageBoxButton.OK);
                Environment.Exit(1);
            }
            try
            {
                if (Constants.IsAltimeter)
                {
                    return;
                }
                Process[] processes = BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("VelriVan.exe"));
                if (processes == null)
                {
                    // PPT客户端主程序
                    string mainPath = Path.Combine(Constants.LocalFolder, "VelriVan.exe");
                    if (!File.Exists(mainPath))
                    {
                        LogUtil.Log.Error("LoadingThreadAsync LoginApp Path Not Exists: " + mainPath);
                        string luncherPath = Constants.InstallMateLuncherDirectory;
                        if (String.IsNullOrEmpty(luncherPath))
                        {
                            throw new ArgumentException("白板程序不存在");
                        }
                        else
                        {
                            mainPath = Path.Combine(luncherPath, "VelriVan.exe");
                            if (!File.Exists(mainPath))
                            {
                                LogUtil.Log.Error("LoadingThreadAsync LoginApp Path From Registry Not Exists: " + mainPath);
                                throw new ArgumentException("白板程序不存在");
                            }
                        }
                    }



                    Process VelriVanProc = new Process()
                    {
                        StartInfo = new ProcessStartInfo(mainPath)
                        {
                            Arguments = "7"
                        }
                    };
                    VelriVanProc.Exited += MainApp_Exited;
                    //当程序退出时会触发Exited事件
                    // 设为True 以后才会触发Exited 事件
                    VelriVanProc.EnableRaisingEvents = true;
                    VelriVanProc.Start();
                    Thread.Sleep(100);
                }
            }
            catch (Exception exp)
            {
                log.Error("LoadingThreadAsync 主程序", exp);
            }
        }

        private static void MainApp_Exited(object sender, EventArgs e)
        {
            LogUtil.Log.ErrorFormat("MainApp_Exited:{0}", e);
        }

        private void StartPipe(bool needLogin = false)
        {
            try
            {
                if (!PipeInterfaces.Instances().IsConnected)
                {
                    PipeInterfaces.Instances().Start(38406, false);
                }
                PipeInterfaces.Instances().SendToken();
            }
            catch (Exception exception)
            {
                Log.Error("Init", exception);
                isInit = false;
            }
        }

        /// <summary>
        /// 进程关闭处理
        /// </summary>
        private void Process_Exited(object sender, EventArgs e)
        {
            log.Info("登录程序已经退出 - Process_Exited:" + e);
            try
            {
                UnInit();
            }
            catch (Exception exception)
            {
                log.Error("提示出错，应该是内存异常了", exception);
            }
        }
    }
}
