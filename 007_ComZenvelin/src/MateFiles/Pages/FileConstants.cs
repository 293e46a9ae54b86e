/*
 * Holds shared defaults for whiteboard pages: the pack URIs of the placeholder thumbnail images,
 * shape sizing rates, the default fill, stroke and grip sizes, a per-machine cache folder, and a
 * primary-screen scale measured against a 3840×2160 reference. TempFolder is worked out on its
 * first read and then kept in a static field, and ImagesFolder is built from it on every read.
 * Because of this, both paths depend on what the entry assembly gives at that first read.
 * Everything else is a plain static value and needs no call order.
 */
namespace Com.Zenvelin.MateFiles.Pages
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows;

    /// <summary>
    /// 矩形相关
    /// </summary>
    public class FileConstants
    {
        #region 文本
        /// <summary>
        /// 文本图元创建时参考 垂直点数为28/3
        /// </summary>
        public const double DefaultFontSize = 28;
        #endregion

        public static string FileVersion = "1";
        #region 缩略图文件
        /// <summary>
        /// These pack URIs point into resources of the Com.Zenvelin.WhiteBoard assembly, so they
        /// only resolve when that assembly is loaded in the application; SlidePage's static
        /// constructor turns three of them into BitmapImage instances.
        /// </summary>
        public const string DownLoadingStr = @"pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/downLoading.png";

        public const string DefaultThumbsStr = @"pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/defaultThumbs.png";

        public const string GrayThumbsStr = @"pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/graythumbs.png";

        public const string GrayVerticalThumbsStr = @"pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/grayverticalthumbs.png";

        public const string ErrorImageStr = @"pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/errorImage.png";
        #endregion

        /// <summary>
        /// An empty string means the folder has not been worked out yet; TempFolder fills it on its
        /// first read and never recomputes it afterwards.
        /// </summary>
        private static string tempFolder = "";

        /// <summary>
        /// 临时缓存文件夹
        /// </summary>
        public static string TempFolder
        {
            get
            {
                // The folder is built once and then reused: CommonApplicationData, then Zenvelin,
                // then the entry executable's name.
                if (string.IsNullOrEmpty(tempFolder))
                {
                    string exeName = null;
                    // GetEntryAssembly returns null when there is no managed entry point, so the
                    // Location access throws and the fixed fallback name from the catch block is
                    // used.
                    try
                    {
                        exeName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
                    }
                    catch
                    {
                        exeName = "RG_IIB_Mate"; // 编辑器环境异常, 使用默认配置
                    }

                    tempFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zenvelin", exeName);
                }

                return tempFolder;
            }
        }

        /// <summary>
        /// 图片图元的备份文件夹 (Image 的 BakFile 存在这里)
        /// </summary>
        public static string ImagesFolder => Path.Combine(TempFolder, "images");

        public static double DefaultSize = 200;
        public static float DefaultPolygonRate = 0.25f;
        public static float DefaultPolygonRate125 = 0.125f;
        public static float DefaultPolygonRate135 = 0.135f;
        public static float DefaultPolygonRate225 = 0.225f;
        public static float DefaultPolygonRate264 = 0.2643f;
        public static float DefaultPolygonRate649 = 0.64977f;
        public static float DefaultRadiusRate = 0.16667f;

        #region 图元相关
        public static readonly System.Windows.Media.Brush Fill = System.Windows.Media.Brushes.White;

        public static readonly double StrokeThickness = 4;

        /// <summary>
        /// BrushConverter parses the hex string once, at type initialization, and every user of
        /// Stroke shares the one resulting brush instance.
        /// </summary>
        public static readonly System.Windows.Media.Brush Stroke =
            (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#2978FF");

        #region 图元外围蒙版
        public static readonly double GripSize = 20;

        public static readonly double CenterSize = 27;
        #endregion
        #endregion

        /// <summary>
        /// 根据主屏返回缩放比
        /// </summary>
        public static Size MainScale
        {
            get
            {
                // PrimaryScreenWidth and PrimaryScreenHeight are in WPF device-independent units,
                // and the size is recomputed on every read; a 1920×1080 primary screen at 100%
                // scaling gives Size(0.5, 0.5). The two ratios are kept apart, so a screen that is
                // not 16:9 gives unequal components.
                var width = SystemParameters.PrimaryScreenWidth;
                var height = SystemParameters.PrimaryScreenHeight;
                var scaleWidth = width / 3840;
                var scaleHeight = height / 2160;

                return new Size(scaleWidth, scaleHeight);
            }
        }
    }
}
