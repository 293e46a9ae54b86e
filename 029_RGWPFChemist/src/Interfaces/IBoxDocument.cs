/*
 * Describes an identified atom placed in a line, holding its RWord text and size, with recolouring
 * and refresh from a new word.
 */
using System.Windows;
using RG.WPF.Chemist.Models;

namespace RG.WPF.Chemist.Interfaces
{
    public interface IBoxDocument
    {
        // 行
        IBoxLine Line { get; }
        // 原子的唯一编号
        string Id { get; set; }
        // 原子的文字
        RWord Word { get; set; }
        // 尺寸
        Size Size { get; }
        // 改变颜色
        void ChangeColor(System.Windows.Media.Brush oldBrush, System.Windows.Media.Brush newBrush, bool needReset);
        // 用word刷新
        void RefreshWord(RWord word);
    }
}
