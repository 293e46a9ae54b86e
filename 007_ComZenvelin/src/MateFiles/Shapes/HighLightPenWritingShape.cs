/*
 * Keeps a highlighter stroke as persisted points and pressure widths and outlines it with a
 * narrow, tilted tip that follows page rotation. StylusPoints is rebuilt lazily from points and
 * widths with each pressure capped at 0.5. UpdateGeometry builds the drawn outline from it and
 * writes the pressures back into widths. UpdateClickGeometry builds a padded whole-stroke outline
 * plus one outline per run of three points, and HitShape tests against these with rules that
 * depend on selection and the Shift key.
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
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class HighLightPenWritingShape : LineShape
    {
        public override ShapeType Name {
            get { return ShapeType.highLightPen; }
        }
        [Newtonsoft.Json.JsonProperty("points")]
        private List<Point> points = new List<Point>();
        [Newtonsoft.Json.JsonProperty("widths")]
        private List<float> widths = new List<float>();
        [Newtonsoft.Json.JsonProperty("erases", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        private List<EraserShape> erasers = new List<EraserShape>();

        /// <summary>
        /// Returns a fresh list built from StylusPoints; setting it or Widths drops the cache so
        /// the next read rebuilds from the stored lists.
        /// </summary>
        public override List<Point> Points {
            get { return StylusPoints.ConvertAll(x => x.ToPoint()).ToList(); }
            set
            {
                points = value;
                stylusPoints = null;
            }
        }

        public List<float> Widths {
            get { return widths; }
            set { widths = value;
            stylusPoints = null;
            }
        }

        protected StylusPointCollection stylusPoints;

        /// <summary>
        /// Rebuilt lazily when the cache is null or empty, and a missing width or one above 0.5
        /// becomes 0.5. The setter copies positions back into points unless it is given null.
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
        /// Returns 11 on a hit and -1 otherwise, and -1 while Constants.IsAltimeter or
        /// Constants.IsPPT is set. The point is mapped back through the scale and page matrices
        /// before either test.
        /// </summary>
        public override int HitShape(Point point)
        {
            if (Constants.IsAltimeter || Constants.IsPPT)
            {
                return -1;
            }
            Matrix matrix = ScaleMatrix;
            if (PagePara.Matrix.IsIdentity == false)
            {
                matrix.Append(PagePara.Matrix);
            }
            var p = MatrixUtil.Invert(matrix).Transform(point);
            // A selected shape hits anywhere in Bound unless the modifiers are exactly Shift;
            // Shift combined with another key still counts as not Shift here.
            if (IsSelected)
            {
                if (Bound.Contains(p) && Keyboard.Modifiers != ModifierKeys.Shift)
                {
                    return 11;
                }
            }
            // The click outline only counts for an unselected shape or while exactly Shift is
            // held, so a selected shape without Shift hits through Bound alone.
            if (ClickGeometry != null && ClickGeometry.FillContains(p))
            {
                if (!IsSelected || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    return 11;
                }
            }
            return -1;
        }

        private Geometry eraserGeo = Geometry.Empty;
        public override void UpdateGeometry()
        {
            // While the shape is moving, the outline is not rebuilt and Geometry keeps its last
            // value.
            if (Moving)
            {
                return;
            }
            Rect clickBound;
            Geometry strokeGeo = null;
            if (StylusPoints.Count > 0)
            {
                // The tip is squeezed to 0.45 of its width and then rotated by -15 degrees. Matrix
                // is a struct, so matrix1 below gets the extra page rotation without altering
                // matrix.
                var matrix = new Matrix();
                matrix.Scale(0.45, 1);
                matrix.Rotate(-15);
                var attr = AtomAttr.Line.GetDrawingAttributes();

                // The page rotation is read as the angle through which the page matrix turns the x
                // axis.
                if (PagePara.Matrix != Matrix.Identity)
                {
                    Vector dragDir = new Vector(1, 0);
                    Vector scaleDir = Vector.Multiply(dragDir, PagePara.Matrix);
                    var angle = Vector.AngleBetween(dragDir, scaleDir);
                    var matrix1 = matrix;
                    matrix1.Rotate(angle);
                    attr.StylusTipTransform = matrix1;
                }
                else
                {
                    attr.StylusTipTransform = matrix;
                }
                InkOperation.CreateGeometry(StylusPoints, attr, true, out strokeGeo, out clickBound);
                widths = new List<float>(StylusPoints.ConvertAll(x => x.PressureFactor));
            }
            // With no stylus points, Geometry becomes null.
            Geometry = strokeGeo;
            base.UpdateGeometry();
        }
        public override void UpdateClickGeometry()
        {
            Rect clickBound;
            List<Geometry> clickGeoList = new List<Geometry>();
            Geometry clickBoundGeo = null;
            if (StylusPoints.Count > 0)
            {
                var matrix = new Matrix();
                matrix.Scale(0.45, 1);
                matrix.Rotate(-15);
                var clickAttr = AtomAttr.Line.GetDrawingAttributes();
                // Ten units of padding are divided by the page scale and then expressed as a
                // factor on the tip width: width 20 at page scale 2 gives padding 5 and scale 25 /
                // 20 = 1.25.
                double padding = 10 / PagePara.Scal.Width;
                double scale = (clickAttr.Width + padding) / clickAttr.Width;
                if (PagePara.Matrix != Matrix.Identity)
                {
                    Vector dragDir = new Vector(1, 0);
                    Vector scaleDir = Vector.Multiply(dragDir, PagePara.Matrix);
                    var angle = Vector.AngleBetween(dragDir, scaleDir);
                    var m2 = matrix;
                    m2.Rotate(angle);
                    m2.Scale(scale, scale);
                    clickAttr.StylusTipTransform = m2;
                }
                else
                {
                    matrix.Scale(scale, scale);
                    clickAttr.StylusTipTransform = matrix;
                }

                // Reads the stored points and widths directly, not the cached StylusPoints, in
                // runs of three. Seven points give runs 0 to 2, 3 to 5 and 6, and each run becomes
                // its own outline in ClickGeometryList.
                for (int i = 0; i < points.Count; i += 3)
                {
                    var stylusPoints = new StylusPointCollection();
                    Geometry clickGeo = null;
                    for (int j = 0; j < 3; j++)
                    {
                        int pointIndex = i + j;
                        if ((pointIndex + 1) > points.Count)
                            break;
                        // Same pressure cap as in StylusPoints: a missing width or one above 0.5
                        // becomes 0.5.
                        var width = pointIndex >= widths.Count || widths[pointIndex] > 0.5 ? 0.5 : widths[pointIndex];
                        var tempPoint = new StylusPoint(points[pointIndex].X, points[pointIndex].Y, (float)width);
                        stylusPoints.Add(tempPoint);
                    }
                    InkOperation.CreateGeometry(stylusPoints, clickAttr, true, out clickGeo, out clickBound);
                    clickGeoList.Add(clickGeo);
                }
                // The whole stroke is also outlined with the padded tip for ClickGeometry; with no
                // points the list is empty and ClickGeometry is null.
                InkOperation.CreateGeometry(StylusPoints, clickAttr, true, out clickBoundGeo, out clickBound);
            }
            ClickGeometryList = clickGeoList;
            ClickGeometry = clickBoundGeo;
        }
    }
}
