/*
 * Reads, writes, deletes and exports registry values under one shared static root key, RootKEY,
 * which starts as the current-user hive. The 64-bit or 32-bit view is chosen from the processor
 * AddressWidth that WMI reports. Each read of CurrentUser or the LocalMachine properties opens a
 * new base key. The value helpers resolve their path under RootKEY and close RootKEY in their
 * finally block. The string overload of ExportReg reassigns RootKEY from the path prefix, then
 * walks the key tree and appends each key to a .reg text file.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using Com.Zenvelin.Utils;
using Microsoft.Win32;

namespace Com.Zenvelin.Tools
{
    public static class RegistryKeyTool
    {
        /// <summary>
        /// A relative path with no hive prefix.
        /// </summary>
        public static readonly string PRODUCT_AUTORUN_KEY = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Initialized during type setup from CurrentUser, so the first use of this class already
        /// runs the WMI query.
        /// </summary>
        private static RegistryKey rootKEY = CurrentUser;

        /// <summary>
        /// 64/32
        /// </summary>
        public static RegistryKey LocalMachine => Distinguish64or32System() == "64" ? LocalMachine64 : LocalMachine32;

        /// <summary>
        /// 根据系统自动获取
        /// </summary>
        public static RegistryKey CurrentUser => Distinguish64or32System() == "64" ? RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64) : RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);

        /// <summary>
        /// Opens a new base key handle on every access, whatever bitness is detected.
        /// </summary>
        public static RegistryKey LocalMachine64 => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

        public static RegistryKey LocalMachine32 => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

        /// <summary>
        /// 当前操作的根节点
        /// </summary>
        public static RegistryKey RootKEY { get => rootKEY; set => rootKEY = value; }

        /// <summary>
        /// 判断Registry指定路径下是否包含此name\key
        /// </summary>
        /// <param name="findName"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsValueExist(string path, string findName)
        {
            try
            {
                // Opened read-only. A missing path gives null from OpenPath, and the method then
                // falls through to false.
                RegistryKey openPath = OpenPath(path, permissionCheck: RegistryKeyPermissionCheck.ReadSubTree);
                if (openPath != null)
                {
                    // An exact, case-sensitive match against the value names, because LINQ
                    // Contains uses default string equality.
                    return openPath.GetValueNames().Contains(findName);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and reported as false rather than thrown.
                LogUtil.Log.Error(e);
            }
            finally
            {
                // Runs on every path, including the early return above.
                RootKEY.Close();
            }

            return false;
        }

        /// <summary>
        /// 打开根节点下的指定路径
        /// </summary>
        /// <param name="path"></param>
        /// <param name="permissionCheck"></param>
        /// <returns></returns>
        public static RegistryKey OpenPath(string path, RegistryKeyPermissionCheck permissionCheck = RegistryKeyPermissionCheck.Default)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    // A null or empty path returns null instead of opening RootKEY itself.
                    return null;
                }

                // OpenSubKey returns null for a missing subkey, so callers check for null. Any
                // exception is logged and also gives null.
                return RootKEY.OpenSubKey(path, permissionCheck);
            }
            catch (Exception e)
            {
                LogUtil.Log.Error(e);
            }

            return null;
        }

        /// <summary>
        /// windows指定路径下是否存在指定的Value，存在则更改，不存在新建。
        /// </summary>
        /// <param name="key"> eg: HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders
        /// "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders"
        /// </param>
        /// <param name="value">用户设置的值</param>
        /// <returns></returns>
        public static void AddRegistryValue(string path, string key, string value, RegistryValueKind kind = RegistryValueKind.String)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    // Thrown inside the try, so it passes through the rethrow and the finally
                    // still closes RootKEY.
                    throw new ArgumentException("path 不能为空或者null");
                }

                // CreateSubKey opens the path writable and creates any missing keys along it.
                // SetValue then overwrites any existing value of the same name.
                RootKEY.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree).SetValue(key, value, kind);
            }
            catch (Exception)
            {
                // Unlike in IsValueExist, failures here reach the caller.
                throw;
            }
            finally
            {
                RootKEY.Close();
            }
        }

        /// <summary>
        /// 获取path下的注册值
        /// </summary>
        /// <param name="path"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetRegistryValue(string path, string key, RegistryValueKind kind = RegistryValueKind.String)
        {
            try
            {
                var registryKey = OpenPath(path, RegistryKeyPermissionCheck.ReadSubTree);
                if (registryKey != null)
                {
                    object value = registryKey.GetValue(key);
                    // A missing value and a missing path both return null, so null does not tell
                    // the two apart.
                    if (value == null)
                    {
                        return null;
                    }

                    // The value is returned through its ToString, whatever its registry type.
                    return value.ToString() ?? "";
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
        /// 删除path 下的 keyName 的注册值
        /// </summary>
        /// <param name="path"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static void DeleteRegistryValue(string path, string key)
        {
            try
            {
                var registryKey = OpenPath(path, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (registryKey != null)
                {
                    // DeleteValue with only a name throws when the value does not exist, and that
                    // exception is rethrown. A missing path is instead a silent no-op, because
                    // OpenPath returns null.
                    registryKey.DeleteValue(key);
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

        /// <summary>
        /// 获取系统位数
        /// </summary>
        public static string Distinguish64or32System()
        {
            try
            {
                string is64Or32 = string.Empty;
                ConnectionOptions options = new ConnectionOptions();
                ManagementScope scope = new ManagementScope("\\\\localhost", options);
                ObjectQuery query = new ObjectQuery("select AddressWidth from Win32_Processor");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                // If WMI reports several processors, the last one's width is kept. If it reports
                // none, the result stays empty.
                foreach (var item in searcher.Get())
                {
                    is64Or32 = ((ManagementObject)item)["AddressWidth"].ToString();
                }

                // Any result other than "64", including the failure case, makes CurrentUser and
                // LocalMachine use the 32-bit view.
                return is64Or32;
            }
            catch (Exception e)
            {
                LogUtil.Log.Error(e.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// 将regPath指向的注册表导出到reg文件
        /// </summary>
        /// <param name="regPath">注册表中的路径，如HKLM\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths</param>
        /// <param name="savingFilePath">需要保存的文件的位置</param>
        /// <returns></returns>
        public static int ExportReg(string savingFilePath, string regPath)
        {
            try
            {
                // The prefix picks the hive: HKLM or HKEY_LOCAL_MACHINE selects LocalMachine, and
                // HKCU or HKEY_CURRENT_USER selects CurrentUser. Any other prefix keeps whatever
                // RootKEY already holds. The new root stays assigned after the export.
                if (regPath.StartsWith("HKLM", StringComparison.OrdinalIgnoreCase))
                {
                    RootKEY = LocalMachine;
                }

                if (regPath.StartsWith("HKEY_LOCAL_MACHINE", StringComparison.OrdinalIgnoreCase))
                {
                    RootKEY = LocalMachine;
                }

                if (regPath.StartsWith("HKCU", StringComparison.OrdinalIgnoreCase))
                {
                    RootKEY = CurrentUser;
                }

                if (regPath.StartsWith("HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
                {
                    RootKEY = CurrentUser;
                }

                // Drops the hive segment: "HKLM\SOFTWARE\Foo" has its first backslash at index 4
                // and becomes "SOFTWARE\Foo". With no backslash, IndexOf gives -1 and Substring(0)
                // keeps the whole string.
                int index = regPath.IndexOf("\\");
                regPath = regPath.Substring(index + 1);
                // A missing key yields null here, and the overload below then fails and returns 1.
                RegistryKey openSubKey = RootKEY.OpenSubKey(regPath);
                return ExportReg(savingFilePath, openSubKey);
            }
            catch (Exception)
            {
                // Any exception, including one from a null regPath, is reported as 1.
                return 1;
            }
        }

        /// <summary>
        /// 导出注册表，先写入数值，再遍历子键
        /// </summary>
        /// <param name="savingFilePath"></param>
        /// <param name="regPath"></param>
        /// <returns></returns>
        public static int ExportReg(string savingFilePath, RegistryKey regPath)
        {
            Console.WriteLine(savingFilePath + "," + regPath);
            try
            {
                // Done before recursing, so child calls already see the .reg extension and write
                // to the same file.
                if (!savingFilePath.EndsWith(".reg", StringComparison.OrdinalIgnoreCase))
                {
                    savingFilePath += ".reg";
                }

                // Depth-first order: a key's own values are appended before any of its subkeys.
                WriteRegistryValues(savingFilePath, regPath);
                int result = 0;
                string[] subNames = regPath.GetSubKeyNames();
                for (int i = 0; i < subNames.Length; i++)
                {
                    string name = subNames[i];
                    Console.WriteLine("OpenSubKey:" + name);
                    RegistryKey subKey = regPath.OpenSubKey(name);
                    if (ExportReg(savingFilePath, subKey) != 0)
                    {
                        // One failed subkey marks the whole export as 1, but its siblings are
                        // still exported. A result of 0 means every key succeeded.
                        result = 1;
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine(regPath);
                Console.WriteLine(e.Message);
                return 1;
            }
        }

        private static void WriteRegistryValues(string savingFilePath, RegistryKey regPath)
        {
            var stringBuilder = new StringBuilder();
            // Only the call that creates the file writes the header, so later keys in the same
            // export are appended below it.
            if (!File.Exists(savingFilePath))
            {
                FileUtil.CreateFile(savingFilePath);
                stringBuilder.AppendLine("Windows Registry Editor Version 5.00");
            }

            stringBuilder.AppendLine();
            // A RegistryKey's text form is its full name, such as HKEY_CURRENT_USER\Software, and
            // that name becomes the section header.
            stringBuilder.AppendLine($"[{regPath}]");
            string[] valueNames = regPath.GetValueNames();

            foreach (string valueName in valueNames)
            {
                stringBuilder.Append("\"" + valueName + "\"=");
                RegistryValueKind valueKind = regPath.GetValueKind(valueName);
                switch (valueKind)
                {
                    case RegistryValueKind.String:
                        string stringValue = regPath.GetValue(valueName) + string.Empty;
                        // Backslashes are doubled before quotes are escaped, so the added escape
                        // characters are not doubled again: C:\a"b becomes "C:\\a\"b".
                        stringBuilder.Append("\"" + stringValue.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
                        break;
                    case RegistryValueKind.ExpandString:
                        stringBuilder.Append("hex(2):");
                        // Reads the unexpanded text and appends a terminating NUL, then writes the
                        // UTF-16 bytes as lowercase comma-separated hex. For example, %A% gives
                        // 25,00,41,00,25,00,00,00.
                        var expandBytes = Encoding.Unicode.GetBytes(regPath.GetValue(valueName, string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames) + "\0");
                        stringBuilder.Append(BitConverter.ToString(expandBytes).Replace("-", ",").ToLowerInvariant());
                        break;
                    case RegistryValueKind.Binary:
                        stringBuilder.Append("hex:");
                        var binaryVal = (byte[])regPath.GetValue(valueName);
                        for (int i = 0; i < binaryVal.Length; i++)
                        {
                            if (i > 0)
                            {
                                stringBuilder.Append(",");
                            }

                            // Two hex digits per byte: bytes 1 and 255 give hex:01,ff.
                            stringBuilder.Append(binaryVal[i].ToString("x2"));
                        }

                        break;
                    case RegistryValueKind.DWord:
                        // Eight hex digits of the int: 255 gives dword:000000ff and -1 gives
                        // dword:ffffffff.
                        stringBuilder.Append($"dword:{regPath.GetValue(valueName):x8}");
                        break;
                    case RegistryValueKind.MultiString:
                        stringBuilder.Append("hex(7):");
                        var strs = (string[])regPath.GetValue(valueName);
                        for (int i = 0; i < strs.Length; i++)
                        {
                            if (i > 0)
                            {
                                stringBuilder.Append("00,00,");
                            }

                            byte[] bts = Encoding.Unicode.GetBytes(strs[i]);
                            for (int j = 0; j < bts.Length; j++)
                            {
                                stringBuilder.Append(bts[j].ToString("x2"));
                                // Each byte is followed by a comma; UTF-16 text already takes
                                // two bytes per character.
                                stringBuilder.Append(",");
                            }
                        }

                        // Ends the last string with 00,00 and the list with another 00,00. For
                        // example, {"A","B"} gives hex(7):41,00,00,00,42,00,00,00,00,00, and an
                        // empty list gives just the four zero bytes.
                        stringBuilder.Append("00,00,00,00");
                        break;
                    case RegistryValueKind.QWord:
                        stringBuilder.Append("hex(b):");
                        // BitConverter uses the machine byte order, which is little-endian on
                        // Windows, so 1 gives hex(b):01,00,00,00,00,00,00,00.
                        var qwordBytes = BitConverter.GetBytes(Convert.ToInt64(regPath.GetValue(valueName)));
                        stringBuilder.Append(BitConverter.ToString(qwordBytes).Replace("-", ",").ToLowerInvariant());
                        break;
                    case RegistryValueKind.Unknown:
                        stringBuilder.Append($"\"{regPath.GetValue(valueName)}\"");
                        break;
                    case RegistryValueKind.None:
                        stringBuilder.Append("hex(0):");
                        var bvisNone = (byte[])regPath.GetValue(valueName);
                        for (int i = 0; i < bvisNone.Length; i++)
                        {
                            if (i > 0)
                            {
                                stringBuilder.Append(",");
                            }

                            stringBuilder.Append(bvisNone[i].ToString("x2"));
                        }

                        break;
                }

                // Every value ends its own line, whichever branch formatted it.
                stringBuilder.AppendLine();
            }

            using (var stream = File.OpenWrite(savingFilePath))
            {
                // OpenWrite does not truncate, so seeking to the end appends this key after
                // earlier ones.
                stream.Seek(0, SeekOrigin.End);
                // GetBytes writes no byte-order mark, so the file text is plain UTF-8.
                byte[] content = Encoding.UTF8.GetBytes(stringBuilder.ToString());
                stream.Write(content, 0, content.Length);
            }
        }
    }
}
