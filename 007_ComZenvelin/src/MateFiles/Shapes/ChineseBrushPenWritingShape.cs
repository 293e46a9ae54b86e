/*
 * Renders a brush-pen stroke by stamping a colored brush image along its stylus points instead of
 * filling an outline. Positions are persisted as the points list and rebuilt lazily into a stylus
 * point collection, which both the outline geometry and the stamping loop read. OnRender only
 * draws while the shape is flagged Dirty, and it clears that flag first. It sizes each stamp from
 * the length of the segment the stamp lies on, so short segments give wider stamps and long ones
 * narrower, with the width eased by one unit per point.
 */
using Com.Zenvelin.Internal;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using Com.Zenvelin.Extensions;

namespace Com.Zenvelin.MateFiles.Shapes
{
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class ChineseBrushPenWritingShape : LineShape
    {
        /// <summary>
        /// Rebuilt and frozen on every render that draws, so it holds the brush image from the last
        /// such render.
        /// </summary>
        private ImageSource brushImg;

        public override ShapeType Name {
            get { return ShapeType.chineseBrushPen; }
        }
        [Newtonsoft.Json.JsonProperty("points")]
        private List<Point> points = new List<Point>();
        [Newtonsoft.Json.JsonProperty("widths")]
        private List<float> widths = new List<float>();
        [Newtonsoft.Json.JsonProperty("erases", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        private List<EraserShape> erasers = new List<EraserShape>();

        /// <summary>
        /// Returns a new list built from StylusPoints, so editing it does not change the shape.
        /// Setting it replaces the stored points and drops the cached collection so the next read
        /// rebuilds it.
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
        /// Stored and serialized, and setting it drops the stylus point cache, but the rebuild in
        /// StylusPoints reads only positions, not these widths.
        /// </summary>
        public List<float> Widths {
            get { return widths; }
            set { widths = value;
            stylusPoints = null;
            }
        }

        protected StylusPointCollection stylusPoints;

        /// <summary>
        /// Built lazily from points when the cache is null or empty; the two-argument StylusPoint
        /// constructor gives each point the default pressure factor of 0.5. The setter copies
        /// positions back into points, but a null value leaves points untouched so the next read
        /// rebuilds from them.
        /// </summary>
        public override StylusPointCollection StylusPoints {
            get {
                if (stylusPoints == null || stylusPoints.Count == 0)
                {
                    stylusPoints = new StylusPointCollection();
                    for (var i = 0; i < points.Count; i++)
                    {
                        var tempPoint = new StylusPoint(points[i].X, points[i].Y);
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

        private Geometry eraserGeo = Geometry.Empty;
        /// <summary>
        /// Builds the stroke outline from the line drawing attributes; with no stylus points,
        /// Geometry becomes null before the base update runs.
        /// </summary>
        public override void UpdateGeometry()
        {
            Rect clickBound;
            Geometry strokeGeo = null;
            if (StylusPoints.Count > 0)
            {
                var attr = AtomAttr.Line.GetDrawingAttributes();
                InkOperation.CreateGeometry(StylusPoints, attr, true, out strokeGeo, out clickBound);

            }
            Geometry = strokeGeo;
            base.UpdateGeometry();
        }
        public override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn unless the shape is dirty. The flag is cleared before drawing, so a
            // repeat call draws nothing until the shape is marked dirty again.
            if (!this.Dirty)
            {
                return;
            }
            this.Dirty = false;
            int brushCount = 0;
            var drawAttr = AtomAttr.Line.GetChineseBrushDrawingAttributes();
            var img = Com.Zenvelin.Internal.Extensions.StrokeImageHelper.GetBitmapImage(new Uri("pack://application:,,,/Zenvelin.Internal.Ink;component/Source/ChineseBrushImg/ChineseBrush.png"), drawAttr.Color);
            brushImg =img;
            brushImg.Freeze();

            // The attribute copy is merged with the parent's drawing attributes when present; only
            // the resulting transform and the zero-thickness check are used below.
            AtomAttribute fixAttr = AtomAttr.Clone();
            if (ParentDrawingAttr != null)
            {
                fixAttr = AtomAttribute.OverrideAttribute(ParentDrawingAttr, fixAttr);
            }
            var pen = fixAttr.GetPen();
            var transform = fixAttr.GetTransform();
            // A zero thickness is replaced by 5 on the pen and is also written back to the shape's
            // own line width, so later attribute reads see 5.
            if (pen.Thickness == 0)
            {
                pen.Thickness = 5;
                AtomAttr.Line.Width = 5;
            }
            // Popped after the stamping loop, so every stamp is drawn under this transform.
            drawingContext.PushTransform(transform);

            // prePoint starts at negative infinity so the first point has an infinite segment
            // length, which sends it through the first-point branches below and stamps it once at
            // its own position.
            Point prePoint = new Point(Double.NegativeInfinity, Double.NegativeInfinity);
            double brushWidth = drawAttr.Width;
            // avgWidth - length < brushWidth holds exactly when the segment is longer than 10
            // units, so only segments of 10 units or less widen the stamp.
            double avgWidth = brushWidth + 10;
            double lastWidth = brushWidth;
            double nowX = 0;
            double nowY = 0;
            // Every stylus point is visited, so a single-point stroke still stamps once.
            for (var i = 0; i < this.StylusPoints.Count; i++)
            {
                // Points are mapped through PageTransform before measuring, so segment lengths and
                // stamp sizes are in page units.
                Point nowPoint = (Point)this.StylusPoints[i];
                nowPoint = this.PageTransform.Transform(nowPoint);
                Vector deltaVector = Point.Subtract(prePoint, nowPoint);
                double deltaY = (nowPoint.Y - prePoint.Y) / deltaVector.Length;
                double deltaX = (nowPoint.X - prePoint.X) / deltaVector.Length;

                double step = 1.0;
                // For segments over 10 units, the width steps down by 1 toward brushWidth and
                // snaps to it when within 1 or already below it.
                if (avgWidth - deltaVector.Length < brushWidth)
                {
                    if (i == 0)
                    {
                        lastWidth = brushWidth;

                    }
                    else
                    {
                        if (lastWidth - brushWidth >= step)
                        {
                            lastWidth -= step;
                        }
                        else
                        {
                            lastWidth = brushWidth;
                        }
                    }
                }
                else
                {
                    // Short segments aim for avgWidth minus the segment length in whole units. The
                    // second point jumps straight to that target, rounded with Convert.ToInt32,
                    // while later points move 1 unit toward it. Example: brushWidth 8 gives
                    // avgWidth 18, and a 3.7-unit segment targets 18 - 3 = 15, so a lastWidth of
                    // 12 becomes 13; at the second point it would be 18 - 4 = 14.
                    if (i == 1)
                    {
                        lastWidth = avgWidth - Convert.ToInt32(deltaVector.Length);
                    }
                    else
                    {
                        if (lastWidth > avgWidth - (int)deltaVector.Length)
                        {
                            if (lastWidth - (avgWidth - (int)deltaVector.Length) >= step)
                            {
                                lastWidth -= step;
                            }
                            else
                            {
                                lastWidth = avgWidth - (int)deltaVector.Length;
                            }
                        }
                        else
                        {
                            if (lastWidth - (avgWidth - (int)deltaVector.Length) <= -step)
                            {
                                lastWidth += step;
                            }
                            else
                            {
                                lastWidth = avgWidth - (int)deltaVector.Length;
                            }
                        }
                    }
                }

                // Stamps once per unit of segment length, rounded up: a 3.5-unit segment gets 4
                // stamps and a zero-length one gets none. Each stamp is a unit step along the
                // segment from prePoint. prePoint then holds the last stamp, which can lie up to
                // one unit past nowPoint, and it becomes the start of the next segment.
                for (double length = 0; length < deltaVector.Length; length++)
                {
                    nowX = 0;
                    nowY = 0;
                    // Only the first point reaches the else branch, where prePoint is still
                    // infinite and the unit step is undefined, so that stamp goes on the point
                    // itself.
                    if (prePoint.X != double.NegativeInfinity && prePoint.Y != double.NegativeInfinity && prePoint.X != double.PositiveInfinity && prePoint.Y != double.PositiveInfinity)
                    {
                        nowY = prePoint.Y + deltaY;
                        nowX = prePoint.X + deltaX;
                    }
                    else
                    {
                        nowY = nowPoint.Y;
                        nowX = nowPoint.X;
                    }
                    brushCount++;
                    // The image is stretched to a lastWidth square centered on the stamp position.
                    Rect brushPosition = new Rect(nowX - lastWidth/2, nowY - lastWidth/2, lastWidth, lastWidth);
                    drawingContext.DrawImage(brushImg, brushPosition);
                    prePoint = new Point(nowX, nowY);
                    // Leaves the loop after the first point's single stamp, since its infinite
                    // length would otherwise never end the loop.
                    if(double.IsNegativeInfinity(deltaVector.Length) || double.IsPositiveInfinity(deltaVector.Length))
                    {
                        break;
                    }
                }
            }

            drawingContext.Pop();
            Console.WriteLine(brushCount.ToString() + "+++++++++++++++++++++++");
        }
    }
}
