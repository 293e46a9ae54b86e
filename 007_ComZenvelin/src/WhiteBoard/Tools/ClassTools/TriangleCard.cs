/*
 * Wraps a plain triangle as a whiteboard card, created at a size taken from the page parameter,
 * from saved info, or from three hot points.
 */
using Com.Zenvelin.MateFiles.Pages;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    public class TriangleCard : BasePlainGeometryCard
    {
        /// <summary>
        /// The initial size argument is parameter.Scal.Width, so the shape follows the page's
        /// current scale.
        /// </summary>
        public TriangleCard(WhiteBoardCanvas owner, PageParameter parameter) : base(new PlainTriangle(parameter.Scal.Width), owner, parameter)
        {
        }

        public TriangleCard(BasePlainSaveInfo info, WhiteBoardCanvas owner, PageParameter parameter, Point location) : base(new PlainTriangle(1), info, owner, parameter, location)
        {
        }

        /// <summary>
        /// hotPoints must hold at least three points; only the first three are used, in order.
        /// </summary>
        public TriangleCard(WhiteBoardCanvas owner, PageParameter parameter, Point location, List<Point> hotPoints, Brush brush) : base(new PlainTriangle(hotPoints[0], hotPoints[1], hotPoints[2]), owner, parameter, location, brush)
        {
        }
    }
}
