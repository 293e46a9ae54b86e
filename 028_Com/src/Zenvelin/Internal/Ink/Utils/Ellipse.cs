using System.Windows;

namespace Zenvelin.Internal.Ink.Utils
{
    /// <summary>
    /// 圆形擦除区域
    /// </summary>
    public class Ellipse
    {
        public Point Center { get; set; }
        public double Radius { get; set; }
    }
}
