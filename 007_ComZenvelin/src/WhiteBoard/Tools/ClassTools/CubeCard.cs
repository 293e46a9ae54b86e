/*
 * Defines a cube card by handing a new CubeViewport3D to BaseSolidGeometryCard in both
 * constructors; the longer one also forwards JSON, save info and a rectangle.
 */
using System.Windows;
using RG.WPF.SolidGeometry.Controls;
using RG.WPF.SolidGeometry.Model;
using Com.Zenvelin.WhiteBoard;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.Enums;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// Unlike the cone and cylinder cards, this class does not override GetExpandMenuType, so the
    /// base class's menu choice applies.
    /// </summary>
    public class CubeCard : BaseSolidGeometryCard
    {
        public override Size DefaultSize
        {
            get
            {
                return new Size(342.018835758624, 369.259431225757);
            }
        }

        public CubeCard(string json, ISaveInfo saveInfo, WhiteBoardCanvas owner, PageParameter parameter,Rect rect) :
            base(new CubeViewport3D(), owner, parameter, json,saveInfo,rect)
        {
        }

        public CubeCard(WhiteBoardCanvas owner, PageParameter parameter) :
            base(new CubeViewport3D(), owner, parameter)
        {
        }
    }

}
