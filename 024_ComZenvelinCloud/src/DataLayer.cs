/*
 * Holds process-wide settings behind a lazily created single instance: key/value pairs from an INI
 * file under Constants.ConfigFolder, the current culture, and screen scale factors. The
 * constructor loads the INI file once. GetConfig reads the in-memory copy, SetConfig updates it
 * and rewrites the whole file, and RefleshConfig reloads it from disk. Two static helpers, GetName
 * and GetLocalName, recursively pick a non-colliding name by appending or bumping a " (n)"
 * counter, checking a cloud file list and the local disk respectively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Reflection;
using Com.Zenvelin.Constant;
using System.Threading;
using System.IO;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Cloud.ViewModels;
using System.Windows;
using System.Windows.Forms;

namespace Com.Zenvelin.Cloud
{
    public class DataLayer
    {
        #region 属性

        private string curCultrue;
        public static bool CloudIsLoaded = false;

        private static DataLayer instance;
        public static DataLayer Instance
        {
            get
            {
                // Created on first access, and the constructor reads the INI file at that point.
                if (instance == null)
                {
                    instance = new DataLayer();
                }
                return DataLayer.instance;
            }
        }
        /// <summary>
        /// 当前语言环境
        /// </summary>
        public String CurCultrue
        {
            get
            {
                // Taken from the calling thread's culture on the first read only; later reads
                // return the cached name.
                if (curCultrue == null)
                {
                    curCultrue = Thread.CurrentThread.CurrentCulture.Name;
                }
                return curCultrue;
            }
            set
            {
                // SR is told about the culture only when the value actually changes.
                if (curCultrue != value)
                {
                    curCultrue = value;
                    SR.SetCurrentCulture(curCultrue);
                }
            }
        }

        private Dictionary<string, string> configs;

        public Size MainScale
        {
            get
            {

                double swith = System.Windows.SystemParameters.PrimaryScreenWidth;
                double sheigth = System.Windows.SystemParameters.PrimaryScreenHeight;

                // Scales against a 1920×1080 reference, so a 2560×1440 primary screen gives
                // (1.333, 1.333).
                double widthScale = swith / 1920d;
                double heigthScale = sheigth / 1080d;

                return new Size(widthScale, heigthScale);
  

            }
        }

        /// <summary>
        /// 窗口DPI值(比例值)
        /// </summary>
        public double WindowDpi
        {
            get
            {


                // Divides the Windows Forms working-area width by WPF's primary screen width; for
                // example, 1920 over 1280 gives 1.5. A taskbar docked at the side narrows the
                // working area and lowers the value.
                double dpiX = System.Windows.Forms.SystemInformation.WorkingArea.Width;
                double dpiXD = System.Windows.SystemParameters.PrimaryScreenWidth;

                return dpiX / dpiXD;


            }
        }

        private bool isTabStyle = true;

        public bool IsTabStyle
        {
            get { return isTabStyle; }
            set { isTabStyle = value; }
        }
        #endregion
        #region 成员变量

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region 构造函数
        private DataLayer()
        {
            this.InitConfigFiles();
        }
        #endregion

        #region 公共方法

        /// <summary>
        /// 获取应用配置项的值
        /// </summary>
        /// <param name="key">列值</param>
        /// <returns></returns>
        public String GetConfig(string key)
        {
            String rt = null;
            // A missing key yields an empty string rather than null.
            if (configs.TryGetValue(key, out rt))
            {
                return rt;
            }
            return "";
        }

        /// <summary>
        /// 设置配置项的值
        /// </summary>
        /// <param name="key">列名</param>
        /// <param name="value">列值</param>
        /// <returns></returns>
        public bool SetConfig(string key, string value)
        {
            try
            {
                string path = Path.Combine(Constants.ConfigFolder, "iibMate.ini");

                // The in-memory value is set before the write, so if writing fails the method
                // returns false, yet GetConfig already returns the new value until RefleshConfig
                // reloads.
                configs[key] = value;
                FileUtil.WriteSysIni(configs, path, Constants.SectionName);

            }
            catch (Exception e)
            {
                log.Error("SetConfig", e);
                return false;
            }
            return true;
        }

        public void RefleshConfig()
        {
            InitConfigFiles();
        }

        public void UnInit()
        {
        }
        /// <summary>
        /// Returns name (without extension), changed until no entry in models with the same IsDir
        /// and an identical extension has that base name, compared case-insensitively. External
        /// callers pass firstName empty; the recursion sets it so that later rounds bump the number
        /// already in the name. Example: name "report", extension ".docx", models "report.docx" and
        /// "report (3).docx": the scan raises index to 3 and gives "report (3)", which also
        /// collides, so the next round bumps it to "report (4)", which is returned.
        /// </summary>
        public static string GetName(string name, string extension, List<CloudFileModel> models, int index = 2, bool isDir = false, string firstName = "")
        {
            bool haveSame = false;
            foreach (CloudFileModel model in models)
            {
                if (isDir != model.IsDir)
                    continue;
                // The extension match is case-sensitive and must include the leading dot, as
                // Path.GetExtension returns it; folders usually have an empty extension.
                if (!extension.Equals(System.IO.Path.GetExtension(model.Name)))
                    continue;

                // Entries without an extension are compared by full name, and others by name
                // without extension.
                if ((string.IsNullOrEmpty(System.IO.Path.GetExtension(model.Name)) ? model.Name : System.IO.Path.GetFileNameWithoutExtension(model.Name)).ToLower() == name.ToLower())
                {
                    haveSame = true;
                    break;
                }
            }
            if (haveSame)
            {
                if (string.IsNullOrEmpty(firstName))
                {
                    firstName = name;
                    models.ForEach(m =>
                    {
                        if (m.Name.Contains(" (") && m.Name.Contains(")"))
                        {
                            // For "report (3).docx" the last ' ' or '(' is the '(' at index 7, so
                            // the prefix is "report"; only entries whose prefix equals name and
                            // whose parentheses hold an integer can raise index.
                            string tempName = m.Name.Substring(0, m.Name.LastIndexOfAny(new char[] { ' ', '(' }) - 1);
                            int tempIndex;
                            int start = m.Name.LastIndexOf('(');
                            int end = m.Name.LastIndexOf(')');
                            if (tempName == name && end > start && int.TryParse(m.Name.Substring(start + 1, end - start - 1), out tempIndex))
                            {
                                if (index < tempIndex)
                                {
                                    index = tempIndex;
                                }
                            }
                        }
                    });
                    name = name + " (" + index.ToString() + ")";
                }
                else
                {
                    // Later rounds rely on name ending in "(n)" from the first round and replace n
                    // with n+1.
                    int start = name.LastIndexOf('(');
                    int end = name.LastIndexOf(')');
                    string firstPart = name.Substring(0, start);
                    string secondPart = name.Substring(start + 1, end - start - 1);
                    int i = int.Parse(secondPart);
                    name = firstPart + "(" + (i + 1) + ")";
                }
                index++;
                name = GetName(name, extension, models, index++, isDir, firstName);
            }
            return name;
        }
        /// <summary>
        /// Local-disk counterpart of GetName, working on full paths. While a file or folder exists
        /// at savePath, the first round inserts " (index)" before the extension and later rounds
        /// bump that number. Example: if "a.txt" and "a (2).txt" both exist in the folder, the
        /// result is the same folder with "a (3).txt".
        /// </summary>
        public static string GetLocalName(string loaclPath, string savePath, int index = 2, string firstName = "")
        {
            bool haveSame = !File.Exists(savePath) && !Directory.Exists(savePath) ? false : true;
            string fileName = Path.GetFileName(savePath);
            if (haveSame)
            {
                if (string.IsNullOrEmpty(firstName))
                {
                    if (fileName.Contains(" (") && fileName.Contains(")"))
                    {
                        string tempName = fileName.Substring(0, fileName.LastIndexOfAny(new char[] { ' ', '(' }) - 1);
                        int tempIndex;
                        int start = fileName.LastIndexOf('(');
                        int end = fileName.LastIndexOf(')');
                        if (tempName == fileName && end > start && int.TryParse(fileName.Substring(start + 1, end - start - 1), out tempIndex))
                        {
                            if (index < tempIndex)
                            {
                                index = tempIndex;
                            }
                        }
                    }
                    fileName = System.IO.Path.GetFileNameWithoutExtension(fileName) + " (" + index.ToString() + ")" + System.IO.Path.GetExtension(fileName);

                }
                else
                {
                    int start = fileName.LastIndexOf('(');
                    int end = fileName.LastIndexOf(')');
                    string firstPart = fileName.Substring(0, start);
                    string secondPart = fileName.Substring(start + 1, end - start - 1);
                    int i = int.Parse(secondPart);
                    fileName = firstPart + "(" + (i + 1) + ")" + Path.GetExtension(fileName);
                }
                index++;
                string tempPath = Path.Combine(Path.GetDirectoryName(savePath), fileName);
                // Passing the current file name as firstName switches the next round to the
                // bumping branch.
                savePath = GetLocalName(loaclPath, tempPath, index, Path.GetFileName(savePath));
            }
            return savePath;

        }
        #endregion

        #region 私有方法
        /// <summary>
        /// Any failure leaves an empty settings map instead of null, so GetConfig and SetConfig
        /// keep working; ArgumentException is dropped silently, and other errors are logged.
        /// </summary>
        private void InitConfigFiles()
        {
            string file = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
            //先尝试读取本地应用配置文件
            try
            {
                if (File.Exists(file))
                {

                    this.configs = FileUtil.GetSysIni(file, Constants.SectionName);
                }
                else
                {
                    this.configs = new Dictionary<string, string>();
                }
            }
            catch (ArgumentException)
            {
                this.configs = new Dictionary<string, string>();
            }
            catch (Exception e)
            {
                this.configs = new Dictionary<string, string>();
                log.Error("InitConfigFiles Init", e);
            }
        }

        #endregion
    }
}
