/*
 * Defines the layout presets that turn a formula line into sized, positioned boxes. For each
 * nesting level a preset gives a base font size, a sub font size and a padding, and it may add a
 * width limit and a fallback preset. The four presets are created on first access and then cached
 * as shared static instances. The private constructor allows no other instances, which lets other
 * code compare rulers by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RG.WPF.Chemist.Models
{
    //Item1:BaseFontSize,Item2:SubFontSize,Item3:Paddding（分式会用到）
    public class ConvertRuler
    {
        private static ConvertRuler _editRuler;
        private static ConvertRuler _formulaLimitRuler;
        private static ConvertRuler _formulaRuler;
        private static ConvertRuler _showRuler;

        public static ConvertRuler EditRuler
        {
            get
            {
                if (_editRuler == null)
                {
                    _editRuler = new ConvertRuler();
                    _editRuler.FontSizeRuler = new List<Tuple<double, double, double>>
                    {
                        new Tuple<double, double, double>(28, 18, 10),
                        new Tuple<double, double, double>(16, 12, 0)
                    };
                }
                return _editRuler;
            }
        }

        /// <summary>
        /// A single-level preset at 14/12 with a 300 width limit that drops empty boxes;
        /// FormulaRuler falls back to it.
        /// </summary>
        public static ConvertRuler FormulaLimitRuler
        {
            get
            {
                if (_formulaLimitRuler == null)
                {
                    _formulaLimitRuler = new ConvertRuler();
                    _formulaLimitRuler.FontSizeRuler = new List<Tuple<double, double, double>>
                    {
                        new Tuple<double, double, double>(14, 12,0)
                    };
                    _formulaLimitRuler.LimitWidth = 300;
                    _formulaLimitRuler.IsMustShowEmpty = false;
                }
                return _formulaLimitRuler;
            }
        }

        /// <summary>
        /// Tries 18/12 at level 0 first. When a level-0 line would pass 300, RWordUtil.CalcLocation
        /// lays the whole line out again with FormulaLimitRuler instead of wrapping. Reading this
        /// property also creates FormulaLimitRuler.
        /// </summary>
        public static ConvertRuler FormulaRuler
        {
            get
            {
                if (_formulaRuler == null)
                {
                    _formulaRuler = new ConvertRuler();
                    _formulaRuler.FontSizeRuler = new List<Tuple<double, double, double>>
                    {
                        new Tuple<double, double, double>(18, 12,0),
                        new Tuple<double, double, double>(14, 12,0)
                    };
                    _formulaRuler.LimitWidth = 300;
                    _formulaRuler.SwitchRuler = FormulaLimitRuler;
                    _formulaRuler.IsMustShowEmpty = false;
                    _formulaRuler.HasSwitchRuler = true;
                }
                return _formulaRuler;
            }
        }

        /// <summary>
        /// Large display sizes with no width limit; empty boxes are kept because IsMustShowEmpty
        /// stays true.
        /// </summary>
        public static ConvertRuler ShowRuler
        {
            get
            {
                if (_showRuler == null)
                {
                    _showRuler = new ConvertRuler();
                    _showRuler.FontSizeRuler = new List<Tuple<double, double, double>>
                    {
                        new Tuple<double, double, double>(88, 43, 0),
                        new Tuple<double, double, double>(56, 37, 0)
                    };
                }
                return _showRuler;
            }
        }

        /// <summary>
        /// Item1:BaseFontSize,Item2:SubFontSize,Item3:padding
        /// </summary>
        public List<Tuple<double, double, double>> FontSizeRuler { get; set; }

        public ConvertRuler SwitchRuler { get; set; }

        /// <summary>
        /// Null means no width limit; RWordUtil applies the limit only at level 0.
        /// </summary>
        public double? LimitWidth { get; set; }

        public bool HasSwitchRuler { get; set; }

        /// <summary>
        /// 是否必须显示空BOX
        /// </summary>
        public bool IsMustShowEmpty { get; set; } = true;

        private ConvertRuler() { }

        /// <summary>
        /// Any level past the last entry reuses the last entry, so deeper nesting keeps the
        /// smallest sizes; for example, EditRuler at level 3 returns (16, 12, 0).
        /// </summary>
        public Tuple<double, double, double> GetFontSize(int level)
        {
            if (FontSizeRuler.Count <= level)
            {
                level = FontSizeRuler.Count - 1;
            }
            return FontSizeRuler[level];
        }
    }
}
