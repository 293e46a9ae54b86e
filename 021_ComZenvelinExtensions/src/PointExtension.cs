using System.Windows;

namespace Com.Zenvelin.Extensions
{
    public static class PointExtension
    {
        /// <summary>
        /// 获取外界矩形的中心点
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Point Center(this Rect rect)
        {
            // An empty Rect has infinite-based bounds, so this returns (0,0) instead of a
            // meaningless sum. For (10,20) sized 40×60 the centre is (30,50).
            if (rect.IsEmpty) return new Point();
            return rect.TopLeft + new Vector(rect.Width / 2, rect.Height / 2);
        }
    }
}
