/*
 * Process-wide holder of application settings. A single lazily created instance loads key/value
 * pairs from iibMate.ini in Constants.ConfigFolder, section Constants.SectionName, and writes the
 * whole set back on each SetConfig. It also reports the current culture name and screen scale and
 * DPI ratios computed from system metrics. RefleshConfig reloads from disk, replacing the
 * in-memory dictionary.
 */
namespace Com.Zenvelin.WhiteBoard
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Threading;
    using System.Threading;

    using log4net;

    using Com.Zenvelin.Constant;
    using Com.Zenvelin.Utils;

    #endregion using

    /// <summary>
    ///     数据层接口
    /// </summary>
    public class DataLayer
    {
        #region 变量

        private string curCultrue;

        /// <summary>
        /// Created on first read of Instance by the private constructor, which loads the settings.
        /// </summary>
        private static DataLayer instance;

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Never null after construction, because InitConfigFiles leaves an empty dictionary when
        /// the file is missing or unreadable.
        /// </summary>
        private Dictionary<string, string> configs;

        #endregion 变量

        #region 属性

        /// <summary>
        ///     得到单例
        /// </summary>
        public static DataLayer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DataLayer();
                }

                return instance;
            }
        }

        /// <summary>
        ///     得到当前的文化类型
        /// </summary>
        public string CurCultrue
        {
            get
            {
                // Defaults lazily to the current thread's culture name, for example "zh-CN",
                // without calling SR; only the setter passes a changed name on.
                if (this.curCultrue == null)
                {
                    this.curCultrue = Thread.CurrentThread.CurrentCulture.Name;
                }

                return this.curCultrue;
            }

            set
            {
                if (this.curCultrue != value)
                {
                    this.curCultrue = value;
                    SR.SetCurrentCulture(this.curCultrue);
                }
            }
        }

        public Size MainScale
        {
            get
            {
                double screenW = SystemParameters.PrimaryScreenWidth;
                double screenH = SystemParameters.PrimaryScreenHeight;


                // Scale of the primary screen against a 1920 by 1080 layout, in WPF
                // device-independent units; for example, 1600 by 900 gives (0.833, 0.833).
                double scalX = screenW / 1920.0;
                double scalY = screenH / 1080.0;
       
                return new Size(scalX, scalY);

            }
        }

        /// <summary>
        /// 获取系统的DPI
        /// </summary>
        public double WindowDpi
        {
            get
            {
                double screenX = SystemInformation.WorkingArea.Width;
                double wdpiX = SystemParameters.PrimaryScreenWidth;

                // Ratio of the Windows Forms working-area width in pixels to the WPF
                // primary-screen width in device-independent units; for example, 2880 over 1920
                // gives 1.5.
                return screenX / wdpiX;
            }
        }
        #endregion 属性

        /// <summary>
        /// In-memory flag only, defaulting to true; it is never read from or written to the config
        /// file.
        /// </summary>
        private bool isTabStyle = true;

        public bool IsTabStyle
        {
            get
            {
                return isTabStyle;
            }

            set
            {
                isTabStyle = value;
            }
        }
        #region 方法

        private DataLayer()
        {
            this.InitConfigFiles();
        }

        /// <summary>
        /// 获取配置
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetConfig(string key)
        {
            string value = null;

            // A missing key gives an empty string, never null; a null key makes TryGetValue throw.
            if (this.configs.TryGetValue(key, out value))
                return value;
            return "";
        }

        /// <summary>
        /// 设置配置
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetConfig(string key, string value)
        {
            try
            {
                string cfgFile = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
                // The in-memory value is kept even if writing fails. The whole dictionary is
                // rewritten to the section, and a failed write returns false.
                this.configs[key] = value;
                FileUtil.WriteSysIni(this.configs, cfgFile, Constants.SectionName);
            }
            catch (Exception ex)
            {
                this.log.Error("SetConfig", ex);
                return false;
            }

            return true;
        }

        public void RefleshConfig()
        {
            // Reloads from disk, discarding any value that SetConfig kept in memory but failed to
            // write.
            this.InitConfigFiles();
        }

        public void UnInit()
        {
        }

        private void InitConfigFiles()
        {
            string cfgFile = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
            try
            {
                // A missing file yields an empty dictionary rather than an error.
                if (File.Exists(cfgFile))
                {
                    this.configs = FileUtil.GetSysIni(cfgFile, Constants.SectionName);
                }
                else
                {
                    this.configs = new Dictionary<string, string>();
                }
            }
            catch(ArgumentException ex)
            {
                // An ArgumentException also yields empty settings but is not logged; any other
                // exception is logged.
                this.configs = new Dictionary<string, string>();
            }
            catch (Exception ex)
            {
                this.configs = new Dictionary<string, string>();
                this.log.Error("InitConfigFiles Init", ex);
            }

        }
        #endregion 方法
    }
}
