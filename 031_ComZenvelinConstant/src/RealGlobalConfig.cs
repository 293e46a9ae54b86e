/*
 * Loads key/value settings from the "Global" section of global.ini in the config folder into a
 * static dictionary, answers lookups with a caller-supplied fallback, and writes the whole
 * dictionary back after each update. The static constructor builds the file path and does the
 * first load, and the Configs property reloads only if the dictionary has become null. A failed
 * read of any kind leaves an empty dictionary, so lookups fall back to their defaults instead of
 * throwing. A separate in-memory parameter table holds arbitrary objects for the current run and
 * is never written to disk.
 */
namespace Com.Zenvelin.Constant
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Com.Zenvelin.Utils;
    using log4net;
    using System.Reflection;
    /// <summary>
    ///     全局配置类
    /// </summary>
    public static class RealGlobalConfig
    {
        /// <summary>
        /// Assigned once in the static constructor and used by both ReadConfig and WriteConfig.
        /// </summary>
        private static readonly string path;

        private static Dictionary<string, string> configs;

        private static Dictionary<string, object> curParams;

        /// <summary>
        ///     应用程序全局配置数据
        /// </summary>
        private static Dictionary<string, string> Configs
        {
            get
            {
                // The static constructor normally fills configs already, so this lazy reload runs
                // only after the field is set back to null.
                if (configs == null)
                {
                    InitConfig();
                }
                return configs;
            }
            set
            {
                configs = value;
            }
        }

        /// <summary>
        ///     当前启动时参数列表
        /// <para/>
        ///     <remarks>参数运行期间全程生效，这里主要用做程序初始化阶段使用.</remarks>
        /// </summary>
        internal static Dictionary<string,object> CurParams
        {
            get 
            {
                // Created on first access so SetParams and GetParams can use the table without
                // checking for null.
                if (curParams == null)
                    curParams = new Dictionary<string, object>();

                return curParams; 
            }
            set
            {
                curParams = value;
            }
        }

        static RealGlobalConfig()
        {
            // The path must be set before InitConfig runs, because ReadConfig reads this field.
            path = Path.Combine(Constants.ConfigFolder, "global.ini");
            configs = null;
            InitConfig();
        }

        /// <summary>
        ///     初始化应用程序全局配置
        /// </summary>
        public static void InitConfig()
        {
            
            // ReadConfig replaces the whole dictionary, so in-memory values that were never
            // written are lost on a reload.
            ReadConfig();
            
            // 获取一笔授权是否可用，防止授权配置遗漏
            GlobalNotifyProperty.GetIsEnableOneStroke();
        }

        /// <summary>
        ///     更新配置
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        public static void UpdateConfig(string key, string value)
        {
            // The indexer adds a new key or overwrites an existing one, and then the full
            // dictionary is written, not just this key.
            Configs[key] = value;

            WriteConfig();
        }

        /// <summary>
        ///     得到配置值
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns>值</returns>
        public static string GetConfigValue(string key, string defaultValue)
        {
            // For example, GetConfigValue("x", "0") returns "0" when "x" is absent, and a stored
            // empty string is returned as it is.
            if (Configs.ContainsKey(key))
            {
                return Configs[key];
            }
            return defaultValue;
        }

        /// <summary>
        ///     读取配置信息
        /// </summary>
        public static void ReadConfig()
        {
            try
            {
                Configs = FileUtil.GetSysIni(path, "Global");
            }
            catch (ArgumentException)
            {
                // Both catch blocks have the same outcome: an empty settings table and no
                // exception for the caller.
                Configs = new Dictionary<string, string>();
            }
            catch
            {
                Configs = new Dictionary<string, string>();
            }
        }

        /// <summary>
        ///     写入配置信息
        /// </summary>
        public static void WriteConfig()
        {
            Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
            // GetEntryAssembly can return null, so that case is checked before FullName is read;
            // the write is skipped when the name contains "AlroRo", and in that case updates stay
            // in memory only.
            if (!(assembly is null)&&assembly.FullName.Contains("AlroRo"))//如果是AlroRo进程写入配置，那么直接退出
            {
                LogUtil.Log.Debug("WriteConfig:  侧边栏无需更新配置文件");
                return;
            }

            try
            {
                // Write errors are logged and swallowed, and the in-memory values keep the update
                // even when the file is unchanged.
                FileUtil.WriteSysIni(Configs, path, "Global");
            }
            catch (ArgumentException e)
            {
                LogUtil.Log.Error("ArgumentException: " + e);
            }
            catch (Exception e)
            {
                LogUtil.Log.Error(e);
            }
        }

        /// <summary>
        ///     当前参数拷贝注入
        /// <para/>
        ///     <remarks>参数运行期间全程生效，这里主要用做程序初始化阶段使用.</remarks>
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        public static void SetParams(string key, object value)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException("Key is Null");

            // Because a null value removes the key, the table never stores null, and a lookup of
            // that key then returns the caller's default.
            if (value == null)
            {
                CurParams.Remove(key);
                return;
            }

            CurParams[key] = value;
        }

        /// <summary>
        ///     获取注入参数内容
        /// <para/>
        ///     <remarks>参数运行期间全程生效，这里主要用做程序初始化阶段使用.</remarks>
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns>值</returns>
        public static object GetParams(string key, object defaultValue = null)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException("Key is Null");

            // 没有返回默认值
            object value;
            if (CurParams.TryGetValue(key, out value))
                return value;

            return defaultValue;
        }
    }
}
