/*
 * Draws the special characters of a ColorChar as stroked line geometry scaled from a 24-unit
 * design size, and reports the width each one takes in a line. The constructor records the type
 * and prepares the path figures. Each OnRender rebuilds the geometry for the given point and font
 * size before drawing, so one Symbol can be drawn at many positions. Space draws nothing but
 * reports the font's space width, and None draws nothing and has zero width.
 */
using System;
using System.Windows;
using System.Windows.Media;
using RG.WPF.Chemist.Controls;
using RG.WPF.Chemist.Utils;

namespace RG.WPF.Chemist.Models
{
    public class Symbol
    {
        private PathGeometry _pathGeometry;

        private PathFigure _firstPathFigure;
        private PathFigure _secondPathFigure;

        private SymbolType _type;

        /// <summary>
        /// Heat's single figure is closed, so two segments plus the closing stroke form a triangle.
        /// The arrows get a second figure here, but their update methods replace all figures on
        /// each render.
        /// </summary>
        public Symbol(SymbolType type)
        {
            _type = type;
            _firstPathFigure = new PathFigure();
            _pathGeometry = new PathGeometry();
            _pathGeometry.Figures.Add(_firstPathFigure);

            switch (type)
            {
                case SymbolType.Heat:
                    _firstPathFigure.IsClosed = true;
                    break;
                case SymbolType.UpArrow:
                case SymbolType.DownArrow:
                    _secondPathFigure = new PathFigure();
                    _pathGeometry.Figures.Add(_secondPathFigure);
                    break;
            }
        }

        public void OnRender(DrawingContext dcx, Point point, double fontSize, Brush foreground)
        {
            // None returns at once and Space falls through to draw nothing; the other types
            // rebuild their geometry and stroke it with no fill.
            if (dcx == null || _type == SymbolType.None)
                return;
            switch (_type)
            {
                case SymbolType.Space:
                    break;
                default:
                    this.UpdateGeometry(point, fontSize);
                    // Pen thickness scales with font size relative to ArrowElement's standard
                    // size, so strokes stay in proportion.
                    Pen pen = ArrowElement.UpdatePen(ArrowElement.StandardPenThickness * fontSize / ArrowElement.StandardFontSize, foreground);
                    dcx.DrawGeometry(null, pen, _pathGeometry);
                    break;
            }
        }

        /// <summary>
        /// Widths scale linearly with fontsize / 24; for example, at 48 the Heat triangle is 36
        /// wide and an arrow is 19.34 wide.
        /// </summary>
        public double GetWidth(double fontsize)
        {
            double rate = fontsize / 24;
            double unitWidth = 0;

            switch (_type)
            {
                case SymbolType.Heat:
                    unitWidth += 18 * rate;
                    break;
                case SymbolType.UpArrow:
                case SymbolType.DownArrow:
                    unitWidth += 9.67 * rate;
                    break;
                case SymbolType.Space:
                    unitWidth = FontUtil.GetFontWidth(" ", fontsize);
                    break;
            }

            return unitWidth;
        }

        private void UpdateGeometry(Point point, double fontsize)
        {
            switch (_type)
            {
                case SymbolType.Heat:
                    this.UpdateGeometryForHeat(point, fontsize);
                    break;
                case SymbolType.UpArrow:
                    this.UpdateGeometryForUpArrow(point, fontsize);
                    break;
                case SymbolType.DownArrow:
                    this.UpdateGeometryForDownArrow(point, fontsize);
                    break;
            }
        }

