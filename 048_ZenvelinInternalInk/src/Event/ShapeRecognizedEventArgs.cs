using System;
using System.Windows;

namespace Com.Zenvelin.Internal.Event
{
    /// <summary>
    /// 智能笔识别出图形后笔的移动
    /// </summary>
    public class ShapeRecognizedEventArgs : EventArgs
    {
        public ShapeRecognizedEventArgs(Vector moveVector, Point currentPoint)
        {
            MoveVector = moveVector;
            CurrentPoint = currentPoint;
        }

        /// <summary>
        /// 自上一点以来的移动
        /// </summary>
        public Vector MoveVector { get; }

        public Point CurrentPoint { get; }
    }
}
