/*
 * Builds a pentagon outline, from a size derived from scale or from five given points, and hands
 * the vertices in order to AddPoints.
 */
using RG.WPF.PlainGeometry.Utils;
using System.Windows;

namespace RG.WPF.PlainGeometry.Controls.Geometry
{
	public class PlainPentagon : PlainPolygon
	{
		private static readonly double defaultSize = 360;

		public PlainPentagon(double scale = 1)
		{
			var size = defaultSize / scale;

			// p2 and p5 span the full width size at height l1; p3 and p4 sit l2 in from each side
			// at height l3, below p1 at the top centre.
			var sideLength = size / 2 / GlobalConstants.Sin54;
			var l1 = sideLength * GlobalConstants.Sin36;
			var l2 = sideLength * GlobalConstants.Sin18;
			var l3 = l1 + sideLength * GlobalConstants.Sin72;

			var p1 = new Point(size / 2, 0);
			var p2 = new Point(0, l1);
			var p3 = new Point(l2, l3);
			var p4 = new Point(size - l2, l3);
			var p5 = new Point(size, l1);

			AddPoints(new[] { p1, p2, p3, p4, p5 });
		}

		public PlainPentagon(Point p1, Point p2, Point p3, Point p4, Point p5)
		{
			AddPoints(new[] { p1, p2, p3, p4, p5 });
		}
	}
}
