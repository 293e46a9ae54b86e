/*
 * Loads, scales, crops, rotates, compares, merges, converts and compresses images for a WPF
 * program, moving pixels between GDI+ types (Image, Bitmap) and WPF types (BitmapSource,
 * BitmapImage) through in-memory PNG, BMP or HBITMAP copies. The file loaders read the EXIF
 * orientation through GetImageOrientation and turn codes 3, 6 and 8 into 180, 90 and 270 degrees.
 * That angle goes to GetSource or GetBitmap, which turn it into a Rotation quarter count and an
 * optional decode size. The GetReducedImage overloads turn a target box into one scale factor: the
 * cover-and-crop overload hands it on to CaptureImage, and the fit overloads write a JPEG file.
 * The only shared state read is Application.Current, through InvokeRequired and the dispatcher
 * that CreateBitmapSourceFromBitmap marshals onto.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Brushes = System.Drawing.Brushes;
using Image = System.Drawing.Image;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using System.Diagnostics;

namespace Com.Zenvelin.Utils
{
    public static partial class ImageUtil
    {
        /// <summary>
        /// True when the calling thread's dispatcher is not the application's dispatcher.
        /// Dispatcher.CurrentDispatcher creates a dispatcher for a thread that has none, so on a
        /// worker thread the two always differ.
        /// </summary>
        private static bool InvokeRequired
        {
            get
            {
                return Dispatcher.CurrentDispatcher != Application.Current.Dispatcher;
            }
        }

        /// <summary>
        /// 支持的图片格式
        /// </summary>
        public static readonly string[] SupportArray = new[] {".jpg", ".jpeg", ".bmp",".png"};

        /// <summary>
        /// 判断文件的扩展名是否是已知的图片格式
        /// </summary>
        /// <param name="extension">文件的扩展名(小写)</param>
        /// <param name="extensionsofType">已知的图片格式</param>
        /// <returns></returns>
        public static bool IsFileofType(string extension, IEnumerable<string> extensionsofType)
        {
            // Exact, case-sensitive string equality: ".JPG" does not match ".jpg", and an empty
            // sequence gives false.
            return extensionsofType.Any(e => extension == e);
        }

        /// <summary>
        /// Abort callback that GetThumbnailImage requires; returning false means scaling is never
        /// cancelled.
        /// </summary>
        public static bool ThumbnailCallback()
        {
            return false;
        }

        /// <summary>
        ///   按缩放模式获取缩略图
        /// </summary>
        /// <param name="filename"> </param>
        /// <param name="width"> </param>
        /// <param name="height"> </param>
        /// <returns> </returns>
        public static BitmapSource GetReducedBitmapImage(string filename, int width, int height)
        {
            // This overload scales to cover the box and then crops a centered square, so the
            // result is square even for a non-square width and height.
            Image bitmapImage = GetReducedImage(filename, width, height);
            BitmapSource bitmapsource = CreateBitmapSourceFromBitmap(bitmapImage);

            // The GDI+ image can be disposed here because CreateBitmapSourceFromBitmap has already
            // copied its pixels into a frozen WriteableBitmap.
            bitmapImage.Dispose();
            return bitmapsource;
        }

        public static BitmapSource CreateBitmapSourceFromBitmap(Image bitmap)
        {
            if (bitmap == null)
                throw new ArgumentNullException("bitmap");
            // Returns null rather than converting when the application has no dispatcher to
            // marshal onto.
            if (Application.Current.Dispatcher == null)
                return null;

            using (var memoryStream = new MemoryStream())
            {
                // PNG is lossless and keeps the alpha channel, so the WPF copy has the same pixels
                // as the GDI+ image.
                bitmap.Save(memoryStream, ImageFormat.Png);

                // Save leaves the position at the end of the stream; without rewinding, the
                // decoder would find no data.
                memoryStream.Seek(0, SeekOrigin.Begin);
                if (InvokeRequired)
                    return (BitmapSource)Application.Current.Dispatcher.Invoke(new Func<Stream, BitmapSource>(CreateBitmapSourceFromBitmap), DispatcherPriority.Normal, memoryStream);
                return CreateBitmapSourceFromBitmap(memoryStream);
            }
        }

        /// <summary>
        ///   按原比例缩放一张指定大小的图片
        /// </summary>
        /// <param name="filename"> </param>
        /// <param name="width"> 缩放后的图片宽度 </param>
        /// <param name="height"> 缩放后的图片高度 </param>
        /// <returns> 一个图片实例 </returns>
        public static Image GetReducedImage(string filename, int width, int height)
        {
            try
            {
                // Image.FromFile keeps the file locked until the image is disposed, which is why
                // ResourceImage is disposed straight after scaling.
                Image ResourceImage = Image.FromFile(filename);
                Image retangleImage = GetReducedImage(ResourceImage, width, height);

                ResourceImage.Dispose();

                return retangleImage;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        ///   按矩形压缩
        /// </summary>
        /// <param name="ResourceImage"> 欲压缩处理的源图片 </param>
        /// <param name="Width"> 欲压缩后的宽度 </param>
        /// <param name="Height"> 欲压缩后的高度 </param>
        /// <returns> 返回按矩形处理后的图片 </returns>
        public static Image GetReducedImage(Image ResourceImage, int Width, int Height)
        {
            try
            {
                // Per-axis scale factors. For a 400x300 source and a 100x100 target they are 0.25
                // and 0.333.
                double w = (double)Width / ResourceImage.Width;
                double h = (double)Height / ResourceImage.Height;


                // Max picks the factor that makes the image cover the whole box. For 400x300 into
                // 100x100 that is 0.333, giving 133x100, and one side then overflows the box.
                double percent = Math.Max(w, h);

                Image reducedImage = GetReducedImage(ResourceImage, percent);
                // The square side is the smaller scaled side, so a 200x100 target on 400x300
                // scales to 200x150 and crops to 150x150.
                int l = Math.Min(reducedImage.Width, reducedImage.Height);
                // Centers the square crop. For 133x100 the side is 100 and the offset is
                // ((133-100)/2, 0) = (16, 0), so columns 16 to 115 are kept.
                Image retangleImage = CaptureImage(reducedImage, (reducedImage.Width - l) / 2, (reducedImage.Height - l) / 2, l, l);
                // CaptureImage returns an independent image, so the intermediate scaled image can
                // be released here.
                reducedImage.Dispose();

                return retangleImage;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        ///   按比例缩放一张指定大小的图片
        /// </summary>
        /// <param name="filename"> 原始图片元文件 </param>
        /// <param name="width"> 指定的宽度 </param>
        /// <param name="height"> 指定的高度 </param>
        /// <param name="targetFilePath"> 处理后图片的临时文件 </param>
        /// <returns> 按指定大小缩放后的图片 </returns>
        public static bool GetReducedImage(string filename, int width, int height, string targetFilePath)
        {
            try
            {
                using (Image ResourceImage = Image.FromFile(filename))
                {
                    // The source image is disposed on return, which releases the file lock held by
                    // GDI+.
                    return GetReducedImage(ResourceImage, width, height, targetFilePath);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        ///   按比例缩放一张指定大小的图片
        /// </summary>
        /// <param name="ResourceImage"> 原始图片 </param>
        /// <param name="Width"> 指定的宽度 </param>
        /// <param name="Height"> 指定的高度 </param>
        /// <param name="targetFilePath"> 处理后图片的临时文件 </param>
        /// <returns> 按指定大小缩放后的图片 </returns>
        public static bool GetReducedImage(Image ResourceImage, int Width, int Height, string targetFilePath)
        {
            try
            {
                // Same per-axis factors as the crop overload, but this overload writes a file and
                // returns a bool.
                double w = (double)Width / ResourceImage.Width;
                double h = (double)Height / ResourceImage.Height;


                // Min makes the whole image fit inside the box with its aspect ratio kept. For
                // 400x300 into 100x100 the factor is 0.25, giving 100x75.
                double percent = Math.Min(w, h);

                return GetReducedImage(ResourceImage, percent, targetFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 按比例缩放图片
        /// </summary>
        /// <param name="ResourceImage"> 原始图片 </param>
        /// <param name="Percent"> 指定的百分比 a percent</param>
        /// <returns> 按指定大小缩放后的图片 </returns>
        public static Image GetReducedImage(Image ResourceImage, double Percent)
        {
            try
            {
                Image retVal;
                // The callback never requests an abort.
                var imgCallBack = new Image.GetThumbnailImageAbort(ThumbnailCallback);

                // Convert.ToInt32 rounds to the nearest integer and sends halves to the even
                // neighbour, so 133.33 gives 133 and 2.5 gives 2.
                int newWidth = Convert.ToInt32(ResourceImage.Width * Percent); ;
                int newHeight = Convert.ToInt32(ResourceImage.Height * Percent); ;

                // The result is a new image that the caller owns; the source is not disposed here.
                retVal = ResourceImage.GetThumbnailImage(newWidth, newHeight, imgCallBack, IntPtr.Zero);

                return retVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool GetReducedImage(Image ResourceImage, double Percent, string targetFilePath)
        {
            // Declared outside the try so the finally block can dispose it even when Save throws.
            Image reducedImage = null;

            try
            {
                var imgCallBack = new Image.GetThumbnailImageAbort(ThumbnailCallback);

                // The size comes from the factor alone, so a factor of 0.5 on 1001x600 gives
                // 500x300 after rounding halves to even.
                int newWidth = Convert.ToInt32(ResourceImage.Width * Percent); ;
                int newHeight = Convert.ToInt32(ResourceImage.Height * Percent); ;

                reducedImage = ResourceImage.GetThumbnailImage(newWidth, newHeight, imgCallBack, IntPtr.Zero);

                // Always encodes JPEG, whatever extension targetFilePath has.
                reducedImage.Save(targetFilePath, ImageFormat.Jpeg);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on success and on failure, so the scaled image is always released once it
                // exists.
                if (reducedImage != null)
                {
                    reducedImage.Dispose();
                    reducedImage = null;
                }
            }
        }

        public static Image CaptureImage(Image fromImage, int offsetX, int offsetY, int width, int height)
        {
            // Convenience form that builds the source rectangle from offsets and a size.
            return CaptureImage(fromImage, new Rectangle(offsetX, offsetY, width, height));
        }

        public static Image CaptureImage(Image fromImage, Rectangle rect)
        {
            Bitmap bitmap = null;
            Graphics graphics = null;

            try
            {
                // The new bitmap has the source's pixel format. Graphics.FromImage fails for
                // indexed formats, so such sources end up in the rethrow below.
                bitmap = new Bitmap(rect.Width, rect.Height, fromImage.PixelFormat);

                graphics = Graphics.FromImage(bitmap);
                // Clears the canvas first so any part of rect that lies outside the source has no
                // leftover pixel data.
                graphics.Clear(System.Drawing.Color.Transparent);
                // Copies the rect region of fromImage, in source pixels, to the canvas origin. A
                // rect of (16, 0, 100, 100) copies source columns 16 to 115.
                graphics.DrawImage(fromImage, 0, 0, rect, GraphicsUnit.Pixel);

                // The copy through an HBITMAP lets the local bitmap be disposed; the GDI handle
                // from GetHbitmap is deleted after the copy, and FromHbitmap does not keep alpha.
                IntPtr hBitmap = bitmap.GetHbitmap();
                Image img;
                try
                {
                    img = Image.FromHbitmap(hBitmap);
                }
                finally
                {
                    // In a finally block so the GDI handle is released even when FromHbitmap
                    // throws.
                    NativeMethods.DeleteObject(hBitmap);
                }

                return img;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Graphics is disposed before the bitmap it draws on; both are local, and the
                // returned img does not depend on them.
                if (graphics != null)
                {
                    graphics.Dispose();
                    graphics = null;
                }

                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
            }
        }

        private static BitmapSource CreateBitmapSourceFromBitmap(Stream stream)
        {
            // OnLoad decodes all pixels during Create, so the caller may close the stream
            // afterwards. PreservePixelFormat keeps an alpha format, and only the first frame is
            // used.
            BitmapDecoder bitmapDecoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            var writeableBitmap = new WriteableBitmap(bitmapDecoder.Frames[0]);
            // Freezing makes the bitmap read-only and usable from any thread, which is what lets
            // the dispatcher-marshalled result go back to a worker thread.
            writeableBitmap.Freeze();
            return writeableBitmap;
        }

        public static BitmapImage GetSource(string filename, double _algle = 0)
        {
            BitmapImage _image = null;
            try
            {
                using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    _image = new BitmapImage();
                    _image.BeginInit();
                    // IgnoreColorProfile decodes the pixels without applying an embedded color
                    // profile.
                    _image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                    // OnLoad is required here because the using block closes the stream right
                    // after EndInit.
                    _image.CacheOption = BitmapCacheOption.OnLoad;
                    _image.StreamSource = stream;
                    // The double-to-enum cast truncates: 90 gives Rotate90, 450 gives 90 and then
                    // Rotate90, and 135 gives 1.5 and then Rotate90. No 360 is added first, so -90
                    // gives -1 here, while the sized overload gives 3.
                    _image.Rotation = (Rotation)((_algle % 360) / 90);
                    _image.EndInit();
                }
            }
            catch (Exception)
            {
                // Any load failure gives null rather than an exception. The image is not frozen on
                // this path.
                _image = null;
            }
            finally
            {
            }

            return _image;
        }


        public static BitmapImage GetSource(Uri uri, double _algle = 0)
        {
            BitmapImage _image = null;
            try
            {
                _image = new BitmapImage();
                _image.BeginInit();
                // IgnoreImageCache makes WPF load the URI again instead of reusing a cached image
                // for the same URI.
                _image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                _image.CacheOption = BitmapCacheOption.OnLoad;
                _image.UriSource = uri;
                _image.Rotation = (Rotation)((_algle % 360) / 90);
                _image.EndInit();
            }
            catch (Exception)
            {
                // As with the file overload, failure yields null.
                _image = null;
            }
            finally
            {
            }
            return _image;
        }

        public static BitmapImage GetSource(string filename, int _width, int _height, double _angle = 0,
                                         BitmapCacheOption bitmapCache = BitmapCacheOption.OnLoad)
        {
            BitmapImage _image = null;
            // Opened outside the try, so a missing or locked file throws to the caller instead of
            // returning null.
            FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            try
            {
                _image = new BitmapImage();
                _image.BeginInit();
                _image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                // The finally block closes the stream right after EndInit, so callers normally
                // keep the default OnLoad.
                _image.CacheOption = bitmapCache;
                _image.StreamSource = stream;
                // Adding 360 first maps negative quarter turns to positive ones: -90 gives 270,
                // then 3, which is Rotate270. 450 gives 810 % 360 = 90, which is Rotate90. The
                // formula covers angles from -360 upward.
                _image.Rotation = (Rotation)((((_angle + 360) % 360) / 90));
                // Decode sizes are set only when both are positive, so the defaults of -1 or a 0
                // decode at full size. When both are set, WPF decodes to exactly that size without
                // keeping the aspect ratio.
                if (_width > 0 && _height > 0)
                {
                    _image.DecodePixelWidth = _width;
                    _image.DecodePixelHeight = _height;
                }
                _image.EndInit();
                // Frozen so the image can be handed to the UI thread from a loader thread.
                _image.Freeze();
            }
            catch (IOException)
            {
                // IOException logs only the file name; every other exception logs the full
                // exception text. Both paths return null.
                Console.WriteLine("Exception:" + filename);
                _image = null;
            }
            catch (Exception e)
            {
                Console.WriteLine(filename + " - Exception:" + e);
                _image = null;
            }
            finally
            {
                // Closing here is safe with OnLoad because the pixels were read during EndInit.
                stream.Flush();
                stream.Close();
                stream.Dispose();
                stream = null;
            }
            return _image;
        }

        public static BitmapImage GetExifSource(string filename,int _width = -1, int _height = -1, double _angle = 0,
          BitmapCacheOption bitmapCache = BitmapCacheOption.OnLoad)
        {
            try
            {
                // GetImageOrientation returns 0 when the tag is missing or unreadable, which falls
                // to the default case, so the caller's angle is used unchanged.
                int orientation = GetImageOrientation(filename);
                switch (orientation)
                {
                    case 3://旋转180度
                        // The EXIF rotation is added to any angle the caller passed. Orientation 6
                        // with _angle 90 gives 180, which the sized GetSource turns into
                        // Rotate180.
                        _angle += 180;
                        break;
                    case 6://顺时针旋转90度
                        _angle += 90;
                        break;
                    case 8://逆时针旋转90度
                        _angle += 270;
                        break;
                    case 1://不旋转
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            // Called even when the orientation lookup fails. The default width and height of -1
            // mean full-size decoding.
            return GetSource(filename, _width, _height, _angle, bitmapCache);
        }

        public static Bitmap GetBitmap(string filename)
        {
            Bitmap _bitmap = null;
            // A GDI+ Bitmap built from a stream needs that stream open for its whole lifetime, so
            // the file is copied into a memory stream that the bitmap keeps.
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                var memoryStream = new MemoryStream();
                stream.CopyTo(memoryStream);
                memoryStream.Position = 0;
                _bitmap = new Bitmap(memoryStream);
                byte value = 0;
                // Tag 274 is the same orientation tag that CompressImage looks up as 0x0112. Only
                // the first byte of its value is read, and a missing tag leaves value at 0.
                List<PropertyItem> listItems = _bitmap.PropertyItems.Where(o => o.Id == 274).ToList();
                if (listItems != null && listItems.Count() > 0) value = listItems[0].Value[0];
                // Only orientation 6 is corrected, by turning the pixels 90 degrees clockwise.
                // Other orientation values leave the bitmap as decoded.
                if (value == 6)
                {
                    _bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }
            }
            return _bitmap;
        }

        /// <summary>
        /// 压缩图片并执行旋转
        /// </summary>
        /// <param name="filePath">文件地址</param>
        /// <param name="pixelWidth">原始图片的宽度</param>
        /// <param name="pixelHeight">原始图片的高度</param>
        /// <param name="size">压缩到的尺寸，默认1920X1080</param>
        /// <param name="angle">旋转角度（以顺时针为正角度）</param>
        /// <returns>返回转换后的bitmapImage</returns>
        public static BitmapImage GetCompressImage(string filePath, int pixelWidth, int pixelHeight, System.Drawing.Size? size = null,
            double angle = 0)
        {
            if (!size.HasValue)
            {
                // When no size is given, the box defaults to 1920x1080.
                size = new System.Drawing.Size(1920, 1080);
            }
            BitmapImage result = null;
            // pixelWidth and pixelHeight come from the caller and are not read from the file. Only
            // their ratio is used.
            double sourceRatio = pixelWidth / (double)pixelHeight;
            double targetRatio = size.Value.Width / (double)size.Value.Height;
            int decodePixelWidth = 0;
            int decodePixelHeight = 0;
            // When the box is wider than the image, height is the binding side. For 4000x3000
            // (ratio 1.333) in 1920x1080 (ratio 1.778) this gives 1440x1080.
            if(targetRatio>sourceRatio)
            {
                decodePixelWidth = (int)(size.Value.Height * sourceRatio);
                decodePixelHeight= size.Value.Height;
            }
            else
            {
                // Otherwise width binds. For 4000x1000 (ratio 4) the result is 1920x480. A
                // pixelHeight of 0 makes the ratio infinite and the height 0, so GetSource then
                // decodes at full size.
                decodePixelWidth = size.Value.Width;
                decodePixelHeight = (int)(size.Value.Width/sourceRatio);
            }
         
            // The decode size is computed even when the source is smaller than the box, so 800x600
            // is still asked for at 1440x1080.
            result = GetSource(filePath, decodePixelWidth, decodePixelHeight, angle, BitmapCacheOption.OnLoad);

            return result;
        }

        /// <summary>
        /// 获取图片与限制图片
        /// </summary>
        /// <param name="imageInfo">图片信息实体</param>
        /// <returns>新的图片</returns>
        public static BitmapImage GetLimitBitmap(ImageInfo imageInfo)
        {
            double _angle_ = 0;
            try
            {
                // Same orientation-to-angle mapping as GetExifSource; failures leave _angle_ at 0.
                int orientation = GetImageOrientation(imageInfo.Filename);
                switch (orientation)
                {
                    case 3://旋转180度
                        _angle_ += 180;
                        break;
                    case 6://顺时针旋转90度
                        _angle_ += 90;
                        break;
                    case 8://逆时针旋转90度
                        _angle_ += 270;
                        break;
                    case 1://不旋转
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            // Changes the caller's ImageInfo: the EXIF angle is added to Angle on every call, so
            // passing the same object twice adds it twice.
            imageInfo.Angle = imageInfo.Angle + _angle_;

            // Limits apply only when at least one maximum is positive. Otherwise Width and Height
            // pass through unchanged.
            if (imageInfo.MaxHeight > 0 || imageInfo.MaxWidth > 0)
            {
                // The size already has its sides swapped for an odd quarter-turn, so the limits
                // compare against the image as it will be shown.
                System.Drawing.Size size = GetSize(imageInfo);
                // A negative maximum means no limit on that side, so it takes the image's own size
                // on that side and never triggers scaling.
                if (imageInfo.MaxHeight < 0)
                {
                    imageInfo.MaxHeight = size.Height;
                }
                if (imageInfo.MaxWidth < 0)
                {
                    imageInfo.MaxWidth = size.Width;
                }
                // Scales when either side exceeds its limit, or always when Expand is set, which
                // also lets small images grow to the limit.
                if (!(size.Width <= imageInfo.MaxWidth && size.Height <= imageInfo.MaxHeight) || imageInfo.Expand)
                {
                    double widthPercent = size.Width / (double)imageInfo.MaxWidth;
                    double heightPercent = size.Height / (double)imageInfo.MaxHeight;
                    // The larger ratio is the binding side. 4000x3000 in 1920x1080 gives ratios
                    // 2.083 and 2.778, so percent is 2.778 and the result is
                    // round(3000/2.778)=1080 by round(4000/2.778)=1440. With Expand, 800x600 gives
                    // 1440x1080 the same way.
                    double percent = Math.Max(heightPercent, widthPercent);
                    imageInfo.Height = (int)Math.Round(size.Height / percent);
                    imageInfo.Width = (int)Math.Round(size.Width / percent);
                }
                // A negative Width or Height means unset and becomes the full image size on that
                // side.
                if (imageInfo.Width < 0)
                {
                    imageInfo.Width = size.Width;
                }
                if (imageInfo.Height < 0)
                {
                    imageInfo.Height = size.Height;
                }
            }
            // Decodes with the Width, Height and Angle now stored in imageInfo.
            return GetBitmap(imageInfo);
        }

        /// <summary>
        /// 获取图片大小
        /// </summary>
        /// <param name="imageInfo">图片信息实体</param>
        /// <returns></returns>
        public static System.Drawing.Size GetSize(ImageInfo imageInfo)
        {
            System.Drawing.Size size = new System.Drawing.Size(0, 0);
            // Opens the whole image only to read its size. The using block releases the GDI+ file
            // lock.
            using (var imageSource = Image.FromFile(imageInfo.Filename))
            {
                size = imageSource.Size;
                // Truncating the cast means only whole multiples of 90 count; a negative odd
                // quarter gives -1, which also swaps the sides.
                int i = (int)imageInfo.Angle / 90;
                // 90 or 270 degrees gives i of 1 or 3 and swaps the sides; 180 gives 2 and keeps
                // them.
                if (i % 2 != 0)
                {
                    size = new System.Drawing.Size(size.Height, size.Width);
                }
            }
            return size;
        }

        /// <summary>
        /// 图片加载到内存
        /// </summary>
        /// <param name="imageInfo">图片信息实体</param>
        /// <returns>新图片</returns>
        public static BitmapImage GetBitmap(ImageInfo imageInfo)
        {
            BitmapImage _image = null;
            // Opened outside the try, so a missing file throws to the caller instead of returning
            // null.
            FileStream stream = new FileStream(imageInfo.Filename, FileMode.Open, FileAccess.Read);
            try
            {
                _image = new BitmapImage();
                _image.BeginInit();
                _image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                // The cache option comes from imageInfo. The stream is closed in the finally block
                // right after EndInit.
                _image.CacheOption = imageInfo.BitmapCache;
                _image.StreamSource = stream;
                // Same quarter-turn formula as the sized GetSource: -90 gives Rotate270 and 450
                // gives Rotate90.
                _image.Rotation = (Rotation)((((imageInfo.Angle + 360) % 360) / 90));
                // Each decode side is set only when positive. With only one side set, WPF scales
                // the other to keep the aspect ratio.
                if (imageInfo.Width > 0)
                {
                    _image.DecodePixelWidth = imageInfo.Width;
                }
                if (imageInfo.Height > 0)
                {
                    _image.DecodePixelHeight = imageInfo.Height;
                }
                // Unlike the sized GetSource, the result is not frozen, so it stays tied to the
                // thread that created it.
                _image.EndInit();
            }
            catch (IOException)
            {
                Console.WriteLine("Exception:" + imageInfo.Filename);
                _image = null;
            }
            catch (Exception e)
            {
                Console.WriteLine(imageInfo.Filename + " - Exception:" + e);
                _image = null;

            }
            finally
            {
                stream.Flush();
                stream.Close();
                stream.Dispose();
                stream = null;
            }
            return _image;
        }

        /// <summary>
        /// 图片类型转换成byte[]
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static byte[] ImageToBytes(Image image)
        {
            // Images loaded from a file keep their encoded format. Other formats, including the
            // MemoryBmp format of bitmaps built in memory, fall to the PNG branch.
            ImageFormat format = image.RawFormat;
            using (MemoryStream ms = new MemoryStream())
            {
                if (format.Equals(ImageFormat.Jpeg) || format.Equals(ImageFormat.Png)
                    || format.Equals(ImageFormat.Bmp) || format.Equals(ImageFormat.Gif)
                    || format.Equals(ImageFormat.Icon))
                {
                    image.Save(ms, format);
                }
                else
                {
                    image.Save(ms, ImageFormat.Png);
                }
                // The buffer is sized from the finished stream, so it holds exactly the encoded
                // bytes.
                byte[] buffer = new byte[ms.Length];
                //Image.Save()会改变MemoryStream的Position，需要重新Seek到Begin
                ms.Seek(0, SeekOrigin.Begin);
                ms.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }

        /// <summary>
        /// Byte[]类型转换成Image
        /// </summary>
        /// <param name="Bytes"></param>
        /// <returns></returns>
        public static Image ByteArrayToImage(byte[] Bytes)
        {
            // GDI+ needs the source stream for the image's whole life, so it is left open here.
            MemoryStream ms = new MemoryStream(Bytes);
            // Bytes that are not a readable image make Image.FromStream throw.
            Image image = Image.FromStream(ms);
            return image;
        }

        /// <summary>
        /// 将 BitmapImage 转换成 Bitmap
        /// </summary>
        /// <param name="bitmapImage"></param>
        /// <returns></returns>
        public static Bitmap BitmapImageToBitmap(BitmapSource bitmapImage)
        {
            MemoryStream outStream = new MemoryStream();
            // PNG keeps alpha and is lossless, so the GDI+ bitmap has the same pixels as the WPF
            // source.
            BitmapEncoder enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bitmapImage));
            enc.Save(outStream);
            outStream.Position = 0;
            // The bitmap keeps reading from the stream, which is left open for the bitmap's
            // lifetime.
            Bitmap bitmap = new Bitmap(outStream);

            return bitmap;
        }

        /// <summary>
        /// 将 Bitmap 转换成 BitmapImage
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static BitmapImage BitmapToBitmapImage(Bitmap bitmap)
        {
            // Null in gives null out, with no exception.
            if (bitmap == null)
            {
                return null;
            }
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad reads the whole stream during EndInit, which lets the using block dispose
                // it before the image is used.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = ms;
                bitmapImage.EndInit();
                // Frozen, so the result can cross threads; Str2QRCdeoImg relies on this method for
                // its return value.
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }

        public static BitmapSource Str2QRCdeoImg(string nr)
        {
            Bitmap _image;
            string strValue = nr;
            ThoughtWorks.QRCode.Codec.QRCodeEncoder qr = new ThoughtWorks.QRCode.Codec.QRCodeEncoder();
            // QRCodeVersion 0 lets the encoder choose the symbol size from the text length.
            qr.QRCodeVersion = 0;//二维码尺寸（为0则为自动）
            // The text is encoded as UTF-8, so non-ASCII characters are kept.
            _image = qr.Encode(strValue, System.Text.Encoding.UTF8);
            BitmapSource _bi = BitmapToBitmapImage(_image);
            return _bi;
        }

        /// <summary>
        /// Returns the stream positioned at its end after Save. Callers use ToArray, which ignores
        /// the position.
        /// </summary>
        private static MemoryStream BitmapSource2Stream(BitmapSource writeBmp)
        {
            MemoryStream ms = new MemoryStream();
            //创建BMP 图片编码器
            BitmapEncoder encoder = new BmpBitmapEncoder();
            //把输入的System.Windows.Media.Imaging.BitmapSource 添加到bitmap编码器相应的帧
            //因bitmap编码器只可能接受到的图片格式为BitmapFrame，添加图片需将图片转换为BitmapFrame类型。
            encoder.Frames.Add(BitmapFrame.Create(writeBmp));
            //把帧压缩并写入输入流
            encoder.Save(ms);
            return ms;
        }

        /// <summary>
        /// 保存图片
        /// </summary>
        /// <param name="image"></param>
        /// <param name="fileName"></param>
        /// <param name="imageFormat"></param>
        /// <returns></returns>
        public static bool SaveImage(BitmapSource image, string fileName, ControlsTool.ImageFormat imageFormat = ControlsTool.ImageFormat.PNG)
        {
            FileStream fileStream = null;
            try
            {
                // FileMode.Create replaces an existing file of the same name.
                fileStream = new FileStream(fileName, FileMode.Create);
                ControlsTool.GenerateImage(image, imageFormat, fileStream);
                fileStream.Flush();
                fileStream.Close();
                // Clearing the field after a normal close keeps the finally block from touching
                // the stream again.
                fileStream = null;
                return true;
            }
            catch
            {
                // Rethrows with the stack trace intact; the finally block still releases the file
                // first. The method returns true on success and throws on failure.
                throw;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Flush();
                    fileStream.Dispose();
                    fileStream = null;
                }
            }
        }
        /// <summary>
        /// 黑白颠倒
        /// </summary>
        /// <param name="bitmap">一个图片</param>
        /// <returns>被改变颜色后的图片</returns>
        public static System.Drawing.Bitmap Invert(this System.Drawing.Bitmap bitmap)
        {
            // Extension method that changes the bitmap in place and returns the same instance. The
            // elapsed time is written to the console.
            Stopwatch watch = new Stopwatch();
            watch.Start();
            //得到位图中的所有像素值
            System.Drawing.Imaging.BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, bitmap.PixelFormat);
            //逐行逐列更改像素点
            for (int i = 0; i < bitmap.Width; i++)
            {
                // Only alpha changes: an opaque pixel (A=255) becomes fully transparent (A=0), and
                // the reverse. R, G and B are kept.
                for (int j = 0; j < bitmap.Height; j++)
                {
                    //得到该坐标原始的颜色值
                    System.Drawing.Color pixelColor = GetPixel(data, i, j);
                    //透明度新值为255-原始值
                    System.Drawing.Color newcolor = System.Drawing.Color.FromArgb(255 - pixelColor.A, pixelColor.R, pixelColor.G, pixelColor.B);
                    //更新像素的颜色值
                    SetPixel(data, i, j, newcolor);
                }
            }
            // Unlocking writes the changed pixels back into the bitmap. It must follow the loop,
            // because pixel access through Scan0 is valid only while the bits are locked.
            bitmap.UnlockBits(data);
            watch.Stop();
            Console.WriteLine("Invert:" + watch.ElapsedMilliseconds);
            return bitmap;
        }
        /// <summary>
        /// 读取锁定位图(32位ARGB)中一个像素
        /// </summary>
        private static System.Drawing.Color GetPixel(System.Drawing.Imaging.BitmapData data, int x, int y)
        {
            // The byte offset is row times stride plus column times 4. With x=3, y=2 and a stride
            // of 400 it is 812. The little-endian read of B, G, R, A bytes yields the ARGB integer
            // that FromArgb expects.
            return System.Drawing.Color.FromArgb(System.Runtime.InteropServices.Marshal.ReadInt32(data.Scan0, y * data.Stride + x * 4));
        }

        /// <summary>
        /// 写入锁定位图(32位ARGB)中一个像素
        /// </summary>
        private static void SetPixel(System.Drawing.Imaging.BitmapData data, int x, int y, System.Drawing.Color color)
        {
            // Writes at the same offset as GetPixel; ToArgb packs the color back into the same
            // byte order.
            System.Runtime.InteropServices.Marshal.WriteInt32(data.Scan0, y * data.Stride + x * 4, color.ToArgb());
        }

        /// <summary>
        /// 判断两图片是否一致
        /// </summary>
        /// <param name="firstImage"></param>
        /// <param name="secondImage"></param>
        /// <returns></returns>
        public static bool ImageCompare(BitmapSource firstImage, BitmapSource secondImage)
        {
            // Compares the BMP encodings of both images as Base64 text, so the images count as
            // equal only when the encoded bytes match exactly, including size and every pixel.
            MemoryStream ms1 = new MemoryStream();
            ms1 = ImageUtil.BitmapSource2Stream(firstImage);
            string img1Str = Convert.ToBase64String(ms1.ToArray());
            ms1.Position = 0;

            ms1 = ImageUtil.BitmapSource2Stream(secondImage);
            string img2Str = Convert.ToBase64String(ms1.ToArray());

            if (img1Str.Equals(img2Str))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 合并图片
        /// </summary>
        /// <param name="b1">下层图像</param>
        /// <param name="b2">上层图像</param>
        /// <param name="size">合并后的图像大小</param>
        /// <param name="offsetPoint">上层图像的偏移</param>
        /// <returns></returns>
        public static BitmapSource MergeImage(BitmapSource b1, BitmapSource b2, Size size, Point? offsetPoint = null)
        {
            // When there is no upper image the lower one is returned unchanged, even if it is
            // null.
            if (b2 == null)
            {
                return b1;
            }
            DrawingVisual drawingVisual = new DrawingVisual();
            if (!offsetPoint.HasValue)
            {
                offsetPoint = new Point();
            }
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                // A black background covers the whole output, so areas left uncovered by either
                // image stay black.
                drawingContext.DrawRectangle(System.Windows.Media.Brushes.Black, null, new Rect(new Point(0, 0), size));

                //确定尺寸 
                Size s1 = new Size(b1.Width, b1.Height);
                //确定尺寸 
                Rect rect1 = new Rect(new Point((size.Width - b1.Width) / 2, (size.Height - b1.Height) / 2), s1);//定义要绘图的位置和大小 
                drawingContext.DrawImage(b1, rect1);//绘图 
                b1 = null;

                //确定尺寸 
                Size s2 = new Size(b2.Width, b2.Height);
                //确定尺寸 
                Rect rect2 = new Rect(offsetPoint.Value, size);//定义要绘图的位置和大小 
                drawingContext.DrawImage(b2, rect2);//绘图 
            }

            //生成合成位图 

            return ControlsTool.RenderVisaulToBitmap(drawingVisual, (int)size.Width, (int)size.Height);
        }

        /// <summary>
        /// 合并图片
        /// </summary>
        /// <param name="b1">下层图像</param>
        /// <param name="b2">上层图像</param>
        /// <param name="size">合并后的图像大小</param>
        /// <returns></returns>
        public static Bitmap MergeImage(Bitmap b1, Bitmap b2, System.Drawing.Size size)
        {

            // A new Bitmap built from a size alone uses the 32-bit ARGB format.
            Bitmap bitmap = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {

                g.FillRectangle(Brushes.Black, new Rectangle(0, 0, size.Width, size.Height));

                //确定尺寸 
                System.Drawing.Size s1 = new System.Drawing.Size(b1.Width, b1.Height);
                //确定尺寸 
                System.Drawing.Rectangle rect1 = new System.Drawing.Rectangle(new System.Drawing.Point((bitmap.Width - b1.Width) / 2, (bitmap.Height - b1.Height) / 2), s1);//定义要绘图的位置和大小 
                g.DrawImage(b1, rect1, new System.Drawing.Rectangle(0, 0, b1.Width, b1.Height), GraphicsUnit.Pixel);//绘图 
                // Both inputs are disposed inside this method, so callers must not use b1 or b2
                // after passing them.
                b1.Dispose();
                //确定尺寸 

                System.Drawing.Rectangle rect2 = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), size);//定义要绘图的位置和大小 
                // b2 is stretched over the whole canvas from its full source rectangle.
                g.DrawImage(b2, rect2, new System.Drawing.Rectangle(0, 0, b2.Width, b2.Height), GraphicsUnit.Pixel);//绘图 
                b2.Dispose();

                return bitmap;
            }
        }

        /// <summary>
        /// 复制一个Bitmap
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static Bitmap CopyBitmap(Bitmap bitmap)
        {
            // Null in gives null out.
            if (bitmap == null) return null;
            var stream = new MemoryStream();
            bitmap.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            // Going through PNG makes the copy independent of the original's source stream;
            // the new Bitmap depends on this stream, which is left open for its lifetime.
            return new Bitmap(stream);
        }

        /// <summary>
        /// 压缩图片
        /// </summary>
        /// <param name="sFile"></param>
        /// <param name="dFile"></param>
        /// <param name="dHeight"></param>
        /// <param name="dWidth"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public static bool CompressImage(string sFile, string dFile, int dHeight, int dWidth, int quality)//sFile :原图片 dFile:保存到硬盘的压缩后文件    
        {
            // FromFile keeps sFile locked until the image overload disposes iSource in its finally
            // block.
            Image iSource = Image.FromFile(sFile);

            // 0x0112 is the EXIF orientation tag. Its first value byte selects the RotateFlip that
            // makes the pixels upright before resizing.
            PropertyItem item = iSource.PropertyItems.FirstOrDefault(x => x.Id == 0x0112);
            if (item != null)
            {
                int rotate = item.Value[0];
                switch (rotate)
                {
                    case 1:
                        // 正常（不旋转）

                        break;
                    case 2:
                        // 需水平翻转

                        iSource.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        break;
                    case 3:
                        // 需旋转180度

                        iSource.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        break;
                    case 4:
                        // 需垂直翻转

                        iSource.RotateFlip(RotateFlipType.Rotate180FlipX);
                        break;
                    case 5:
                        // 需顺时针90度旋转，接着需水平翻转

                        iSource.RotateFlip(RotateFlipType.Rotate90FlipX);
                        break;
                    case 6:
                        // 需顺时针90度旋转

                        iSource.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        break;
                    case 7:
                        // 需逆时针90度旋转，接着需需水平翻转

                        iSource.RotateFlip(RotateFlipType.Rotate270FlipX);
                        break;
                    case 8:
                        // 需逆时针90度旋转

                        iSource.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        break;
                    default:
                        break;
                }
            }

            // The resized output is drawn onto a new Bitmap, so the orientation tag is not copied
            // into dFile and cannot rotate it a second time.
            return CompressImage(iSource, dFile, dHeight, dWidth, quality);
        }

        /// <summary>  
        /// 压缩图片  
        /// </summary>  
        /// <param name="iSource">原始图片</param>  
        /// <param name="dFile">压缩后保存路径</param>  
        /// <param name="dHeight">高度</param>  
        /// <param name="dWidth">宽度</param>  
        /// <param name="quality">压缩质量1-100</param> 
        /// <returns></returns>  
        public static bool CompressImage(Image iSource, string dFile, int dHeight, int dWidth, int quality)//sFile :原图片 dFile:保存到硬盘的压缩后文件    
        {
            // Captured before resizing as the fallback save format for when no JPEG encoder is
            // found.
            ImageFormat tFormat = iSource.RawFormat;

            int h;
            int w;

            System.Drawing.Size newSize = new System.Drawing.Size(iSource.Width, iSource.Height);
            // Fits the image inside dWidth x dHeight without ever enlarging it; an image already
            // inside the box keeps its size.
            if (newSize.Height > dHeight || newSize.Width > dWidth)
            {
                // The cross-multiplication compares aspect ratios without dividing. For 4000x3000
                // into 1920x1080, 4000*1080 = 4,320,000 is not more than 3000*1920 = 5,760,000, so
                // height binds: h = 1080, w = 4000*1080/3000 = 1440. Integer division truncates.
                if (newSize.Width * dHeight > newSize.Height * dWidth)
                {
                    w = dWidth;
                    h = (dWidth * newSize.Height) / newSize.Width;
                }
                else
                {
                    h = dHeight;
                    w = (newSize.Width * dHeight) / newSize.Height;
                }
            }
            else
            {
                w = newSize.Width;
                h = newSize.Height;
            }
            Bitmap ob2 = new Bitmap(w, h);
            Graphics g = Graphics.FromImage(ob2);

            // WhiteSmoke fills the canvas first, so transparent source pixels come out as that
            // color in the JPEG.
            g.Clear(System.Drawing.Color.WhiteSmoke);
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

            // Draws the whole source scaled into w x h with the high-quality settings set above.
            g.DrawImage(iSource, new Rectangle(0, 0, w, h), 0, 0, iSource.Width, iSource.Height, GraphicsUnit.Pixel);

            g.Dispose();

            //以下代码为保存图片时，设置压缩质量   
            EncoderParameters ep = new EncoderParameters();
            long[] qy = new long[1];
            // JPEG quality from 0 to 100. The parameterless EncoderParameters has exactly one
            // slot, which is filled here.
            qy[0] = quality;//设置压缩的比例1-100   
            EncoderParameter eParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qy);
            ep.Param[0] = eParam;
            try
            {
                ImageCodecInfo[] arrayICI = ImageCodecInfo.GetImageEncoders();
                ImageCodecInfo jpegICIinfo = null;
                for (int x = 0; x < arrayICI.Length; x++)
                {
                    // Matches the encoder by its exact FormatDescription text and stops at the
                    // first match.
                    if (arrayICI[x].FormatDescription.Equals("JPEG"))
                    {
                        jpegICIinfo = arrayICI[x];
                        break;
                    }
                }

                if (jpegICIinfo != null)
                {
                    // Saves JPEG whatever the extension of dFile.
                    ob2.Save(dFile, jpegICIinfo, ep);
                    FileUtil.SetAccessRule(dFile);
                }
                else
                {
                    // The fallback saves in the source format without the quality setting.
                    ob2.Save(dFile, tFormat);
                    FileUtil.SetAccessRule(dFile);
                }



                return true;
            }
            finally
            {
                // Both images are disposed on success and on failure, including the caller's
                // iSource. In this overload a save failure propagates as an exception.
                iSource.Dispose();
                ob2.Dispose();
            }

        }

        public static bool CompressImage(Image iSource, Stream dFile, int dHeight, int dWidth, int quality)//sFile :原图片 dFile:保存到硬盘的压缩后文件    
        {
            ImageFormat tFormat = iSource.RawFormat;

            int h;
            int w;

            System.Drawing.Size newSize = new System.Drawing.Size(iSource.Width, iSource.Height);
            // Same fit-inside sizing as the file overload: 4000x3000 into 1920x1080 gives
            // 1440x1080, and smaller images keep their size.
            if (newSize.Height > dHeight || newSize.Width > dWidth)
            {
                if (newSize.Width * dHeight > newSize.Height * dWidth)
                {
                    w = dWidth;
                    h = (dWidth * newSize.Height) / newSize.Width;
                }
                else
                {
                    h = dHeight;
                    w = (newSize.Width * dHeight) / newSize.Height;
                }
            }
            else
            {
                w = newSize.Width;
                h = newSize.Height;
            }
            Bitmap ob2 = new Bitmap(w, h);
            Graphics g = Graphics.FromImage(ob2);

            g.Clear(System.Drawing.Color.WhiteSmoke);
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

            g.DrawImage(iSource, new Rectangle(0, 0, w, h), 0, 0, iSource.Width, iSource.Height, GraphicsUnit.Pixel);

            g.Dispose();

            //以下代码为保存图片时，设置压缩质量   
            EncoderParameters ep = new EncoderParameters();
            long[] qy = new long[1];
            qy[0] = quality;//设置压缩的比例1-100   
            EncoderParameter eParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qy);
            ep.Param[0] = eParam;
            try
            {
                ImageCodecInfo[] arrayICI = ImageCodecInfo.GetImageEncoders();
                ImageCodecInfo jpegICIinfo = null;
                for (int x = 0; x < arrayICI.Length; x++)
                {
                    if (arrayICI[x].FormatDescription.Equals("JPEG"))
                    {
                        jpegICIinfo = arrayICI[x];
                        break;
                    }
                }

                if (jpegICIinfo != null)
                {
                    // The caller's stream is written but left open for the caller to manage.
                    ob2.Save(dFile, jpegICIinfo, ep);
                }
                else
                {
                    ob2.Save(dFile, tFormat);
                }
                return true;
            }
            catch
            {
                // Unlike the file overload, a save failure returns false instead of throwing.
                return false;
            }
            finally
            {
                
                // iSource belongs to this method once passed and is disposed on every path.
                iSource.Dispose();
                ob2.Dispose();
            }
        }


        /// <summary>
        /// 获取图片Orientation值
        /// </summary>
        /// <param name="filename">文件路径</param>
        /// <returns>Orientation值</returns>
        public static int GetImageOrientation(string filename)
        {
            // Returns the first byte of the raw orientation value, or 0 when the tag is missing or
            // reading fails. 0 matches no orientation case, so callers treat it as no rotation.
            int _angle = 0;
            try
            {
                var obj = new EXIFMetaData();
                var mdata = obj.GetEXIFMetaData(filename);
                if(mdata.Orientation.RawValue!=null)
                {
                    _angle = mdata.Orientation.RawValue[0];
                }
            }
            catch (Exception)
            {
                _angle = 0;
            }
            return _angle;
        }

        /// <summary>
        /// 获取图片需要旋转的角度
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static double GetImageOriAngle(string filename)
        {
            double _angle = 0;
            try
            {
                int orientation = GetImageOrientation(filename);
                // Only the pure rotations 3, 6 and 8 produce an angle; mirrored orientations such
                // as 2, 4, 5 and 7 return 0.
                switch (orientation)
                {
                    case 3://旋转180度
                        _angle += 180;
                        break;
                    case 6://顺时针旋转90度
                        _angle += 90;
                        break;
                    case 8://逆时针旋转90度
                        _angle += 270;
                        break;
                    case 1://不旋转
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return _angle;
        }


        /// <summary>
        /// 获取文件exif信息
        /// </summary>
        /// <param name="filename">文件路径</param>
        /// <returns></returns>
        public static List<ImagePro> GetImagePros(string filename)
        {
            List<ImagePro> list = null;
            // Opened outside the try, so a missing file throws to the caller, while parse failures
            // return null.
            FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            try
            {
                // 读前4字节
                byte[] bytes = new byte[64];
                // Reads the first 4 bytes. If they differ from the expected signature, the method
                // returns null.
                int length = stream.Read(bytes, 0, 4);
                // 判断是否为JPEG文件
                byte[] datas = new byte[] { 255, 216, 255, 225 };
                for (int i = 0; i < datas.Length; i++)
                {
                    if (datas[i] != bytes[i])
                    {
                        return list;
                    }
                }
                // 读后2字节
                length = stream.Read(bytes, 0, 2);
                // 计算包头长度然后定位
                int apps = BasicUtil.ByteArrayToInt(bytes, 2);
                // Skips 6 bytes so that tiffStart marks the start of the TIFF header, the base for
                // every value offset read below.
                stream.Seek(6, SeekOrigin.Current);
                // 值的偏移量都相对于TIFF头
                long tiffStart = stream.Position;
                // This skip and the next two pass over the 8-byte TIFF header. The directory is
                // read from directly after it rather than from the offset the header stores.
                stream.Seek(2, SeekOrigin.Current);
                // 跳过TIFF标示符(2-byte)和偏移字节(4-byte)
                stream.Seek(2, SeekOrigin.Current);
                stream.Seek(4, SeekOrigin.Current);
                length = stream.Read(bytes, 0, 2);
                // The entry count controls every later seek; each entry is 12 bytes.
                int count = BasicUtil.ByteArrayToInt(bytes, 2);
                // A count of 0 leaves list null, the same result as a signature mismatch or a
                // parse failure.
                if (count > 0)
                {
                    // 记下第一个值的偏移位置
                    long baseIndex = stream.Position;
                    // 获取每一条属性结构数组的长度(2＋2＋4＋4字节)
                    int perLength = 12;

                    // 分别有id(属性编号)、type(属性数据类型)、length(值数量)、data(第一个存储位置)
                    int id = 0, type = 0;
                    Object rowString = null;
                    list = new List<ImagePro>();
                    for (int i = 0; i < count; i++)
                    {
                        // 计算每个属性的起始位置，2-byte属性值 + 2-byte数据类型 + 4-byte数据个数 + 4-byte第一个数据值的偏移量
                        stream.Seek(baseIndex + i * perLength, SeekOrigin.Begin);
                        // 获取值属性
                        stream.Read(bytes, 0, 2);
                        id = BasicUtil.ByteArrayToInt(bytes, 2);
                        // 获取数据类型
                        stream.Read(bytes, 0, 2);
                        type = BasicUtil.ByteArrayToInt(bytes, 2);
                        // 获取数据长度
                        stream.Read(bytes, 0, 4);
                        length = BasicUtil.ByteArrayToInt(bytes, 4);
                        // A value of up to 4 bytes lies in the entry's last 4 bytes; a longer one
                        // lies at the offset those bytes hold.
                        switch (type)
                        {
                            // For an ASCII value, a string longer than the 64-byte buffer makes
                            // Read throw, and the catch then returns null for the whole file.
                            case 0x02:
                                // 设置真实data位置
                                if (length > 4)
                                {
                                    stream.Read(bytes, 0, 4);
                                    stream.Seek(tiffStart + BasicUtil.ByteArrayToInt(bytes, 4), SeekOrigin.Begin);
                                }
                                // 读取data数据
                                stream.Read(bytes, 0, length);
                                // 转换为字符串
                                rowString = System.Text.Encoding.ASCII.GetString(bytes, 0, length);
                                break;
                            case 0x03:
                                // For type 0x03 the 2 bytes right after the count field are read
                                // in place.
                                length = stream.Read(bytes, 0, 2);
                                rowString = BasicUtil.ByteArrayToInt(bytes, length);
                                break;
                            case 0x04:
                                // 设置真实data位置，多于一个LONG时取第一个
                                if (length > 1)
                                {
                                    stream.Read(bytes, 0, 4);
                                    stream.Seek(tiffStart + BasicUtil.ByteArrayToInt(bytes, 4), SeekOrigin.Begin);
                                }
                                // 读取data数据
                                stream.Read(bytes, 0, 4);
                                // 转换为整数
                                rowString = BasicUtil.ByteArrayToInt(bytes, 4);
                                break;
                            default:
                                // 比如Makernote(0x923C)，这里就取byte[]
                                rowString = bytes;
                                break;
                        }
                        list.Add(new ImagePro() { Id = id, TagType = type, TagValue = rowString });
                    }
                }
            }
            catch
            {
                // Any read or parse failure discards entries already collected and returns null.
                list = null;
            }
            finally
            {
                // The stream is local to this call, so calls that overlap across threads do not
                // close or replace each other's stream.
                stream.Flush();
                stream.Close();
                stream.Dispose();
            }
            return list;
        }

    }
}
