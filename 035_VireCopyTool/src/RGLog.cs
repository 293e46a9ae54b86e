/*
 * Appends timestamped lines to two log files, one for information and one for errors, kept in a
 * VireCopyTool folder under the common application data directory. The static constructor builds
 * the full paths and creates the folder and both files before the first logging call runs. Each
 * file has its own lock object. Writes from different threads of this process to the same file
 * therefore run one at a time, while information and error writes do not wait on each other.
 */
using System;
using System.IO;

namespace VireCopyTool
{
    /// <summary>
    /// 软件日志输出
    /// </summary>
    public static class RGLog
    {
        private static string infoFileName = "vireCopy_info.log";
        private static object lockInfoObj = new object();
        private static string errorFileName = "vireCopy_err.log";
        private static object lockErrObj = new object();

        static RGLog()
        {

            // CommonApplicationData is the folder shared by all users, so every account on the
            // machine logs to the same place.
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VireCopyTool");
            UtilTools.CreateDirectory(logPath);
            // The two fields start as bare file names and are replaced by full paths here, so
            // every later append goes into the shared folder rather than the working directory.
            infoFileName = Path.Combine(logPath, infoFileName);
            errorFileName = Path.Combine(logPath, errorFileName);
            // CreateFile rethrows its errors. A failure here makes the type initializer fail, and
            // every later RGLog call then throws TypeInitializationException.
            UtilTools.CreateFile(infoFileName);
            UtilTools.CreateFile(errorFileName);
        }
        /// <summary>
        /// 输出日志 并保存到文件
        /// </summary>
        /// <param name="info"></param>
        public static void AddInfo(string info)
        {
            lock (lockInfoObj)
            {
                // DateTime.Now is formatted with the current culture, so the timestamp layout
                // follows the system's regional settings.
                string log = $"[{DateTime.Now}]: {info}{Environment.NewLine}";
                File.AppendAllText(infoFileName, log);
            }
        }

        /// <summary>
        /// 输出错误日志 并保存到文件
        /// </summary>
        /// <param name="err"></param>
        public static void AddErr(string err)
        {
            lock (lockErrObj)
            {
                string log = $"[{DateTime.Now}]: {err}{Environment.NewLine}";
                File.AppendAllText(errorFileName, log);
            }
        }

        /// <summary>
        ///  输出错误日志 并保存到文件
        /// </summary>
        /// <param name="ex"></param>
        public static void AddErr(Exception ex)
        {
            lock (lockErrObj)
            {
                // Interpolating the exception writes its ToString form: type, message, stack trace
                // and any inner exceptions.
                string info = $"[{DateTime.Now}]: {ex}{Environment.NewLine}";
                File.AppendAllText(errorFileName, info);
            }
        }

    }
}
