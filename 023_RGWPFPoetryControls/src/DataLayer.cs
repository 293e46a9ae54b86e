/*
 * Holds the application's configuration as an in-memory key/value dictionary loaded from the
 * iibMate.ini file in the configuration folder, exposed through one lazily created shared
 * instance. The constructor and RefleshConfig both load through InitConfigFiles, which skips
 * re-reading when the last successful load was under five seconds ago. GetConfig reads only from
 * memory, while SetConfig changes the in-memory entry and then rewrites the whole dictionary back
 * to the file under the configured section.
 */
namespace RG.WPF.Poetry.Controls
{
    using Com.Zenvelin.Constant;
    using Com.Zenvelin.Utils;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// 数据管理类
    /// </summary>
    public class DataLayer
    {
        #region 声明变量
        /// <summary>
        /// 单例实体
        /// </summary>
        private static DataLayer instance;

        /// <summary>
        /// 系统配置
        /// </summary>
        private Dictionary<string, string> configs;
        #endregion

        #region 属性

        /// <summary>
        /// 单例实体
        /// </summary>
        public static DataLayer Instance
        {
            get
            {
                // Created on first access; the private constructor loads the configuration
                // straight away, so the first caller pays for the file read.
                if (instance == null)
                {
                    instance = new DataLayer();
                }

                return instance;
            }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造数据管理类
        /// </summary>
        private DataLayer()
        {
            this.InitConfigFiles();
        }
        #endregion

        #region 声明变量

        /// <summary>
        /// 刷新时间
        /// </summary>
        private DateTime reflushTime = DateTime.Now;

        /// <summary>
        /// Log
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region 指定配置项内容
        /// <summary>
        /// 指定配置项
        /// </summary>
        /// <param name="key">名称</param>
        /// <returns>配置值</returns>
        public string GetConfig(string key)
        {
            string value;
            if (this.configs != null && this.configs.TryGetValue(key, out value))
            {
                return value;
            }
            // A missing key, or a dictionary not yet loaded, yields an empty string rather than
            // null, so callers cannot tell an absent key from one set to an empty value.
            return "";
        }

        /// <summary>
        /// 设置指定配置项
        /// </summary>
        /// <param name="key">配置名</param>
        /// <param name="value">值</param>
        /// <returns>操作成功与否</returns>
        public bool SetConfig(string key, string value)
        {
            try
            {
                // The whole dictionary is written, not just the changed key, so every entry loaded
                // or set earlier is saved together; memory is updated first, so a failed write
                // leaves the new value in memory but not on disk.
                string fileName = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
                //// 更新内存中配置
                this.configs[key] = value;

                //// 更新配置文件
                FileUtil.WriteSysIni(this.configs, fileName, Constants.SectionName);
            }
            catch (Exception ex)
            {
                // A failed write is logged, and the method returns false.
                this.log.Error("SetConfig", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 刷新配置
        /// </summary>
        public void RefleshConfig()
        {
            // Within five seconds of the last successful load this does nothing, so changes made
            // to the file by other means in that window are not picked up.
            this.InitConfigFiles();
        }

        /// <summary>
        /// 反初始化
        /// </summary>
        public void UnInit()
        {
        }
        #endregion

        #region 初始化配置文件
        /// <summary>
        /// 初始化配置文件
        /// </summary>
        private void InitConfigFiles()
        {
            // Example: loaded at 10:00:00, a refresh at 10:00:03 returns here and one at 10:00:06
            // re-reads. reflushTime starts at construction time, but configs is still null then,
            // so the first load always proceeds.
            if (this.reflushTime.AddSeconds(5) > DateTime.Now && this.configs != null)
            {
                return;
            }

            string fileName = Path.Combine(Constants.ConfigFolder, "iibMate.ini");

            try
            {
                if (File.Exists(fileName))
                {
                    this.configs = FileUtil.GetSysIni(fileName, Constants.SectionName);

                    //// 更新刷新时间
                    this.reflushTime = DateTime.Now;
                }
                else
                {
                    // With no file, configs becomes empty and reflushTime is left unchanged, so
                    // lookups return empty strings until the file appears and a later refresh
                    // reads it.
                    this.configs = new Dictionary<string, string>();
                }
            }
            catch (ArgumentException)
            {
                // Argument errors are swallowed silently with an empty configuration; any other
                // failure is logged and also leaves an empty configuration, so configs is not left
                // null after a failed load.
                this.configs = new Dictionary<string, string>();
            }
            catch (Exception ex)
            {
                this.configs = new Dictionary<string, string>();
                this.log.Error("InitConfigFiles Init", ex);
            }
        }
        #endregion
    }
}
