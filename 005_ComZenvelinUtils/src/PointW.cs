using System.Runtime.InteropServices;

namespace Com.Zenvelin.Utils
{
	/// <summary>
	/// POINT structure for native calls.
	/// </summary>

	[StructLayout(LayoutKind.Sequential)]
		internal struct PointW
		{
		/// <summary>
		/// X then Y as 32-bit ints mirrors native POINT; keep this order.
		/// </summary>
		public int X;
		public int Y;
		}
}
