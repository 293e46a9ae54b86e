/*
 * Turns lines of boxes into laid-out lines using a ConvertRuler. Convert clones each non-null box
 * so the source line is left alone. CalcLocation then sizes each box from left to right with the
 * ruler's fonts for the line's level, and it wraps or switches ruler when a level-0 line passes
 * the width limit. Finally it normalises the vertical positions and stacks the resulting lines.
 * The document overload builds a BoxDocument or initialises an existing one for a word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RG.WPF.Chemist.Controls;
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;

namespace RG.WPF.Chemist.Utils
{
    public static class RWordUtil
    {
        /// <summary>
        /// 此方法会无视Bridge
        /// </summary>
        public static bool IsEqual(this RWord word1, RWord word2)
        {
            if (word1 == null || word2 == null)
            {
                return true;
            }

            if (word1.Line == null || word2.Line == null)
            {
                return true;
            }

            if (word1.Bridges == null || word2.Bridges == null)
            {
                return true;
            }

            return word1.Line.IsEqual(word2.Line);
        }

        public static IBoxDocument Convert(IBoxDocument document, RWord word, ConvertRuler ruler)
        {
            if (document == null)
                document = new BoxDocument(word, ruler);
            else
                BoxDocument.Init(document, word, ruler);
            return document;
        }

        /// <summary>
        /// Null boxes are skipped, and only the clones receive positions.
        /// </summary>
        public static IEnumerable<RLine> Convert(RLine line, ConvertRuler ruler)
        {
            List<RBox> tempBoxs = new List<RBox>();
            foreach (var box in line.Boxes)
            {
                if (box != null)
                {
                    tempBoxs.Add(box.Clone());
                }
            }

            return CalcLocation(line.Level, tempBoxs, ruler);
        }

        private static IEnumerable<RLine> CalcLocation(int level, List<RBox> boxes, ConvertRuler ruler)
        {
            var tuple = ruler.GetFontSize(level);
            var baseFontSize = tuple.Item1;
            var subFontSize = tuple.Item2;

            var padding = tuple.Item3;
            List<RLine> lines = new List<RLine>();
            RLine line = new RLine(level)
            {
                BaseFontSize = baseFontSize,
                SubFontSize = subFontSize
            };
            lines.Add(line);
            double left = padding;
            
            line.BaseLineTop = padding;

            for (int i = 0; i < boxes.Count; i++)
            {
                RBox box = boxes[i];
                box.BaseFontSize = baseFontSize;
                box.SubFontSize = subFontSize;
                box.CalcLocation(left, baseFontSize, subFontSize, ruler);
                // Boxes with zero width or height are left out unless the ruler must show empty
                // boxes.
                if (ruler.IsMustShowEmpty || (box.Height != 0 && box.Width != 0))
                {
                    line.Add(box);
                    if (level == 0)
                    {
                        if (ruler.LimitWidth.HasValue)
                        {
                            double boundary = left + box.Width;
                            // A box that ends past the limit, or exactly at it while it is not the
                            // last box, starts a new line; with a limit of 300, a box ending at
                            // 300 wraps unless it is the last box.
                            if (boundary > ruler.LimitWidth.Value || (boundary == ruler.LimitWidth.Value && i != boxes.Count - 1)) //某些地方相等竟然会是换行，所以这里判断一下
                            {
                                // With a fallback ruler, the whole line is laid out again from the
                                // first box instead of wrapping. FormulaLimitRuler has no
                                // fallback, so this recursion stops after one switch.
                                if (ruler.HasSwitchRuler)
                                {
                                    return CalcLocation(level, boxes, ruler.SwitchRuler);
                                }
                                // The overflowing box moves to a new line that starts again at the
                                // padding.
                                line.Remove(box);
                                line = new RLine(level);
                                line.BaseFontSize = baseFontSize;
                                line.SubFontSize = subFontSize;
                                line.Add(box);
                                lines.Add(line);
                                left = padding;
                                line.BaseLineTop = padding;
                                box.Left = left;
                            }
                        }
                    }

                    left += box.Width;
                }
            }

            //修正Top坐标
            double baseTop = 0;
            foreach (RLine ln in lines)
            {
                if (ln.Boxes.Any())
                {
                    // Shifts each line so its highest box sits at zero, moves the baseline by the
                    // same amount, then adds padding; for example, tops of -5 and 2 become 0 and 7
                    // before padding.
                    double subTop = ln.Boxes.Min(b => b.Top);
                    if (subTop != 0)
                    {
                        ln.Boxes.ForEach(b => b.Top = b.Top - subTop);
                        ln.BaseLineTop -= subTop;
                    }
                    if (padding != 0)
                    {
                        ln.Boxes.ForEach(b => b.Top = b.Top + padding);
                    }

                    if (ln.Boxes.Count != 0)
                    {
                        // Width runs to the last box's right edge plus padding, and height runs to
                        // the lowest bottom plus padding.
                        ln.Width = ln.Boxes.Last().Right + padding;
                        ln.Height = ln.Boxes.Max(b => b.Bottom) + padding;
                    }

                    // Lines stack downward with a 3.5 gap; a line with no boxes keeps its default
                    // Top and does not move the offset.
                    ln.Top = baseTop;
                    baseTop += ln.Height + 3.5; //每行间隔3.5
                }
            }

            return lines;
        }
    }
}
