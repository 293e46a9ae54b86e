/*
 * Wraps a plain right triangle as a whiteboard card, created either at a size taken from
 * parameter.Scal.Width or from saved info; there is no hot-point constructor.
 */
using Com.Zenvelin.MateFiles.Pages;
using System.Windows;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    public class RightTriangleCard : BasePlainGeometryCard
    {
        public RightTriangleCard(WhiteBoardCanvas owner, PageParameter parameter) : base(new PlainRightTriangle(parameter.Scal.Width), owner, parameter)
        {
        }

        public RightTriangleCard(BasePlainSaveInfo info, WhiteBoardCanvas owner, PageParameter parameter, Point location) : base(new PlainRightTriangle(1), info, owner, parameter, location)
        {
        }

    }
}
