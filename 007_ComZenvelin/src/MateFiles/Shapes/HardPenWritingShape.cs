/*
 * A hand-drawn pen stroke stores its points and per-point widths, serializes them as JSON, and
 * rebuilds a stylus point collection from them on demand. When the stroke is drawn, its geometry
 * comes from InkOperation using a pen tip that is sheared by a fixed matrix and turned to follow
 * the page rotation. A second, wider geometry, built both whole and in chunks of three points, is
 * used for hit testing. The points, widths and cached stylus points are kept in step. Setting
 * points or widths clears the cache. Rebuilding geometry writes the pressures back into the
 * widths.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Internal;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MateFiles.Shapes.Multipoint;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Enums;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using Com.Zenvelin.Constant;

namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// Only members marked JsonProperty are serialized, so the cached stylus points, tip matrix and
    /// flags are not saved.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class HardPenWritingShape : LineShape
    {
        /// <summary>
        /// Raw stroke points. They run parallel to widths by index, and widths may be shorter than
        /// this list.
        /// </summary>
        [JsonProperty("points")]
        private List<Point> points = new List<Point>();
        [JsonProperty("widths")]
        private List<float> widths = new List<float>();
        [JsonProperty("erases", NullValueHandling = NullValueHandling.Ignore)]
        private List<EraserShape> erasers = new List<EraserShape>();
        /// <summary>
        /// Cache built from points and widths by the StylusPoints getter; null or empty means it
        /// must be rebuilt.
        /// </summary>
        protected StylusPointCollection stylusPoints;
        /// <summary>
        /// Tip transform that shears the tip: the tip point (1,0) maps to (1,0.7) while (0,1) stays
        /// put. Because Matrix is a struct, the methods below rotate and scale copies and never
        /// change this field.
        /// </summary>
        private Matrix matrix = new Matrix(1, 0.7, 0, 1, 0, 0);
        /// <summary>
        /// Read by UpdateGeometry to choose between the two InkOperation calls, then reset to false
        /// there.
        /// </summary>
        private bool isFirstDraw = false;   //是否是第一次绘制
        private Geometry eraserGeo = Geometry.Empty;

        public override ShapeType Name
        {
            get
            {
                return ShapeType.strokePlusLine;
            }
        }

        public override List<Point> Points
        {
            get
            {
                // Comes from the stylus collection, so the result reflects its points rather than
                // the raw list when they differ.
                return StylusPoints.ConvertAll(x => x.ToPoint()).ToList();
            }

            set
            {
                // Clearing the cache makes the next StylusPoints read rebuild from the new points
                // and the current widths.
                points = value;
                stylusPoints = null;
            }
        }

        public List<float> Widths
        {
            get
            {
                return widths;
            }

            set
            {
                widths = value;
                // Also clears the cache so that new widths take effect as pressures on the next
                // read.
                stylusPoints = null;
            }
        }

        public override StylusPointCollection StylusPoints
        {
            get
            {
                // An empty collection also counts as stale, so a stroke with no points rebuilds an
                // empty collection on every read.
                if (stylusPoints == null || stylusPoints.Count == 0)
                {
                    stylusPoints = new StylusPointCollection();
                    for (var i = 0; i < points.Count; i++)
                    {
                        // Pressure is capped at 0.5 and defaults to 0.5 when no width exists: a
                        // width of 0.8 gives 0.5, 0.3 stays 0.3, and an index past the widths list
                        // gives 0.5.
                        var width = i >= widths.Count || widths[i] > 0.5f ? 0.5f : widths[i];
                        var newPoint = new StylusPoint(points[i].X, points[i].Y, width);
                        stylusPoints.Add(newPoint);
                    }
                }
                return stylusPoints;
            }
            set
            {
                stylusPoints = value;
                if (value != null)
                {
                    // Points are replaced from the new collection but widths are left as they
                    // were; UpdateGeometry later rewrites widths from the pressures.
                    points = new List<Point>(stylusPoints.ConvertAll(x => x.ToPoint()));
                }
            }
        }

        public bool IsFirstDraw
        {
            get { return isFirstDraw; }
            set { isFirstDraw = value; }
        }

      

        public override List<EraserShape> Erasers
        {
            get { return erasers; }
            set { erasers = value; }
        }

        public HardPenWritingShape() : base()
        {
        }

        public override int HitShape(Point point)
        {
            // Under either global mode flag the stroke can never be hit.
            if (Constants.IsAltimeter || Constants.IsPPT)
            {
                return -1;
            }

            // ScaleMatrix returns a struct copy, so appending the page matrix changes only this
            // local value. Inverting the combined transform maps the screen point back into shape
            // coordinates.
            Matrix transForm = ScaleMatrix;
            if (!PagePara.Matrix.IsIdentity)
            {
                transForm.Append(PagePara.Matrix);
            }
            var transPoint = MatrixUtil.Invert(transForm).Transform(point);

            //已选中图形，在图形范围内，选中图形
            if (IsSelected)
            {  
                // A selected stroke can be dragged from anywhere inside its bounding box unless
                // Shift is held.
                if (Bound.Contains(transPoint) && Keyboard.Modifiers != ModifierKeys.Shift)
				{
					return (int)CtrlHit.Move;
				}
			}

            if (ClickGeometry == null)
            {
                return -1;
            }

            // An unselected stroke, or any stroke while Shift is held, is hit only on the widened
            // click geometry. A selected stroke clicked outside its bounds without Shift falls
            // through to -1.
            if (ClickGeometry.FillContains(transPoint))
            {
                if (!IsSelected || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    return (int)CtrlHit.Move;
                }
            }
     
            return -1;
        }
        public override void UpdateGeometry()
        {
            // Geometry is frozen during a move; base.UpdateGeometry is skipped as well.
            if (Moving)
            {
                return;
            }
            Rect rect;
            Geometry geometry = null;
            if (StylusPoints.Count > 0)
            {
                try
                {
                    DrawingAttributes drawingAttr = AtomAttr.Line.GetDrawingAttributes();
                    if (PagePara.Matrix != Matrix.Identity)
                    {
                        // Transforming (1,0) by the page matrix gives its first row, and the angle
                        // to it is the page rotation: a page turned 90 degrees gives rotate = 90,
                        // so the tip turns with the page.
                        Vector v1 = new Vector(1, 0);
                        Vector v2 = Vector.Multiply(v1, PagePara.Matrix);
                        var rotate = Vector.AngleBetween(v1, v2);
                        var m = matrix;
                        m.Rotate(rotate);
                        drawingAttr.StylusTipTransform = m;
                    }
                    else
                    {
                        drawingAttr.StylusTipTransform = matrix;
                    }
                    // A first draw builds through CreateStrokeGeometry and later rebuilds through
                    // CreateGeometry. In both cases the pressures are copied back into widths so
                    // that the serialized widths match what was drawn.
                    if (IsFirstDraw)
                    {
                        InkOperation.CreateStrokeGeometry(StylusPoints, drawingAttr, true, out geometry, out rect);
                        widths = StylusPoints.ConvertAll(x => x.PressureFactor).ToList();
                        IsFirstDraw = false;
                    }
                    else
                    {
                        InkOperation.CreateGeometry(StylusPoints, drawingAttr, true, out geometry, out rect);
                        widths = StylusPoints.ConvertAll(x => x.PressureFactor).ToList();
                    }
                }
                catch (Exception ev)
                {
                    // On failure the error is only logged; geometry stays null and is stored as
                    // the shape's geometry.
                    LogUtil.Log.Error("UpdateGeometry", ev);
                }
            }
            this.Geometry = geometry;

            // Runs after Geometry is assigned, including when it was set to null.
            base.UpdateGeometry();
        }
        // 刷新点击区域
        public override void UpdateClickGeometry()
        {
            Rect rect;
            List<Geometry> list = new List<Geometry>();
            Geometry geometry = null;
            if (StylusPoints.Count > 0)
            {
                try
                {
                    // The attributes are cloned so that changing StylusTipTransform here affects
                    // only the hit-testing copy.
                    DrawingAttributes drawingAttr = AtomAttr.Line.GetDrawingAttributes().Clone();
                    // The tip is widened by about 10 screen units whatever the zoom: with line
                    // width 2 at scale 1 the extra width is 10 and factor = (2+10)/2 = 6; at scale
                    // 2 the extra width is 5 and factor = 3.5.
                    double eraserWidth = 10.0 / PagePara.Scal.Width;
                    double factor = (drawingAttr.Width + eraserWidth) / drawingAttr.Width;
                    if (PagePara.Matrix != Matrix.Identity)
                    {
                        Vector v1 = new Vector(1, 0);
                        Vector v2 = Vector.Multiply(v1, PagePara.Matrix);
                        var rotate = Vector.AngleBetween(v1, v2);
                        var m = matrix;
                        m.Rotate(rotate);
                        m.Scale(factor, factor);
                        drawingAttr.StylusTipTransform = m;
                    }
                    else
                    {
                        var m = matrix;
                        m.Scale(factor, factor);
                        drawingAttr.StylusTipTransform = m;
                    }

                    //分块
                    for (int i = 0; i < points.Count; i += 3)
                    {
                        StylusPointCollection sps = new StylusPointCollection();
                        Geometry geo = null;
                        for (int j = 0; j < 3; j++)
                        {
                            var stylusIndex = i + j;
                            // Stops the last block early when fewer than three points remain.
                            if (stylusIndex + 1 > points.Count)
                            {
                                break;
                            }

                            // Uses the same 0.5 cap and default as the StylusPoints getter, so
                            // each block's pressures match the whole stroke's.
                            var width0 = stylusIndex >= widths.Count || widths[stylusIndex] > 0.5f ? 0.5f : widths[stylusIndex];
                            var stylus = new StylusPoint(points[stylusIndex].X, points[stylusIndex].Y, width0);
                            sps.Add(stylus);
                        }
                        InkOperation.CreateGeometry(sps, drawingAttr, true, out geo, out rect);
                        list.Add(geo);
                    }
                    // The whole stroke is also built with the widened tip; HitShape tests this
                    // geometry.
                    InkOperation.CreateGeometry(StylusPoints, drawingAttr, true, out geometry, out rect);
                   
                }
                catch (Exception ev)
                {
                    LogUtil.Log.Error("UpdateClickGeometry", ev);
                }
            }
            // Both values are assigned even after a failure, which leaves a null click geometry
            // and whatever blocks were built before the exception.
            ClickGeometry = geometry;
            ClickGeometryList = list;
        }

    }

}
