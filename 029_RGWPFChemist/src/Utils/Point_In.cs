/*
 * A point with an index whose fields are laid out in order with no padding, giving it a fixed byte
 * layout for interop.
 */
using System.Runtime.InteropServices;

namespace RG.WPF.Chemist.Utils
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Point_In
    {
        public float x;
        public float y;
        public int index;
    }
}
