using System.Windows;

namespace Zenvelin.Internal.Ink.Utils
{
    /// <summary>
    /// 多指手势
    /// </summary>
    public enum Gesture
    {
        None,
        Move,
        Rotate,
        Zoom,
    }

    /// <summary>
    /// 触点状态
    /// </summary>
    public enum PointState
    {
        Down,
        Move,
        Up,
    }

    /// <summary>
    /// 手指间距离的计算方式：按各手指的中心点，或按最后一点
    /// </summary>
    public enum DistanceMode
    {
        Center,
        Last,
    }

    /// <summary>
    /// 送入手势识别的一个触点
    /// </summary>
    public class TouchPositionInfo
    {
        public int TouchId { get; set; }
        public int Timestamp { get; set; }
        public Point Point { get; set; }
        public PointState PointState { get; set; }
    }
}
