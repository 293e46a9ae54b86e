/*
 * Wraps one shared log4net logger for the rest of the library. Until InitLog or UpdateLogFolder
 * runs, the Log property hands out a NullLogger, so WriteLog and WriteError can be called before
 * any configuration. InitLog loads an XML configuration file and swaps in a logger named
 * "LogUtil". UpdateLogFolder calls InitLog, then sets the level threshold and points every rolling
 * file appender at a new folder.
 */
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;

namespace Com.Zenvelin.Utils
{
    public static class LogUtil
    {
        /// <summary>
        /// Null until InitLog assigns it. If Log is read before that, the getter fills it instead.
        /// </summary>
        private static ILog log;

        public static ILog Log
        {
            get
            {
                // The first access before InitLog installs a NullLogger. A later InitLog replaces
                // it, but callers that kept the earlier instance still hold it.
                if (log == null)
                {
                    log = new NullLogger();
                }
                return log;
            }
        }

        /// <summary>
        /// 写信息日志；带异常时写错误日志
        /// </summary>
        public static void WriteLog(string msg, System.Exception ex = null)
        {
            // Only the presence of an exception picks the level: null goes to Info, and anything
            // else goes to Error with the exception attached.
            if (ex == null)
            {
                Log.Info(msg);
            }
            else
            {
                Log.Error(msg, ex);
            }
        }

        /// <summary>
        /// 写错误日志
        /// </summary>
        public static void WriteError(string msg, System.Exception ex = null)
        {
            Log.Error(msg, ex);
        }

        /// <summary>
        /// 初始化log4net
        /// </summary>
        /// <param name="configfile"></param>
        public static void InitLog(string configfile)
        {
            // The configuration file is read before asking for the logger, so the logger returned
            // next uses the appenders that file defines.
            XmlConfigurator.Configure(new FileInfo(configfile));
            log = LogManager.GetLogger("LogUtil");
        }

        /// <summary>
        /// 升级文件夹的时候更新Log
        /// </summary>
        /// <param name="configfile"></param>
        /// <param name="filePath"></param>
        /// <param name="baseFileName"></param>
        /// <param name="isDebug"></param>
        /// <param name="depthStack">同isDebug：输出Debug级别</param>
        /// <param name="delLog">是否删除配置中的默认日志文件夹</param>
        public static void UpdateLogFolder(string configfile, string filePath = null, string baseFileName = null, bool isDebug = false, bool isReplay = true, bool depthStack = false, bool delLog = true)
        {
            // InitLog runs first so the appenders edited below are the ones freshly built from the
            // configuration file.
            InitLog(configfile);

            string defaultFilePath = "";

            //修改Log的输出路径
            ILoggerRepository loggerRepository = LogManager.GetRepository();
            IAppender[] appenderList = loggerRepository.GetAppenders();

            // depthStack has the same effect as isDebug here: either one lowers the repository
            // threshold to Debug. Otherwise Info and higher messages pass.
            if (isDebug || depthStack)
            {
                loggerRepository.Threshold = log4net.Core.Level.Debug;
            }
            else
            {
                loggerRepository.Threshold = log4net.Core.Level.Info;
            }

            // With no filePath, only the threshold changes and every appender keeps its configured
            // file.
            if (string.IsNullOrEmpty(filePath) == false)
            {
                foreach (IAppender appender in appenderList)
                {
                    if (appender is RollingFileAppender)
                    {
                        RollingFileAppender rollingFileAppender = appender as RollingFileAppender;
                        string logFile = rollingFileAppender.File;

                        // Example: with current directory C:\app, appender file
                        // C:\app\logs\run.log and filePath D:\data, isReplay gives D:\data\logs
                        // and non-replay gives D:\data. If the appender path doesn't contain the
                        // current directory, the case-sensitive Replace changes nothing and the
                        // original directory is kept.
                        if (isReplay)
                            defaultFilePath = Path.GetDirectoryName(logFile.Replace(System.Environment.CurrentDirectory, filePath));
                        else
                            defaultFilePath = filePath;

                        // A given baseFileName replaces the appender's own file name. In the
                        // example above, run.log would become baseFileName inside the new
                        // directory.
                        if (string.IsNullOrEmpty(baseFileName) == false)
                        {
                            defaultFilePath = Path.Combine(defaultFilePath,baseFileName);
                        }
                        else
                        {
                            defaultFilePath = Path.Combine(defaultFilePath, Path.GetFileName(logFile));
                        }

                        rollingFileAppender.File = defaultFilePath;
                        // The new File value only takes effect once ActivateOptions reopens the
                        // appender.
                        rollingFileAppender.ActivateOptions();

                        try
                        {
                            // This runs after the appender has moved and uses the directory of the
                            // original path read before reassignment. A failure is logged and the
                            // loop goes on to the next appender.
                            if (delLog)
                                FileUtil.DelectDir(Path.GetDirectoryName(logFile), false);
                        }
                        catch
                        {
                            Log.Error("删除默认日志文件夹失败");
                        }
                    }
                }
            }
        }
    }
}
