/*
 * Describes a line of boxes at a nesting level, holding the font sizes and baseline used for its
 * scripts and its position and size relative to the root line. It also offers operations to
 * insert, remove and clear boxes, re-lay them out, map points into other coordinate spaces,
 * recolour them, and convert the line to RLine data.
 */
using RG.WPF.Chemist.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.Chemist.Interfaces
{
    public interface IBoxLine
    {
        // 级别，主为0，上标或下标为1
        int Level { get; }
        // 基准的的字体大小
        double BaseFontSize { get; set; }
        // 上标或下标的字体大小
        double SubFontSize { get; set; }
        // 上标或下标的基准线的高度
        double BaseLineTop { get; set; }
        // 是否停止更新刷新
        bool IsStopUpdate { get; set; }
        // 行的左边到根行的距离
        double Left { get; set; }
        // 行的上边到根行的距离
        double Top { get; set; }

        // 行的宽度
        double LineWidth { get; }
        // 行的高度
        double LineHeight { get; }
        // 行内的box集合
        List<IBox> Boxes { get; }

        // 将本行的坐标转换为在文档0位置的行的坐标
        Point PointToZeroLine(Point point);

        // 在index出插入box
        void Insert(int index, IBox box);
        // 清空行
        void Clear();
        // 移除box，在移除时进行调用
        void Remove(IBox box);

        // 重新刷新布局
        void RefreshUI();
        // 更新单个的box
        void UpdateBox(IBox box);

        // 修改颜色回调的方法
        void ChangeColor(Brush oldBrush, Brush newBrush, bool needReset = true, bool isSelectedAll = false);

        // 将本行的坐标转换为给定元素的坐标
        Point TranslatePoint(Point point, UIElement element);

        // 转换为RLine数据
        RLine ToRLine();

        /// <summary>
        /// The event and the method that raises it are both public members, so code holding the
        /// line can signal a size change, not only the line itself.
        /// </summary>
        event EventHandler OnLineSizeChanged;
        void RaiseOnLineSizeChanged();
    }
}
