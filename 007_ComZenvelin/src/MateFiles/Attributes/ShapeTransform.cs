using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Attributes
{
    /// <summary>
    /// 形状变换: 变换矩阵与旋转角度
    /// </summary>
    public class ShapeTransform
    {
        public Matrix Matrix { get; set; } = Matrix.Identity;

        /// <summary>
        /// 旋转角度
        /// </summary>
        public double Rotate { get; set; }

        public ShapeTransform Clone()
        {
            return (ShapeTransform)MemberwiseClone();
        }
    }
}
