using System.Windows;

namespace Zenvelin.Internal.Ink.Utils
{
    /// <summary>
    /// 线段落在图形内的部分：Ret 为端点数（0 不相交，1 只碰到一点，2 有一段在图形内），
    /// Dst 为靠近线段起点的一端，Dst2 为另一端
    /// </summary>
    public class CrossPoint
    {
        public int Ret { get; set; }
        public Point? Dst { get; set; }
        public Point? Dst2 { get; set; }
    }
}
