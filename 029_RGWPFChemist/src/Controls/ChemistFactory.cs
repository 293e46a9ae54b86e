/*
 * A static factory that picks editable or read-only box and line types from the current Owner.
 * Editable is true only while Owner implements IBoxWord. Because this state is static, it is
 * shared by every document, and callers must set Owner before creating anything. A level above 0
 * always yields a SubLine, whatever the owner.
 */
using System.Collections.Generic;
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;

namespace RG.WPF.Chemist.Controls
{
    public class ChemistFactory
    {
        private static IBoxDocument _owner;

        public static bool Editable { get; private set; }

        public static IBoxDocument Owner
        {
            get => _owner;
            set
            {
                _owner = value;
                Editable = _owner is IBoxWord;
            }
        }

        public static ITextBlock Create(IBox box)
        {
            if (Editable) return new MultiColorTextBox(box);
            return new MultiColorTextBlock(box);
        }

        public static ITextBlock Create(IBox box, IEnumerable<ColorChar> colorChars)
        {
            if (Editable) return new MultiColorTextBox(box, colorChars);
            return new MultiColorTextBlock(box, colorChars);
        }

        public static IBoxLine Create(int level = 0)
        {
            if (level > 0) return new SubLine(level);
            if (Editable) return new EditLine(Owner as IBoxWord);
            return new BoxLine();
        }
    }
}
