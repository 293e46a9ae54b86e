/*
 * Copies a set of atoms onto the current page of a WhiteBoardCanvas, shifted by a vector, as one
 * undoable batch. Each cloneable atom is cloned through ICloneFeature, added with AddIAtom, and
 * recorded as an add undo object. Each copy is also recorded as a ShapeEventData with id 101
 * inside a single ShapesEventData, which is sent once, asynchronously, after the loop. The copies,
 * plus multi-selected union line atoms of comment-follow atoms, then replace the current selection
 * as one MultiAtoms group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.Utils;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using EventCore;
using Shapes = Com.Zenvelin.MateFiles.Shapes;

namespace Com.Zenvelin.WhiteBoard.Features
{
    public class ProxyBatchClone
    {
        public static void Clone(IEnumerable<IAtom> atoms, WhiteBoardCanvas owner, Vector offet)
        {
            // A null input or a NaN in either offset component ends the call before anything is
            // changed.
            if (atoms == null || owner == null
                || double.IsNaN(offet.X) || double.IsNaN(offet.Y))
            {
                return;
            }
            if (atoms.Count() <= 0)
                return;
            var oAtoms = owner.CurPage.Atoms;

            // The atoms pass through AtomHelper.Sort together with the page's atom list. An empty
            // result also ends the call, leaving no undo entry and no event.
            IEnumerable<IAtom> sortAtoms = Utils.AtomHelper.Sort(oAtoms, atoms);
            if (sortAtoms.Count() <= 0)
                return;

            ShapesEventData shapesEventMsg = new ShapesEventData(owner);
            string pageId = owner.CurPage.Id;
            shapesEventMsg.PageId = pageId;

            UndoRedoList erasureList = new UndoRedoList();
            erasureList.EActionType = ActionType.batch;

            List<IAtom> newList = new List<IAtom>();
            foreach (var atom in sortAtoms)
            {
                // Atoms for which AtomHelper.IsFollowedLineShape returns true are not copied
                // themselves.
                if (Utils.AtomHelper.IsFollowedLineShape(atom.Shape as MateFiles.Shapes.LineShape, owner))
                {
                    continue;
                }

                ICloneFeature clone = atom as ICloneFeature;
                if (clone == null)
                    continue;

                // Example: an atom at (10,20) with offset (30,0) is cloned at (40,20).
                Point location = atom.Location + offet;

                IAtom newAtom = clone.Clone(atom, location);
                Shapes.LineShape ls = newAtom.Shape as Shapes.LineShape;
                // ParentId is "-1" only while AddIAtom runs and is reset to empty right after;
                // ProxyClone.Clone does the same around UpdateAtom.
                if (ls != null)
                    ls.ParentId = "-1";
                int index = owner.AddIAtom(newAtom, false);
                if (ls != null)
                    ls.ParentId = "";
                // ShapeIndex carries the index returned by AddIAtom.
                ShapeEventData eventMsg = new ShapeEventData(101L, newAtom, owner, null)
                {
                    PageId = pageId,
                    ShapeIndex = index
                };
                shapesEventMsg.Add(eventMsg);

                erasureList.Add(owner.CreateUndoObject(newAtom, ActionType.add, false));
                // AddToList runs after this call, so it reads the new atom's union atoms as they
                // stand once CloneUnionAtoms has run.
                Utils.AtomHelper.CloneUnionAtoms(atom, newAtom, offet, newAtom.Id);

                AddToList(newList, newAtom);
                newList.Add(newAtom);
                newAtom.InvalidateVisual();
            }

            //加入撤销
            if (erasureList.Count > 0)
                owner.PushNewUro2UndoList(erasureList);

            // The batch event is raised before the selection is rebuilt; CleanSelect then clears
            // the old selection so that only the new atoms end up selected.
            EventBus.GetInstance().AsycTriggerId(shapesEventMsg);
            owner.CleanSelect();
            foreach (var item in newList)
            {
                item.IsMultiSelected = true;
                item.IsSelected = true;
                item.IsHighlight = false;
            }
            MultiAtoms multiNewAtoms = new MultiAtoms(newList)
            {
                OwnerCanvas = owner
            };
            owner.SelectAtom = multiNewAtoms;
            owner.RefleshSeletion(true);
        }

        /// <summary>
        /// Looks for ICommentsFollow on the atom first, and checks its Shape only when the atom
        /// itself is not one.
        /// </summary>
        private static void AddToList(IList<IAtom> list, IAtom atom)
        {
            if (list == null || atom == null)
                return;

            //先判断自己上有没有关注
            var flw = atom as Tools.ClassTools.ICommentsFollow;
            if (flw != null)
            {
                AddToList(list, flw);
                return;
            }


            var flw1 = atom.Shape as Tools.ClassTools.ICommentsFollow;
            if (flw1 != null)
                AddToList(list, flw1);
        }

        /// <summary>
        /// Adds only the union atoms whose Shape is a LineShape and that are already
        /// multi-selected.
        /// </summary>
        private static void AddToList(IList<IAtom> list, Tools.ClassTools.ICommentsFollow flw)
        {
            if (list == null || flw == null)
                return;

            foreach (var item in flw.UnionAtoms)
            {
                if ((item.Shape as Shapes.LineShape)!=null 
                    && item.IsMultiSelected)
                    list.Add(item);
            }
        }
    }
}
