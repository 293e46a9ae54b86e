/*
 * A closed polygon control drawn by PART_Polygon. Its hit outline is both the filled shape and a
 * widened band along its edges. When point angles are built, each vertex computes its own angle,
 * and any pending angle visibilities and values are applied. Then, if no hollow point has a reflex
 * angle and no two non-adjacent edges cross, the last vertex's angle is corrected so the sum
 * equals (n-2)*180. The triangle subclasses run this first and then apply their own corrections.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using RG.WPF.PlainGeometry.Utils;

namespace RG.WPF.PlainGeometry.Controls
{
    public class PlainPolygon : PlainLinearGeometry
    {
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(PointCollection), typeof(BasePlainGeometry));

        private Polygon _polygon;

        public override PointCollection Points
        {
            get { return GetValue(PointsProperty) as PointCollection; }
            set { SetValue(PointsProperty, value); }
        }

        static PlainPolygon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlainPolygon), new FrameworkPropertyMetadata(typeof(PlainPolygon)));
        }

        public PlainPolygon() { }

        /// <summary>
        /// Null or fewer than three points throws. The derived shapes use the parameterless
        /// constructor and add their own points.
        /// </summary>
        public PlainPolygon(Point[] points)
        {
            // Throws when given null or fewer than three points, before any points are added.
            if (points == null || points.Length < 3)
            {
                throw new Exception("多边形数据不对");
            }
            AddPoints(points);
        }

        /// <summary>
        /// Lazily looks up PART_Polygon and caches it. A null result is retried on the next access.
        /// </summary>
        private Polygon Polygon
        {
            get
            {
                if (_polygon == null)
                {
                    _polygon = Template.FindName("PART_Polygon", this) as Polygon;
                }
                return _polygon;
            }
        }

        #region implement abstract methods

        protected override IEnumerable<System.Windows.Media.Geometry> GetOutlines()
        {
            // Returns null until the template part exists and has rendered geometry.
            if (Polygon == null || Polygon.RenderedGeometry == null) return null;
            var tf = new TranslateTransform(Location.X, Location.Y);
            System.Windows.Media.Geometry polygonGeo = Polygon.RenderedGeometry;
            // Returns two geometries, the shape itself and the band around its edges. Both share
            // one TranslateTransform that moves them from local to world coordinates.
            PathGeometry polygonGeoWidenedGeo = polygonGeo.GetWidenedPathGeometry(Utils.GlobalConstants.WiddenPenForPolygon);

            polygonGeo.Transform = tf;
            polygonGeoWidenedGeo.Transform = tf;
            return new List<System.Windows.Media.Geometry>() { polygonGeo, polygonGeoWidenedGeo };
        }

        protected override void RefreshGeometry()
        {
            // Assigning the same PointCollection reference again raises no property change.
            // Setting null first forces two changes, so anything that depends on Points updates.
            PointCollection temp = Points;
            Points = null;
            Points = temp;
        }

        protected override void CreatePlainPointsAngle()
        {
            // Every point recomputes its angle first, because all later steps read p.Angle.
            foreach (var p in PlainPoints)
            {
                p.InitAngleValue();
                p.AngleValue.UpdateAngle(false);
            }

            // Stored visibilities are applied one time, by point index, so the array needs at
            // least PlainPoints.Count entries. Clearing it afterwards keeps later recalculations
            // from reapplying the same values.
            if (_angleVisibles != null)
            {
                for (int i = 0; i < PlainPoints.Count; i++)
                {
                    var plainAngle = PlainPoints[i].AngleValue as PlainAngle;
                    if (plainAngle != null)
                    {
                        plainAngle.AngleVisibility = _angleVisibles[i] ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
                _angleVisibles = null;
            }
            // Stored angle values are restored in the same one-time, index-based way. The sum
            // below therefore includes them.
            if (_angles != null)
            {
                for (int i = 0; i < PlainPoints.Count; i++)
                {
                    var plainAngle = PlainPoints[i].AngleValue as PlainAngle;
                    if (plainAngle != null)
                    {
                        plainAngle.Angle = _angles[i];
                    }
                }
                _angles = null;
            }

            double sumAngle = 0;
            foreach (var p in PlainPoints)
            {
                sumAngle += p.Angle;
            }
            //115364 判断多边形是否为凹边形。不是凹边形，才进行处理。
            bool isAllowed = true;
            // Any hollow point with an angle above 180 marks the polygon as concave, and the
            // angle-sum correction is then skipped.
            foreach (PlainPoint pp in PlainPoints)
            {
                isAllowed = isAllowed && !((pp.IsHollowPoint) && (pp.Angle > 180));
            }
            if (isAllowed)
            {
                List<Line> lines = new List<Line>();
                // Edge i runs from point i to point i+1, and the last edge closes back to point 0.
                // These Line objects only carry coordinates for MathUtil.IsIntersection.
                for (int i = 0; i < PlainPoints.Count; i++)
                {
                    Line li = new Line();
                    if (i==PlainPoints.Count -1)
                    {
                        li.X1 = PlainPoints[i].Point.X;
                        li.Y1 = PlainPoints[i].Point.Y;
                        li.X2 = PlainPoints[0].Point.X;
                        li.Y2 = PlainPoints[0].Point.Y;
                    }
                    else
                    {
                        li.X1 = PlainPoints[i].Point.X;
                        li.Y1 = PlainPoints[i].Point.Y;
                        li.X2 = PlainPoints[i + 1].Point.X;
                        li.Y2 = PlainPoints[i + 1].Point.Y;
                    }
                    lines.Add(li);
                }
                foreach (Line l in lines)
                {
                    if (!isAllowed)
                    {
                        break;
                    }
                    // IndexOf finds the right slot because each Line was created as its own
                    // instance.
                    int s = lines.IndexOf(l);
                    for (int i=0;i<lines.Count;i++)
                    {
                        // The first and last edges share point 0, and the next check excludes an
                        // edge itself and its direct neighbours. Those pairs always touch, so only
                        // non-adjacent pairs are tested. The first crossing found stops both
                        // loops.
                        if (!(((s==0)&&(i==(lines.Count-1)))|| ((s == lines.Count-1) && (i == 0))))
                        {
                            if (!((s + 1 == i) || (s == i) || (s - 1 == i)))
                            {
                                isAllowed = !MathUtil.IsIntersection(l, lines[i]);
                                if (!isAllowed)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            if (isAllowed)
            {
                // For example, a quadrilateral with angles 90, 90, 90 and 89.5 sums to 359.5
                // against a target of 360, so the last vertex gains 0.5. The comparison is exact,
                // so even a tiny difference is corrected.
                if (sumAngle != (PlainPoints.Count - 2) * 180)
                {
                    PlainPoints[PlainPoints.Count - 1].AngleValue.Angle += (PlainPoints.Count - 2) * 180 - sumAngle;
                }
            }
        }

        #endregion
    }
}
