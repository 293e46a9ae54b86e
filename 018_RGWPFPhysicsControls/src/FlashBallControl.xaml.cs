/*
 * A UserControl that declares its own Background and BorderBrush dependency properties typed as
 * SolidColorBrush, hiding the inherited ones, and forwards new values to the XAML-defined _border.
 * Point, HorizontalDistance and VerticalDistance are plain CLR properties that the control only
 * stores.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.Physics.Controls
{
    /// <summary>
    /// FlashBallControl.xaml 的交互逻辑
    /// </summary>
    public partial class FlashBallControl : UserControl
    {
        public Point Point { get; set; } = new Point(0, 0);

        public static readonly DependencyProperty BackgroundProperty = 
            DependencyProperty.Register("Background", typeof(SolidColorBrush),
               typeof(FlashBallControl),
               new PropertyMetadata(Brushes.White, (d, e) =>
               {
                   var control = d as FlashBallControl;
                   if (control == null) return;
                   var color = e.NewValue as SolidColorBrush;
                   // A value that is null or not a SolidColorBrush is ignored, and the border
                   // keeps its previous brush.
                   if (color == null) return;
                   control._border.Background = color;
               }));

        public static readonly DependencyProperty BorderBrushProperty = 
            DependencyProperty.Register("BorderBrush", typeof(SolidColorBrush),
               typeof(FlashBallControl),
               new PropertyMetadata(Brushes.White, (d, e) =>
               {
                   var control = d as FlashBallControl;
                   if (control == null) return;
                   var color = e.NewValue as SolidColorBrush;
                   if (color == null) return;
                   // This works like the Background callback but targets the border's edge.
                   control._border.BorderBrush = color;
               }));

        public double HorizontalDistance { get; set; }

        public double VerticalDistance { get; set; }


        public SolidColorBrush Background
        {
            get { return (SolidColorBrush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }
        public SolidColorBrush BorderBrush
        {
            get { return (SolidColorBrush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public FlashBallControl()
        {
            InitializeComponent();
        }

        public FlashBallControl(Point point)
        {
            InitializeComponent();
            // Point is assigned after InitializeComponent, and the shown code never reads it.
            Point = point;
        }
    }
}
