using System;
using System.Windows;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// Angle shown at a vertex (Target). Angle is kept to one decimal, so a sum corrected to 180
    /// or a snapped 90 compares exactly.
    /// </summary>
    public abstract class BasePlainAngle : PlainControl
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(BasePlainAngle), new UIPropertyMetadata(0.0, (d, e) =>
        {
            (d as BasePlainAngle)?.OnAngleChanged();
        }, (d, v) => Math.Round((double)v, 1, MidpointRounding.AwayFromZero)));

        public static readonly DependencyProperty IsDeepModeProperty = DependencyProperty.Register("IsDeepMode", typeof(bool), typeof(BasePlainAngle), new UIPropertyMetadata(false));

        protected BasePlainAngle(IPlainGeometryDataTool geometry, PlainPoint target)
            : base(geometry)
        {
            Target = target;
        }

        public PlainPoint Target { get; }

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        public bool IsDeepMode
        {
            get { return (bool)GetValue(IsDeepModeProperty); }
            set { SetValue(IsDeepModeProperty, value); }
        }

        public bool IsFirstDraw { get; set; } = true;

        /// <summary>
        /// While true, CalculateAngle may snap the vertex.
        /// </summary>
        public bool AngleHitTest { get; set; }

        protected internal void UpdateAngle(bool updateAngleValue = true)
        {
            CalculateAngle(updateAngleValue);
            UpdateLocation();
        }

        protected virtual void OnAngleChanged()
        {
        }

        protected internal abstract void CalculateAngle(bool updateAngleValue = false);

        protected internal abstract void UpdateLocation();

        protected internal abstract void Show();

        protected internal abstract void Hide();
    }
}
