/*
 * Wraps a plain rectangle as a whiteboard card, created at a size taken from the page parameter,
 * from saved info, or from four hot points.
 */
using Com.Zenvelin.MateFiles.Pages;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    public class RectangleCard : BasePlainGeometryCard
    {
        /// <summary>
        /// The initial size argument is parameter.Scal.Width, so the shape follows the page's
        /// current scale.
        /// </summary>
        public RectangleCard(WhiteBoardCanvas owner, PageParameter parameter) : base(new PlainRectangle(parameter.Scal.Width), owner, parameter)
        {

        }

        public RectangleCard(BasePlainSaveInfo info, WhiteBoardCanvas owner, PageParameter parameter, Point location) : base(new PlainRectangle(1), info, owner, parameter, location)
        {

        }


        /// <summary>
        /// hotPoints must hold at least four points; only the first four are used, in order.
        /// </summary>
        public RectangleCard(WhiteBoardCanvas owner, PageParameter parameter, Point location, List<Point> hotPoints, Brush brush) : base(new PlainRectangle(hotPoints[0], hotPoints[1], hotPoints[2], hotPoints[3]), owner, parameter, location, brush)
        {

        }
    }
}
