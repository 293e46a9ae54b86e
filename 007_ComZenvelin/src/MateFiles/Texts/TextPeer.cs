/*
 * Exposes a Text shape to UI Automation as an element supporting the text pattern. Name, id and
 * value come from the owning atom and its shape, the value being the shape's JSON. The selection
 * is the Start..End slice of StrText and the visible range is the whole text, each returned as a
 * single TextRange.
 */
using Com.Zenvelin.MateFiles.Pages;
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Com.Zenvelin.MateFiles.Texts
{
    class TextPeer : AtomPeer, ITextProvider
    {
        public int Start { get; set; }

        public int End { get; set; }

        public override string Value => Newtonsoft.Json.JsonConvert.SerializeObject(this.TextModel);

        protected override string GetNameCore()
        {
            return this.atom.Shape.Name.ToString();
        }

        protected override string GetAutomationIdCore()
        {
            return this.atom.Id;
        }

        /// <summary>
        /// Null when the atom's shape is not a Text.
        /// </summary>
        protected Text TextModel => this.atom.Shape as Text;

        public TextPeer(Atom owner) : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return "TextShape";
        }

        protected override Rect GetBoundingRectangleCore()
        {
            return base.GetBoundingRectangleCore();
        }

        /// <summary>
        /// Each read creates a new range with no text, so that range reports "_".
        /// </summary>
        public ITextRangeProvider DocumentRange => new TextRange(this);

        public SupportedTextSelection SupportedTextSelection => SupportedTextSelection.Single;

        /// <summary>
        /// The selection is text between Start and End, with End exclusive. A range that is empty,
        /// reversed or out of bounds gives empty text, which TextRange
        /// reports as "_".
        /// </summary>
        public ITextRangeProvider[] GetSelection()
        {
            var text = "";
            if (Start > -1 && Start < End && End <= TextModel.StrText.Length)
            {
                // For StrText "hello", Start 1 and End 4 select "ell".
                text = TextModel.StrText.Substring(Start, End - Start);
            }
            var rs = new[] { new TextRange(this) { Text = text, Location = TextModel.Location } };
            return rs;
        }

        public ITextRangeProvider[] GetVisibleRanges()
        {
            var rs = new[] { new TextRange(this) { Text = TextModel.StrText, Location = TextModel.Location } };
            return rs;
        }

        /// <summary>
        /// Ranges are not resolved from children or from screen points.
        /// </summary>
        public ITextRangeProvider RangeFromChild(IRawElementProviderSimple childElement)
        {
            return null;
        }

        public ITextRangeProvider RangeFromPoint(Point screenLocation)
        {
            return null;
        }
    }
}
