using System;
using System.Windows;

namespace RG.WPF.SolidGeometry.Utils
{
    public static class MathUtil
    {
        /// <summary>
        /// 向量与X轴正方向的夹角，弧度，范围[0, 2π)
        /// </summary>
        public static double GetTanAngle(Vector vector)
        {
            double angle = Math.Atan2(vector.Y, vector.X);
            return angle < 0 ? angle + Math.PI * 2 : angle;
        }
    }
}
