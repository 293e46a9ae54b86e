/*
 * Declares what a holder of one shape exposes: its index, matrix, shape and target bound.
 */
using System.Windows;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Controls
{
	public interface IPlainGeometryContainer
	{
		int Index { get; }
		Matrix Matrix { get; }
		IBasePlainGeometry Geometry { get; }
		Rect TargetBound { get; }
	}
}
