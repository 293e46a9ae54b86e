/*
 * Wraps a plain pie as a whiteboard card linked to the CircleCard it was switched from.
 * Circle-typed updates turn the pie back into a circle without uploading: a linked circle is
 * reused through its Undo, otherwise a new one is built from the info. Other updates go to the
 * base.
 */
using Com.Zenvelin.MateFiles.Pages;
using System.Windows;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.WhiteBoard.Enums;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;
using Com.Zenvelin.Plugin;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    public class PieCard : BasePlainGeometryCard
    {
        /// <summary>
        /// Circle this pie was swapped with; it is set by CircleCard.SwitchToPie or by
        /// SwitchToCircle.
        /// </summary>
        public CircleCard CircleCard { get; set; }

        public PieCard(BasePlainSaveInfo info, WhiteBoardCanvas owner, PageParameter parameter, Point location) : base(new PlainPie(), info, owner, parameter, location)
        {
        }

        public override void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {
            var plainInfo = info as BasePlainSaveInfo;
            if (plainInfo != null)
            {
                if (plainInfo.Type == PlainGeometryType.Circle)
                {
                    if (this.CircleCard == null)
                    {
                        SwitchToCircle(plainInfo);
                    }
                    else
                    {
                        this.CircleCard.Undo(this, false);
                    }
                }
                else
                {
                    base.UpdateData(info, isLocal, isRedoUndo);
                }
            }
        }

        /// <summary>
        /// Any earlier circle is unlinked before disposal so that its Dispose does not dispose this
        /// pie. A new circle is then built from info, linked both ways, and swapped into this pie's
        /// slot without uploading.
        /// </summary>
        public void SwitchToCircle(BasePlainSaveInfo info)
        {
            if (this.CircleCard != null)
            {
                this.CircleCard.PieCard = null;
                this.CircleCard.Dispose();
            }
            this.CircleCard = new CircleCard(info, Owner, PagePara, Location);
            this.CircleCard.PieCard = this;
            CircleCard.Replace(this.CircleCard, this, Owner, false);
        }
        /// <summary>
        /// Clears the circle's back link only if it points here, so the circle's Dispose does not
        /// come back to this card.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (this.CircleCard != null)
            {
                if (this.CircleCard.PieCard == this)
                {
                    this.CircleCard.PieCard = null;
                }
                this.CircleCard.Dispose();
            }
        }
    }
}
