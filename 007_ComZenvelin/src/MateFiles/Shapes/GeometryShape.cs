/*
 * Keeps a stroke as persisted points and pressure widths and turns it into an ink outline drawn
 * with a sheared tip, minus the union of its eraser shapes. It also builds a wider outline used
 * for hit testing. StylusPoints is rebuilt lazily from points and widths and is the only input
 * UpdateGeometry reads; UpdateGeometry then writes the pressure factors back into widths. HitShape
 * maps the incoming point back through the scale and page matrices before testing it against the
 * click outline.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Internal;
using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using Com.Zenvelin.Extensions;
using Newtonsoft.Json;

namespace Com.Zenvelin.MateFiles.Shapes
{
    public class GeometryShape : LineShape
    {
        public GeometryShape()
        {
           
        }

        public override ShapeType Name {
            get { return ShapeType.geometry; }
        }
        [JsonProperty("points")]
        private List<Point> points = new List<Point>();
        [JsonProperty("widths")]
        private List<float> widths = new List<float>();
        [JsonProperty("erases", NullValueHandling = NullValueHandling.Ignore)]
        private List<EraserShape> erasers = new List<EraserShape>();

        /// <summary>
        /// Returns a fresh list built from StylusPoints; setting it drops the cache so the next
        /// StylusPoints read rebuilds from the new points.
        /// </summary>
        public override List<Point> Points {
            get { return StylusPoints.ConvertAll(x => x.ToPoint()).ToList(); }
            set
            {
                points = value;
                stylusPoints = null;
            }
        }

        /// <summary>
        /// Setting it drops the cache so new pressures take effect on the next StylusPoints read;
        /// UpdateGeometry overwrites this list from the pressures it used.
        /// </summary>
        public List<float> Widths {
            get { return widths; }
            set { widths = value;
            stylusPoints = null;
            }
        }

        protected StylusPointCollection stylusPoints;

        /// <summary>
        /// Rebuilt from points when the cache is null or empty. Each pressure comes from widths but
        /// is capped at 0.5, and 0.5 is used where widths is shorter than points: widths [0.3, 0.9]
        /// over three points gives 0.3, 0.5, 0.5. The setter copies positions back into points; a
        /// null value keeps points so the next read rebuilds from them.
        /// </summary>
        public override StylusPointCollection StylusPoints {
            get {
                if (stylusPoints == null || stylusPoints.Count == 0)
                {
                    stylusPoints = new StylusPointCollection();
                    for (var i = 0; i < points.Count; i++)
                    {
                        var width = i >= widths.Count || widths[i] > 0.5 ? 0.5 : widths[i];
                        var tempPoint = new StylusPoint(points[i].X, points[i].Y, (float)width);
                        stylusPoints.Add(tempPoint);
                    }
                }
                return stylusPoints;
            }
            set
            {
                stylusPoints = value;
                if (value != null)
                {
                    points = new List<Point>(stylusPoints.ConvertAll(x => x.ToPoint()));
                }
            }
        }

        private bool isFirstDraw;

        public bool IsFirstDraw {
            get { return isFirstDraw; }
            set { isFirstDraw = value; }
        }

        public override List<EraserShape> Erasers {
            get { return erasers; }
            set { erasers = value; }
        }

        /// <summary>
        /// Returns 11 on a hit and -1 otherwise, and always -1 while Constants.IsAltimeter or
        /// Constants.IsPPT is set.
        /// </summary>
        public override int HitShape(Point point)
        {
            if (Constants.IsAltimeter || Constants.IsPPT)
            {
                return -1;
            }
            // ScaleMatrix is copied into a local Matrix struct, so appending the page matrix
            // leaves the shape's own scale untouched; the inverse takes a screen point back into
            // stroke coordinates.
            Matrix matrix = ScaleMatrix;
            if (PagePara.Matrix.IsIdentity == false)
            {
                matrix.Append(PagePara.Matrix);
            }
            var p = MatrixUtil.Invert(matrix).Transform(point);
            // A selected shape hits anywhere in Bound. This test uses the point as passed in,
            // while the outline test below uses the mapped point p.
            if (IsSelected)
            {
                if (Bound.Contains(point))
                {
                    return 11;
                }
            }
            if (ClickGeometry != null && ClickGeometry.FillContains(p))
            {
                return 11;
            }
            return -1;
        }

        /// <summary>
        /// Shear used as the stylus tip shape, where y gains 0.7 times x. Matrix is a struct, so
        /// the copies made in UpdateGeometry can be rotated or scaled without changing this field.
        /// </summary>
        private Matrix matrix = new Matrix(1, 0.7, 0, 1, 0, 0);
        private Geometry eraserGeo = Geometry.Empty;
        public override void UpdateGeometry()
        {
            Rect clickBound;
            Geometry strokeGeo = null;
            Geometry clickGeo = null;
            if (StylusPoints.Count > 0)
            {
                var attr = AtomAttr.Line.GetDrawingAttributes();
                var clickAttr = AtomAttr.Line.GetDrawingAttributes();

                // When the page is transformed, the tip is rotated by the angle through which the
                // page matrix turns the x axis, so the tip follows page rotation. In both branches
                // the click tip is only scaled by 1.5.
                if (PagePara.Matrix != Matrix.Identity)
                {
                    Vector dragDir = new Vector(1, 0);
                    Vector scaleDir = Vector.Multiply(dragDir, PagePara.Matrix);
                    var angle = Vector.AngleBetween(dragDir, scaleDir);
                    var m1 = matrix;
                    m1.Rotate(angle);
                    attr.StylusTipTransform = m1;

                    var m2 = matrix;
                    m2.Scale(1.5, 1.5);
                    clickAttr.StylusTipTransform = m2;
                }
                else
                {
                    attr.StylusTipTransform = matrix;
                    var m2 = matrix;
                    m2.Scale(1.5, 1.5);
                    clickAttr.StylusTipTransform = m2;
                }
                // The first update after IsFirstDraw is set uses CreateStrokeGeometry and clears
                // the flag, and later updates use CreateGeometry. Both paths refresh widths from
                // the pressure factors just used.
                if (IsFirstDraw)
                {
                    InkOperation.CreateStrokeGeometry(StylusPoints, attr, true, out strokeGeo, out clickBound);
                    InkOperation.CreateStrokeGeometry(StylusPoints, clickAttr, true, out clickGeo, out clickBound);
                    widths = new List<float>(StylusPoints.ConvertAll(x => x.PressureFactor));
                    IsFirstDraw = false;
                }
                else
                {
                    InkOperation.CreateGeometry(StylusPoints, attr, true, out strokeGeo, out clickBound);
                    InkOperation.CreateGeometry(StylusPoints, clickAttr, true, out clickGeo, out clickBound);
                    widths = new List<float>(StylusPoints.ConvertAll(x => x.PressureFactor));
                }
            }
            // With no stylus points, ClickGeometry becomes null, but Geometry keeps its previous
            // value because it is only assigned when a stroke outline exists.
            ClickGeometry = clickGeo;
            eraserGeo = Geometry.Empty;
            // Every eraser's geometry is unioned, and the union is then cut out of the stroke
            // outline.
            if (erasers != null)
            {
                foreach (var eraser in erasers)
                {
                    eraserGeo = Geometry.Combine(eraserGeo, eraser.GetGemoetry(), GeometryCombineMode.Union, null);
                }
            }
            if (strokeGeo != null)
            {
                Geometry = Geometry.Combine(strokeGeo, eraserGeo, GeometryCombineMode.Exclude, null);
            }
            base.UpdateGeometry();
        }
      

        /// <summary>
        /// Builds a new shape from Name and copies the rendered Geometry, both angles, a cloned
        /// attribute set, size and location; points, widths and erasers are not copied.
        /// </summary>
        public override Shape Clone()
        {
            var _newShape = Shape.TryParse(Name);
            (_newShape as GeometryShape).Geometry = this.Geometry;
            (_newShape as GeometryShape).BaseAngle = this.BaseAngle;
            (_newShape as GeometryShape).CurrentAngle = this.CurrentAngle;
            _newShape.AtomAttr = this.AtomAttr.Clone();
            _newShape.Height = this.Height;
            _newShape.Width = this.Width;
            _newShape.Location = this.Location;
            return _newShape;
        }
    }
}
