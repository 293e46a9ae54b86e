using System;
using System.Runtime.InteropServices;

namespace Com.Zenvelin.Utils
{

	/// <summary>
	/// CURSORINFO structure to work with GetCursorInfo().
	/// </summary>

	[StructLayout(LayoutKind.Sequential)]
		internal struct CursorInfo
		{
		/// <summary>
		/// Set to Marshal.SizeOf of this struct before calling GetCursorInfo, or the call fails.
		/// </summary>
		public int cbSize;
		public int flags;
		public IntPtr hCursor;
		public PointW ptScreenPos;
		}
}
