/*
 * Lets the user drag the rotation centre of the shape that the SizeGrip singleton targets,
 * snapping it to a nearby vertex or to the shape centre. Mouse and stylus input reach Down, Move
 * and Up, and one stylus id owns each gesture. Up maps the dragged location back as the new
 * RotateCenter and records the old and new centres as a single undoable RotatePoint operation.
 */
using RG.WPF.PlainGeometry.Model;
using RG.WPF.PlainGeometry.Utils;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Controls
{
	public class SizeGripRotatePoint : BaseSizeGripControl
	{
		public bool IsRotating
		{
			get { return (bool)GetValue(IsRotatingProperty); }
			set { SetValue(IsRotatingProperty, value); }
		}
		public static readonly DependencyProperty IsRotatingProperty;

		public bool IsPressed
		{
			get { return (bool)GetValue(IsPressedProperty); }
			set { SetValue(IsPressedProperty, value); }
		}
		/// <summary>
		/// IsPressed is true between Down and Up and decides whether a mouse-up is handled.
		/// </summary>
		public static readonly DependencyProperty IsPressedProperty;

		static SizeGripRotatePoint()
		{
			IsRotatingProperty = DependencyProperty.Register("IsRotating", typeof(bool), typeof(SizeGripRotatePoint), new PropertyMetadata(false));
			IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool), typeof(SizeGripRotatePoint), new UIPropertyMetadata(false));
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SizeGripRotatePoint), new FrameworkPropertyMetadata(typeof(SizeGripRotatePoint)));
		}

		private int _stylusId = -1;
		/// <summary>
		/// Last accepted position in Owner coordinates; Move compares against it to skip repeats.
		/// </summary>
		private Point downPoint;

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
				downPoint = e.GetPosition(SizeGrip.Instance.Owner);
				Down();
			}
		}

		protected override void OnPreviewStylusDown(StylusDownEventArgs e)
		{
			// A different stylus is swallowed only while this control already owns a rotate-point
			// gesture.
			if (SizeGrip.Instance.Target.Mode == PlainGeometryMode.RotatePoint)
			{
				if (_stylusId != -1 && _stylusId != e.StylusDevice.Id)
				{
					e.Handled = true;
					return;
				}
			}

			_stylusId = e.StylusDevice.Id;
			downPoint = e.GetPosition(SizeGrip.Instance.Owner);
			Down();
		}

		protected override void OnLostStylusCapture(StylusEventArgs e)
		{
			if (e.StylusDevice.StylusButtons[0].StylusButtonState != StylusButtonState.Up)
			{
				_stylusId = -1;
				Up();
			}
			base.OnLostStylusCapture(e);
		}

		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			// Without a pressed state there is no gesture, so a stray mouse-up does nothing.
			if (IsStylusOver || !IsPressed)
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
			// Moves from any stylus other than the owning one are swallowed, including when no
			// stylus owns the gesture.
			if (_stylusId != e.StylusDevice.Id)
			{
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

		private void Down()
		{
			if (SizeGrip.Instance.Target == null)
			{
				return;
			}

			Mouse.Capture(this);
			IsPressed = true;

			SizeGrip.Instance.Target.Mode = PlainGeometryMode.RotatePoint;
			SizeGrip.Instance.Target.IsOperating = true;
			operation = new Operation(OperationType.RotatePoint);
			// The old centre is captured before any drag so that undo can restore it.
			operation.RotateAtPoint.Old = SizeGrip.Instance.Target.RotateCenter;
		}

		private void Up()
		{
			this.ReleaseMouseCapture();
			if (SizeGrip.Instance.Target == null)
			{
				return;
			}

			IsPressed = false;

			// Location is mapped through the inverse of SizeGrip.Matrix, so RotateCenter is stored
			// in the space that the matrix maps from.
			var matrix = new System.Windows.Media.MatrixTransform(SizeGrip.Instance.Matrix);
			SizeGrip.Instance.Target.RotateCenter = matrix.Inverse.Transform(SizeGrip.Instance.SizeGripRotatePoint.Location);

			SizeGrip.Instance.Target.ResetLocalRotateCenter();
			SizeGrip.Instance.Target.IsRotatePointChanged = true;
			SizeGrip.Instance.Target.IsOperating = false;

			operation.RotateAtPoint.New = SizeGrip.Instance.Target.RotateCenter;
			SizeGrip.Instance.Target.RecordOperation(operation);
		}

		private void Move(Point point)
		{
			if (SizeGrip.Instance.Target == null)
			{
				return;
			}

			// The bool result is ignored: on a hit, point is replaced by the snap target;
			// otherwise it keeps the pointer position.
			HitTest(point, ref point);
			// Only an exact repeat of the last position is skipped.
			if ((point - downPoint).Length == 0)
			{
				return;
			}
			downPoint = point;
			SizeGrip.Instance.SizeGripRotatePoint.Location = point;
		}

		private bool HitTest(Point point, ref Point newPoint)
		{
			if (SizeGrip.Instance.Target == null)
			{
				return false;
			}

			// Pies snap to their three named points, the other listed types snap to all their
			// PlainPoints, and any other type never snaps.
			switch (SizeGrip.Instance.Target.Type)
			{
				case PlainGeometryType.Line:
				case PlainGeometryType.Triangle:
				case PlainGeometryType.RightTriangle:
				case PlainGeometryType.Rectangle:
				case PlainGeometryType.Circle:
				case PlainGeometryType.Polygon:
				case PlainGeometryType.Pentagon:
				case PlainGeometryType.Hexagon:
				case PlainGeometryType.Ellipse:
					return HitTestForOther(point, ref newPoint);
				case PlainGeometryType.Pie:
					return HitTestForPie(point, ref newPoint);
				default:
					return false;
			}
		}

		private bool HitTestForPie(Point point, ref Point newPoint)
		{
			bool isHited = false;
			Point temp;
			Point tempPoint = default(Point);
			// tempLength starts at MaxValue and shrinks with each hit, so a later candidate wins
			// only if it is nearer. The centre is tried only when none of the named points was
			// hit.
			double tempLength = double.MaxValue;

			var pie = SizeGrip.Instance.Target as PlainPie;
			if (pie != null)
			{
				if (IsHit(point, pie.PlainPointA.ScreenPoint, ref tempLength, out temp))
				{
					isHited = true;
					tempPoint = temp;
				}
				if (IsHit(point, pie.PlainPointB.ScreenPoint, ref tempLength, out temp))
				{
					isHited = true;
					tempPoint = temp;
				}
				if (IsHit(point, pie.PlainPointC.ScreenPoint, ref tempLength, out temp))
				{
					isHited = true;
					tempPoint = temp;
				}

				if (isHited)
				{
					newPoint = tempPoint;
					return true;
				}

				if (IsHit(point, SizeGrip.Instance.Target.ScreenCeneter, out temp))
				{
					newPoint = temp;
					return true;
				}
			}
			return false;
		}

		private bool HitTestForOther(Point point, ref Point newPoint)
		{
			bool isHited = false;
			Point temp;
			Point tempPoint = default(Point);
			double tempLength = double.MaxValue;

			// For example, with points at 8 and then 5 units, both inside MediumHitGap, the second
			// replaces the first; in the reverse order, the 8 fails the length check.
			foreach (var item in SizeGrip.Instance.Target.PlainPoints)
			{
				if (IsHit(point, item.ScreenPoint, ref tempLength, out temp))
				{
					isHited = true;
					tempPoint = temp;
				}
			}

			if (isHited)
			{
				newPoint = tempPoint;
				return true;
			}

			if (IsHit(point, SizeGrip.Instance.Target.ScreenCeneter, out temp))
			{
				newPoint = temp;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Converts the screen point into Owner coordinates and accepts it only if it is inside
		/// MediumHitGap and strictly nearer than minLength, which it then lowers.
		/// </summary>
		private bool IsHit(Point point, Point screenPoint, ref double minLength, out Point targetPoint)
		{
			targetPoint = SizeGrip.Instance.Owner.PointFromScreen(screenPoint);
			var length = (targetPoint - point).Length;
			if (length <= GlobalConstants.MediumHitGap && length < minLength)
			{
				minLength = length;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Uses the same conversion and gap test without nearest-point tracking, for the single
		/// centre candidate.
		/// </summary>
		private bool IsHit(Point point, Point screenPoint, out Point targetPoint)
		{
			targetPoint = SizeGrip.Instance.Owner.PointFromScreen(screenPoint);
			return (targetPoint - point).Length <= GlobalConstants.MediumHitGap;
		}
	}
}
