/*
 * Static helpers for the login side: a pass-through password strength check, starting the
 * VelriVan.exe main program from the local folder or, failing that, the launcher directory, and
 * switching desktop shortcuts and registry autorun entries on or off. CreateShortcut calls
 * SetAutoRunExe, so shortcuts and autorun values always change together. No state is kept between
 * calls; every path is built from Constants at call time.
 */
using System;
using System.Diagnostics;
using System.IO;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Converters;
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.Utils;
using Microsoft.Win32;

namespace Com.Zenvelin.Login.Utils
{
    public class UtilsTools
    {
        public static int PasswordStrength(string password)
        {
            return PwdConverter.PasswordStrength(password);
        }

        /// <summary>
        /// Returns the started Process, or null in two cases: an instance is already running and
        /// reStart is false, or the launch failed. Callers must handle null.
        /// </summary>
        public static Process LoadingThreadAsync(string argv = "", bool reStart = false)
        {
            Process process = null;
            try
            {
                Process[] processes = null;
                // With reStart true the running check is skipped and processes stays null, so a
                // second copy is started even if one is running.
                if (!reStart)
                {
                    processes = BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("VelriVan.exe"));
                }
                if (reStart || processes == null)
                {
                    // PPT客户端主程序
                    string mainPath = Path.Combine(Constants.LocalFolder, "VelriVan.exe");
                    // Falls back to the launcher directory only when the local copy is missing. An
                    // empty launcher path or a missing second copy throws, which lands in the
                    // catch below.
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



                    process = new Process()
                    {
                        StartInfo = new ProcessStartInfo(mainPath)
                        {
                            Arguments = argv
                        }
                    };
                    process.Exited += MainApp_Exited;
                    //当程序退出时会触发Exited事件
                    // 设为True 以后才会触发Exited 事件
                    process.EnableRaisingEvents = true;
                    process.Start();
                }
            }
            catch (Exception exp)
            {
                // Any failure shows a message box and returns null. Unlike an application exit,
                // the caller keeps running.
                process = null;
                LogUtil.Log.Error("LoadingThreadAsync", exp);
                MateMessageBox.Show("主程序启动失败，请检查软件的完整性，或重新安装", "", System.Windows.MessageBoxButton.OK);
            }
            return process;
        }

        /// <summary>
        /// Only logs the exit. Nothing here restarts the main program.
        /// </summary>
        private static void MainApp_Exited(object sender, EventArgs e)
        {
            LogUtil.Log.ErrorFormat("MainApp_Exited:{0}", e);
        }

        /// <summary>
        /// When true, creates both shortcuts and registers autorun. When false, deletes the 展台
        /// desktop shortcut, still recreates the 课堂小助 one and removes the autorun values.
        /// </summary>
        public static void CreateShortcut(bool isScreen = true)
        {
            if (isScreen)
            {
                FileUtil.CreateDesktopShortcut("展台", Path.Combine(Constants.LocalFolder, "Altimeter.exe"), "", Path.Combine(Constants.LocalFolder, "icon.ico"));
                FileUtil.CreateDesktopShortcut("课堂小助", Path.Combine(Constants.LocalFolder, "VelriVan.exe"), "", Path.Combine(Constants.LocalFolder, "icon.ico"));
                SetAutoRunExe(true);
            }
            else
            {
                FileUtil.DeleteFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                                       "展台.lnk"), true);
                FileUtil.CreateDesktopShortcut("课堂小助", Path.Combine(Constants.LocalFolder, "VelriVan.exe"), "",
                    Path.Combine(Constants.LocalFolder, "icon.ico"));
                SetAutoRunExe(false);
            }
        }

        /// <summary>
        /// 设置注册表EXE开机自动启动
        /// </summary>
        private static void SetAutoRunExe(bool isAutoRun)
        {
            const string altimeter = "Altimeter.exe";
            const string loginMain = "LoginMain.exe";
            const string altimeterKey = "RGAltimeter";
            const string loginKey = "RGLogin";
            if (isAutoRun)
            {
                // Quotes the path so spaces in the folder survive. For example, a LocalFolder of
                // C:\App gives "C:\App\Altimeter.exe" 2.
                string setText = string.Format("\"{0}\\{1}\" {2}",
                    Constants.LocalFolder, altimeter, 2);
                RegistryKeyUtil.AddValue(
                    RegistryKeyUtil.PRODUCT_AUTORUN_KEY, altimeterKey, setText,
                    RegistryValueKind.String);

                setText = string.Format("\"{0}\\{1}\" {2}",
                    Constants.LocalFolder, loginMain, 2);
                RegistryKeyUtil.AddValue(
                    RegistryKeyUtil.PRODUCT_AUTORUN_KEY, loginKey, setText,
                    RegistryValueKind.String);
            }
            else
            {
                // Values are removed by the same names used when adding, so both branches must
                // share these constants.
                RegistryKeyUtil.DeleteValue(
                    RegistryKeyUtil.PRODUCT_AUTORUN_KEY, altimeterKey);
                RegistryKeyUtil.DeleteValue(
                    RegistryKeyUtil.PRODUCT_AUTORUN_KEY, loginKey);

            }
        }
    }
}
