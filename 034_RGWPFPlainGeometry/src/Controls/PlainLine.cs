/*
 * A line segment control defined by two points. RefreshGeometry copies the points into the
 * X1/Y1/X2/Y2 dependency properties, and it also runs when the template is applied. The hit
 * outline is the rendered PART_Line, widened and moved into world space. While a drag is in
 * progress, hit testing first tries to snap the line onto an exactly parallel edge of another
 * shape, and only for a horizontal or vertical line. If no edge snaps, it falls back to the base
 * class test.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using RG.WPF.PlainGeometry.Utils;
using RG.WPF.PlainGeometry.Model;
using Com.Zenvelin.Utils;

namespace RG.WPF.PlainGeometry.Controls
{
    public class PlainLine : PlainLinearGeometry
    {
        /// <summary>
        /// X1..Y2 default to 0 and hold local coordinates that RefreshGeometry copies from the
        /// begin and end points.
        /// </summary>
        public static readonly DependencyProperty X1Property = DependencyProperty.Register("X1", typeof(double), typeof(PlainLine), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty X2Property = DependencyProperty.Register("X2", typeof(double), typeof(PlainLine), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty Y1Property = DependencyProperty.Register("Y1", typeof(double), typeof(PlainLine), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty Y2Property = DependencyProperty.Register("Y2", typeof(double), typeof(PlainLine), new UIPropertyMetadata(0.0));
        private Line _line;

        public double X1
        {
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        public double X2
        {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        public double Y1
        {
            get { return (double)GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }

        public double Y2
        {
            get { return (double)GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }

        /// <summary>
        /// Index 0 is the begin point and index 1 the end point. Unlike BgnPoint, these read
        /// PlainPoints directly with no fallback.
        /// </summary>
        public PlainPoint BgnPlainPoint { get { return PlainPoints[0]; } }

        public PlainPoint EndPlainPoint { get { return PlainPoints[1]; } }

        /// <summary>
        /// Falls back to the raw Points collection while PlainPoints is still empty, so the
        /// position can be read before the plain points are built.
        /// </summary>
        public Point BgnPoint
        {
            get
            {
                if (PlainPoints.Count == 0)
                {
                    return Points[0];
                }
                return BgnPlainPoint.Point;
            }
        }

        public Point EndPoint
        {
            get
            {
                if (PlainPoints.Count == 0)
                {
                    return Points[1];
                }
                return EndPlainPoint.Point;
            }
        }

        /// <summary>
        /// 世界坐标--- 起始点
        /// </summary>
        public Point WorldBgnPoint
        {
            // Goes through BgnPlainPoint, so it needs PlainPoints to be filled in.
            get { return BgnPlainPoint.WorldPoint; }
        }

        /// <summary>
        /// 世界坐标--- 终点
        /// </summary>
        public Point WorldEndPoint 
        {
            get { return EndPlainPoint.WorldPoint; }
        }

        /// <summary>
        /// The template part is looked up lazily and cached. A null result is not cached, so the
        /// lookup is retried until the template supplies a Line named PART_Line.
        /// </summary>
        private Line Line
        {
            get
            {
                if (_line == null)
                {
                    _line = Template.FindName("PART_Line", this) as Line;
                }
                return _line;
            }
        }

        static PlainLine()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlainLine), new FrameworkPropertyMetadata(typeof(PlainLine)));
        }

        /// <summary>
        /// A NaN scale is logged and replaced by 1. The default segment is 400/scale long. For
        /// example, scale 2 gives the points (0,0) and (200,0).
        /// </summary>
        public PlainLine(double scale =1)
        {
            if (double.IsNaN(scale))
            {
                LogUtil.Log.Error("PlainGeometry -- LineSegment -- scale is NaN");
                scale = 1;
            }

            double width = 400.0;

            width /= scale;
            //默认是横向的线段
            Point p1 = new Point(0, 0);
            Point p2 = new Point(width, 0);

            AddPoints(new Point[] { p1, p2 });
        }

        public PlainLine(Point p1, Point p2)
        {
            AddPoints(new Point[] { p1, p2 });
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs after the template exists, so points added in the constructor reach the X/Y
            // properties.
            RefreshGeometry();
        }

        #region implement abstract methods

        protected override void RefreshGeometry()
        {
            // There is nothing to copy until the plain points exist.
            if (PlainPoints.Count == 0) return;
            X1 = BgnPoint.X;
            Y1 = BgnPoint.Y;

            X2 = EndPoint.X;
            Y2 = EndPoint.Y;
        }

        protected override IEnumerable<System.Windows.Media.Geometry> GetOutlines()
        {
            // Returns null until the template part is found and rendered, so callers must accept
            // null.
            if (Line == null || Line.RenderedGeometry == null) return null;
            // Widening the line with the line pen gives the thin segment a band that can be hit.
            // The rendered geometry is local, so the translation by Location moves it into world
            // coordinates.
            PathGeometry result = Line.RenderedGeometry.GetWidenedPathGeometry(GlobalConstants.WiddenPenForLine);
            result.Transform = new TranslateTransform(Location.X, Location.Y);
            return new List<System.Windows.Media.Geometry>() { result };
        }

        #region

        protected override bool HitGeometry()
        {
            // Parallel snapping has priority. base.HitGeometry is consulted only when no parallel
            // edge is in range.
            if (HitGeometrysByParallel())
            {
                return true;
            }
            return base.HitGeometry();
        }

        /// <summary>
        /// 平行磁性粘附效果
        /// </summary>
        /// <returns></returns>
        private bool HitGeometrysByParallel()
        {
            // minLength and offset are passed by ref through every geometry. Each call only
            // accepts a gap smaller than any seen so far, so li ends as the geometry holding the
            // overall closest edge.
            double minLength = double.MaxValue;
            Vector offset = new Vector();
            IPlainGeometryDataTool li = null;
            foreach (var geo in OrderGeometries)
            {
                if (HitGeometryByParallel(geo, ref minLength, ref offset))
                {
                    li = geo;
                }
            }
            
            if (li != null)
            {
                _isHited = true;
                if (_hitedGeometry != li)
                {
                    _hitedGeometry = li;
                }
                // The snap offset was measured from the dragged position. Adding
                // _dragGeometryOffset gives the total shift from the current location. For
                // example, a drag of (5,0) plus a snap of (0,2) gives (5,2). Shifts of 2 or less
                // on both axes are not applied, but they still count as a hit.
                offset = offset + _dragGeometryOffset;
                if (Math.Abs(offset.X) > 2 || Math.Abs(offset.Y) > 2)
                {
                    Console.WriteLine(string.Format("Offset: {0}", offset));
                    AdjustLocation(offset, true);
                }
                return true;
            }
            return false;
        }

        private bool HitGeometryByParallel(IPlainGeometryDataTool geometry, ref double minLength, ref Vector offset)
        {
            // Arc geometries are excluded from parallel snapping.
            if (geometry == null) return false;
            if (geometry is PlainArcGeometry) return false;

            bool hitedByParallel = false;
            // The test uses the line where the pending drag would put it, not where it is drawn
            // now.
            Point p1 = WorldBgnPoint + _dragGeometryOffset;
            Point p2 =  WorldEndPoint + _dragGeometryOffset;
            Vector v1 = p1 - p2;
            Vector normlizeV1 = v1;
            normlizeV1.Normalize();
            // The cross product with the horizontal unit vector is zero only for a horizontal
            // line, and the one with the vertical unit vector only for a vertical line. If both
            // are nonzero, as for a (1,1) diagonal, the line is neither, and snapping is skipped.
            if (Vector.CrossProduct(GlobalConstants.HorizontalVector, normlizeV1) != 0 &&
                Vector.CrossProduct(GlobalConstants.VerticalVector, normlizeV1) != 0)
               return false;


            //判断参考线平行于绘制线
            foreach (var plainSegement in geometry.PlainLines)
            {
                Point p3 = plainSegement.BgnPlainPoint.WorldPoint;
                Point p4 =  plainSegement.EndPlainPoint.WorldPoint;
                // This is an exact parallel test: the two direction vectors have a cross product
                // of zero.
                if (Vector.CrossProduct(p3 - p4, v1) == 0)
                {
                    //如果线段持平
                    Vector v2 = p1 - p3;
                    // l2 is the projection of p1-p3 onto the line direction. That makes p5 the
                    // foot of the perpendicular from p3 onto the dragged line, and p3-p5 the gap
                    // between the two parallel lines. For example, a dragged line from (0,10) to
                    // (100,10) and an edge starting at (0,12) give v1=(-100,0), v2=(0,-2), l2=0,
                    // p5=(0,10) and a gap of (0,2), so dis is 2.
                    double l2 = v1 * v2 / v1.Length;
                    Point p5 = p1 - normlizeV1 * l2;
                    double dis = (p3 - p5).Length;
                    double smallHitGap = GlobalConstants.SmallHitGap;
                    Console.WriteLine(string.Format("length: {0}", dis));
                    // A candidate must be within SmallHitGap and strictly closer than every
                    // earlier candidate, including candidates from geometries checked before this
                    // one.
                    if (dis <= smallHitGap && dis < minLength)
                    {
                        hitedByParallel = true;
                        minLength = dis;
                        offset = p3 - p5;
                    }
                }
            }
            return hitedByParallel;
        }

        #endregion

        #endregion
    }
}
