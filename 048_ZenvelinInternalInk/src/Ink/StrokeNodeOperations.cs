using System.Collections.Generic;
using System.Windows.Input;

namespace Com.Zenvelin.Internal.Ink
{
    public static class StrokeNodeOperations
    {
        /// <summary>
        /// 从 bgnIndex 起到最后一点的折线长度
        /// </summary>
        public static double GetPointLength(IList<StylusPoint> stylusPoints, int bgnIndex = 0)
        {
            double length = 0;
            for (int i = bgnIndex + 1; i < stylusPoints.Count; i++)
            {
                length += (stylusPoints[i].ToPoint() - stylusPoints[i - 1].ToPoint()).Length;
            }
            return length;
        }
    }
}
