/*
 * Defines a cylinder card that gives BaseSolidGeometryCard a new CylinderViewport3D; it differs
 * from the cone card only in its default size.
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
    public class CylinderCard : BaseSolidGeometryCard
    {
        public override Size DefaultSize
        {
            get
            {
                return new Size(249.985196255558, 331.284224830258);
            }
        }

        /// <summary>
        /// The viewport is built in the base-call argument, so each card gets its own instance
        /// before the base constructor runs.
        /// </summary>
        public CylinderCard(string json, ISaveInfo saveInfo, WhiteBoardCanvas owner, PageParameter parameter,Rect rect) :
            base(new CylinderViewport3D(), owner, parameter, json,saveInfo,rect)
        {
        }

        public CylinderCard(WhiteBoardCanvas owner, PageParameter parameter) :
            base(new CylinderViewport3D(), owner, parameter)
        {
        }
        /// <summary>
        /// Returns the same four flags as the cone card, combined with bitwise OR.
        /// </summary>
        protected override MenuType GetExpandMenuType()
        {
            return MenuType.shouQi | MenuType.close | MenuType.suoFang | MenuType.yinCang;
        }
    }

}
