using System.Windows;

namespace Zenvelin.Internal.Ink.Utils
{
    /// <summary>
    /// 平行四边形（四个顶点按 TopLeft、TopRight、BottomRight、BottomLeft 的顺序围成）
    /// </summary>
    public class Parallelogram
    {
        public Point TopLeft { get; set; }
        public Point TopRight { get; set; }
        public Point BottomRight { get; set; }
        public Point BottomLeft { get; set; }
    }
}
