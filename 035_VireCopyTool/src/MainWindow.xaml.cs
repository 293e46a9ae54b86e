/*
 * Runs hidden at startup, reads its settings from appSettings, and then branches on the RCCType
 * parameter from GlobalConfig. In BASE mode it runs a configured script against the target drive
 * and registers itself to start again at logon. In RESTORE or SAVE mode it works out a target
 * folder, either the local path moved to another drive or the folder of a registered uninstaller.
 * If that drive is a fixed disk, it copies the local folder there, guarded by a marker file, and
 * then launches the main program. ReadConfig must fill the fields first, and GetTargeFolder must
 * set targeFolder before the copy and launch steps read it. The work ends by optionally running a
 * silent installer and exiting the process.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Configuration;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace VireCopyTool
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Script name relative to the local folder, run in BASE mode and excluded from the copy.
        /// ReadConfig overwrites all these defaults with whatever appSettings holds, including null
        /// for a missing key.
        /// </summary>
        string scriptPath = "";
        /// <summary>
        /// Drive root whose text replaces the local folder's root to form the target folder; it is
        /// also the argument passed to the BASE-mode script.
        /// </summary>
        string targeDrive = "D:\\";
        /// <summary>
        /// Chooses the staleness test in RunCopyThread: "1" compares the main executable's write
        /// times, and any other value compares the local folder's write time with the marker file's
        /// creation time.
        /// </summary>
        string cmpType = "0";
        //拷贝之前的执行文件
        /// <summary>
        /// 拷贝之前需要执行的表达式
        /// </summary>
        string preCopyExeName = string.Empty;
        /// <summary>
        /// 拷贝之前需要执行的参数
        /// </summary>
        string preCopyExeNameArgs = string.Empty;
        /// <summary>
        /// Program launched after the copy step, taken from the target folder when the copy
        /// succeeded and from the local folder otherwise; it is also the file compared when cmpType
        /// is "1".
        /// </summary>
        string exeName = "";
        string exeArge = "";
        /// <summary>
        /// When non-empty, names the Uninstall registry key whose UninstallString sets the target
        /// folder instead of the drive swap.
        /// </summary>
        string softKeyName = "";
        /// <summary>
        /// Only the exact value "1" enables RunSCCSInstall.
        /// </summary>
        string needSccs = "";
        /// <summary>
        /// Marker file created in the target folder after a full copy; its presence and creation
        /// time decide whether a later run copies again.
        /// </summary>
        string copySign = "hascopy";
        /// <summary>
        /// 主程序的程序文件夹
        /// </summary>
        private string targeFolder = null;
        /// <summary>
        /// Bare file names, compared with each file's Name, so a match in any subfolder is skipped
        /// too.
        /// </summary>
        private List<string> ignorCopy = null;
        string softName;
        /// <summary>
        /// These three names are excluded from the copy, and QUARARIXEXE is also the installer
        /// started by RunSCCSInstall.
        /// </summary>
        const string QUARARIXEXE = "QUARARIX.exe";
        const string CreateVireDrive = "CreateVireDrive.bat";
        const string DrivesChange = "DrivesChange.bat";
        public MainWindow()
        {
            InitializeComponent();

            // LoadThreading does all of its UI work through the Dispatcher, and the window stays
            // hidden unless CopyFile shows it just before copying.
            UtilTools.SetThreads(LoadThreading, null);
            Hide();
            // Positioning waits for Loaded because ActualHeight and ActualWidth are only measured
            // after layout.
            Loaded += MainWindow_Loaded;

        }

        /// <summary>
        /// 窗口加载后
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // WorkArea leaves out the taskbar, so the window sits just above it; e.g. a 1920x1040
            // work area and a 300x120 window give Top 920 and Left 1620.
            Rect workArea = SystemParameters.WorkArea;
                //设置程序窗口位置（右下角）
                this.Top = (workArea.Bottom - this.ActualHeight);
                this.Left = (workArea.Right - this.ActualWidth);
        }

        /// <summary>
        /// 传入盘符判断是否是虚拟盘
        /// <para>如果传入的盘符存在于物理盘列列表中</para>
        /// <para>那代表是物理盘，不存在则说明为虚拟盘，返回true</para>
        /// </summary>
        /// <param name="driveName"></param>
        /// <returns></returns>
        private bool IsLimited(string driveName)
        {
            // 如果路径确实存在，且为固定磁盘，才说明为物理盘
            if (Directory.Exists(driveName))
            {
                // A drive counts as physical only if a drive whose name starts with driveName is
                // Fixed; e.g. a fixed "D:\" returns false, while a removable or network D: returns
                // true.
                foreach (DriveInfo info in DriveInfo.GetDrives())
                {
                    if (info.Name.StartsWith(driveName, StringComparison.OrdinalIgnoreCase))
                    {
                        if (info.DriveType == DriveType.Fixed)
                        {
                            return false;
                        }
                    }
                }
            }
            // Also reached for a missing path or a null root, since Directory.Exists then returns
            // false.
            return true;
        }

        /// <summary>
        /// 运行代码
        /// </summary>
        private void LoadThreading()
        {
            //读取配置
            ReadConfig();

            //先检测是否存在虚拟盘是，存在就不拷贝，不存在则开启拷贝
            string rccType = GlobalConfig.GetParams("RCCType", null)?.ToString() ?? "";
            RGLog.AddInfo("当前模式：" + rccType);
            // An unknown or missing mode takes the default branch, which goes straight to the
            // installer check and exit.
            switch (rccType)
            {
                case "BASE":
                    {
                        //虚拟盘创建后到这一步
                        string needRestart = GlobalConfig.GetParams("StartType", null)?.ToString() ?? "";
                        // StartType "1" ends the process at once, skipping both the script and
                        // RunSCCSInstall.
                        if (needRestart == "1")
                        {
                            Environment.Exit(0);
                        }
                        RunBat();
                        break;
                    }
                case "RESTORE":
                case "SAVE":
                    {
                        //计算目标文件夹
                        GetTargeFolder();

                        //获取本地文件夹
                        var localFolder = UtilTools.LocalFolder;
                        // The comparison ignores case, so "C:\App" and "c:\app" count as the same
                        // folder; in that case this branch neither copies nor launches anything.
                        if (localFolder.Equals(targeFolder, StringComparison.OrdinalIgnoreCase))
                        {
                            RGLog.AddInfo("文件夹相同无需拷贝：" + localFolder);
                        }
                        else
                        {
                            // e.g. "D:\Apps\Tool" gives "D:\".
                            var driveName = System.IO.Path.GetPathRoot(targeFolder);

                            // Only fixed disks get the copy; for any other drive, WindowInfo is
                            // shown modally through Invoke, which blocks this worker until the
                            // dialog closes.
                            if (IsLimited(driveName))
                            {
                                RGLog.AddInfo("受限的盘符");
                                //判断盘存不存在是否为虚拟盘
                                //弹窗提示
                                Dispatcher.Invoke(() =>
                                {
                                    var winInfo = new WindowInfo()
                                    {
                                        SoftName = this.softName
                                    };
                                    winInfo.ShowDialog();
                                });
                            }
                            else
                            {
                                RGLog.AddInfo("不受限的盘符");
                                //运行拷贝线程
                                RunCopyThread();
                            }
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            //开机启动一下清理内存环境软件程序
            RunSCCSInstall();
            //运行程序退出
            Environment.Exit(0);
        }

        /// <summary>
        /// Every later step reads these fields, so this must run before GetTargeFolder,
        /// RunCopyThread and CopyFile.
        /// </summary>
        private void ReadConfig()
        {
            this.scriptPath = ConfigurationManager.AppSettings["ScriptPath"];
            this.targeDrive = ConfigurationManager.AppSettings["TargeDrive"];
            this.cmpType = ConfigurationManager.AppSettings["CmpType"];
            this.exeName = ConfigurationManager.AppSettings["ExeName"];
            this.softName= ConfigurationManager.AppSettings["SoftName"];
            this.exeArge = ConfigurationManager.AppSettings["ExeArge"];
            this.softKeyName = ConfigurationManager.AppSettings["SoftKeyName"];
            this.softKeyName = ConfigurationManager.AppSettings["NeedSccs"];
            this.softKeyName = ConfigurationManager.AppSettings["SoftKeyName"];
            this.needSccs = ConfigurationManager.AppSettings["NeedSccs"];
            this.preCopyExeName = ConfigurationManager.AppSettings["PreCopyExeName"];
            this.preCopyExeNameArgs= ConfigurationManager.AppSettings["PreCopyExeNameArgs"];
            // Keeps the script and its .config, this executable and its .config, and the helper
            // files out of the copy.
            this.ignorCopy = new List<string>() {
                System.IO.Path.GetFileName(this.scriptPath),
                System.IO.Path.GetFileName(this.scriptPath + ".config"),
                System.IO.Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName),
                System.IO.Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName + ".config"),
                System.IO.Path.GetFileName(QUARARIXEXE),
                System.IO.Path.GetFileName(CreateVireDrive),
                System.IO.Path.GetFileName(DrivesChange)
            };
            // Further installer file names that the copy skips.
            var others = new List<string>() { "ndp46-kb4470640-x64_8e137b1f9bf1886438b88f8d2687ae9d7c790ee6.exe", "net4.6.2.exe", "net4.7.2.exe", "vc_redist_x64.exe", "vc_redist_x86.exe", "RGUClassAddIn.exe" };
            this.ignorCopy.AddRange(others);

        }

        /// <summary>
        /// 运行bat脚本
        /// </summary>
        private void RunBat()
        {
            // The script path is resolved against the local folder, and targeDrive is passed as
            // its argument.
            var batFilePath = System.IO.Path.Combine(UtilTools.LocalFolder, this.scriptPath);
            UtilTools.StartOpenFile(batFilePath, this.targeDrive, true);
            RGLog.AddInfo("运行脚本文件：" + batFilePath);
            //添加自启动
            SetAutoRun(true);
            Thread.Sleep(300);
        }

        /// <summary>
        /// 运行拷贝线程
        /// </summary>
        private void RunCopyThread()
        {
            // Stays false unless CopyFile succeeds. Returns inside the try skip RunAfterCopy
            // entirely, so only a finished copy attempt or an exception reaches the launch step.
            var isCopyAhead = false;
            try
            {
                //标记文件地址
                var fileAddress = System.IO.Path.Combine(targeFolder, copySign);
                //已存在主要是考虑手动错分区拷贝的问题
                //如果目标文件夹不存在
                if (!Directory.Exists(targeFolder))
                {
                    //获取盘符判断盘符是否存在，存在则不是虚拟盘，直接执行拷贝 
                    var driveName = System.IO.Path.GetPathRoot(targeFolder);
                    //如果盘符不存在
                    if (!Directory.Exists(driveName))
                    {
                        ChangeDrive();
                        return;
                    }
                    //如果盘符存在，创建目录
                    UtilTools.CreateDirectory(targeFolder);
                }

                //目标文件夹已经存在的情况
                if (File.Exists(fileAddress))
                {
                    var copyFileInfo = new FileInfo(fileAddress);
                    //本地文件目录信息
                    var info = new DirectoryInfo(UtilTools.LocalFolder);

                    //通过比对主程序exe的时间来决策是否允许拷贝
                    var compareFile = System.IO.Path.Combine(UtilTools.LocalFolder, this.exeName);
                    var targeFile = System.IO.Path.Combine(targeFolder, exeName);
                    RGLog.AddInfo($"比对类型：{this.cmpType}");
                    switch (this.cmpType)
                    {
                        // Copies only when the local executable is strictly newer; e.g. local
                        // 10:05 against target 10:00 copies, while equal times return without
                        // copying or launching. If either file is missing, the copy goes ahead.
                        case "1":
                            if (File.Exists(compareFile))
                            {
                                var compareFileInfo = new FileInfo(compareFile);
                                //目标文件是存在的情况
                                if (File.Exists(targeFile))
                                {
                                    var targeFileInfo = new FileInfo(targeFile);
                                    RGLog.AddInfo($"本地主程序：{compareFile}最后修改时间：{compareFileInfo.LastWriteTime},目标文件：{targeFile}最后修改时间：{targeFileInfo.LastWriteTime}");
                                    if (compareFileInfo.LastWriteTime <= targeFileInfo.LastWriteTime)
                                    {
                                        RGLog.AddInfo($"比对时间是最新的，不拷贝");
                                        return;

                                    }
                                    else
                                    {
                                        RGLog.AddInfo($"需要拷贝");

                                    }

                                }
                                else
                                {
                                    RGLog.AddInfo($"目标文件：{targeFile}不存在");
                                }
                            }
                            else
                            {
                                RGLog.AddInfo($"主程序文件：{compareFile}不存在");
                            }
                            break;
                        default:
                            RGLog.AddInfo($"目录：{info.Name}最后修改时间：{info.LastWriteTime}，文件：{copyFileInfo.FullName},创建时间：{copyFileInfo.CreationTime}");
                            // Compares the local folder's own timestamp, not its files'; e.g.
                            // folder 09:00 and marker created 09:30 means the last copy is
                            // current, so the method returns without launching.
                            if (info.LastWriteTime < copyFileInfo.CreationTime)
                            {
                                RGLog.AddInfo($"{fileAddress}文件创建日期：{copyFileInfo.CreationTime}比{UtilTools.LocalFolder}目录的修改日期：{info.LastWriteTime}新，已执行过最新的拷贝，不再执行了");
				return;
                            }
                            else
                            {
                                RGLog.AddInfo($"需要拷贝");
                            }
                            break;
                    }

                    // The marker is removed before copying, so a copy that fails midway leaves no
                    // marker and the next run copies again.
                    File.Delete(fileAddress);
                    RGLog.AddInfo("删除文件：" + fileAddress);

                }

                //开始拷贝
                RGLog.AddInfo("UtilTools.LocalFolder:" + UtilTools.LocalFolder + ",targeFolder:" + targeFolder);

                // False also covers equal folders, a failed folder creation, and a failed pre-copy
                // step.
                isCopyAhead = CopyFile(UtilTools.LocalFolder, targeFolder);

                if (isCopyAhead)
                {
                    RGLog.AddErr("复制成功，创建一个复制成功标记文件");
                    //拷贝完成后建立一个文件做标记
                    UtilTools.CreateFile(fileAddress);
                }
            }
            catch (Exception e)
            {
                // The exception is logged and the flow still reaches RunAfterCopy with whatever
                // isCopyAhead last held.
                RGLog.AddErr(e);
            }

            RunAfterCopy(isCopyAhead);
        }

        /// <summary>
        /// 隐藏窗口
        /// </summary>
        private void HideWindow()
        {
            // Hide must run on the window's thread; from any other thread the method queues itself
            // with BeginInvoke and returns without waiting.
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    HideWindow();
                }));
            }
            else
            {
                this.Hide();
            }
        }

        /// <summary>
        /// 拷贝后运行函数
        /// </summary>
        /// <param name="flag"></param>
        private void RunAfterCopy(bool flag)
        {
            try
            {
                var file = System.IO.Path.Combine(UtilTools.LocalFolder, this.exeName);
                // Only after a successful copy are the target folder and its program used;
                // otherwise the local program is launched.
                if (flag)
                {
                    //指定当前目录
                    Environment.CurrentDirectory = targeFolder;
                    file = System.IO.Path.Combine(targeFolder, this.exeName);
                }
                RGLog.AddInfo("运行文件：" + file);
                if (File.Exists(file))
                {
                    RGLog.AddInfo($"运行{file}");
                    //运行主程序
                    UtilTools.StartOpenFileWithoutW(file, this.exeArge, false);
                    RGLog.AddInfo("运行：" + file + "成功");
                }
                else
                {
                    RGLog.AddErr("运行文件：" + file + "不存在");
                }
                // Pauses a second before control returns to LoadThreading, which then exits the
                // process.
                Thread.Sleep(1000);
            }
            catch (Exception e)
            {
                RGLog.AddErr(e);
            }
        }

        /// <summary>
        /// 拷贝前运行表达
        /// </summary>
        /// <returns></returns>
        private bool RunPreCopyExeName()
        {
            // No configured pre-copy program counts as success.
            if (string.IsNullOrWhiteSpace(this.preCopyExeName))
            {
                return true;
            }

            var file = System.IO.Path.Combine(UtilTools.LocalFolder, this.preCopyExeName);
            if (File.Exists(file))
            {
                try
                {
                    RGLog.AddInfo("执行拷贝前文件：" + this.preCopyExeName);
                    //运行拷贝前的文件
                    var exeProcess = UtilTools.StartOpenFile(file, this.preCopyExeNameArgs, true);
                    if(exeProcess != null)
                    {
                        //最多等待进程退出20秒
                        exeProcess.WaitForExit(20000);
                    }
                    RGLog.AddInfo("执行拷贝前文件：" + this.preCopyExeName + "成功");
                    return true;
                }
                catch (Exception e)
                {
                    RGLog.AddErr("执行拷贝前文件失败！");
                    RGLog.AddErr(e);
                    return false;
                }

            }
            else
            {
                RGLog.AddErr("拷贝前脚本文件：" + file + "不存在");
            }
            // A configured but missing file returns false, which makes CopyFile stop before
            // copying anything.
            return false;
        }

        /// <summary>
        /// 确定目标路径
        /// </summary>
        private void GetTargeFolder()
        {
            // Replace swaps every occurrence of the root text; e.g. local "C:\Prog\App" with
            // targeDrive "D:\" gives "D:\Prog\App".
            var driveName = System.IO.Path.GetPathRoot(UtilTools.LocalFolder);
            targeFolder = UtilTools.LocalFolder.Replace(driveName, this.targeDrive);
            //如果配置了注册表键名，将以注册表获取安装目录拷贝
            if (!string.IsNullOrEmpty(this.softKeyName))
            {
                // Lookup order is HKLM, then HKCU, then ReadRegistryValueByHKLM with
                // RegistryView.Default. RootKEY is shared static state, so it is set before each
                // GetRegistryValue call.
                string keyValue = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + this.softKeyName;
                UtilTools.RootKEY = Registry.LocalMachine;
                var uninstallString = UtilTools.GetRegistryValue(keyValue, "UninstallString", RegistryValueKind.String);
                if (string.IsNullOrWhiteSpace(uninstallString))
                {
                    UtilTools.RootKEY = Registry.CurrentUser;
                    uninstallString = UtilTools.GetRegistryValue(keyValue, "UninstallString", RegistryValueKind.String);
                    if (string.IsNullOrWhiteSpace(uninstallString))
                    {
		        if(!UtilTools.ReadRegistryValueByHKLM(keyValue, "UninstallString", RegistryView.Default, out uninstallString))
			{
			   RGLog.AddErr("未能读取到注册表数据：HKLM\\" + keyValue + "\\" + "UninstallString");
			}
                    }
                }
                if (!string.IsNullOrWhiteSpace(uninstallString))
                {
                    //获取安装目录
                    var uninstallPath = uninstallString.Trim();
                    if (uninstallPath.StartsWith("\""))
                    {
                        var endQuote = uninstallPath.IndexOf('"', 1);
                        uninstallPath = endQuote > 0 ? uninstallPath.Substring(1, endQuote - 1) : uninstallPath.Trim('"');
                    }
                    targeFolder = System.IO.Path.GetDirectoryName(uninstallPath);
                }
            }
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="localFolder">本地文件夹</param>
        /// <param name="targeFolder">目标文件夹</param>
        /// <returns></returns>
        private bool CopyFile(string localFolder, string targeFolder)
        {
            // Empty paths are reported in the runNum field of the window and abort the copy.
            if (String.IsNullOrEmpty(localFolder) || string.IsNullOrEmpty(targeFolder))
            {
                RGLog.AddErr("路径有为空了,localFolder=" + localFolder + ",targeFolder=" + targeFolder);
                SetValue(this.runNum, $"路径为空！：localFolder-【{localFolder}】，targeFolder-【{targeFolder}】");
                return false;
            }

            if (localFolder.Equals(targeFolder, StringComparison.OrdinalIgnoreCase))
            {
                RGLog.AddInfo("文件夹相同无需拷贝：" + localFolder);
                return false;
            }

            // A target folder that already exists gets its programs ended first, so their files
            // can be overwritten.
            if (Directory.Exists(targeFolder))
            {
                //先把任务给结束了，避免覆盖冲突问题
                KillTaskPrecoss();
            }

            //先创建目标路径文件夹
            var createFolderFlag = UtilTools.CreateDirectory(targeFolder);
            if (!createFolderFlag)
            {
                RGLog.AddInfo("目标文件夹创建失败：" + targeFolder);

                // If the folder cannot be created, ChangeDrive is called and the copy aborts.
                ChangeDrive();
                return false;
            }

            // Runs after the target folder exists and before any file is copied; a false result
            // aborts the copy.
            var runPreCopyResult = RunPreCopyExeName();
            if (!runPreCopyResult)
            {
                return false;
            }

            //开始拷贝前显示反馈窗口
            this.Dispatcher.Invoke(() => this.Show());

            var local = new DirectoryInfo(localFolder);
            // Lists every file in all subfolders; runCount shows this total, ignored files
            // included.
            var localfileInfo = local.GetFiles("*", SearchOption.AllDirectories);
            SetValue(this.runCount, localfileInfo.Length.ToString()??"");
            var i = 0;
            foreach (var fileInfo in localfileInfo)
            {
                try
                {
                    // Counting happens before the ignore check, so runNum matches each file's
                    // position in the full list even when files are skipped.
                    i++;
                    if (this.ignorCopy.Contains(fileInfo.Name))
                    {
                        continue;
                    }
                    SetValue(this.runNum, i.ToString() ?? "");
                    string sourceFilePath = fileInfo.FullName;
                    // Maps source to destination by text replacement; e.g. C:\App\sub\a.dll
                    // becomes D:\App\sub\a.dll. Replace is case-sensitive and swaps every
                    // occurrence.
                    string destFilePath = sourceFilePath.Replace(localFolder, targeFolder);
                    UtilTools.CopyFile(sourceFilePath, destFilePath,true);
                }
                catch (IOException ex)
                {
                    Console.WriteLine(ex);
                    RGLog.AddErr(ex);

                    var targeDrv = System.IO.Path.GetPathRoot(targeFolder);
                    if (!Directory.Exists(targeDrv))
                    {
                        ChangeDrive();
                    }
                    return false;
                }
                catch (Exception e)
                {
                    // Any other failure also aborts, after logging the file and showing a message
                    // box that waits for the user.
                    RGLog.AddErr($"拷贝出错：{fileInfo}");
                    RGLog.AddErr(e);
                    MessageBox.Show("CopyFile:" + e.Message);
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// 更换盘符路径
        /// </summary>
        private void ChangeDrive()
        {
            try
            {
                RGLog.AddInfo("屏蔽开启虚拟盘符");
                return;
            }
            catch (Exception e)
            {
                RGLog.AddErr(e);

            }
            finally
            {

            }
        }

        /// <summary>
        /// 结束任务前置进程
        /// </summary>
        private void KillTaskPrecoss()
        {
            // taskkill /f forces termination and /t includes child processes; the pause follows
            // before copying starts.
            RGLog.AddInfo("先结束一下进程，避免复制冲突，主要是覆盖的时候");
            UtilTools.RunCmdString($"taskkill /f /im LoginMain.exe /t", "");
            UtilTools.RunCmdString($"taskkill /f /im Altimeter.exe /t", "");
            UtilTools.RunCmdString($"taskkill /f /im VelriVan.exe /t", "");
            UtilTools.RunCmdString($"taskkill /f /im MateAddin.exe /t", "");
            Thread.Sleep(400);
        }

        /// <summary>
        /// 设置开机启动
        /// </summary>
        /// <param name="isAutoRun"></param>
        private void SetAutoRun(bool isAutoRun = false)
        {
            //本软件的方式，添加开机启动自启动
            var keyName = @"PathCopyTool";
            // True registers the startup entry, and false deletes it.
            if (isAutoRun)
            {
                var args = $"\"{Assembly.GetEntryAssembly().Location}\" {"1"}";
                UtilTools.AddRegistryValue(UtilTools.PRODUCT_AUTORUN_KEY, keyName, args, RegistryValueKind.String);
            }
            else
            {
                UtilTools.DeleteRegistryValue(UtilTools.PRODUCT_AUTORUN_KEY, keyName);
            }
        }

        /// <summary>
        /// 改变界面子进度的值
        /// </summary>
        /// <param name="elementName"></param>
        /// <param name="value"></param>
        private void SetValue(Run elementName,string value)
        {
            // BeginInvoke only queues the update, so the worker does not wait and the text may
            // change after later steps have run.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                elementName.Text = value;
            }));
        }

        /// <summary>
        /// 运行SCCS安装包
        /// </summary>
        private void RunSCCSInstall()
        {
            try
            {
                RGLog.AddInfo("判断是否需要安装SCCS");
                // object.Equals makes a null needSccs count as not "1".
                if (object.Equals(this.needSccs, "1"))
                {
                    // Without UtilTools.IsZenvelinScreen the install is skipped.
                    if (!UtilTools.IsZenvelinScreen)
                    {
                        RGLog.AddInfo("不是锐捷大屏");
                        return;
                    }
                    RGLog.AddInfo("判断是否已安装SCCS");
                    if (this.HasSCCS())
                    {
                        RGLog.AddInfo("已经安装SCCS");
                        return;
                    }
                    var file = System.IO.Path.Combine(UtilTools.LocalFolder, QUARARIXEXE);
                    if (File.Exists(file))
                    {
                        RGLog.AddInfo("运行SCCS安装包：" + file);
                        // Starts the installer from the local folder with the "/S" argument.
                        UtilTools.StartOpenFile(file, "/S", true);
                    }
                    else
                    {
                        RGLog.AddInfo("安装包不存在：" + file);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures show a message box, which holds this worker until it is closed, and are
                // logged.
                MessageBox.Show(e.Message);
                RGLog.AddErr(e);
            }
        }

        /// <summary>
        /// 是否安装了SCCS
        /// </summary>
        /// <returns></returns>
        private bool HasSCCS()
        {
            // Sets the shared RootKEY to HKLM for the lookup that follows.
            UtilTools.RootKEY = Registry.LocalMachine;
            string keyValue = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\QUARARIX";
            var localMachine = UtilTools.GetRegistryValue(keyValue, "UninstallString", RegistryValueKind.String);
            if (string.IsNullOrWhiteSpace(localMachine))
            {
                return false;
            }
            // A quoted value is cut to the text inside the first quotes; the software counts as
            // installed only if that file exists.
            if (!File.Exists(localMachine.TrimStart().StartsWith("\"") ? localMachine.Split('"')[1] : localMachine))
            {
                return false;
            }
            return true;
        }
    }
}
