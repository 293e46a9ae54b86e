/*
 * Turns pages and pen input into whiteboard content: it renders slide pages onto the off-screen
 * thumbCanvas to produce thumbnails, and converts collected ink strokes into page shapes. The
 * thumbnail methods share the isCreatingThumb flag and thumbCanvas, and each clears thumbCanvas
 * and resets the flag in a finally block so the next render starts empty. CreateThumb and
 * CreateThumbNow queue their work on the dispatcher and report the uploaded path through a
 * PageEventMsg. CreateAltimeterThumb runs synchronously and returns a saved path. The stroke
 * handlers remove the raw InkCanvas stroke, build a typed shape through AddShape and record it for
 * undo; the stylus-stop and move handlers keep a live Path preview of a recognised shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using RG.WPF.Toolkit.Base;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.MateFiles;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.MateFiles.Shapes;
using System.IO;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Size = System.Windows.Size;
using Image = Com.Zenvelin.MateFiles.Shapes.Image;
using Shape = Com.Zenvelin.MateFiles.Shapes.Shape;
using Path = System.Windows.Shapes.Path;
using EventCore;
using System.Windows.Media;
using Com.Zenvelin.Internal.Event;
using Geometry = System.Windows.Media.Geometry;
using Point = System.Windows.Point;

namespace Com.Zenvelin.WhiteBoard
{
    public partial class WhiteBoardCanvas:IPageCanvas,System.Windows.Markup.IComponentConnector
    {
        #region 公共方法

        /// <summary>
        /// 创建text
        /// </summary>
        /// <param name="szText"></param>
        /// <returns></returns>
        private Com.Zenvelin.MateFiles.Texts.Text CreateText(string szText)
        {
            // Builds the text atom; only text of 20 or more characters gets an explicit
            // ActualWidth, and shorter text keeps the width that Text itself computes.
            Com.Zenvelin.MateFiles.Texts.Text text = new MateFiles.Texts.Text() { StrText = szText, Owner = this };
            if (szText.Length >= 20)
            {
                // Length is measured in GB2312 bytes, where Chinese characters take two bytes and
                // ASCII takes one. So 40 bytes is about 20 Chinese or 40 Latin characters, which
                // is roughly one line.
                Encoding uTF8_NOBOM = Encoding.GetEncoding("GB2312");
                byte[] byts = uTF8_NOBOM.GetBytes(szText);
                if (byts.Length > 40)
                {
                    // The first 40 bytes are decoded back to a string and trimmed, and the width
                    // of that string is used as the box width. For example, 30 Chinese characters
                    // give 60 bytes, the first 20 characters are measured, and the box wraps at
                    // that width plus 2 pixels of slack.
                    string szCurrentLine = Encoding.GetEncoding("GB2312").GetString(byts, 0, 40).Trim();
                    text.ActualWidth = ControlsTool.GetStringWidth(szCurrentLine, text.FontAttr.Font_size, text.FontAttr.Font_family) + 2;
                }
            }
            return text;
        }

        /// <summary>
        /// 保存图片
        /// </summary>
        /// <param name="img"></param>
        /// <param name="fileName"></param>       
        public void SaveImage(System.Windows.Media.Imaging.BitmapSource img, string fileName, string locbackFile)
        {
            // The format is picked only from fileName's extension, while the bytes are written to
            // locbackFile. The position of the extension in lstImgExt is cast straight to the
            // ImageFormat enum, so the list order must match the enum order.
            Zenvelin.Utils.ControlsTool.ImageFormat format = default(Zenvelin.Utils.ControlsTool.ImageFormat);
            List<string> lstImgExt = new List<string>() { ".jpg", ".bmp", ".png", ".gif", ".tif" };
            // The extension is lowercased before the lookup, so "a.PNG" matches ".png" at index 2.
            // An extension that is not in the list gives -1, and format keeps its default value.
            int nIndex = lstImgExt.IndexOf(System.IO.Path.GetExtension(fileName).ToLower());
            if (nIndex > -1)
            {
                format = (Zenvelin.Utils.ControlsTool.ImageFormat)nIndex;
            }
            // The target folder is created first so the save does not fail on a missing directory.
            FileUtil.CreateDirectory(System.IO.Path.GetDirectoryName(locbackFile));
            ImageUtil.SaveImage(img, locbackFile, format);
        }

        /// <summary>
        /// 创建缩略图
        /// </summary>
        /// <param name="page"></param>
        private void CreateThumb(SlidePage page)
        {
            // Returns quietly when the application is shutting down, when thumbnails are switched
            // off, or when the page is null or no longer in CurFile, so a removed page is never
            // rendered.
            if (System.Windows.Application.Current == null) return;
            if (NeedUpdateThums == false || page == null) return;
            int inxindex = CurFile.SlidePages.IndexOf(page);
            if (inxindex < 0) return;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Matrix is a struct, so m is a copy of the page's live view transform. Both the
                // success path and the finally block put it back after the page has been borrowed
                // for rendering.
                Matrix m = page.PagePara.Matrix;
                try
                {
                    // The page is temporarily parented to thumbCanvas and given a fit-to-content
                    // matrix. The canvas is then laid out at 1920x1080 so the capture reflects the
                    // new transform and not the on-screen one.
                    page.Parent = thumbCanvas;
                    page.PagePara.Matrix = GetMostBigMatrix(page);
                    page.Render(true);
                    thumbCanvas.Measure(new System.Windows.Size(1920.0, 1080.0));
                    thumbCanvas.Arrange(new Rect(0, 0, 1920.0, 1080.0));
                    thumbCanvas.UpdateLayout();
                    // Captures a 640x360 image, a third of the layout size in each direction, as
                    // an in-memory stream for upload.
                    MemoryStream img = ControlsTool.GetImageMsFromControl(thumbCanvas, 640.0, 360.0);
                    if (img == null)
                    {
                        log.Error("ControlsTool.GetImageMsFromControl is null");
                        return;
                    }
                    // 上传
                    string spath = CloudHelper.Instances().SaveSliderThumbWithMemoryStream(img, page);
                    page.SnapThumbsFilePath = spath;
                    page.PagePara.Matrix = m;
                    page.Parent = null;
                    // The message id 107 is used as-is. PageIndex is the index captured before the
                    // dispatch, so it can be stale if pages were reordered in between.
                    PageEventMsg pageeventmsg = new PageEventMsg(107L, page, this) { PageIndex = inxindex };
                    pageeventmsg.UpFiles.Add(page.Id, page.SnapThumbsFilePath);
                    EventBus.GetInstance().AsycTriggerId(pageeventmsg);
                    log.Info(string.Format("page.Id is {0} and page Ver is {1} and path is {2}", page.Id, page.PageVer, spath));
                    // PageVer is increased only when it is already non-zero, so a page at version
                    // 0 stays at 0.
                    if (page.PageVer != 0)
                        page.PageVer++;
                }
                catch (Exception ex)
                {
                    log.Error("CreateThumb", ex);
                }
                finally
                {
                    // Runs even after the early return on a null image or an exception, so the
                    // page never stays attached to thumbCanvas or keeps the thumbnail matrix.
                    page.PagePara.Matrix = m;
                    page.Parent = null;
                }
            }));
        }
        /// <summary>
        /// Returns a transform that fits all atoms of the page into this canvas's size and centres
        /// them on (960,540). An empty or null page gets the identity.
        /// </summary>
        public Matrix GetMostBigMatrix(SlidePage page)
        {
            if (page == null)
                return Matrix.Identity;
            if (page.Atoms.Count == 0)
                return Matrix.Identity;
            // UpdateMostBound refreshes AtomMostLeft/Right/Top/Bottom, which are read just below,
            // so it must run first.
            page.UpdateMostBound();
            double w = page.AtomMostRight - page.AtomMostLeft;
            double h = page.AtomMostBottom - page.AtomMostTop;
            double cx = (page.AtomMostRight + page.AtomMostLeft) / 2;
            double cy = (page.AtomMostBottom + page.AtomMostTop) / 2;
            // The scale is the smaller of the two fit ratios. For example, atoms spanning
            // 100..2100 by 0..1000 on a 1920x1080 canvas give min(0.96, 1.08) = 0.96. With a
            // positive canvas size, a zero width or height divides to infinity, so that axis drops
            // out of the minimum.
            double s1 = Math.Min(this.ActualWidth / w, this.ActualHeight / h);
            // Shrinks the scale slightly so the content edges are not clipped. The scale is then
            // clamped to [0.01, 1.0], so content is never enlarged: a tiny drawing stays at 1.0,
            // and if both extents are zero the result is also 1.0.
            s1 -= 0.001;
            s1 = s1 < 0.01 ? 0.01 : s1;
            s1 = s1 > 1.0 ? 1.0 : s1;
            Matrix matrix = Matrix.Identity;
            System.Windows.Point targetCp = new System.Windows.Point(960.0, 540.0);
            // This vector moves the content centre onto the 1920x1080 centre. In the example above
            // the centre (1100,500) gives (140,-40), so the content is translated by (-140,40).
            System.Windows.Vector chaVector = new System.Windows.Point(cx, cy) - targetCp;
            // In altimeter mode the content keeps its position, and only the scale about (960,540)
            // is applied.
            if (!IsAltimeter)
                matrix.Translate(-chaVector.X, -chaVector.Y);
            matrix.ScaleAt(s1, s1, 960.0, 540.0);
            return matrix;
        }

        public void CreateThumbNow(SlidePage page, bool isFirst = false, Dictionary<string, string> file = null)
        {
            // Skips the call while a thumbnail is being rendered. The flag is set only inside the
            // dispatched action, so it guards against overlap with work that is already running.
            if (isCreatingThumb)
            {
                log.Info("CreateThumbNow : isCreatingThumb");
                return;
            }
            if (System.Windows.Application.Current == null) return;
            if (NeedUpdateThums == false || page == null)
            {
                log.Info("无需生成缩略图");
                return;
            }
            int inxindex = CurFile.SlidePages.IndexOf(page);
            if (inxindex < 0) return;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    isCreatingThumb = true;
                    // Renders a clone, so inserting the substitute images below never changes the
                    // real page.
                    Com.Zenvelin.MateFiles.Pages.SlidePage tempPage = page.CloneUsedByCreatThumb();
                    //遍历当前页每一笔手写笔画
                    foreach (Com.Zenvelin.MateFiles.Pages.IAtom atom in page.Atoms)
                    {
                        // Class-tool sync shapes are replaced in the clone by a static Image of
                        // their content. Shapes with a NaN location are left out because they have
                        // no place to draw.
                        var temp = atom.Shape as Com.Zenvelin.WhiteBoard.Tools.ClassTools.ClassToolSyncShape;
                        if (temp != null && !double.IsNaN(temp.Location.X) && !double.IsNaN(temp.Location.Y))
                        {
                            Com.Zenvelin.MateFiles.Shapes.Image subjectImage = null;
                            bool isFlag = false;
                            // tempSubjectThumbDic caches one image per atom id, together with the
                            // shape's ToString() text. A cached image is reused only while that
                            // text is unchanged; otherwise the entry is dropped and a new
                            // thumbnail is made below.
                            if (tempSubjectThumbDic.ContainsKey(atom.Id))
                            {
                                var tu = tempSubjectThumbDic[atom.Id];
                                if (temp.ToString() == tu.Json)
                                {
                                    subjectImage = tu.Image;
                                    isFlag = true;
                                }
                                else
                                {
                                    tempSubjectThumbDic.Remove(atom.Id);
                                }
                            }
                            else
                            {
                                // For an atom with no cache entry, tempSubjectInfoDic maps atom
                                // ids to Info strings. Another atom with the same Info that
                                // already has a cached image lends a clone of that image, so
                                // identical content is not generated twice.
                                if (temp.Info == null) continue;
                                var subjectCode = temp.Info.ToString();
                                var keyGuid =
                                    (tempSubjectInfoDic.Where(q => q.Value == subjectCode).Select(q => q.Key)).FirstOrDefault();
                                if (keyGuid != null && tempSubjectThumbDic.ContainsKey(keyGuid))
                                {
                                    tempSubjectThumbDic.Add(atom.Id, new SubjectToolTempThumbClass() { Image = tempSubjectThumbDic[keyGuid].Image.Clone() as Image, Json = temp.ToString() });
                                    subjectImage = tempSubjectThumbDic[atom.Id].Image;
                                    isFlag = true;
                                }
                                else
                                {
                                    // No image to share: the Info string is remembered so later
                                    // atoms with the same content can reuse this atom's image once
                                    // it is cached.
                                    tempSubjectInfoDic[atom.Id] = temp.Info.ToString();
                                }
                            }
                            if (subjectImage == null || !isFlag)
                            {
                                // Generates the thumbnail file from the atom itself. A null or
                                // missing path makes File.Exists return false, and the atom is
                                // then skipped and stays absent from the thumbnail.
                                var thumbPath = ((atom as ClassToolBase)?.CreateThumbnail());
                                if (!File.Exists(thumbPath)) continue;
                                subjectImage = CreateImage(thumbPath, -1, -1, false);
                            }
                            if (subjectImage != null)
                            {

                                // Only newly generated images are cached here. Reused or cloned
                                // images already have their entry.
                                if (!isFlag)
                                {
                                    tempSubjectThumbDic.Add(atom.Id, new SubjectToolTempThumbClass() { Image = subjectImage, Json = temp.ToString() });
                                }
                                // The image copies the atom's placement and the sync shape's size
                                // so it covers the same area. It is inserted at the original
                                // atom's index to keep its stacking order.
                                subjectImage.Location = atom.Location;
                                subjectImage.Rotate = atom.Rotate;
                                subjectImage.ScaleMatrix = atom.ScaleMatrix;
                                subjectImage.Width = temp.Width;
                                subjectImage.Height = temp.Height;
                                subjectImage.Dirty = false;
                                int index = page.IndexOf(atom);
                                Atom newAtom = new Atom() { Shape = subjectImage };
                                tempPage.InsertShape(newAtom, index);
                            }
                        }
                    }
                    tempPage.BgColor = page.BgColor;
                    // The clone is fitted with the same content-fitting matrix as CreateThumb, but
                    // laid out at 960x540 and captured at 320x180.
                    tempPage.PagePara.Matrix = GetMostBigMatrix(tempPage);
                    tempPage.Render(true);
                    tempPage.Parent = thumbCanvas;
                    thumbCanvas.Measure(new System.Windows.Size(960.0, 540.0));
                    thumbCanvas.Arrange(new Rect(0, 0, 960.0, 540.0));
                    thumbCanvas.UpdateLayout();
                    // When the main window is hidden the method returns before capturing. The
                    // finally block still clears thumbCanvas and the flag.
                    if (System.Windows.Window.GetWindow(this) != null)
                    {
                        if (System.Windows.Window.GetWindow(this).Visibility == System.Windows.Visibility.Hidden)
                        {
                            log.Info("主窗体隐藏了，不生成缩略图了");
                            return;
                        }
                    }
                    MemoryStream img = ControlsTool.GetImageMsFromControl(thumbCanvas, 320.0, 180.0);
                    if (img == null)
                    {
                        log.Error("ControlsTool.GetImageMsFromControl is null");
                        return;
                    }
                    // 上传
                    string spath = CloudHelper.Instances().SaveSliderThumbWithMemoryStream(img, tempPage);
                    // Uploading a thumbnail marks the slide as unchanged. Both the real page and
                    // the clone record the uploaded path.
                    isSlideChanged = false;
                    page.SnapThumbsFilePath = spath;
                    tempPage.SnapThumbsFilePath = spath;
                    thumbCanvas.Children.Clear();
                    PageEventMsg pageeventmsg = new PageEventMsg(107L, page, this) { PageIndex = inxindex };
                    // When a caller supplies a dictionary, this page's path is added to it and the
                    // whole dictionary is sent as UpFiles. Dictionary.Add throws if the page id is
                    // already a key, and the catch block only logs it.
                    if (file != null)
                    {
                        file.Add(page.Id, spath);
                        pageeventmsg.UpFiles = file;
                        EventBus.GetInstance().AsycTriggerId(pageeventmsg);
                        if (page.PageVer != 0)
                        {
                            page.PageVer += 10;
                        }
                        foreach (string s in file.Values.ToList())
                        {
                            log.Info("更改背景色上传的图片 : " + s);
                        }
                        return;
                    }
                    // Without a dictionary, the event is sent only when PageVer is below 10 and
                    // this is not the first render. For example, PageVer 3 sends the event and
                    // becomes 13, so later calls stay silent. PageVer 0 stays 0 and sends the
                    // event every time.
                    if (page.PageVer < 10 && !isFirst)
                    {
                        pageeventmsg.UpFiles.Add(page.Id, spath);
                        EventBus.GetInstance().AsycTriggerId(pageeventmsg);
                        if (page.PageVer != 0)
                        {
                            page.PageVer += 10;
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("CreateThumbNow", ex);
                }
                finally
                {
                    isCreatingThumb = false;
                    thumbCanvas.Children.Clear();
                    // Each render creates large bitmaps and a full page clone, so a collection is
                    // forced once the render is finished.
                    GC.Collect();
                }
            }));
        }

        /// <summary>
        /// 生成测高仪缩列图，跟CreateThumbNow的分开放，相互不冲突就好
        /// </summary>
        /// <param name="page"></param>
        public string CreateAltimeterThumb(SlidePage page, System.Windows.Controls.Image orginalImg = null, string savePath = "", bool isPhto = false)
        {
            // Returns "" on every failure path, so callers treat an empty string as meaning no
            // thumbnail.
            if (System.Windows.Application.Current == null)
            {
                log.Debug("主线程消失了，应该是注销");
                return "";
            }
            if (page == null)
            {
                log.Debug("page为null");
                return "";
            }
            int inxindex = CurFile.SlidePages.IndexOf(page);
            if (inxindex < 0) return "";
            // Unlike CreateThumbNow this call is synchronous, because the saved path is the return
            // value. The caller waits until the dispatcher has run the render.
            return Application.Current.Dispatcher.Invoke(new Func<string>(() =>
            {
                try
                {
                    isCreatingThumb = true;
                    Com.Zenvelin.MateFiles.Pages.SlidePage tempPage = page.CloneUsedByCreatThumb();
                    tempPage.BgColor = page.BgColor;
                    // centerP is the on-screen centre of the source image in this canvas's
                    // coordinates. It anchors the stroke rescaling below.
                    Rect newR = GetBounds(orginalImg, this);
                    System.Windows.Point centerP = new System.Windows.Point(newR.Left + newR.Width / 2, newR.Top + newR.Height / 2);
                    // 重新创建一张图
                    System.Windows.Controls.Image reimg = new System.Windows.Controls.Image();
                    // The copy reuses the third transform of the source image's group. The group
                    // must have at least three children, and the first is read as the
                    // ScaleTransform further down.
                    reimg.RenderTransform = (orginalImg.RenderTransform as TransformGroup).Children[2];
                    reimg.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                    if (isPhto == false)
                    {
                        reimg.Source = orginalImg.Source;
                    }
                    else
                    {
                        // For photos the source is reloaded from ShowcaseDirPath, using the second
                        // '_'-separated part of savePath's file name. For example, "a_b.jpg" loads
                        // "b.jpg".
                        string savename = System.IO.Path.GetFileName(savePath).Split(new char[] { '_' })[1];
                        string oldpath = System.IO.Path.Combine(Com.Zenvelin.Constant.Constants.ShowcaseDirPath, savename);
                        reimg.Source = ImageUtil.GetSource(oldpath);
                    }
                    reimg.Width = orginalImg.ActualWidth;
                    reimg.Height = orginalImg.ActualHeight;
                    // The copy is centred on the canvas at its unscaled size. ZIndex -1 places it
                    // under the page's strokes.
                    reimg.SetValue(System.Windows.Controls.Canvas.LeftProperty, this.ActualWidth / 2 - orginalImg.ActualWidth / 2);
                    reimg.SetValue(System.Windows.Controls.Canvas.TopProperty, this.ActualHeight / 2 - orginalImg.ActualHeight / 2);
                    reimg.SetValue(Panel.ZIndexProperty, -1);
                    thumbCanvas.Children.Add(reimg);
                    //计算偏移
                    System.Windows.Vector v = centerP - new System.Windows.Point(960.0, 540.0);
                    // 在测高仪缩略图中,坐标计算是根据160*270,crs里是按照1920*1080来计算
                    ScaleTransform numberScaleTransform = (orginalImg.RenderTransform as TransformGroup).Children[0] as ScaleTransform;
                    // Only top-level line strokes are changed (no ParentId and not a
                    // GeometryShape). Lines below 5 are widened to 5 so they stay visible after
                    // the reduction.
                    foreach (Com.Zenvelin.MateFiles.Pages.IAtom atom in tempPage.Atoms)
                    {
                        if (atom.Shape is Com.Zenvelin.MateFiles.Shapes.LineShape)
                        {
                            Com.Zenvelin.MateFiles.Shapes.LineShape newShape = atom.Shape as Com.Zenvelin.MateFiles.Shapes.LineShape;
                            if (string.IsNullOrEmpty(newShape.ParentId) && !(atom.Shape is GeometryShape))
                            {
                                if (newShape.AtomAttr.GetPen().Thickness < 5)
                                {
                                    newShape.AtomAttr.Line.Width = 5;
                                }
                                // Each stroke is scaled by the inverse of the image scale about
                                // centerP and shifted by -v, which maps screen strokes onto the
                                // centred, unscaled copy. For example, an image shown at 2x scales
                                // strokes by 0.5.
                                newShape.Scale(1 / numberScaleTransform.ScaleX, 1 / numberScaleTransform.ScaleY, centerP, new System.Windows.Point(), new System.Windows.Vector(-v.X, -v.Y), 0, true);
                                // The atom is marked dirty and its geometry rebuilt so the
                                // following Render uses the changed points.
                                atom.Dirty = true;
                                newShape.UpdateGeometry();

                            }
                        }
                    }

                    tempPage.Render(true);
                    tempPage.Parent = thumbCanvas;
                    // A transparent background keeps only the image and strokes in the capture.
                    thumbCanvas.Background = System.Windows.Media.Brushes.Transparent;
                    thumbCanvas.Measure(new System.Windows.Size(1920.0, 1080.0));
                    thumbCanvas.Arrange(new Rect(0, 0, 1920.0, 1080.0));
                    thumbCanvas.UpdateLayout();
                    if (System.Windows.Window.GetWindow(this) != null)
                    {
                        if (System.Windows.Window.GetWindow(this).Visibility == System.Windows.Visibility.Hidden)
                        {
                            log.Info("主窗体隐藏了，不生成缩略图了");
                            return "";
                        }
                    }
                    // The capture is cut to the copy's bounds in thumbCanvas, so the page outside
                    // the image is left out.
                    Rect rc = GetBounds(reimg, thumbCanvas);


                    MemoryStream img = ControlsTool.GetImageMsFromControl(thumbCanvas, rc);
                    if (img == null)
                    {
                        log.Error("ControlsTool.GetImageMsFromControl is null");
                        return "";
                    }
                    // GetReduceImage receives the stream, the copy's laid-out size and the target
                    // path, and its result is the path returned to the caller.
                    string finalpath = GetReduceImage(img, (int)reimg.ActualWidth, (int)reimg.ActualHeight, savePath);
                    thumbCanvas.Children.Clear();
                    return finalpath;



                }
                catch (Exception ex)
                {
                    log.Error("CreateAltimeterThumb", ex);
                    return "";
                }
                finally
                {
                    isCreatingThumb = false;
                    thumbCanvas.Children.Clear();
                    GC.Collect();
                }
            }));
        }

        #region Inkcontrol的StorkCollected重写
        /// <summary>
        /// 手写笔画画完
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InkControl_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            // The points are copied before the stroke is removed from the InkCanvas. The live ink
            // disappears and the page shape drawn from these points takes its place.
            StylusPointCollection points = new StylusPointCollection(e.Stroke.StylusPoints);
            inkControl.Strokes.Remove(e.Stroke);
            // While a PPT slide is changing page, outside altimeter mode, the stroke is dropped
            // and only the ignore event is reported.
            if (IsPPT && !IsAltimeter && isChangingPage)
            {
                GernerMethod.SendDotModel(DotOperaType.PPT_SLIDE_INKPEN_IGNORE);
            }
            else
            {
                GernerMethod.SendDotModel(DotOperaType.INKPEN_DERAW);
                AddShape(points);
            }
        }
        /// <summary>
        /// Builds one shape from the points according to InkConstants.PenType; any pen type not
        /// named gets the plain WritingShape. Colour and width come from the laser-pen attributes
        /// when inkControlName contains "SplitView", and from inkDA otherwise.
        /// </summary>
        private MateFiles.Pages.Atom AddShape(StylusPointCollection points, string inkControlName = "")
        {
            Shape shape = null;
            MateFiles.Pages.Atom newAtom = null;
            // Computed once per stroke and read only when inkControlName contains "SplitView". The
            // main canvas passes "", so it always uses inkDA.
            var laserPenDrawingAttributes = GetPenDrawingAttributes(inkControlName);
            if (InkConstants.PenType == Zenvelin.Internal.Ink.PenType.HardPenWritingPen)
            {
                shape = new HardPenWritingShape()
                {
                    StylusPoints = points,
                    LineColor = inkControlName.Contains("SplitView") ? laserPenDrawingAttributes.Color : inkDA.Color,
                    LineSize = inkControlName.Contains("SplitView") ? laserPenDrawingAttributes.Width : inkDA.Width,
                    IsFirstDraw = true
                };
                (shape as HardPenWritingShape).AtomAttr.Line = new MateFiles.Attributes.Line()
                {
                    Stroke = inkControlName.Contains("SplitView") ? laserPenDrawingAttributes.Color : inkDA.Color,
                    Width = inkControlName.Contains("SplitView") ? laserPenDrawingAttributes.Width : inkDA.Width
                };
                newAtom = new Atom() { Shape = shape as HardPenWritingShape };
            }
            else if (InkConstants.PenType == Zenvelin.Internal.Ink.PenType.HighLightPen)
            {
                Color shapeColor = inkControlName.Contains("SplitView") ? laserPenDrawingAttributes.Color : inkDA.Color;
                // Convert.ToInt32 rounds 153.6 to 154, which is taken off the colour's alpha to
                // make the highlight translucent. For example, alpha 255 becomes 101.
                int highLightPenTransparent = Convert.ToInt32(153.6);
                shapeColor.A -= (byte)highLightPenTransparent;
                shape = new HighLightPenWritingShape()
                {
                    StylusPoints = points,
                    LineColor = shapeColor,
                    LineSize = inkControlName.Contains("SplitView") ? laserPenDrawingAttributes.Width : inkDA.Width,
                    IsFirstDraw = false
                };
                (shape as HighLightPenWritingShape).AtomAttr.Line = new MateFiles.Attributes.Line()
                {
                    Stroke = shapeColor,
                    Width = inkControlName.Contains("SplitView") ? laserPenDrawingAttributes.Width : inkDA.Width
                };
                newAtom = new Atom() { Shape = shape as HighLightPenWritingShape };
            }
            else if (InkConstants.PenType == Zenvelin.Internal.Ink.PenType.BrushPen)
            {
                shape = new ChineseBrushPenWritingShape()
                {
                    StylusPoints = points,
                    LineColor = inkControlName.Contains("SplitView") ? laserPenDrawingAttributes.Color : inkDA.Color,
                    LineSize = inkControlName.Contains("SplitView") ? laserPenDrawingAttributes.Width : inkDA.Width
                };
                (shape as ChineseBrushPenWritingShape).AtomAttr.Line = new MateFiles.Attributes.Line()
                {
                    Stroke = inkControlName.Contains("SplitView") ? laserPenDrawingAttributes.Color : inkDA.Color,
                    Width = inkControlName.Contains("SplitView") ? laserPenDrawingAttributes.Width : inkDA.Width
                };
                newAtom = new Atom() { Shape = shape as ChineseBrushPenWritingShape };
            }
            else
            {
                // The plain pen resets every point's pressure to 0.5 first, so its width does not
                // vary with stylus pressure.
                Com.Zenvelin.Internal.InkOperation.RestStylusCollectionPressure(points, 0.5f);
                shape = new WritingShape()
                {
                    StylusPoints = points,
                    LineColor = inkControlName.Contains("SplitView") ? laserPenDrawingAttributes.Color : inkDA.Color,
                    LineSize = inkControlName.Contains("SplitView") ? laserPenDrawingAttributes.Width : inkDA.Width,
                    IsFirstDraw = false
                };

                (shape as WritingShape).AtomAttr.Line = new MateFiles.Attributes.Line()
                {
                    Stroke = inkControlName.Contains("SplitView") ? laserPenDrawingAttributes.Color : inkDA.Color,
                    Width = inkControlName.Contains("SplitView") ? laserPenDrawingAttributes.Width : inkDA.Width
                };

                newAtom = new Atom() { Shape = shape as WritingShape };
            }
            // The atom is added without its own undo entry. One add record is pushed right after,
            // so a single undo removes the whole stroke.
            AddIAtom(newAtom, false);
            UndoRedoObject uro = CreateUndoObject(newAtom, ActionType.add, false);
            PushNewUro2UndoList(uro);
            // ShapeIndex is set to the last position on the page, which assumes AddIAtom appended
            // the new atom.
            EventBus.GetInstance().AsycTriggerId(new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_ADDED, newAtom, this) { PageId = CurPage.Id, ShapeIndex = CurPage.ShapeCount - 1 });
            return newAtom;
        }

        /// <summary>
        /// Handles a stroke on one split-view ink control. The body matches
        /// InkControlSplitView1_StrokeCollected, so a change here usually belongs in both.
        /// </summary>
        private void InkControlSplitView2_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            StylusPointCollection points = new StylusPointCollection(e.Stroke.StylusPoints);
            Zenvelin.Internal.InkControl inkControl = sender as Zenvelin.Internal.InkControl;
            if (inkControl == null)
                return;
            inkControl.Strokes.Remove(e.Stroke);
            if (IsPPT && !IsAltimeter && isChangingPage)
            {
                GernerMethod.SendDotModel(DotOperaType.PPT_SLIDE_INKPEN_IGNORE);
            }
            else
            {
                GernerMethod.SendDotModel(DotOperaType.INKPEN_DERAW);
                // The control's origin in this canvas's coordinates becomes a translation.
                // Applying it with the stylus-tip flag moves the stroke into whiteboard
                // coordinates before clipping.
                Double x = inkControl.TranslatePoint(new System.Windows.Point(0, 0), this).X;
                Double y = inkControl.TranslatePoint(new System.Windows.Point(0, 0), this).Y;
                System.Windows.Media.Matrix matrix = new System.Windows.Media.Matrix();
                matrix.Translate(x, y);
                e.Stroke.Transform(matrix, true);
                // GetClipResult keeps only the parts of the stroke inside PenBound. A stroke that
                // leaves and re-enters the area produces several shapes, and one wholly outside
                // produces none.
                foreach (Stroke item in e.Stroke.GetClipResult(inkControl.PenBound))
                {
                    StylusPointCollection itemPoints = new StylusPointCollection(item.StylusPoints);
                    AddShape(itemPoints, inkControl.Name);
                }
                // A second event marks the stroke as a PPT or dual-screen drawing. The split
                // eraser is then reset for the control that received the pen-up.
                GernerMethod.SendDotModel(IsPPT ? DotOperaType.PPT_INKPEN_DERAW : DotOperaType.INKPEN_DERAW_DUAL_SCREEN);
                ResetSplitEraserByInkUp(inkControl.Name);
            }
        }

        /// <summary>
        /// Same steps as the SplitView2 handler: translate the stroke into canvas coordinates, clip
        /// it to the control's PenBound, and add each piece as a shape.
        /// </summary>
        private void InkControlSplitView1_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            StylusPointCollection points = new StylusPointCollection(e.Stroke.StylusPoints);

            Zenvelin.Internal.InkControl inkControl = sender as Zenvelin.Internal.InkControl;
            if (inkControl == null)
                return;
            inkControl.Strokes.Remove(e.Stroke);
            if (IsPPT && !IsAltimeter && isChangingPage)
            {
                GernerMethod.SendDotModel(DotOperaType.PPT_SLIDE_INKPEN_IGNORE);
            }
            else
            {
                GernerMethod.SendDotModel(DotOperaType.INKPEN_DERAW);

                var x = inkControl.TranslatePoint(new System.Windows.Point(0, 0), this).X;
                var y = inkControl.TranslatePoint(new System.Windows.Point(0, 0), this).Y;

                System.Windows.Media.Matrix matrix = new System.Windows.Media.Matrix();
                matrix.Translate(x, y);
                e.Stroke.Transform(matrix, true);
                foreach (Stroke item in e.Stroke.GetClipResult(inkControl.PenBound))
                {
                    StylusPointCollection itemPoints = new StylusPointCollection(item.StylusPoints);
                    AddShape(itemPoints, inkControl.Name);
                }
                GernerMethod.SendDotModel(IsPPT ? DotOperaType.PPT_INKPEN_DERAW : DotOperaType.INKPEN_DERAW_DUAL_SCREEN);
                ResetSplitEraserByInkUp(inkControl.Name);
            }
        }
        private void inkControl_OnStylusStop(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            // Any earlier preview reference is cleared first, so the move handler does nothing
            // unless this stroke is recognised.
            currentPath = null;
            // Setting Handled to false reports the stroke as not recognised. Strokes with fewer
            // than two points take this path.
            if (e.Stroke.StylusPoints.Count < 2)
            {
                e.Handled = false;
                return;
            }
            else
            {
                StylusPointCollection stylusPoints = e.Stroke.StylusPoints;
                // A stroke whose ends are less than 15 apart, with more than three points, is
                // checked as a possible dot.
                if (PointUtil.GetDistance(stylusPoints[0].ToPoint(), stylusPoints[stylusPoints.Count - 1].ToPoint()) < 15
                    && stylusPoints.Count > 3)
                {
                    System.Windows.Point src = stylusPoints[0].ToPoint();
                    bool hasUnCheckPoint = false;
                    // Points 1 to Count-3 are compared with the first point; for 5 points that is
                    // indexes 1 and 2. If none is more than 15 away, the stroke is treated as a
                    // dot and is not recognised.
                    for (int i = 1; i < stylusPoints.Count - 2; i++)
                    {
                        System.Windows.Point des = stylusPoints[i].ToPoint();
                        if (PointUtil.GetDistance(src, des) > 15)
                        {
                            hasUnCheckPoint = true;
                            break;
                        }
                    }
                    if (!hasUnCheckPoint)
                    {
                        e.Handled = false;
                        return;
                    }
                }
            }
            // A null result or the ShpEphemeral type counts as no shape. Only other types produce
            // a preview.
            recognizedShape = global::Zenvelin.Internal.Ink.Utils.ShapeRecogniser.Instance.Recognition(e.Stroke);
            if (recognizedShape == null || recognizedShape.Type == Zenvelin.Internal.Ink.ShapeType.ShpEphemeral)
            {
                e.Handled = false;
                return;
            }
            else
            {
                log.Info(string.Format("一笔画 识别成功:{0}", recognizedShape?.Type));
                e.Handled = true;
                // The preview Path uses the stroke's colour and width and the recognised geometry.
                // It is added to this canvas so the move handler can reshape it.
                currentPath = new Path()
                {
                    Stroke = new SolidColorBrush(e.Stroke.DrawingAttributes.Color),
                    StrokeThickness = e.Stroke.DrawingAttributes.Width,
                    Data = recognizedShape.Geometry
                };
                Children.Add(currentPath);
            }
        }

        private void inkControl_ShapeRecognizedMoveEvent(object sender, ShapeRecognizedEventArgs e)
        {
            // Moves apply only while both the recognised shape and its preview exist, which means
            // after a successful recognition.
            if (recognizedShape == null || currentPath == null)
            {
                return;
            }
            // The recognised shape computes new geometry from the move vector and the current
            // point. The preview swaps in that geometry so it follows the pen.
            Geometry geometry = recognizedShape.Move(e.MoveVector, e.CurrentPoint);
            currentPath.Data = geometry;
        }
        #endregion
        #endregion
    }
}
