/*
 * Wraps one formula read from an XML node. The constructor turns the node into an RLine through
 * MathMlUtil, then derives search data from the line's lower-cased text: a char-keyed map and its
 * keys, the text split on blanks, and single elements found in those texts. The line is then
 * wrapped in an RWord. Load builds a BoxDocument with the formula ruler inside a Button tagged
 * with this item. It caches the Button in Element, so later calls return the same control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Com.Zenvelin;
using RG.WPF.Chemist.Controls;
using RG.WPF.Chemist.Utils;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace RG.WPF.Chemist.Models
{
    public class FormulaItem : NotifyObject
    {
        public FormulaItem(int id,  XmlNode node)
        {
            // Id must be set before GetWord, because the conversion receives it.
            this.Id = id;
            this.GetWord(node);
        }

        public int Id { get; set; } = -1;

        public FrameworkElement Element { get; set; }

        public IEnumerable<char> Chars { get; private set; }

        public Dictionary<char, int> ArrangeChars { get; private set; }

        public IEnumerable<string> Texts { get; private set; }

        public IEnumerable<string> SingleElements { get; private set; }

        public RWord Word { get; private set; }

        public BoxDocument Document { get; private set; }

        public FrameworkElement Load()
        {
            if (Element != null) return Element;
            Console.Write($"Id: {Id}  ");
            Document = new BoxDocument(Word, ConvertRuler.FormulaRuler)
            {
                Margin = new Thickness(8, 6, 0, 6)
            };

            return Element = new Button
            {
                Content = Document,
                Tag = this
            };
        }

       

        private void GetWord(XmlNode root)
        {
            var line = MathMlUtil.Convert(root, Id);
            var text = line.ToText();

            ArrangeChars = text.ArrangeText();
            // Chars is the key set of ArrangeChars.
            Chars = ArrangeChars.Keys;
            Texts = text.SplitEmpty();
            SingleElements = Texts.ContactTexts().GetSingleElements();

            Word = new RWord
            {
                Line = line
            };
        }
    }
}
