/*
 * Models a text shape whose content is kept as strings separated by Tbreak markers, and lays it
 * out into a WPF geometry. UpdateGeometry turns the content into TextBody runs, measures them with
 * UpdateTextSize into TextWidth and TextHeight, places them from GetTextLocation and clears
 * RenderSize. Bound then rebuilds RenderSize from the measured size plus Padding. MoveTo handles
 * moves and resizes, scaling the font from a snapshot taken at the start of a Right or Bottom
 * resize. RefleshOpera clears that snapshot at the end of an operation and returns the box to
 * automatic height, which a negative Height stands for.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Enums;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Texts
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Text : FontAtom
    {
        /// <summary>
        /// 文字最大字体字重
        /// </summary>
        private const double MaxFontWite = 357913d;

        public override ShapeType Name
        {
            get { return ShapeType.text; }
        }

        public string Id { get; private set; }

        /// <summary>
        /// Shared counter for Id: each new Text takes the current value and then increments it, so
        /// Ids run text1, text2 and so on across all instances.
        /// </summary>
        public static int TextIndex = 1;

        /// <summary>
        /// Cached box size at the origin. Rect.Empty means Bound must rebuild it, and every layout
        /// change resets it to Empty.
        /// </summary>
        private Rect renderSize = Rect.Empty;

        /// <summary>
        /// 外边距
        /// </summary>
        private Thickness padding;

        /// <summary>
        /// The width set through ActualWidth is the wrap width given to every TextBody. A zero
        /// component means no limit.
        /// </summary>
        private Size maxTextSize;

        /// <summary>
        /// Recomputed by ActualWidth as floor(2 × width / font size); for example, width 100 at
        /// font size 20 gives 10.
        /// </summary>
        private long maxLineCount;

        /// <summary>
        /// 文本框 文本宽度
        /// </summary>
        public double TextWidth
        {
            get { return textWidth; }
            private set
            {
                if (this.textWidth != value)
                {
                    this.textWidth = value;
                }
            }
        }

        public double TextHeight
        {
            get { return textHeight; }
            private set
            {
                if (this.textHeight != value)
                {
                    this.textHeight = value;
                }
            }
        }

        public override Rect Bound
        {
            get
            {
                try
                {
                    // A measured height of zero or less means layout has not run yet, so it is run
                    // first to fill textWidth and textHeight.
                    if (textHeight <= 0)
                    {
                        UpdateGeometry();
                    }
                    if (RenderSize.IsEmpty)
                    {
                        // Width is the wrap width when one is set, else the measured text width,
                        // plus left and right padding. Text 80 wide at font size 20 gives 80 +
                        // 12.8 + 12.8 = 105.6.
                        double width = textWidth;
                        if (maxTextSize.Width > 0)
                        {
                            width = maxTextSize.Width;
                        }
                        width += Padding.Left + Padding.Right;
                        // A non-negative Height is used as is. A negative one means automatic
                        // height, taken from the measured text (or a positive max height) plus top
                        // and bottom padding.
                        double height = Height;
                        if (height < 0)
                        {
                            height = textHeight;
                            if (maxTextSize.Height > 0)
                            {
                                height = maxTextSize.Height;
                            }
                            height += Padding.Top + Padding.Bottom;
                        }

                        RenderSize = new Rect(new Size(width, height));
                    }
                    // The cached size is placed at Location. Any exception is written to the
                    // console, and Rect.Empty is returned instead.
                    return new Rect(this.Location, new Vector(this.RenderSize.Width, this.RenderSize.Height));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                return Rect.Empty;
            }
        }

        public override bool CanRotate => true;

        /// <summary>
        /// 实际文本宽度
        /// </summary>
        [JsonProperty("actualwidth")]
        public double ActualWidth
        {
            set
            {
                // Work is done only when the value changes. The value is clamped to
                // 0..MaxFontWite, and the line count is recomputed from the current font size.
                if (maxTextSize.Width != value)
                {
                    value = Math.Max(0, value);
                    value = Math.Min(MaxFontWite, value);
                    this.maxTextSize.Width = value;
                    Console.WriteLine("ActualWidth:" + value);
                    this.maxLineCount = (int)Math.Floor(2 * ActualWidth / this.FontAttr.Font_size);
                    Console.WriteLine("ActualWidth MaxLineCount: {0}", maxLineCount);
                }
            }
            get { return maxTextSize.Width; }
        }

        [JsonProperty("text")]
        public string StrText
        {
            set
            {
                // StrArray is rebuilt from scratch. The value is split on CRLF, each piece loses
                // trailing whitespace, and a Tbreak goes between pieces, so "ab\r\ncd " becomes
                // "ab", Tbreak, "cd". A null or empty value leaves StrArray empty.
                StrArray.Clear();
                if (!string.IsNullOrEmpty(value))
                {
                    foreach (var item in value.Split(new string[] { "\r\n" }, StringSplitOptions.None))
                    {
                        if (StrArray.Count > 0)
                        {
                            StrArray.Add(new Tbreak());
                        }
                        StrArray.Add(item.TrimEnd());
                    }
                }
            }
            get
            {
                // Joins the items back, turning each Tbreak into a new line and skipping nulls, so
                // the result mirrors what the setter split.
                StringBuilder strBuilder = new StringBuilder();
                foreach (var item in StrArray)
                {
                    if (item != null)
                    {
                        if (item is Tbreak)
                        {
                            strBuilder.AppendLine();
                        }
                        else
                        {
                            strBuilder.Append(item.ToString());
                        }
                    }
                }
                return strBuilder.ToString();
            }
        }

        public override MenuType MenuType
        {
            get
            {
                // While editing, only the Rectangle menu is offered; otherwise the full set,
                // including resize, rotate and text menus, is offered.
                if (IsEditing)
                {
                    return MenuType.Rectangle;   // 编辑文字菜单
                }
                return MenuType.Common | MenuType.Resize | MenuType.Rotating | MenuType.Zoom | MenuType.Eraser | MenuType.Text;  //正常  
            }
        }

        public bool HasSize
        {
            get
            {
                return this.Width > 0;
            }
        }

        /// <summary>
        /// 文本外边距
        /// </summary>
        public Thickness Padding
        {
            get { return padding; }
            private set
            {
                padding = value;
            }
        }

        public Rect RenderSize
        {
            get { return this.renderSize; }
            set
            {
                this.renderSize = value;
            }
        }

        public override PageParameter PagePara
        {
            set
            {
                // After the base stores the value, it is pushed to each Shape in StrArray, with
                // Tbreak markers skipped.
                base.PagePara = value;

                foreach (object item in StrArray)
                {
                    Shape shape = item as Shape;
                    if (shape != null && !(shape is Tbreak))
                    {
                        shape.PagePara = PagePara;
                    }
                }
            }
        }

        /// <summary>
        /// Snapshot of font size, bound and padding, taken at the first step of a Right or Bottom
        /// resize. A value of -1 means no snapshot; RefleshOpera clears it.
        /// </summary>
        private double downFontsizeCatch = -1.0;
        private Rect downRectCatch = Rect.Empty;
        private Thickness downPadding;
        private readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public Text()
        {
            string tName = Name.ToString();
            Id = tName + TextIndex++;
            // Padding is 0.64 × font size on the left and right and one font size on top and
            // bottom, for example 12.8 and 20 at font size 20.
            this.Padding = new Thickness(this.FontAttr.Font_size * 0.64, this.FontAttr.Font_size, this.FontAttr.Font_size * 0.64, this.FontAttr.Font_size);
        }

        public override Shape Clone()
        {
            // Copies the attributes, text, size, rotation, wrap width and padding onto the base
            // clone. Setting StrText rebuilds the clone's own StrArray from the joined text.
            Text text = base.Clone() as Text;
            text.AtomAttr = AtomAttr.Clone();
            text.StrText = this.StrText.Clone().ToString();
            text.Height = this.Height;
            text.Width = this.Width;
            text.Rotate = this.Rotate;
            text.Location = this.Location;
            text.maxTextSize = this.maxTextSize;
            text.LineColor = this.LineColor;
            text.LineSize = this.LineSize;
            text.UnionAtoms = this.UnionAtoms;
            text.Owner = Owner;
            text.Padding = Padding;
            return text;
        }

        public override string ToString()
        {
            // Serializes the members marked for JSON, such as actualwidth and text; ShapeEquals
            // compares these strings.
            return JsonConvert.SerializeObject(this);
        }

        public override bool ShapeEquals(object obj)
        {
            // Two shapes are equal when their JSON strings match; a null obj is compared as an
            // empty string.
            string v1 = (obj ?? "").ToString();
            string v2 = Clone()?.ToString() ?? "";
            return String.Equals(v1, v2);
        }

        public override void MoveTo(Rect newRect, int index = 0)
        {
            var dire = newRect.Location - this.Location;
            var center = newRect.Center();
            var lC = this.Location;
            // Scale is the new width over the current bound width, except for index 6, where it
            // stays 1.
            double scal = 1;
            if (index != 6)
            {
                scal = newRect.Size.Width / this.Bound.Width;
            }
            Location = newRect.Location;
            // A size unchanged to 5 decimals means a plain move: the shape is translated, and the
            // method stops early if Location already matches, keeping the current geometry.
            if (Math.Round(newRect.Width, 5).AreClose(Math.Round(Bound.Width, 5))
                && Math.Round(newRect.Height, 5).AreClose(Math.Round(Bound.Height, 5)))
            {
                this.Translate(dire, 1, lC, center, index, Rotate);
                if (this.Location.AreClose(newRect.Location))
                {
                    return;
                }
            }
            else
            {
                double reg = Math.Round(newRect.Width, 7);
                // For Right or Bottom handles the font scales with the width. The scale always
                // comes from the first-step snapshot, so repeated calls in one drag don't
                // compound. Snapshot width 200, font 20 and new width 300 give scale 1.5, font 30,
                // side padding ×1.5, and top and bottom padding 30.
                if (index == (int)ControlIdentifier.Right || index == (int)ControlIdentifier.Bottom)
                {
                    if (downFontsizeCatch < 0)
                    {
                        downFontsizeCatch = FontAttr.Font_size;
                        downRectCatch = Bound;
                        this.downPadding = Padding;
                    }
                    double scla = reg / downRectCatch.Width;
                    this.FontAttr.Font_size = downFontsizeCatch * scla;
                    Padding = new Thickness(
                        this.downPadding.Left * scla,
                        this.FontAttr.Font_size,
                        this.downPadding.Right * scla,
                        this.FontAttr.Font_size);
                }
                // The wrap width never drops below the width of one character at the current font,
                // even when the box is narrower than its side padding.
                var fontWidth = ControlsTool.GetFontWidth(FontAttr.Font_size, FontAttr.Font_family);
                this.ActualWidth = Math.Max(fontWidth, reg - (Padding.Left + Padding.Right));

                // RenderSize is cleared so Bound measures the new size.
                RenderSize = Rect.Empty;
                Width = reg;
                Height = newRect.Height;
            }
            // Clearing Geometry before translating forces it to be rebuilt.
            this.Geometry = null;
            this.Translate(dire, scal, lC, center, index, Rotate);
        }

        /// <summary>
        /// 字体
        /// </summary>
        internal void UpdateFontSize(double fontSize)
        {
            // Unlike the constructor, side padding is rounded to whole units: font size 20 gives
            // 13 rather than 12.8.
            FontAttr.Font_size = fontSize;
            this.Padding = new Thickness(
                Math.Round(this.FontAttr.Font_size * 0.64),
                this.FontAttr.Font_size,
                Math.Round(this.FontAttr.Font_size * 0.64),
                this.FontAttr.Font_size);
        }

        public override void UpdateGeometry()
        {

            // Layout runs only on the thread whose managed id is 1, and only when Dirty is set;
            // otherwise the existing geometry is kept.
            if (Thread.CurrentThread.ManagedThreadId != 1)
            {
                return;
            }
            if (!Dirty)
            {
                return;
            }

            // With no wrap width and more than 20 characters, the wrap width becomes the measured
            // width of the text's first 40 GB2312 bytes plus 2, so long text wraps instead of
            // forming one line.
            if (StrText.Length > 20 && ActualWidth == 0)
            {
                var bgkArr = Encoding.GetEncoding("GB2312").GetBytes(StrText);
                if (bgkArr.Length > 40)
                {
                    var str = Encoding.GetEncoding("GB2312").GetString(bgkArr, 0, 40).Trim();
                    this.ActualWidth = ControlsTool.GetStringWidth(str, this.FontAttr.Font_size, this.FontAttr.Font_family) + 2;
                }
            }
            // A positive box Width overrides that: the wrap width becomes Width minus side
            // padding, but at least one character wide.
            if (Width > 0)
            {
                var reg = Width - Padding.Right - Padding.Left;
                var fontWidth = ControlsTool.GetFontWidth(FontAttr.Font_size, FontAttr.Font_family);
                this.ActualWidth = Math.Max(reg, fontWidth);
            }

            var tbArry = GetTextBody();

            UpdateTextSize(tbArry);

            var ldpt = GetTextLocation(Location);

            // 根据文本内容计算几何图形
            var geometryGroup = new GeometryGroup()
            {
                FillRule = FillRule.Nonzero
            };

            Point cDrawPt = ldpt;

            // maxHeight tracks the tallest run on the current line. At a Tbreak the pen returns to
            // the left edge and moves down by that height, never less than the height of a space,
            // so empty lines still take room.
            double maxHeight = 0;
            foreach (var item in tbArry)
            {
                if (item is Tbreak)
                {
                    var tb = new TextBody(" ", FontAttr);
                    maxHeight = Math.Max(maxHeight, tb.TextHeight);
                    cDrawPt.X = ldpt.X;
                    cDrawPt.Offset(0, maxHeight);
                    maxHeight = 0;
                    continue;
                }
                TextBody mTb = item as TextBody;
                // A run with no wrap width takes the measured TextWidth, and a wrapped run is
                // widened to at least TextWidth, so every run aligns within a common width.
                mTb.Width = double.IsNaN(mTb.Width) ? TextWidth : Math.Max(mTb.Width, TextWidth);
                var geo = mTb.GetTextGeometry(cDrawPt);
                if (geo != null)
                {
                    geometryGroup.Children.Add(geo);
                }
                maxHeight = Math.Max(maxHeight, mTb.TextHeight);
                cDrawPt.Offset(mTb.TextWidth, 0);
            }

            this.Geometry = geometryGroup;
            // Bound must rebuild its cached size from the new measurements.
            RenderSize = Rect.Empty;
        }

        /// <summary>
        /// Turns StrArray into TextBody runs and Tbreak markers, in order. Each string run wraps at
        /// the wrap width, or not at all (NaN) when none is set. Items of other types are dropped.
        /// </summary>
        private List<object> GetTextBody()
        {
            List<object> tbs = new List<object>();
            double counLine = 0;
            foreach (var item in StrArray)
            {
                if (item is string)
                {
                    var tb = new TextBody(item?.ToString() ?? "", FontAttr)
                    {
                        Width = maxTextSize.Width > 0 ? maxTextSize.Width : System.Double.NaN,
                        Height = maxTextSize.Height > 0 ? maxTextSize.Height : System.Double.NaN
                    };
                    counLine = Math.Max(Math.Floor(2 * tb.TextWidth / FontAttr.Font_size), counLine);
                    tbs.Add(tb);
                    continue;
                }
                if (item is Tbreak)
                {
                    tbs.Add(item);
                }
            }
            return tbs;
        }

        /// <summary>
        /// Returns the font size at which stext fits boxWidth, shrinking from maxFontsize but not
        /// below minFontsize. Text 400 wide at size 40 in a 300-wide box gives 30, raised to 32 if
        /// that is the minimum.
        /// </summary>
        private double CalculationScal(double minFontsize, double maxFontsize, double boxWidth, string stext)
        {
            double scale = 1;
            var fmt = MeasureTextWidth(maxFontsize, stext);
            if (fmt.WidthIncludingTrailingWhitespace > boxWidth)
            {
                scale = boxWidth / fmt.WidthIncludingTrailingWhitespace;
            }
            else
            {
                scale = 1;
            }
            return Math.Max(maxFontsize * scale, minFontsize);
        }

        /// <summary>
        /// Measures with the font family only; style, weight and stretch are always normal here.
        /// </summary>
        private FormattedText MeasureTextWidth(double fontSize, string stext)
        {
            return new FormattedText(stext,
                       CultureInfo.CurrentCulture,
                       FlowDirection.LeftToRight,
                       new Typeface(
                           new FontFamily(this.FontAttr.Font_family),
                           FontStyles.Normal,
                           FontWeights.Normal,
                           FontStretches.Normal)
                       ,
                       fontSize,
                       Brushes.Black);
        }

        private void UpdateTextSize(List<object> textBodys)
        {
            textHeight = 0;
            textWidth = 0;
            double w = 0;
            double h = 0;
            foreach (var item in textBodys)
            {
                if (item is Tbreak)
                {
                    TextBody tb = new TextBody(" ", FontAttr);
                    h = Math.Max(h, tb.TextHeight);
                    TextWidth = Math.Max(TextWidth, w);
                    w = 0;
                    TextHeight += h;
                    h = 0;
                    continue;
                }
                var ttb = item as TextBody;
                w = w + ttb.TextWidth;
                h = Math.Max(h, ttb.TextHeight);
            }
            TextHeight += h;
            TextWidth = Math.Max(TextWidth, w + 0.5);
            if (Double.IsNaN(Height))
            {
                Height = -1;
            }
        }

        /// <summary>
        /// Returns the top-left point where the text starts: bgnLoc, or Location when none is
        /// given, inset by the left and top padding.
        /// </summary>
        private Point GetTextLocation(Point? bgnLoc)
        {
            if (bgnLoc == null)
            {
                bgnLoc = Location;
            }
            var lc = bgnLoc +
                     new Vector(Padding.Left, Padding.Top);
            Point ldpt = lc.Value;
            // Vertical alignment shifts the origin only when the base Height is above 0, that is
            // in a fixed height box; the text is placed within the box less its top and bottom
            // padding.
            if (base.Height > 0)
            {
                // Free space inside the box: Height 100, padding 20 top and bottom and TextHeight
                // 30 give 30, so Bottom shifts the start by 30 and Center by 15.
                var dy = Height - Padding.Top - Padding.Bottom - TextHeight;
                switch (FontAttr.Vertical)
                {
                    case System.Windows.VerticalAlignment.Top:
                        break;
                    case System.Windows.VerticalAlignment.Bottom:
                        ldpt.Offset(0, dy);
                        break;
                    case System.Windows.VerticalAlignment.Center:
                        ldpt.Offset(0, dy / 2);
                        break;
                    default:
                        break;
                }
            }

            return ldpt;
        }

        public override AutomationPeer OnCreateAutomationPeer(Atom atom)
        {
            return new TextPeer(atom);
        }

        public override void RefleshOpera()
        {
            // Ends an operation: the resize snapshot is cleared so the next resize takes a fresh
            // one.
            downFontsizeCatch = -1;
            downRectCatch = Rect.Empty;
            base.RefleshOpera();
            if (Height > 0)
            {
                // When a fixed Height differs from the measured text height, the box switches to
                // automatic height. Location then moves by the gap between the new center and that
                // center rotated by Rotate about the old one, rounded to 3 decimals.
                if (this.TextHeight > Height || TextHeight < Height)
                {
                    var cCp = Bound.Center();
                    Height = -1;
                    RenderSize = Rect.Empty;
                    var matrix = Matrix.Identity;
                    matrix.RotateAt(Rotate, cCp.X, cCp.Y);
                    Point ncCp = Bound.Center();
                    var ofset = matrix.Transform(ncCp) - ncCp;
                    ofset = new Vector(Math.Round(ofset.X, 3), Math.Round(ofset.Y, 3));
                    Location += ofset;
                    // Geometry and scaling are reset and Dirty is set, so the next UpdateGeometry
                    // rebuilds the layout.
                    Geometry = null;
                    ScaleMatrix = Matrix.Identity;
                    this.Dirty = true;
                }
            }
            // Height ends at -1, meaning automatic height, in every case.
            Height = -1;
        }
    }
}
