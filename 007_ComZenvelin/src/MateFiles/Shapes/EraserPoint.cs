/*
 * Holds one sampled centre point of an eraser stroke together with the eraser width at that point.
 * EraserShape turns each sample into a stylus point whose pressure is this width divided by the
 * shape's overall erase width, capped at 1.
 */
using Newtonsoft.Json;
using System.Windows;

namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 橡皮的点
    /// </summary>
    public class EraserPoint
    {
        /// <summary>
        /// 橡皮的中心点
        /// </summary>
        private Point point;
        /// <summary>
        /// 橡皮的宽度
        /// </summary>
        private double width;

        /// <summary>
        /// 橡皮的中心点
        /// </summary>
        public Point Point
        {
            get
            {
                return point;
            }
            set
            {
                point = value;
            }
        }
        /// <summary>
        /// 橡皮的宽度
        /// </summary>
        public double Width
        {
            get
            {
                return width;
            }
            set
            {
                // Stored as given with no range check; a width above the shape's erase width still
                // gives pressure 1.
                width = value;
            }
        }

        /// <summary>
        /// 橡皮点构造函数，设置初始值
        /// </summary>
        public EraserPoint()
		{

        }
    }
}
