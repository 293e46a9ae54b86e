/*
 * Draws a chemistry relation sign (left arrow, right arrow, a pair of opposed half-arrows, or a
 * double bar) as stroked line geometry whose sizes scale from a 24-point reference by the ratio
 * fontsize / 24. The constructor fixes that ratio and the pen thickness. Measuring reports Length
 * by the type's scaled height, and each render rebuilds the path figures for the current type and
 * length before stroking them. Pens come from a static cache keyed by brush and thickness that all
 * instances share, so recoloring only swaps which cached pen an element uses.
 */
using RG.WPF.Chemist.Enums;
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Toolkit.Utils;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.Chemist.Controls
{
    /// <summary>
    /// 关系符元素
    /// </summary>
    public class ArrowElement : FrameworkElement
    {
        #region 常量
        /// <summary>
        /// Reference pen at the 24-point thickness with round joins and caps; UpdatePen builds new
        /// pens with the same settings.
        /// </summary>
        private static readonly Pen StandardPen = new Pen(ResUtil.TextMainBrush, StandardPenThickness)
        {
            LineJoin = PenLineJoin.Round,
            EndLineCap = PenLineCap.Round,
            StartLineCap = PenLineCap.Round
        };

        /// <summary>
        /// Static two-level cache, brush then thickness, shared by all instances and seeded with
        /// StandardPen; nothing in this class removes entries.
        /// </summary>
        public static readonly Dictionary<Brush, Dictionary<double, Pen>> Pens = new Dictionary<Brush, Dictionary<double, Pen>>
        {
            { ResUtil.TextMainBrush, new Dictionary<double, Pen>{ {StandardPenThickness, StandardPen} } }
        };

        /// <summary>
        /// The constants from here on are sizes at the 24-point reference; the drawing code
        /// multiplies each by _ratio.
        /// </summary>
        public const double StandardPenThickness = 2D;
        public const double StandardFontSize = 24D;
        public const double StandardLength = 20D;
        public const double StandardLineGap = 3D;
        public const double StandardMagicNumber = 5.33D;
        // 左右箭头的前端X坐标
        public const double StandardX1 = 1.42D;
        // 左右箭头的后端X坐标
        public const double StandardX2 = 4.25D;
        // 左右箭头的前端Y坐标
        public const double StandardY1 = 1.08D;
        // 左右箭头的Y平线
        public const double StandardY2 = 3.91D;
        // 左右箭头的Y坐标
        public const double StandardY3 = 6.74D;
        /// <summary>
        /// Height of the left and right arrows at 24 points; at font size 12 it becomes 7.67 * 0.5
        /// = 3.835.
        /// </summary>
        private const double StandardWidth = 4.83D;
        private const double StandardHeight = 7.67D;
        #endregion

        private Pen _pen;
        /// <summary>
        /// Font size divided by StandardFontSize, set once in the constructor; every scaled
        /// coordinate uses it.
        /// </summary>
        private double _ratio;
        private double _penThickness;
        private double _length = StandardLength;
        /// <summary>
        /// Reused across renders; its figures are cleared and refilled on each OnRender.
        /// </summary>
        private PathGeometry _pathGeometry;

        /// <summary>
        /// 箭头类型
        /// </summary>
        public ArrowType ArrowType { get; private set; }
        public bool IsChangedColor { get; set; } = false;

        /// <summary>
        /// 长度
        /// </summary>
        public double Length
        {
            get { return _length; }
            set
            {
                // Both drawing and measure are invalidated because the figures and the desired
                // width are built from Length; assigning the same value does nothing.
                if (_length != value)
                {
                    _length = value;
                    InvalidateVisual();
                    InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// 顶部位置
        /// </summary>
        public double Top
        {
            // These read and write the Canvas attached properties, so they only position the
            // element when its parent is a Canvas.
            get { return Canvas.GetTop(this); }
            set { Canvas.SetTop(this, value); }
        }

        /// <summary>
        /// 左边位置
        /// </summary>
        public double Left
        {
            get { return Canvas.GetLeft(this); }
            set { Canvas.SetLeft(this, value); }
        }

        /// <summary>
        /// 显示时的高度
        /// </summary>
        public double RenderHeight
        {
            get { return GetRenderHeight(ArrowType, _ratio, _penThickness); }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="arrowType"></param>
        /// <param name="fontsize"></param>
        /// <param name="brush"></param>
        public ArrowElement(ArrowType arrowType, double fontsize, Brush brush = null)
        {
            ArrowType = arrowType;
            _pathGeometry = new PathGeometry();
            // For example, fontsize 12 gives _ratio 0.5, so _penThickness below is 2 * 0.5 = 1.
            _ratio = fontsize / StandardFontSize;
            _length = GetRenderHeight(arrowType, fontsize);
            _penThickness = StandardPenThickness * _ratio;
            // A null brush falls back to ResUtil.TextMainBrush; because the pen comes from the
            // shared cache, instances with the same brush and thickness hold the same Pen object.
            _pen = UpdatePen(_penThickness, brush ?? ResUtil.TextMainBrush);
            InvalidateVisual();
        }

        /// <summary>
        /// 修改线宽与颜色
        /// </summary>
        /// <param name="penThickness"></param>
        /// <param name="brush"></param>
        public static Pen UpdatePen(double penThickness, Brush brush)
        {
            Pen pen;
            Dictionary<double, Pen> penDict;
            // A known brush gets a new pen only when this exact thickness is missing; an unknown
            // brush gets a new inner dictionary holding the new pen. Thickness keys compare as
            // exact doubles, so 1.0 and 1.0000001 produce two pens.
            if (Pens.TryGetValue(brush, out penDict))
            {
                if (!penDict.TryGetValue(penThickness, out pen))
                {
                    pen = new Pen(brush, penThickness)
                    {
                        LineJoin = PenLineJoin.Round,
                        EndLineCap = PenLineCap.Round,
                        StartLineCap = PenLineCap.Round
                    };
                    penDict.Add(penThickness, pen);
                }
            }
            else
            {
                pen = new Pen(brush, penThickness)
                {
                    LineJoin = PenLineJoin.Round,
                    EndLineCap = PenLineCap.Round,
                    StartLineCap = PenLineCap.Round
                };
                Pens.Add(brush, new Dictionary<double, Pen> { { penThickness, pen } });
            }
            return pen;
        }

        /// <summary>
        /// 计算箭头的高度(斜线的长度)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="fontsize"></param>
        /// <returns></returns>
        public static double GetRenderHeight(ArrowType type, double fontsize)
        {
            // Same scaling as the constructor: fontsize 36 gives ratio 1.5 and pen thickness 3.
            double ratio = fontsize / StandardFontSize;
            double penThickness = StandardPenThickness * ratio;
            return GetRenderHeight(type, ratio, penThickness);
        }

        public static double GetRenderWidth(double fontsize)
        {
            double ratio = fontsize / StandardFontSize;
            // For example, fontsize 12 gives 20 * 0.5 = 10.
            return StandardLength * ratio;
        }

        /// <summary>
        /// The double bar is two strokes plus the scaled gap, so at ratio 0.5 it is 1 * 2 + 3 * 0.5
        /// = 3.5 tall. Types not listed measure 0 tall.
        /// </summary>
        private static double GetRenderHeight(ArrowType type, double ratio, double penThickness)
        {
            switch (type)
            {
                case ArrowType.DoubleEqual:
                    return 12.67D * ratio;
                case ArrowType.Equal:
                    return penThickness * 2 + StandardLineGap * ratio;
                case ArrowType.LeftArrow:
                case ArrowType.RightArrow:
                    return StandardHeight * ratio;
                default:
                    return 0D;
            }
        }

        /// <summary>
        /// Maps each type to one display character; unlisted types give an empty string.
        /// </summary>
        public static string ToText(ArrowType type)
        {
            switch (type)
            {
                case ArrowType.DoubleEqual:
                    return "↔";
                case ArrowType.LeftArrow:
                    return "←";
                case ArrowType.RightArrow:
                    return "→";
                case ArrowType.Equal:
                    return "=";
                default:
                    return "";
            }
        }

        public bool ChangeColor(Brush oldBrush, Brush newBrush)
        {
            // A null oldBrush matches any current color. Otherwise the brushes are compared by
            // their string forms, so two distinct brush objects with the same text count as a
            // match. Returns true only when the pen was swapped.
            if (oldBrush == null || _pen.Brush.ToString() == oldBrush.ToString())
            {
                _pen = UpdatePen(_penThickness, newBrush);
                InvalidateVisual();
                return true;
            }
            return false;
        }

        protected override void OnRender(DrawingContext dcx)
        {
            base.OnRender(dcx);
            // The geometry is rebuilt on every render from the current ArrowType, Length and
            // _ratio, so a new Length shows once its setter's invalidation triggers a render.
            UpdateGeometry();
            if (_pathGeometry == null) return;
            // The fill is null, so only the strokes are drawn.
            dcx.DrawGeometry(null, _pen, _pathGeometry);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Ignores availableSize and asks for exactly Length by the type's scaled height.
            return new Size(Length, RenderHeight);
        }

        private void UpdateGeometry()
        {
            switch (ArrowType)
            {
                case ArrowType.LeftArrow:
                    UpdateGeometryByLeftArrow();
                    break;
                case ArrowType.RightArrow:
                    UpdateGeometryByRightArrow();
                    break;
                case ArrowType.DoubleEqual:
                    UpdateGeometryByDoubleEqual();
                    break;
                // Equal and any type not listed above both fall back to the two horizontal bars.
                case ArrowType.Equal:
                default:
                    UpdateGeometryByEqual();
                    break;
            }
        }

        private void UpdateGeometryByLeftArrow()
        {
            // x1 is the tip at the left, x2 the shaft's right end and x3 the x of both barbs; y2
            // is the shaft line, and y1 and y3 are the upper and lower barb ends.
            double x1 = StandardX1 * _ratio;
            double x2 = Length - x1;
            double x3 = StandardX2 * _ratio;
            double y1 = StandardY1 * _ratio;
            double y2 = StandardY2 * _ratio;
            double y3 = StandardY3 * _ratio;
            // The first figure runs along the shaft from right to left to the tip, then up to the
            // upper barb. The second draws the lower barb from the tip, so the tip is a shared
            // corner.
            PathFigure pf1 = new PathFigure { StartPoint = new Point(x2, y2) };
            pf1.Segments.Add(new LineSegment { Point = new Point(x1, y2) });
            pf1.Segments.Add(new LineSegment { Point = new Point(x3, y1) });

            PathFigure pf2 = new PathFigure() { StartPoint = new Point(x1, y2) };
            pf2.Segments.Add(new LineSegment { Point = new Point(x3, y3) });

            // Clearing first keeps figures from earlier renders from piling up in the reused
            // geometry.
            _pathGeometry.Figures.Clear();
            _pathGeometry.Figures.Add(pf1);
            _pathGeometry.Figures.Add(pf2);
        }

        private void UpdateGeometryByRightArrow()
        {
            double x1 = StandardX1 * _ratio;
            double x2 = Length - x1;
            // Mirror of the left arrow: the tip is at x2 = Length - x1 and the barbs are at Length
            // - StandardX2 * _ratio.
            double x3 = Length - StandardX2 * _ratio;
            double y1 = StandardY1 * _ratio;
            double y2 = StandardY2 * _ratio;
            double y3 = StandardY3 * _ratio;
            // Starts at the upper barb, goes down to the tip and back along the shaft; the second
            // figure adds the lower barb from the tip.
            PathFigure pf1 = new PathFigure { StartPoint = new Point(x3, y1) };
            pf1.Segments.Add(new LineSegment { Point = new Point(x2, y2) });
            pf1.Segments.Add(new LineSegment { Point = new Point(x1, y2) });

            PathFigure pf2 = new PathFigure() { StartPoint = new Point(x2, y2) };
            pf2.Segments.Add(new LineSegment { Point = new Point(x3, y3) });

            _pathGeometry.Figures.Clear();
            _pathGeometry.Figures.Add(pf1);
            _pathGeometry.Figures.Add(pf2);
        }

        private void UpdateGeometryByEqual()
        {
            // Insetting by half the pen thickness keeps each stroke inside the element's bounds.
            // At ratio 0.5 the thickness is 1 and the bars sit at y 0.5 and 3.5 - 0.5 = 3.0, which
            // leaves 3 * 0.5 = 1.5 clear between the strokes.
            double startX = _penThickness / 2;
            double startY = startX;
            double endX = Length - startX;
            double endY = RenderHeight - startY;
            PathFigure pf1 = new PathFigure { StartPoint = new Point(startX, startY) };
            pf1.Segments.Add(new LineSegment { Point = new Point(endX, startY) });

            PathFigure pf2 = new PathFigure() { StartPoint = new Point(startX, endY) };
            pf2.Segments.Add(new LineSegment { Point = new Point(endX, endY) });

            _pathGeometry.Figures.Clear();
            _pathGeometry.Figures.Add(pf1);
            _pathGeometry.Figures.Add(pf2);
        }

        private void UpdateGeometryByDoubleEqual()
        {
            // Two half-arrows: the upper bar runs left to right with a barb rising at its right
            // end, and the lower bar, shifted down by 5 * _ratio, runs right to left.
            double x1 = StandardX1;
            double x2 = StandardX2;
            x1 *= _ratio;
            x2 *= _ratio;
            double startX = x1;
            double endX = Length - x1;
            double startX2 = Length - x2;
            double y1 = StandardY1;
            double y2 = StandardY2;
            y1 *= _ratio;
            y2 *= _ratio;
            double magicNumber = 5D * _ratio;
            double y3 = y2 + magicNumber;
            double y4 = StandardY3 * _ratio + magicNumber;
            PathFigure path1 = new PathFigure { StartPoint = new Point(startX, y2) };
            path1.Segments.Add(new LineSegment { Point = new Point(endX, y2) });
            path1.Segments.Add(new LineSegment { Point = new Point(startX2, y1) });

            PathFigure path2 = new PathFigure() { StartPoint = new Point(endX, y3) };
            path2.Segments.Add(new LineSegment { Point = new Point(startX, y3) });
            // The lower bar's barb drops from its left end to (x2, y4).
            path2.Segments.Add(new LineSegment { Point = new Point(x2, y4) });

            _pathGeometry.Figures.Clear();
            _pathGeometry.Figures.Add(path1);
            _pathGeometry.Figures.Add(path2);
        }
    }
}
