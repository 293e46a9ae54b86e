/*
 * Lists shape kinds; the rotate-point control chooses its snap targets by these.
 */
namespace RG.WPF.PlainGeometry.Model
{
	/// <summary>
	/// 平面图形类型
	/// </summary>
	public enum PlainGeometryType
	{
		Line,
		Triangle,
		RightTriangle,
		Rectangle,
		Circle,
		Polygon,
		Pentagon,
		Hexagon,
		Pie,
		Ellipse,
		None,
		Unknown = None,
		Poly = Triangle,
		Rect = Rectangle,
	};
}
