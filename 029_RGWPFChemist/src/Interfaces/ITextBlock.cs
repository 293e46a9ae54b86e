/*
 * Describes text drawn from a list of coloured characters, with its rendered size, font size,
 * position from the root element, recolouring, clearing and a text-changed event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using RG.WPF.Chemist.Models;

namespace RG.WPF.Chemist.Interfaces
{
    public interface ITextBlock: IBoxOwned
    {
        // 文字部分的宽度
        double RenderWidth { get; }
        // 文字部分的高度
        double RenderHeight { get; }

        // 返回当前的文字
        string Text { get; set; }

        // FrameworkElement类型
        FrameworkElement Element { get; }
        // 字体大小
        double FontSize { get; set; }

        // 距离根元素的Y坐标
        double Top { get; set; }
        // 距离根元素的X坐标
        double Left { get; set; }

        // 是否为空文本
        bool IsEmptyText { get; }
        // 返回彩色字符数组
        List<ColorChar> ColorChars { get; }

        // 改变颜色
        void ChangeColor(Brush oldBrush, Brush newBrush, bool isSelected = false);
        // 清空文字
        void ClearText();

        event EventHandler OnTextChanged;
    }
}
