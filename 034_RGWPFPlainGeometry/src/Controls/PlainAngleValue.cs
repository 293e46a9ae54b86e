using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RG.WPF.PlainGeometry.Utils;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// Inclination of a line, 0 to 180 degrees counterclockwise from the horizontal, shown beside
    /// the end being dragged.
    /// </summary>
    public class PlainAngleValue : BasePlainAngle
    {
        static PlainAngleValue()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlainAngleValue), new FrameworkPropertyMetadata(typeof(PlainAngleValue)));
        }

        public PlainAngleValue(IPlainGeometryDataTool geometry, PlainPoint target)
            : base(geometry, target)
        {
            AddBinding();
        }

        protected internal override void CalculateAngle(bool updateAngleValue = false)
        {
            var other = Target.NextPoint;
            if (other == null || other == Target)
            {
                return;
            }

            var vector = other - Target;
            if (vector.Length == 0)
            {
                return;
            }

            // Screen y grows downward, so the sign is turned to count counterclockwise.
            var angle = -Vector.AngleBetween(GlobalConstants.HorizontalVector, vector);
            if (angle < 0)
            {
                angle += 180;
            }
            Angle = angle >= 180 ? angle - 180 : angle;
        }

        protected internal override void UpdateLocation()
        {
            Canvas.SetLeft(this, Target.Point.X);
            Canvas.SetTop(this, Target.Point.Y);
        }

        protected internal override void Show()
        {
            IsDeepMode = GeometryDataTool.IsDeepColorMode;
            UpdateAngle(false);
            Visibility = Visibility.Visible;
        }

        protected internal override void Hide()
        {
            Visibility = Visibility.Hidden;
        }

        protected override void OnScaleChanged()
        {
            RenderTransform = new ScaleTransform(Scale, Scale);
        }
    }
}
