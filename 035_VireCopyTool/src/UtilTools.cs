/*
 * Collects the helpers the tool shares. They find the program folder, create files and directories
 * and add access rules for the local Users group, copy files, and scale windows. They also read
 * and write INI files through the kernel32 profile functions, work with the registry under a
 * settable root key, and start background threads, timers and processes. Errors are handled case
 * by case: some helpers log to RGLog and return a fallback, some also show a message box, and some
 * pass the exception on. IsZenvelinScreen links the class to QueryDeviceTask.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using Com.Zenvelin.Tasks;

namespace VireCopyTool
{
    /// <summary>
    /// 工具静态类
    /// </summary>
    public static class UtilTools
    {
        /// <summary>
        /// 属性 获取应用程序文件所在目录
        /// </summary>
        private static string locationPath;
        /// <summary>
        /// 属性 当前程序运行目录
        /// </summary>
        public static string LocalFolder
        {
            get
            {
                // The folder is worked out once and cached; an empty cached value makes the next
                // read compute it again.
                if (string.IsNullOrEmpty(locationPath))
                {
                    try
                    {
                        // If the entry-assembly lookup throws, the directory of the process's main
                        // module file is used instead.
                        locationPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    }
                    catch
                    {
                        locationPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                    }
                    if (!string.IsNullOrWhiteSpace(locationPath))
                    {
                        // Forward slashes become backslashes, so Path.GetPathRoot and the drive
                        // comparison in App see Windows separators, for example "D:\".
                        locationPath = locationPath.Replace("/", @"\");
                    }
                }

                return locationPath;
            }
            set
            {
                // The setter normalizes slashes the same way and calls Replace directly, so
                // callers must pass a non-null path.
                locationPath = value.Replace("/", @"\");
            }
        }

        /// <summary>
        /// 函数 应用程序 对本地 文件 取得 完全访问权限
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="rights">granted to the local "Users" group</param>
        public static void SetAccessRule(string fileName, FileSystemRights rights = FileSystemRights.FullControl)
        {
            try
            {
                // The ReadOnly check looks only at that flag.
                DirectoryInfo dirInfo = new DirectoryInfo(fileName);
                if ((dirInfo.Attributes & FileAttributes.ReadOnly) != 0)
                {
                    // Assigning Normal replaces the whole attribute set, so flags such as Hidden
                    // are dropped along with ReadOnly.
                    dirInfo.Attributes = FileAttributes.Normal;
                }
                DirectorySecurity dirSecurity = dirInfo.GetAccessControl();
                // Grants the given rights to the local "Users" group. Errors are only logged, so
                // callers carry on either way.
                dirSecurity.AddAccessRule(new FileSystemAccessRule("Users", rights, AccessControlType.Allow));
                // AddAccessRule merges the new allow rule into the existing list instead of
                // replacing it, and the whole list is written back in one call.
                dirInfo.SetAccessControl(dirSecurity);
            }
            catch (Exception ex)
            {
                // A failure writes two error entries, the path first and then the exception, and
                // the method returns normally.
                RGLog.AddErr("设置文件访问权限错误：" + fileName);
                RGLog.AddErr(ex);
            }
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        public static bool CreateDirectory(string path)
        {
            try
            {
                // Directory.CreateDirectory also creates any missing parent folders, but the
                // access rule below is applied only to the innermost one.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                    // Permissions are set only on a directory that this call just created. Users are
                    // granted reading and running only, not adding, deleting or replacing files.
                    SetAccessRule(path, FileSystemRights.ReadAndExecute);
                }
                return true;
            }
            catch
            {
                // Any failure, such as an invalid path or missing rights, becomes false;
                // CreateFile and CopyFile ignore this result.
                return false;
            }
        }
        /// <summary>
        /// 创建文件 
        /// </summary>
        /// <param name="_filePath"></param>
        public static bool CreateFile(string _filePath)
        {
            try
            {
                // The parent folder is ensured first; if that fails, File.Create below throws and
                // the exception reaches the caller.
                CreateDirectory(Path.GetDirectoryName(_filePath));
                if (!File.Exists(_filePath))
                {
                    // The new empty file's stream is flushed and disposed at once, so no handle
                    // stays open when the access rule is set or when RGLog appends to it.
                    FileStream stream = File.Create(_filePath);
                    stream.Flush();
                    stream.Dispose();
                    stream = null;
                }
                // Unlike CreateDirectory, this sets access on every call, for new and existing
                // files alike, with the default FullControl for Users.
                SetAccessRule(_filePath);
                return true;
            }
            catch
            {
                // The rethrow keeps the original exception and stack trace, so callers such as
                // RGLog's static constructor see the real cause.
                throw;
            }
        }

        /// <summary>
        /// 拷贝文件
        /// </summary>
        /// <param name="_fullPath"></param>
        /// <param name="_bakPath"></param>
        /// <param name="overwrite"></param>
        public static void CopyFile(string _fullPath, string _bakPath, bool overwrite = true)
        {
            // A missing source file is only logged; nothing is thrown and no access rule is set.
            if (File.Exists(_fullPath))
            {
                CreateDirectory(Path.GetDirectoryName(_bakPath));
                // With overwrite false and the target already present, the copy is skipped and
                // logged, but the access rule below is still applied to the existing target.
                if (overwrite || !File.Exists(_bakPath))
                {
                    File.Copy(_fullPath, _bakPath, overwrite);
                }
                else
                {
                    RGLog.AddErr("未拷贝文件：" + _bakPath);
                }
                // Users are granted reading and running only, as a copied file may later run with
                // elevated rights.
                SetAccessRule(_bakPath, FileSystemRights.ReadAndExecute);
            }
            else
            {
                RGLog.AddErr("文件：" + _fullPath + "不存在");
            }
        }

        /// <summary>
        /// 按屏幕分辨率缩放窗口大小
        /// </summary>
        /// <param name="window">目标窗口</param>
        /// <param name="scoat">额外缩放比例</param>
        public static void UpdateWindowSize(Window window, double scoat = 1d)
        {
            // A maximized window takes the full primary screen size in device-independent units,
            // with no reference scaling and no scoat factor.
            if (window.WindowState == WindowState.Maximized)
            {
                window.Width = SystemParameters.PrimaryScreenWidth;
                window.Height = SystemParameters.PrimaryScreenHeight;
            }
            else
            {
                double screenWidth = SystemParameters.PrimaryScreenWidth;
                double screenHeight = SystemParameters.PrimaryScreenHeight;
                // Both axes are compared with a 3840×2160 reference and the larger factor is used
                // for both, which keeps the window's proportions. A 1920×1080 screen gives 0.5, so
                // a 1000×600 window with scoat 1 becomes 500×300. On a 1920×1200 screen scaleY,
                // about 0.556, wins.
                double scaleX = screenWidth / 3840d;
                double scaleY = screenHeight / 2160d;
                scaleX = scaleY = Math.Max(scaleX, scaleY);
                // The current size is multiplied, so each call scales again: two calls on a
                // 1920×1080 screen leave a quarter of the XAML width and height.
                window.Width *= scaleX * scoat;
                window.Height *= scaleY * scoat;
            }
        }

        #region -- INI config --
        /// <summary>
        /// 读取INI配置文件
        /// </summary>
        /// <param name="sectionName">Section名称</param>
        /// <param name="key">Key名称</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="returnBuffer">存储缓存</param>
        /// <param name="size">存储缓存大小</param>
        /// <param name="filePath">INI文件路径</param>
        /// <returns></returns>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        static extern int GetPrivateProfileString(string sectionName, string key, string defaultValue,
            byte[] returnBuffer, int size, string filePath);
        /// <summary>
        /// 写入INI配置文件
        /// </summary>
        /// <param name="section">Section名称</param>
        /// <param name="key">Key名称</param>
        /// <param name="val">值</param>
        /// <param name="filePath">INI文件路径</param>
        /// <returns></returns>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// 判定文件是否是UTF8编码
        /// </summary>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        public static bool IsTextUTF8(byte[] inputStream)
        {
            // byteLength counts the continuation bytes still expected for the current multi-byte
            // sequence; isAllAsscii turns false at the first byte with the top bit set.
            int byteLength = 0;
            bool isAllAsscii = true;
            for (int i = 0; i < inputStream.Length; i++)
            {
                byte inByte = inputStream[i];
                if ((inByte & 0x80) == 0x80)
                {
                    isAllAsscii = false;
                }

                if (byteLength == 0)
                {
                    if ((inByte & 0x80) != 0)
                    {
                        // A lead byte must begin with binary 11; a 10xxxxxx byte with nothing
                        // pending fails at once.
                        if ((inByte & 0xC0) != 0xC0)
                        {
                            return false;
                        }

                        // After the two leading 1 bits are shifted out, each further 1 bit adds
                        // one expected byte. 0xC3 (110xxxxx) expects 1 and 0xE4 (1110xxxx) expects
                        // 2: shifting 0xE4 left by 2 gives 0x90, whose top bit adds one, and the
                        // next shift gives 0x20.
                        byteLength = 1;
                        inByte <<= 2;
                        while ((inByte & 0x80) == 0x80)
                        {
                            inByte <<= 1;
                            byteLength++;
                        }
                    }
                }
                else
                {
                    // Each pending byte must have the form 10xxxxxx, or the data is not treated as
                    // UTF-8.
                    if ((inByte & 0xC0) != 0x80)
                    {
                        return false;
                    }
                    byteLength--;
                }
            }

            // A sequence cut off at the end of the input counts as not UTF-8.
            if (byteLength != 0)
            {
                return false;
            }

            // Input made only of ASCII bytes returns false, so GetSysIni decodes it with
            // Encoding.Default.
            return !isAllAsscii;
        }

        /// <summary>
        /// 读取INI文件某一Section下的所有数据
        /// </summary>
        /// <param name="fileName">INI文件路径.</param>
        ///  <param name="Section">Section名,默认为"Default".</param>
        /// <returns>返回(k,v)Dictionary对象.</returns>
        public static Dictionary<string, string> GetSysIni(string fileName, string Section = "Default")
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            if (File.Exists(fileName))
            {
                //首先读取节下的所有数据 
                byte[] buffer = new byte[2048];
                // Passing null as the key makes GetPrivateProfileString return every key name in
                // the section, each ended by a zero byte, for example "run\0vmtype\0\0". Names
                // beyond 2048 bytes are cut off. IsTextUTF8 checks the whole buffer; its unused
                // tail stays zero, and zero bytes count as ASCII.
                int length = GetPrivateProfileString(Section, null, "", buffer, buffer.Length, fileName);
                string keys = null;
                if (IsTextUTF8(buffer))
                {
                    keys = Encoding.UTF8.GetString(buffer, 0, length);
                }
                else
                {
                    keys = Encoding.Default.GetString(buffer, 0, length);
                }
                // Splitting on "\0" with RemoveEmptyEntries drops the empty pieces left by the
                // trailing zero bytes.
                var keyvalues = keys.Split(new string[] { "\0" }, StringSplitOptions.RemoveEmptyEntries);
                List<string> keysList = keyvalues.ToList();
                //循环遍历节下的所有数据 
                foreach (string key in keysList)
                {
                    // Each value is read into a fresh 500-byte buffer, so longer values come back
                    // cut off.
                    byte[] buffer2 = new byte[500];
                    int len = GetPrivateProfileString(Section, key, "", buffer2,
                        500, fileName);
                    // Keys with an empty value are left out of the dictionary, so GetValue later
                    // returns the caller's default for them.
                    if (len > 0)
                    {
                        if (IsTextUTF8(buffer2))
                        {
                            // The keys variable is reused here to hold the decoded value, which is
                            // then stored under the key name.
                            keys = Encoding.UTF8.GetString(buffer2, 0, len);
                        }
                        else
                        {
                            keys = Encoding.Default.GetString(buffer2, 0, len);
                        }
                        dic.Add(key, keys);
                    }
                }
            }
            return dic;
        }
        /// <summary>
        ///向INI文件的某一section写入数据.
        /// </summary>
        /// <param name="fileName">INI文件路径.</param>
        /// <param name="dicConfig">写入的键值对.</param>
        /// <param name="Section">Section名,默认为"Default".</param>
        /// <returns>写入状态，成功:true / 失败:false.</returns>
        public static bool? WriteSysIni(string fileName, Dictionary<string, string> dicConfig, string Section = "Default")
        {
            try
            {
                long writeSataus = 0;
                // A missing file is created empty and given FullControl for Users before anything
                // is written to it.
                if (!File.Exists(fileName))
                {
                    FileStream stream = File.Create(fileName, 1);
                    stream.Close();
                    stream = null;
                    SetAccessRule(fileName);
                }
                foreach (string k in dicConfig.Keys)
                {
                    // writeSataus is overwritten on each pass, so the result reflects only the
                    // last key written; an empty dictionary leaves it 0 and returns false.
                    writeSataus = WritePrivateProfileString(Section, k, dicConfig[k], fileName);
                }
                return writeSataus != 0;
            }
            catch (DirectoryNotFoundException)
            {
                // A missing folder gives false, while any other exception goes on to the caller.
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region -- Registry --
        public static readonly string PRODUCT_AUTORUN_KEY = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Every registry helper here except ReadRegistryValueByHKLM starts from this root, which
        /// callers can change through RootKEY, for example to Registry.LocalMachine.
        /// </summary>
        private static RegistryKey rootKEY = Registry.CurrentUser;
        /// <summary>
        /// 属性 根目录注册表
        /// </summary>
        public static RegistryKey RootKEY
        {
            get { return rootKEY; }
            set { rootKEY = value; }
        }
        /// <summary>
        /// 是否存在某个项值
        /// </summary>
        /// <param name="path"></param>
        /// <param name="findName"></param>
        /// <returns></returns>
        public static bool IsValueExist(string path, string findName)
        {
            try
            {
                // OpenPath returns null for an empty path, a missing key or an error, and each of
                // these cases ends in false.
                RegistryKey regKey = OpenPath(path);
                if (regKey != null)
                {
                    string[] keys = regKey.GetValueNames();
                    // Contains compares value names with an exact, case-sensitive ordinal match.
                    return keys.Contains(findName);
                }
            }
            catch (Exception ex)
            {
                RGLog.AddErr(ex);
            }
            finally
            {
                RootKEY.Close();
            }
            return false;
        }

        /// <summary>
        /// 获取注册表路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static RegistryKey OpenPath(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                { return null; }
                // ReadWriteSubTree opens the key for writing, which DeleteRegistryValue needs.
                // Without write permission the open throws, the error is logged here, and null is
                // returned.
                RegistryKey rk = RootKEY.OpenSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree);
                return rk;
            }
            catch (Exception ex)
            {
                RGLog.AddErr(ex);
            }
            return null;
        }
        /// <summary>
        /// 添加注册表项
        /// </summary>
        /// <param name="path"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void AddRegistryValue(string path, string key, string value, RegistryValueKind kind = RegistryValueKind.String)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                { throw new ArgumentException("path 不能为空或者null"); }
                // CreateSubKey opens the key, or creates it along with any missing parents, so a
                // missing path does not stop the value from being added.
                RegistryKey rk = RootKEY.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree);
                // The value is passed as a string whatever kind is chosen, and SetValue converts
                // it; for DWord the text must hold a number such as "5".
                rk.SetValue(key, value, kind);
            }
            catch (Exception)
            {
                throw;

            }
            finally
            {
                RootKEY.Close();
            }
        }
        /// <summary>
        /// 读取注册表 HKEY_LOCAL_MACHINE 下指定路径的指定键值，区分64 32 位视图
        /// </summary>
        /// <param name="path"></param>
        /// <param name="propName"></param>
        /// <param name="registryView"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ReadRegistryValueByHKLM(string path, string propName, RegistryView registryView, out string value)
        {
            // OpenBaseKey with an explicit view reaches the 64-bit or 32-bit registry whatever the
            // process bitness, so RegistryView.Registry64 from a 32-bit process reads the native
            // keys.
            RegistryKey regHive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);   // 读取HKEY_LOCAL_MACHINE下
            value = string.Empty;
            try
            {
                RegistryKey regKey = regHive.OpenSubKey(path);     // 打开根键下的子键
                if (regKey == null)
                    return false;
                // A missing value sets value to null and still returns true, while a non-string
                // value makes the cast throw, which is logged and gives false.
                value = (string)regKey.GetValue(propName, null);            // 读取子键下指定键的值
                return true;
            }
            catch (Exception ex)
            {
                RGLog.AddErr(ex);
            }
            finally
            {
                regHive.Close();
            }
            return false;
        }



        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="path"></param>
        /// <param name="key"></param>
        /// <param name="kind"></param>
        /// <returns></returns>
        public static string GetRegistryValue(string path, string key, RegistryValueKind kind = RegistryValueKind.String)
        {
            try
            {
                RegistryKey rk = OpenPath(path);
                if (rk != null)
                {
                    // An existing key without the value gives "", while a missing key gives null
                    // from the last line, so callers can tell the two apart.
                    return rk.GetValue(key)?.ToString() ?? "";
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                RootKEY.Close();
            }
            return null;
        }
        /// <summary>
        /// 删除注册表属性
        /// </summary>
        /// <param name="path"></param>
        /// <param name="key"></param>
        public static void DeleteRegistryValue(string path, string key)
        {
            try
            {
                RegistryKey rk = OpenPath(path);
                if (rk != null)
                {
                    // DeleteValue throws when the value is absent, and the catch passes that on; a
                    // missing key is skipped without error.
                    rk.DeleteValue(key);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                RootKEY.Close();
            }
        }

        #endregion
        #region -- 多线程 --




        /// <summary>
        ///  多线程创建 
        /// </summary>
        /// <param name="callBack">回调</param>
        /// <param name="name">为空则使用回调方法名</param>
        /// <returns></returns>
        public static Thread SetThreads(Action callBack, string name = null)
        {

            try
            {
                // The callback runs inside a try, so an exception on the worker thread is logged
                // and shown instead of ending the process.
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        callBack.Invoke();
                    }
                    catch (Exception ex)
                    {
                        RGLog.AddErr(ex);
                        MessageBox.Show("CreateThreads:" + ex.Message);

                    }
                }))
                {
                    // As a background thread it does not keep the process alive once the last
                    // foreground thread has ended.
                    IsBackground = true,
                    Name = string.IsNullOrEmpty(name) ? callBack.Method.Name : name
                };
                thread.Start();
                return thread;
            }
            catch (Exception ex)
            {
                RGLog.AddErr(ex);
                System.Windows.MessageBox.Show("SetThreads:" + ex.Message);

            }
            // Null is returned only when creating or starting the thread fails.
            return null;
        }

        /// <summary>
        /// 启动文件 ref:StartOpenFileWithoutW
        /// </summary>
        /// <param name="fileName">目标文件名称或路径</param>
        /// <param name="value"></param>
        /// <param name="isRunas">以管理员身份启动</param>
        /// <returns></returns>
        public static Process StartOpenFile(string fileName, string value = "", bool isRunas = true)
        {
            if (string.IsNullOrEmpty(fileName))
            { return null; }
            // The working directory is whatever the current directory is at call time, not
            // necessarily the program folder.
            string strDir = Environment.CurrentDirectory;
            ProcessStartInfo procInfo = new ProcessStartInfo()
            {
                FileName = fileName,
                Arguments = (string.IsNullOrEmpty(value) ? fileName : value),       //传入参数 默认是文件名
                WorkingDirectory = strDir,
                Verb = isRunas ? "runas" : "",
                UseShellExecute = true
            };
            try
            {
                // With UseShellExecute, the "runas" verb asks Windows to start the program
                // elevated, which can show a consent prompt. Refusing it raises Win32Exception,
                // which goes on to the caller.
                return Process.Start(procInfo);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 不打开窗口运行运行 ref:StartOpenFile
        /// </summary>
        /// <param name="file"></param>
        /// <param name="value"></param>
        /// <param name="isRunas"></param>
        /// <returns></returns>
        public static Process StartOpenFileWithoutW(string file, string value = "", bool isRunas = false)
        {
            // The path is made absolute against the current directory; when no file exists there,
            // null is returned and nothing is started.
            file = Path.GetFullPath(file);
            if (File.Exists(file))
            {
                Process p = new Process();                      //创建外部调用程序
                p.StartInfo.FileName = file;            //调用程序路径需带后缀。
                p.StartInfo.Arguments = string.IsNullOrEmpty(value) ? file : value;        //传入参数 默认是文件名
                p.StartInfo.CreateNoWindow = true;              //不创建窗口
                p.StartInfo.Verb = isRunas ? "runas" : "";
                p.Start();                                      //调用程序
                return p;
            }
            return null;
        }


        /// <summary>
        ///  多线程定时器创建 记得卸载 Timer.Stop()
        /// </summary>
        /// <param name="callBack"></param>
        /// <param name="interval"></param>
        /// <param name="autoReset"></param>
        public static System.Timers.Timer SetTimers(Action callBack, long interval = 1, bool autoReset = false)
        {
            try
            {
                // Enabled in the initializer starts the timer at once. The interval is in
                // milliseconds, so the defaults fire the callback a single time after about 1 ms.
                // An interval of 0 or less makes the constructor throw, which is handled below by
                // returning null.
                System.Timers.Timer timer = new System.Timers.Timer(interval)
                {
                    Enabled = true,
                    AutoReset = autoReset,
                };
                // With no SynchronizingObject, Elapsed runs on a thread-pool thread, so the
                // callback must move any UI work to the dispatcher itself.
                timer.Elapsed += (s, e) =>
                {
                    try
                    {
                        callBack.Invoke();
                    }
                    catch (Exception ex)
                    {
                        RGLog.AddErr(ex);
                        MessageBox.Show("CreateTimers:" + ex.Message);
                    }
                };
                return timer;
            }
            catch (Exception ex)
            {
                RGLog.AddErr(ex);
                System.Windows.MessageBox.Show("SetTimers:" + ex.Message);
            }
            return null;
        }


        /// <summary>
        /// 运行外部 cmd
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="WorkingDirectory">工作目录 文件位置</param>
        /// <returns></returns>
        public static string RunCmdString(string cmd, string WorkingDirectory = "")
        {
            string info = "";
            try
            {
                // cmd is started with all three streams redirected; the command is typed into its
                // input, followed by "exit" so cmd ends when the command finishes.
                ProcessStartInfo info_online = new ProcessStartInfo("cmd")
                {
                    CreateNoWindow = true,  //不显示dos命令行窗口
                    UseShellExecute = false,//输出流重定向
                    RedirectStandardInput = true,//启动cmd窗口输入
                    RedirectStandardOutput = true,//重新定向标准输出
                    RedirectStandardError = true, //重新定向错误输出
                    WindowStyle = ProcessWindowStyle.Minimized

                };
                if (!string.IsNullOrEmpty(WorkingDirectory))
                {
                    info_online.WorkingDirectory = WorkingDirectory;//工作目录 文件位置
                }

                using (Process _p = Process.Start(info_online))
                {
                    // Because the input is piped, the captured output also contains cmd's start-up
                    // banner and the echoed prompt lines around the command's own output.
                    _p.StandardInput.WriteLine(cmd);
                    _p.StandardInput.WriteLine("exit");
                    // Turning AutoFlush on also flushes what is already buffered, which sends both
                    // lines to cmd even though they were written first.
                    _p.StandardInput.AutoFlush = true;

                    // Only stdout is returned. Stderr is drained in the background and discarded,
                    // so heavy error output cannot stall the child.
                    _p.ErrorDataReceived += (s, e) => { };
                    _p.BeginErrorReadLine();
                    // ReadToEnd blocks until cmd closes its output after "exit", so a command that
                    // never finishes keeps this call waiting.
                    info = _p.StandardOutput.ReadToEnd(); //获取cmd窗口的输出信息

                    _p.WaitForExit();
                    _p.Close();
                }
            }
            catch (Exception ex)
            {
                // On failure the error is logged and shown, and the empty string set at the start
                // is returned.
                RGLog.AddErr(ex);
                System.Windows.MessageBox.Show(ex.Message);
            }

            return info;

        }

        //http://www.pinvoke.net/default.aspx/shell32.ShellExecute

        /// <summary>
        /// 窗口显示方式
        /// </summary>
        public enum ShowWindowCommands : int
        {
            /// <summary>
            /// 隐藏窗口并激活另一个窗口
            /// </summary>
            SW_HIDE = 0,
            /// <summary>
            /// 激活并显示一个窗口。如果窗口被最小化或最大化，系统将其恢复到原来的尺寸和大小。应用程序在第一次显示窗口的时候应该指定此标志, SW_RESTORE
            /// </summary>
            SW_SHOWNORMAL = 1,
            /// <summary>
            /// This has the same value as SW_SHOWNORMAL; SW_MAXIMIZE and SW_SHOWMAXIMIZED share 3
            /// in the same way.
            /// </summary>
            SW_NORMAL = 1,
            /// <summary>
            /// 激活窗口并将其最小化
            /// </summary>
            SW_SHOWMINIMIZED = 2,
            /// <summary>
            /// 激活窗口并将其最大化
            /// </summary>
            SW_SHOWMAXIMIZED = 3,
            /// <summary>
            /// 最大化指定的窗口
            /// </summary>
            SW_MAXIMIZE = 3,
            /// <summary>
            /// 以窗口原来的状态显示窗口。激活窗口仍然维持激活状态
            /// </summary>
            SW_SHOWNOACTIVATE = 4,
            /// <summary>
            /// 激活窗口并以原来的大小和位置显示窗口
            /// </summary>
            SW_SHOW = 5,
            /// <summary>
            /// 最小化指定的窗口并且激活在Z序中的下一个顶层窗口
            /// </summary>
            SW_MINIMIZE = 6,
            /// <summary>
            /// 窗口最小化，激活窗口仍然维持激活状态
            /// </summary>
            SW_SHOWMINNOACTIVE = 7,
            /// <summary>
            /// 以窗口原来的状态显示窗口。激活窗口仍然维持激活状态
            /// </summary>
            SW_SHOWNA = 8,
            /// <summary>
            /// 激活并显示窗口。如果窗口最小化或最大化，则系统将窗口恢复到原来的尺寸和大小。应用程序在恢复最小化窗口时应指定此标志
            /// </summary>
            SW_RESTORE = 9,
            /// <summary>
            /// 依据在STARTUPINFO结构中指定的SW_FLAG标志设定显示状态，STARTUPINFO 结构是由启动应用程序的程序传递给CreateProcess函数的
            /// </summary>
            SW_SHOWDEFAULT = 10,
            SW_MAX = 10

        }

        /// <summary>
        /// 启动操作shell外部程序 ref:StartOpenFile
        /// </summary>
        /// <param name="cmd">cmd</param>
        /// <param name="args">args</param>
        /// <param name="isRunas">runas</param>
        public static string CreateShellExProcess(string cmd, string args = "", bool isRunas = false)
        {
            // ShellExecute returns a value above 32 on success and an error code of 32 or less on
            // failure. The result comes back as decimal text, for example "2" when the file is not
            // found. SW_HIDE asks for the started program's window to be hidden.
            return ShellExecute(IntPtr.Zero, isRunas ? "runas" : "open", cmd, args, null, ShowWindowCommands.SW_HIDE).ToString() ?? "";

        }

        [DllImport("shell32.dll", EntryPoint = "ShellExecute")]
        public static extern IntPtr ShellExecute(
                IntPtr hwnd,
                string lpszOp,
                string lpszFile,
                string lpszParams,
                string lpszDir,
                ShowWindowCommands FsShowCmd
        );


        #endregion
        /// <summary>
        /// 数据操作安全扩展
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static TValue GetValue<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue defaultValue)
        {
            // A missing key returns defaultValue, which App uses with null for absent ini entries.
            // A null key makes ContainsKey throw ArgumentNullException.
            return dict.ContainsKey(key) ? dict[key] : defaultValue;
        }

        /// <summary>
        /// 判断是否 指定厂商触摸屏 启动方式
        /// </summary>
        public static bool IsZenvelinScreen
        {
            get
            {
                // && stops early, so the touch check runs only when the vendor check passes; each
                // read of the property runs the WMI queries again.
                return QueryDeviceTask.Query.IsZenvelin() && QueryDeviceTask.Query.IsTouchable();
            }
        }
    }
}
