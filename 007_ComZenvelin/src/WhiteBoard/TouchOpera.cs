using System.Windows;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// 一次双指操作平滑后的缩放与旋转
    /// </summary>
    public class TouchOpera
    {
        /// <summary>
        /// 缩放比例 (宽高同值)
        /// </summary>
        public Size Size { get; set; }

        /// <summary>
        /// 旋转角度
        /// </summary>
        public double Roate { get; set; }
    }
}
