/*
 * Lists shape interaction modes; Normal shares the value of None, which is zero.
 */
namespace RG.WPF.PlainGeometry.Model
{
	public enum PlainGeometryMode
	{
		None = 0,
		Selected,
		DragPoint,
		DragGeometry,
		DragSizeGrip,
		RotateHandler,
		RotatePoint,
		MultiSelected,
		Line,
		Normal = None,
	}
}
