namespace RG.WPF.PlainGeometry.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    using RG.WPF.PlainGeometry.Model;
    using RG.WPF.PlainGeometry.Utils;

    /// <summary>
    /// Implements of Ellipse and Circle.
    /// </summary>
    public class PlainEllipse : PlainArcGeometry
    {
        /// <summary>
        /// The index of Point1.
        /// </summary>
        protected static readonly int Point1Index = 12;

        /// <summary>
        /// The index of Point2.
        /// </summary>
        protected static readonly int Point2Index = 3;

        /// <summary>
        /// The index of Point3.
        /// </summary>
        protected static readonly int Point3Index = 6;

        /// <summary>
        /// The index of Point4.
        /// </summary>
        protected static readonly int Point4Index = 9;

        /// <summary>
        /// The ratio between start point to controls points.
        /// </summary>
        protected static readonly double EllipseToBezierRatio = 0.55;

        /// <summary>
        /// Is the update size process is running.
        /// </summary>
        private bool _inInitializationProcess;

        /// <summary>
        /// Gets the center X radius.
        /// </summary>
        public double RadiusX { get; set; }

        /// <summary>
        /// Gets the center Y radius.
        /// </summary>
        public double RadiusY { get; set; }

        /// <summary>
        /// The first control point.
        /// </summary>
        public Point Point1
        {
            get
            {
                return this.Points[Point1Index];
            }

            set
            {
                this.Points[Point1Index] = value;
            }
        }

        /// <summary>
        /// The second control point.
        /// </summary>
        public Point Point2
        {
            get
            {
                return this.Points[Point2Index];
            }

            set
            {
                this.Points[Point2Index] = value;
            }
        }

        /// <summary>
        /// The third control point.
        /// </summary>
        public Point Point3
        {
            get
            {
                return this.Points[Point3Index];
            }

            set
            {
                this.Points[Point3Index] = value;
            }
        }

        /// <summary>
        /// The fourth control point.
        /// </summary>
        public Point Point4
        {
            get
            {
                return this.Points[Point4Index];
            }

            set
            {
                this.Points[Point4Index] = value;
            }
        }

        /// <summary>
        /// Gets the bound of ellipse.
        /// </summary>
        public override Rect Bound
        {
            get
            {
                return new Rect(new Point(0, 0), new Size(this.Center.X * 2, this.Center.Y * 2));
            }

            protected set
            {
                base.Bound = value;
            }
        }

        /// <summary>
        /// The X axis diameter.
        /// </summary>
        protected double DiameterX
        {
            get
            {
                return this.RadiusX * 2;
            }
        }

        /// <summary>
        /// The Y axis diameter.
        /// </summary>
        protected double DiameterY
        {
            get
            {
                return this.RadiusY * 2;
            }
        }

        /// <summary>
        /// The first Bezier segment.
        /// </summary>
        private readonly BezierSegment _firstBezier = new BezierSegment();

        /// <summary>
        /// The second Bezier segment.
        /// </summary>
        private readonly BezierSegment _secondBezier = new BezierSegment();

        /// <summary>
        /// The third Bezier segment.
        /// </summary>
        private readonly BezierSegment _thirdBezier = new BezierSegment();

        /// <summary>
        /// The fourth Bezier segment.
        /// </summary>
        private readonly BezierSegment _fourthBezier = new BezierSegment();

        #region Init methods

        /// <summary>
        /// Initializes a new instance of the PlainEllipse class.
        /// Default constructor.
        /// </summary>
        public PlainEllipse()
        {
        }

        /// <summary>
        /// Initializes a new instance of the PlainEllipse class.
        /// Use radius to create ellipse.
        /// </summary>
        /// <param name="radiusX">
        /// The X axis radius.
        /// </param>
        /// <param name="radiusY">
        /// The Y axis radius.
        /// </param>
        public PlainEllipse(double radiusX, double radiusY)
        {
            this.Create(radiusX, radiusY);
        }

        /// <summary>
        /// Initializes a new instance of the PlainEllipse class.
        /// Use radius and center to create ellipse.
        /// </summary>
        /// <param name="center">
        /// The center of ellipse.
        /// </param>
        /// <param name="radiusX">
        /// The X axis radius.
        /// </param>
        /// <param name="radiusY">
        /// The Y axis radius.
        /// </param>
        public PlainEllipse(Point center, double radiusX, double radiusY)
        {
            // The shape becomes a circle only when the radii are exactly equal. Otherwise it keeps
            // the Type set elsewhere.
            if (radiusX == radiusY)
            {
                this.Type = PlainGeometryType.Circle;
            }

            this.Create(radiusX, radiusY);
            // _initOffset holds the top-left of the bounding box, because the geometry itself is
            // built around (radiusX, radiusY).
            this._initOffset = new Point(center.X - radiusX, center.Y - radiusY);
        }

        /// <summary>
        /// Initializes a new instance of the PlainEllipse class.
        /// Use 4 points to create a ellipse.
        /// </summary>
        /// <param name="p1">The first point.</param>
        /// <param name="p2">The second point.</param>
        /// <param name="p3">The third point.</param>
        /// <param name="p4">The fourth point.</param>
        public PlainEllipse(Point p1, Point p2, Point p3, Point p4)
        {
            // The points are moved so their bounding box starts at (0,0), and the box's top-left
            // is kept in _initOffset. With p1 (150,20) and p4 (100,70), the left edge 100 and top
            // 20 are subtracted from each point.
            var bound = MathUtil.GetBound(new[] { p1, p2, p3, p4 });
            this._initOffset = bound.TopLeft;
            if (bound.Left != 0 || bound.Top != 0)
            {
                p1 = new Point(p1.X - bound.Left, p1.Y - bound.Top);
                p2 = new Point(p2.X - bound.Left, p2.Y - bound.Top);
                p3 = new Point(p3.X - bound.Left, p3.Y - bound.Top);
                p4 = new Point(p4.X - bound.Left, p4.Y - bound.Top);
            }

            // The flag makes re-centering inside Create add its shift to _initOffset as well,
            // rather than lose it.
            this._inInitializationProcess = true;
            this.Create(p1, p2, p3, p4);
            this._inInitializationProcess = false;
        }

        /// <summary>
        /// Create the geometry.
        /// </summary>
        /// <param name="radiusX">The X axis radius.</param>
        /// <param name="radiusY">The Y axis radius.</param>
        protected void Create(double radiusX, double radiusY)
        {
            this.ConvertRadius(radiusX, radiusY);
            this.InitGeometry();
        }

        /// <summary>
        /// Create the geometry.
        /// </summary>
        /// <param name="p1">The first point.</param>
        /// <param name="p2">The second point.</param>
        /// <param name="p3">The third point.</param>
        /// <param name="p4">The fourth point.</param>
        protected void Create(Point p1, Point p2, Point p3, Point p4)
        {
            this.Point1 = p1;
            this.Point2 = p2;
            this.Point3 = p3;
            this.Point4 = p4;
            // Radii are half the diagonals: Point2 at (200,50) and Point4 at (0,50) give a RadiusX
            // of 100. RadiusY comes from Point1 and Point3.
            this.RadiusX = (this.Point2 - this.Point4).Length / 2;
            this.RadiusY = (this.Point1 - this.Point3).Length / 2;
            // The false argument selects the vector path, which keeps any rotation in the given
            // points.
            this.InitGeometry(false);
        }

        #endregion
        
        /// <summary>
        /// Get the all outlines of shapes.
        /// This method just for draw animation.
        /// </summary>
        /// <returns>
        /// Geometry list.
        /// </returns>
        protected override IEnumerable<System.Windows.Media.Geometry> GetOutlines()
        {
            if (this.GeometryData == null)
            {
                return null;
            }

            // The clone and the widened path get the translation, leaving GeometryData
            // untransformed. Null is returned when nothing has been built yet.
            var data = this.GeometryData.Clone();
            var widenedPath =
                this.GeometryData.GetWidenedPathGeometry(GlobalConstants.WiddenPenForCircle);
            data.Transform = new TranslateTransform(this.Location.X, this.Location.Y);
            widenedPath.Transform = data.Transform;
            return new List<System.Windows.Media.Geometry>() { widenedPath, data };
        }

        /// <summary>
        /// Custom hit method.
        /// </summary>
        /// <param name="pie">Target plain geometry.</param>
        /// <returns>
        /// If any geometrie of this geometry intersected with another geometry, it will be true.
        /// </returns>
        protected override bool HitPie(PlainPie pie)
        {
            return this.CentreHitPoint(pie);
        }

        /// <summary>
        /// Custom hit method.
        /// </summary>
        /// <param name="circle">Target plain geometry.</param>
        /// <returns>
        /// If any geometrie of this geometry intersected with another geometry, it will be true.
        /// </returns>
        protected override bool HitCircle(PlainCircle circle)
        {
            return false;
        }

        /// <summary>
        /// Custom init method.
        /// </summary>
        protected override void Init()
        {
            // This must be set before base.Init. The segments are added in the same order
            // RefreshBezier fills them.
            this.ControlPointsCount = 13;
            this._pathFigure.Segments.Add(this._firstBezier);
            this._pathFigure.Segments.Add(this._secondBezier);
            this._pathFigure.Segments.Add(this._thirdBezier);
            this._pathFigure.Segments.Add(this._fourthBezier);
            base.Init();
        }

        /// <summary>
        /// Update ellipse's radius and control points.
        /// </summary>
        /// <param name="offset">The offset applied to the geometry.</param>
        protected override void UpdateSize(out Vector offset)
        {
            offset = new Vector(0, 0);
            // Radii are read back from the vertices first, because a resize moves the vertices and
            // not the radii.
            this.RadiusX = this.GetRadiusX();
            this.RadiusY = this.GetRadiusY();
            if (this.Type == PlainGeometryType.Circle)
            {
                offset = this.UpdateCircleControlPoints();
            }
            else if (this.Type == PlainGeometryType.Ellipse)
            {
                offset = this.UpdateEllipseControlPoints();
            }

            // AdjustLocation takes the same shift the points received, so the shape does not jump
            // on screen.
            this.AdjustLocation(offset, false);
            // A local rotate centre is kept in the same local frame as the points, so it is
            // shifted too.
            if (this._needOffsetLocalRotateCenter)
            {
                this.LocalRotateCenter -= offset;
            } 
        }

        /// <summary>
        /// Set save info.
        /// </summary>
        /// <param name="info">The target info.</param>
        public override void SetSaveInfo(BasePlainSaveInfo info)
        {
            if (info == null)
            {
                return;
            }

            // Passing the same info object again does nothing.
            if (info == this._info)
            {
                return;
            }

            // An empty or null Id is replaced with a new GUID.
            this.Id = string.IsNullOrEmpty(info.Id) ? Guid.NewGuid().ToString() : info.Id;
            this.Type = info.Type;
            // A rotate centre of (0,0) counts as not set and leaves the current one in place.
            if (info.RotateCenter != new Point()) {
                this.RotateCenter = info.RotateCenter;
                this.ResetLocalRotateCenter();
                this.IsRotatePointChanged = info.IsRotatePointChanged;
            }

            this.StopRecord();
            // ColorConverter.ConvertFromString throws a FormatException for an unrecognized colour
            // string.
            this.LineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info.LineBrush));
            this.LineStyle = info.LineStyle;
            this.ResumeRecord();
            // Radii are recomputed from the restored points, and only after Points is assigned,
            // since the vertex properties read from it.
            this.Points = info.Points; 
            this.RadiusX = (this.Point2 - this.Point4).Length / 2;
            this.RadiusY = (this.Point1 - this.Point3).Length / 2;
            this.RefreshGeometry();
            this._info = info;
        }

        /// <summary>
        /// Refresh the radius data.
        /// </summary>
        protected override void RefreshGeometryData()
        {
            // The Bezier segments must be filled before the geometry is republished.
            this.RefreshBezier();
            // Clearing first means the setter always sees a different value, even though the same
            // PathGeometry instance is reassigned.
            this.GeometryData = null;
            this.GeometryData = this.PathGeometry;
        }

        /// <summary>
        /// Refresh the center data.
        /// </summary>
        protected override void RefreshGeometryCentre()
        {
            // The centre marker is drawn with equal radii, so it is round whatever the ellipse's
            // radii are.
            this.CentreGeometry.Center = this.Center;
            this.CentreGeometry.RadiusX = this.CenterRadius;
            this.CentreGeometry.RadiusY = this.CenterRadius;
            this.GeometryCentre = null;
            this.GeometryCentre = this.CentreGeometry;
        }

        /// <summary>
        /// Useless in this geometry.
        /// </summary>
        protected override void CreatePlainPoints()
        {
        }

        /// <summary>
        /// Calculate all control points accoding to radius and reset the control points data.
        /// </summary>
        private void CalculateControlPointsByRadius()
        {
            // Handle length is the radius times 0.55, which keeps each Bezier quarter close to a
            // true elliptical arc. With RadiusX 100 this gives an offset of 55, so xRadiusMin is
            // 45 and xRadiusMax is 155.
            double xRadiusOffset = this.RadiusX * EllipseToBezierRatio;
            double xRadiusMin = this.RadiusX - xRadiusOffset;
            double xRadiusMax = this.RadiusX + xRadiusOffset;
            double yRadiusOffset = this.RadiusY * EllipseToBezierRatio;
            double yRadiusMin = this.RadiusY - yRadiusOffset;
            double yRadiusMax = this.RadiusY + yRadiusOffset;
            // Index 0 is skipped and index 12 (Point1) is written last. The vertices land at 3, 6,
            // 9 and 12, which is why Point2Index to Point1Index hold those values.
            int pointIndex = 1;

            // First Bezier.
            this.Points[pointIndex++] = new Point(xRadiusMax, 0);
            this.Points[pointIndex++] = new Point(this.DiameterX, yRadiusMin);
            this.Points[pointIndex++] = this.Point2;

            // Second Bezier.
            this.Points[pointIndex++] = new Point(this.DiameterX, yRadiusMax);
            this.Points[pointIndex++] = new Point(xRadiusMax, this.DiameterY);
            this.Points[pointIndex++] = this.Point3;

            // Third Bezier.
            this.Points[pointIndex++] = new Point(xRadiusMin, this.DiameterY);
            this.Points[pointIndex++] = new Point(0, yRadiusMax);
            this.Points[pointIndex++] = this.Point4;

            // Fourth Bezier.
            this.Points[pointIndex++] = new Point(0, yRadiusMin);
            this.Points[pointIndex++] = new Point(xRadiusMin, 0);
            this.Points[pointIndex++] = this.Point1;
        }

        /// <summary>
        /// Calculate all control points accoding to 4 points and reset the control points data.
        /// </summary>
        private void CalculateControlPointsByVector()
        {
            // Calculate center.
            this.Center = new Point((this.Point1.X + this.Point3.X) / 2, (this.Point1.Y + this.Point3.Y) / 2);

            // Calculate unit vector.
            Vector p1Top = this.Point3 - this.Point1;
            Vector p2Left = this.Point4 - this.Point2;
            Vector p3Top = this.Point1 - this.Point3;
            Vector p4Left = this.Point2 - this.Point4;

            // Clock wise unit vector.
            Vector p1TopCWSU = new Vector(-p1Top.Y, p1Top.X);
            Vector p1TopCCWSU = new Vector(p1Top.Y, -p1Top.X);
            Vector p2LeftCWSU = new Vector(-p2Left.Y, p2Left.X);
            Vector p2LeftCCWSU = new Vector(p2Left.Y, -p2Left.X);
            Vector p3TopCWSU = new Vector(-p3Top.Y, p3Top.X);
            Vector p3TopCCWSU = new Vector(p3Top.Y, -p3Top.X);
            Vector p4LeftCWSU = new Vector(-p4Left.Y, p4Left.X);
            Vector p4LeftCCWSU = new Vector(p4Left.Y, -p4Left.X);
            p1TopCWSU.Normalize();
            p1TopCCWSU.Normalize();
            p2LeftCWSU.Normalize();
            p2LeftCCWSU.Normalize();
            p3TopCWSU.Normalize();
            p3TopCCWSU.Normalize();
            p4LeftCWSU.Normalize();
            p4LeftCCWSU.Normalize();

            double xRadius = this.RadiusX * EllipseToBezierRatio;
            double yRadius = this.RadiusY * EllipseToBezierRatio;

            // Initial the escape control points.
            // Each control point is attached to a direction.
            Point p1C1 = this.Point1 + p1TopCWSU * xRadius;
            Point p1C2 = this.Point1 + p1TopCCWSU * xRadius;
            Point p2C1 = this.Point2 + p2LeftCWSU * yRadius;
            Point p2C2 = this.Point2 + p2LeftCCWSU * yRadius;
            Point p3C1 = this.Point3 + p3TopCWSU * xRadius;
            Point p3C2 = this.Point3 + p3TopCCWSU * xRadius;
            Point p4C1 = this.Point4 + p4LeftCWSU * yRadius;
            Point p4C2 = this.Point4 + p4LeftCCWSU * yRadius;

            // Update all control points.
            int pointIndex = 1;
            this.Points[pointIndex++] = p1C2;
            this.Points[pointIndex++] = p2C1;
            this.Points[pointIndex++] = this.Point2;
            this.Points[pointIndex++] = p2C2;
            this.Points[pointIndex++] = p3C1;
            this.Points[pointIndex++] = this.Point3;
            this.Points[pointIndex++] = p3C2;
            this.Points[pointIndex++] = p4C1;
            this.Points[pointIndex++] = this.Point4;
            this.Points[pointIndex++] = p4C2;
            this.Points[pointIndex++] = p1C1;
            this.Points[pointIndex++] = this.Point1;
            // The rebuilt points are then shifted so the rotated ellipse's bounding box starts at
            // (0,0).
            this.UpdateEllipseControlPoints();
        }

        /// <summary>
        /// Update circle control points.
        /// </summary>
        /// <returns>
        /// Geometry offset which should to adjust.
        /// </returns>
        private Vector UpdateCircleControlPoints()
        {
            // A circle's bounding box does not change with rotation, so its top-left is simply
            // Center minus the radii.
            return this.UpdateControlPoints(this.Center - new Point(this.RadiusX, this.RadiusY));
        }

        /// <summary>
        /// Update ellipse control points.
        /// </summary>
        /// <returns>
        /// Geometry offset which should to adjust.
        /// </returns>
        private Vector UpdateEllipseControlPoints()
        {
            // The angle is measured between the Point1-to-Point3 axis and +Y. It gives the
            // half-extents of the rotated ellipse's bounding box. At 0 degrees hDiff equals
            // RadiusX and vDiff equals RadiusY; at 90 degrees they swap.
            var left = this.Point3 - this.Point1;
            left.Normalize();
            var up = new Vector(0, 1);
            double rad = Vector.AngleBetween(left, up) / 180 * Math.PI;
            double cosA = Math.Cos(rad);
            double sinA = Math.Sin(rad);
            double hDiff = Math.Sqrt(Math.Pow((this.RadiusX * cosA), 2) + Math.Pow((this.RadiusY * sinA), 2));
            double vDiff = Math.Sqrt(Math.Pow((this.RadiusY * cosA), 2) + Math.Pow((this.RadiusX * sinA), 2));
            var diff = new Point(hDiff, vDiff);
            Console.WriteLine("Calcualte Center: " + diff.ToString());
            // Center minus the half-extents is the box's top-left corner, and this becomes the
            // shift applied to every point.
            return this.UpdateControlPoints(this.Center - diff);
        }

        /// <summary>
        /// Update control points.
        /// </summary>
        /// <param name="offset">
        /// Update offset.
        /// </param>
        /// <returns>
        /// The original offset.
        /// </returns>
        private Vector UpdateControlPoints(Vector offset)
        {
            // A zero offset leaves the points untouched. Any other offset moves all
            // ControlPointsCount points, including index 0.
            if (offset.X != 0 || offset.Y != 0)
            {
                // During construction the shift is added to _initOffset. This way the shape's
                // placement is kept while its local points move back toward the origin.
                if (this._inInitializationProcess)
                {
                    this._initOffset += offset;
                }

                for (int i = 0; i < this.ControlPointsCount; i++)
                {
                    this.Points[i] -= offset;
                }
            }

            return offset;
        }

        /// <summary>
        /// Calc the Y axis radius.
        /// </summary>
        /// <returns>
        /// The Y axis radius.
        /// </returns>
        private double GetRadiusY()
        {
            return (this.Point1 - this.Point3).Length / 2;
        }

        /// <summary>
        /// Calc the X axis radius.
        /// </summary>
        /// <returns>
        /// The X axis radius.
        /// </returns>
        private double GetRadiusX()
        {
            return (this.Point2 - this.Point4).Length / 2;
        }

        /// <summary>
        /// Convert the radius to control points.
        /// </summary>
        /// <param name="radiusX">The X axis radius.</param>
        /// <param name="radiusY">The Y axis radius.</param>
        private void ConvertRadius(double radiusX, double radiusY)
        {
            this.RadiusX = radiusX;
            this.RadiusY = radiusY;
            this.Center = new Point(radiusX, radiusY);

            // The four control points which are define the ellipse's vertexes.
            this.Point1 = new Point(radiusX, 0);
            this.Point2 = new Point(radiusX * 2, radiusY);
            this.Point3 = new Point(radiusX, radiusY * 2);
            this.Point4 = new Point(0, radiusY);
        }

        /// <summary>
        /// Calculate start point and geometry.
        /// </summary>
        private void InitGeometry(bool isByRadius = true)
        {
            if (isByRadius)
            {
                this.CalculateControlPointsByRadius();
            }
            else
            {
                this.CalculateControlPointsByVector();
            }

            this.RefreshGeometry();
        }

        /// <summary>
        /// Refresh the Bezier.
        /// </summary>
        private void RefreshBezier()
        {
            // The figure starts at the last point, Point1, so the fourth segment's end closes the
            // outline.
            this._pathFigure.StartPoint = this.Points.Last();
            int pointIndex = 1;

            this._firstBezier.Point1 = this.Points[pointIndex++];
            this._firstBezier.Point2 = this.Points[pointIndex++];
            this._firstBezier.Point3 = this.Points[pointIndex++];

            this._secondBezier.Point1 = this.Points[pointIndex++];
            this._secondBezier.Point2 = this.Points[pointIndex++];
            this._secondBezier.Point3 = this.Points[pointIndex++];

            this._thirdBezier.Point1 = this.Points[pointIndex++];
            this._thirdBezier.Point2 = this.Points[pointIndex++];
            this._thirdBezier.Point3 = this.Points[pointIndex++];

            this._fourthBezier.Point1 = this.Points[pointIndex++];
            this._fourthBezier.Point2 = this.Points[pointIndex++];
            this._fourthBezier.Point3 = this.Points[pointIndex++];
        }
    }
}
