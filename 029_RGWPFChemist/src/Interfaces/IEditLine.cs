/*
 * Extends a box line with editing: activation, caret placement, adding boxes or symbols,
 * backspace, focus control and the bounds of the selected region. It also raises events when
 * content, caret position, selection or the ability to add symbols changes.
 */
using RG.WPF.Chemist.Models;
using System;
using System.Windows;
using System.Windows.Media;
using RG.WPF.Chemist.Enums;

namespace RG.WPF.Chemist.Interfaces
{
    public interface IEditLine : IBoxLine
    {
        //是否为空
        bool IsEmpty { get; }

        // 是否有选中的编辑框
        bool HasSelectedBox { get; }

        // 位置
        double SelectedRegionLeft { get; }
        double SelectedRegionRight { get; }
        double SelectedRegionTop { get; }
        double SelectedRegionBottom { get; }

        // 光标位置
        Point CaretTop { get; }
        Point CaretBottom { get; }

        // 光标移动到最后
        void CaretEnd();

        // 激活
        void Active();
        // 关闭
        void Deactive();

        // 添加模块
        void Add(SymbolType symbol);
        // 添加编辑框
        void Add(BoxType type);
        // 更换颜色
        void ChangeColor(Brush brush);
        // 初始化
        void Reset();
        
        /// <summary>
        /// Focus control: clear focus, or move editing focus to a given text box.
        /// </summary>
        void ClearFocus(bool isClearFocus = true);
        void EditFocus(ITextBox textBox);
        // 退格
        void Backspace();

        // 可否添加符号的事件
        event EventHandler<bool> CanAddSymbolChanged;
        // 内容改变事件
        event EventHandler<bool> ContentChanged;
        // 光标改变事件
        event EventHandler<double> CaretXChanged;
        // 选中/取消选中改变事件
        event EventHandler<bool> HasSelectChanged;
    }
}
