/*
 * Box built around a single text block. The block comes from ChemistFactory and is registered
 * through AddElement, and its Left and Top serve as the box's own, so moving the box moves the
 * text. Subclasses set the font size and do the layout in Update.
 */
using System.Collections.Generic;
using System.Windows.Media;
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Utils;
using RG.WPF.Toolkit.Utils;

namespace RG.WPF.Chemist.Controls
{
    public abstract class BaseNormalBox : BaseBox
    {
        /// <summary>
        /// 方框左侧（X）
        /// </summary>
        public override double Left
        {
            // The box position is the text block's position; every constructor assigns TextBlock
            // before anything reads it.
            get { return TextBlock.Left; }
            set { TextBlock.Left = value; }
        }

        /// <summary>
        /// 方框顶部（Y）
        /// </summary>
        public override double Top
        {
            get { return TextBlock.Top; }
            set { TextBlock.Top = value; }
        }

        public ITextBlock TextBlock { get; private set; }

        public BaseNormalBox(IBoxLine line)
        {
            Line = line;
            TextBlock = ChemistFactory.Create(this);
            AddElement(TextBlock.Element);
        }

        public BaseNormalBox(IBoxLine line, IEnumerable<ColorChar> colorChars)
        {
            Line = line;
            TextBlock = ChemistFactory.Create(this, colorChars);
            AddElement(TextBlock.Element);
        }

        public BaseNormalBox(IBoxLine line, RTextTag text)
        {
            Line = line;
            TextBlock = ChemistFactory.Create(this, text.ColorChars);
            TextBlock.Left = text.Left;
            TextBlock.Top = text.Top;
            // Restoring from an RTextTag copies position and size directly, so the box has its
            // saved layout before any Update runs.
            BoxWidth = text.BoxWidth;
            BoxHeight = text.BoxHeight;
            AddElement(TextBlock.Element);
        }

        public override void ChangeColor(Brush oldBrush, Brush newBrush, bool needReset = true, bool isSelectAll = false)
        {
            if (TextBlock == null)
            {
                return;
            }

            if (needReset)
            {
                // With needReset, every character's IsChangedColor flag is cleared before the
                // recolour.
                foreach (var item in TextBlock.ColorChars)
                {
                    item.IsChangedColor = false;
                }
            }
            TextBlock?.ChangeColor(oldBrush, newBrush, isSelectAll);
        }
    }
}
