// Plain stand-in for the Office core interop enum (moved here from 024); no Office host stands behind it.
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace Microsoft.Office.Core
{
	/// <summary>
	/// Values as the Office enum has them: msoTrue is -1, not 1. (Embedded as a type identifier in 024
	/// first; a stand-in assembly can't carry that attribute, or referencing projects can't see the type.)
	/// </summary>
	public enum MsoTriState
	{
		msoTrue = -1,
		msoFalse = 0,
		msoCTrue = 1,
		msoTriStateToggle = -3,
		msoTriStateMixed = -2
	}
}
