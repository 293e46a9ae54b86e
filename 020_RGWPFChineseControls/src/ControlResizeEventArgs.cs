using System;

namespace RG.WPF.Chinese.Controls
{
    /// <summary>
    /// 拖动控件边缘改变大小；LeftDirection/TopDirection 非空表示拖动的是左右边/上下边
    /// </summary>
    public class ControlResizeEventArgs : EventArgs
    {
        public bool? LeftDirection { get; set; }

        public bool? TopDirection { get; set; }

        public double HorizontalChange { get; set; }

        public double VerticalChange { get; set; }
    }
}
