using System;
using System.Runtime.InteropServices;

namespace Com.Zenvelin.Utils
{
	/// <summary>
	/// ICONINFO structure to work with GetIconInfo().
	/// </summary>

	[StructLayout(LayoutKind.Sequential)]
		internal struct Iconinfo
		{
		/// <summary>
		/// Default bool marshalling is the 4-byte Win32 BOOL, which keeps the following offsets
		/// aligned with ICONINFO.
		/// </summary>
		public bool fIcon;
		public int xHotspot;
		public int yHotspot;
		public IntPtr hbmMask;
		public IntPtr hbmColor;

}
}
