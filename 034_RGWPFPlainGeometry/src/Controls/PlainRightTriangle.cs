/*
 * A three-point polygon with one vertex flagged as the right angle. After the polygon's own angle
 * work, the second non-right vertex is set so that the two acute angles sum to exactly 90.
 */
using System.Windows;
using RG.WPF.PlainGeometry.Utils;

namespace RG.WPF.PlainGeometry.Controls
{
    public class PlainRightTriangle : PlainPolygon
    {
        /// <summary>
        /// Zero-based index into PlainPoints of the vertex treated as the right angle. The default
        /// is the middle point.
        /// </summary>
        protected internal int RightPointIndex { get; set; } = 1;

        public PlainRightTriangle(double scale=1d)
        {
            double height = 300d / scale;
            // The segment p1-p2 is vertical and p2-p3 is horizontal, so p2 (index 1) is the right
            // angle. Height divided by width equals GlobalConstants.Tan60. For scale 1 the height
            // is 300.
            double width = height / GlobalConstants.Tan60;

            Point p1 = new Point(0, 0);
            Point p2 = new Point(0, height);
            Point p3 = new Point(width, height);

            AddPoints(new Point[] {p1, p2, p3});
            RightPointIndex = 1;
        }

        public PlainRightTriangle(Point p1, Point p2, Point p3, int rightPointIndex)
        {
            AddPoints(new Point[] {p1, p2, p3});
            RightPointIndex = rightPointIndex;
        }

        protected override void CreatePlainPoints()
        {
            base.CreatePlainPoints();

            //115374避免构造函数传入的直角点索引异常导致程序异常
            if (RightPointIndex <= 2 && RightPointIndex >= 0)
            {
                PlainPoints[RightPointIndex].IsRightAngle = true;
            }
            
        }

        protected override void CreatePlainPointsAngle()
        {
            base.CreatePlainPointsAngle();

            double sum = 0;
            bool bOK = false;
            for (int i = 0; i < PlainPoints.Count; i++)
            {
                // The first non-right vertex is kept, and the next one is forced to 90 minus it.
                // For example, with the right angle at index 1 and angle0 = 30.2, point 2 becomes
                // 59.8.
                if (i != RightPointIndex)
                {
                    if (bOK)
                    {
                        if (sum + PlainPoints[i].Angle != 90)
                        {
                            PlainPoints[i].AngleValue.Angle = 90 - sum;
                        }
                    }
                    else
                    {
                        bOK = true;
                        sum += PlainPoints[i].Angle;
                    }
                }
            }
        }
    }
}
