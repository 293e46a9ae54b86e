using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace Microsoft.Office.Core
{
	/// <summary>
	/// TypeIdentifier makes this embedded type equivalent to the Office one, so the values must
	/// match it. msoTrue is -1, not 1.
	/// </summary>
	[TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoTriState")]
	public enum MsoTriState
	{
		msoTrue = -1,
		msoFalse = 0,
		msoCTrue = 1,
		msoTriStateToggle = -3,
		msoTriStateMixed = -2
	}
}
