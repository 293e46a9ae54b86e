/*
 * Holds a freehand ink stroke as parallel lists of points and per-point widths, which are
 * serialized as "points" and "widths". StylusPoints is built lazily from these lists, and setting
 * Points or Widths clears the cached collection. UpdateGeometry turns the stylus points into
 * outline geometry through InkOperation and writes the pressure factors back into widths.
 * UpdateClickGeometry builds a widened hit geometry for the whole stroke and for chunks of three
 * points. HitShape maps the incoming point back through the inverse of the scale and page matrices
 * before testing it.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Internal;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 涂鸦墨迹形状
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class WritingShape : LineShape
    {
        [JsonProperty("points")]
        private List<Point> points = new List<Point>();
        [JsonProperty("widths")]
        private List<float> widths = new List<float>();

        /// <summary>
        /// 墨迹
        /// </summary>
        protected StylusPointCollection stylusPoints;


        /// <summary>
        /// When true, the next UpdateGeometry uses CreateStrokeGeometry once and then clears the
        /// flag.
        /// </summary>
        private bool isFirstDraw = false;
        /// <summary>
        /// 擦除部分列表
        /// </summary>
        [JsonProperty("erases", NullValueHandling = NullValueHandling.Ignore)]
        private List<EraserShape> erasers = new List<EraserShape>();
        private Geometry eraserGeo = Geometry.Empty;

        public override ShapeType Name => ShapeType.polyLine;

        public override List<Point> Points
        {
            // Reading Points may rebuild StylusPoints and returns a new list each time.
            get => StylusPoints.ConvertAll(x =>
            {
                return x.ToPoint();
            }).ToList();

            set
            {
                // Replacing the points keeps the old widths; the cache is rebuilt on the next
                // read.
                points = value; stylusPoints = null;
            }
        }

        public List<float> Widths
        {
            get => widths;
            set { widths = value; stylusPoints = null; }
        }

        public override StylusPointCollection StylusPoints
        {
            get
            {
                // An empty cached collection is rebuilt from points just like a null one.
                if (stylusPoints == null || stylusPoints.Count == 0)
                {
                    stylusPoints = new StylusPointCollection();
                    for (int i = 0; i < points.Count; i++)
                    {
                        // Pressures above 0.5, and positions past the end of widths, become 0.5.
                        // For example, widths [0.3, 0.8] with three points give pressures 0.3, 0.5
                        // and 0.5.
                        double w = (i < widths.Count && widths[i] <= 0.5) ? widths[i] : 0.5;
                        StylusPoint sp = new StylusPoint(points[i].X, points[i].Y, (float)w);
                        stylusPoints.Add(sp);
                    }
                }
                return stylusPoints;
            }
            set
            {
                stylusPoints = value;
                // Points are replaced from the new collection but widths are left as they were; a
                // null value keeps the points, so the next read rebuilds from them.
                if (value != null)
                {
                    points = new List<Point>(value.ConvertAll(x => x.ToPoint()));
                }
            }
        }

        public bool IsFirstDraw { get => isFirstDraw; set => isFirstDraw = value; }
        public override List<EraserShape> Erasers { get => erasers; set => erasers = value; }

        public WritingShape() { }

        public override int HitShape(Point point)
        {
            // Hit testing is disabled while either of these Constants flags is set.
            if (Constants.IsAltimeter || Constants.IsPPT)
            {
                return -1;
            }

            // Matrix is a value type, so appending to this local copy does not change ScaleMatrix.
            var matrix = ScaleMatrix;
            if (!PagePara.Matrix.IsIdentity)
            {
                matrix.Append(PagePara.Matrix);
            }

            // The inverse maps the pointer into the shape's own coordinates; with a scale of 2 and
            // an identity page matrix, the point (20,10) becomes (10,5).
            Point destPoint = MatrixUtil.Invert(matrix).Transform(point);
            // When selected, anywhere inside the bound counts as a hit unless Shift is the only
            // modifier held.
            if (IsSelected && Bound.Contains(destPoint) && Keyboard.Modifiers != ModifierKeys.Shift)
            {
                return (int)HitButton.RotateButtons;
            }

            // When unselected or when Shift is held, only the widened stroke outline counts as a
            // hit.
            if (ClickGeometry != null && ClickGeometry.FillContains(destPoint) && (!IsSelected || Keyboard.Modifiers == ModifierKeys.Shift))
            {
                return (int)HitButton.RotateButtons;
            }

            return -1;
        }

        public override void UpdateGeometry()
        {
            // While moving, the existing geometry is kept and not rebuilt.
            if (Moving)
            {
                return;
            }

            Rect bounds;

            Geometry geometry = null;
            // With no points, the current Geometry is left as it is.
            if (StylusPoints.Count > 0)
            {
                if (isFirstDraw)
                {
                    InkOperation.CreateStrokeGeometry(StylusPoints, AtomAttr.Line.GetDrawingAttributes(), true,
                        out geometry, out bounds);
                    // Widths is assigned through the field, so the cached stylus points survive;
                    // both branches do this.
                    widths = StylusPoints.ConvertAll(x =>
                    {
                        return x.PressureFactor;
                    }).ToList();
                    IsFirstDraw = false;
                }
                else
                {
                    InkOperation.CreateGeometry(StylusPoints, AtomAttr.Line.GetDrawingAttributes(), true, out geometry, out bounds);
                    widths = StylusPoints.ConvertAll(x =>
                    {
                        return x.PressureFactor;
                    }).ToList();

                }
                Geometry = geometry;
                base.UpdateGeometry();
            }
        }

        public override void UpdateClickGeometry()
        {
            Rect clickBounds;
            var clickGeometries = new List<Geometry>();
            Geometry clickGeometry = null;
            // The 10-unit margin is divided by the page scale and turned into a tip scale factor;
            // a line width of 4 at scale 1 gives expand 10 and expandScale 3.5.
            var expand = 10.0 / PagePara.Scal.Width;
            var expandScale = (AtomAttr.Line.GetDrawingAttributes().Width + expand) / AtomAttr.Line.GetDrawingAttributes().Width;
            if (StylusPoints.Count > 0)
            {
                var da = AtomAttr.Line.GetDrawingAttributes();
                da.StylusTipTransform = new Matrix { M11 = expandScale, M22 = expandScale };
                // Points are taken three at a time without overlap, so seven points give the
                // chunks [0,1,2], [3,4,5] and [6].
                for (var j = 0; j < points.Count; j += 3)
                {
                    var clickCollPoints = new StylusPointCollection();
                    Geometry subClickGeometry = null;
                    for (var index = 0; index < 3; index++)
                    {
                        var suTemp = j + index;
                        if (suTemp + 1 > points.Count) break;
                        double w = (suTemp < widths.Count && widths[suTemp] <= 0.5) ? widths[suTemp] : 0.5;

                        StylusPoint sp = new StylusPoint(points[suTemp].X, points[suTemp].Y, (float)w);
                        clickCollPoints.Add(sp);
                    }

                    InkOperation.CreateGeometry(clickCollPoints, da, true, out subClickGeometry, out clickBounds);
                    clickGeometries.Add(subClickGeometry);
                }

                // The whole-stroke hit geometry is built with the same widened tip; both results
                // are stored together.
                InkOperation.CreateGeometry(StylusPoints, da, true, out clickGeometry, out clickBounds);
                ClickGeometryList = clickGeometries;
                ClickGeometry = clickGeometry;
            }
        }


        public override void MoveTo(double offsetX, double offsetY)
        {
            base.MoveTo(offsetX, offsetY);
        }
    }
}
