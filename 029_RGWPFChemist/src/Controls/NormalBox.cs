/*
 * Text box on the base line: it uses the line's base font size, sits at the line's BaseLineTop,
 * and takes its size from the rendered text.
 */
using System.Collections.Generic;
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Utils;

namespace RG.WPF.Chemist.Controls
{
    public sealed class NormalBox : BaseNormalBox
    {
        public NormalBox(IBoxLine line) : base(line)
        {
            TextBlock.FontSize = line.BaseFontSize;
        }

        public NormalBox(IBoxLine line, RText text) : base(line, text)
        {
            TextBlock.FontSize = text.BaseFontSize;
        }

        /// <summary>
        /// The text goes through the text box's Input, as typed text would; this constructor sets
        /// no font size.
        /// </summary>
        public NormalBox(IBoxLine line, string text) : base(line)
        {
            (TextBlock as ITextBox).Input(text);
        }

        public NormalBox(IBoxLine line, IEnumerable<ColorChar> colorChars) : base(line, colorChars)
        {

        }

        /// <summary>
        /// 更新方框位置大小
        /// </summary>
        public override void Update(double left, IBoxLine line)
        {
            Left = left;
            Top = line.BaseLineTop;
            TextBlock.FontSize = line.BaseFontSize;
            // Size is read after the font size is set, so it matches the current base font.
            BoxWidth = TextBlock.RenderWidth;
            BoxHeight = TextBlock.RenderHeight;
        }

        public override RBox ToRBox()
        {
            // Only the characters are copied into the saved RText.
            var normal = new RText();
            normal.ColorChars.Replace(TextBlock.ColorChars);
            return normal;
        }
    }
}
