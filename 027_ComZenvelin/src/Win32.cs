/*
 * Exposes user32 GetCursorPos, which fills POINT with the cursor's screen coordinates; ToString
 * prints the point as [X,Y].
 */
using System.Runtime.InteropServices;

namespace Com.Zenvelin
{ 
    public static class Win32
    {
        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(ref POINT point);

        public struct POINT
        {
            public int X;
            public int Y;

            public override string ToString()
            {
                return string.Format("[{0},{1}]", this.X, this.Y);
            }
        }
    }
}
