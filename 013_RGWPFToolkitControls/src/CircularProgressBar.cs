using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// 环形进度条：外圈用 BorderStroke 画，进度弧用 Background 画，从顶部顺时针走到 Value 所占比例
    /// </summary>
    public class CircularProgressBar : RangeBase
    {
        public static readonly DependencyProperty BorderStrokeProperty =
            DependencyProperty.Register("BorderStroke", typeof(Brush), typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush BorderStroke
        {
            get { return (Brush)GetValue(BorderStrokeProperty); }
            set { SetValue(BorderStrokeProperty, value); }
        }

        public static readonly DependencyProperty ThicknessProperty =
            DependencyProperty.Register("Thickness", typeof(double), typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(12d, FrameworkPropertyMetadataOptions.AffectsRender));

        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        static CircularProgressBar()
        {
            // Takes its default size from Themes/Generic.xaml.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CircularProgressBar), new FrameworkPropertyMetadata(typeof(CircularProgressBar)));
            MaximumProperty.OverrideMetadata(typeof(CircularProgressBar), new FrameworkPropertyMetadata(100d));
            BackgroundProperty.OverrideMetadata(typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(Brushes.DodgerBlue, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double size = Math.Min(ActualWidth, ActualHeight);
            if (size <= Thickness)
                return;
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            double radius = (size - Thickness) / 2;
            drawingContext.DrawEllipse(null, new Pen(BorderStroke, Thickness), center, radius, radius);

            double range = Maximum - Minimum;
            double ratio = range > 0 ? Math.Max(0, Math.Min(1, (Value - Minimum) / range)) : 0;
            var pen = new Pen(Background, Thickness) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
            if (ratio >= 1)
            {
                drawingContext.DrawEllipse(null, pen, center, radius, radius);
                return;
            }
            if (ratio <= 0)
                return;
            double angle = ratio * 2 * Math.PI;
            var start = new Point(center.X, center.Y - radius);
            var end = new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
            var figure = new PathFigure { StartPoint = start };
            figure.Segments.Add(new ArcSegment(end, new Size(radius, radius), 0, ratio > 0.5, SweepDirection.Clockwise, true));
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            drawingContext.DrawGeometry(null, pen, geometry);
        }
    }
}
