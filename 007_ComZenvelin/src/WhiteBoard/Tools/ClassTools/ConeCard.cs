/*
 * Defines a cone card by handing a new ConeViewport3D to BaseSolidGeometryCard, along with the
 * owner canvas and page parameter; one constructor also forwards JSON, save info and a rectangle.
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
    public class ConeCard : BaseSolidGeometryCard
    {
        /// <summary>
        /// A fixed size, the same on every call, since the getter builds a new Size each time.
        /// </summary>
        public override Size DefaultSize
        {
            get
            {
                return new Size(245.231463995447, 326.4491731076);
            }
        }

        public ConeCard(string json, ISaveInfo saveInfo, WhiteBoardCanvas owner, PageParameter parameter,Rect rect) :
            base(new ConeViewport3D(), owner, parameter, json,saveInfo,rect)
        {
        }

        public ConeCard(WhiteBoardCanvas owner, PageParameter parameter) :
            base(new ConeViewport3D(), owner, parameter)
        {
        }
        /// <summary>
        /// The four MenuType flags are ORed into one value, so together they make up the expand
        /// menu.
        /// </summary>
        protected override MenuType GetExpandMenuType()
        {
            return MenuType.shouQi | MenuType.close | MenuType.suoFang | MenuType.yinCang;
        }
    }

}
