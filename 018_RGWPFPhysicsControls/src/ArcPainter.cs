/*
 * A WPF Shape that draws one filled band shaped like a ring segment, starting at angle 0 and
 * ending at AngleTo, between two arc sizes derived from a fixed drawing height. DefiningGeometry
 * rebuilds the geometry on every read. The four corner points come from
 * AngleToArcTransducer.TransformAngleToArc, called at angle 0 and at AngleTo for each of the two
 * sizes. Changing AngleTo triggers a re-render, so the band follows the property.
 */
using RG.WPF.Physics.Controls.Util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;


namespace RG.WPF.Physics.Controls
{
    public class ArcPainter : Shape
    {
        public static readonly DependencyProperty AngleToProperty =
        DependencyProperty.Register("AngleTo", typeof(double), typeof(ArcPainter), new PropertyMetadata((double)0, OnAngleToChanged));
        public ArcPainter()
        {
            // SetCurrentValue gives Fill a starting brush from the "Brushes.Text.Sub" resource
            // without making it a local value, so a style or binding can still supply Fill; if the
            // resource is not found, TryFindResource yields null.
            SetCurrentValue(FillProperty, TryFindResource("Brushes.Text.Sub"));
        }
        protected override Geometry DefiningGeometry
        {
            get { return GeometryGenerator(); }
        }
        /// <summary>
        /// 几何图形生成
        /// </summary>
        /// <returns></returns>
        private Geometry GeometryGenerator()
        {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                const double drawingHeight = 25;
                // The inner size is 25 × 0.8 = 20 and the outer size is 25 × 0.85 = 21.25, so the
                // band is 1.25 units thick; ArcTo takes these sizes as the arc radii.
                double smallHeight = drawingHeight * (1 - 0.2);
                double bigHeight = drawingHeight * (1 - 0.15);

                Size firstSmallSize = new Size(smallHeight, smallHeight);
                Size firstBigSize = new Size(bigHeight, bigHeight);

                double firstAngle = 0;
                Point firstSmall = AngleToArcTransducer.TransformAngleToArc(firstAngle, smallHeight);
                Point secondSmall = AngleToArcTransducer.TransformAngleToArc(AngleTo, smallHeight);
                Point secondBig = AngleToArcTransducer.TransformAngleToArc(AngleTo, bigHeight);
                Point firstBig = AngleToArcTransducer.TransformAngleToArc(firstAngle, bigHeight);

                // The outline is closed and filled: inner arc clockwise from 0 to AngleTo, a line
                // out to the outer size, outer arc counterclockwise back to 0, and a line back to
                // the start.
                context.BeginFigure(firstSmall, true, true);
                // isLargeArc is set for sweeps over 180 degrees so they take the long way round.
                bool isLargeArc = AngleTo > 180;
                context.ArcTo(secondSmall, firstSmallSize, 0, isLargeArc, SweepDirection.Clockwise, true, true);
                context.LineTo(secondBig, true, true);
                context.ArcTo(firstBig, firstBigSize, 0, isLargeArc, SweepDirection.Counterclockwise, true, true);
                context.LineTo(firstSmall, true, true);
            }
            return geometry;
        }
        /// <summary>
        /// 转速大小
        /// </summary>
        public double AngleTo
        {
            get { return (double)GetValue(AngleToProperty); }
            set { SetValue(AngleToProperty, value); }
        }
        private static void OnAngleToChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var painter = d as ArcPainter;

            // Requests a re-render so the geometry is rebuilt with the new angle.
            painter.InvalidateVisual();
        }
    }
}
