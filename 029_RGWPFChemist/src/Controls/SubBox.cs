/*
 * Subscript text box: it uses the line's sub font size, sits lower than the base text, and saves
 * its characters as an RSub.
 */
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Utils;

namespace RG.WPF.Chemist.Controls
{
    public sealed class SubBox : BaseNormalBox
    {
        public SubBox(IBoxLine line) : base(line)
        {
            TextBlock.FontSize = line.SubFontSize;
        }

        public SubBox(IBoxLine line, RSub sub) : base(line, sub)
        {
            TextBlock.FontSize = sub.SubFontSize;
        }

        public override RBox ToRBox()
        {
            var sub = new RSub();
            sub.ColorChars.Replace(TextBlock.ColorChars);
            return sub;
        }

        /// <summary>
        /// 更新方框位置大小
        /// </summary>
        public override void Update(double left, IBoxLine line)
        {
            Left = left;

            var baseHeight = FontUtil.GetFontHeight(line.BaseFontSize);
            var baseMoveDown = baseHeight / 2;//基线下移动
            var subHeight = FontUtil.GetFontHeight(line.SubFontSize);//当前高
            // Starts bottom-aligned with the base text, then moves down when the sub text is
            // taller than half the base height. With base 20 and sub 14, top is BaseLineTop + 6,
            // plus 14 − 10 = 4, which gives BaseLineTop + 10, half the base height down.
            var subTop = line.BaseLineTop + baseHeight - subHeight;

            if (subHeight > baseMoveDown)
            {
                subTop += subHeight - baseMoveDown;
            }

            Top = subTop;
            BoxWidth = TextBlock.RenderWidth;
            BoxHeight = TextBlock.RenderHeight;
        }
    }
}
