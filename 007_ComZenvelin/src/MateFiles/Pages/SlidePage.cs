/*
 * Models one whiteboard page: an ordered collection of atoms, serialized through Json.NET opt-in
 * properties, along with a background, a cached thumbnail, and a PageParameter that holds the page
 * size and the matrix from page to screen coordinates. Atoms come in through AddShape, which turns
 * newly drawn screen-space geometry into page space with the inverse matrix, or through
 * InsertShape, and they leave through RemoveShape, which also recomputes the AtomMost bounds.
 * Assigning Parent ties the page to a WPF Panel: the old panel is emptied, the atoms become its
 * children, Render(true) invalidates them, and later size changes render again. Hit and the two
 * GetMultisSelectAtoms overloads walk the atoms from last to first and set selection flags on
 * them.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Com.Zenvelin.MateFiles.Pages
{
    /// <summary>
    /// 页对象
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SlidePage : NotifyObject, IDisposable
    {
        #region 页构造 => 默认构造、克隆

        /// <summary>
        /// 空对象
        /// </summary>
        public static SlidePage Empty =new SlidePage { Id="-1" };
        
        /// <summary>
        /// 构造方法
        /// </summary>
        public SlidePage()
        {
            // Each instance gets a fresh GUID of 32 hex digits; the shared Empty page overwrites
            // it with "-1" in its object initializer, which runs after this constructor body.
            Id = Guid.NewGuid().ToString("N");
            // This goes through the BgColor setter; a new ExtProp's BgColor is default(Color),
            // which prints as #00000000, so only the field is set and Ext is left untouched.
            BgColor = (Color)ColorConverter.ConvertFromString("#FFF6F6F6");
        }

        /// <summary>
        /// 加载默认缩略图
        /// </summary>
        static SlidePage()
        {
            // This runs once, before SlidePage is first used. If one resource fails to load, the
            // error is logged and that image and the ones after it stay null for the whole
            // process.
            try
            {
                DefaultImage = new BitmapImage(new Uri(FileConstants.DefaultThumbsStr));
                HorizontalDefaultGrayImage = new BitmapImage(new Uri(FileConstants.GrayThumbsStr));
                VerticalDefaultGrayImage = new BitmapImage(new Uri(FileConstants.GrayVerticalThumbsStr));
            }
            catch (Exception e)
            {
                LogUtil.Log.Error(e);
            }
        }

        private static BitmapImage defaultImage = null;

        /// <summary>
        /// 缩略图缓存默认图片
        /// </summary>
        public static BitmapImage DefaultImage
        {
            // The setter lets a caller replace the placeholder that SnapThumbsLocal returns for
            // pages without a thumbnail file.
            get { return defaultImage; }
            set { defaultImage = value; }
        }

        /// <summary>
        /// 空置图片
        /// </summary>
        public static BitmapImage VerticalDefaultGrayImage = null;
        /// <summary>
        /// 空置横版图片
        /// </summary>
        public static BitmapImage HorizontalDefaultGrayImage = null;

        #endregion

        #region 页坐标

        /// <summary>
        /// 页ID
        /// </summary>
        [JsonProperty("pageid")]
        public string Id { get; set; }

        public bool IsEmpty
        {
            get {
                // Only the sentinel Id "-1" counts as empty; the shared Empty instance has it, and
                // so would a deserialized page whose pageid is "-1".
                return Id == "-1";
            }
        }

        /// <summary>
        /// 最上边的元素的Top值
        /// </summary>
        public double AtomMostTop { get; set; }

        /// <summary>
        /// 最左边元素的left值
        /// </summary>
        public double AtomMostLeft { get; set; }

        /// <summary>
        /// 最右边元素的Right
        /// </summary>
        public double AtomMostRight { get; set; }
        
        /// <summary>
        /// 最下边的元素的Bottom值
        /// </summary>
        public double AtomMostBottom { get; set; }

        /// <summary>
        /// 缩略图缓存路径
        /// </summary>
        public string SnapThumbsFilePath
        {
            set
            {
                // Assigning the same path still drops the cached image when Constants.IsAltimeter
                // is true, which forces the next SnapThumbsLocal read to load the file from disk
                // again.
                if (snapThumbsFilePath != value || Constants.IsAltimeter)
                {
                    snapThumbsFilePath = value;
                    SnapThumbsLocal = null;
                }
            }
            get { return snapThumbsFilePath; }
        }

        /// <summary>
        /// 缩略图
        /// </summary>
        public BitmapImage SnapThumbsLocal
        {
            set
            {
                // Both notifications are raised because IsImageHorizontal is computed from this
                // image; assigning null clears the cache, so the next read loads from
                // SnapThumbsFilePath again.
                snapThumbsImage = value;

                RaisePropertyChanged(nameof(SnapThumbsLocal));
                RaisePropertyChanged(nameof(IsImageHorizontal));
            }
            get
            {  //用这个来判断线程Id不一致
                if (SnapThumbsFilePath != null && File.Exists(SnapThumbsFilePath))
                {
                    // A read from a thread other than the dispatcher's returns null and neither
                    // loads the image nor touches the cache.
                    if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
                    {
                        Log.Info($"SnapThumbsFilePath 线程id不一致");
                        return null;
                    }
                    if (snapThumbsImage == null || Constants.IsAltimeter)
                    {
                        try
                        {
                            snapThumbsImage = new BitmapImage();
                            snapThumbsImage.BeginInit();
                            // OnLoad reads the whole file during EndInit and then lets go of the
                            // file, so the thumbnail file can be overwritten afterwards; Freeze
                            // makes the image read-only and usable across threads.
                            snapThumbsImage.CacheOption = BitmapCacheOption.OnLoad;
                            snapThumbsImage.UriSource = new Uri(SnapThumbsFilePath);
                            snapThumbsImage.EndInit();
                            snapThumbsImage.Freeze();
                            snapThumbsImage.WriteToConsoleLine();
                        }
                        catch (Exception e)
                        {
                            Log.Error($"SnapThumbsLocal Error: {e.GetBaseException()}");
                            // A failed load leaves the cache null and returns null, so the next
                            // read tries again.
                            snapThumbsImage = null;
                        }
                    }
                    return snapThumbsImage;
                }
                else
                {
                    if (snapThumbsFilePath != null)
                        Log.Info($"SnapThumbsFilePath: {SnapThumbsFilePath} Is Not Exists");
                    else
                        Log.Info($"SnapThumbsFilePath Is Null");
                    // A missing or null path gives the shared placeholder, which is itself null if
                    // the static constructor failed.
                    return DefaultImage;
                }
            }
        }

        /// <summary>
        /// 缩略图是否被选中
        /// </summary>
        public bool IsSelected
        {
            set
            {
                isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
            get { return isSelected; }
        }

        public bool IsScreen
        {
            get
            {
                return GlobalConfig.IsScreen == true;
            }
        }

        /// <summary>
        /// 是否下载缩略图.
        /// </summary>
        public string IsDownThumbsVersion { get; set; }

        /// <summary>
        /// 横版中竖版
        /// </summary>
        public bool IsImageHorizontal
        {
            get
            {
                // Each access to SnapThumbsLocal may load the file or write a log entry. The
                // result is true when the thumbnail is taller than it is wide, so a 100×200 image
                // gives true; with no image it is false.
                if (SnapThumbsLocal != null)
                {
                    if (SnapThumbsLocal.Height > SnapThumbsLocal.Width)
                        return true;
                    else
                        return false;
                }
                return false;
            }
        }

        #endregion

        #region 获取页中的图元对象

        /// <summary>
        /// This field is serialized as "shapes" even though it is private. The instance is never
        /// replaced, so Atoms always returns this same collection.
        /// </summary>
        [JsonProperty("shapes")]
        readonly AtomCollection atoms = new AtomCollection();

        /// <summary>
        /// 清空所有
        /// </summary>
        internal void Clear()
        {
            Atoms.Clear();
        }

        /// <summary>
        /// 返回首个匹配成功的图元对象
        /// </summary>
        /// <param name="match">匹配回调</param>
        internal IAtom Find(Predicate<IAtom> match)
        {
            return Atoms.Find(match);
        }

        /// <summary>
        /// 返回匹配成功的图元对象
        /// </summary>
        /// <param name="match">匹配回调</param>
        internal AtomCollection Finds(Predicate<IAtom> match)
        {
            return Atoms.FindAll(match);
        }

        #endregion

        #region ToSlidePage(页面转换操作)
        private bool isSelected;
        private string snapThumbsFilePath;
        private BitmapImage snapThumbsImage;

        /// <summary>
        /// 当前点抓换到本页的逻辑坐标
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public Point ToSlidePage(Point point)
        {
            // This maps a screen point into page coordinates; with a page matrix of scale 2 and
            // offset (100, 0), the point (300, 50) becomes (100, 25).
            return PagePara.MatrixInvert.Transform(point);
        }
        #endregion

        /// <summary>
        /// 界面Canvas
        /// </summary>
        Panel parent;

        public int IndexOf(IAtom atom)
        {
            return Atoms.IndexOf(atom);
        }

        /// <summary>
        /// 添加图形
        /// </summary>
        public void AddShape(IAtom atom)
        {
            // A null atom is ignored, and nothing on the page changes.
            if (atom == null)
            {
                return;
            }
            //如果是新创建atom
            if (atom.IsFirstDraw)
            {
                // The screen line width is rescaled through the inverse transform's bounds; under
                // a page scale of 2, a width of 4 is stored as 2.
                if (atom.AtomAttr.Line.Width > 0)
                {
                    //把线宽处理下
                    var sl = new Rect(new Size(atom.AtomAttr.Line.Width, atom.AtomAttr.Line.Width));
                    sl = PagePara.Transform.Inverse.TransformBounds(sl);
                    atom.AtomAttr.Line.Width = sl.Width;
                    // The inverse matrix's M11 is stored next to the converted width.
                    atom.AtomAttr.Line.MatrixM11Value = ((MatrixTransform)PagePara.Transform.Inverse).Value.M11;
                }
                if (atom.Shape is Shapes.LineShape)
                {
                    var shape = atom.Shape as Shapes.LineShape;
                    if (shape.StylusPoints != null)
                    {
                        // Each stylus point is mapped from screen space to page space, and its
                        // pressure factor is kept.
                        for (int i = 0; i < shape.StylusPoints.Count; i++)
                        {
                            var point = PagePara.MatrixInvert.Transform(shape.StylusPoints[i].ToPoint());
                            shape.StylusPoints[i] = new StylusPoint(point.X, point.Y,
                                shape.StylusPoints[i].PressureFactor);
                        }
                        shape.StylusPoints = shape.StylusPoints;
                    }
                    else if(atom.Shape is Shapes.GeometryShape)
                    {
                        return;
                    }
                }
                else if (!(atom.Shape is Texts.Text))  //在这里对文本图元不做处理，交给文本工具那部分来控制，并且新创建文本具有自适应功能
                {
                    // The page-space size comes from the bounding box of the screen rectangle
                    // under the inverse transform, while the top-left corner is mapped on its own
                    // through MatrixInvert.
                    var rect = new Rect(atom.Location, new Size(atom.Width, atom.Height));
                    rect = PagePara.Transform.Inverse.TransformBounds(rect);

                    atom.Location = PagePara.MatrixInvert.Transform(atom.Location);
                    atom.Width = rect.Width;
                    atom.Height = rect.Height;
                    var v = new Vector((rect.Width - atom.Width) / 2, (rect.Height - atom.Height) / 2);
                    atom.Location += v;
                }
            }
            // Every atom that reaches this point is bound to this page's PagePara, marked dirty
            // and added last, and ShapesUpdated is set; the AtomMost bounds are not updated here.
            atom.PagePara = this.PagePara;
            ShapesUpdated = true;
            atoms.Add(atom);
            atom.Dirty = true;
        }

        /// <summary>
        /// 移除图元对象
        /// </summary>
        /// <param name="atom"></param>
        public void RemoveShape(IAtom atom, bool needDispose = true)
        {
            // ShapesUpdated is set even when the atom was not in the collection.
            ShapesUpdated = true;
            atoms.Remove(atom);
            if (needDispose)
                atom.Dispose();
            // Linked comment atoms are unlinked whether the atom itself or its Shape implements
            // ICommentsFollow; this happens after disposal when needDispose is true.
            if (atom is Com.Zenvelin.WhiteBoard.Tools.ClassTools.ICommentsFollow)
                (atom as Com.Zenvelin.WhiteBoard.Tools.ClassTools.ICommentsFollow).RemoveAllUnionAtom();
            if (atom.Shape is Com.Zenvelin.WhiteBoard.Tools.ClassTools.ICommentsFollow)
                (atom.Shape as Com.Zenvelin.WhiteBoard.Tools.ClassTools.ICommentsFollow).RemoveAllUnionAtom();
            //移除最上图元Top
            //移除最左图元Left
            //移除最右图元Right
            //移除最下图元Bottom
            UpdateMostBound();
        }

        /// <summary>
        /// 更新图元边界
        /// </summary>
        public void UpdateMostBound()
        {
            // Zero also serves as the not-yet-set marker for Left and Top, so Right and Bottom
            // never drop below 0, and an empty page leaves all four bounds at 0.
            this.AtomMostBottom = 0;
            this.AtomMostLeft = 0;
            this.AtomMostRight = 0;
            this.AtomMostTop = 0;
            // These flags record whether some atom really sits at 0, because a 0 met during the
            // loop looks unset and gets replaced by the next atom's value.
            bool haveZeroTop = false;
            bool haveZeroLeft = false;
            // The loop iterates over a snapshot copy; an atom whose Bound has NaN on any side is
            // logged and skipped.
            foreach (var atom in atoms.ToArray())
            {
                var rect = atom.Bound;
                if (double.IsNaN(rect.Left) || double.IsNaN(rect.Right) || double.IsNaN(rect.Top) || double.IsNaN(rect.Bottom))
                {
                    log.Error($"atom.Bound Had NaN Error and atom is {atom}");
                    continue;
                }

                if (atom.ScaleMatrix != Matrix.Identity)
                {
                    // An atom with a non-identity ScaleMatrix is measured by the bounding box of
                    // its scaled bounds instead of its raw Bound.
                    var mrect = new MatrixTransform(atom.ScaleMatrix).TransformBounds(rect);
                    this.AtomMostBottom = mrect.Bottom > this.AtomMostBottom ? mrect.Bottom : this.AtomMostBottom;
                    this.AtomMostLeft = mrect.Left < this.AtomMostLeft || this.AtomMostLeft == 0 ? mrect.Left : this.AtomMostLeft;
                    this.AtomMostRight = mrect.Right > this.AtomMostRight ? mrect.Right : this.AtomMostRight;
                    this.AtomMostTop = mrect.Top < this.AtomMostTop || this.AtomMostTop == 0 ? mrect.Top : this.AtomMostTop;
                    if (!haveZeroTop && mrect.Top == 0)
                        haveZeroTop = true;
                    if (!haveZeroLeft && mrect.Left == 0)
                        haveZeroLeft = true;
                    continue;
                }
                this.AtomMostBottom = rect.Bottom > this.AtomMostBottom ? rect.Bottom : this.AtomMostBottom;
                this.AtomMostLeft = rect.Left < this.AtomMostLeft || this.AtomMostLeft == 0 ? rect.Left : this.AtomMostLeft;
                this.AtomMostRight = rect.Right > this.AtomMostRight ? rect.Right : this.AtomMostRight;
                this.AtomMostTop = rect.Top < this.AtomMostTop || this.AtomMostTop == 0 ? rect.Top : this.AtomMostTop;
                if (!haveZeroTop && rect.Top == 0)
                    haveZeroTop = true;
                if (!haveZeroLeft && rect.Left == 0)
                    haveZeroLeft = true;
            }

            // With atoms at Left 0 and Left 50, the first sets Left to 0, the second treats that 0
            // as unset and writes 50, and this check sets it back to 0. With lefts of -20 and 10,
            // the result is -20.
            if (haveZeroLeft && this.AtomMostLeft > 0)
                this.AtomMostLeft = 0;
            if (haveZeroTop && this.AtomMostTop > 0)
                this.AtomMostTop = 0;
        }

        /// <summary>
        /// 更新图元点击选中蒙层
        /// </summary>
        /// <param name="atom"></param>
        public void UpdateShape(IAtom atom)
        {
            ShapesUpdated = true;
            // This only flags the atom and the page; the atom is invalidated on the next Render
            // call.
            atom.Dirty = true;
        }

        /// <summary>
        /// 强制指定位置插入图形
        /// </summary>
        public void InsertShape(IAtom atom, int index)
        {
            // Unlike AddShape, this has no null check and no screen-to-page conversion; the atom
            // goes in at the given index exactly as it is.
            ShapesUpdated = true;
            atom.PagePara = this.PagePara;
            atoms.Add(atom, index);
            atom.Dirty = true;
        }

        /// <summary>
        /// 图元数量
        /// </summary>
        public int ShapeCount
        {
            get
            {
                return Atoms.Count;
            }
        }

        public IAtom this[int index]
        {
            get
            {
                // An out-of-range index returns null instead of throwing.
                if (index >= this.ShapeCount || index < 0)
                    return null;
                return Atoms[index];
            }
        }

        public AtomCollection Atoms
        {
            get
            {
                return atoms;
            }
        }

        /// <summary>
        /// 获取渲染标记
        /// </summary>
        public bool ShapesUpdated
        {
            // It is set by every add, insert, update and removal, and nothing in this class resets
            // it.
            get;
            set;
        }

        #region
        /// <summary>
        /// 页面高度
        /// </summary>
        [JsonProperty("height")]
        public double Height
        {
            // Height and Width live in PagePara, so reading them creates PagePara on demand, and
            // deserializing "height" and "width" fills it; assigning a new PagePara replaces these
            // values as well.
            get { return PagePara.Height; }
            set { PagePara.Height = value; }
        }
        /// <summary>
        /// 页面宽度
        /// </summary>
        [JsonProperty("width")]
        public double Width { get { return PagePara.Width; } set { PagePara.Width = value; } }

        /// <summary>
        /// The value is serialized as "pageVer" through its backing field and starts at 0.
        /// </summary>
        public int PageVer
        {
            get { return this.pageVer; }
            set { pageVer = value; }
        }


        /// <summary>
        /// 背景类型
        /// </summary>
        public string BgType { get => bgType; set => bgType = value; }

        /// <summary>
        /// 背景图片
        /// </summary>
        public string BgImg { get => bgImg; set => bgImg = value; }

        /// <summary>
        /// 背景颜色
        /// </summary>
        public Color BgColor
        {
            // A non-default Ext.BgColor takes priority over the field. While Ext.BgColor is
            // default(Color), which prints as #00000000, the field is returned; once Ext holds,
            // say, #FFFFFFFF, reads come from Ext and writes go to both.
            get => Ext.BgColor.ToString() != "#00000000" ? Ext.BgColor : bgColor;
            set {
                bgColor = value;
                if (Ext.BgColor.ToString() != "#00000000")
                {
                    Ext.BgColor = value;
                }
            }
        }

        /// <summary>
        /// The color is serialized as "bgBrush", and the constructor sets it to #FFF6F6F6.
        /// </summary>
        [JsonProperty("bgBrush")]
        private Color bgColor;

        [JsonProperty("bgImg")]
        private string bgImg;

        [JsonProperty("bgType")]
        private string bgType;
        private PageParameter pagePara = null;
        [JsonProperty("pageVer")]
        private int pageVer = 0;
        #endregion

        #region 界面Canvas绑定

        /// <summary>
        /// The value is serialized as "extProp", and a new instance exists before the constructor
        /// body runs.
        /// </summary>
        [JsonProperty("extProp")]
        public ExtProp Ext { get; set; } = new ExtProp();

        /// <summary>
        /// 移除图元事件监听及界面元素
        /// </summary>
        private void Clear(Panel canvas)
        {
            // This undoes LoadToPanel by removing the atoms' visuals from the panel and
            // unsubscribing from SizeChanged.
            foreach (IAtom canvasChild in Atoms.ToArray())
            {
                canvas.Children.Remove(canvasChild as UIElement);
            }
            canvas.SizeChanged -= Canvas_SizeChanged;
        }

        /// <summary>
        /// 同步图元到界面
        /// </summary>
        private void LoadToPanel(Panel canvas)
        {
            // A page with no size yet takes the panel's current ActualHeight and ActualWidth, and
            // both are 0 before the panel has been laid out.
            if (Height == 0)
            {
                Height = canvas.ActualHeight;
            }
            if (Width == 0)
            {
                Width = canvas.ActualWidth;
            }

            Brush panelBg = null;
            if (Background != null)
            {
                panelBg = Background;
            }
            else
            {
                // Without a background, a nearly transparent white brush is used instead of null,
                // because WPF does not hit-test a null background and mouse input on the empty
                // panel would be lost.
                panelBg = new SolidColorBrush(Colors.White) { Opacity = 0.01 };
            }
            canvas.Background = panelBg;
            if (canvas.Parent != null)
            {
                (canvas.Parent as Grid).Background = panelBg;
            }
            // Atoms are added in collection order, so later atoms draw on top; this is the same
            // order that Hit walks in reverse.
            foreach (IAtom canvasChild in Atoms.ToArray())
            {
                canvas.Children.Add(canvasChild as UIElement);
            }

            // This subscription pairs with the unsubscribe in Clear(Panel), so through the Parent
            // setter a page listens to at most one panel at a time.
            canvas.SizeChanged += Canvas_SizeChanged;
        }

        /// <summary>
        /// 更新拖动视图矩阵
        /// </summary>
        private void UpdatePage()
        {
            // On first attachment the view box defaults to the whole panel area, starting at the
            // origin.
            if (ViewBox.IsEmpty)
            {
                ViewBox = new Rect(new Size(parent.ActualWidth, parent.ActualHeight));
            }

            double canvasZoom = parent.ActualHeight / SlidePages.BaseFileSize.Height;
            Matrix newMatrix = Matrix.Identity;
            //记录在画布中需要实际zoom的值
            double realZoomX = 1;
            double realZoomY = 1;
            if (ViewBox.Width > 0)
                realZoomX = SlidePages.BaseFileSize.Width / ViewBox.Width;

            if (ViewBox.Height > 0)
                realZoomY = SlidePages.BaseFileSize.Height / ViewBox.Height;
            double realZoom = Math.Min(realZoomX, realZoomY) * canvasZoom;
            newMatrix.Scale(realZoom, realZoom);
        }

        /// <summary>
        /// 容器大小发生变更
        /// </summary>
        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A size change refreshes the view and then forces every atom to redraw.
            UpdatePage();
            this.Render(true);
        }

        internal Brush Background
        {
            get
            {
                // An image background takes priority over a color, and a new brush is built on
                // every read; the color branch tests the raw field against Colors.Transparent but
                // paints BgColor, which may come from Ext.
                if (!string.IsNullOrEmpty(BgImg))
                {
                    return new ImageBrush(ImageUtil.GetSource(BgImg));
                }
                else if (bgColor != Colors.Transparent)
                {
                    return new SolidColorBrush(BgColor);
                }

                return null;
            }
        }

        /// <summary>
        /// Extra page properties serialized under "extProp"; a default BgColor, with all channels
        /// 0, means the color is not overridden, and PageMatrix starts as the identity.
        /// </summary>
        public class ExtProp
        {
            /// <summary>
            /// 背景颜色
            /// </summary>
            [JsonProperty("BgColor")]
            public Color BgColor { get; set; }

            /// <summary>
            /// 缩略图路径
            /// </summary>
            [JsonProperty("ThumPath")]
            public string ThumPath { get; set; } = "";

            [JsonProperty("PageMatrix")]
            public Matrix PageMatrix { get; set; } = Matrix.Identity;
        }
        #endregion To panel

        public PageParameter PagePara
        {
            // PagePara is created lazily, so reading it never returns null.
            get { return pagePara ?? (pagePara = new PageParameter()); }
            set
            {
                pagePara = value;
            }
        }

        /// <summary>
        /// 缩略图编号
        /// </summary>
        public int NO
        {
            get
            {
                return no;
            }

            set
            {
                // Listeners are notified only on a real change, and the number starts at 1.
                if (no != value)
                {
                    no = value;
                    RaisePropertyChanged("NO");
                }
            }
        }

        /// <summary>
        /// 逻辑坐标视图
        /// </summary>
        public Panel Parent
        {
            set
            {
                // The old panel has to be cleared before the field is replaced, because Clear
                // needs it to remove children and unsubscribe; assigning null only detaches the
                // page.
                if (parent != null)
                {
                    Clear(parent);
                }
                parent = value;
                if (parent != null)
                {
                    // The order matters: UpdatePage uses the new panel's size, LoadToPanel adds
                    // the children, and then Render(true) marks every atom dirty and invalidates
                    // it.
                    UpdatePage();
                    LoadToPanel(parent);
                    Render(true);
                }
            }
            get
            {
                return parent;
            }
        }
        /// <summary>
        /// 需要重绘的页面视图
        /// </summary>
        public Rect ViewBox { get; set; } = Rect.Empty;
        #region 刷新
        /// <summary>
        /// 渲染时间刻度
        /// </summary>
        long renderTime = -1;

        private int no = 1;
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 刷新内容
        /// </summary>
        public void Render(bool force = false)
        {
            if (force)
            {
                // A forced render records the tick time and sets every atom's Dirty flag. A
                // non-forced render invalidates only atoms that are already dirty. Dirty is not
                // cleared here.
                renderTime = BasicUtil.GetTickTimes();
            }

            for (int i = 0; i < this.Atoms.Count; i++)
            {
                IAtom item = this.Atoms[i];

                //思记的输入框是特别的图元...不属于page所有，所以不参加重绘，而使用思记的render方法来重绘
                if (item is MathInsertWindow || item is PoemPreview)
                    continue;

                item.Dirty |= force;
                if (!item.Dirty) continue;

                item.InvalidateVisual();
            }
        }

        #endregion

        #region 图形选择

        /// <summary>
        /// 返回命中图形
        /// </summary>
        /// <param name="point">命中点</param>
        /// <param name="shapeType">图元类型</param>
        /// <returns></returns>
        public IAtom Hit(Point point, Shapes.ShapeType shapeType = Shapes.ShapeType.none)
        {
            //禁止平移仅处理在SlidePageEditor中，在Canvas和Thumbnail下禁止平移无效
            if (Keyboard.IsKeyDown(Key.Space) || Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                // Holding Space or either Alt key turns off hit testing, so those gestures never
                // pick an atom.
                return null;
            }
            // The walk runs from the last atom to the first, so the topmost atom under the point
            // wins.
            for (int i = this.ShapeCount - 1; i > -1; i--)
            {
                var atom = this[i];

                // A shapeType other than none limits hits to atoms whose Shape.Name matches it.
                if (shapeType != Shapes.ShapeType.none && atom.Shape.Name != shapeType)
                    continue;

                if (atom is Atom)
                {
                    Atom at = atom as Atom;
                    // Atom instances that are not on screen are skipped, while other IAtom
                    // implementations are always tested.
                    if (at == null || !at.InScreen)
                        continue;
                }

                if (atom.HitShape(point) > -1)
                {
                    if (atom.Shape is Shapes.LineShape)
                    {
                        // While any PoemPreview is on the page, a hit on a line returns null right
                        // away, and the atoms below it are not tested.
                        if (Atoms.Exists(x => x is PoemPreview))
                        {
                            return null;
                        }
                    }

                    return atom;
                }
            }

            return null;
        }

        /// <summary>
        /// 处理画布矩形选中事件
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public IAtom GetMultisSelectAtoms(Rect rect)
        {
            // The rectangle arrives in screen space and is mapped into page space through the
            // inverted page matrix. An atom that is selected and was pressed before the selection
            // is kept as part of a drag. Every other atom has its selection flags set or cleared
            // by the test, and a MultiAtoms wrapper is returned only when at least one atom
            // qualifies.
            var list = new List<IAtom>();
            for (int i = this.ShapeCount - 1; i > -1; i--)
            {
                var atom = this[i];
                //拖动的情况
                if (atom.IsSelected && atom.IsMouseDownBeforSelect)
                    list.Add(atom);
                else
                {
                    //矩形选中的情况
                    Matrix m = PagePara.Matrix;
                    m.Invert();
                    Rect rrect = rect;
                    rrect.Transform(m);
                    //是否主动移除
                    if (atom.HasMultisSelect(rrect))
                    {
                        if (!list.Contains(atom))
                        {
                            atom.IsSelected = true;
                            atom.IsMultiSelected = true;
                            atom.IsHighlight = true;
                            list.Add(atom);
                        }
                    }
                    else
                    {
                        atom.IsSelected = false;
                        atom.IsHighlight = false;
                        atom.IsMultiSelected = false;
                        list.Remove(atom);
                    }
                }
            }
            if (list.Count >= 1)
                return new MultiAtoms(list);

            return null;

        }

        /// <summary>
        /// 处理画布的钢笔选择事件
        /// </summary>
        /// <param name="geometry"></param>
        /// <returns></returns>
        public IAtom GetMultisSelectAtoms(Geometry geometry, bool isFill = false)
        {
            var list = new List<IAtom>();
            // A null geometry returns null before any selection flag is changed.
            if (geometry == null)
                return null;

            for (int i = this.ShapeCount - 1; i > -1; i--)
            {
                var atom = this[i];
                //拖动的情况
                if (atom.IsSelected && atom.IsMouseDownBeforSelect)
                    list.Add(atom);
                else
                {
                    // For each atom, the inverse of ScaleMatrix followed by the page matrix maps
                    // the screen geometry into the atom's unscaled space; after the call, the
                    // caller's geometry keeps the Transform of whichever atom was tested last.
                    Matrix m = atom.ScaleMatrix;
                    m.Append(PagePara.Matrix);
                    m.Invert();
                    geometry.Transform = new MatrixTransform(m);
                    //是否主动移除
                    if (atom.HasMultisSelect(geometry, isFill))
                    {
                        if (!list.Contains(atom))
                        {
                            atom.IsSelected = true;
                            atom.IsMultiSelected = true;
                            atom.IsHighlight = true;
                            list.Add(atom);
                        }
                    }
                    else
                    {
                        atom.IsSelected = false;
                        atom.IsHighlight = false;
                        atom.IsMultiSelected = false;
                        list.Remove(atom);
                    }
                }
            }
            if (list.Count >= 1)
                return new MultiAtoms(list);


            return null;

        }

        /// <summary>
        /// 清理页所有选中的线段或箭头图元为非选中状态
        /// </summary>
        public void ClearLineShapeSelect()
        {
            // Every atom loses IsMouseDownBeforSelect, and only highlighted atoms are
            // un-highlighted and marked dirty; IsSelected is left unchanged.
            for (int i = this.ShapeCount - 1; i > -1; i--)
            {
                var atom = this[i];
                atom.IsMouseDownBeforSelect = false;
                if (atom.IsHighlight)
                {
                    atom.IsHighlight = false;
                    atom.Dirty = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        public SlidePage Clone()
        {
            // The copy gets a new Id, a cloned PagePara holding only path and size with an
            // identity matrix, and the copied bounds; the background, Ext and thumbnail path are
            // not copied.
            SlidePage ntoi = new SlidePage
            {
                PagePara = PagePara.Clone(),
                AtomMostBottom = this.AtomMostBottom,
                AtomMostLeft = this.AtomMostLeft,
                AtomMostRight = this.AtomMostRight,
                AtomMostTop = this.AtomMostTop
            };
            foreach (var item in Atoms.ToArray())
            {
                // Cloned atoms go through AddShape, which binds each one to the new page's
                // PagePara.
                ntoi.AddShape(item.Clone() as IAtom);
            }
            return ntoi;
        }

        /// <summary>
        /// Builds a copy for thumbnail rendering: null clones and PoemPreview atoms are dropped, an
        /// image clone with no source gets the original atom's Id as its ShapeID, and a line clone
        /// reuses the original atom's Geometry.
        /// </summary>
        public SlidePage CloneUsedByCreatThumb()
        {
            SlidePage ntoi = new SlidePage
            {
                PagePara = PagePara.Clone(),
                AtomMostBottom = this.AtomMostBottom,
                AtomMostLeft = this.AtomMostLeft,
                AtomMostRight = this.AtomMostRight,
                AtomMostTop = this.AtomMostTop
            };
            foreach (var atom in Atoms.ToArray())
            {
                var atom1 = atom.Clone();
                if (atom1 != null)
                {
                    if ((atom1 as IAtom)?.Shape is Shapes.Image imageShape && imageShape.ImageSource == null)
                    {
                        log.InfoFormat($"imageSource is NUll 手动赋值ID 重新生成 ");
                        imageShape.ShapeID = atom.Id;
                        imageShape.ImageSource = imageShape.ImageSource;
                    }

                    //线段漏斗背景透明处理
                    if ((atom1 as IAtom)?.Shape is Shapes.LineShape)
                    {
                        ((IAtom)atom1).Shape.Geometry = atom.Shape.Geometry;
                    }
                    //诗记预览的图片不该出现在缩略图里
                    if (atom1 is PoemPreview)
                        continue;

                    ntoi.AddShape(atom1 as IAtom);
                }
            }
            return ntoi;
        }

        /// <summary>
        /// 释放图元Canvas中关联的资源.
        /// </summary>
        public void Dispose()
        {
            // Atoms are disposed from a snapshot before the collection is cleared; the empty path
            // can drop the cached thumbnail, and the null assignment clears it and raises both
            // change notifications.
            foreach (IAtom atom in Atoms.ToArray())
            {
                atom.Dispose();
            }
            atoms.Clear();
            this.SnapThumbsFilePath = "";
            this.SnapThumbsLocal = null;
        }
    }
    /// <summary>
    /// 页参数
    /// </summary>
    public class PageParameter : NotifyObject
    {
        #region 参数
        /// <summary>
        /// 页文件路径
        /// </summary>
        public string FilePath
        {
            get
            {
                return filePath;
            }

            set
            {
                filePath = value;
            }
        }

        /// <summary>
        /// 页高度
        /// </summary>
        public double Height
        {
            get
            {
                return height;
            }

            set
            {
                height = value;
            }
        }

        /// <summary>
        /// 页宽度
        /// </summary>
        public double Width
        {
            get
            {
                return width;
            }

            set
            {
                width = value;
            }
        }


        /// <summary>
        /// 页平移矩阵
        /// </summary>
        public Transform Transform
        {
            set
            {
                transform = value;
            }
            // The transform is built lazily from the current matrix and cached until Matrix
            // changes. A Transform assigned directly is kept until then, while MatrixInvert always
            // uses the matrix field.
            get { return transform ?? (transform = new MatrixTransform(matrix)); }
        }

        private string filePath;
        private double height;
        private double width;
        private Transform transform;
        private Matrix matrix = Matrix.Identity;

        /// <summary>
        /// 矩阵
        /// </summary>
        public Matrix Matrix
        {
            set
            {
                // Only a changed matrix drops the cached Transform, but PropertyChanged fires on
                // every assignment.
                if (matrix != value)
                {
                    matrix = value;
                    transform = null;
                }

                RaisePropertyChanged(nameof(Matrix));
            }
            get
            {
                return matrix;
            }
        }

        /// <summary>
        /// 矩阵的逆矩阵
        /// </summary>
        public Matrix MatrixInvert
        {
            get
            {
                // The inverse is recomputed on every read; AddShape and ToSlidePage use it to map
                // screen points into page coordinates.
                return MatrixUtil.Invert(matrix);
            }
        }

        /// <summary>
        /// 缩放比
        /// </summary>
        public Size Scal
        {
            get
            {
                // This is the size of the unit square's bounding box under Transform: a scale of 2
                // by 3 gives Size(2, 3), and a uniform scale of 2 rotated 90° gives Size(2, 2).
                var rect = new Rect(new Size(1, 1));
                rect = this.Transform.TransformBounds(rect);
                return new Size(rect.Width, rect.Height);
            }
        }
        #endregion

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        public PageParameter Clone()
        {
            // Only FilePath, Height and Width are copied; the clone's matrix starts as the
            // identity, and its Transform is rebuilt lazily.
            PageParameter ptr = new PageParameter
            {
                FilePath = FilePath,
                Height = Height,
                Width = Width
            };
            return ptr;
        }
    }
    /// <summary>
    /// A marker attribute with no members, so it carries no data of its own.
    /// </summary>
    internal class AtomIgnoreAttribute : Attribute
    {

    }
}
