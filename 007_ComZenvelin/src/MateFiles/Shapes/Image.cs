/*
 * An image placed on a whiteboard page is backed by a PNG or other file under the temp images
 * folder, whose name is stored as bakFile. ImageSource loads that file lazily and applies its
 * orientation angle. While downloading, or after a decode error, it returns a placeholder.
 * Cloning, updating geometry and disposing write the bitmap to or copy the source into the backup
 * path, so copies and saved pages can reload it. Download state flows from an image to the clones
 * listed in CloneImages when it finishes. OnRender draws either the picture or a centred download
 * icon inside the shape's scaled page transform.
 */
using Com.Zenvelin.Internal;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes.Multipoint;
using Com.Zenvelin.Utils;
using static Com.Zenvelin.Utils.ControlsTool;
using Com.Zenvelin.WhiteBoard.Enums;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// Only members marked JsonProperty are saved: url, bakFile and md5 here, plus any from the
    /// base class.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Image : Shape
    {

        public static Size PixelMaxSize = new Size(1920, 1080);
        public static Size DefaultMaxSize;
        //黑板演示时，插入当前页的两张图，是863*863，第一张图时1534*863的大小
        public static Size AddOneImgSize = new Size(1534, 863);
        public static Size AddTwoImgSize = new Size(863, 863);
        public static Size AddLessSixImgSize = new Size(625, 625);
        public static System.Drawing.SizeF DivSize = new System.Drawing.SizeF(0.05f, 0.05f);


        /// <summary>
        /// Shared placeholders loaded once by the static constructor; they stay null if that
        /// loading failed.
        /// </summary>
        private static BitmapImage downLoading;
        private static BitmapImage defaultThumbs;
        private static BitmapImage errorImage;//错误图片时显示的图片

        /// <summary>
        /// Public flag set by callers; it is not read by this class.
        /// </summary>
        public bool IsAppImage = false;  //是否是应用中的图片，由于没有文件名，而Shape保存时需要

        /// <summary>
        /// 是否是正在下载，不保存到json中，刚创建出来没有保存过，未使用心跳发送文件的就自动设置为不在下载
        /// </summary>
        private bool _isDownloading;
        /// <summary>
        /// Ids of atoms on the owner's current page that are copies of this image still waiting for
        /// its download to finish.
        /// </summary>
        private HashSet<string> _cloneImages;

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // 在学生端拷贝图片，不能存储拷贝出来的图片，必须清理，不会自动清理的
        public string ShapeID = string.Empty;

        /// <summary>
        /// Any failure is only logged; the affected placeholder fields stay null, and OnRender then
        /// draws nothing for a missing image.
        /// </summary>
        static Image()
        {
            try
            {
                DefaultMaxSize = new Size(478, 478);
                defaultThumbs = new BitmapImage(new Uri("pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/defaultThumbs.png", UriKind.RelativeOrAbsolute));
                downLoading = new BitmapImage(new Uri("pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/downLoading.png", UriKind.RelativeOrAbsolute));
                errorImage = new BitmapImage(new Uri("pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/errorImage.png", UriKind.RelativeOrAbsolute));
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
            }
        }

        public Image() : base()
        {
            // Default placement for a new image: 200 by 200 at (100,100) in page units.
            Location = new Point(100, 100);
            Width = 200;
            Height = 200;
        }

        public override ShapeType Name
        {
            get
            {
                return ShapeType.image;
            }
        }

        private string href;
        [JsonProperty("url")]
        public string Href
        {
            get { return href; }
            set
            {
                if (href != value)
                {
                    href = value;
                }
            }
        }

        private BitmapSource imageSource;
        public BitmapSource ImageSource
        {
            get
            {
                if (imageSource == null)
                {
                    // Placeholders come first and are not cached, so each read checks the download
                    // and error state again until a real bitmap is loaded.
                    if (IsDownLoading)
                    {
                        return downLoading;
                    }

                    // 格式错误的图片
                    if (IsErrorImage)
                    {
                        return errorImage;
                    }

                    // The backup path is tried first, then temp/images/ShapeID.png. GetBakFilePath
                    // may return null, which File.Exists treats as missing.
                    string fullFile = GetBakFilePath();
                    if (!File.Exists(fullFile) && !String.IsNullOrEmpty(this.ShapeID))
                    {
                        fullFile = Path.Combine(FileConstants.TempFolder, "images", this.ShapeID + ".png");
                    }
                    if (File.Exists(fullFile))
                    {
                        try
                        {
                            // The orientation angle is normalized and divided into quarter turns:
                            // 270 or -90 both give (270) / 90 = 3, that is Rotate270, while 45
                            // truncates to 0.
                            double rotate = ImageUtil.GetImageOriAngle(fullFile);

                            // CacheOption OnLoad reads the whole file during EndInit, so the file
                            // is not held open afterwards and can later be overwritten or deleted.
                            imageSource = new BitmapImage();
                            ((BitmapImage)imageSource).BeginInit();
                            ((BitmapImage)imageSource).CacheOption = BitmapCacheOption.OnLoad;
                            ((BitmapImage)imageSource).UriSource = new Uri(fullFile);
                            ((BitmapImage)imageSource).Rotation = (Rotation)(int)(((rotate + 360) % 360) / 90);
                            ((BitmapImage)imageSource).EndInit();
                        }
                        catch (Exception e)
                        {
                            log.Error("ImageSource", e);
                            // A file that fails to decode is deleted, so later reads find no file
                            // and return null rather than retrying.
                            imageSource = null;
                            FileUtil.DeleteFile(fullFile, false);
                        }
                    }
                }

                return imageSource;
            }

            set
            {
                imageSource = value;
            }
        }
        /// <summary>
        /// Always reports that the aspect ratio is kept and that the image cannot be resized.
        /// </summary>
        public override bool KeepScale
        {
            get
            {
                return true;
            }
        }

        public override bool Resizable
        {
            get
            {
                return false;
            }
        }

        public override MenuType MenuType
        {
            get
            {
                // Offers copy, view copy, undo and redo, layer ordering and grouping.
                return MenuType.menuType_whiteBoardCopyPaste | MenuType.menuType_whiteBoardViewCopy | MenuType.menuType_whiteBoardRevert | MenuType.menuType_whiteBoardForward | MenuType.menuType_whiteBoardUp | MenuType.menuType_whiteBoardLayerTop | MenuType.menuType_whiteBoardDown | MenuType.menuType_whiteBoardGroup;
            }
        }

        private string bakFile;
        //用于保存图片到需要的路径用
        [JsonProperty("bakFile")]
        public string BakFile
        {
            get
            {
                if (string.IsNullOrEmpty(bakFile))
                {
                    // A name made from this object's hash code is generated on first read and then
                    // kept and serialized, so the same image keeps finding the same backup file.
                    bakFile = GetHashCode() + ".png";
                }
                return bakFile;
            }
            set
            {
                if (bakFile != value)
                {
                    bakFile = value;
                }
            }
        }

        public bool IsDownLoading
        {
            get
            {
                return _isDownloading;
            }
            set
            {
                if (_isDownloading != value)
                {
                    // Only the change to false does extra work. Each clone's own setter passes the
                    // change on to its own CloneImages, and each clone's atom is marked dirty so
                    // that it is redrawn with the real picture.
                    _isDownloading = value;
                    // 状态发生变化时，不再下载时，需要刷新
                    if (!value)
                    {
                        foreach (string imgId in CloneImages)
                        {
                            // 刷新批注
                            IAtom atom = Owner.CurPage.Atoms.Find(a => a.Id == imgId);
                            if (atom != null)
                            {
                                Image img = atom.Shape as Image;
                                if (img != null)
                                {
                                    img.IsDownLoading = value;
                                    atom.Dirty = true;
                                }
                            }
                        }
                        // 清空下载中关联的节点信息
                        CloneImages.Clear();
                    }
                }
            }
        }
        public HashSet<string> CloneImages
        {
            get
            {
                // Created on first use so that images with no clones allocate nothing.
                return _cloneImages ?? (_cloneImages = new HashSet<string>());
            }
        }

        public bool IsErrorImage { get; set; }

        private string fileMd5 = "";
        [JsonProperty("md5")]
        public string FileMd5
        {
            get
            {
                // The hash is computed lazily from the backup file and kept. While the file is
                // missing it stays empty and is tried again on the next read.
                if (string.IsNullOrEmpty(fileMd5))
                {
                    string fullFile = GetBakFilePath();
                    if (File.Exists(fullFile))
                    {
                        fileMd5 = FileUtil.GetFileMD5(fullFile);
                    }
                }

                return fileMd5;
            }
            set
            {
                fileMd5 = value;
            }
        }

        public static Image CreateFrom(string file)
        {
            // Returns an image with only the constructor defaults; the path is not loaded here.
            Image img = new Image();

            return img;
        }

        public override Shape Clone()
        {
            Image clone = base.Clone() as Image;
            // When there is no source url, the loaded bitmap is written to the backup file first
            // so that the clone, which shares the backup name, can load it from disk.
            if (string.IsNullOrEmpty(Href))
            {
                //设置为空的，复制时需要先保存文件
                SaveFile();
            }
            clone.Href = Href;
            clone.UnionAtoms = UnionAtoms;
            clone.Owner = Owner;
            // Copied state only; a clone starts with an empty CloneImages set.
            clone.IsDownLoading = IsDownLoading;
            // The field is read directly so that cloning does not generate a name. When it is
            // empty, the clone generates its own hash-based name on first use.
            if (!string.IsNullOrEmpty(bakFile))
            {
                clone.bakFile = bakFile;
            }
            return clone;
        }
        public override void UpdateGeometry()
        {
            // Reading BakFile inside GetBakFilePath generates and stores a name, so this copy from
            // Href runs at most once per image.
            if (string.IsNullOrEmpty(bakFile) && !string.IsNullOrEmpty(Href))
            {
                //有href没有备份文件时，需要
                string fullFile = GetBakFilePath();
                if (fullFile != null)
                {
                    FileUtil.CopyFile(Href, fullFile, true);
                }
            }
            if (Dirty)
            {
                // The geometry is rebuilt only when dirty, as the plain rectangle at Location with
                // the current size.
                Geometry = new RectangleGeometry(new Rect(Location, new Size(Width, Height)));
            }
        }
        public override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn unless the shape is dirty; drawing clears the flag, so each change
            // is rendered once.
            if (!Dirty)
            {
                return;
            }
            this.UpdateGeometry();
            Dirty = false;

            System.Windows.Media.Pen pen = AtomAttr.GetPen();

            System.Windows.Media.Brush brush = this.AtomAttr.GetBrush(PageFilePath);
           
            var matrixTrans = new MatrixTransform(this.ScaleMatrix);

            try
            {
                // The page transform is pushed first and the scale matrix inside it; the two Pop
                // calls below undo them in reverse order.
                drawingContext.PushTransform(this.PageTransform);
                drawingContext.PushTransform(matrixTrans);

                ImageSource backImg = this.ImageSource;
                bool isDownImage = false;
                // A null source, for example a missing backup file, is drawn as the download
                // placeholder.
                if (backImg == null)
                {
                    backImg = downLoading;
                    isDownImage = true;
                }
                if (backImg != null && Width > 0 && Height > 0)
                {
                    var rect = new Rect(Location, new Size(this.Width, this.Height));
                    //线条设置为0.1时，放大超过5倍时，线条将飞掉
                    if (AtomAttr.Line.Width >= 0.1d)
                    {
                        drawingContext.DrawRectangle(brush, pen, rect);
                    }

                    // A grey box with the download icon drawn in its centre. The icon is 137 units
                    // for a 640-unit image: a 320 by 640 image gives scale 0.5 and an icon of 68.5
                    // by 68.5, offset by (125.75, 285.75) from Location.
                    if (IsDownLoading || isDownImage)
                    {
                        pen = new Pen(new SolidColorBrush(
                            (Color)ColorConverter.ConvertFromString("#DCDCDC")), 1);
                        brush = new SolidColorBrush(
                            (Color)ColorConverter.ConvertFromString("#E5E5E5"));
                        drawingContext.DrawRectangle(brush, pen, rect);

                        double scaleX = Width / 640;
                        double scaleY = Height / 640;
                        double scaleMin = Math.Min(scaleX, scaleY);
                        Size size = new Size(137 * scaleMin, 137 * scaleMin);
                        Point p = Location + new Vector((Width - size.Width) / 2, (Height - size.Height) / 2);
                        Rect rectDownload = new Rect(p, size);
                        drawingContext.DrawRectangle(new ImageBrush(backImg), null, rectDownload);
                    }
                    else
                    {
                        // The bitmap is stretched to fill the shape's rectangle.
                        drawingContext.DrawImage(backImg, rect);
                    }
                }
                // 选中高亮
                if (IsHighlight)
                {
                    Pen p = new Pen(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC933")), 2);
                    p.DashStyle = new DashStyle(new List<double>() { 2, 2 }, 0);
                    // The thickness is set again to 1 over the zoom, so the dashed outline stays
                    // about one screen unit wide: at scale 2 it is 0.5.
                    p.Thickness = 1 / PagePara.Scal.Width;
                    drawingContext.DrawRoundedRectangle(null, p, Bound, 0, 0);
                }
                drawingContext.Pop();
                drawingContext.Pop();
            }
            catch (Exception ex)
            {
                log.Error("Image OnRender", ex);
            }
        }

        /// <summary>
        /// Two images are equal when their bounds, location strings and rotation all match. The
        /// picture, url and backup file are not compared.
        /// </summary>
        public override bool ShapeEquals(object obj)
        {
            Image compareObject = obj as Image;
            if (compareObject != null)
            {
                //使用转换后宽高做为参比，避免属性间出现非直接比较情况
                if (Bound.ToString() == compareObject.Bound.ToString())
                {
                    //使用旋转中心点做为参比
                    if (Location.ToString() == compareObject.Location.ToString())
                    {
                        //使用旋转角度做为参比
                        if (Rotate == compareObject.Rotate)
                        {
                            //都相等时返回true
                            return true;
                        }
                    }
                }
            }
            //默认返回false
            return false;
        }

        public override void Dispose()
        {
            base.Dispose();

            BitmapSource src = imageSource;
            // A frozen bitmap can be read from the pool thread that saves it below.
            if (src != null && !src.IsFrozen && src.CanFreeze)
            {
                src.Freeze();
            }
            ThreadPool.QueueUserWorkItem(obj =>
            {
                //保存文件
                SaveFile();
                // The bitmap is dropped only after the save, so SaveFile still sees it.
                ImageSource = null;
            });
        }

        private void SaveFile()
        {
            // Saves only when a bitmap is loaded, the path stays inside the images folder and no
            // file exists there yet; an existing backup is never overwritten.
            if (imageSource == null)
            {
                return;
            }
            //先保存到备份文件中
            string fullFile = GetBakFilePath();
            if (fullFile == null)
            {
                return;
            }
            if (!File.Exists(fullFile))
            {
                try
                {
                    string path = Path.GetDirectoryName(fullFile);
                    FileUtil.CreateDirectory(path);
                    ImageFormat format = ImageFormat.PNG;
                    // The extension's position in this list is cast to ImageFormat, so ".bmp"
                    // gives (ImageFormat)1. An unlisted extension keeps PNG.
                    List<string> list = new List<string> { ".jpg", ".bmp", ".png", ".gif", ".tif" };
                    int i = list.IndexOf(Path.GetExtension(BakFile).ToLower());
                    if (i > -1)
                    {
                        format = (ImageFormat)i;
                    }
                    if (ImageUtil.SaveImage(imageSource, fullFile, format))
                    {
                        FileUtil.SetAccessRule(path);
                    }
                    else
                    {
                        // Clearing the name makes the next BakFile read generate a new hash-based
                        // name.
                        BakFile = null;
                    }
                }
                catch (Exception e)
                {
                    log.Error("Image SaveFile", e);
                    if (File.Exists(fullFile))
                    {
                        // A file partly written before the exception is removed so that it is not
                        // later taken as a valid backup.
                        FileUtil.DeleteFile(fullFile, true);
                    }
                }
            }
        }

        private string GetBakFilePath()
        {
            // BakFile comes from JSON, so the combined path is resolved and must stay under the
            // images folder. A name such as "..\x.png", or a rooted path that Path.Combine would
            // return as is, gives null.
            string folder = Path.Combine(FileConstants.TempFolder, "images");
            string fullFile = Path.Combine(folder, BakFile);
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(fullFile).StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return fullFile;
        }
    }
}
