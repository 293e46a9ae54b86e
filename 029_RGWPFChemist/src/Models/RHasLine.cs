/*
 * Lays out an arrow with optional text lines above and below it as one box in a formula line.
 * CalcLocation fills any empty line, lays each line out through RWordUtil.Convert, and derives the
 * arrow and line coordinates and the overall size. It also adjusts the colour to the ruler. The
 * Top setter then lets a caller shift the whole box vertically while keeping the parts stacked
 * with 3.5 gaps. Clone and JSON carry only the lines, level, arrow type and colour data;
 * coordinates are rebuilt by layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RG.WPF.Chemist.Controls;
using RG.WPF.Chemist.Enums;
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Utils;
using RG.WPF.Toolkit.Utils;
using Newtonsoft.Json;
using RG.WPF.Chemist;

namespace RG.WPF.Chemist.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RHasLine : RBox
    {
        private double _top;

        public override double Top
        {
            get { return _top; }
            set
            {
                if (_top == ArrowTop)
                {
                    ArrowTop = value;
                }
                else
                {
                    TopTop = value;
                    ArrowTop = value + TopLine.Height + 3.5;
                }
                _top = value;
                BtmTop = ArrowTop + ArrowHeight + 3.5;
            }
        }

        public double FontSize { get; set; }

        #region Top和Btm都是重新计算后的值

        public double TopTop { get; set; }

        public double TopLeft { get; set; }

        public double BtmTop { get; set; }

        public double BtmLeft { get; set; }

        [JsonProperty("TopLine")]
        public RLine TopLine { get; set; }

        [JsonProperty("BtmLine")]
        public RLine BtmLine { get; set; }

        #endregion

        #region 重新计算后的值

        public double ArrowLeft { get; set; }

        public double ArrowTop { get; set; }

        public double ArrowWidth { get; set; }

        public double ArrowHeight { get; set; }

        #endregion

        [JsonProperty("Level")]
        public int Level { get; set; }

        [JsonProperty("ArrowType")]
        public ArrowType ArrowType { get; private set; }

        [JsonProperty("IsChangedColor")]
        public bool IsChangedColor { get; set; }

        [JsonProperty("ClassName")]
        public override string ClassName { get { return "RHasLine"; } }

        [JsonProperty("Foreground")]
        public string Foreground { get; set; } = ResUtil.TextMainBrushColor;

        public RHasLine(ArrowType type, int level)
        {
            ArrowType = type;
            Level = level;
            TopLine = new RLine(level);
            BtmLine = new RLine(level);
        }

        private RHasLine()
        {

        }

        public override IBox ToBox(IBoxLine line)
        {
            return new HasLineBox(line, this);
        }

        /// <summary>
        /// Compares level, arrow type and both lines; colour and the custom-colour flag are
        /// ignored, so two arrows that differ only in colour count as equal.
        /// </summary>
        public override bool IsEqual(RBox box)
        {
            if (box == null) return false;
            RHasLine hasLine = box as RHasLine;
            if (hasLine != null && Level == hasLine.Level
                && hasLine.ArrowType == ArrowType
                && TopLine.IsEqual(hasLine.TopLine)
                && BtmLine.IsEqual(hasLine.BtmLine))
            {
                return true;
            }
            return false;
        }

        public override bool CalcLocation(double left, double baseFontSize, double subFontSize, ConvertRuler ruler)
        {
            // An empty line gets a blank RText, so each line has at least one box to lay out.
            if (TopLine.Boxes.Count == 0)
            {
                TopLine.Add(new RText());
            }
            if (BtmLine.Boxes.Count == 0)
            {
                BtmLine.Add(new RText());
            }
            FontSize = baseFontSize;
            // Same colour swap as ColorChars.SwitchDefault: edit mode turns black, and white that
            // is not custom, into the main colour; show mode turns main into black.
            if (ruler == ConvertRuler.EditRuler)
            {
                if (Foreground == ResUtil.TextBlackBrushColor)
                {
                    Foreground = ResUtil.TextMainBrushColor;
                }
                else if (!IsChangedColor)
                {
                    if (Foreground == ResUtil.TextWhiteBrushColor)
                    {
                        Foreground = ResUtil.TextMainBrushColor;
                    }
                }
            }
            else if (ruler == ConvertRuler.ShowRuler)
            {
                if (Foreground == ResUtil.TextMainBrushColor)
                {
                    Foreground = ResUtil.TextBlackBrushColor;
                }
            }

            #region 更新Arrow位置

            var arrowWidth = ArrowElement.GetRenderWidth(baseFontSize);
            var arrowHeight = ArrowElement.GetRenderHeight(ArrowType, baseFontSize);

            // Scale factor relative to the standard font size; it is used only for the extra width
            // when text is wider than the arrow.
            double rate = baseFontSize / RLine.StandardBaseFontSize;

            #endregion

            #region 上下行

            // Convert lays out copies of the boxes, and only the first returned line is kept for
            // each of the top and bottom lines.
            IEnumerable<RLine> lines = RWordUtil.Convert(TopLine, ruler);
            TopLine = lines.First();
            double topTopLineWith = TopLine.Width;
            double topTopLineHeight = TopLine.Height;

            lines = RWordUtil.Convert(BtmLine, ruler);
            BtmLine = lines.First();
            var btmLineWidth = BtmLine.Width;
            var btmLineHeight = BtmLine.Height;

            #endregion

            #region 计算每一部分的位置

            ArrowLeft = left;
            // Centres the arrow vertically in the font height, so ArrowTop is negative when the
            // arrow is taller than the font.
            ArrowTop = FontUtil.GetFontHeight(baseFontSize) / 2 - arrowHeight / 2;
            ArrowHeight = arrowHeight;

            this.Left = ArrowLeft;

            // With a top line of zero height the box starts at the arrow. Otherwise the top line
            // sits 3.5 above the arrow and the box starts there. _top is written directly to skip
            // the Top setter's recalculation.
            if (topTopLineHeight == 0)
            {
                _top = ArrowTop;
            }
            else
            {
                TopTop = ArrowTop - 3.5 - topTopLineHeight;
                _top = TopTop;
            }

            // BtmTop is updated only when the bottom line has height; otherwise it keeps its
            // previous value.
            if (btmLineHeight != 0)
            {
                BtmTop = ArrowTop + arrowHeight + 3.5;
            }
            //最大宽度算出总体分式尺寸
            double maxWidth = arrowWidth;

            // The wider of the non-empty lines sets the width; with both lines empty it stays the
            // arrow's own width.
            if (topTopLineWith != 0 && btmLineWidth != 0)
            {
                maxWidth = Math.Max(topTopLineWith, btmLineWidth);
            }
            else if (topTopLineWith != 0)
            {
                maxWidth = topTopLineWith;
            }
            else if (btmLineWidth != 0)
            {
                maxWidth = btmLineWidth;
            }

            // Text wider than the arrow stretches the arrow to the text width plus 6 scaled units;
            // for example, text 80 wide over a 40-wide arrow gives 80 + 6 × rate.
            if (maxWidth <= arrowWidth)
            {
                ArrowWidth = arrowWidth;
            }
            else if (maxWidth > arrowWidth)
            {
                arrowWidth = maxWidth + 6 * rate;
                ArrowWidth = arrowWidth;
            }

            TopLeft = left + (arrowWidth - topTopLineWith) / 2;
            BtmLeft = left + (arrowWidth - btmLineWidth) / 2;

            // Total height is the arrow plus each non-empty line and its 3.5 gap; BoxWidth and
            // BoxHeight copy the final size.
            this.Width = ArrowWidth;
            this.Height = arrowHeight;
            if (topTopLineHeight != 0)
            {
                this.Height += (topTopLineHeight + 3.5);
            }
            if (btmLineHeight != 0)
            {
                Height += (btmLineHeight + 3.5);
            }

            this.BoxHeight = this.Height;
            this.BoxWidth = this.Width;
            #endregion
            return true;
        }

        /// <summary>
        /// Deep-copies both lines; computed positions are not copied, so the clone needs
        /// CalcLocation before it is drawn.
        /// </summary>
        public override RBox Clone()
        {
            return new RHasLine(ArrowType, Level)
            {
                ArrowType = this.ArrowType,
                Level = this.Level,
                TopLine = this.TopLine == null ? null : this.TopLine.Clone(),
                BtmLine = this.BtmLine == null ? null : this.BtmLine.Clone(),
                IsChangedColor = this.IsChangedColor,
                Foreground = this.Foreground
            };
        }

        /// <summary>
        /// Gives the arrow text, a space, then the top-line text and bottom-line text, each
        /// followed by a newline; a null line adds an empty string.
        /// </summary>
        public override string ToText()
        {
            return ArrowElement.ToText(ArrowType) + " " + TopLine?.ToText() + "\n" + BtmLine?.ToText() + "\n";
        }

        /// <summary>
        /// Releases both lines and sets them to null; CalcLocation and the Top setter both
        /// dereference the lines, so the box must not be laid out or moved afterwards.
        /// </summary>
        public override void Dispose()
        {
            TopLine?.Dispose();
            TopLine = null;
            BtmLine?.Dispose();
            BtmLine = null;
        }
    }
}
