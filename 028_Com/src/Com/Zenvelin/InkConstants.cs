/*
 * Holds process-wide, mutable ink settings: opacity, pen type, width and head-taper ratios, and
 * the number of trailing points shaped as a pen tip. The InkOperation methods read these values on
 * every geometry build, so a change takes effect on the next stroke that is rendered. Assigning
 * PenType also resets Opacity, MinWidthScal and StartPenScale together, so it should be set before
 * any of those are tuned by hand. None of the members are synchronised.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.Internal.Ink;

namespace Com.Zenvelin
{
    /// <summary>
    /// 墨迹常用的常量
    /// </summary>
    public static class InkConstants
    {
        public static double WeightRatio = 0.282d;
        /// <summary>
        /// Computed once from WeightRatio when the type is initialised, giving 0.718. Assigning
        /// WeightRatio later does not update it. GetCursize weights the new width by WeightRatio
        /// and the previous pressure by this value, so the two sum to 1 only while both keep their
        /// initial pairing.
        /// </summary>
        public static double PreWeightRatio = 1d - WeightRatio;
        /// <summary>
        /// 最小宽度比率
        /// </summary>
        public static double MinWidthScal
        {
            get { return _minWidthScale; }
            set { _minWidthScale = value; }
        }

        public static int ChineseBrushSegmentPointCount { get; set; }=1000;

        public static int ChineseBrushTipPointCount { get; set; }=8;

        public static double ChineseBrushMinHeadScal { get; set; } = 0.3d;
        /// <summary>
        /// 笔头的直径与笔身的直径比，保证变成细线后笔头的直径等于笔身的直径
        /// </summary>
        public static double MinHeadScal
        {
            get { return _minHeadScale; }
            set
            {
                // Any value is accepted. Head tapers run down to half of this value, so the
                // default of 0.3 gives a floor pressure of 0.15.
                if (_minHeadScale != value)
                {
                    _minHeadScale = value;
                }
            }
        }

        /// <summary>
        /// 最大宽度比率
        /// </summary>
        public static double MaxWidthScal = 1d;

        /// <summary>
        /// 最大长度Scale
        /// </summary>
        public static double MaxLengthScal = 10d;

        private static double _minWidthScale = 0.25d;
        /// <summary>
        /// 画笔透明度
        /// </summary>
        public static double Opacity
        {
            get { return _opacity; }
            set
            {
                // Example: 0 and 1 are both accepted, while 1.2 or -0.1 throws and leaves the
                // stored opacity unchanged.
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException("透明度范围的取值范围为0到1（包括0和1）");
                }
                _opacity = value;
            }
        }

        /// <summary>
        /// 后几个点的数量
        /// </summary>
        public static int RearPointCount
        {
            get { return rearPointCount; }
            set { rearPointCount = value; }
        }

        /// <summary>
        /// 开始画笔的比例
        /// </summary>
        public static double StartPenScale
        {
            get { return _startPenScale; }
            set { _startPenScale = value; }
        }
        /// <summary>
        /// The number of final points that InkOperation treats as the pen head. For a 20-point
        /// stroke, points 12 to 19 are tapered; a stroke of 8 points or fewer is tapered from index
        /// 0.
        /// </summary>
        private static int rearPointCount = 8;
        private static double _startPenScale = 1;
        private static double _opacity = 1;
        private static PenType _penType = PenType.StrokeLine;
        private static double _minHeadScale = 0.3d;
        readonly public static List<Color> colors = new List<Color> { Colors.Red, Colors.Green, Colors.Yellow };


        /// <summary>
        /// 安卓画笔的偏移量
        /// </summary>
        public static Size AndroidOffset
        {
            get { return androidOffset; }
            set { androidOffset = value; }
        }
        private static Size androidOffset = new Size(0,0);
        /// <summary>
        /// 画笔类型
        /// </summary>
        public static PenType PenType
        {
            get { return _penType; }
            set
            {
                // Assigning the current value does nothing, so manual changes to Opacity or
                // MinWidthScal survive setting the same pen type again.
                if (_penType != value)
                {
                    _penType = value;
                    // Goes through the Opacity setter, so its range check applies. HighlightPen
                    // gets 0.4 and every other type gets 1.
                    Opacity = _penType == PenType.HighlightPen ? 0.4d : 1d;
                    switch (_penType)
                    {
                        // Example: switching to StrokePlusLine gives Opacity 1, MinWidthScal 0.3
                        // and StartPenScale 1.25.
                        case PenType.StrokeLine:
                            MinWidthScal = 0.25d;
                            StartPenScale = 1.25d;
                            break;
                        case PenType.StrokePlusLine:
                            MinWidthScal = 0.3d;
                            StartPenScale = 1.25d;
                            break;
                        case PenType.HeadLine:
                        case PenType.PressurePen:
                            MinWidthScal = 1d;
                            StartPenScale = 1d;
                            break;
                        case PenType.PolyLine:
                            MinWidthScal = 1d;
                            StartPenScale = 1d;
                            break;
                        // Types without a case, such as HighlightPen, keep the MinWidthScal and
                        // StartPenScale left by the previous type.
                        default:
                            break;
                    }
                }
            }
        }

        public static Object StylusPlugInObject = null;

        public static int Version= 2;
    }
}
