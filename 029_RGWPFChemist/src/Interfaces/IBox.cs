/*
 * Describes one box in a line: its place in the chain of neighbouring boxes, and its size and
 * edges measured from the root line. It also covers the visual children it adds to and removes
 * from a canvas, hit testing that maps a click to an editable text box, moving selection to
 * neighbouring text boxes, recolouring, and conversion to RBox data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RG.WPF.Chemist.Enums;

namespace RG.WPF.Chemist.Interfaces
{
    public interface IBox
    {
        // 下一个box
        IBox NextBox { get; }
        // 上一个box
        IBox PrevBox { get; }

        // 行的宽度
        double BoxWidth { get; }
        // 行的高度
        double BoxHeight { get; }
        // 行左边到根行的距离
        double Left { get; set; }
        // 行的上边到根行的距离
        double Top { get; set; }
        // 行的底部到根行的距离
        double Bottom { get; }
        // 行的右侧到根行的距离
        double Right { get; }
        // 行的矩形
        Rect Rect { get; }

        // 行的孩子元素的集合 包括文本和其他的绘图元素
        List<FrameworkElement> Children { get; }
        // 行的所有者
        IBoxLine Line { get; set; }
        // 获取编辑框
        ITextBox Input(bool isLast = true);

        // 改变颜色
        void ChangeColor(Brush oldBrush, Brush newBrush, bool needReset = true, bool isSelectAll = false);
        // 添加到画布
        void AppendToHost(Canvas canvas);
        // 从画布移除
        void RemoveInHost(Canvas canvas);
        // 移动更新自己
        void Update(double left, IBoxLine line);

        // 判断点是否在行中
        bool Contains(Point point);
        // 点击的坐标转换为在行的坐标
        Point PointToLine(Point point);
        // 点击获取对应编辑框
        ITextBox HitBox(System.Windows.Input.MouseButtonEventArgs e);

        // 将左边的编辑框设置为选中
        ITextBox SelectLeft();
        // 将右边的编辑框设置为选中
        ITextBox SelectRight();

        // 转换为RBox数据
        Models.RBox ToRBox();

        /// <summary>
        /// Raised when the size of the box changes.
        /// </summary>
        event EventHandler OnBoxSizeChanged;
    }
}