        /// <summary>
        /// The triangle is 18 by 14 at size 24 and is centred vertically in the font height. Its
        /// apex is at the horizontal centre, and its base runs from half a border in on the left to
        /// a full border in on the right. At size 24 that puts the apex at X + 9 and the base from
        /// X + 1 to X + 16.
        /// </summary>
        private void UpdateGeometryForHeat(Point point, double fontSize)
        {
            double rate = fontSize / 24;
            double triangleBorder = 2 * rate;
            double height = FontUtil.GetFontHeight(fontSize);

            double width = 18 * rate;
            double triangleHeight = 14 * rate;
            double halfBorder = triangleBorder / 2;
            double ex = width - triangleBorder;
            double triangleY = (height - triangleHeight) / 2;//计算实际输出文本的高度,从字符高度中确实triangle实际高度
            double by = triangleY + triangleHeight;

            this._firstPathFigure.Segments.Clear();
            this._firstPathFigure.StartPoint = new Point(point.X + width / 2, triangleY);
            this._firstPathFigure.Segments.Add(new LineSegment() { Point = new Point(point.X + ex, by) });
            this._firstPathFigure.Segments.Add(new LineSegment() { Point = new Point(point.X + halfBorder, by) });
        }

        /// <summary>
        /// Builds a chevron head with two strokes meeting at the tip and a shaft from the tip down
        /// to the bottom. The arrow is 21 tall at size 24 and centred in the font height. Fresh
        /// figures replace the old ones on every call.
        /// </summary>
        private void UpdateGeometryForUpArrow(Point point, double fontSize)
        {
            double rate = fontSize / 24;
            double height = FontUtil.GetFontHeight(fontSize);
            double arrowHeight = 21 * rate;
            double left = 1 * rate + point.X;
            double topOffset = (height - arrowHeight) / 2;

            double lsx = 1.08 * rate + left;
            double lsy = 4.25 * rate + topOffset;

            double lex = 3.91 * rate + left;
            double ley = 1.42 * rate + topOffset;

            double rex = 6.74 * rate + left;

            double lby = arrowHeight + topOffset;

            PathFigure pathFigure = new PathFigure() { StartPoint = new Point(lsx, lsy) };
            pathFigure.Segments.Add(new LineSegment() { Point = new Point(lex, ley) });
            pathFigure.Segments.Add(new LineSegment() { Point = new Point(rex, lsy) });

            PathFigure pf = new PathFigure() { StartPoint = new Point(lex, ley) };
            pf.Segments.Add(new LineSegment() { Point = new Point(lex, lby) });

            this._pathGeometry.Figures.Clear();
            this._pathGeometry.Figures.Add(pathFigure);
            this._pathGeometry.Figures.Add(pf);
        }

        /// <summary>
        /// Same shape flipped, with the shaft running from the top down to the tip. The tip sits
        /// 1.42 × rate above the bottom of the 21-unit box. The head's ends sit 2.83 × rate above
        /// the tip, the same head depth as the up arrow.
        /// </summary>
        private void UpdateGeometryForDownArrow(Point point, double fontSize)
        {
            double rate = fontSize / 24;
            double height = FontUtil.GetFontHeight(fontSize);
            double arrowHeight = 21 * rate;
            double left = 1 * rate + point.X;
            double topOffset = (height - arrowHeight) / 2;

            double lsx = 1.08 * rate + left;
            double lsy = 4.25 * rate;

            double lex = 3.91 * rate + left;
            double ley = 1.42 * rate;

            double rex = 6.74 * rate + left;

            double lby = arrowHeight - ley + topOffset;

            lsy = lby - Math.Abs(lsy - ley);

            ley = ley + topOffset;

            PathFigure pathFigure = new PathFigure() { StartPoint = new Point(lsx, lsy) };
            pathFigure.Segments.Add(new LineSegment() { Point = new Point(lex, lby) });
            pathFigure.Segments.Add(new LineSegment() { Point = new Point(rex, lsy) });

            PathFigure pf = new PathFigure() { StartPoint = new Point(lex, ley) };
            pf.Segments.Add(new LineSegment() { Point = new Point(lex, lby) });

            this._pathGeometry.Figures.Clear();
            this._pathGeometry.Figures.Add(pathFigure);
            this._pathGeometry.Figures.Add(pf);
        }
    }
}
