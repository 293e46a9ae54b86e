// Plain stand-in for InteractiveDataDisplay.WPF's plot panel (the charting library is not served): a Grid that holds
// the plot's width and height in data units and redraws the PlotAxis elements inside it when either changes.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace InteractiveDataDisplay.WPF
{
    public class Plot : Grid
    {
        public static readonly DependencyProperty PlotWidthProperty =
            DependencyProperty.Register("PlotWidth", typeof(double), typeof(Plot), new PropertyMetadata(1.0, OnPlotRangeChanged));

        public static readonly DependencyProperty PlotHeightProperty =
            DependencyProperty.Register("PlotHeight", typeof(double), typeof(Plot), new PropertyMetadata(1.0, OnPlotRangeChanged));

        /// <summary>
        /// 横向数据范围
        /// </summary>
        public double PlotWidth
        {
            get { return (double)GetValue(PlotWidthProperty); }
            set { SetValue(PlotWidthProperty, value); }
        }

        /// <summary>
        /// 纵向数据范围
        /// </summary>
        public double PlotHeight
        {
            get { return (double)GetValue(PlotHeightProperty); }
            set { SetValue(PlotHeightProperty, value); }
        }

        private static void OnPlotRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InvalidateAxes(d as Visual);
        }

        private static void InvalidateAxes(Visual parent)
        {
            if (parent == null)
            {
                return;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                Visual child = VisualTreeHelper.GetChild(parent, i) as Visual;
                if (child is PlotAxis axis)
                {
                    axis.InvalidateVisual();
                }
                InvalidateAxes(child);
            }
        }
    }
}
