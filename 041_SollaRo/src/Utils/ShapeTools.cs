/*
 * Inserts pictures into the current PowerPoint slide as named, tagged shapes, and removes related
 * animation effects. Each subject-specific Insert method passes its own type label to
 * InsertPicture, then reports the outcome through SendDotModel. InsertPicture and InsertOlePicture
 * read the static edit fields: when Editing is true, the new shape takes EditShapeLeft and
 * EditShapeTop instead of a computed position. Both reset Editing to false in finally, so a caller
 * must set the fields just before each insert. Every inserted shape is named "classtool-" plus its
 * type and carries a "data" tag, and poetry shapes are then resized from their BitmapWidthHeight
 * tag.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Com.Zenvelin.Utils;
using ms2003 = Microsoft.Office.Interop.PowerPoint;
using msw = Microsoft.Vbe.Interop.Forms;
using Constants = Com.Zenvelin.Constant.Constants;
using RgApp = SollaRo.Applications.OfficeApplication;

namespace SollaRo.Utils
{
    /// <summary>
    /// 图片工具类
    /// </summary>
    public static class ShapeTools
    {
        /// <summary>
        /// 拖入编辑图片
        /// </summary>
        public static float EditShapeTop = 0;
        /// <summary>
        /// Left and Top replace the computed placement while Editing is true; Width and Height are
        /// read in this class only by AspectRatio.
        /// </summary>
        public static float EditShapeLeft = 0;
        public static float EditShapeWidth = 0;
        public static float EditShapeHeight = 0;
        /// <summary>
        /// 是否在编辑
        /// </summary>
        public static bool Editing = false;

        /// <summary>
        /// 长宽比.. Height/Width
        /// </summary>
        public static double AspectRatio
        {
            get
            {
                // Unset or zero width yields 1 rather than dividing by zero.
                if (EditShapeWidth == 0) return 1;
                // Rounded to six decimals, e.g. height 300 and width 400 give 0.75.
                return Math.Round(EditShapeHeight / EditShapeWidth, 6);
            }
        }

        /// <summary>
        /// 插入3D图片
        /// </summary>
        public static bool InsertCube(string imagePath, string data, float ratio = 0.42f, float baseHeight = 0)
        {
            var inserted = InsertPicture(imagePath, data, "cube", ratio);
            // Success maps to 1 and failure to 2; the report is sent either way, and the same
            // pattern repeats in every Insert method below.
            var busin = inserted ? 1 : 2;
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.InsertCube, "cube", busin);
            return inserted;
        }

        /// <summary>
        /// 插入3D图片
        /// </summary>
        public static bool InsertCone(string imagePath, string data, float ratio = 0.42f, float baseHeight = 0)
        {
            var inserted = InsertPicture(imagePath, data, "cone", ratio, baseHeight);
            var busin = inserted ? 1 : 2;
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.InsertCube, "cone", busin);
            return inserted;
        }

        /// <summary>
        /// 插入3D图片
        /// </summary>
        public static bool InsertCylinder(string imagePath, string data, float ratio = 0.42f, float baseHeight = 0)
        {
            var inserted = InsertPicture(imagePath, data, "cylinder", ratio, baseHeight);
            var busin = inserted ? 1 : 2;
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.InsertCube, "cylinder", busin);
            return inserted;
        }

        /// <summary>
        /// 插入汉字
        /// </summary>
        public static bool InsertHanzi(string imagePath, string data, float ratio = 0.42f, float baseHeight = 0)
        {
            var inserted = InsertPicture(imagePath, data, "hanzi", ratio, baseHeight);
            var busin = inserted ? 1 : 2;
            // Hanzi, English, letter, poetry, math and chemistry inserts use the SendDotModel
            // overload without a label string.
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.InsertHanzi, busin);
            return inserted;
        }

        /// <summary>
        /// 插入英文
        /// </summary>
        public static bool InsertECDict(string imagePath, string data, float ratio = 0.42f, float baseHeight = 0)
        {
            var inserted = InsertPicture(imagePath, data, "ecdict", ratio, baseHeight);
            var busin = inserted ? 1 : 2;
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.InsertEnglish, busin);
            return inserted;
        }

        /// <summary>
        /// 插入字母
        /// </summary>
        public static bool InsertLetter(string imagePath, string data, float ratio = 0.42f, float baseHeight = 0)
        {
            var inserted = InsertPicture(imagePath, data, "letter", ratio, baseHeight);
            var busin = inserted ? 1 : 2;
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.InsertLetter, busin);
            return inserted;
        }

        /// <summary>
        /// 插入古诗词
        /// </summary>
        public static bool InsertPoetry(string imagePath, string data, float ratio = 0.42f, float baseHeight = 0)
        {
            var inserted = InsertPicture(imagePath, data, "poetry", ratio, baseHeight);
            var busin = inserted ? 1 : 2;
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.InsertPoetry, busin);
            return inserted;
        }

        /// <summary>
        ///插入物理试验 平抛运动
        /// </summary>
        public static bool InsertPhysicsFlatThrow(string imagePath, string data, float ratio = 0.42f, float baseHeight = 0)
        {
            var inserted = InsertPicture(imagePath, data, "PhysicsFlatThrow", ratio);
            var busin = inserted ? 1 : 2;
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.InsertPhysicsFlatThrow, "PhysicsFlatThrow", busin);
            return inserted;
        }

        /// <summary>
        ///插入物理试验 抛物线3D
        /// </summary>
        public static bool InsertPhysicsLine(string imagePath, string data, float ratio = 0.42f, float baseHeight = 0)
        {
            var inserted = InsertPicture(imagePath, data, "PhysicsLine", ratio);
            var busin = inserted ? 1 : 2;
            // Reported under the same operation type as the flat-throw insert, told apart only by
            // the label string.
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.InsertPhysicsFlatThrow, "PhysicsLine", busin);
            return inserted;
        }

        /// <summary>
        /// 插入数学
        /// </summary>
        public static bool InsertMath(string imagePath, string data, float ratio = 0.42f, float baseHeight = 0)
        {
            var inserted = InsertPicture(imagePath, data, "math", ratio);
            var busin = inserted ? 1 : 2;
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.InsertMath, busin);
            return inserted;
        }

        /// <summary>
        /// 插入化学
        /// </summary>
        public static bool InsertChemist(string imagePath, string data, float ratio = 0.42f, float baseHeight = 0)
        {
            // Passes a base height of 0 explicitly whatever the caller gave.
            var inserted = InsertPicture(imagePath, data, "Chemist", ratio, 0f);
            var busin = inserted ? 1 : 2;
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.InsertChemist, busin);
            return inserted;
        }

        /// <summary>
        /// 插入控件图片
        /// </summary>
        public static bool InsertOlePicture(string imagePath, string data, string type)
        {
            try
            {
                // A missing file returns false without logging, unlike InsertPicture.
                if (!System.IO.File.Exists(imagePath)) return false;

                var bitmap = new Bitmap(imagePath);
                // Uses the fixed 0.42 scale with no slide-size adaptation, e.g. a 1000x500 bitmap
                // becomes 420x210 points.
                var imgHeight = bitmap.Height * 0.42f;
                var imgWidth = bitmap.Width * 0.42f;

                var silde = RgApp.GetInstance().GetSelectedSilde();
                // Centres on the layout unless editing, e.g. layout width 960 and image width 420
                // give X = 270.
                var X = Editing ? EditShapeLeft : (silde.CustomLayout.Width - imgWidth) / 2;
                var Y = Editing ? EditShapeTop : (silde.CustomLayout.Height - imgHeight) / 2;
                // Creates a Forms.Image.1 ActiveX image control rather than an ordinary picture
                // shape.
                var shape = silde.Shapes.AddOLEObject(
                    X, Y,
                    imgWidth, imgHeight,
                    "Forms.Image.1", "", MsoTriState.msoFalse,
                    "", 0,
                    "", MsoTriState.msoFalse);
                // The OLE object is fetched dynamically and cast to the Forms Image type to set
                // its properties.
                dynamic target = shape.OLEFormat.Object;
                shape.Name = "classtool-" + type;
                var img = (msw.Image)(target);
                img.BackColor = System.Drawing.Color.Transparent.ToArgb();
                img.BackStyle = msw.fmBackStyle.fmBackStyleTransparent;
                img.BorderStyle = msw.fmBorderStyle.fmBorderStyleNone;
                img.Enabled = false;
                img.PictureSizeMode = msw.fmPictureSizeMode.fmPictureSizeModeStretch;
                shape.LockAspectRatio = MsoTriState.msoTrue;
                // The picture reaches the control by turning the bitmap into an icon handle,
                // wrapping it as a cursor, then converting that to an IPicture through
                // ImageConverter2.
                var cursor = new Cursor(bitmap.GetHicon());
                img.Picture = (stdole.StdPicture)ImageConverter2.CursorToIpicture(cursor);
                // Disposed only after the icon handle has been taken from it.
                bitmap.Dispose();
                shape.Tags.Add("data", data);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception yields false without logging.
                return false;
            }
            finally
            {
                Editing = false;
            }
        }

        /// <summary>
        /// 插入图片
        /// </summary>
        public static bool InsertPicture(string imagePath, string data, string type, float ratio = 0.42f, float baseHeight = 0)
        {
            try
            {
                if (!System.IO.File.Exists(imagePath))
                {
                    LogUtil.WriteError("InsertPicture imagePath Not Exists");
                    return false;
                }

                var silde = RgApp.GetInstance().GetSelectedSilde();
                if (silde == null)
                {
                    // With no selected slide, a new slide is added at index 1 of the active
                    // presentation, and only a second null aborts the insert.
                    silde = RgApp.GetInstance().AddSlide(1, Globals.ThisAddIn.Application.ActivePresentation);
                    if (silde == null)
                    {
                        LogUtil.WriteError("InsertPicture Error: Slide Is Null");
                        return false;
                    }
                }

                // The default 0.42 works as a marker: it is replaced by layout height divided by
                // 1080, so a layout 540 high gives ratio 0.5 and a 1920x1080 bitmap becomes
                // 960x540. Any other ratio is used as given.
                if (ratio == 0.42f)
                {
                    ratio = silde.CustomLayout.Height / 1080f;//默认给0.42f 根据当前ppt格式去适应
                }
                Random r = new Random();

                var bitmap = new Bitmap(imagePath);
                // Original pixel height, later stored in the baseheight tag.
                var scaleHeight = bitmap.Height;

                var imgHeight = bitmap.Height * ratio;
                var imgWidth = bitmap.Width * ratio;
                var shapeHeight = imgHeight;
                float scaleWidth = bitmap.Width;


                var X = silde.CustomLayout.Width / 2;
                var Y = silde.CustomLayout.Height / 2;
                // Jitters the centre by about ±5% so repeated inserts don't land exactly on top of
                // each other, e.g. centre X 480 becomes a value in [456, 504), the upper bound
                // being exclusive.
                X = r.Next((int)(X * 0.95f), (int)(X * 1.05f));
                Y = r.Next((int)(Y * 0.95f), (int)(Y * 1.05f));
                // Top-left is the jittered centre minus half the scaled size, unless editing.
                var left = Editing ? EditShapeLeft : X - imgWidth / 2;
                var top = Editing ? EditShapeTop : Y - imgHeight / 2;

                // Only the pixel size is needed from the bitmap; AddPicture reads the image again
                // from its path.
                bitmap.Dispose();
                // LinkToFile false and SaveWithDocument true embed the image in the presentation.
                var shape = silde.Shapes.AddPicture(imagePath, MsoTriState.msoFalse, MsoTriState.msoTrue, left, top, imgWidth, imgHeight);



                shape.Name = "classtool-" + type;
                // Aspect ratio is locked first, then size and position are reassigned explicitly.
                shape.LockAspectRatio = MsoTriState.msoTrue;
                shape.Height = shapeHeight;
                shape.Width = imgWidth;
                shape.Visible = MsoTriState.msoTrue;
                shape.Tags.Add("data", data);
                // Original pixel dimensions are kept in tags so later code, such as
                // AdjustPoetryPostionAndSize, can recompute the fit.
                shape.Tags.Add("baseheight", scaleHeight.ToString());
                shape.Tags.Add("BitmapWidthHeight", $"{scaleWidth},{scaleHeight}");
                shape.Left = left;
                shape.Top = top;
                // Changes only shapes whose name contains "poetry"; other types return unchanged.
                AdjustPoetryPostionAndSize(shape);
                shape.ZOrder(MsoZOrderCmd.msoBringToFront);
                try
                {
                    // Selection failures are logged but don't make the insert fail.
                    silde.Application.Activate();
                    silde.Select();
                    shape.Select(MsoTriState.msoTrue);
                }
                catch (Exception ex)
                {
                    LogUtil.WriteError("InsertPicture SelectShape Error", ex);
                }
                //WPS 强制显示ClassTooltab
                if (Constants.IsMicrosoftOpenPPT != true)
                {
                    // For about one second, every ~15 ms, a background task marshals
                    // ActivateTab("RgMateTab") to the WPF dispatcher so the tab keeps being
                    // reactivated.
                    Task.Run(() =>
                    {
                        DateTime dt = DateTime.Now;

                        while (true)
                        {
                            if ((DateTime.Now - dt).TotalMilliseconds > 1000)
                            {
                                break;
                            }
                            Thread.Sleep(15);
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                Globals.Ribbons.MateRibbon.RibbonUI.ActivateTab("RgMateTab");
                            });
                        }
                    });
                }
                // Returns without waiting for the tab-activation task.
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.WriteError("InsertPicture Error", ex);
                return false;
            }
            finally
            {
                // Runs on success, failure and early return alike, so edit placement applies to
                // one insert only.
                Editing = false;
            }
        }

        /// <summary>
        /// 古诗词宽度适配问题
        /// </summary>
        /// <param name="shape"></param>
        public static void AdjustPoetryPostionAndSize(ms2003.Shape shape)
        {
            try
            {
                // Skips shapes that aren't poetry or lack the pixel-size tag.
                if (!shape.Name.Contains("poetry") || string.IsNullOrEmpty(shape.Tags["BitmapWidthHeight"])) return;
                if (Constants.IsMicrosoftOpenPPT != true)
                {
                    // Outside Microsoft PowerPoint, the lock is released so width and height can
                    // be set independently; it is locked again at the end.
                    shape.LockAspectRatio = MsoTriState.msoFalse;
                }
                //计算当前图片比宽高度
                var sizeArray = shape.Tags["BitmapWidthHeight"].Split(',');
                var bitmap_width = (float)Convert.ToDecimal(sizeArray[0]);
                var bitmap_height = (float)Convert.ToDecimal(sizeArray[1]);

                var fullSlide = shape.Parent as ms2003.Slide;
                var full_width = fullSlide.CustomLayout.Width;
                var full_height = fullSlide.CustomLayout.Height;
                var left = shape.Left;
                var top = shape.Top;
                var width = shape.Width;
                var length = shape.Height;
                var s_full = full_width / full_height;
                //适配问题
                if ((bitmap_width / bitmap_height) >= s_full)
                {
                    length = full_height;
                    float tmp = bitmap_height / length;
                    width = bitmap_width / tmp;
                }
                else
                {
                    width = full_width;
                    float tmp = bitmap_width / width;
                    length = bitmap_height / tmp;
                }
                // Negative offsets centre the overflow so it is cropped equally on both sides; in
                // the example, left = -(1080-960)/2 = -60 and top = 0.
                left = -(width - full_width) / 2;
                top = -(length - full_height) / 2;
                shape.Top = top;
                shape.Left = left;
                shape.Width = width;
                shape.Height = length;
                shape.LockAspectRatio = MsoTriState.msoCTrue;
            }
            catch (Exception ex)
            {
                // Errors are logged and the shape keeps whatever size and position had already
                // been applied.
                LogUtil.WriteError("AdjustPoetryPostionAndSize Error: " + ex.GetBaseException()?.ToString());
            }

        }

        /// <summary>
        /// 删除课件内，classtool控件插入以后的图片动效
        /// </summary>
        public static bool DeleteClasstoolAnimate(ms2003.Slide slide)
        {
            try
            {
                // An empty main sequence returns false at once.
                if (slide.TimeLine.MainSequence.Count <= 0)
                {
                    return false;
                }

                var haveClasstoolAnimation = false;
                // A snapshot list is iterated so that deleting effects doesn't disturb enumeration
                // of the live sequence.
                foreach (ms2003.Effect effect in slide.TimeLine.MainSequence.Cast<ms2003.Effect>().ToList())
                {
                    // Matched by display name containing "classtool", the prefix used for shape
                    // names in this class.
                    if (effect.DisplayName.Contains("classtool"))
                    {
                        effect.Delete();
                        haveClasstoolAnimation = true;
                    }
                }

                // True when at least one effect was deleted.
                return haveClasstoolAnimation;
            }
            catch (Exception ex)
            {
                LogUtil.WriteError("DeleteClasstoolAnimate Error: " + ex.GetBaseException()?.ToString());
                // An error also returns false, so callers can't tell it apart from a slide with
                // nothing to delete.
                return false;
            }
        }
    }
}
