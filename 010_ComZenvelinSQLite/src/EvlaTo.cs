/*
 * Holds the single connection string that BLLBase and these helpers use, and builds the database
 * file from the schema script embedded in the assembly. SetConnectionString has to run before any
 * connection is opened without an explicit string. It creates the file if it is missing, stores
 * the string, and compares the number in the Version table with Version. An older file starts
 * UpdateDb, which keeps only the UserInfo rows, deletes the file, rebuilds it through
 * SetConnectionString with needUpdate set, and adds the users back.
 */
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;

namespace Com.Zenvelin.SQLite
{
    public static class EvlaTo
    {
        static log4net.ILog log = log4net.LogManager.GetLogger("EvlaTo");

        /// <summary>
        /// 数据库版本
        /// </summary>
        public static long Version = 12L;

        /// <summary>
        /// Set only by the obsolete overload, to the machine's hardware UUID.
        /// </summary>
        static string password = null;

        private static string connectionString;

        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        /// <param name="fileName">数据库文件路径</param>
        /// <param name="needUpdate">是否强制更新</param>
        public static void SetConnectionString(string fileName, bool needUpdate = false)
        {
            try
            {
                // The operator is the non-short-circuit |, but both operands are plain values. The
                // file is built when it is missing or when needUpdate forces it.
                if (!File.Exists(fileName) | needUpdate)
                {
                    // The template ships as its schema text (synccloud.sql), which is run against
                    // the new file.
                    var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Com.Zenvelin.SQLite.synccloud.sql");
                    FileUtil.CreateDirectory(Path.GetDirectoryName(fileName));
                    // File.Create truncates an existing file, so a forced rebuild starts from
                    // empty. Closing the handle at once lets SQLite open the file next.
                    File.Create(fileName).Close();
                    using (var reader = new StreamReader(stream))
                    using (var conn = GetSQLiteConnection("Data Source=" + fileName))
                    using (var cmd = conn.CreateCommand())
                    {
                        // The whole schema script runs as one command text.
                        cmd.CommandText = reader.ReadToEnd();
                        cmd.ExecuteNonQuery();
                    }
                    FileUtil.SetAccessRule(fileName);
                }

                connectionString = "Data Source=" + fileName;
                // Read only after the string is stored, because GetVersion connects through it.
                var oldVersion = GetVersion();

                if (oldVersion < Version)
                {
                    // Guards the recursion: UpdateDb calls back here with needUpdate true. Without
                    // this return, a freshly built file that still reports an old version would be
                    // rebuilt again and again.
                    if (needUpdate)
                    {
                        log.Error(string.Format("oldVersion:[{0}] - Version:[{1}]", oldVersion, Version));
                        log.Error("已经提示更新了，数据还是不一样，应该是发布的时候没有修改好，不继续处理");
                        return;
                    }
                    UpdateDb(fileName);
                }
            }
            catch (Exception e)
            {
                // Every failure is only logged, so callers get no signal, and connectionString may
                // or may not have been set.
                log.Error(e);
            }
        }

        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        /// <param name="hasPassword">是否需要加密</param>
        /// <param name="fileName">数据库文件路径</param>
        [Obsolete]
        public static void SetConnectionString(bool hasPassword, string fileName, bool needUpdate = false)
        {
            if (hasPassword)
            {
                password = GetUUID();
            }
            SetConnectionString(fileName, needUpdate);
        }

        /// <summary>
        /// 获取当前数据库版本
        /// </summary>
        public static long GetVersion()
        {
            // An empty string makes GetSQLiteConnection use the stored connection string.
            using (var conn = GetSQLiteConnection(""))
            {
                if (conn == null)
                {
                    // With no connection the version is 0, which is below Version and so counts as
                    // outdated.
                    return 0L;
                }
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    try
                    {
                        cmd.CommandText = "Select version from Version";
                        object result = cmd.ExecuteScalar();
                        // ExecuteScalar returns null when the Version table has no rows, and
                        // Convert.ToInt64(null) gives 0. A missing table throws, is logged, and
                        // also ends as 0, so any file without a readable version gets rebuilt.
                        if (result != DBNull.Value)
                        {
                            return Convert.ToInt64(result);
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("", e);
                    }
                }
            }
            return 0L;
        }

        /// <summary>
        /// 获取数据库连接
        /// </summary>
        public static SQLiteConnection GetSQLiteConnection(string connectionString = "")
        {
            try
            {
                // The parameter shadows the static field, hence the EvlaTo. prefix. An empty
                // argument falls back to the stored string.
                var conn = string.IsNullOrEmpty(connectionString) ? new SQLiteConnection(EvlaTo.connectionString) : new SQLiteConnection(connectionString);
                conn.Open();

                // The connection comes back open and the caller must dispose it. On failure the
                // error is logged and null is returned.
                return conn;
            }
            catch (Exception e)
            {
                LogUtil.Log.Error("GetSQLiteConnection:" + EvlaTo.connectionString, e);
            }
            return null;
        }

        /// <summary>
        /// 获取数据库连接命令
        /// </summary>
        public static SQLiteCommand GetSQLiteCommand()
        {
            //具体的命令(相当于ADO.netd里面的command)
            return GetSQLiteConnection().CreateCommand();
        }

        /// <summary>
        /// 执行语句
        /// </summary>
        public static int ExecuteNonQuery(string sql)
        {
            // Opens a fresh connection for this one statement and releases it in the finally.
            // Unlike BLLBase.ExecuteNonQuery, exceptions reach the caller.
            var cmd = GetSQLiteCommand();
            try
            {
                cmd.CommandText = sql;
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                // The connection is taken from the command because this method never holds it
                // separately. Both are disposed even when execution throws.
                var conn = cmd.Connection;
                cmd.Dispose();
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
        }


        /// <summary>
        /// 压缩数据库
        /// </summary>
        public static int Vacuum()
        {
            // VACUUM rebuilds the file to reclaim free pages, and the return value is whatever
            // ExecuteNonQuery reports for it.
            return ExecuteNonQuery("vacuum");
        }

        /// <summary>
        /// Only UserInfo rows survive a rebuild; every other table comes back as the schema script
        /// creates it.
        /// </summary>
        private static void UpdateDb(string fileName)
        {
            var bll = new BLLBase<UserInfo>("UserInfo");
            // Read before the file is deleted, through the old connection string.
            List<UserInfo> userInfoes = bll.All();
            File.Delete(fileName);
            // Passing needUpdate true both recreates the file and prevents a second UpdateDb.
            SetConnectionString(fileName, true);

            bll = new BLLBase<UserInfo>("UserInfo");
            foreach (var userInfo in userInfoes)
            {
                // Add leaves out LocalId, so users keep their Id but get new localId values.
                bll.Add(userInfo);
            }
        }
        /// <summary>
        /// Returns the first non-blank UUID that WMI reports for Win32_ComputerSystemProduct. If
        /// every value is blank it returns the last one seen, and null if the query yields nothing.
        /// </summary>
        private static string GetUUID()
        {
            String strId = null;
            using (ManagementObjectSearcher mbs = new ManagementObjectSearcher("select * from Win32_ComputerSystemProduct"))
            {
                foreach (ManagementObject mo in mbs.Get())
                {
                    strId = mo["UUID"].ToString();
                    if (!String.IsNullOrWhiteSpace(strId))
                    {
                        break;
                    }
                }
            }
            return strId;
        }
    }
}
