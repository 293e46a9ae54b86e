/*
 * A Border styled as a white-edged circle, centred on a given point and placed on a Canvas once it
 * has loaded. BulgeBall and RecoverBall switch a ball between an enlarged 12-unit highlighted
 * state and its normal size and colour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.Physics.Controls
{
    public class BallPainter : Border
    {
        private double bulgeDiameter = 12;
        public BallPainter(Point point, double diameter)
        {
            Point = point;
            BorderThickness = new Thickness(1);
            BorderBrush = Brushes.White;
            Diameter = diameter;
            // Top-left corner of a circle centred on Point; for example, Point (100, 50) with
            // diameter 8 gives (96, 46).
            XCoordinate = Point.X - Diameter / 2;
            YCoordinate = Point.Y - Diameter / 2;
            Height = Diameter;
            Width = Diameter;
            CornerRadius = new CornerRadius(Diameter / 2);
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4B5BA7"));
            Loaded += BallPainter_Loaded;
        }

        /// <summary>
        /// Canvas.SetLeft and SetTop only affect layout when the parent is a Canvas.
        /// </summary>
        private void BallPainter_Loaded(object sender, RoutedEventArgs e)
        {
            Canvas.SetLeft(this, XCoordinate);
            Canvas.SetTop(this, YCoordinate);
        }

        public void BulgeBall(BallPainter ball)
        {
            // Repeated bulges are skipped once the ball is already 12 high.
            if (ball.Height == bulgeDiameter)
            {
                return;
            }
            ball.Height = bulgeDiameter;
            ball.Width = bulgeDiameter;
            ball.CornerRadius = new CornerRadius(bulgeDiameter / 2);
            ball.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3196FA"));

            // Position is set on the ball whose size is changed.
            Canvas.SetTop(ball, ball.YCoordinate - (bulgeDiameter / 4));
            Canvas.SetLeft(ball, ball.XCoordinate - (bulgeDiameter / 4));
        }

        public void RecoverBall(BallPainter ball)
        {
            // This compares against this instance's Diameter, not ball.Diameter, and restores the
            // ball to that size.
            if (ball.Height == Diameter)
            {
                return;
            }
            ball.Height = Diameter;
            ball.Width = Diameter;
            ball.CornerRadius = new CornerRadius(Diameter / 2);
            ball.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4B5BA7"));

            Canvas.SetLeft(ball, ball.XCoordinate);
            Canvas.SetTop(ball, ball.YCoordinate);
        }

        public double Diameter { get; set; }
        public Point Point { get; set; }
        public double XCoordinate { get; set; }
        public double YCoordinate { get; set; }
    }
}
