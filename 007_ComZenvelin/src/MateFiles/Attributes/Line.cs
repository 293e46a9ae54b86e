using Com.Zenvelin.MateFiles.Shapes;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Attributes
{
    /// <summary>
    /// 轮廓线属性: 颜色、粗细和绘制方式。Transparent 表示颜色未设置 (见 ShapeConverter)。
    /// </summary>
    public class Line
    {
        /// <summary>
        /// 线条颜色
        /// </summary>
        public Color Stroke { get; set; } = Colors.Transparent;

        /// <summary>
        /// 线条粗细, 0 表示未设置
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// 绘制方式
        /// </summary>
        public PaintStyle PaintStyle { get; set; } = PaintStyle.Fill;

        /// <summary>
        /// 线宽换算到页面坐标时页面矩阵的 M11
        /// </summary>
        public double MatrixM11Value { get; set; } = 1;

        public Line Clone()
        {
            return (Line)MemberwiseClone();
        }

        public bool IsDefault()
        {
            return Stroke == Colors.Transparent && Width == 0 && PaintStyle == PaintStyle.Fill;
        }

        /// <summary>
        /// 获取画笔
        /// </summary>
        public Pen GetPen()
        {
            return new Pen(new SolidColorBrush(Stroke), Width < 0 ? 0 : Width);
        }

        /// <summary>
        /// 笔迹属性, 每次返回新对象, 调用者可以改它的笔尖变换
        /// </summary>
        public DrawingAttributes GetDrawingAttributes()
        {
            var width = Width > 0 ? Width : 4;
            return new DrawingAttributes()
            {
                Color = Stroke,
                Width = width,
                Height = width,
                StylusTip = StylusTip.Ellipse,
                FitToCurve = false,
                IgnorePressure = false,
            };
        }

        /// <summary>
        /// 毛笔笔迹属性
        /// </summary>
        public DrawingAttributes GetChineseBrushDrawingAttributes()
        {
            var attr = GetDrawingAttributes();
            attr.StylusTip = StylusTip.Rectangle;
            return attr;
        }

        /// <summary>
        /// 未设置的一方取另一方, 否则 overrideLine 中已设置的值覆盖 baseLine
        /// </summary>
        public static Line OverrideLine(Line baseLine, Line overrideLine)
        {
            if (baseLine == null || baseLine.IsDefault())
            {
                return overrideLine?.Clone();
            }
            if (overrideLine == null || overrideLine.IsDefault())
            {
                return baseLine.Clone();
            }
            var line = baseLine.Clone();
            if (overrideLine.Stroke != Colors.Transparent)
            {
                line.Stroke = overrideLine.Stroke;
            }
            if (overrideLine.Width != 0)
            {
                line.Width = overrideLine.Width;
                line.MatrixM11Value = overrideLine.MatrixM11Value;
            }
            line.PaintStyle = overrideLine.PaintStyle;
            return line;
        }
    }
}
