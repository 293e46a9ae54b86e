/*
 * Builds a hexagon outline, from a size derived from scale or from six given points, and hands the
 * vertices in order to AddPoints.
 */
using RG.WPF.PlainGeometry.Utils;
using System.Windows;

namespace RG.WPF.PlainGeometry.Controls.Geometry
{
	public class PlainHexagon : PlainPolygon
	{
		private static readonly double defaultSize = 360;

		public PlainHexagon(double scale = 1)
		{
			var size = defaultSize / scale;

			// Scale divides the size, so scale 2 gives 180; with scale 1, l1 is 90 and the top
			// edge runs from x 90 to x 270.
			var l1 = size / 4;
			var l3 = l1 * 2 * GlobalConstants.Sin60;
			var l4 = l3 * 2;

			var p1 = new Point(l1, 0);
			var p2 = new Point(size - l1, 0);
			var p3 = new Point(size, l3);
			var p4 = new Point(size - l1, l4);
			var p5 = new Point(l1, l4);
			var p6 = new Point(0, l4 / 2);

			AddPoints(new[] { p1, p2, p3, p4, p5, p6 });
		}

		/// <summary>
		/// This calls base(), so only these six points are added.
		/// </summary>
		public PlainHexagon(Point p1, Point p2, Point p3, Point p4, Point p5, Point p6)
			: base()
		{
			AddPoints(new[] { p1, p2, p3, p4, p5, p6 });
		}
	}
}
