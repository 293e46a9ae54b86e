/*
 * Wraps a plain hexagon as a whiteboard card, created at a size taken from the page parameter,
 * from saved info, or from six hot points.
 */
using Com.Zenvelin.MateFiles.Pages;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Controls.Geometry;
using RG.WPF.PlainGeometry.Model;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    public class HexagonCard : BasePlainGeometryCard
    {
        /// <summary>
        /// The initial size argument is parameter.Scal.Width, so the shape follows the page's
        /// current scale.
        /// </summary>
        public HexagonCard(WhiteBoardCanvas owner, PageParameter parameter) : base(new PlainHexagon(parameter.Scal.Width), owner, parameter)
        {
        }

        public HexagonCard(BasePlainSaveInfo info, WhiteBoardCanvas owner, PageParameter parameter, Point location) : base(new PlainHexagon(1), info, owner, parameter, location)
        {
        }


        /// <summary>
        /// hotPoints must hold at least six points; only the first six are used, in order.
        /// </summary>
        public HexagonCard(WhiteBoardCanvas owner, PageParameter parameter, Point location, List<Point> hotPoints, Brush brush) : base(new PlainHexagon(hotPoints[0], hotPoints[1], hotPoints[2], hotPoints[3], hotPoints[4], hotPoints[5]), owner, parameter, location, brush)
        {
        }
    }
}
