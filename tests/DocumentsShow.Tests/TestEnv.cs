using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Com.Zenvelin.Utils;

namespace DocumentsShow.Tests
{
    /// <summary>
    /// Before Constants is first read: the program folder's Config\config.ini points the data folder (where the Word
    /// export cache DocumentTemp lives) at a temp folder.
    /// </summary>
    internal static class TestEnv
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "DocumentsShowTests" + Guid.NewGuid().ToString("N"));

        static TestEnv()
        {
            FileUtil.WriteSysIni(new Dictionary<string, string> { { "DataFolder", DataFolder } },
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "config.ini"), "Default");
        }

        /// <summary>
        /// A new file in the data folder with the given first bytes
        /// </summary>
        public static string NewFile(string name, string head)
        {
            string folder = Path.Combine(DataFolder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, head);
            return path;
        }

        /// <summary>
        /// The file key as the program states it: MD5 of the path and its creation and write times, lowercase hex
        /// </summary>
        public static string FileKey(string path)
        {
            var info = new FileInfo(path);
            string source = path + info.CreationTime.ToString("yyyy-MM-dd HH:mm:ss:fff") + info.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss:fff");
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(source))).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
