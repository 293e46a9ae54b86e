/*
 * Wraps a plain circle geometry as a whiteboard card that can be swapped in place for a linked
 * PieCard and back again. SwitchToPie builds the pie from the circle's current save info and links
 * the two cards through their PieCard and CircleCard properties. It then calls Replace, which
 * moves union members across and puts the new card at the old card's index in both the page and
 * the canvas children. Undo, Redo and pie-typed UpdateData calls all reuse Replace, so local and
 * replayed swaps follow the same path.
 */
using Com.Zenvelin.MateFiles.Pages;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.WhiteBoard.Enums;
using System.Collections.Generic;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;
using Com.Zenvelin.Plugin;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    public class CircleCard : BasePlainGeometryCard
    {
        /// <summary>
        /// Pie that stands in for this circle after a switch; it stays linked after Undo so Redo
        /// and later pie updates can reuse it.
        /// </summary>
        public PieCard PieCard { get; set; }
        public CircleCard(WhiteBoardCanvas owner, PageParameter parameter) : base(new PlainCircle(parameter.Scal.Width), owner, parameter)
        {
        }

        public CircleCard(BasePlainSaveInfo info, WhiteBoardCanvas owner, PageParameter parameter, Point location) : base(new PlainCircle(1), info, owner, parameter, location)
        {
        }


        public CircleCard(WhiteBoardCanvas owner, PageParameter parameter, Point location, List<Point> hotPoints, Brush brush) : base(new PlainCircle(hotPoints), owner, parameter, location, brush)
        {
        }


        /// <summary>
        /// UpdateData passes false so that a replayed switch does not upload, record an undo entry
        /// or change the selection.
        /// </summary>
        public void SwitchToPie(bool isOpera = true)
        {
            // The old pie is unlinked before disposal so that its Dispose does not reach back
            // through the link and dispose this circle.
            if (this.PieCard != null)
            {
                this.PieCard.CircleCard = null;
                this.PieCard.Dispose();
            }
            this.PieCard = new PieCard(this._geometry.GetSaveInfo(), Owner, PagePara, Location);
            this.PieCard.CircleCard = this;
            Replace(this.PieCard, this, Owner, isOpera);
            if (isOpera)
            {
                // The undo entry keeps this circle as the before object and the pie as the after
                // object; Undo and Redo later swap between them.
                var uro = Owner.PushNewUro2UndoList(this, ActionType.update);
                uro.OUndoRedoData.OBeforeObject = this;
                uro.OUndoRedoData.OAfterObject = this.PieCard;
                // Selection moves to the pie because Replace has taken this circle off the page.
                Owner.SelectAtom = this.PieCard;
            }
        }

        /// <summary>
        /// Puts this circle back in pieCard's slot; a null pie does nothing.
        /// </summary>
        public void Undo(PieCard pieCard, bool needUpload = true)
        {
            if (pieCard == null)
            {
                return;
            }
            Replace(this, pieCard, Owner, needUpload);
        }

        public void Redo(PieCard pieCard, bool needUpload = true)
        {
            if (pieCard == null)
            {
                return;
            }
            Replace(pieCard, this, Owner, needUpload);
        }

        /// <summary>
        /// Puts replaceCard into replacedCard's place. Both indexes are read before removal so the
        /// insert lands in the same slot: a card at page index 3 and child index 5 is replaced at 3
        /// and 5. replacedCard must be in owner.Children, or RemoveAt gets -1.
        /// </summary>
        public static void Replace(BasePlainGeometryCard replaceCard, BasePlainGeometryCard replacedCard, WhiteBoardCanvas owner, bool needUpload = true)
        {
            var idx = owner.CurPage.IndexOf(replacedCard);
            var idx1 = owner.Children.IndexOf(replacedCard);
            // Union members are taken from the front one at a time, so replacedCard's list ends up
            // empty and the group belongs to one card only.
            if (replacedCard.UnionAtoms?.Count > 0)
            {
                replaceCard.UnionAtoms = new List<IAtom>();

                while (replacedCard.UnionAtoms.Count > 0)
                {
                    replaceCard.UnionAtoms.Add(replacedCard.UnionAtoms[0]);
                    replacedCard.UnionAtoms.RemoveAt(0);
                }
            }

            owner.CurPage.RemoveShape(replacedCard, false);
            owner.Children.RemoveAt(idx1);

            owner.CurPage.InsertShape(replaceCard, idx);
            owner.Children.Insert(idx1, replaceCard);
            replaceCard.InvalidateVisual();
            if (needUpload)
            {
                replaceCard.Upload(idx);
            }
        }

        /// <summary>
        /// The getter always adds CanPie to the base flags, whatever was last set.
        /// </summary>
        public override MenuType MenuType
        {
            get => base.MenuType | MenuType.CanPie;
            set => base.MenuType = value;
        }
        /// <summary>
        /// Pie-typed info swaps this circle for its pie without uploading, reusing a linked pie
        /// when one exists. Other geometry types go to the base, and info that is not a
        /// BasePlainSaveInfo is ignored.
        /// </summary>
        public override void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {
            var plainInfo = info as BasePlainSaveInfo;
            if (plainInfo != null)
            {
                if (plainInfo.Type == PlainGeometryType.Pie)
                {
                    if (this.PieCard != null)
                    {
                        Redo(this.PieCard, false);
                    }
                    else
                    {
                        SwitchToPie(false);
                    }
                }
                else
                {
                    base.UpdateData(info, isLocal, isRedoUndo);
                }
            }
        }

        /// <summary>
        /// Clears the pie's back link only if it points here, so the pie's own Dispose does not
        /// dispose this card a second time.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (this.PieCard != null)
            {
                if (this.PieCard.CircleCard == this)
                {
                    this.PieCard.CircleCard = null;
                }
                this.PieCard.Dispose();
            }
        }
    }
}
