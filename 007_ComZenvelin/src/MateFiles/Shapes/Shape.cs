/*
 * Holds the style, position, size and rotation of one drawing element, and lets derived types
 * supply the geometry and the rendering. Most appearance data is stored inside AtomAttr, so
 * LineSize, LineColor, Rotate and ScaleMatrix read and write that object, and JSON output is
 * limited to members marked JsonProperty. Geometry is built lazily through the virtual
 * UpdateGeometry, and Bound, Center, OutLine and the hit and selection tests all derive from it. A
 * static registry maps each ShapeType to a concrete derived class by scanning this assembly once.
 * TryParse and Clone use that registry to create instances of the right type.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using System.Windows.Shapes;
using TextBox = System.Windows.Controls.TextBox;

namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 图形
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Shape : CommentsFllowBase
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private RectangleGeometry _outline;
        /// <summary>
        /// One RectangleGeometry is reused. Each read refreshes its rect from Bound and its
        /// rotation around the bound center, so a returned object changes with later reads.
        /// </summary>
        public override RectangleGeometry OutLine
        {
            get
            {
                if (_outline == null)
                {
                    _outline = new RectangleGeometry();
                }
                _outline.Rect = Bound;
                var p = Bound.Center();
                var rt = new RotateTransform(Rotate, p.X, p.Y);
                _outline.Transform = rt;
                return _outline;
            }
        }
        /// <summary>
        /// 画图形的类型（官方提供）
        /// </summary>
        public virtual ShapeType Name => ShapeType.none;
        private AtomAttribute atomAttr = new AtomAttribute();
        [JsonProperty("style")]
        public virtual AtomAttribute AtomAttr
        {
            // A null style is replaced by the default attribute on first read, and that value is
            // kept.
            get => atomAttr ?? (atomAttr = AtomAttribute.DefaultDrawingAttribute);
            set
            {
                atomAttr = value;
            }
        }

        /// <summary>
        /// 所属父元素的画笔样式
        /// </summary>
        public AtomAttribute ParentDrawingAttr { get; set; }

        /// <summary>
        /// 该图形是否已经被锁定
        /// </summary>
        public bool Locked { get; set; }

        private bool resizable = true;
        public virtual bool Resizable
        {
            get => resizable;
            set => resizable = value;
        }

        public virtual bool KeepScale => false;

        /// <summary>
        /// 指示该图形是否允许旋转
        /// </summary>
        public virtual bool CanRotate => true;

        /// <summary>
        /// 指示该图形是否支持点修改
        /// </summary>
        public virtual bool CanTransPoint => false;

        public virtual MenuType MenuType => MenuType.CanNone;

        /// <summary>
        /// Cache behind Geometry; null means it must be rebuilt.
        /// </summary>
        protected Geometry geometry;

        /// <summary>
        /// 该图形的几何轮廓
        /// </summary>
        public Geometry Geometry
        {
            // A null cache marks the shape dirty and asks the derived UpdateGeometry to rebuild
            // it. If that override builds nothing, null is returned.
            get
            {
                if (geometry == null)
                {
                    Dirty = true;
                    UpdateGeometry();
                }

                return geometry;
            }
            set
            {
                geometry = value;
            }
        }
        public string PageFilePath => PagePara.FilePath;

        public Transform PageTransform => PagePara.Transform;

        bool select;
        public virtual bool IsSelected
        {
            // Only a real change marks the shape for redraw.
            set
            {
                if (select != value)
                {
                    select = value;
                    Dirty = true;
                }
            }
            get => select;
        }
        bool isMultiSelected;
        public virtual bool IsMultiSelected
        {
            // Copies the value into IsHighlight; unlike IsSelected, it does not set Dirty.
            set
            {
                if (isMultiSelected != value)
                {
                    isMultiSelected = value;
                    IsHighlight = value;
                }
            }
            get => isMultiSelected;
        }
        /// <summary>
        /// 一个图形的中心坐标
        /// </summary>
        public Point Center => Bound.TopLeft + new Vector(Bound.Width / 2, Bound.Height / 2);

        /// <summary>
        /// 指示图形是否变的标志, 当图形发生改变时程序自动设置该变量
        /// </summary>
        public bool Dirty { get; set; } = true;

        private Rect mouseDownRect = Rect.Empty;

        /// <summary>
        /// 该图形的边界矩形
        /// </summary>
        public virtual Rect Bound
        {
            get
            {
                // Without an application there is no dispatcher, so an empty rect is returned.
                if (Application.Current == null)
                {
                    return Rect.Empty;
                }
                // Geometry is a WPF object tied to the UI thread. Reads from other threads are
                // marshalled with a synchronous Invoke, which re-enters this getter on the UI
                // thread.
                if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
                {
                    Rect rect = Rect.Empty;
                    if (Application.Current == null)
                    {
                        return Rect.Empty;
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        rect = Bound;
                    });
                    return rect;
                }
                else
                {
                    // Bounds of the untransformed geometry; rotation held in ScaleMatrix is not
                    // applied.
                    return Geometry != null ? this.Geometry.Bounds : Rect.Empty;
                }
            }
        }

        /// <summary>
        /// //此图形的宽度
        /// </summary>
        private double width = -1;
        /// <summary>
        /// The default of -1 marks an unset width; LineShape treats any value of 0 or below as
        /// unset.
        /// </summary>
        public virtual double Width
        {
            get { return width; }
            set
            {
                if (width != value)
                {
                    width = value;
                }

            }
        }

        /// <summary>
        /// 此图形的高
        /// </summary>
        private double height = -1;
        public virtual double Height
        {
            get { return height; }
            set
            {
                if (height != value)
                {
                    height = value;
                }

            }
        }

        /// <summary>
        /// 图形的位置(左上角的点)
        /// </summary>
        protected Point location;
        public virtual Point Location
        {
            get { return location; }
            set
            {
                // Changing location drops the cached geometry so it is rebuilt at the new place.
                // LineShape is excluded because its points are moved separately and its geometry
                // must survive the move.
                if (location != value)
                {
                    location = value;
                    if (!(this is LineShape))
                    {
                        geometry = null;
                    }
                }
            }
        }

        /// <summary>
        /// 记录图形的变换矩阵
        /// </summary>
        public virtual Matrix ScaleMatrix
        {
            // When only a rotation is known, a rotation matrix is built and stored in AtomAttr. It
            // turns about the bound center, or the origin if Bound is empty. Later reads return
            // the stored matrix even if Bound moves.
            get
            {
                if (AtomAttr.ShapeTransform.Matrix.IsIdentity && Rotate != 0)
                {
                    var matrix = Matrix.Identity;
                    if (!Bound.IsEmpty)
                    {
                        var p = Bound.Center();
                        matrix.RotateAt(Rotate, p.X, p.Y);
                    }
                    else
                    {
                        matrix.Rotate(Rotate);
                    }
                    AtomAttr.ShapeTransform.Matrix = matrix;
                }
                return AtomAttr.ShapeTransform.Matrix;
            }
            set
            {
                AtomAttr.ShapeTransform.Matrix = value;
            }
        }

        /// <summary>
        /// 记录图形的旋转角度
        /// </summary>
        public virtual double Rotate
        {
            get
            {
                return AtomAttr.ShapeTransform.Rotate;
            }
            set
            {
                // The angle is reduced modulo 360 and rounded to 5 places. The C# remainder keeps
                // the sign, so 370 becomes 10 and -30 stays -30.
                var angle = Math.Round(value % 360, 5);
                AngleChange = angle;
                AtomAttr.ShapeTransform.Rotate = angle;
            }
        }

        [JsonIgnore]
        public double AngleChange { get; set; }
        /// <summary>
        /// 绘图的线条粗细
        /// </summary>
        [JsonProperty("linethickness")]
        public double LineSize
        {
            get
            {
                // 修复图片线条宽度在模型中的问题
                if (this.Name == ShapeType.image)
                {
                    // Images report -1 and also write -1 into the style, so serializing an image
                    // stores -1.
                    AtomAttr.Line.Width = -1;
                    return -1;
                }
                return AtomAttr.Line.Width;
            }
            set
            {
                AtomAttr.Line.Width = value;
            }
        }

        /// <summary>
        /// 绘图的线条颜色
        /// </summary>
        [JsonProperty("linecolor")]
        public Color LineColor
        {
            get => AtomAttr.Line.Stroke;
            set
            {
                AtomAttr.Line.Stroke = value;
            }
        }

        /// <summary>
        /// 父atom的id
        /// </summary>
        [JsonProperty("parentid")]
        public string ParentId { get; set; }

        private PageParameter pagePara;
        public virtual PageParameter PagePara
        {
            // Created on first read when none was assigned.
            get => pagePara ?? (pagePara = new PageParameter());
            set
            {
                pagePara = value;

            }
        }

        public bool IsHighlight { get; set; }

        public Shape() { }

        /// <summary>
        /// Registry from ShapeType to concrete class, filled once by InitPacketTypes.
        /// </summary>
        static readonly Dictionary<ShapeType, Type> allShapeTypes = new Dictionary<ShapeType, Type>();
        private static readonly Type _typeofThis = typeof(Atom);
        /// <summary>
        /// 从字符串类型创建 Shape
        /// (实际的效果是返回 shape 的子类)
        /// </summary>
        public static Shape TryParse(ShapeType name)
        {
            // GetType falls back to typeof(Shape), so an unknown name yields a plain Shape
            // instance.
            var matchedType = GetType(name);
            if (matchedType != null)
            {
                return (Shape)Activator.CreateInstance(matchedType);
            }
            return null;
        }

        /// <summary>
        /// 获取已有的图形
        /// </summary>
        public static Type GetType(ShapeType name)
        {
            if (allShapeTypes.Count < 1)
            {
                InitPacketTypes();
            }
            // Unregistered names map to the base Shape type.
            return allShapeTypes.ContainsKey(name) ? allShapeTypes[name] : typeof(Shape);
        }

        private static void InitPacketTypes()
        {
            // Double-checked locking: the count is checked before and after taking the lock, so
            // the scan runs once even when several threads arrive together.
            if (allShapeTypes.Count == 0)
            {
                lock (allShapeTypes)
                {
                    if (allShapeTypes.Count == 0)
                    {
                        var baseType = typeof(Shape);
                        var asm = Assembly.GetAssembly(baseType);
                        foreach (var t in asm.GetTypes())
                        {
                            // Every concrete subclass in this assembly without AtomIgnoreAttribute
                            // is instantiated through its parameterless constructor, just to read
                            // its Name.
                            if (t.IsClass && !t.IsAbstract && baseType.IsAssignableFrom(t) && !t.IsDefined(typeof(AtomIgnoreAttribute), false))
                            {
                                var p = (Shape)Activator.CreateInstance(t);
                                // Types reporting none are skipped. If two types report the same
                                // Name, the one found later wins.
                                if (p.Name != ShapeType.none)
                                    allShapeTypes[p.Name] = t;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 命中图形
        /// </summary>
        public virtual int HitShape(Point point)
        {
            // Matrix is a value type, so appending the page matrix to m leaves ScaleMatrix
            // unchanged. The point is mapped back through the inverse and tested against the
            // untransformed Bound.
            var m = ScaleMatrix;
            if (!PagePara.Matrix.IsIdentity)
                m.Append(PagePara.Matrix);
            var inverse = MatrixUtil.Invert(m).Transform(point);
            // Returns BoundRect.Content on a hit and -1 otherwise.
            return Bound.Contains(inverse) ? BoundRect.Content : -1;
        }

        /// <summary>
        /// 克隆
        /// </summary>
        public virtual Shape Clone()
        {
            // AtomAttr is cloned, while UnionAtoms, Owner and PagePara are assigned as they are.
            var shape = TryParse(Name);
            shape.UnionAtoms = this.UnionAtoms;
            shape.IsDisposing = this.IsDisposing;
            shape.EditType = this.EditType;
            shape.Owner = this.Owner;
            shape.AtomAttr = AtomAttr.Clone();
            // Size is set before Location. Setting Location clears the cached geometry for
            // non-line shapes, so the clone rebuilds it.
            shape.Height = Height;
            shape.Width = Width;
            shape.Rotate = Rotate;
            shape.Location = Location;
            shape.LineColor = LineColor;
            shape.LineSize = LineSize;
            shape.PagePara = PagePara;
            return shape;
        }

        /// <summary>
        /// 移动到新矩形
        /// </summary>
        /// <param name="newRect"></param>
        /// <returns></returns>
        public virtual void MoveTo(Rect newRect, int index = 0)
        {
            // The translation is measured from the old location. The old location is the scale
            // center, and the new rect's center is the rotation pivot.
            Vector v = newRect.Location - this.Location;
            var pivot = newRect.Center();
            var originRotateCenter = Location;
            // One factor taken from the width only. Example: Width 200 moved to a width of 100
            // gives 0.5.
            double scaleX = newRect.Size.Width / this.Width;
            Location = newRect.Location;
            // Setting Location cleared the cached geometry, so Bound is rebuilt here before Width
            // and Height change. Differences of 0.1 or less count as no resize, and the factor
            // becomes 1.
            bool notSameSizeWidth = Math.Abs(newRect.Size.Width - Bound.Size.Width) > 0.1;
            bool notSameSizeHeight = Math.Abs(newRect.Size.Height - Bound.Size.Height) > 0.1;

            if ((notSameSizeWidth || notSameSizeHeight) && newRect.Height != 0 && newRect.Width != 0)
            {
                Width = Math.Round(newRect.Width, 3);
                Height = Math.Round(newRect.Height, 3);
            }
            else
            {
                scaleX = 1;
            }
            // Translate performs the change, using the current Rotate as the angle.
            Translate(v, scaleX, originRotateCenter, pivot, index, Rotate);
        }

        public virtual void MoveTo(Rect newRect, Matrix matrix, int index = 0)
        {
            Location = newRect.Location;
            var size = newRect.Size;
            // Exact size comparison with no tolerance; no scale factor is derived on this path.
            if (!size.Equals(Bound.Size))
            {
                Width = System.Math.Round(newRect.Width, 3);
                Height = System.Math.Round(newRect.Height, 3);
            }
        }

        /// <summary>
        /// No-op in the base class.
        /// </summary>
        public virtual void MoveTo(Point newPnt) { }

        /// <summary>
        /// 由派生类具体实现将该图形绘制到指定的绘图图面 DrawingContext
        /// </summary>
        /// <param name="drawingContext">绘图图面</param>
        public virtual void OnRender(DrawingContext drawingContext)
        {
            if (!Dirty)
            {
                return;
            }
            // Odd integer line widths are snapped with a half-pixel guideline so the line stays
            // crisp.
            if (Convert.ToInt32(AtomAttr.Line.Width) % 2 == 1)
            {
                drawingContext.PushGuidelineSet(new GuidelineSet(new double[] { -0.5, 0.5 }, new double[] { 0.5, -0.5 }));
            }
            // The style is cloned so the parent override does not alter this shape's stored style.
            var attrs = AtomAttr.Clone();

            if (ParentDrawingAttr != null)
            {
                attrs = AtomAttribute.OverrideAttribute(ParentDrawingAttr, attrs);
            }
            var pen = attrs.GetPen();

            var brush = attrs.GetBrush(PageFilePath);

            var transform = attrs.GetTransform();

            // The page transform is outermost, then the shape's own transform. DrawOperaPoint runs
            // inside both, so handles are drawn in shape coordinates.
            drawingContext.PushTransform(PageTransform);
            drawingContext.PushTransform(transform);

            // 模型绘制
            drawingContext.DrawGeometry(brush, pen, Geometry);

            DrawOperaPoint(drawingContext);
            drawingContext.Pop();
            drawingContext.Pop();
            // The width is read again to decide on the extra Pop. It must not change during
            // drawing, or the pushes and pops fall out of step.
            if (Convert.ToInt32(AtomAttr.Line.Width) % 2 == 1)
            {
                drawingContext.Pop();
            }
            // Cleared only after drawing, so an exception while drawing leaves the shape dirty.
            Dirty = false;
        }

        /// <summary>
        /// Hook for derived types to draw editing handles; empty here.
        /// </summary>
        protected virtual void DrawOperaPoint(DrawingContext drawingContext)
        {

        }

        #region 更新实现方法
        /// <summary>
        /// 更新Geometry几何轮廓
        /// </summary>
        public virtual void UpdateGeometry() { }
        #endregion
        /// <summary>
        /// 刷新操作
        /// </summary>
        public virtual void RefleshOpera()
        {
            // Resets every line shape among the union atoms to its non-editing state. The Dirty
            // flag set here is this shape's own, not the line's.
            foreach (var atom in UnionAtoms)
            {
                if (atom.Shape is LineShape lineShape)
                {

                    lineShape.Moving = false;
                    lineShape.LineMatrix = Matrix.Identity;
                    lineShape.Geometry = null;
                    Dirty = true;
                    lineShape.UpdateGeometry();
                    lineShape.ClickGeometry = null;
                }
            }
        }

        public virtual bool ShapeEquals(object obj)
        {
            // Equality is by JSON text, so only JsonProperty members count. A null argument
            // compares as an empty string.
            return string.Equals(obj?.ToString() ?? "", this?.ToString() ?? "");
        }

        public override string ToString()
        {
            // Only members marked JsonProperty are serialized, because the class opts in. Reading
            // LineSize of an image writes -1 into its style.
            return JsonConvert.SerializeObject(this);
        }

        public virtual System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer(Atom atom)
        {
            return new AtomPeer(atom);
        }

        /// <summary>
        /// 判断是否已经被选中更多
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public virtual bool HasMultisSelect(Rect rect)
        {
            // 转换坐标
            var geometry = new System.Windows.Media.RectangleGeometry();
            // The box is transformed by ScaleMatrix before testing, so a rotated shape is matched
            // by its turned box.
            geometry.Rect = Bound;
            geometry.Transform = new MatrixTransform(ScaleMatrix);

            var selectGeometry = new RectangleGeometry(rect);
            var isContainsDetail = selectGeometry.FillContainsWithDetail(geometry);
            return isContainsDetail != IntersectionDetail.Empty;
        }

        public virtual bool HasMultisSelect(Geometry geometry, bool isFill = false)
        {
            // Uses the untransformed Bound, unlike the Rect overload.
            var geometry1 = new System.Windows.Media.RectangleGeometry(Bound);

            var isContainsDetail = IntersectionDetail.Empty;
            if (isFill)
            {
                // Fill mode asks whether this shape's box contains the given geometry. Stroke mode
                // asks whether the given geometry's stroke, with a default Pen, touches the box.
                isContainsDetail = geometry1.FillContainsWithDetail(geometry);
            }
            else
            {
                isContainsDetail = geometry.StrokeContainsWithDetail(new Pen(), geometry1);

            }
            return isContainsDetail != IntersectionDetail.Empty;
        }


        public virtual void Dispose()
        {
            // Releases union atoms; LineShape runs its own cleanup around this.
            RemoveAllUnionAtom();
        }
    }
}
