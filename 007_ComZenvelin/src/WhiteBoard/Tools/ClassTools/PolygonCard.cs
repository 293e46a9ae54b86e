/*
 * Wraps a plain polygon as a whiteboard card, built either from saved info or from an array of hot
 * points that is handed whole to the geometry.
 */
using Com.Zenvelin.MateFiles.Pages;
using System.Windows;
using System.Windows.Media;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    public class PolygonCard : BasePlainGeometryCard
    {

        public PolygonCard(BasePlainSaveInfo info, WhiteBoardCanvas owner, PageParameter parameter, Point location) : base(new PlainPolygon(), info, owner, parameter, location)
        {
        }

        public PolygonCard(WhiteBoardCanvas owner, PageParameter parameter, Point location, Point[] hotPoints, Brush brush) : base(new PlainPolygon(hotPoints), owner, parameter, location, brush)
        {
        }
    }
}
