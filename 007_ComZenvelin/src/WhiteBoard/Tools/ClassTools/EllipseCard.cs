/*
 * Wraps a plain ellipse as a whiteboard card, built either from saved info or from four hot
 * points.
 */
using Com.Zenvelin.MateFiles.Pages;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    public class EllipseCard : BasePlainGeometryCard
    {

        public EllipseCard(BasePlainSaveInfo info, WhiteBoardCanvas owner, PageParameter parameter, Point location) : base(new PlainEllipse(), info, owner, parameter, location)
        {
        }

        /// <summary>
        /// hotPoints must hold at least four points; only the first four are used, in order.
        /// </summary>
        public EllipseCard(WhiteBoardCanvas owner, PageParameter parameter, Point location, List<Point> hotPoints, Brush brush) : base(new PlainEllipse(hotPoints[0], hotPoints[1], hotPoints[2], hotPoints[3]), owner, parameter, location, brush)
        {
        }
    }
}
