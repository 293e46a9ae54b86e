using System.Windows;

namespace Zenvelin.Internal.Ink.Utils
{
    /// <summary>
    /// 平行四边形（四个顶点按 TopLeft、TopRight、BottomRight、BottomLeft 的顺序围成）
    /// </summary>
    public class Parallelogram
    {
        public Parallelogram()
        {
        }

        /// <summary>
        /// 由矩形的四个角围成
        /// </summary>
        public Parallelogram(Rect rect)
        {
            TopLeft = rect.TopLeft;
            TopRight = rect.TopRight;
            BottomRight = rect.BottomRight;
            BottomLeft = rect.BottomLeft;
        }

        public Point TopLeft { get; set; }
        public Point TopRight { get; set; }
        public Point BottomRight { get; set; }
        public Point BottomLeft { get; set; }
    }
}
