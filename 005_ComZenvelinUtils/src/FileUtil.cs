using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 文件、目录、ini配置与快捷方式操作
    /// </summary>
    public static class FileUtil
    {
        private const string DefaultSection = "Default";

        #region ini配置
        /// <summary>
        /// 读取ini文件一个节的全部键值；文件不存在返回空字典。同名键取第一个，值去掉首尾空白
        /// </summary>
        public static Dictionary<string, string> GetSysIni(string fileName, string section = DefaultSection)
        {
            Dictionary<string, string> configs = new Dictionary<string, string>();
            if (!File.Exists(fileName))
            {
                return configs;
            }
            bool inSection = false;
            foreach (string raw in ReadIniLines(fileName))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int index = line.IndexOf('=');
                if (!inSection || index <= 0 || line.StartsWith(";"))
                {
                    continue;
                }
                string key = line.Substring(0, index).Trim();
                if (!configs.ContainsKey(key))
                {
                    configs.Add(key, line.Substring(index + 1).Trim());
                }
            }
            return configs;
        }

        /// <summary>
        /// 把键值写入ini文件的一个节：已有键原位改写，新键追加到节末，值为null的键删除，其它节不变
        /// </summary>
        public static bool WriteSysIni(Dictionary<string, string> configs, string fileName, string section = DefaultSection)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("ini file name is empty");
            }
            bool isNew = !File.Exists(fileName);
            List<string> lines = isNew ? new List<string>() : ReadIniLines(fileName);
            HashSet<string> written = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        sectionEnd = i + 1;
                    }
                    continue;
                }
                int index = line.IndexOf('=');
                if (!inSection || index <= 0 || line.StartsWith(";"))
                {
                    continue;
                }
                string key = line.Substring(0, index).Trim();
                string match = configs.Keys.FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
                if (match != null && !written.Contains(match))
                {
                    written.Add(match);
                    if (configs[match] == null)
                    {
                        lines.RemoveAt(i--);
                        continue;
                    }
                    lines[i] = match + "=" + configs[match];
                }
                sectionEnd = i + 1;
            }
            List<string> added = configs.Where(p => p.Value != null && !written.Contains(p.Key)).Select(p => p.Key + "=" + p.Value).ToList();
            if (sectionEnd < 0)
            {
                lines.Add("[" + section + "]");
                lines.AddRange(added);
            }
            else
            {
                lines.InsertRange(sectionEnd, added);
            }
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            CreateDirectory(folder);
            // UTF-8 without BOM, so Windows profile readers still see the first section line.
            File.WriteAllLines(fileName, lines, new UTF8Encoding(false));
            if (isNew)
            {
                SetAccessRule(fileName);
            }
            return true;
        }

        /// <summary>
        /// 读取ini文件Default节
        /// </summary>
        public static Dictionary<string, string> GetConfigIni(string fileName)
        {
            return GetSysIni(fileName);
        }

        /// <summary>
        /// 写入ini文件Default节
        /// </summary>
        public static bool WriteIni(Dictionary<string, string> configs, string fileName)
        {
            return WriteSysIni(configs, fileName);
        }

        /// <summary>
        /// UTF-8 when the bytes are valid UTF-8, otherwise the system ANSI code page.
        /// </summary>
        private static List<string> ReadIniLines(string fileName)
        {
            byte[] bytes = File.ReadAllBytes(fileName);
            string text;
            try
            {
                text = new UTF8Encoding(false, true).GetString(bytes).TrimStart('\uFEFF');
            }
            catch (DecoderFallbackException)
            {
                text = Encoding.Default.GetString(bytes);
            }
            List<string> lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).ToList();
            // The final line break leaves an empty last entry; dropping it keeps rewrites stable.
            if (lines.Count > 0 && lines[lines.Count - 1].Length == 0)
            {
                lines.RemoveAt(lines.Count - 1);
            }
            return lines;
        }
        #endregion

        #region 文件
        /// <summary>
        /// 删除文件；isForce时先去掉只读属性。不存在或删除失败返回false
        /// </summary>
        public static bool DeleteFile(string fileName, bool isForce = false)
        {
            try
            {
                if (!File.Exists(fileName))
                {
                    return false;
                }
                if (isForce)
                {
                    File.SetAttributes(fileName, FileAttributes.Normal);
                }
                File.Delete(fileName);
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("DeleteFile " + fileName, ex);
                return false;
            }
        }

        /// <summary>
        /// 把出错的文件移到同目录的error文件夹
        /// </summary>
        public static bool DeleteFileToError(string fileName, bool isForce = false)
        {
            string errorFolder = Path.Combine(Path.GetDirectoryName(fileName), "error");
            CreateDirectory(errorFolder);
            string target = Path.Combine(errorFolder, Path.GetFileName(fileName));
            DeleteFile(target, isForce);
            return MoveFile(fileName, target);
        }

        public static bool CopyFile(string sourceFileName, string destFileName, bool overwrite = false)
        {
            return CopyFile(out _, sourceFileName, destFileName, overwrite);
        }

        /// <summary>
        /// 复制文件，目标目录不存在则创建；失败时message为原因
        /// </summary>
        public static bool CopyFile(out string message, string sourceFileName, string destFileName, bool overwrite = false)
        {
            message = null;
            try
            {
                CreateDirectory(Path.GetDirectoryName(destFileName));
                File.Copy(sourceFileName, destFileName, overwrite);
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                LogUtil.Log.Error("CopyFile " + sourceFileName, ex);
                return false;
            }
        }

        /// <summary>
        /// 移动(重命名)文件，目标已存在时覆盖
        /// </summary>
        public static bool MoveFile(string sourceFileName, string destFileName)
        {
            try
            {
                CreateDirectory(Path.GetDirectoryName(destFileName));
                // A rename that changes only the case names the same file, which must not be deleted.
                if (File.Exists(destFileName) && !string.Equals(sourceFileName, destFileName, StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(destFileName);
                }
                File.Move(sourceFileName, destFileName);
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("MoveFile " + sourceFileName, ex);
                return false;
            }
        }

        /// <summary>
        /// 创建空文件，目录不存在则创建
        /// </summary>
        public static bool CreateFile(string fileName)
        {
            try
            {
                CreateDirectory(Path.GetDirectoryName(fileName));
                File.Create(fileName).Close();
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("CreateFile " + fileName, ex);
                return false;
            }
        }

        /// <summary>
        /// 读取文本；encoding为null时按文件的BOM，默认UTF-8
        /// </summary>
        public static string ReadFile(string fileName, Encoding encoding = null)
        {
            return encoding == null ? File.ReadAllText(fileName) : File.ReadAllText(fileName, encoding);
        }

        /// <summary>
        /// 写入文本(覆盖)；encoding为null时用UTF-8
        /// </summary>
        public static bool WriteFile(string fileName, string content, Encoding encoding)
        {
            try
            {
                CreateDirectory(Path.GetDirectoryName(fileName));
                File.WriteAllText(fileName, content, encoding ?? new UTF8Encoding(false));
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("WriteFile " + fileName, ex);
                return false;
            }
        }

        public static string GetFileMD5(string fileName)
        {
            return MD5Util.GetMD5StringFromFile(fileName);
        }

        public static FileVersionInfo GetFileVersionInfo(string fileName)
        {
            return File.Exists(fileName) ? FileVersionInfo.GetVersionInfo(fileName) : null;
        }

        /// <summary>
        /// 按文件头判断实际类型，不看扩展名
        /// </summary>
        public static FileType GetActualFileType(string fileName)
        {
            byte[] head = new byte[4096];
            int count;
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                count = stream.Read(head, 0, head.Length);
            }
            if (count >= 4 && head[0] == 0x25 && head[1] == 0x50 && head[2] == 0x44 && head[3] == 0x46)
            {
                return FileType.PDF;
            }
            if (count >= 4 && head[0] == 0x50 && head[1] == 0x4B && head[2] == 0x03 && head[3] == 0x04)
            {
                return FileType.OFFICE;
            }
            if (count >= 8 && BitConverter.ToUInt64(head, 0) == 0xE11AB1A1E011CFD0)
            {
                // The directory entries hold stream names in UTF-16; a Word file has "WordDocument".
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader reader = new StreamReader(stream, Encoding.Unicode))
                {
                    return reader.ReadToEnd().Contains("WordDocument") ? FileType.DOC : FileType.OLE;
                }
            }
            return FileType.UNKOWN;
        }

        /// <summary>
        /// 目录下扩展名为extension(不含点)的文件；目录不存在返回空列表
        /// </summary>
        public static List<FileInfo> GetFiles(string folder, string extension)
        {
            if (!Directory.Exists(folder))
            {
                return new List<FileInfo>();
            }
            return new DirectoryInfo(folder).GetFiles("*." + extension).ToList();
        }

        /// <summary>
        /// 目录下新的临时文件路径：时间戳加后缀，目录不存在则创建
        /// </summary>
        public static string GetDefTempFile(string suffix, string folder)
        {
            folder = string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder;
            CreateDirectory(folder);
            return Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + suffix);
        }

        /// <summary>
        /// 系统临时目录下的子目录，isCreate时创建
        /// </summary>
        public static string GetDefTempPath(string name, bool isCreate)
        {
            string folder = Path.Combine(Path.GetTempPath(), name);
            if (isCreate)
            {
                CreateDirectory(folder);
            }
            return folder;
        }
        #endregion

        #region 目录
        public static bool CreateDirectory(string folder)
        {
            if (string.IsNullOrEmpty(folder) || Directory.Exists(folder))
            {
                return false;
            }
            Directory.CreateDirectory(folder);
            return true;
        }

        /// <summary>
        /// 删除目录内容；delectSelf时连同目录本身。失败的文件跳过并记录
        /// </summary>
        public static void DelectDir(string folder, bool delectSelf = true)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(folder))
            {
                DeleteFile(file, true);
            }
            foreach (string dir in Directory.GetDirectories(folder))
            {
                DelectDir(dir, true);
            }
            if (delectSelf)
            {
                try
                {
                    Directory.Delete(folder, false);
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error("DelectDir " + folder, ex);
                }
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern void SHChangeNotify(int wEventId, uint uFlags, string dwItem1, IntPtr dwItem2);

        /// <summary>
        /// 通知资源管理器刷新目录显示
        /// </summary>
        public static void ReflushDirectory(string folder)
        {
            const int SHCNE_UPDATEDIR = 0x00001000;
            const uint SHCNF_PATHW = 0x0005;
            SHChangeNotify(SHCNE_UPDATEDIR, SHCNF_PATHW, folder, IntPtr.Zero);
        }

        /// <summary>
        /// 给所有用户(Everyone)完全控制权限，子项继承
        /// </summary>
        public static void SetAccessRule(string path)
        {
            try
            {
                SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                if (Directory.Exists(path))
                {
                    DirectorySecurity security = Directory.GetAccessControl(path);
                    security.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                    Directory.SetAccessControl(path, security);
                }
                else if (File.Exists(path))
                {
                    FileSecurity security = File.GetAccessControl(path);
                    security.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.FullControl, AccessControlType.Allow));
                    File.SetAccessControl(path, security);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("SetAccessRule " + path, ex);
            }
        }
        #endregion

        #region 进程与快捷方式
        public static Process StartProcess(string fileName, string arguments)
        {
            return BasicUtil.StartProcess(fileName, arguments);
        }

        /// <summary>
        /// 在桌面创建快捷方式 name.lnk，图标默认取目标程序
        /// </summary>
        public static void CreateDesktopShortcut(string name, string targetPath, string arguments = "", string iconLocation = null)
        {
            string link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), name + ".lnk");
            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(link);
            shortcut.TargetPath = targetPath;
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
            shortcut.WindowStyle = 1;
            shortcut.Arguments = arguments ?? "";
            shortcut.IconLocation = string.IsNullOrWhiteSpace(iconLocation) ? targetPath : iconLocation;
            shortcut.Save();
        }

        /// <summary>
        /// 快捷方式指向的目标路径
        /// </summary>
        public static string GetLinkPath(string linkFile)
        {
            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(linkFile);
            return shortcut.TargetPath;
        }
        #endregion
    }
}
