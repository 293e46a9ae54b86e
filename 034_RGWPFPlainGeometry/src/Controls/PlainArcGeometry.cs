/*
 * Base for centre-based shapes, whose first control point is the centre. It holds a PathGeometry
 * with one PathFigure and an EllipseGeometry for subclasses to fill, and declares GeometryData and
 * GeometryCentre dependency properties for the drawn shape and its centre marker. Subclasses
 * supply UpdateSize, RefreshGeometryCentre and RefreshGeometryData. RotateTo, ScaleTo and
 * UndoRedoControlPoints change Points, then call UpdateSize before RefreshGeometry so the drawing
 * follows the new size. While a shape is dragged, the hit tests shift its world centre by
 * _dragGeometryOffset, compare it with the other shape, and call AdjustLocation with an offset
 * that includes the drag offset; static helpers snap pies tangent to each other or to line
 * segments.
 */
namespace RG.WPF.PlainGeometry.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using Newtonsoft.Json;
    using RG.WPF.PlainGeometry.Model;
    using RG.WPF.PlainGeometry.Utils;

    /// <summary>
	/// 支持弧线、弧形的基类
	/// </summary>
	public abstract class PlainArcGeometry : BasePlainGeometry
    {
        /// <summary>
        /// Index in Points of the centre; Center reads and writes Points[0].
        /// </summary>
        protected readonly static int CenterIndex = 0;
        /// <summary>
        /// Radius of the centre marker at scale 1; OnScaleChanged multiplies it by Scale.
        /// </summary>
        protected readonly static double DefaultCenterRadius = 4;
        /// <summary>
        /// 用于绘制几何图形的 Geometry 属性。
        /// </summary>
        public static readonly DependencyProperty GeometryDataProperty =
            DependencyProperty.Register("GeometryData",
            typeof(System.Windows.Media.Geometry),
            typeof(PlainArcGeometry));

        /// <summary>
        /// Holds the centre-marker geometry; like GeometryData it has no default and no change
        /// callback, so it stays null until something sets it.
        /// </summary>
        public static readonly DependencyProperty GeometryCentreProperty =
            DependencyProperty.Register("GeometryCentre",
            typeof(System.Windows.Media.Geometry),
            typeof(PlainArcGeometry));

        /// <summary>
        /// Stroke cap for the shape, Round unless set.
        /// </summary>
        public static readonly DependencyProperty LineCapProperty =
            DependencyProperty.Register("LineCap", typeof(PenLineCap), typeof(PlainArcGeometry),
            new UIPropertyMetadata(PenLineCap.Round));

        /// <summary>
        /// Offset applied once by AdjustInitPoints; subclass constructors such as PlainCircle set
        /// it to the top-left the input points had before they were shifted to the origin.
        /// </summary>
        protected Point _initOffset;

        static PlainArcGeometry()
        {
            // Points the default style lookup at PlainArcGeometry, so subclasses that do not
            // override the key again use this class's style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PlainArcGeometry),
                new FrameworkPropertyMetadata(typeof(PlainArcGeometry)));
        }

        #region Constructor

        protected PlainArcGeometry()
        {
            // Init is virtual and runs before any subclass constructor body, so a
            // ControlPointsCount set in a subclass constructor comes too late for AddPoints here.
            Init();
        }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Called after every bulk change to Points below and before RefreshGeometry; these callers
        /// discard the offset it returns.
        /// </summary>
        protected abstract void UpdateSize(out Vector offset);

        /// <summary>
        /// Rebuilds the centre marker; OnScaleChanged calls it alone, and RefreshGeometry calls it
        /// before RefreshGeometryData.
        /// </summary>
        protected abstract void RefreshGeometryCentre();

        protected abstract void RefreshGeometryData();

        #endregion

        #region Properties

        /// <summary>
        /// 半径
        /// </summary>
        public double CenterRadius { get; set; } = DefaultCenterRadius;

        /// <summary>
        /// 用于绘制几何图形的 Geometry 属性。
        /// </summary>
        public System.Windows.Media.Geometry GeometryData
        {
            get
            {
                return this.GetValue(GeometryDataProperty) as System.Windows.Media.Geometry;
            }
            set
            {
                this.SetValue(GeometryDataProperty, value);
            }
        }

        public System.Windows.Media.Geometry GeometryCentre
        {
            get
            {
                return this.GetValue(GeometryCentreProperty) as System.Windows.Media.Geometry;
            }
            set
            {
                this.SetValue(GeometryCentreProperty, value);
            }
        }

        public PenLineCap LineCap
        {
            get { return (PenLineCap)GetValue(LineCapProperty); }
            set { SetValue(LineCapProperty, value); }
        }

        /// <summary>
        /// 局部坐标组成的 Path 绘图类。
        /// </summary>
        protected PathGeometry PathGeometry { get; } = new PathGeometry();

        /// <summary>
        /// Centre-marker geometry, created once with the object and kept for its lifetime.
        /// </summary>
        protected EllipseGeometry CentreGeometry { get; } = new EllipseGeometry();

        /// <summary>
        /// 构成图形的点
        /// </summary>
        protected int ControlPointsCount { get; set; } = 1;

        /// <summary>
        /// 用于绘图的 Figure
        /// </summary>
        protected PathFigure _pathFigure = new PathFigure();

        /// <summary>
        /// The centre is stored in local coordinates as Points[CenterIndex].
        /// </summary>
        public override Point Center
        {
            get { return Points[CenterIndex]; }
            set { Points[CenterIndex] = value; }
        }

        /// <summary>
        /// Recomputed from Center through LocalToWorld on each read, so it does not include a drag
        /// in progress; hit tests add _dragGeometryOffset themselves.
        /// </summary>
        public Point WorldCenter
        {
            get { return LocalToWorld(Center); }
        }

        public Point ScreenCenter
        {
            get { return LocalToScreen(Center); }
        }
        #endregion

        #region Overrides

        protected virtual void Init()
        {
            // The single PathFigure is added to PathGeometry once here; later edits to _pathFigure
            // show up in PathGeometry without adding it again.
            AddPoints(ControlPointsCount);

            PathGeometry.Figures.Add(_pathFigure);
        }

        protected override bool HitLinearGeometry(PlainLinearGeometry linearGeometry)
        {
            // A line meets an arc shape here only through centre snapping; PlainCircle adds
            // tangent snapping on top.
            return CentreHitPoint(linearGeometry);
        }

        protected override bool HitArcGeometryByCentre(PlainArcGeometry arcGeometry)
        {
            if (arcGeometry == null)
            {
                return false;
            }

            // Example: WorldCenter (0,0), drag offset (10,0), other centre (25,0). The dragged
            // centre is (10,0), vector (15,0), length 15, within the gap. The vector then becomes
            // (25,0), the full move from the undragged position that lands this centre on the
            // other one.
            var worldCenter = WorldCenter + _dragGeometryOffset;
            var vector = arcGeometry.WorldCenter - worldCenter;
            double length = vector.Length;
            bool isContact = false;
            // Centre-to-centre snapping uses GlobalConstants.MediumHitGap (20 units), not
            // GlobalConstants.SmallHitGap.
            if (length <= GlobalConstants.MediumHitGap)
            {
                isContact = true;
            }

            if (isContact)
            {
                // When already snapped to this same arc, no new move is made, but true is still
                // returned.
                if (_hitedGeometry != arcGeometry)
                {
                    vector += _dragGeometryOffset;
                    AdjustLocation(vector, true);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Snaps this shape's dragged centre to the nearest of geometry.HitPoints that lies within
        /// SmallHitGap.
        /// </summary>
        protected bool CentreHitPoint(IPlainGeometryDataTool geometry)
        {
            if (ArcGeometryAbsorbGeometryByCentre(WorldCenter + _dragGeometryOffset, geometry.HitPoints, out var hitPoint, out var offset))
            {
                // Same geometry and same point as the last snap: report contact without moving
                // again.
                if (_hitedGeometry == geometry && _hitedPointTarget == hitPoint)
                {
                    return true;
                }
                // Remembers the target point so a repeat call is skipped. As in the other snaps,
                // the drag offset is added so the move counts from the position before the drag.
                _hitedPointTarget = hitPoint;
                offset += _dragGeometryOffset;
                AdjustLocation(offset, true);
                Console.WriteLine("吸附圆心");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Used by a dragged line: it tests the line's points against this undragged centre. The
        /// result is negated, so offset runs from the hit point to the centre, which is the move
        /// the other shape needs.
        /// </summary>
        protected internal bool GeometryAbsorbArcGeometryByCentre(IEnumerable<Point> points, out Vector offset)
        {
            if (ArcGeometryAbsorbGeometryByCentre(WorldCenter, points, out _, out offset))
            {
                offset = -offset;
                return true;
            }

            return false;
        }

        protected bool ArcGeometryAbsorbGeometryByCentre(Point center, IEnumerable<Point> points , out Point hitPoint, out Vector offset)
        {
            // Keeps the closest point within SmallHitGap; the strict comparison keeps the first of
            // equally close points. With no points, it returns false with a zero offset and
            // hitPoint.
            double minLength = double.MaxValue;
            bool isContact = false;
            offset = new Vector();
            hitPoint = new Point();
            foreach (var crossPoint in points)
            {
                var localVector = crossPoint - center;
                var vectorLength = localVector.Length;
                if (vectorLength <= GlobalConstants.SmallHitGap && minLength > vectorLength)
                {
                    isContact = true;
                    minLength = vectorLength;
                    hitPoint = crossPoint;
                    // offset runs from the centre to the chosen point.
                    offset = localVector;
                }
            }
            return isContact;
        }

        protected internal Vector GetWorldVectorToCenter(Point worldPoint)
        {
            return worldPoint - WorldCenter;
        }

        /// <summary>
        /// The test is inclusive, so a point exactly hitLength away counts; length is set even on a
        /// miss.
        /// </summary>
        protected internal bool IsHitCentre(Point point, double hitLength, out Point hitPoint, out double length)
        {
            length = (point - WorldCenter).Length;
            if (length <= hitLength)
            {
                hitPoint = WorldCenter;
                return true;
            }

            hitPoint = new Point();
            return false;
        }

        /// <summary>
        /// Returns the stored Bound without recomputing it.
        /// </summary>
        public override Rect UpdateBound()
        {
            return Bound;
        }

        protected override void RefreshGeometry()
        {
            RefreshGeometryCentre();
            RefreshGeometryData();
        }

        protected override void OnScaleChanged()
        {
            base.OnScaleChanged();
            // Example: scale 2 gives a marker radius of 8. Only the centre marker is rebuilt, not
            // the shape.
            CenterRadius = DefaultCenterRadius * Scale;
            RefreshGeometryCentre();
        }

        protected override void AdjustInitPoints()
        {
            // Skips the callback when the offset is (0,0), as for shapes built at the origin.
            if (_initOffset.X != 0 || _initOffset.Y != 0)
            {
                AdjustLocationAction?.Invoke(_initOffset);
            }
        }
        #endregion

        #region Public Methods

        public override BasePlainSaveInfo GetSaveInfo()
        {
            // The record is built and serialized on the dispatcher thread, where this control's
            // dependency properties can be read. It is then deserialized outside that thread, so
            // the caller gets a new object holding only the serialized values.
            return JsonConvert.DeserializeObject<BasePlainSaveInfo>(Dispatcher.Invoke(() =>
            {
                var newStr = JsonConvert.SerializeObject(new BasePlainSaveInfo()
                {
                    Id = Id,
                    Type = Type,
                    LineBrush = LineBrush.ToString(),
                    LineStyle = LineStyle,
                    RotateCenter = RotateCenter,
                    IsRotatePointChanged = IsRotatePointChanged,
                    Points = Points.Clone()
                });
                return newStr;
            }));
        }

        protected internal override void RotateTo(Matrix matrix)
        {
            // An identity matrix changes nothing, so the early return skips resizing and
            // redrawing.
            if (matrix.IsIdentity)
            {
                return;
            }

            // Every point, the centre included, is transformed in local coordinates; UpdateSize
            // runs before RefreshGeometry so the geometry is rebuilt from the new size.
            for (int index = 0; index < Points.Count; index++)
            {
                Points[index] = matrix.Transform(Points[index]);
            }

            UpdateSize(out _);

            RefreshGeometry();
        }

        protected internal override void ScaleTo(Matrix matrix)
        {
            if (matrix.IsIdentity)
            {
                return;
            }

            for (int index = 0; index < Points.Count; index++)
            {
                Points[index] = matrix.Transform(Points[index]);
            }

            Point localCenter;
            //重新设置了 RotatePoint 应该发生变化
            if (VectorUtil.IsNaNPoint(LocalRotateCenter))
            {
                Point screenPoint = SizeGrip.Instance.Owner.PointToScreen(SizeGrip.Instance.SizeGripRotatePoint.Location);
                localCenter = ScreenToLocal(screenPoint); 
            }
            else
            {
                localCenter = LocalRotateCenter;
            }
            // The rotate centre is scaled with the same matrix as the points.
            LocalRotateCenter = matrix.Transform(localCenter);
            
            // The flag is raised only for the duration of this UpdateSize call and is cleared
            // before RefreshGeometry.
            _needOffsetLocalRotateCenter = true;
            UpdateSize(out _);
            // Converts the new local rotate centre into the SizeGrip owner's coordinates, then
            // applies the inverse of the SizeGrip matrix, so RotateCenter is stored without that
            // matrix.
            var transform = new MatrixTransform(SizeGrip.Instance.Matrix);
            Point screenRotateCenter = LocalToScreen(LocalRotateCenter);
            Point ownerPoint = SizeGrip.Instance.Owner.PointFromScreen(screenRotateCenter);
            RotateCenter = transform.Inverse.Transform(ownerPoint);
            _needOffsetLocalRotateCenter = false;
            RefreshGeometry();
        }

        protected override void UndoRedoControlPoints(IList<Point> points)
        {
            // A null snapshot or one with a different point count is ignored, so points are only
            // replaced one for one; the existing list is refilled in place.
            if (points == null)
            {
                return;
            }
            if (points.Count != Points.Count)
            {
                return;
            }
            Points.Clear();
            foreach (var point in points)
            {
                Points.Add(point);
            }
            UpdateSize(out _);
            RefreshGeometry();
        }

        #endregion

        #region Contact Absorb

        /// <summary>
        /// 两个扇形（圆形）之间的相切吸附
        /// </summary>
        protected static bool PieContactAbsorb(IPlainPie pie1, IPlainPie pie2, Vector dragOffset)
        {
            if (pie1 == null || pie2 == null)
            {
                return false;
            }

            // A zero-angle sector has no arc to touch; for a full circle (360) the direction
            // checks below are skipped.
            if (pie1.Angle == 0 || pie2.Angle == 0)
            {
                return false;
            }

            // direction runs from pie2's centre to pie1's dragged centre; pie2 is tested with its
            // negation, the direction toward pie1.
            var direction = pie1.WorldCenter + dragOffset - pie2.WorldCenter;
            double distance = direction.Length;
            direction.Normalize();
            if (pie1.Angle != 360 && !pie1.Contains(direction))
            {
                return false;
            }

            if (pie2.Angle != 360 && !pie2.Contains(-direction))
            {
                return false;
            }

            // MathUtil.IsContact receives distance by ref, and the value it leaves, taken along
            // direction, becomes the move.
            if (MathUtil.IsContact(ref distance, pie1.ScaledRadius, pie2.ScaledRadius))
            {
                // The move is made only when pie1 is a tool that already counts pie2 as hit; on
                // contact, true is returned either way.
                var dragTool = pie1 as IPlainGeometryDataTool;
                if (dragTool != null)
                {
                    var hitTool = pie2 as IPlainGeometryDataTool;
                    if (hitTool != null && dragTool.IsHited(hitTool))
                    {
                        var offset = direction * distance;
                        offset += dragOffset;
                        dragTool.AdjustLocation(offset, true);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// 计算线段与扇形（圆形）的切点及偏移
        /// </summary>
        private static Tuple<Point, Vector> CalcContact(Point bgnPoint, Point endPoint, Point center, IPlainPie pie, bool isHitedLine, ref double minLength)
        {
            // Projects the centre onto the segment's line. A projection outside the box spanned by
            // the endpoints means the foot lies off the segment.
            Point projectPoint = VectorUtil.Preject(center, bgnPoint, endPoint);
            Rect bound = MathUtil.GetBound(new Point[] { bgnPoint, endPoint });
            if (!MathUtil.InRegion(projectPoint, bound))
            {
                return null;
            }

            Vector direction = center - projectPoint;
            direction.Normalize();
            if (pie.Angle != 360 && !pie.Contains(direction))
            {
                return null;
            }

            // The contact point is on the circle, on the side facing the line. Example: segment
            // (0,0)-(100,0), centre (50,30), radius 25: projection (50,0), direction (0,1),
            // contact (50,5), length 5, and an offset of (0,5) from the line to the contact point.
            Point contactPoint = center - direction * pie.ScaledRadius;
            double length = (projectPoint - contactPoint).Length;
            // The gap is compared as a length, so a line cutting into the circle by the same
            // amount also counts.
            if (length <= GlobalConstants.SmallHitGap)
            {
                if (isHitedLine)
                {
                    // A line that is already hit gets 5 subtracted after the gap check, so it
                    // beats other segments that are up to 5 units closer.
                    length -= 5;
                }

                // minLength is shared across calls through ref, so only a segment closer than all
                // earlier ones returns a result.
                if (length < minLength)
                {
                    minLength = length;
                    return new Tuple<Point, Vector>(contactPoint, contactPoint - projectPoint);
                }
            }

            return null;
        }

        /// <summary>
        /// 线段与扇形（圆形）之间的相切吸附
        /// </summary>
        protected internal static bool LinearContactAbsorb(PlainLinearGeometry linearGeometry, IPlainPie pie, Vector dragOffset, bool isDragPie)
        {
            if (pie == null || linearGeometry == null)
            {
                return false;
            }

            if (pie.Angle == 0)
            {
                return false;
            }

            // The pie must also be a geometry tool, since it may be the shape being dragged.
            var pieTool = pie as IPlainGeometryDataTool;
            if (pieTool == null)
            {
                return false;
            }

            IPlainGeometryDataTool dragTool;
            if (isDragPie)
            {
                dragTool = pieTool;
            }
            else
            {
                dragTool = linearGeometry;
            }

            bool isContact = false;
            Vector offset = new Vector();
            Point hitPoint = new Point();
            PlainLineSegment hitLine = null;
            double minLength = double.MaxValue;
            Point center = pie.WorldCenter;
            // The drag offset goes onto whichever shape is dragged: the centre here, or both line
            // endpoints below.
            if (isDragPie)
            {
                center += dragOffset;
            }

            foreach (var plainLine in linearGeometry.PlainLines)
            {
                var bgnPoint = plainLine.BgnPlainPoint.WorldPoint;
                var endPoint = plainLine.EndPlainPoint.WorldPoint;
                if (!isDragPie)
                {
                    bgnPoint += dragOffset;
                    endPoint += dragOffset;
                }

                var contact = CalcContact(bgnPoint, endPoint, center, pie, dragTool.IsHited(plainLine), ref minLength);
                if (contact != null)
                {
                    isContact = true;
                    hitLine = plainLine;
                    hitPoint = contact.Item1;
                    offset = contact.Item2;
                    // offset runs from the line toward the circle, which moves the line; when the
                    // pie is dragged it is negated, so with the CalcContact example the pie moves
                    // by (0,-5).
                    if (isDragPie)
                    {
                        offset = -offset;
                    }
                }
            }

            // A later segment replaces an earlier one only when it is closer, so hitLine and
            // offset belong to the nearest segment.
            if (isContact)
            {
                // Records the line and contact point on the dragged tool, then moves it by the
                // snap plus the drag offset.
                dragTool.UpdateHitedObjects(hitLine, hitPoint);
                offset += dragOffset;
                dragTool.AdjustLocation(offset, true);
                return true;
            }

            return false;
        }

        #endregion
    }
}
