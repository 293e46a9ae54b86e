/*
 * Renders PowerPoint slides to PNG files through Office COM automation. ExportPPT2ImageFile checks
 * the options, starts a PowerPoint Application and opens the file without a window. It then
 * exports either every slide or only the first one at the requested pixel size. Its finally block
 * closes and releases the presentation, quits PowerPoint only when the application caption equals
 * the file path, and forces garbage collection so released COM wrappers are finalized.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace Com.Zenvelin.Cloud
{
    public static class PPTThumbHelper
    {
        public class ExportOptions
        {
            /// <summary>
            /// 文件路径
            /// </summary>
            public string FilePath { get; set; }

            /// <summary>
            /// 保存目录
            /// </summary>
            public string OutDir { get; set; }

            /// <summary>
            /// 输出缩略图文件名
            /// </summary>
            public string OutThumbnailName { get; set; }

            /// <summary>
            /// 输出图片宽度
            /// </summary>
            public int OutWidth { get; set; }

            /// <summary>
            /// 输出图片高度
            /// </summary>
            public int OutHeight { get; set; }

            /// <summary>
            /// 导出所有
            /// </summary>
            public bool ExportAll { get; set; }

            /// <summary>
            /// Width and height stay 0 until set, and ExportPPT2ImageFile rejects that, so callers
            /// must supply both.
            /// </summary>
            public ExportOptions()
            {
                ExportAll = true;
                OutThumbnailName = "thumbnail.png";
            }
        }
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 导出ppt图片成缩略文件
        /// </summary>
        /// <param name="options"></param>
        public static bool ExportPPT2ImageFile(ExportOptions options)
        {
            // Validation throws a plain Exception before PowerPoint is started, so no COM object
            // needs releasing on these paths.
            if (options.OutWidth <= 0 || options.OutHeight <= 0)
            {
                throw new Exception("宽高不对");
            }
            if (string.IsNullOrEmpty(options.FilePath) || !File.Exists(options.FilePath))
            {
                throw new Exception("输入文件路径不对");
            }
            if (string.IsNullOrEmpty(options.OutDir))
            {
                throw new Exception("不知道在哪输出");
            }
            Application oPPTApp = new Application();
            Presentation oPres = null;
            try
            {

                string filePath = Path.GetFullPath(options.FilePath);
                filePath = string.Format(@"{0}::{1}::", filePath, "123456");
                // The three flags open the file not read-only, not untitled and with no window.
                oPres = oPPTApp.Presentations.Open(filePath, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoFalse);


                if (!Directory.Exists(options.OutDir))
                {
                    Directory.CreateDirectory(options.OutDir);
                }
                string thumbDir = options.OutDir;
                string outThumbnailPath = Path.Combine(thumbDir, options.OutThumbnailName);
                string pptFileName = Path.GetFileNameWithoutExtension(options.FilePath);
                int pptPagenum = oPres.Slides.Count;
                // A presentation with no slides returns false, still passing through the cleanup
                // in finally.
                if (pptPagenum == 0)
                {
                    return false;
                }
                // Exporting all writes "1.png", "2.png" and so on into OutDir, since slides are
                // 1-based, and ignores OutThumbnailName; otherwise only slide 1 is written, under
                // OutThumbnailName.
                if (options.ExportAll)
                {
                    for (int i = 1; i <= pptPagenum; i++)
                    {
                        string outPpath = thumbDir + @"\" + string.Format("{0}.png", i);
                        (oPres.Slides[i] as _Slide).Export(outPpath, "png", options.OutWidth, options.OutHeight);
                    }

                    return true;
                }

                (oPres.Slides[1] as _Slide).Export(outThumbnailPath, "png", options.OutWidth, options.OutHeight);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (oPres != null)
                {
                    oPres.Close();
                    Marshal.FinalReleaseComObject(oPres);
                    oPres = null;
                }
                if (oPPTApp != null)
                {
                    string filePath = Path.GetFullPath(options.FilePath);
                    // When the caption differs, the application object is left running and is not
                    // released here.
                    if (oPPTApp.Caption == filePath)
                    {
                        log.Info("application标题为生成文件的标题，结束ppt");
                        oPPTApp.Quit();
                        Marshal.FinalReleaseComObject(oPPTApp);
                        oPPTApp = null;
                    }
                }
                // Two collect-and-wait passes let the finalizers of remaining runtime-callable
                // wrappers run, so PowerPoint can let go of the file.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
    }
}
