/*
 * Turns a drag on the rotate handle into rotation of the shape that the SizeGrip singleton
 * targets. Mouse and stylus input both lead into Down, Move and Up. Mouse events are ignored while
 * a stylus is over the control, and only the stylus whose id was stored at Down may drive or end
 * the gesture. Down fixes the centre and logs the starting control points. Each Move rotates by
 * the angle swept since the previous point, snapping to the start direction and to its opposite.
 * Up logs the final points and records a single undoable operation.
 */
using RG.WPF.PlainGeometry.Controls.Geometry;
using RG.WPF.PlainGeometry.Model;
using RG.WPF.PlainGeometry.Utils;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Controls
{
	public class SizeGripRotateHandler : BaseSizeGripControl
	{
		/// <summary>
		/// Id of the stylus driving the gesture; -1 means none.
		/// </summary>
		private int _stylusId = -1;
		private Point[] _specialPoints = new Point[SpecialPointCount];
		private Vector[] _specialVectors = new Vector[SpecialPointCount];
		/// <summary>
		/// Previous distance from the arc point to each special point. It is NaN until the first
		/// Move after Down, so snapping is tested only once there is a direction of travel.
		/// </summary>
		private double[] _speicalLength = new Double[SpecialPointCount];

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			if (IsStylusOver)
			{
				Cursor = Cursors.None;
			}
			else
			{
				base.OnMouseEnter(e);
				Cursor = Cursors.Hand;
			}
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			Cursor = Cursors.None;
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			if (IsStylusOver)
			{
				return;
			}
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				e.Handled = true;
				Down(e.GetPosition(SizeGrip.Instance.Owner));
			}
		}

		protected override void OnPreviewStylusDown(StylusDownEventArgs e)
		{
			if (SizeGrip.Instance.Target.Mode == PlainGeometryMode.RotateHandler)
			{
				// While one stylus rotates, another stylus is swallowed inside the grip bound and
				// passed on outside it.
				if (_stylusId != -1 && _stylusId != e.StylusDevice.Id)
				{
					Point point = e.GetPosition(SizeGrip.Instance.SizeGripBound.Parent as FrameworkElement);
					if (point.X > SizeGrip.Instance.SizeGripBound.Bound.Right || point.X < SizeGrip.Instance.SizeGripBound.Bound.Left ||
						point.Y > SizeGrip.Instance.SizeGripBound.Bound.Bottom || point.Y < SizeGrip.Instance.SizeGripBound.Bound.Top)
					{
						return;
					}
					e.Handled = true;
					return;
				}
			}

			_stylusId = e.StylusDevice.Id;
			Down(e.GetPosition(SizeGrip.Instance.Owner));
		}

		protected override void OnLostStylusCapture(StylusEventArgs e)
		{
			// Losing capture while the first stylus button is not up ends the gesture the same way
			// a release would.
			if (e.StylusDevice.StylusButtons[0].StylusButtonState != StylusButtonState.Up)
			{
				_stylusId = -1;
				Up();
			}
			base.OnLostStylusCapture(e);
		}

		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			if (IsStylusOver)
			{
				return;
			}
			if (!IsMouseCaptured)
			{
				return;
			}
			Up();
		}

		protected override void OnPreviewStylusUp(StylusEventArgs e)
		{
			if (e.StylusDevice.Id != _stylusId)
			{
				e.Handled = true;
				return;
			}
			_stylusId = -1;
			Up();
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			if (IsStylusOver)
			{
				return;
			}
			if (e.LeftButton == MouseButtonState.Pressed && IsMouseCaptured)
			{
				e.Handled = true;
				Point point = e.GetPosition(SizeGrip.Instance.Owner);
				Move(point);
			}
		}

		protected override void OnPreviewStylusMove(StylusEventArgs e)
		{
			if (e.StylusDevice.Id != _stylusId)
			{
				Point point = e.GetPosition(SizeGrip.Instance.SizeGripBound.Parent as FrameworkElement);
				if (point.X > SizeGrip.Instance.SizeGripBound.Bound.Right || point.X < SizeGrip.Instance.SizeGripBound.Bound.Left ||
					point.Y > SizeGrip.Instance.SizeGripBound.Bound.Bottom || point.Y < SizeGrip.Instance.SizeGripBound.Bound.Top)
				{
					return;
				}
				e.Handled = true;
				return;
			}
			if (IsMouseCaptured)
			{
				e.Handled = true;
				Point point = e.GetPosition(SizeGrip.Instance.Owner);
				Move(point);
			}
		}

		private void Down(Point point)
		{
			if (SizeGrip.Instance.Target == null)
			{
				return;
			}

			_lastDownPoint = point;
			_center = SizeGrip.Instance.SizeGripRotatePoint.Location;

			var vector = point - _center;

			_isAbsorbed = false;

			// Snap targets lie at MaxRadius along the grab direction and opposite it, so a drag
			// can lock onto the start angle or onto 180 degrees from it.
			_specialPoints[0] = VectorUtil.GetCirclePoint(_center, MaxRadius, vector);
			_specialPoints[1] = VectorUtil.GetCirclePoint(_center, MaxRadius, -vector);
			_speicalLength[0] = _speicalLength[1] = double.NaN;
			_specialVectors[0] = vector;
			_specialVectors[1] = -vector;

			Mouse.Capture(this);

			SizeGrip.Instance.Target.Mode = PlainGeometryMode.RotateHandler;
			SizeGrip.Instance.Target.IsOperating = true;

			operation = new Operation(OperationType.RotateGeometry);
			SizeGrip.Instance.Target.LogControlPoints(operation.ChangeControlPoints.Old);
			// The result of OnRotateStart travels on the operation's old step; Up puts the result
			// of OnRotateEnd on the new step.
			operation.ChangeControlPoints.Old.AddinObject = SizeGrip.Instance.Target.OnRotateStart?.Invoke(SizeGrip.Instance.Target.RotateCenter);
		}

		private void Up()
		{
			// Capture is dropped before the null check, so it is released even when no target
			// remains.
			this.ReleaseMouseCapture();
			if (SizeGrip.Instance.Target == null)
			{
				return;
			}

			if (!SizeGrip.Instance.IsLineSegment)
			{
				SizeGrip.Instance.Target.IsRotatePointChanged = true;
			}
			SizeGrip.Instance.Target.MoveToMouseUp();
			SizeGrip.Instance.Target.ResetLocalRotateCenter();

			SizeGrip.Instance.UpdateLayout();
			SizeGrip.Instance.Target.IsOperating = false;

			SizeGrip.Instance.Target.LogControlPoints(operation.ChangeControlPoints.New);
			operation.ChangeControlPoints.New.AddinObject = SizeGrip.Instance.Target.OnRotateEnd?.Invoke();

			SizeGrip.Instance.Target.RecordOperation(operation);
		}

		private void Move(Point point)
		{
			if (SizeGrip.Instance.Target == null)
			{
				return;
			}

			// Moves that VectorUtil.IsEqual treats as the previous point, at tolerance 1, are
			// ignored.
			if (VectorUtil.IsEqual(point, _lastDownPoint, 1))
			{
				return;
			}

			bool isAdjustable = true;
			var vector = point - _center;
			Vector newVector = default(Vector);

			var length = vector.Length;
			var archPoint = VectorUtil.GetCirclePoint(_center, MaxRadius, vector);
			// The pointer is clamped into the ring between MinRadius and MaxRadius while keeping
			// its direction; archPoint stays on the outer circle for the snap tests.
			if (length > MaxRadius)
			{
				length = MaxRadius;
				point = archPoint;
			}
			else if (length < MinRadius)
			{
				length = MinRadius;
				point = VectorUtil.GetCirclePoint(_center, MinRadius, vector);
			}

			// While snapped, the shape holds still until the pointer leaves BigHitGap of the
			// snapped direction at the current radius. Rotation then resumes from that direction,
			// not from the last pointer position.
			if (_isAbsorbed)
			{
				var absorbedPoint = VectorUtil.GetCirclePoint(_center, length, _absorbedVector);
				if (VectorUtil.GetLength(point, absorbedPoint) <= GlobalConstants.BigHitGap)
				{
					isAdjustable = false;
				}
				else
				{
					newVector = _absorbedVector;
					_isAbsorbed = false;
				}
			}
			else
			{
				var length1 = (archPoint - _specialPoints[0]).Length;
				var length2 = (archPoint - _specialPoints[1]).Length;

				// If the arc point is nearer to special point 0 than it was last time, only
				// direction 0 is tested; otherwise only direction 1 is tested. On a hit, vector
				// becomes the snap direction, so this step lands exactly on it.
				if (!double.IsNaN(_speicalLength[0]))
				{
					if (length1 < _speicalLength[0])
					{
						if (IsHited(point, length, _specialVectors[0]))
						{
							_isAbsorbed = true;
							_absorbedVector = _specialVectors[0];
						}
					}
					else
					{
						if (IsHited(point, length, _specialVectors[1]))
						{
							_isAbsorbed = true;
							_absorbedVector = _specialVectors[1];
						}
					}
					if (_isAbsorbed)
					{
						vector = _absorbedVector;
					}
				}
				// The angle is measured from the previous pointer position, so each Move applies
				// only its own increment.
				newVector = _lastDownPoint - _center;
				_speicalLength[0] = length1;
				_speicalLength[1] = length2;
			}
			_lastDownPoint = point;

			if (isAdjustable)
			{
				vector.Normalize();
				newVector.Normalize();
				var angle = Vector.AngleBetween(newVector, vector);
				// Rounding to 5 decimals drops jitter; a zero angle skips the rotation, although
				// _lastDownPoint has already moved.
				angle = Math.Round(angle, 5);
				if (angle == 0)
				{
					return;
				}

				var matrix = new System.Windows.Media.Matrix();
				var center = SizeGrip.Instance.Owner.TranslatePoint(_center, SizeGrip.Instance.Target);
				matrix.RotateAt(angle, center.X, center.Y);

				SizeGrip.Instance.Target.OnRotating?.Invoke(angle);
				SizeGrip.Instance.Target.RotateTo(matrix);
			}
		}

		/// <summary>
		/// A direction counts as hit when the pointer is within BigHitGap of the point at that
		/// radius along it, and within 10 degrees of it.
		/// </summary>
		private bool IsHited(Point point, double radius, Vector vector)
		{
			var specialPoint = VectorUtil.GetCirclePoint(_center, radius, vector);
			var length = VectorUtil.GetLength(point, specialPoint);
			var angle = Math.Abs(Vector.AngleBetween(vector, point - _center));

			return length <= GlobalConstants.BigHitGap && angle <= 10;
		}

		private const double Sin3 = 0.0523359562d;
		private static readonly int SpecialPointCount;
		private static readonly double HalfHitedGap;
		private static readonly double MaxRadius;
		private static readonly double MinRadius;

		private bool _isAbsorbed;
		private Point _center;
		private Point _lastDownPoint;
		private Vector _absorbedVector;

		static SizeGripRotateHandler()
		{
			SpecialPointCount = 2;
			HalfHitedGap = GlobalConstants.BigHitGap / 2;
			// MaxRadius is set so that HalfHitedGap equals MaxRadius × Sin3; a BigHitGap of 20
			// would give about 191.07.
			MaxRadius = HalfHitedGap / Sin3;
			MinRadius = 75;
			// Overriding the default style key makes WPF look up this control's template by its
			// own type.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SizeGripRotateHandler), new FrameworkPropertyMetadata(typeof(SizeGripRotateHandler)));
		}
	}
}
