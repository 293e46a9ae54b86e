/*
 * Implements a UI Automation text range over a TextPeer. It holds the text and location the peer
 * assigns, plus selection and visibility flags. Attribute values and bounding rectangles are read
 * from the Text shape behind the peer's atom. Navigation and endpoint methods change nothing and
 * return fixed values, and FindText and FindAttribute return a copy of this range whatever the
 * input.
 */
using Com.Zenvelin.MateFiles.Shapes;
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Automation.Text;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Texts
{
    class TextRange : ITextRangeProvider
    {
        private bool isSelected;

        public bool IsSelected => isSelected;

        private readonly ITextProvider textPattern;

        private bool isVisible = true;

        public bool IsVisible { get => isVisible; set => isVisible = value; }
        private string text;
        private TextPatternRangeEndpoint endpoint;

        public string Text
        {
            get
            {
                // Null or empty text reads as "_", so GetText and GetBoundingRectangles never work
                // on an empty string.
                if (string.IsNullOrEmpty(text))
                {
                    return "_";
                }
                return text;
            }
            set
            {
                text = value;
            }
        }

        public TextPatternRangeEndpoint Endpoint { get => endpoint; set => endpoint = value; }
        public Point Location { get; set; }

        public ITextProvider TextPattern => textPattern;

        private Text TextModel
        {
            get
            {
                // Any failure along the cast chain, including a null step, is caught and gives
                // null.
                try
                {
                    return ((this.TextPattern as TextPeer).Owner as Pages.Atom).Shape as Text;
                }
                catch
                {
                    return null;
                }
            }
        }

        public TextRange(ITextProvider textPattern)
        {
            this.textPattern = textPattern;
        }

        internal static TextRange Wrap(ITextProvider pattern)
        {
            return new TextRange(pattern);
        }
        public void AddToSelection()
        {
            this.isSelected = true;
        }

        public ITextRangeProvider Clone()
        {
            // Copies every field, sharing the same text provider.
            return new TextRange(textPattern) { isSelected = isSelected, isVisible = isVisible, text = text, endpoint = endpoint, Location = Location };
        }

        public bool Compare(ITextRangeProvider range)
        {
            // Ranges count as equal when they share a provider, whatever their text; the argument
            // is taken to be a TextRange.
            return this.TextPattern.Equals((range as TextRange).TextPattern);
        }

        public int CompareEndpoints(TextPatternRangeEndpoint endpoint, ITextRangeProvider targetRange, TextPatternRangeEndpoint targetEndpoint)
        {
            // Always reports this endpoint as after the target.
            return 1;
        }

        public void ExpandToEnclosingUnit(TextUnit unit)
        {

        }

        public ITextRangeProvider FindAttribute(int attribute, object value, bool backward)
        {
            return Clone();
        }

        public ITextRangeProvider FindText(string text, bool backward, bool ignoreCase)
        {
            return Clone();
        }

        public object GetAttributeValue(int attribute)
        {

            Console.WriteLine("ID:" + attribute);
            // Font name, size and color come from the current Text shape's FontAttr, the color in
            // its string form.
            switch ((TextAttribute)attribute)
            {
                case TextAttribute.FontNameAttribute:
                    return TextModel.FontAttr.Font_family;
                case TextAttribute.FontSizeAttribute:
                    return TextModel.FontAttr.Font_size;
                case TextAttribute.ForegroundColorAttribute:
                    return $"{TextModel.FontAttr.Color}";
                default:
                    break;
            }
            // For attributes not handled here, the not-supported marker is returned.
            return System.Windows.Automation.AutomationElementIdentifiers.NotSupported;
        }

        public double[] GetBoundingRectangles()
        {
            // Measures this range's text with the shape's font, builds its geometry at Location
            // converted to screen coordinates, and returns the bounds as left, top, width and
            // height.
            var fmt = new FormattedText(this.Text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(
                new FontFamily(this.TextModel.FontAttr.Font_family),
                this.TextModel.FontAttr.Font_style,
                this.TextModel.FontAttr.Font_weight,
                this.TextModel.FontAttr.Font_stretch)
                ,
                TextModel.FontAttr.Font_size,
                Brushes.Black);
            // The provider is cast to UIElementAutomationPeer to reach its owning element for
            // PointToScreen.
            Point golbalPoint = (this.textPattern as System.Windows.Automation.Peers.UIElementAutomationPeer).Owner.PointToScreen((this.Location));
            var bound = fmt.BuildGeometry(golbalPoint).Bounds;

            return new double[] { bound.Left, bound.Top, bound.Width, bound.Height };
        }

        public IRawElementProviderSimple[] GetChildren()
        {
            return null;
        }

        public IRawElementProviderSimple GetEnclosingElement()
        {
            return null;
        }

        public string GetText(int maxLength)
        {
            // A maxLength of -1, or one past the end, returns the whole text, and values below -1
            // throw. For "hello", 3 gives "hel".
            if (maxLength < -1)
            {
                throw new ArgumentOutOfRangeException("maxLength");
            }
            if (maxLength == -1 || maxLength > this.Text.Length)
            {
                return this.Text;
            }
            return this.Text.Substring(0, maxLength);
        }

        public int Move(TextUnit unit, int count)
        {
            // No movement is carried out, and 0 units moved is reported.
            return 0;
        }

        public void MoveEndpointByRange(TextPatternRangeEndpoint endpoint, ITextRangeProvider targetRange, TextPatternRangeEndpoint targetEndpoint)
        {

        }

        public int MoveEndpointByUnit(TextPatternRangeEndpoint endpoint, TextUnit unit, int count)
        {

            return 0;
        }

        public void RemoveFromSelection()
        {
            this.isSelected = false;
        }

        public void ScrollIntoView(bool alignToTop)
        { }

        public void Select()
        {
            this.isSelected = true;
        }
    }
}
