using System.Windows;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 点的计算(partial: further members may live in other files)
    /// </summary>
    public static partial class PointUtil
    {
        /// <summary>
        /// Whether the point lies in the area of the given size whose top-left corner is
        /// areaLeftTop, edges included. All values must be in the same units.
        /// </summary>
        public static bool IsPointInArea(Point point, Point areaLeftTop, double width, double height)
        {
            return point.X >= areaLeftTop.X && point.X <= areaLeftTop.X + width
                && point.Y >= areaLeftTop.Y && point.Y <= areaLeftTop.Y + height;
        }
    }
}
