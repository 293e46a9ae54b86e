/*
 * Wraps a plain pentagon as a whiteboard card, created at a size taken from the page parameter,
 * from saved info, or from five hot points.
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
    public class PentagonCard : BasePlainGeometryCard
    {
        /// <summary>
        /// The initial size argument is parameter.Scal.Width, so the shape follows the page's
        /// current scale.
        /// </summary>
        public PentagonCard(WhiteBoardCanvas owner, PageParameter parameter) : base(new PlainPentagon(parameter.Scal.Width), owner, parameter)
        {
        }

        public PentagonCard(BasePlainSaveInfo info, WhiteBoardCanvas owner, PageParameter parameter, Point location) : base(new PlainPentagon(1), info, owner, parameter, location)
        {
        }

        /// <summary>
        /// hotPoints must hold at least five points; only the first five are used, in order.
        /// </summary>
        public PentagonCard(WhiteBoardCanvas owner, PageParameter parameter, Point location, List<Point> hotPoints, Brush brush) : base(new PlainPentagon(hotPoints[0], hotPoints[1], hotPoints[2], hotPoints[3], hotPoints[4]), owner, parameter, location, brush)
        {
        }
    }
}
