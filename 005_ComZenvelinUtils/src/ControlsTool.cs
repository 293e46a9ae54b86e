/*
 * WPF helper routines that search the visual tree (falling back to the logical parent when
 * climbing), render visuals into bitmaps or PNG streams, encode bitmaps in a chosen format,
 * measure text width and move the PasswordBox caret. The methods are independent static calls with
 * no shared state; apart from recursion, the only internal calls are the double overload
 * delegating to the int overload of RenderVisaulToBitmapImage and GetFontWidth delegating to
 * GetStringWidth. The stream and encoding helpers catch exceptions, log them through BasicUtil.log
 * and return null or nothing, while text measurement logs through LogUtil.Log and returns 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

/// <summary>
/// 自定义控件功能操作类
/// 
/// </summary>
namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 控件工具类
    /// </summary>
    public static class ControlsTool
    {

        /// <summary>
        /// Selects the encoder GenerateImage creates; each of the five values has its own encoder
        /// there.
        /// </summary>
        public enum ImageFormat
        {
            /// <summary>
            ///  JPEG文件交换格式。
            /// </summary>
            JPG,
            /// <summary>
            /// 与设备无关的位图。
            /// </summary>
            BMP,
            /// <summary>
            /// 便携式网络图形。
            /// </summary>
            PNG,
            /// <summary>
            /// GIF（Graphics Interchange Format，图片交换格式）
            /// </summary>
            GIF,
            /// <summary>
            /// 标记图像文件格式
            /// </summary>
            TIF,
        }
        /// <summary>
        /// 获取子类（可视化树）
        /// </summary>
        /// <typeparam name="ChildType"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static ChildType FindVisualChild<ChildType>(this DependencyObject obj, bool includeSelf = false) where ChildType : DependencyObject
        {
            // Depth-first search: each child is tested, and if it does not match, its whole
            // subtree is searched before the next sibling, so the first match in tree order wins;
            // recursive calls never pass includeSelf, so only the starting object can match
            // itself.
            if (obj == null)
                return null;
            if (includeSelf && obj is ChildType)
                return obj as ChildType;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is ChildType)
                    return child as ChildType;
                else
                {
                    ChildType childOfChild = FindVisualChild<ChildType>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// 获取父类（可视化树）
        /// </summary>
        /// <typeparam name="ParentType"></typeparam>
        /// <param name="obj"></param>
        /// <param name="includeSelf">是否包含自己</param>
        /// <returns></returns>
        public static ParentType FindVisualParent<ParentType>(DependencyObject obj, bool includeSelf = false) where ParentType : DependencyObject
        {
            // Climbs one level per call, using the visual parent first and the
            // FrameworkElement.Parent logical parent only when the visual parent is null, so the
            // search can continue past an element that has no visual parent.
            if (obj == null)
                return null;
            if (includeSelf && obj is ParentType)
                return obj as ParentType;
            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            if (parent != null && parent is ParentType)
                return parent as ParentType;
            else if (parent == null)
            {
                // A non-FrameworkElement with no visual parent has no fallback, so parent stays
                // null and the search ends with null.
                if (obj is FrameworkElement)
                {
                    parent = (obj as FrameworkElement).Parent;
                    if (parent != null && parent is ParentType)
                        return parent as ParentType;
                }
                if (parent == null)
                    return null;
                else
                {
                    ParentType parentOfChild = FindVisualParent<ParentType>(parent);
                    return parentOfChild;
                }
            }
            else
            {
                // The recursion drops includeSelf, so the parent that just failed the type test is
                // not tested again; its own parent is checked next.
                ParentType parentOfChild = FindVisualParent<ParentType>(parent);
                if (parentOfChild != null)
                    return parentOfChild;
                else
                    return null;
            }
        }

        /// <summary>
        /// 渲染成位图
        /// </summary>
        /// <param name="vsual"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static RenderTargetBitmap RenderVisaulToBitmap(Visual vsual, int width, int height)
        {
            // Sizes below one pixel return null before any bitmap is created.
            if (width < 1 || height < 1)
            {
                return null;
            }

            RenderTargetBitmap targetBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
            targetBitmap.Render(vsual);
            // Freezing makes the bitmap immutable so it can be handed to other threads.
            targetBitmap.Freeze();

            return targetBitmap;
        }


        /// <summary>
        /// 将 Visual（控件） 对象渲染成 位图 ，并返回BitmapImage
        /// </summary>
        /// <param name="vsual"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static BitmapImage RenderVisaulToBitmapImage(Visual vsual, int width, int height)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Same rule as RenderVisaulToBitmap: sizes below one pixel give null.
            if (width < 1 || height < 1)
            {
                return null;
            }
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
            renderTargetBitmap.Render(vsual);
            BitmapImage image = new BitmapImage();
            using (MemoryStream stream = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
                encoder.Save(stream);
                // Save leaves the stream at its end; without rewinding, BitmapImage would find no
                // data to decode.
                stream.Seek(0, SeekOrigin.Begin);
                image.BeginInit();
                // OnLoad makes EndInit read the whole PNG into memory, which keeps the image valid
                // after the using block disposes the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            return image;
        }

        /// <summary>
        /// 不加入UI树，获取降低分辨率的对象缩略图流
        /// </summary>
        public static System.IO.MemoryStream GetImageMsFromControl(FrameworkElement gd, double width = 640, double height = 360)
        {
            try
            {
                FrameworkElement element = gd;
                // The element is drawn through a VisualBrush onto a separate DrawingVisual, so it
                // is captured at the requested size without being resized itself; UniformToFill
                // keeps the aspect ratio and crops the overflow, e.g. a 1280x1024 element into
                // 640x360 uses scale max(0.5, 0.35) = 0.5, giving 640x512 content cut to 360 rows.
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    VisualBrush brush = new VisualBrush(element);
                    brush.Stretch = Stretch.UniformToFill;
                    context.DrawRectangle(brush, null, new Rect(0, 0, width, height));
                    context.Close();
                }
                // ContentBounds is the drawn rectangle, so the bitmap size is width x height
                // truncated to whole pixels, e.g. 640.7 becomes 640; any exception from here on is
                // caught below.
                RenderTargetBitmap bitmap = new RenderTargetBitmap((int)visual.ContentBounds.Width, (int)visual.ContentBounds.Height, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);

                var frame = BitmapFrame.Create(bitmap);
                // The returned stream is positioned at its end after Save, so a caller must seek
                // to 0 before reading and is responsible for disposing it.
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(frame);
                encoder.Save(stream);
                return stream;
            }
            catch (Exception ex)
            {
                // Failures are only logged; callers must treat null as a failed capture.
                BasicUtil.log.Error(ex);
                return null;
            }
        }


        /// <summary>
        /// 不加入UI树，截取控件范围内特定矩形的画面生成图片，输出图片类型流
        /// </summary>
        public static System.IO.MemoryStream GetImageMsFromControl(FrameworkElement gd, Rect? rect)
        {
            try
            {
                if (!rect.HasValue)
                {
                    return null;
                }

                FrameworkElement element = gd;
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    VisualBrush brush = new VisualBrush(element);
                    brush.Stretch = Stretch.Uniform;
                    // A viewport of 0..1 relative to the bounding box makes the brush fill the
                    // drawn rectangle exactly once, while the absolute Viewbox selects the region
                    // in the element's own coordinates.
                    brush.Viewport = new Rect(0, 0, 1, 1);
                    brush.ViewportUnits = BrushMappingMode.RelativeToBoundingBox;
                    brush.Viewbox = rect.Value;
                    brush.ViewboxUnits = BrushMappingMode.Absolute;
                    // The target rectangle has the size of rect, so the region is copied at 1:1
                    // scale, e.g. rect (100, 50, 200, 80) yields a 200x80 image of the area from x
                    // 100 to 300 and y 50 to 130.
                    context.DrawRectangle(brush, null, new Rect(new Point(0, 0), new Size(rect.Value.Width, rect.Value.Height)));
                    context.Close();
                }
                RenderTargetBitmap bitmap = new RenderTargetBitmap((int)visual.ContentBounds.Width, (int)visual.ContentBounds.Height, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);

                var frame = BitmapFrame.Create(bitmap);
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(frame);
                encoder.Save(stream);
                return stream;
            }
            catch (Exception ex)
            {
                BasicUtil.log.Error(ex);
                return null;
            }
        }


        /// <summary>
        /// 将 Visual（控件） 对象渲染成 位图 ，并返回BitmapImage
        /// </summary>
        /// <param name="vsual"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static BitmapImage RenderVisaulToBitmapImage(Visual vsual, double width, double height)
        {
            // Casting truncates toward zero: 99.9 becomes 99, and any size below 1, such as 0.6,
            // becomes 0, so the int overload returns null.
            return RenderVisaulToBitmapImage(vsual, (int)width, (int)height);
        }

        /// <summary>
        /// 将指定的位图存储为不同图片格式的数据流
        /// </summary>
        /// <param name="bitmap">可编码为图片格式文件的位图 （RenderTargetBitmap）</param>
        /// <param name="format">转换的目标图片格式</param>
        /// <param name="destStream">目标流</param>
        public static void GenerateImage(BitmapSource bitmap, ImageFormat format, Stream destStream)
        {
            BitmapEncoder encoder = null;
            try
            {
                // The default branch throws into the catch below, which only logs, so an unlisted
                // format writes nothing to destStream and the caller receives no exception.
                switch (format)
                {
                    case ControlsTool.ImageFormat.JPG:
                        encoder = new JpegBitmapEncoder();
                        break;
                    case ControlsTool.ImageFormat.PNG:
                        encoder = new PngBitmapEncoder();
                        break;
                    case ControlsTool.ImageFormat.BMP:
                        encoder = new BmpBitmapEncoder();
                        break;
                    case ControlsTool.ImageFormat.GIF:
                        encoder = new GifBitmapEncoder();
                        break;
                    case ControlsTool.ImageFormat.TIF:
                        encoder = new TiffBitmapEncoder();
                        break;
                    default:
                        throw new InvalidOperationException();
                }
                BitmapFrame frame = BitmapFrame.Create(bitmap);
                encoder.Frames.Add(frame);
                // The encoded image is written at destStream's current position; the stream is
                // neither rewound nor closed here.
                encoder.Save(destStream);
            }
            catch (Exception ex)
            {
                BasicUtil.log.Error("GenerateImage", ex);
            }
            finally
            {
                encoder = null;
                // The check searches the text of the current call stack: if a frame named
                // CreateThumbNow is on it, the collection is skipped; otherwise a full collection
                // runs after every call, whether it succeeded or failed.
                string stackTrace = new StackTrace().ToString();
                if (!stackTrace.Contains("CreateThumbNow"))
                    GC.Collect(); // 解决：System.Runtime.InteropServices.ExternalException GDI+ 中发生一般性错误。
            }
        }

        /// <summary>
        /// 获取对象的所有孩子，采用递归方式
        /// </summary>
        /// <typeparam name="T">子图的类型</typeparam>
        /// <param name="obj">要查找子图的对象</param>
        /// <returns>返回所有孩子的列表</returns>
        public static System.Collections.Generic.List<T> GetChildObjects<T>(this DependencyObject obj)
            where T : FrameworkElement
        {
            // Matches are collected in preorder: a matching child comes before its own matching
            // descendants, the recursion continues below matches so nested T elements are all
            // included, and obj itself is never added.
            DependencyObject child = null;
            System.Collections.Generic.List<T> childList = new System.Collections.Generic.List<T>();
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    childList.Add((T)child);
                }
                childList.AddRange(GetChildObjects<T>(child));
            }
            return childList;
        }

        /// <summary>
        /// 获取对象的所有孩子，采用递归方式
        /// </summary>
        /// <typeparam name="T">子图的类型</typeparam>
        /// <param name="obj">要查找子图的对象</param>
        /// <param name="name">名称, 为空的话不判断名称</param>
        /// <returns>返回所有孩子的列表</returns>
        public static System.Collections.Generic.List<T> GetChildObjects<T>(DependencyObject obj, string name)
            where T : FrameworkElement
        {
            DependencyObject child = null;
            // A null or empty name accepts every T, as in the single-argument overload; otherwise
            // Name must equal name exactly, including case.
            System.Collections.Generic.List<T> childList = new System.Collections.Generic.List<T>();
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                // The name filter is applied at this level and passed on to every deeper level.
                if (child is T && (((T)child).Name == name || string.IsNullOrEmpty(name)))
                {
                    childList.Add((T)child);
                }

                childList.AddRange(GetChildObjects<T>(child, name));
            }
            return childList;
        }

        /// <summary>
        /// 获取对象的某个名称的孩子，采用递归方式
        /// </summary>
        /// <typeparam name="T">子图的类型</typeparam>
        /// <param name="obj">要查找子图的对象</param>
        /// <param name="name">要查找的子图的名称</param>
        /// <returns>返回所要查找的子图对象</returns>
        public static T GetChildObject<T>(DependencyObject obj, string name)
            where T : FrameworkElement
        {
            // Unlike GetChildObjects this stops at the first hit in depth-first order, and with an
            // empty name it returns the first descendant of type T.
            DependencyObject child = null;
            T gchild = null;
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                // The | operator binds tighter than &&, so both name tests run only after child is
                // known to be a T.
                if (child is T && (((T)child).Name == name) | string.IsNullOrEmpty(name))
                {
                    return (T)child;
                }
                gchild = GetChildObject<T>(child, name);
                if (gchild != null)
                    return gchild;
            }
            return null;
        }

        /// <summary>
        /// 获取一个字符“龘”的宽度 
        /// </summary>
        /// <param name="fontSize"></param>
        /// <param name="fontFamily"></param>
        /// <returns></returns>
        public static double GetFontWidth(double fontSize = 28, string fontFamily = "")
        {
            // Measures one CJK character with the same default size and family as GetStringWidth.
            return GetStringWidth("龘", fontSize, fontFamily);
        }

        /// <summary>
        /// 获取一个字符串文本的宽度
        /// </summary>
        /// <param name="str"></param>
        /// <param name="fontSize"></param>
        /// <param name="fontFamily"></param>
        /// <returns></returns>
        public static double GetStringWidth(string str, double fontSize = 28, string fontFamily = "")
        {
            double StringWidth;
            try
            {
                // Sizes above this limit are logged and replaced by the default 28 instead of
                // being passed to FormattedText.
                if (fontSize > 35791)
                {
                    LogUtil.Log.Error("fontSize is OutOfRange:" + fontSize);
                    fontSize = 28;
                }

                if (string.IsNullOrEmpty(fontFamily))
                {
                    // With no family given, the default FontFamily of a newly created Control is
                    // used; creating a Control needs an STA thread, as any WPF element does.
                    fontFamily = new System.Windows.Controls.Control().FontFamily.ToString();
                }
                // The width is for the text on a single unwrapped line, in device-independent
                // units, at normal style, weight and stretch; any failure, such as a null str,
                // gives 0.
                var FormattedText = new FormattedText(str, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(new FontFamily(fontFamily), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), fontSize, Brushes.Black);
                StringWidth = FormattedText.Width;//计算文本宽度
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("GetStringWidth", ex);
                StringWidth = 0;
            }
            return StringWidth;
        }

        /// <summary>
        /// 把密码框的光标移到末尾(PasswordBox 的 Select 不公开，经反射调用)
        /// </summary>
        public static void SelectToEnd(this System.Windows.Controls.PasswordBox passwordBox)
        {
            // The non-public Select(start, length) is found by reflection and called with start at
            // the password length and length 0, placing the caret after the last character; if the
            // method is not found, ?. skips the call.
            passwordBox.GetType().GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                ?.Invoke(passwordBox, new object[] { passwordBox.Password.Length, 0 });
        }
    }

}
