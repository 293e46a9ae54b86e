/*
 * Superscript text box: it uses the line's sub font size, sits at or above the base line top, and
 * saves its characters as an RSup.
 */
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Utils;

namespace RG.WPF.Chemist.Controls
{
    /// <summary>
    /// 上标
    /// </summary>
    public sealed class SuperBox : BaseNormalBox
    {
        public SuperBox(IBoxLine line) : base(line)
        {
            TextBlock.FontSize = line.SubFontSize;
        }

        public SuperBox(IBoxLine line, RSup sup) : base(line, sup)
        {
            TextBlock.FontSize = sup.SubFontSize;
        }

        public override RBox ToRBox()
        {
            var sup = new RSup();
            sup.ColorChars.Replace(TextBlock.ColorChars);
            return sup;
        }

        /// <summary>
        /// 更新方框位置大小
        /// </summary>
        public override void Update(double left, IBoxLine line)
        {
            Left = left;

            //基线一半
            var baseHeightHalf = FontUtil.GetFontHeight(line.BaseFontSize) / 2;
            var subHeight = FontUtil.GetFontHeight(line.SubFontSize);//当前高

            var supTop = line.BaseLineTop;
            // Stays top-aligned with the base text unless the sub text is taller than half the
            // base height; then it rises until its bottom sits at that half. With base 20 and sub
            // 14, top is BaseLineTop + 10 − 14 = BaseLineTop − 4.
            if (subHeight > baseHeightHalf)
            {
                supTop += baseHeightHalf - subHeight;
            }

            Top = supTop;
            BoxWidth = TextBlock.RenderWidth;
            BoxHeight = TextBlock.RenderHeight;
        }
    }
}
