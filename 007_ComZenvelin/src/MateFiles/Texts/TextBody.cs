/*
 * Represents one run of text with its font attributes, and measures or draws it through a WPF
 * FormattedText. The FormattedText is built on first use and dropped whenever Width or Height
 * changes, so the next read rebuilds it with the new sizes. TextWidth and TextHeight give the
 * run's measured size. GetTextGeometry and TextGeometry build its outline at an origin, and
 * TextGeometry also applies FontAttr.Vertical within Height.
 */
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Utils;
using log4net;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Texts
{
    public class TextBody
    {
        /// <summary>
        /// 起始位置
        /// </summary>
        private Point location = new Point();
        private readonly FontAttr fontAttr;
        /// <summary>
        /// NaN means no wrapping. A number becomes MaxTextWidth and turns on FontAttr.Text_align.
        /// </summary>
        private double width;
        /// <summary>
        /// NaN means TextGeometry applies no vertical alignment.
        /// </summary>
        private double height;
        private readonly string text;
        private FormattedText formattedText;
        /// <summary>
        /// Private and set only by its initializer, so Scal stays 1 within this class.
        /// </summary>
        private double scal = 1;

        public double Scal => scal;

        /// <summary>
        /// 字体属性
        /// </summary>
        public FontAttr FontAttr => fontAttr;

        /// <summary>
        /// 文本区域宽度
        /// </summary>
        public double Width
        {
            get { return width; }
            set
            {
                if (this.width != value)
                {
                    this.width = value;
                    this.formattedText = null;
                }
            }
        }

        /// <summary>
        /// 文本区域高度
        /// </summary>
        public double Height
        {
            get { return height; }
            set
            {
                if (height != value)
                {
                    height = value;
                    this.formattedText = null;
                }
            }
        }

        /// <summary>
        /// 文本
        /// </summary>
        public string Text { get => text; }

        public Point Location
        {
            get { return location; }
            set
            {
                if (location != value)
                {
                    this.location = value;
                }
            }
        }

        /// <summary>
        /// Reference points offset from Location by half or all of Width or Height; with a NaN size
        /// their coordinates come out NaN.
        /// </summary>
        public Point AlignCenter => this.Location + new Vector(this.Width / 2, 0);

        public Point AlignRight => this.Location + new Vector(this.Width, 0);

        public Point VerticalCenter => this.Location + new Vector(0, this.Height / 2);

        public Point VeiticalButtom => this.Location + new Vector(0, this.Height);

        public FormattedText FormattedText
        {
            get
            {
                if (this.formattedText == null)
                {
                    this.UpdateTextFormatte();
                }
                return this.formattedText;
            }
        }

        public Geometry TextGeometry
        {
            get
            {
                var bgnPt = Location;
                if (!double.IsNaN(Height))
                {
                    // Slack between the box height and the text height: Height 50 and TextHeight
                    // 30 give 20, so Center draws 10 lower and Bottom 20 lower.
                    var offset = Height - this.TextHeight;
                    switch (FontAttr.Vertical)
                    {
                        case System.Windows.VerticalAlignment.Top:
                            break;
                        case System.Windows.VerticalAlignment.Center:
                            bgnPt.Offset(0, offset / 2);
                            break;
                        case System.Windows.VerticalAlignment.Bottom:
                            bgnPt.Offset(0, offset);
                            break;
                        default:
                            break;
                    }
                }

                return (this.FormattedText).BuildGeometry(bgnPt);
            }
        }

        public double TextWidth
        {
            // The constructors replace empty text with a space, so in practice these measure the
            // FormattedText, and a blank line is one space tall.
            get { if (string.IsNullOrEmpty(Text)) return 0; return this.FormattedText.Width; }
        }

        public double TextHeight
        {
            get { if (string.IsNullOrEmpty(Text)) return 0; return this.FormattedText.Height; }
        }

        public TextBody(string text)
        {
            this.location = new Point();
            this.fontAttr = FontAttr.DefaultFontAttr;
            // Sizes start as NaN: no wrap width and no vertical alignment.
            this.width = double.NaN;
            this.height = double.NaN;
            // Null or empty text becomes a single space, so every run has a FormattedText to
            // measure.
            if (string.IsNullOrEmpty(text))
            {
                text = " ";
            }
            this.text = text;
        }

        public TextBody(string text, FontAttr attr) : this(text)
        {
            this.fontAttr = attr;
        }

        public TextBody(string text, FontAttr attr, Point location) : this(text, attr)
        {
            this.location = location;
        }

        public Geometry GetTextGeometry(Point origin)
        {
            // The origin is divided by Scal, which leaves it unchanged while Scal is 1.
            origin = new Point(origin.X / this.Scal, origin.Y / this.Scal);
            if (string.IsNullOrEmpty(this.Text)) return null;
            return (this.FormattedText).BuildGeometry(origin);
        }

        private void UpdateTextFormatte()
        {
            // Trimming is off, so wrapped text is never cut short with an ellipsis. Alignment is
            // set only together with a wrap width.
            if (!string.IsNullOrEmpty(this.Text))
            {
                var typeface = new Typeface(
                        new FontFamily(this.FontAttr.Font_family),
                        this.FontAttr.Font_style,
                        this.FontAttr.Font_weight,
                        this.FontAttr.Font_stretch);
                this.formattedText = new FormattedText(this.Text,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    this.FontAttr.Font_size,
                    this.FontAttr.Color)
                {
                    Trimming = TextTrimming.None,
                };

                if (!double.IsNaN(Width))
                {
                    this.formattedText.MaxTextWidth = Width;
                    this.formattedText.TextAlignment = this.FontAttr.Text_align;
                }
                if (this.FontAttr.UnderLine)
                {
                    this.formattedText.SetTextDecorations(TextDecorations.Underline);
                }
            }
        }
    }

}
