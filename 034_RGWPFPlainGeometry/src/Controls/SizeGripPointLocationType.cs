/*
 * Lists four corner positions, each left or right combined with top or bottom.
 */
namespace RG.WPF.PlainGeometry.Controls
{
	public enum SizeGripPointLocationType
	{
		LeftTop,
		RightTop,
		LeftBottom,
		RightBottom
	}
}
