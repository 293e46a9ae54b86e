// Plain stand-in for InteractiveDataDisplay.WPF's plot axis (the charting library is not served): draws a line along
// its long side with ticks and numbers from 0 to the enclosing Plot's PlotWidth (Top/Bottom) or PlotHeight
// (Left/Right). Left and Right axes count downward, as the horizontal-throw scene measures the fall.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace InteractiveDataDisplay.WPF
{
    public enum AxisPlacement
    {
        Left,
        Top,
        Right,
        Bottom
    }

    public class PlotAxis : FrameworkElement
    {
        private const double thickness = 28;

        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.Register("Placement", typeof(AxisPlacement), typeof(PlotAxis),
                new FrameworkPropertyMetadata(AxisPlacement.Left, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(PlotAxis),
                new FrameworkPropertyMetadata(Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsRender));

        public AxisPlacement Placement
        {
            get { return (AxisPlacement)GetValue(PlacementProperty); }
            set { SetValue(PlacementProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        private bool IsVertical => Placement == AxisPlacement.Left || Placement == AxisPlacement.Right;

        protected override Size MeasureOverride(Size availableSize)
        {
            return IsVertical ? new Size(thickness, 0) : new Size(0, thickness);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Plot plot = FindPlot();
            double range = plot == null ? 0 : (IsVertical ? plot.PlotHeight : plot.PlotWidth);
            double length = IsVertical ? ActualHeight : ActualWidth;
            if (range <= 0 || length <= 0)
            {
                return;
            }
            Pen pen = new Pen(Foreground, 1);
            bool farSide = Placement == AxisPlacement.Left || Placement == AxisPlacement.Top;
            double edge = farSide ? thickness : 0;
            if (IsVertical)
            {
                drawingContext.DrawLine(pen, new Point(edge, 0), new Point(edge, length));
            }
            else
            {
                drawingContext.DrawLine(pen, new Point(0, edge), new Point(length, edge));
            }

            // 刻度步长取 1、2、5 乘 10 的幂，约 5 到 10 格
            double step = Math.Pow(10, Math.Floor(Math.Log10(range / 5)));
            if (range / step > 20) step *= 5;
            else if (range / step > 10) step *= 2;
            double tick = farSide ? -5 : 5;
            for (double value = 0; value <= range + 1e-9; value += step)
            {
                double at = value / range * length;
                FormattedText text = new FormattedText(value.ToString("0.##", CultureInfo.CurrentCulture), CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, new Typeface("Microsoft YaHei"), 11, Foreground);
                if (IsVertical)
                {
                    drawingContext.DrawLine(pen, new Point(edge, at), new Point(edge + tick, at));
                    double x = farSide ? edge - 6 - text.Width : edge + 6;
                    drawingContext.DrawText(text, new Point(x, Math.Max(0, at - text.Height / 2)));
                }
                else
                {
                    drawingContext.DrawLine(pen, new Point(at, edge), new Point(at, edge + tick));
                    double y = farSide ? edge - 6 - text.Height : edge + 6;
                    drawingContext.DrawText(text, new Point(Math.Max(0, at - text.Width / 2), y));
                }
            }
        }

        private Plot FindPlot()
        {
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            while (parent != null && !(parent is Plot))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as Plot;
        }
    }
}
