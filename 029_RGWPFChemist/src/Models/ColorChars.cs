/*
 * Wraps a list of ColorChar as an editable run of text and adds text extraction, deep copy, value
 * comparison and a colour swap that depends on the ConvertRuler. Most IList members pass straight
 * through to the inner list. Replace and Clone copy each character, while Add, Insert and the
 * indexer store the caller's own object. SwitchDefault changes the characters in place, so any
 * other list holding the same ColorChar objects sees the change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RG.WPF.Chemist;
using RG.WPF.Chemist.Utils;
using RG.WPF.Toolkit.Utils;

namespace RG.WPF.Chemist.Models
{
    public class ColorChars : IList<ColorChar>
    {
        private List<ColorChar> _colorChars = new List<ColorChar>();

        public ColorChars()
        {

        }

        public ColorChars(IEnumerable<ColorChar> colorChars)
        {
            _colorChars.AddRange(colorChars);
        }

        public ColorChar this[int index]
        {
            get { return _colorChars[index]; }
            set { _colorChars[index] = value; }
        }

        /// <summary>
        /// Joins only the Char of each element, so colours are dropped; an empty list gives an
        /// empty string.
        /// </summary>
        public string ToText()
        {
            if (Count == 0)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            foreach (var colorChar in _colorChars)
            {
                sb.Append(colorChar.Char);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Applies the same colour rule as RHasLine.CalcLocation. With EditRuler, black becomes the
        /// main colour, and white becomes main only when the character is not marked as a custom
        /// colour. With ShowRuler, main becomes black. Any other ruler leaves colours unchanged.
        /// Rulers are compared by reference against the cached static instances.
        /// </summary>
        public void SwitchDefault(ConvertRuler ruler)
        {
            if (ruler == null)
            {
                return;
            }
            
            if (ruler == ConvertRuler.EditRuler)
            {
                foreach (var colorChar in this)
                {
                    if (colorChar.Foreground == ResUtil.TextBlackBrushColor)
                    {
                        colorChar.Foreground = ResUtil.TextMainBrushColor;
                    }
                    else if (!colorChar.IsChangedColor)
                    {
                        if (colorChar.Foreground == ResUtil.TextWhiteBrushColor)
                        {
                            colorChar.Foreground = ResUtil.TextMainBrushColor;
                        }
                    }
                }
            }
            else if (ruler == ConvertRuler.ShowRuler)
            {
                foreach (var colorChar in this)
                {
                    if (colorChar.Foreground == ResUtil.TextMainBrushColor)
                    {
                        colorChar.Foreground = ResUtil.TextBlackBrushColor;
                    }
                }
            }
        }

        /// <summary>
        /// Compares position by position on character, colour string and custom-colour flag. A null
        /// argument or a different length is unequal, and two empty lists are equal.
        /// </summary>
        public bool IsEqual(ColorChars colorChars)
        {
            if (colorChars == null || Count != colorChars.Count)
                return false;
            for (int i = 0; i < Count; i++)
            {
                var s = this[i];
                var t = colorChars[i];
                if (s.Char != t.Char || s.Foreground != t.Foreground || s.IsChangedColor != t.IsChangedColor)
                    return false;
            }
            return true;
        }

        public override string ToString()
        {
            return ToText();
        }

        /// <summary>
        /// Deep copy: each ColorChar is cloned, so SwitchDefault on one copy does not change the
        /// other.
        /// </summary>
        public ColorChars Clone()
        {
            var chs = new ColorChars();
            _colorChars.ForEach(ch => chs.Add(ch.Clone()));
            return chs;
        }

        #region IList

        public int Count
        {
            get { return _colorChars.Count; }
        }

        public bool IsEmpty
        {
            get { return Count == 0; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Stores clones rather than the given objects, so later edits to the source items do not
        /// reach this list.
        /// </summary>
        public void Replace(IEnumerable<ColorChar> colorChars)
        {
            _colorChars.Clear();
            foreach (var colorChar in colorChars)
            {
                _colorChars.Add(colorChar.Clone());
            }
        }

        public void Add(ColorChar item)
        {
            _colorChars.Add(item);
        }

        public void Clear()
        {
            _colorChars.Clear();
        }

        public bool Contains(ColorChar item)
        {
            return _colorChars.Contains(item);
        }

        public void CopyTo(ColorChar[] array, int arrayIndex)
        {
            _colorChars.CopyTo(array, arrayIndex);
        }

        public IEnumerator<ColorChar> GetEnumerator()
        {
            return _colorChars.GetEnumerator();
        }

        public int IndexOf(ColorChar item)
        {
            return _colorChars.IndexOf(item);
        }

        public void Insert(int index, ColorChar item)
        {
            _colorChars.Insert(index, item);
        }

        public bool Remove(ColorChar item)
        {
            return _colorChars.Remove(item);
        }

        public void RemoveAt(int index)
        {
            _colorChars.RemoveAt(index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
