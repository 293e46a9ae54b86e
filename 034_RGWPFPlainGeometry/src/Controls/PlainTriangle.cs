/*
 * A three-point polygon. By default its apex is at (w/2,0) above a base from (0,h) to (w,h), where
 * w is 300/scale and h is w×Sin60. After the base correction, the last vertex's angle is set so
 * the three angles total exactly 180.
 */
using System.Windows;
using RG.WPF.PlainGeometry.Utils;

namespace RG.WPF.PlainGeometry.Controls
{
    public class PlainTriangle : PlainPolygon
    {
        public PlainTriangle(double scale=1)
        {
            double w = 300.0 / scale;
            double h = w * GlobalConstants.Sin60;

            Point p1 = new Point(w / 2, 0);
            Point p2 = new Point(0, h);
            Point p3 = new Point(w, h);

            AddPoints(new Point[] { p1, p2, p3 });
        }

        public PlainTriangle(Point p1, Point p2, Point p3)
        {
            AddPoints(new Point[] {p1, p2, p3});
        }

        protected override void CreatePlainPointsAngle()
        {
            base.CreatePlainPointsAngle();

            double sum = 0;
            // The first two angles are summed, and the last is replaced by 180 minus that sum
            // unless the total is already exactly 180. For example, 59.9, 60.0 and 60.3 sum to
            // 180.2, so the last becomes 60.1.
            for (int i = 0; i < PlainPoints.Count; i++)
            {
                if (i == PlainPoints.Count - 1)
                {
                    if ((sum + (PlainPoints[i]).Angle) == 180)
                    {
                        break;
                    }
                    else
                    {
                        PlainPoints[i].AngleValue.Angle = 180 - sum;
                        return;
                    }
                }
                else
                {
                    sum += (PlainPoints[i]).Angle;
                }
            }
        }
    }
}
