/*
 * Lists two size grip point kinds; Default has the value zero.
 */
namespace RG.WPF.PlainGeometry.Controls
{
	public enum SizeGripPointType
	{
		Default,
		Ding
	}
}
