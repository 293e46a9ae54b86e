/*
 * Builds a Canvas of line controls from an RWord. Init clears the children, points the shared
 * ChemistFactory.Owner at this document, stores the word and adds one control for each RLine that
 * RWordUtil.Convert produces. The document disposes its previous Word when a different word is
 * assigned. It stores its full content size in Size after construction and after RefreshWord.
 * ChangeColor recolors every line and, when asked, writes the first line back into Word.Line.
 */
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.Chemist.Controls
{
    /// <summary>
    /// BoxDocument
    /// </summary>
    public class BoxDocument : Canvas, IBoxDocument
    {
        private RWord _word;
        public string Id { get; set; }
        /// <summary>
        /// 基线
        /// </summary>
        public IBoxLine Line { get; set; }
        public RWord Word
        {
            get => _word;
            set
            {
                // Only a different object causes the old word to be disposed, so assigning the
                // current word again leaves it intact.
                if (!ReferenceEquals(_word, value))
                {
                    _word?.Dispose();
                    _word = value;
                }
            }
        }

        public Size Size { get; private set; }

        /// <summary>
        /// BoxDocument
        /// </summary>
        /// <param name="word"></param>
        /// <param name="ruler"></param>
        public BoxDocument(RWord word, ConvertRuler ruler = null)
        {
            var t1 = DateTime.Now;
            ruler = ruler ?? ConvertRuler.ShowRuler;
            Init(this, word, ruler);
            // Writes the elapsed Init time to the console.
            Console.WriteLine($"Init Cost: {(DateTime.Now - t1).TotalMilliseconds}");
            // Measured with an infinite constraint so Size holds the unclipped content size.
            Size = MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));
        }

        public void RefreshWord(RWord word)
        {
            // An equal word leaves the document and Size untouched.
            if (RWordUtil.IsEqual(Word, word))
                return;
            RWordUtil.Convert(this, word, ConvertRuler.ShowRuler);
            Size = MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));
        }

        public static void Init(IBoxDocument document, RWord word, ConvertRuler ruler)
        {
            // Any null argument, or a document that isn't a Panel, makes Init return without
            // changes.
            if (document == null || word == null || ruler == null)
                return;
            var panel = document as Panel;
            if (panel != null)
            {
                document.Id = word.Id;
                panel.Children.Clear();
                // The shared static owner is set to this document before the line controls are
                // created.
                ChemistFactory.Owner = document;
                document.Word = word;
                var lines = RWordUtil.Convert(word.Line, ruler);
                foreach (var rLine in lines)
                {
                    panel.Children.Add(rLine.ToLine() as FrameworkElement);
                }
                panel.VerticalAlignment = VerticalAlignment.Center;
                panel.HorizontalAlignment = HorizontalAlignment.Left;
            }
        }

        public void ChangeColor(Brush oldBrush, Brush newBrush, bool needReset = true)
        {
            foreach (var line in Children.OfType<IBoxLine>())
            {
                line.ChangeColor(oldBrush, newBrush, needReset);
            }
            if (needReset)
            {
                var lines = Children.OfType<IBoxLine>();
                // Needs at least one IBoxLine child, since First throws on an empty sequence; only
                // the first line is stored back.
                Word.Line = lines.First().ToRLine();
            }
        }
        protected override Size MeasureOverride(Size constraint)
        {
            return ElementUtil.GetRenderSize(this, constraint);
        }
    }
}
