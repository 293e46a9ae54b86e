/*
 * Wraps another ICloneFeature so that a single clone is also added to the owner canvas, reported
 * and selected. Clone delegates to the target, then registers the copy with UpdateAtom as an add
 * and sends a dot message. Next it copies the union atoms by the same offset and selects the copy.
 * PhysicsLineCard and FlatThrowCard copies are selected later instead, from CloneEnd, when those
 * cards raise that event.
 */
using System.Windows;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using static Com.Zenvelin.WhiteBoard.WhiteBoardCanvas;

namespace Com.Zenvelin.WhiteBoard.Features
{
    public class ProxyClone : ICloneFeature
    {
        private ICloneFeature _target;
        private WhiteBoardCanvas _owner;

        public DotOperaType? DotType => null;

        /// <summary>
        /// 放大系数
        /// </summary>
        public static readonly float DivBase = 0.1F;

        public static readonly float DivAtom = 0.04F;

        public ProxyClone(ICloneFeature target, WhiteBoardCanvas owner)
        {
            this._target = target;
            this._owner = owner;
        }

        public IAtom Clone(IAtom srcAtom, Point location)
        {
            // When the target returns null, all side effects are skipped and the null is returned.
            IAtom atom = this._target.Clone(srcAtom, location);
            if (atom != null)
            {

                MateFiles.Shapes.LineShape ls = atom.Shape as MateFiles.Shapes.LineShape;
                if (ls != null)
                    ls.ParentId = "-1";
                this._owner.UpdateAtom(atom, ActionType.add, null, false, true);
                if (ls != null)
                    ls.ParentId = "";

                PhysicsLineCard pl = atom as PhysicsLineCard;
                if (pl != null)
                    pl.CloneEnd += this.CloneEnd;

                FlatThrowCard ef = atom as FlatThrowCard;
                if (ef != null)
                    ef.CloneEnd += this.CloneEnd;

                // With no target DotType, the message reports the shape name and action 3 under
                // AiOffice; otherwise the target's type is sent with 2.
                if (!this._target.DotType.HasValue)
                    GernerMethod.SendDotModel(DotOperaType.AiOffice, $"shapeType:{atom.Shape.Name},action:3");
                else
                    GernerMethod.SendDotModel(this._target.DotType.Value, 2);

                // The offset is recomputed as location minus the source location; a source at
                // (5,5) cloned to (25,15) gives (20,10).
                Utils.AtomHelper.CloneUnionAtoms(srcAtom, atom, location - srcAtom.Location, atom.Id);
                if (!(atom is PhysicsLineCard) && !(atom is FlatThrowCard))
                    this.Update(atom);
            }

            return atom;
        }

        /// <summary>
        /// The handler unsubscribes itself before selecting, so each card triggers selection only
        /// once.
        /// </summary>
        private void CloneEnd(object sender, System.EventArgs e)
        {
            FlatThrowCard left = sender as FlatThrowCard;
            if (left != null)
            {
                left.CloneEnd -= this.CloneEnd;
                this._owner.SelectAtom = left;
                this._owner.RefleshSeletion(true);
            }

            PhysicsLineCard right = sender as PhysicsLineCard;
            if (right != null)
            {
                right.CloneEnd -= this.CloneEnd;
                this._owner.SelectAtom = right;
                this._owner.RefleshSeletion(true);
            }
        }

        private void Update(IAtom atom)
        {
            if (atom == null)
                return;

            // Repeats the card check, so those two types are never selected here even if Update is
            // called for them.
            if (atom is FlatThrowCard || atom is PhysicsLineCard)
                return;

            atom.InvalidateVisual();
            this._owner.SelectAtom = atom;
            this._owner.RefleshSeletion(true);
        }
    }
}
