/*
 * Describes an editable text block with a caret index and X position, an input mode, and a
 * selection given by a start and length or by select-all. It offers operations to type, cut,
 * delete, move the caret and find the gap nearest a mouse x. Input with an x position returns
 * false when that position falls outside the box.
 */
using RG.WPF.Chemist.Enums;
using RG.WPF.Chemist.Models;
using System.Collections.Generic;
using System.Windows;

namespace RG.WPF.Chemist.Interfaces
{
    public interface ITextBox: ITextBlock, IBoxOwned
    {
        // 是否是上标编辑框
        bool IsSuperior { get; }

        // 光标的X坐标
        double CaretX { get; }
        // 光标的位置
        int CaretIndex { get; set; }
        // 是否处于输入状态
        bool IsInput { get; set; }
        // 是否全选
        bool IsSelectedAll { get; set; }
        // 是否有选中的范围
        bool HasSelected { get; }
        // 选中的开始的光标
        int SelectionStart { get; set; }
        // 选中的长度
        int SelectionLength { get; set; }
        // 选中的范围
        Rect SelectionRegion { get; }

        // 将本行的坐标转换为在line中的坐标
        Point PointToLine(Point point);

        // 尝试剪切选中的字符
        bool TryCut(out IEnumerable<ColorChar> colorChars);
        // 输入文本
        void Input(string text);
        // 输入的序列越界时返回 false
        bool Input(double x);
        // 在类似于mousedown事件中调用
        // 算出x在textbox中最靠近哪个缝
        void SelectMouse(double x);

        // 选中左边的
        void SelectLeft();
        // 选择右边的
        void SelectRight();

        // 全选
        void SelectAll();

        // 光标向左移动
        bool CaretLeft();
        // 光标向右移动
        bool CaretRight();

        // 设置光标的位置
        void SetCaretIndex(bool isLast = true, bool isSpan = false);

        // 退格删除
        bool Remove(bool isDelete);
    }
}
