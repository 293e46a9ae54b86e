/*
 * A draggable vertex control for a plain-geometry figure: it sits on a canvas at Point through
 * Canvas.Left/Top, reacts to mouse and stylus input, and keeps its figure's angle labels and data
 * in step as it moves. Start captures the pointer, marks the data tool as operating and records a
 * DragPoint operation holding the old position. Move snaps the point to a nearby vertex or arc
 * center, then to angle-derived candidates, and otherwise takes the raw position. End hides the
 * labels, normalizes the bounds and records the operation unless the point is back where it began.
 * Neighbours, the angle label and the adjacency list are looked up lazily and cached in fields, so
 * Index must be right before they are first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Com.Zenvelin.Utils;
using RG.WPF.PlainGeometry.Model;
using RG.WPF.PlainGeometry.Utils;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// Declares to WPF's template system that the template may supply a Grid named by PartEllipse.
    /// </summary>
    [TemplatePart(Name = PartEllipse, Type = typeof(Grid))]
    public class PlainPoint : PlainControl
    {
        #region --Constructor--

        /// <summary>
        /// Makes WPF look up the default style keyed to PlainPoint rather than the one inherited
        /// from the base control.
        /// </summary>
        static PlainPoint()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlainPoint), new FrameworkPropertyMetadata(typeof(PlainPoint)));
        }

        #endregion

        #region --Field Attribute--

        public const String PartEllipse = "Part_Ellipse";

        private Boolean _isHollowPoint;
        /// <summary>
        /// While both this flag and MustJudgeHollowPoint are true, every read of IsHollowPoint
        /// recomputes the cached value.
        /// </summary>
        private Boolean _needRejudgeIsHollowPoint = true;

        private PlainPoint _rightTrianglePoint;
        private Point _point;
        private BasePlainAngle _angleValue;

        private PlainPoint _prevPoint;
        private PlainPoint _nextPoint;

        private IList<PlainPoint> _adjoinPoints;

        /// <summary>
        /// Null means no gesture is active; true marks a mouse-started gesture and false a
        /// stylus-started one. End returns early on null, so a second call (stylus up followed by
        /// capture loss) does nothing.
        /// </summary>
        private Nullable<Boolean> _inOperating;

        /// <summary>
        /// Id of the stylus that started the drag, or -1 when none; moves from any other device are
        /// ignored.
        /// </summary>
        private Int32 _stylusId = -1;

        #endregion

        #region --Property Attribute--

        /// <summary>
        /// A value given to the setter survives only until the next read that recomputes it; set
        /// MustJudgeHollowPoint to false to keep a manual value.
        /// </summary>
        public Boolean IsHollowPoint
        {
            get
            {
                if (MustJudgeHollowPoint && _needRejudgeIsHollowPoint)
                {
                    _isHollowPoint = GeometryDataTool.IsHollowPoint(this);
                }

                return _isHollowPoint;
            }
            set { _isHollowPoint = value; }
        }

        public Boolean MustJudgeHollowPoint { get; set; } = true;

        /// <summary>
        /// Caches the first neighbour that is the right-angle vertex, checking NextPoint before
        /// PrevPoint. When neither is, the property stays null and the search runs again on the
        /// next read.
        /// </summary>
        public PlainPoint RightTrianglePoint
        {
            get
            {
                if (_rightTrianglePoint == null)
                {
                    if (NextPoint.IsRightAngle) _rightTrianglePoint = NextPoint;
                    else if (PrevPoint.IsRightAngle) _rightTrianglePoint = PrevPoint;
                }

                return _rightTrianglePoint;
            }
        }

        /// <summary>
        /// Maps local to screen coordinates through the base control, then screen to world.
        /// </summary>
        public Point WorldPoint
        {
            get { return ScreenToWorld(ScreenPoint); }
        }

        public Point ScreenPoint
        {
            get { return LocalToScreen(Point); }
        }

        /// <summary>
        /// The setter only moves the control on the canvas and raises change notification; angles
        /// and geometry data are refreshed by UpdatePoint.
        /// </summary>
        public Point Point
        {
            get { return _point; }
            set
            {
                _point = value;
                UpdateLocation();
                OnPropertyChanged("Point");
            }
        }

        public Int32 Index { get; set; }

        /// <summary>
        /// Falls back to 0 whenever no angle label exists, for example when HasShowAngleable is
        /// false or the type is Circle or Ellipse.
        /// </summary>
        public Double Angle
        {
            get
            {
                if (AngleValue != null) return AngleValue.Angle;
                return 0;
            }
        }

        public Boolean HasShowAngleable { get; set; }

        public Boolean HasAngleAdsorbable { get; set; }

        /// <summary>
        /// The label is created on first read and then cached, even if HasShowAngleable later turns
        /// false. A Line gets a hidden PlainAngleValue scaled by the tool's Scale and inserted
        /// first among the Canvas children, so it draws beneath the rest. Polygon-like types and
        /// Pie get a PlainAngle at ZIndex 50 inside Grid. Any other type leaves it null.
        /// </summary>
        public BasePlainAngle AngleValue
        {
            get
            {
                if (_angleValue == null && HasShowAngleable)
                {
                    switch (Type)
                    {
                        case PlainGeometryType.Line:
                            _angleValue = new PlainAngleValue(GeometryDataTool, this)
                            {
                                RenderTransform = new ScaleTransform(GeometryDataTool.Scale, GeometryDataTool.Scale),
                                Visibility = Visibility.Hidden
                            };
                            Canvas.Children.Insert(0, _angleValue);
                            break;
                        case PlainGeometryType.Triangle:
                        case PlainGeometryType.RightTriangle:
                        case PlainGeometryType.Rectangle:
                        case PlainGeometryType.Polygon:
                        case PlainGeometryType.Pentagon:
                        case PlainGeometryType.Hexagon:
                        case PlainGeometryType.Pie:
                            _angleValue = new PlainAngle(GeometryDataTool, this) { IsRightAngle = IsRightAngle };
                            _angleValue.SetValue(Panel.ZIndexProperty, 50);
                            Grid.Children.Add(_angleValue);
                            break;
                    }
                }

                return _angleValue;
            }
        }

        /// <summary>
        /// Asks the data tool for the point at Index - 1. On failure it logs and returns null, and
        /// since null is not cached, the lookup is tried again on the next read.
        /// </summary>
        public PlainPoint PrevPoint
        {
            get
            {
                if (_prevPoint == null && !GeometryDataTool.TryGetPlainPoint(Index - 1, out _prevPoint))
                {
                    LogUtil.Log.Debug(@"PlainPoint PrevPoint Error！！！");
                }

                return _prevPoint;
            }
        }

        public PlainPoint NextPoint
        {
            get
            {
                if (_nextPoint == null && !GeometryDataTool.TryGetPlainPoint(Index + 1, out _nextPoint))
                {
                    LogUtil.Log.Debug(@"PlainPoint NextPoint Error！！！");
                }

                return _nextPoint;
            }
        }

        /// <summary>
        /// Built once from the current neighbours. When both lookups return the same object (a
        /// reference comparison, because no PlainPoint-to-PlainPoint operator is defined), it is
        /// listed once. A neighbour missing at that first read stays absent.
        /// </summary>
        public IList<PlainPoint> AdjoinPoints
        {
            get
            {
                if (_adjoinPoints == null)
                {
                    _adjoinPoints = new List<PlainPoint>();

                    if (PrevPoint != null) _adjoinPoints.Add(PrevPoint);
                    if (NextPoint != null && NextPoint != PrevPoint) _adjoinPoints.Add(NextPoint);
                }

                return _adjoinPoints;
            }
        }

        /// <summary>
        /// When set, these callbacks replace the built-in behaviour. MoveAction gets the raw point
        /// with no snapping, DownAction replaces label showing and operation creation, and UpAction
        /// replaces label hiding and operation recording.
        /// </summary>
        public Action<PlainPoint, Point> MoveAction { get; set; }
        public Action<PlainPoint> DownAction { get; set; }
        public Action<PlainPoint> UpAction { get; set; }

        #endregion

        #region --Public Method--

        /// <summary>
        /// Point is assigned before the control is shown, so the canvas position is already set.
        /// The control stays hidden until something else makes it visible.
        /// </summary>
        public PlainPoint(IPlainGeometryDataTool geometry, Int32 index, Point point)
            : base(geometry)
        {
            Index = index;
            Point = point;

            Visibility = Visibility.Hidden;

            AddBinding();
        }

        /// <summary>
        /// These operators let a PlainPoint stand in for its Point in vector arithmetic.
        /// </summary>
        public static Vector operator -(PlainPoint pointA, PlainPoint pointB)
        {
            return pointA.Point - pointB.Point;
        }

        public static Vector operator -(PlainPoint plainPoint, Point point)
        {
            return plainPoint.Point - point;
        }

        public static Vector operator -(Point point, PlainPoint plainPoint)
        {
            return point - plainPoint.Point;
        }

        public static Point operator +(PlainPoint point, Vector vector)
        {
            return point.Point + vector;
        }

        public static Point operator +(Vector vector, PlainPoint point)
        {
            return vector + point.Point;
        }

        public static Point operator -(PlainPoint point, Vector vector)
        {
            return point.Point - vector;
        }

        /// <summary>
        /// Equality against a Point goes through MathUtil.EqualPoint rather than exact ==.
        /// Comparing two PlainPoint objects with == is still a reference comparison.
        /// </summary>
        public static Boolean operator ==(PlainPoint plainPoint, Point point)
        {
            return MathUtil.EqualPoint(plainPoint.Point, point);
        }

        public static Boolean operator !=(PlainPoint plainPoint, Point point)
        {
            return !MathUtil.EqualPoint(plainPoint.Point, point);
        }

        public static Boolean operator ==(Point point, PlainPoint plainPoint)
        {
            return MathUtil.EqualPoint(plainPoint.Point, point);
        }

        public static Boolean operator !=(Point point, PlainPoint plainPoint)
        {
            return !MathUtil.EqualPoint(plainPoint.Point, point);
        }

        #endregion

        #region --Private Method--

        /// <summary>
        /// curPoint is in world coordinates. Within each geometry it keeps the closest vertex or
        /// arc center within MediumHitGap. With gaps of 3 and 5, both inside the limit, the 3 wins.
        /// The scan stops at the first geometry that has any hit, so OrderGeometries order outranks
        /// a closer point in a later geometry. The hit is then converted to local coordinates and
        /// applied with hitPoint true.
        /// </summary>
        private bool HitPoint(Point curPoint)
        {
            if (GeometryDataTool.OrderGeometries.Count == 0) return false;

            var ret = false;
            var hitPoint = new Point();
            foreach (var plainGeometry in GeometryDataTool.OrderGeometries)
            {
                if (plainGeometry == null) continue;
                var minGap = Double.MaxValue;
                foreach (var plainPoint in plainGeometry.PlainPoints)
                {
                    var gap = (plainPoint.WorldPoint - curPoint).Length;
                    if (gap <= GlobalConstants.MediumHitGap && minGap > gap)
                    {
                        ret = true;
                        hitPoint = plainPoint.WorldPoint;
                        minGap = gap;
                    }
                }

                var plainArcGeometry = plainGeometry as PlainArcGeometry;
                if (plainArcGeometry != null)
                {
                    var gap = (plainArcGeometry.WorldCenter - curPoint).Length;
                    if (gap <= GlobalConstants.MediumHitGap && minGap > gap)
                    {
                        ret = true;
                        hitPoint = plainArcGeometry.WorldCenter;
                        minGap = gap;
                    }
                }

                if (ret) break;
            }

            if (ret)
            {
                var localPoint = WorldToLocal(hitPoint);
                Calculate(localPoint, true);
            }

            return ret;
        }

        /// <summary>
        /// Builds snap candidates from thisPoint. pointX and pointY lie at the cursor's distance
        /// along the pure horizontal and vertical directions. For thisPoint (0,0) and a cursor at
        /// (3,4), the length is 5, giving (5,0) and (0,5). When the cursor shares an x or y with
        /// thisPoint, that axis vector is zero and normalizing yields NaN. That candidate is then
        /// never picked, because every comparison with NaN is false.
        /// </summary>
        private Point[] GetSpeicalPoint(Point curPoint, Point thisPoint, Point otherPoint)
        {
            var isEqual = VectorUtil.IsEqual(thisPoint, otherPoint);
            var vector = curPoint - thisPoint;
            var length = vector.Length;

            var vectorX = new Vector(vector.X, 0);
            var vectorY = new Vector(0, vector.Y);

            vectorX.Normalize();
            vectorY.Normalize();

            var pointX = thisPoint + vectorX * length;
            var pointY = thisPoint + vectorY * length;
            Console.WriteLine($@"{pointX} {pointY}");
            if (VectorUtil.IsEqual(pointX, thisPoint) || VectorUtil.IsEqual(pointX, otherPoint))
            {
                Console.WriteLine(@"dfasfd");
            }
            if (VectorUtil.IsEqual(pointY, thisPoint) || VectorUtil.IsEqual(pointY, otherPoint))
            {
                Console.WriteLine(@"dfsafa");
            }
            var points = new List<Point> { pointX, pointY };

            // When the two anchors differ, VectorUtil.Preject results for pointY and pointX are
            // appended, so the array has 4 entries; otherwise it has 2. HitAnglePoint relies on
            // this count.
            if (!isEqual)
            {
                var preY = VectorUtil.Preject(otherPoint, thisPoint, pointY);
                var preX = VectorUtil.Preject(otherPoint, thisPoint, pointX);
                // Nudges a candidate by (0.00001, 0.00001) so it never coincides exactly with
                // either endpoint.
                if (VectorUtil.IsEqual(preY, thisPoint) || VectorUtil.IsEqual(preY, otherPoint))
                {
                    preY -= new Vector(0.00001, 0.00001);
                }
                if (VectorUtil.IsEqual(preX, thisPoint) || VectorUtil.IsEqual(preX, otherPoint))
                {
                    preX -= new Vector(0.00001, 0.00001);
                }

                points.Add(preY);
                points.Add(preX);
            }

            return points.ToArray();
        }

        /// <summary>
        /// curPoint is in local coordinates. For a right triangle it is first passed through
        /// VectorUtil.Preject with this point and the right-angle vertex. Candidates anchored at
        /// NextPoint are tried first, then, except for right triangles, those anchored at
        /// PrevPoint.
        /// </summary>
        private Boolean HitAngle(Point curPoint)
        {
            if (Type == PlainGeometryType.RightTriangle && RightTrianglePoint != null)
            {
                curPoint = VectorUtil.Preject(curPoint, Point, RightTrianglePoint.Point);
            }

            var ret = HitAnglePoint(curPoint, GetSpeicalPoint(curPoint, NextPoint.Point, PrevPoint.Point));
            if (!ret && Type != PlainGeometryType.RightTriangle)
                ret = HitAnglePoint(curPoint, GetSpeicalPoint(curPoint, PrevPoint.Point, NextPoint.Point));

            return ret;
        }

        /// <summary>
        /// Distances are measured in screen space, so the limits are in screen units. With 4
        /// candidates the first two accept up to 25 and the rest up to 20. Gaps of 22, 30, 18 and
        /// 19 leave 22, 18 and 19 eligible, and index 2 wins at 18. The winner is applied with
        /// hitPoint true.
        /// </summary>
        private Boolean HitAnglePoint(Point curPoint, params Point[] points)
        {
            if (points == null || points.Length == 0) return false;
            var minGap = Double.MaxValue;
            var minPoint = new Point();
            var ret = false;

            var hasSpecial = points.Length == 4;
            var screenCurPoint = LocalToScreen(curPoint);
            for (var i = 0; i < points.Length; i++)
            {
                var screenPoint = LocalToScreen(points[i]);
                var gap = (screenCurPoint - screenPoint).Length;
                if (hasSpecial && i < 2)
                {
                    if (gap > 25D) continue;
                }
                else
                {
                    if (gap > 20D) continue;
                }

                if (minGap > gap)
                {
                    ret = true;
                    minGap = gap;
                    minPoint = points[i];
                }
            }

            if (ret)
            {
                Calculate(minPoint, true);
            }

            return ret;
        }

        protected override void OnLostStylusCapture(StylusEventArgs e)
        {
            // Losing capture while the first stylus button is not up ends the gesture as if it
            // were released.
            if (e.StylusDevice.StylusButtons[0].StylusButtonState != StylusButtonState.Up)
            {
                End();
            }
            base.OnLostStylusCapture(e);
        }

        protected override void OnPreviewStylusDown(StylusDownEventArgs e)
        {
            // While any drag is running, a stylus down inside the tool's Bound is swallowed so a
            // second contact cannot start another drag; outside the bound it passes on unhandled.
            if (GeometryDataTool.IsOperating)
            {
                var curPoint = e.GetPosition(GeometryDataTool.Canvas);
                if (curPoint.X > GeometryDataTool.Bound.Right ||
                    curPoint.X < GeometryDataTool.Bound.Left ||
                    curPoint.Y > GeometryDataTool.Bound.Bottom ||
                    curPoint.Y < GeometryDataTool.Bound.Top)
                    return;
                e.Handled = true;
                return;
            }

            _stylusId = e.StylusDevice.Id;
            Start(false);
        }

        protected override void OnPreviewStylusMove(StylusEventArgs e)
        {
            // Only the stylus that started the drag moves the point. The InputElement position is
            // the local target, and the Container position is used for the world-space vertex hit
            // test.
            if (GeometryDataTool.IsOperating && e.StylusDevice.Id == _stylusId)
            {
                Move(e.GetPosition(GeometryDataTool.InputElement), e.GetPosition(GeometryDataTool.Container));
                e.Handled = true;
            }
        }

        protected override void OnPreviewStylusUp(StylusEventArgs e)
        {
            End();
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // WPF also raises mouse events promoted from stylus input; skipping them while a
            // stylus is over the control keeps Start and End from running twice.
            if (IsStylusOver) return;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Start(true);
                e.Handled = true;
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (IsStylusOver) return;
            if (e.LeftButton == MouseButtonState.Pressed && GeometryDataTool.IsOperating)
            {
                Move(e.GetPosition(GeometryDataTool.InputElement), e.GetPosition(GeometryDataTool.Container));
                e.Handled = true;
            }
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            if (IsStylusOver) return;
            End();
        }

        /// <summary>
        /// Capturing the mouse keeps move and up events arriving when the pointer leaves the
        /// control. UpdateOrderGeometries refreshes the list HitPoint scans. Mode and IsOperating
        /// are set last, and they gate every move handler.
        /// </summary>
        private void Start(Boolean operating)
        {
            Mouse.Capture(this);
            _inOperating = operating;
            GeometryDataTool.UpdateOrderGeometries();

            if (DownAction != null)
            {
                DownAction(this);
            }
            else
            {
                if (HasShowAngleable)
                {
                    switch (Type)
                    {
                        case PlainGeometryType.Circle:
                            break;
                        case PlainGeometryType.Line:
                            AngleValue.Show();
                            break;
                        case PlainGeometryType.Triangle:
                        case PlainGeometryType.RightTriangle:
                        case PlainGeometryType.Rectangle:
                        case PlainGeometryType.Polygon:
                        case PlainGeometryType.Pentagon:
                        case PlainGeometryType.Hexagon:
                            foreach (var plainPoint in GeometryDataTool.PlainPoints)
                            {
                                plainPoint.AngleValue.Show();
                                plainPoint.AngleValue.UpdateLocation();
                            }
                            break;
                    }
                }

                // Stores the starting position so End can tell whether the drag changed anything.
                _operation = new Operation(OperationType.DragPoint);
                _operation.PointIndex = Index;
                _operation.DragPoint.Old = Point;
            }

            GeometryDataTool.Mode = PlainGeometryMode.DragPoint;
            GeometryDataTool.IsOperating = true;
        }

        private void End()
        {
            // Reset before the null check so the first move of the next gesture is never dropped
            // as a repeat.
            _lastPoint = GlobalConstants.NaNPoint;
            if (_inOperating == null) return;
            _inOperating = null;

            if (UpAction != null)
            {
                UpAction(this);
            }
            else
            {
                if (HasShowAngleable)
                {
                    var type = Type;
                    if (type == PlainGeometryType.Line ||
                        type == PlainGeometryType.Triangle ||
                        type == PlainGeometryType.RightTriangle ||
                        type == PlainGeometryType.Rectangle ||
                        type == PlainGeometryType.Polygon ||
                        type == PlainGeometryType.Pentagon ||
                        type == PlainGeometryType.Hexagon)
                    {
                        foreach (var plainPoint in GeometryDataTool.PlainPoints)
                        {
                            plainPoint.AngleValue.Hide();
                        }
                    }
                }

                // The operation is discarded when the point ends where it started. Otherwise
                // AdjustPoints normalizes the bounds, its returned offset becomes DragOffset, and
                // the final Point is recorded.
                if (Point == _operation.DragPoint.Old)
                {
                    _operation = null;
                }
                else
                {
                    _operation.DragOffset = (Vector)AdjustPoints();
                    _operation.DragPoint.New = Point;
                    GeometryDataTool.RecordOperation(_operation);
                    GeometryDataTool.ResetLocalRotateCenter();
                }
            }

            _stylusId = -1;

            GeometryDataTool.IsOperating = false;
            ReleaseMouseCapture();
        }

        private Point _lastPoint = GlobalConstants.NaNPoint;

        /// <summary>
        /// Order of precedence: repeated positions and the current position are ignored, then
        /// MoveAction, then the vertex or arc-center snap, then the angle snap if
        /// HasAngleAdsorbable, and finally the raw position. Only the raw path passes hitPoint
        /// false to Calculate, which makes UpdatePoint recompute angles with updateAngle true.
        /// </summary>
        private void Move(Point point, Point worldPoint)
        {
            if (point == _lastPoint) return;
            _lastPoint = point;

            if (point == Point) return;
            if (MoveAction != null)
            {
                MoveAction(this, point);
                return;
            }

            if (HitPoint(worldPoint)) return;
            if (HasAngleAdsorbable)
            {
                if (HitAngle(point)) return;
            }

            Calculate(point);
        }

        /// <summary>
        /// Reading AngleValue here also creates the label on first use.
        /// </summary>
        protected internal void InitAngleValue()
        {
            if (HasShowAngleable)
                AngleValue.Show();
        }

        protected internal void UpdateAngle(Boolean updateAngleValue = true)
        {
            AngleValue.UpdateAngle(updateAngleValue);
        }

        /// <summary>
        /// Sets the position without recomputing any angles, then optionally pushes it to the data
        /// tool.
        /// </summary>
        protected internal void UpdatePoint(Point newPoint, Boolean needToAsync = true)
        {
            Point = newPoint;
            if (needToAsync)
                GeometryDataTool.UpdateGeometryData(this);
        }

        protected internal void SwitchAngleVisible(Visibility visibility)
        {
            // Reads the field so no label is created. Only PlainAngle labels react; a Line's label
            // or one not yet created is left alone.
            var angle = _angleValue as PlainAngle;
            if (angle != null)
                angle.SwitchAngleVisible(visibility);
        }

        /// <summary>
        /// UpdateBound returns the figure's bounding rectangle. When its origin is already (0,0),
        /// angles are refreshed and a zero offset returned. Otherwise every point is adjusted by
        /// rect.Location through the data tool, and that location is returned. A bound at (12,-5)
        /// yields (12,-5).
        /// </summary>
        protected internal Point AdjustPoints()
        {
            var rect = GeometryDataTool.UpdateBound();

            if (rect.Left == 0 && rect.Top == 0)
            {
                UpdatePoint(false);
                return new Point(0, 0);
            }

            GeometryDataTool.AdjustPoints((Vector)rect.Location);

            UpdatePoint(false);
            return rect.Location;
        }

        #endregion

        #region --Override Method--

        public override String ToString()
        {
            return Point.ToString();
        }

        /// <summary>
        /// Translate is applied before Scale, so (x,y) maps to (x·Scale−14, y·Scale−14). With Scale
        /// 2 the shift is −7 then doubled to −14, so the offset stays 14 after scaling.
        /// </summary>
        protected override void OnScaleChanged()
        {
            Matrix matrix = new Matrix();
            matrix.Translate(-14D / Scale, -14D / Scale);
            matrix.Scale(Scale, Scale);
            RenderTransform = new MatrixTransform(matrix);
        }

        #endregion

        #region --Location Helper--

        private void UpdateLocation()
        {
            SetValue(Canvas.LeftProperty, Point.X);
            SetValue(Canvas.TopProperty, Point.Y);
        }

        /// <summary>
        /// For a right triangle's non-right-angle vertex, the move is constrained to the line from
        /// the right-angle vertex r through the old position, at the cursor's distance from r and
        /// on the cursor's side. k flips to the opposite ray when the cursor is over 90 degrees
        /// away. Example: r (0,0), old (10,0), cursor (3,4): angle 53, k 1, md 5−10 = −5, so the
        /// result is (5,0). Shifts under 1 unit are ignored.
        /// </summary>
        private void Calculate(Point curPoint, Boolean hitPoint = false)
        {
            var oldPoint = Point;
            if (Type == PlainGeometryType.RightTriangle && !IsRightAngle)
            {
                if (RightTrianglePoint == null) return;
                var curRightTrianglePoint = RightTrianglePoint.Point;

                var curRightTrianglePointToPoint = curPoint - curRightTrianglePoint;
                var oldRightTrianglePointToPoint = oldPoint - curRightTrianglePoint;
                var angle = Math.Abs(Vector.AngleBetween(curRightTrianglePointToPoint, oldRightTrianglePointToPoint));


                var k = 1D;
                if (angle > 90) k = -1;
                var md = curRightTrianglePointToPoint.Length - oldRightTrianglePointToPoint.Length * k;
                oldRightTrianglePointToPoint.Normalize();
                var md2 = oldRightTrianglePointToPoint * md * k;

                if (md2.Length < 1) return;
                curPoint = oldPoint + md2;
            }

            Point = curPoint;
            // Snapped positions pass false here, so UpdatePoint runs with updateAngle false.
            UpdatePoint(!hitPoint);
        }

        /// <summary>
        /// AngleHitTest is switched on only for the duration of this UpdateAngle call.
        /// </summary>
        private void UpdatePointForLine(Boolean updateAngle)
        {
            if (HasShowAngleable)
            {
                AngleValue.AngleHitTest = true;
                AngleValue.UpdateAngle(updateAngle);
                AngleValue.AngleHitTest = false;
            }
        }

        private void UpdatePointForTriangle(Boolean updateAngle)
        {
            // If any two vertices coincide, judged through the EqualPoint-based operators, all
            // three angles are zeroed and nothing else is recomputed.
            if (Point == NextPoint || Point == PrevPoint || NextPoint.Point == PrevPoint)
            {
                AngleValue.Angle = 0;
                NextPoint.AngleValue.Angle= 0;
                PrevPoint.AngleValue.Angle=0;
                return;
            }

            if (HasShowAngleable)
            {
                AngleValue.AngleHitTest = true;
                AngleValue.UpdateAngle(updateAngle);
                AngleValue.AngleHitTest = false;
            }

            // After this vertex and both neighbours are recomputed, NextPoint absorbs any rounding
            // so the sum is exactly 180. With 60 and 70 computed, NextPoint is set to 50.
            var angleConut = AngleValue.Angle;
            PrevPoint.AngleValue.UpdateAngle(updateAngle);
            angleConut += PrevPoint.Angle;
            NextPoint.AngleValue.UpdateAngle(updateAngle);
            if (angleConut + NextPoint.Angle != 180)
            {
                NextPoint.AngleValue.Angle = 180 - angleConut;
            }
        }

        private void UpdatePointForPie(Boolean updateAngle)
        {

            // Has an effect only when the data tool is itself a PlainPie; otherwise nothing is
            // updated.
            var pie = GeometryDataTool as PlainPie;
            if (pie != null)
            {
                pie.UpdatePoint(updateAngle);
            }
        }

        private void UpdatePointForPolygon(Boolean updateAngle)
        {
            if (HasShowAngleable)
            {
                AngleValue.AngleHitTest = true;
                AngleValue.UpdateAngle(updateAngle);
                AngleValue.AngleHitTest = false;
            }

            var angleCount = 0D;

            // The sum correction applies only to a drawable outline. No hollow vertex may exceed
            // 180 degrees, and no two non-adjacent edges may intersect.
            var canDrawing = !IsHollowPoint || !(AngleValue.Angle > 180);
            foreach (var item in GeometryDataTool.PlainPoints.Except(new[] { this }))
            {
                item.AngleValue.UpdateAngle(updateAngle);
            }

            foreach (var plainPoint in GeometryDataTool.PlainPoints)
            {
                angleCount += plainPoint.Angle;
                canDrawing = canDrawing && (!plainPoint.IsHollowPoint || !(plainPoint.Angle > 180));
            }

            if (canDrawing)
            {
                var lines = new List<Line>();
                // Edges run from point i to i+1, and the last edge closes back to point 0.
                for (int i = 0; i < GeometryDataTool.PlainPoints.Count; i++)
                {
                    Line line = new Line();
                    if (i == GeometryDataTool.PlainPoints.Count - 1)
                    {
                        line.X1 = GeometryDataTool.PlainPoints[i].Point.X;
                        line.Y1 = GeometryDataTool.PlainPoints[i].Point.Y;
                        line.X2 = GeometryDataTool.PlainPoints[0].Point.X;
                        line.Y2 = GeometryDataTool.PlainPoints[0].Point.Y;
                    }
                    else
                    {
                        line.X1 = GeometryDataTool.PlainPoints[i].Point.X;
                        line.Y1 = GeometryDataTool.PlainPoints[i].Point.Y;
                        line.X2 = GeometryDataTool.PlainPoints[i + 1].Point.X;
                        line.Y2 = GeometryDataTool.PlainPoints[i + 1].Point.Y;
                    }
                    lines.Add(line);
                }

                foreach (var iLine in lines)
                {
                    if (!canDrawing) break;
                    var iLindex = lines.IndexOf(iLine);
                    for (var j = 0; j < lines.Count; j++)
                    {
                        // Each edge is skipped against itself and its neighbours, including the
                        // pairing of the first and last edges that share point 0.
                        if (iLindex == 0 && j == lines.Count - 1) continue;
                        if (iLindex == lines.Count - 1 && j == 0) continue;
                        if (iLindex + 1 == j || iLindex == j || iLindex - 1 == j) continue;
                        canDrawing = !MathUtil.IsIntersection(iLine, lines[j]);
                        if (!canDrawing) break;
                    }
                }
            }

            if (!canDrawing) return;

            // Interior angles should total (n−2)·180; for a pentagon that is 540. A computed sum
            // of 538.5 adds 1.5 to NextPoint's angle.
            if (angleCount != (GeometryDataTool.PlainPoints.Count - 2) * 180)
            {
                NextPoint.AngleValue.Angle += (GeometryDataTool.PlainPoints.Count - 2) * 180 - angleCount;
            }
        }

        /// <summary>
        /// Picks the per-type angle refresh, then always pushes the point to the data tool; types
        /// with no case, such as Circle, only push data.
        /// </summary>
        private void UpdatePoint(Boolean updateAngle = false)
        {
            switch (Type)
            {
                case PlainGeometryType.Line:
                    UpdatePointForLine(updateAngle);
                    break;
                case PlainGeometryType.Triangle:
                case PlainGeometryType.RightTriangle:
                    UpdatePointForTriangle(updateAngle);
                    break;
                case PlainGeometryType.Rectangle:
                case PlainGeometryType.Polygon:
                case PlainGeometryType.Pentagon:
                case PlainGeometryType.Hexagon:
                    UpdatePointForPolygon(updateAngle);
                    break;
                case PlainGeometryType.Pie:
                    UpdatePointForPie(updateAngle);
                    break;
                case PlainGeometryType.Ellipse:
                    break;
            }

            GeometryDataTool.UpdateGeometryData(this);
        }

        #endregion
    }
}
