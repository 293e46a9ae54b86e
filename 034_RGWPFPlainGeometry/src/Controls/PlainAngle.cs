/*
 * Draws the angle mark at one vertex, the Target, between its PrevPoint and NextPoint. The mark is
 * a wedge arc, a full circle at 360 degrees, or a small square at exactly 90 degrees, and a value
 * label sits along the angle bisector. CalculateAngle sets Angle and can first snap the vertex to
 * a nearby position that gives a right angle. UpdateAngleLayout then rewrites the shared path
 * segments and hands them out again through ArcGeometry and RightGeometry. Stylus and mouse input
 * both go through Down, Move and Up: a tap toggles AngleVisibility and records an undoable
 * operation, while real movement reverts the toggle and switches the tool to DragGeometry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RG.WPF.PlainGeometry.Model;
using RG.WPF.PlainGeometry.Utils;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;

namespace RG.WPF.PlainGeometry.Controls
{
	public class PlainAngle : BasePlainAngle
	{
		/// <summary>
		/// These are arc radii before scaling. Only Width is read, as the radius, and
		/// UpdateAngleValueSize picks one size per angle range.
		/// </summary>
		private static readonly Size Size60;

		private static readonly Size Size42;

		private static readonly Size Size30;

		private static readonly Size Size24;

		/// <summary>
		/// These are distances from the vertex to the label anchor along the bisector, before
		/// scaling.
		/// </summary>
		private static readonly double TextMargin56;

		private static readonly double TextMargin64;

		private static readonly double TextMargin70;

		private static readonly double TextMargin73;

		private static readonly double TextMargin74;

		private static readonly double TextMargin88;

		public static readonly DependencyProperty ArcGeometryProperty;

		public static readonly DependencyProperty RightGeometryProperty;

		public static readonly DependencyProperty AngleValueMarginProperty;

		public static readonly DependencyProperty AngleVisibilityProperty;

		public static readonly DependencyProperty IsPressedProperty;

		public static readonly DependencyProperty AngleFontSizeProperty;

		public static readonly DependencyProperty PathStrokeProperty;

		/// <summary>
		/// These hold the current arc radius and label distance, and keep these defaults until
		/// UpdateAngleValueSize first runs.
		/// </summary>
		private Size _arcSize = Size42;

		private double _textMargin = TextMargin56;

		private TextBlock _textBlock;

		private EllipseGeometry _circleGeometry;

		/// <summary>
		/// Show saves the visibility here and Hide restores it.
		/// </summary>
		private Visibility _lastVisibility;

		/// <summary>
		/// Init builds these geometry objects once, and UpdateAngleLayout then changes them in
		/// place.
		/// </summary>
		private PathGeometry _arcGeometry;

		private PathGeometry _rightGeometry;

		private ArcSegment _arcSegment;

		private PathFigure _arcPathFigure;

		private PathFigure _rightPathFigure;

		private LineSegment _line1;

		private LineSegment _line2;

		private LineSegment _rightLine;

		/// <summary>
		/// Holds -1 while no stylus is tracked.
		/// </summary>
		private int _stylusId = -1;

		/// <summary>
		/// Holds NaN while no press is in progress, and Move ignores all movement then.
		/// </summary>
		private Point _downPoint = GlobalConstants.NaNPoint;

		public System.Windows.Media.Geometry RightGeometry
		{
			get
			{
				return GetValue(RightGeometryProperty) as System.Windows.Media.Geometry;
			}
			set
			{
				SetValue(RightGeometryProperty, value);
			}
		}

		public System.Windows.Media.Geometry ArcGeometry
		{
			get
			{
				return GetValue(ArcGeometryProperty) as System.Windows.Media.Geometry;
			}
			set
			{
				SetValue(ArcGeometryProperty, value);
			}
		}

		public double PathStroke
		{
			get
			{
				return (double)GetValue(PathStrokeProperty);
			}
			set
			{
				SetValue(PathStrokeProperty, value);
			}
		}

		public double AngleFontSize
		{
			get
			{
				return (double)GetValue(AngleFontSizeProperty);
			}
			set
			{
				SetValue(AngleFontSizeProperty, value);
			}
		}

		public Thickness AngleValueMargin
		{
			get
			{
				return (Thickness)GetValue(AngleValueMarginProperty);
			}
			set
			{
				SetValue(AngleValueMarginProperty, value);
			}
		}

		public Visibility AngleVisibility
		{
			get
			{
				return (Visibility)GetValue(AngleVisibilityProperty);
			}
			set
			{
				SetValue(AngleVisibilityProperty, value);
			}
		}

		public bool IsPressed
		{
			get
			{
				return (bool)GetValue(IsPressedProperty);
			}
			set
			{
				SetValue(IsPressedProperty, value);
			}
		}

		/// <summary>
		/// The part is looked up from the template and cached once found. While it is null,
		/// UpdateAngleLayout does nothing.
		/// </summary>
		protected TextBlock TextBlock
		{
			get
			{
				if (_textBlock == null)
				{
					_textBlock = Template.FindName("PART_Text", this) as TextBlock;
				}
				return _textBlock;
			}
		}

		/// <summary>
		/// Created on first use. It is only published when Angle is 360.
		/// </summary>
		private EllipseGeometry CircleGeometry => _circleGeometry ?? (_circleGeometry = new EllipseGeometry());

		static PlainAngle()
		{
			Size60 = new Size(60.0, 60.0);
			Size42 = new Size(42.0, 42.0);
			Size30 = new Size(30.0, 30.0);
			Size24 = new Size(24.0, 24.0);
			TextMargin56 = 56.0;
			TextMargin64 = 64.0;
			TextMargin70 = 70.0;
			TextMargin73 = 73.0;
			TextMargin74 = 74.0;
			TextMargin88 = 88.0;
			ArcGeometryProperty = DependencyProperty.Register("ArcGeometry", typeof(System.Windows.Media.Geometry), typeof(PlainAngle));
			RightGeometryProperty = DependencyProperty.Register("RightGeometry", typeof(System.Windows.Media.Geometry), typeof(PlainAngle));
			AngleValueMarginProperty = DependencyProperty.Register("AngleValueMargin", typeof(Thickness), typeof(PlainAngle), new PropertyMetadata(new Thickness(0.0)));
			AngleVisibilityProperty = DependencyProperty.Register("AngleVisibility", typeof(Visibility), typeof(PlainAngle), new PropertyMetadata(Visibility.Visible));
			IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool), typeof(PlainAngle), new UIPropertyMetadata(false));
			// The defaults 24 and 2 for AngleFontSize and PathStroke are the same base values that
			// OnScaleChanged multiplies by Scale.
			AngleFontSizeProperty = DependencyProperty.Register("AngleFontSize", typeof(double), typeof(PlainAngle), new FrameworkPropertyMetadata(24.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
			PathStrokeProperty = DependencyProperty.Register("PathStroke", typeof(double), typeof(PlainAngle), new UIPropertyMetadata(2.0));
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PlainAngle), new FrameworkPropertyMetadata(typeof(PlainAngle)));
		}

		public PlainAngle(IPlainGeometryDataTool plainGeometryDataTool, PlainPoint target)
			: base(plainGeometryDataTool, target)
		{
			// The control stays transparent until PlainAngle_Loaded, because UpdateAngleLayout
			// returns early before the control is loaded and the geometry would still be
			// unpositioned.
			base.Opacity = 0.0;
			Init();
			RefreshGeometry();
			base.Loaded += PlainAngle_Loaded;
		}

		private void PlainAngle_Loaded(object sender, RoutedEventArgs e)
		{
			// IsLoaded is now true, so the layout can be computed before the mark is revealed.
			OnAngleChanged();
			base.Opacity = 1.0;
		}

		protected override void OnLostStylusCapture(StylusEventArgs e)
		{
			if (base.GeometryDataTool.Mode == PlainGeometryMode.DragGeometry)
			{
				return;
			}
			// If capture is lost while the first stylus button is not up, the visibility toggle
			// made by Down is reverted and the pressed state is dropped. In DragGeometry mode,
			// Move has already reverted it.
			if (e.StylusDevice.StylusButtons[0].StylusButtonState != StylusButtonState.Up)
			{
				AngleVisibility = ((AngleVisibility != Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed);
				ReleaseMouseCapture();
				IsPressed = false;
			}
			base.OnLostStylusCapture(e);
		}

		protected override void OnPreviewStylusDown(StylusDownEventArgs e)
		{
			if (Constants.IsSplitView)
			{
				return;
			}
			if (!base.GeometryDataTool.CanHit(e.GetPosition(base.GeometryDataTool.Container)))
			{
				return;
			}
			base.OnPreviewStylusDown(e);
			// Only the first stylus to press is followed. Later contacts are ignored until Up
			// resets _stylusId.
			if (_stylusId == -1)
			{
				_stylusId = e.StylusDevice.Id;
				LogUtil.Log.Debug("PlainAngle - OnStylusDown " + _stylusId);
				Down(e.GetPosition(base.GeometryDataTool.Container));
			}
		}

		protected override void OnPreviewStylusMove(StylusEventArgs e)
		{
			if (Constants.IsSplitView)
			{
				return;
			}
			if (!base.GeometryDataTool.CanHit(e.GetPosition(base.GeometryDataTool.Container)))
			{
				return;
			}
			base.OnStylusMove(e);
			if (e.StylusDevice.Id == _stylusId)
			{
				LogUtil.Log.Debug("PlainAngle - OnStylusMove");
				Move(e.GetPosition(base.GeometryDataTool.Container));
			}
		}

		protected override void OnPreviewStylusUp(StylusEventArgs e)
		{
			if (Constants.IsSplitView)
			{
				return;
			}
			base.OnPreviewStylusUp(e);
			Up();
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			if (Constants.IsSplitView)
			{
				return;
			}
			if (!base.GeometryDataTool.CanHit(e.GetPosition(base.GeometryDataTool.Container)))
			{
				return;
			}
			// A stylus also raises promoted mouse events, so they are skipped while a stylus is
			// over the control to keep one contact from toggling twice.
			if (IsStylusOver)
			{
				return;
			}
			base.OnPreviewMouseDown(e);
			Down(e.GetPosition(base.GeometryDataTool.Container));
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			if (Constants.IsSplitView)
			{
				return;
			}
			if (!base.GeometryDataTool.CanHit(e.GetPosition(base.GeometryDataTool.Container)))
			{
				return;
			}
			if (IsStylusOver)
			{
				return;
			}
			base.OnPreviewMouseMove(e);
			Move(e.GetPosition(base.GeometryDataTool.Container));
		}

		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			if (Constants.IsSplitView)
			{
				return;
			}
			if (IsStylusOver)
			{
				return;
			}
			// Only a press that Down captured ends in Up, so a stray release records nothing.
			if (!IsMouseCaptured)
			{
				return;
			}
			base.OnPreviewMouseUp(e);
			Up();
		}

		private void Down(Point downPoint)
		{
			Mouse.Capture(this);
			_downPoint = downPoint;
			IsPressed = true;
			// The operation stores the old and new visibility for the undo history, and Up passes
			// it to RecordOperation. The toggle itself takes effect at once on press.
			_operation = new Operation(OperationType.ChangeAngleVisible);
			_operation.PointIndex = base.Target.Index;
			_operation.ChangedAnlgeVisible.Old = AngleVisibility;
			AngleVisibility = ((AngleVisibility != Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed);
			_operation.ChangedAnlgeVisible.New = AngleVisibility;
		}

		private void Up()
		{
			IsPressed = false;
			_stylusId = -1;
			ReleaseMouseCapture();
			// If the press turned into a drag, Move has already set _operation to null.
			base.GeometryDataTool.RecordOperation(_operation);
		}

		private void Move(Point curPoint)
		{
			// Movement counts only in Normal or Selected mode while a press is in progress. A move
			// within VectorUtil.IsEqual's 2.5 tolerance of the down point still counts as a tap.
			if (base.GeometryDataTool.Mode == PlainGeometryMode.Normal || base.GeometryDataTool.Mode == PlainGeometryMode.Selected)
			{
				if (double.IsNaN(_downPoint.X) || double.IsNaN(_downPoint.Y))
				{
					return;
				}
				LogUtil.Log.Debug($"PlainAngle - Move {curPoint} {_downPoint}");
				LogUtil.Log.Debug("IsEqual" + VectorUtil.IsEqual(curPoint, _downPoint, 2.5).ToString());
				if (VectorUtil.IsEqual(curPoint, _downPoint, 2.5))
				{
					LogUtil.Log.Debug("PlainAngle - Move 两点误差在2.5以内");
					return;
				}
				// The first real movement turns the press into a drag. The toggle is reverted, the
				// pending operation and stylus tracking are dropped, and the tool switches to
				// DragGeometry.
				if (IsPressed)
				{
					IsPressed = false;
					_downPoint = new Point(double.NaN, double.NaN);
					_operation = null;
					_stylusId = -1;
					AngleVisibility = ((AngleVisibility != Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed);
					base.GeometryDataTool.Mode = PlainGeometryMode.DragGeometry;
				}
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			AddBinding();
		}

		protected internal void SwitchAngleVisible(Visibility visibility)
		{
			AngleVisibility = visibility;
		}

		protected override void OnScaleChanged()
		{
			// Example: Scale 1.5 gives font size 36 and stroke 3. The layout is rebuilt because
			// the arc radius and label distance scale too.
			AngleFontSize = 24.0 * base.Scale;
			PathStroke = 2.0 * base.Scale;
			OnAngleChanged();
		}

		protected override void OnAngleChanged()
		{
			UpdateAngleLayout(base.Target.PrevPoint, base.Target.NextPoint);
		}

		protected override void AddBinding()
		{
			base.AddBinding();
		}

		protected internal override void UpdateLocation()
		{
			UpdateAngleLayout(base.Target.PrevPoint, base.Target.NextPoint);
		}

		protected internal override void Show()
		{
			if (base.IsFirstDraw)
			{
				base.IsFirstDraw = false;
			}
			base.IsDeepMode = base.GeometryDataTool.IsDeepColorMode;
			// The mark is forced visible and the previous value is kept, so Hide can put it back.
			// Hide before any Show restores the field's default.
			_lastVisibility = AngleVisibility;
			AngleVisibility = Visibility.Visible;
		}

		protected internal override void Hide()
		{
			AngleVisibility = _lastVisibility;
		}

		protected internal override void CalculateAngle(bool updateAngleValue = false)
		{
			// At least two adjoining points are needed. With fewer, Angle keeps its current value.
			if (!(base.Target.AdjoinPoints?.Count > 1))
			{
				return;
			}
			Point hitPoint = default(Point);
			// Snapping runs only when the caller asks for it and AngleHitTest allows it, and never
			// for RightTriangle. A snap moves the Target point itself before the angle is
			// measured.
			if (base.Type != PlainGeometryType.RightTriangle && updateAngleValue && AngleHitTest && CheckAngleHit(base.Target, base.Target.PrevPoint, base.Target.NextPoint, ref hitPoint))
			{
				base.Target.UpdatePoint(hitPoint, true);
			}
			if (IsRightAngle)
			{
				base.Angle = 90.0;
				return;
			}
			double angle = Math.Abs(MathUtil.GetAngle(base.Target, base.Target.PrevPoint, base.Target.NextPoint));
			// For Polygon or Unknown shapes, a hollow vertex takes the reflex angle. Example: a
			// measured 120 becomes 240 there, while other types keep 120.
			base.Angle = ((base.Type != PlainGeometryType.Polygon && base.Type != PlainGeometryType.Unknown) ? angle : (base.Target.IsHollowPoint ? (360.0 - angle) : angle));
		}

		private void UpdateAngleValueSize()
		{
			// Exactly 90 is tested first, so a right angle gets the small square. Example: Angle
			// 20 gives radius 60 and label distance 88, and Angle 45 gives 42 and 70. Values above
			// 360 keep the previous sizes.
			if (base.Angle == 90.0)
			{
				_arcSize = Size30;
				_textMargin = TextMargin73;
			}
			else if (base.Angle <= 23.0)
			{
				_arcSize = Size60;
				_textMargin = TextMargin88;
			}
			else if (base.Angle <= 99.0)
			{
				_arcSize = Size42;
				_textMargin = TextMargin70;
			}
			else if (base.Angle <= 360.0)
			{
				_arcSize = Size42;
				_textMargin = TextMargin74;
			}
		}

		private void UpdateAngleTextLocation(Point location)
		{
			// The label's half size is used to centre it on the anchor. Example: an unmeasured
			// label at Scale 1 gives (0 - 10) / 2 = -5, which is replaced by 14. A zero height
			// becomes 18 scaled.
			double halfWidth = (TextBlock.ActualWidth - 10.0 * base.GeometryDataTool.Scale) / 2.0;
			double halfHeight = TextBlock.ActualHeight / 2.0;
			if (halfWidth == -5.0)
			{
				halfWidth = 14.0;
			}
			if (halfHeight == 0.0)
			{
				halfHeight = 18.0 * base.GeometryDataTool.Scale;
			}
			AngleValueMargin = new Thickness(location.X - halfWidth, location.Y - halfHeight, 0.0, 0.0);
			TextBlock.UpdateLayout();
		}

		private void UpdateAngleLayout(PlainPoint plainPointA, PlainPoint plainPointB)
		{
			if (!base.IsLoaded || TextBlock == null)
			{
				return;
			}
			UpdateAngleValueSize();
			Vector vectorOA = default(Vector);
			Vector vectorOB = default(Vector);
			Vector angularBisector = MathUtil.GetAngularBisector(base.Target, plainPointA, plainPointB, ref vectorOA, ref vectorOB);
			// For reflex angles, a point one bisector length from the vertex is tested with
			// IsInRegion. If the point falls outside, the bisector is reversed, so the label and
			// sweep side follow the side IsInRegion accepts.
			if (Angle >= 180.0 && Angle < 360.0)
			{
				Point hitPoint = base.Target + angularBisector;
				if (!GeometryDataTool.IsInRegion(hitPoint))
				{
					angularBisector = -angularBisector;
				}
			}
			angularBisector.Normalize();
			// Example: Angle 45 at Scale 1.5 gives arcRadius 42 × 1.5 = 63 and textDistance 70 ×
			// 1.5 = 105.
			double arcRadius = _arcSize.Width * base.Scale;
			double textDistance = _textMargin * base.Scale;
			Point arcStart = vectorOA * arcRadius + base.Target;
			Point arcEnd = vectorOB * arcRadius + base.Target;
			Point textLocation = angularBisector * textDistance + base.Target;
			// At distance arcRadius times the square root of 2 along the bisector lies the far corner of
			// a square with side arcRadius on the two edges. Example: for arcRadius 30 it is about 42.4 from
			// the vertex.
			Point squareCorner = angularBisector * arcRadius * Math.Sqrt(2.0) + base.Target;
			// At exactly 90, the closed square vertex, arcStart, squareCorner, arcEnd is drawn
			// instead of an arc. The circle geometry is left untouched.
			if (Angle == 90.0)
			{
				_rightPathFigure.StartPoint = base.Target.Point;
				_line1.Point = arcStart;
				_rightLine.Point = squareCorner;
				_line2.Point = arcEnd;
			}
			else
			{
				// The sweep turns from OA toward the bisector, so the arc passes on the bisector's
				// side. IsLargeArc makes ArcSegment take the long way for angles over 180.
				_arcSegment.SweepDirection = ((!MathUtil.IsClockwise(vectorOA, angularBisector)) ? SweepDirection.Counterclockwise : SweepDirection.Clockwise);
				_arcSegment.IsLargeArc = (Angle > 180.0);
				_arcPathFigure.StartPoint = base.Target.Point;
				_line1.Point = arcStart;
				_arcSegment.Size = new Size(arcRadius, arcRadius);
				_arcSegment.Point = arcEnd;
				_line2.Point = base.Target.Point;
				// The circle is kept in step so RefreshGeometry can swap it in when Angle is 360.
				CircleGeometry.Center = base.Target.Point;
				CircleGeometry.RadiusX = arcRadius;
				CircleGeometry.RadiusY = arcRadius;
			}
			UpdateAngleTextLocation(textLocation);
			RefreshGeometry();
		}

		private bool CheckAngleHit(PlainPoint plainPoint0, PlainPoint plainPointA, PlainPoint plainPointB, ref Point hitPoint)
		{
			Point vertex = plainPoint0.Point;
			Point pointA = plainPointA.Point;
			Point pointB = plainPointB.Point;
			// Any point on the circle with diameter AB sees AB at a right angle. Projecting the
			// vertex onto that circle therefore gives 90 degrees at the vertex.
			Point center = new Point((pointA.X + pointB.X) / 2.0, (pointA.Y + pointB.Y) / 2.0);
			double radius = (pointA - pointB).Length / 2.0;
			Vector vector = vertex - center;
			double length = vector.Length;
			// A hit needs the vertex off the circle by at least 0.5, closer than MediumHitGap, and
			// more than 50 from the centre. Example: for A (0,0), B (100,0) and vertex (50,52),
			// the radius is 50 and the length 52, so with a gap above 2 the snap is (50,50).
			bool isHit = Math.Abs(length - radius) >= 0.5 && Math.Abs(length - radius) < GlobalConstants.MediumHitGap && length > 50.0;
			if (isHit)
			{
				vector.Normalize();
				hitPoint = vector * radius + center;
			}
			// With at most three points in the tool, the shape is handled as a triangle.
			// Otherwise, the edge-based snaps of CheckAngleHitForOther are tried first.
			if (base.GeometryDataTool.PlainPoints.Count <= 3)
			{
				return CheckAngleHitForTriangle(isHit, plainPoint0, plainPointA, plainPointB, ref hitPoint);
			}
			return CheckAngleHitForOther(isHit, ref hitPoint);
		}

		private bool CheckAngleHitForOther(bool isHit, ref Point hitPoint)
		{
			PlainPoint nextPoint = base.Target.NextPoint;
			PlainPoint prevPoint = base.Target.PrevPoint;
			PlainPoint nextPoint2 = nextPoint.NextPoint;
			PlainPoint prevPoint2 = prevPoint.PrevPoint;
			Vector nextEdge = nextPoint2 - nextPoint;
			Vector prevEdge = prevPoint2 - prevPoint;
			Vector nextDirection = nextEdge;
			Vector prevDirection = prevEdge;
			nextDirection.Normalize();
			prevDirection.Normalize();
			Vector prevToNext = nextPoint - prevPoint;
			// Vector times Vector is the dot product, so this removes from nextPoint the part of
			// prevToNext along prevEdge. The result minus prevPoint is perpendicular to prevEdge,
			// which gives a right angle at prevPoint. Example: for prevPoint (0,0), prevEdge along
			// (0,1) and nextPoint (100,10), the snap is (100,0).
			Point nextSideSnap = nextPoint - prevToNext * prevEdge / prevEdge.Length * prevDirection;
			Vector nextToPrev = prevPoint - nextPoint;
			// The same construction on the other side gives a right angle at nextPoint.
			Point prevSideSnap = prevPoint - nextToPrev * nextEdge / nextEdge.Length * nextDirection;
			if ((base.Target - nextSideSnap).Length <= GlobalConstants.MediumHitGap)
			{
				hitPoint = nextSideSnap;
				return true;
			}
			if ((base.Target - prevSideSnap).Length <= GlobalConstants.MediumHitGap)
			{
				hitPoint = prevSideSnap;
				return true;
			}
			// If neither edge snap is close enough, the triangle checks run with the neighbours in
			// next, prev order.
			return CheckAngleHitForTriangle(isHit, base.Target, nextPoint, prevPoint, ref hitPoint);
		}

		private bool CheckAngleHitForTriangle(bool isHit, PlainPoint plainPoint0, PlainPoint plainPointA, PlainPoint plainPointB, ref Point hitPoint)
		{
			// A Thales hit wins. Otherwise a right angle at A is tried, then one at B.
			if (isHit)
			{
				return true;
			}
			OtherPointAngleHit(plainPoint0, plainPointA, ref hitPoint, ref isHit);
			if (!isHit)
			{
				OtherPointAngleHit(plainPoint0, plainPointB, ref hitPoint, ref isHit);
			}
			return isHit;
		}

		private void OtherPointAngleHit(PlainPoint plainPoint0, PlainPoint plainPointA, ref Point hitPoint, ref bool isHit)
		{
			PlainPoint prevPoint = plainPointA.PrevPoint;
			PlainPoint nextPoint = plainPointA.NextPoint;
			PlainPoint plainPoint = null;
			// This finds A's neighbour other than the vertex. If A is not linked to the vertex, or
			// lacks a neighbour on the other side, nothing snaps.
			if (prevPoint == plainPoint0 && nextPoint != null)
			{
				plainPoint = nextPoint;
			}
			else if (prevPoint != null && nextPoint == plainPoint0)
			{
				plainPoint = prevPoint;
			}
			if (plainPoint == null)
			{
				return;
			}
			OtherPointAngleHit(plainPoint0.Point, plainPointA.Point, plainPoint.Point, ref hitPoint, ref isHit);
		}

		private void OtherPointAngleHit(Point point0, Point pointA, Point pointB, ref Point hitPoint, ref bool isHit)
		{
			Vector vectorOA = pointA - point0;
			double length = vectorOA.Length;
			Vector vectorBA = pointA - pointB;
			// These are the two unit perpendiculars to AB, one in each direction. Putting the
			// vertex at A plus either one, scaled by the current length of OA, keeps that edge
			// length and makes OA perpendicular to AB.
			Vector perpendicular1 = new Vector(vectorBA.Y, 0.0 - vectorBA.X);
			Vector perpendicular2 = new Vector(0.0 - vectorBA.Y, vectorBA.X);
			perpendicular1.Normalize();
			perpendicular2.Normalize();
			Point snapPoint1 = perpendicular1 * length + pointA;
			Point snapPoint2 = perpendicular2 * length + pointA;
			// Edges from the vertex shorter than 60 never snap.
			if (vectorOA.Length < 60.0)
			{
				return;
			}
			if (Math.Abs((snapPoint1 - point0).Length) < GlobalConstants.MediumHitGap)
			{
				hitPoint = snapPoint1;
				isHit = true;
			}
			else if (Math.Abs((snapPoint2 - point0).Length) < GlobalConstants.MediumHitGap)
			{
				hitPoint = snapPoint2;
				isHit = true;
			}
		}

		private void Init()
		{
			LogUtil.Log.Debug("PlainAngle Init Start");
			_line1 = new LineSegment();
			_line2 = new LineSegment();
			_rightLine = new LineSegment();
			_arcSegment = new ArcSegment();
			_arcPathFigure = new PathFigure();
			// Both figures hold the same _line1 and _line2 objects, so each layout pass rewrites
			// them for whichever shape is current.
			_arcPathFigure.Segments.Add(_line1);
			_arcPathFigure.Segments.Add(_arcSegment);
			_arcPathFigure.Segments.Add(_line2);
			_rightPathFigure = new PathFigure();
			_rightPathFigure.IsClosed = true;
			_rightPathFigure.Segments.Add(_line1);
			_rightPathFigure.Segments.Add(_rightLine);
			_rightPathFigure.Segments.Add(_line2);
			_arcGeometry = new PathGeometry();
			_arcGeometry.Figures.Add(_arcPathFigure);
			_rightGeometry = new PathGeometry();
			_rightGeometry.Figures.Add(_rightPathFigure);
			LogUtil.Log.Debug("PlainAngle Init End");
		}

		private void RefreshGeometry()
		{
			// Clearing first makes each assignment a real value change, so a binding receives it
			// even when the same instance is set again.
			ArcGeometry = null;
			if (Angle == 360.0)
			{
				ArcGeometry = CircleGeometry;
			}
			else
			{
				ArcGeometry = _arcGeometry;
			}
			RightGeometry = null;
			RightGeometry = _rightGeometry;
		}
	}
}
