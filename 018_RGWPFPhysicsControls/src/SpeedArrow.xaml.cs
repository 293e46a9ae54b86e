/*
 * An arrow made of a shaft (_rectangle) and a head (_arrowPath), both defined in XAML. SpeedLength
 * sets the shaft width and shifts the head with its left margin. Fill colours both parts, and
 * DataContext is the control itself so its XAML can bind to these properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.Physics.Controls
{
    /// <summary>
    /// SpeedArrow.xaml 的交互逻辑
    /// </summary>
    public partial class SpeedArrow : UserControl
    {
        public double SpeedLength
        {
            get { return (double)GetValue(SpeedLengthProperty); }
            set { SetValue(SpeedLengthProperty, value); }
        }

        public static readonly DependencyProperty SpeedLengthProperty =
            DependencyProperty.Register("SpeedLength", typeof(double),
              typeof(SpeedArrow), new PropertyMetadata((double)0, OnSpeedLengthChanged));

        private static void OnSpeedLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as SpeedArrow;
            if (item == null) return;
            double value;
            // Values that are not a boxed double are ignored.
            if (e.NewValue is double)
            {
                value = (double)e.NewValue;
            }
            else
            {
                return;
            }

            item._rectangle.Width = value;
            // The head offset is SpeedLength − 85; for example, 200 gives a width of 200 and a
            // left margin of 115, while 0 gives −85.
            item._arrowPath.Margin = new Thickness(value - 85, 0, 0, 0);
        }


        public SolidColorBrush Fill
        {
            get { return (SolidColorBrush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(SolidColorBrush),
              typeof(SpeedArrow), new PropertyMetadata(Brushes.Red, OnFillChanged));

        private static void OnFillChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as SpeedArrow;
            if (item == null) return;
            var value = e.NewValue as Brush;
            // Values that are not a Brush are ignored, so both parts keep their current fill.
            if (value == null) return;
            item._rectangle.Fill = value;
            item._arrowPath.Fill = value;
        }

        public SpeedArrow()
        {
            InitializeComponent();
            DataContext = this;
        }
    }
}
