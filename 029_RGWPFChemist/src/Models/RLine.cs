/*
 * Layout models for one line of a formula. RLine holds an ordered list of boxes and can rebuild a
 * UI line from them. RText, RSub and RSup carry colored characters, and their CalcLocation
 * measures them at the base or script font size and places them relative to the base text. RTop
 * stacks a script-size top text over a base-size bottom text. With CalcLocation, an empty box gets
 * zero size and returns false unless the ruler demands that empties be shown. RLine and RTop opt
 * in to JSON, so only their members marked JsonProperty are written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RG.WPF.Chemist.Controls;
using RG.WPF.Chemist.Enums;
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Utils;
using Newtonsoft.Json;

namespace RG.WPF.Chemist.Models
{
    /// <summary>
    ///     行对象
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class RLine : RTag
    {
        #region Properties

        /// <summary>
        ///     层级
        /// </summary>
        [JsonProperty(nameof(Level))]
        public int Level { get; set; }

        /// <summary>
        ///     基础字体大小
        /// </summary>
        public double BaseFontSize { get; set; }

        /// <summary>
        ///     下标字体大小
        /// </summary>
        public double SubFontSize { get; set; }

        /// <summary>
        ///     基础行的TOP值
        /// </summary>
        public double BaseLineTop { get; set; }

        /// <summary>
        ///     对象列表
        /// </summary>
        [JsonProperty(nameof(Boxes))]
        public List<RBox> Boxes { get; private set; }

        /// <summary>
        ///     索引器
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public RBox this[int i]
        {
            // Negative indices count from the end. For example, with 3 boxes, i = -1 becomes 2
            // (the last box) and i = 4 becomes 1. This works for any i from -Count upward. An
            // empty list returns null.
            get
            {
                if (Boxes.Count == 0) return null;
                i += Boxes.Count;
                i %= Boxes.Count;
                return Boxes[i];
            }
        }

        #endregion

        public static readonly double StandardBaseFontSize = 28;

        public static readonly double StandardScriptFontSize = 18;

        public RLine(int level = 0)
        {
            // Level is clamped to 0..3, so -2 becomes 0 and 5 becomes 3.
            level = level < 0 ? 0 : level;
            level = level > 3 ? 3 : level;
            Level = level;
            Boxes = new List<RBox>();
        }

        public void Clear()
        {
            Boxes.Clear();
        }

        public void Add(RBox box)
        {
            Boxes.Add(box);
        }

        public void Remove(RBox box)
        {
            Boxes.Remove(box);
        }

        public IBoxLine ToLine(IBoxLine line = null)
        {
            // Without a target line, the factory picks SubLine, EditLine or BoxLine from Level and
            // the current Owner.
            if (line == null)
                line = ChemistFactory.Create(Level);
            // IsStopUpdate stays true while the font sizes, position and boxes are replaced, and
            // is cleared only after the last box is inserted.
            line.IsStopUpdate = true;
            line.BaseLineTop = BaseLineTop;
            line.BaseFontSize = BaseFontSize;
            line.SubFontSize = SubFontSize;

            line.Left = this.Left;
            line.Top = this.Top;
            line.Clear();
            foreach (var box in Boxes) line.Insert(-1, box.ToBox(line));
            line.IsStopUpdate = false;
            return line;
        }

        public RLine Clone()
        {
            // Level, the boxes (each cloned) and the font sizes are copied. BaseLineTop, Left and
            // Top start at their defaults in the clone.
            var line = new RLine(Level);
            Boxes.ForEach(b => line.Add(b.Clone()));
            line.BaseFontSize = BaseFontSize;
            line.SubFontSize = SubFontSize;
            return line;
        }

        public string ToText()
        {
            var builder = new StringBuilder();
            // Each box's text is followed by a space, and the whole string is lower-cased. For
            // example, RText "Na" then RSup "+" gives "na + ", and an RTop adds "top ".
            foreach (var box in Boxes) builder.Append(box.ToText() + " ");
            return builder.ToString().ToLower();
        }

        public bool IsEqual(RLine line)
        {
            // Lines are equal only with the same count and pairwise-equal boxes in the same order.
            // line must not be null.
            var equal = Boxes.Count == line.Boxes.Count;
            if (equal)
                for (var i = 0; i < Boxes.Count; i++)
                {
                    equal = Boxes[i].IsEqual(line.Boxes[i]);
                    if (!equal) return false;
                }

            return equal;
        }

        public void Dispose()
        {
            foreach (var box in Boxes) box?.Dispose();
            Boxes.Clear();
        }
    }

    /// <summary>
    ///     下标对象
    /// </summary>
    public class RSub : RTextTag
    {
        public override string ClassName => "RSub";

        public override IBox ToBox(IBoxLine line)
        {
            return new SubBox(line, this);
        }

        public override RBox Clone()
        {
            return new RSub {ColorChars = ColorChars.Clone()};
        }

        public override bool CalcLocation(
            double left,
            double baseFontSize,
            double subFontSize,
            ConvertRuler ruler)
        {
            var result = base.CalcLocation(left, baseFontSize, subFontSize, ruler);
            if (result)
            {
                // Sizes come from the script font size. Top first aligns the bottom of the
                // subscript with the bottom of the base text. Any height above half the base
                // height then pushes it further down. For example, with base height 40 and
                // subscript height 26, Top = 14, and since 26 > 20 it becomes 20, so the box spans
                // 20..46.
                Width = ColorChars.GetColorCharsWidth(subFontSize);
                Height = FontUtil.GetFontHeight(subFontSize);

                BoxWidth = Width;
                BoxHeight = Height;

                var baseHeight = FontUtil.GetFontHeight(baseFontSize);
                var halfBaseHeight = baseHeight / 2;
                Top = baseHeight - Height;

                if (Height > halfBaseHeight) Top += Height - halfBaseHeight;
            }

            return result;
        }
    }

    /// <summary>
    ///     上标对象
    /// </summary>
    public class RSup : RTextTag
    {
        public override string ClassName => "RSup";

        public override IBox ToBox(IBoxLine line)
        {
            return new SuperBox(line, this);
        }

        public override RBox Clone()
        {
            return new RSup {ColorChars = ColorChars.Clone()};
        }

        public override bool CalcLocation(
            double left,
            double baseFontSize,
            double subFontSize,
            ConvertRuler ruler)
        {
            var result = base.CalcLocation(left, baseFontSize, subFontSize, ruler);
            if (result)
            {
                // When the superscript is at least half the base height, its bottom is placed at
                // the base's middle. For example, with base height 40 and superscript height 26,
                // Top = 20 - 26 = -6. A shorter superscript keeps whatever Top it already had.
                Width = ColorChars.GetColorCharsWidth(subFontSize);
                Height = FontUtil.GetFontHeight(subFontSize);

                BoxWidth = Width;
                BoxHeight = Height;

                var halfHeight = FontUtil.GetFontHeight(baseFontSize) / 2;
                if (Height >= halfHeight) Top = halfHeight - Height;
            }

            return result;
        }
    }

    /// <summary>
    ///     对象基类
    /// </summary>
    public abstract class RTag
    {
        /// <summary>
        /// Shared geometry for every model. Right and Bottom are derived from these values and are
        /// never stored.
        /// </summary>
        public virtual double Width { get; set; }

        public virtual double Height { get; set; }

        /// <summary>
        ///     左位置
        /// </summary>
        public virtual double Left { get; set; }

        /// <summary>
        ///     上位置
        /// </summary>
        public virtual double Top { get; set; }

        public double Right => Left + Width;

        public double Bottom => Top + Height;
    }

    /// <summary>
    ///     文本对象
    /// </summary>
    public class RText : RTextTag
    {
        public override string ClassName => "RText";

        public override IBox ToBox(IBoxLine line)
        {
            return new NormalBox(line, this);
        }

        public override RBox Clone()
        {
            return new RText {ColorChars = ColorChars.Clone()};
        }

        public override bool CalcLocation(
            double left,
            double baseFontSize,
            double subFontSize,
            ConvertRuler ruler)
        {
            var result = base.CalcLocation(left, baseFontSize, SubFontSize, ruler);
            if (result)
            {
                // Plain text is measured at the base font size, and its box size equals its text
                // size.
                Width = ColorChars.GetColorCharsWidth(baseFontSize);
                Height = FontUtil.GetFontHeight(baseFontSize);
                BoxWidth = Width;
                BoxHeight = Height;
            }

            return result;
        }
    }

    /// <summary>
    ///     带有颜色的文本
    /// </summary>
    public abstract class RTextTag : RBox
    {
        private ColorChars _colorChars;

        /// <summary>
        ///     带颜色的字符集合
        /// </summary>
        [JsonProperty(nameof(ColorChars))]
        public ColorChars ColorChars
        {
            // Created on first read, so the getter never returns null. After Dispose sets it to
            // null, the next read yields a fresh empty collection.
            get { return _colorChars ?? (_colorChars = new ColorChars()); }
            protected set { _colorChars = value; }
        }

        public void AppendText(string text)
        {
            // Adds one ColorChar per character. Null or empty text adds nothing.
            if (string.IsNullOrEmpty(text)) return;
            foreach (var c in text)
                ColorChars.Add(new ColorChar(c));
        }

        public override string ToText()
        {
            return ColorChars.ToText();
        }

        public override bool IsEqual(RBox box)
        {
            if (box == null) return false;
            // The runtime types must match exactly, so an RSub and an RSup with the same
            // characters are not equal.
            if (GetType() == box.GetType())
                if (box is RTextTag tag)
                    return ColorChars.IsEqual(tag.ColorChars);
            return false;
        }

        public override bool CalcLocation(
            double left,
            double baseFontSize,
            double subFontSize,
            ConvertRuler ruler)
        {
            // Defaults from the ruler are applied before measuring, and Left is set even when the
            // box ends up empty.
            ColorChars.SwitchDefault(ruler);
            Left = left;
            if (ColorChars.IsEmpty && !ruler.IsMustShowEmpty)
            {
                Width = 0;
                Height = 0;
                return false;
            }

            return true;
        }

        public override void Dispose()
        {
            ColorChars.Clear();
            ColorChars = null;
        }
    }

    /// <summary>
    ///     含有的顶部对象
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RTop : RBox
    {
        private double _top;

        /// <summary>
        ///     对象的上方字符
        /// </summary>
        [JsonProperty(nameof(TopColorChars))]
        public ColorChars TopColorChars { get; set; }

        /// <summary>
        ///     对象的下方
        /// </summary>
        [JsonProperty(nameof(BtmColorChars))]
        public ColorChars BtmColorChars { get; set; }

        /// <summary>
        ///     上标对象的高度
        /// </summary>
        public double TopHeight { get; set; }

        public override double Top
        {
            get { return _top; }
            set
            {
                // Setting Top moves the top text to that value and the bottom text below it by
                // TopHeight plus a 4 gap.
                TopTop = value;
                BtmTop = TopTop + TopHeight + 4;
                _top = value;
            }
        }

        public double TopLeft { get; set; }

        public double BtmLeft { get; set; }

        /// <summary>
        ///     上标元素的上距离
        /// </summary>
        public double TopTop { get; set; }

        /// <summary>
        ///     下标元素的下距离
        /// </summary>
        public double BtmTop { get; set; }

        /// <summary>
        ///     类型名称
        /// </summary>
        [JsonProperty(nameof(ClassName))]
        public override string ClassName => "RTop";

        public override IBox ToBox(IBoxLine line)
        {
            return new TopBox(line, this);
        }

        public override RBox Clone()
        {
            // Both character collections are cloned, so neither may be null.
            return new RTop {TopColorChars = TopColorChars.Clone(), BtmColorChars = BtmColorChars.Clone()};
        }

        public override string ToText()
        {
            // The text is the fixed word "Top", whatever the contents.
            return "Top";
        }

        public override bool IsEqual(RBox box)
        {
            if (box == null) return false;
            // Any RTop, including a subclass, is compared by both character collections.
            if (box is RTop rdown)
                if (TopColorChars.IsEqual(rdown.TopColorChars) &&
                    BtmColorChars.IsEqual(rdown.BtmColorChars))
                    return true;
            return false;
        }

        public override bool CalcLocation(double left, double baseFontSize, double subFontSize, ConvertRuler ruler)
        {
            TopColorChars?.SwitchDefault(ruler);
            BtmColorChars?.SwitchDefault(ruler);
            Left = left;

            // Unless the ruler forces empties to show, both collections must be non-null here.
            // Both empty gives zero size and false. An empty top lays out only the bottom text at
            // base size, with Top 0.
            if (!ruler.IsMustShowEmpty)
            {
                if (TopColorChars.IsEmpty && BtmColorChars.IsEmpty)
                {
                    Width = 0;
                    Height = 0;
                    return false;
                }

                if (TopColorChars.IsEmpty)
                {
                    Top = 0;
                    BtmLeft = Left;
                    BtmTop = Top;
                    Width = BtmColorChars.GetColorCharsWidth(baseFontSize);
                    Height = FontUtil.GetFontHeight(baseFontSize);
                    return true;
                }
            }

            // The full layout centers the narrower text over the wider one. For example, with top
            // width 30 and bottom width 50, BtmLeft = left, TopLeft = left + 10 and Width = 50.
            var topWidth = TopColorChars.GetColorCharsWidth(subFontSize);
            var topHeight = FontUtil.GetFontHeight(subFontSize);
            var btmWidth = BtmColorChars.GetColorCharsWidth(baseFontSize);
            var btmHeight = FontUtil.GetFontHeight(baseFontSize);

            TopHeight = topHeight;
            // The top text sits 4 above the bottom text, which rests at 0. For example, with a top
            // height of 26 and a base height of 40, TopTop = -30 and Height = 70.
            TopTop = -4 - topHeight;
            BtmTop = 0;

            if (topWidth > btmWidth)
            {
                TopLeft = left;
                BtmLeft = left + (topWidth - btmWidth) / 2;
                Width = topWidth;
            }
            else
            {
                BtmLeft = left;
                TopLeft = left + (btmWidth - topWidth) / 2;
                Width = btmWidth;
            }

            Height = topHeight + btmHeight + 4;
            // The backing field is assigned directly, skipping the Top setter, so BtmTop keeps the
            // 0 set above.
            _top = TopTop;

            BoxWidth = Width;
            BoxHeight = Height;

            return true;
        }

        public override void Dispose()
        {
            TopColorChars?.Clear();
            TopColorChars = null;
            BtmColorChars?.Clear();
            BtmColorChars = null;
        }
    }
}
