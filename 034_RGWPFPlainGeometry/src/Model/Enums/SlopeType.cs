/*
 * Lists slope kinds None, X and Y with explicit values 0 to 2.
 */
namespace RG.WPF.PlainGeometry.Model.Enums
{
	public enum SlopeType
	{
		None = 0,
		X = 1,
		Y = 2,
	}
}
