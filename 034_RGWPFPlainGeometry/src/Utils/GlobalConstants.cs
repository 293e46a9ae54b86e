/*
 * Shared numeric and drawing constants for the geometry controls. They cover stroke and hit-area
 * widths, hit-distance gaps, unit axis vectors and a NaN point used as an "unset" marker. They
 * also include precomputed radians and trig ratios for 18, 30, 36, 54, 60 and 72 degrees, and wide
 * pens for outlining shapes. Static readonly fields are initialized in textual order, so each
 * RadianNN is ready before the SinNN that uses it, and DefaultOutlineThickness is set before the
 * pens read it.
 */
using System.Windows;
using System.Windows.Media;
using System;

namespace RG.WPF.PlainGeometry.Utils
{
    public static class GlobalConstants
    {
        public static readonly string PARTCenter = "PART_Center";

        /// <summary>
        /// 角度线宽
        /// </summary>
        public static readonly double DefaultLineWidth = 4;
        /// <summary>
        /// 热区线宽
        /// </summary>
        public static readonly double DefaultBackLineWidth = 32;
        /// <summary>
        /// 扩展边框
        /// </summary>
        public static readonly double DefaultOutlineThickness = 96;
        /// <summary>
        /// 边距
        /// </summary>
        public static readonly double DefaultBorderMargin = -42;

        /// <summary>
        /// SmallHitGap is the tolerance MathUtil.IsContact uses when deciding whether two circles
        /// touch.
        /// </summary>
        public static readonly double SmallHitGap = 14;

        public static readonly double MediumHitGap = 20;

        public static readonly double BigHitGap = 32;

        public static readonly Vector HorizontalVector = new Vector(1, 0);

        public static readonly Vector VerticalVector = new Vector(0, 1);

        /// <summary>
        /// Test for it with IsNaNPoint. Point equality compares doubles, and NaN never equals NaN,
        /// so == against this value is always false.
        /// </summary>
        public static readonly Point NaNPoint = new Point(Double.NaN, Double.NaN);

        /// <summary>
        /// 核心角度
        /// </summary>
        public static readonly double Radian18 = MathUtil.AngleToRadian(18);
        /// <summary>
        /// Computed through MathUtil at type initialization, e.g. 30 degrees gives about 0.5236
        /// radians.
        /// </summary>
        public static readonly double Radian30 = MathUtil.AngleToRadian(30);
        public static readonly double Radian36 = MathUtil.AngleToRadian(36);
        public static readonly double Radian54 = MathUtil.AngleToRadian(54);
        public static readonly double Radian60 = MathUtil.AngleToRadian(60);
        public static readonly double Radian72 = MathUtil.AngleToRadian(72);
        /// <summary>
        /// 常用比值
        /// </summary>
        public static readonly double Sin18 = Math.Sin(Radian18);
        public static readonly double Sin30 = Math.Sin(Radian30);
        public static readonly double Sin36 = Math.Sin(Radian36);
        public static readonly double Sin54 = Math.Sin(Radian54);
        public static readonly double Sin60 = Math.Sin(Radian60);
        public static readonly double Sin72 = Math.Sin(Radian72);
        /// <summary>
        /// Cos30 equals Sin60 (about 0.866). Tan60 is about 1.732 and Sin30 is 0.5.
        /// </summary>
        public static readonly double Cos30 = Math.Cos(Radian30);
        public static readonly double Tan60 = Math.Tan(Radian60);

        // 加宽画笔
        public static readonly Pen WiddenPenForPolygon = new Pen()
        {
            LineJoin = PenLineJoin.Round,
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            Thickness = DefaultOutlineThickness
        };

        /// <summary>
        /// Square caps extend the widened outline past both line ends by half the thickness (48),
        /// unlike the round caps of the polygon pen.
        /// </summary>
        public static readonly Pen WiddenPenForLine = new Pen()
        {
            StartLineCap = PenLineCap.Square,
            EndLineCap = PenLineCap.Square,
            Thickness = DefaultOutlineThickness
        };

        /// <summary>
        /// Each pen is one shared object. Changing a property on it affects every caller that uses
        /// it.
        /// </summary>
        public static readonly Pen WiddenPenForCircle = new Pen() { Thickness = DefaultOutlineThickness };
    }
}
