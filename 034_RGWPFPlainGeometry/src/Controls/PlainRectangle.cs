/*
 * A four-point polygon. By default it is a square with sides of 300/scale, with corners listed
 * from the origin across, down and back. The other constructor keeps the corners in the order
 * given.
 */
using System.Windows;

namespace RG.WPF.PlainGeometry.Controls
{
    public class PlainRectangle : PlainPolygon
    {
        public PlainRectangle(double scale=1)
        {
            double w = 300.0 / scale, h = 300.0 / scale;
            Point p1 = new Point(0, 0);
            Point p2 = new Point(w, 0);
            Point p3 = new Point(w, h);
            Point p4 = new Point(0, h);

            AddPoints(new Point[] {p1, p2, p3, p4});
        }

        public PlainRectangle(Point p1, Point p2, Point p3, Point p4)
        {
            AddPoints(new Point[] {p1, p2, p3, p4});
        }
    }
}
