/*
 * Static helpers for atoms on a WhiteBoardCanvas page. One checks whether a line shape's parent
 * atom on the current page is selected. Two CloneUnionAtoms overloads copy a source's line-shape
 * annotations onto a target: the IAtom overload picks which ICommentsFollow pair to use and passes
 * the target's rotation on. The ICommentsFollow overload clones each line atom, registers it with
 * the canvas and reports all of them in one batch through EventBus. Sort orders atoms by their
 * position in a list.
 */
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using EventCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Com.Zenvelin.WhiteBoard.Utils
{
    public static class AtomHelper
    {
        #region GO3-19366 解决方案
        /// <summary>
        /// 判断是否为批注，需要判断是否存在父图形，同时父图形是否是选中的
        /// </summary>
        public static bool IsFollowedLineShape(LineShape lineShape, WhiteBoardCanvas owner)
        {
            // Any missing input, an empty ParentId or a parent not found on the current page gives
            // false, so the result is true only for a line whose parent is present and selected.
            if (lineShape == null || owner == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(lineShape.ParentId))
            {
                return false;
            }
            // Only the current page's atoms are searched, so a parent on another page counts as
            // not found.
            IAtom pAtom = owner.CurPage.Atoms.Where(a => a.Id == lineShape.ParentId).FirstOrDefault();
            if (pAtom == null)
            {
                return false;
            }
            return pAtom.IsSelected;
        }
        /// <summary>
        /// 复制图形中所有空间的ClassTool,去判断父图形ID的
        /// </summary>
        public static void CloneUnionAtoms(ICommentsFollow srcFlw, ICommentsFollow dstFlw, Vector offset, string parentId, double rotate)
        {
            //非空判断
            if (srcFlw == null || dstFlw == null)
            {
                return;
            }
            if (srcFlw.UnionAtoms == null || srcFlw.UnionAtoms.Count == 0)
            {
                return;
            }
            var owner = srcFlw.Owner;
            if (owner == null)
            {
                return;
            }
            // The target's list is replaced only once the source is known to have union atoms and
            // an owner, so existing target entries are dropped at this point.
            dstFlw.UnionAtoms = new List<IAtom>();
            var dsData = new ShapesEventData(owner);
            var pageId = owner.CurPage.Id;
            dsData.PageId = pageId;
            foreach (var innerAtom in srcFlw.UnionAtoms)
            {
                // Union atoms whose shape is not a LineShape are skipped and are not copied.
                if (innerAtom.Shape is LineShape lineShape)
                {
                    //克隆Atom批注图形
                    if (innerAtom.Clone() is IAtom atom)
                    {
                        if (atom.Shape is LineShape shape)
                        {
                            // The clone's transform is reset: base angle 0, current angle set to
                            // the target's rotation, moved by the offset and given an identity
                            // matrix, so no transform from the source carries over.
                            shape.BaseAngle = 0;
                            shape.CurrentAngle = rotate;
                            shape.MoveTo(offset.X, offset.Y);
                            shape.LineMatrix = System.Windows.Media.Matrix.Identity;
                            // Reparenting to parentId is what later lets IsFollowedLineShape link
                            // the clone to its new parent atom.
                            shape.ParentId = parentId;
                            shape.Owner = owner;
                            atom.IsFirstDraw = false;
                            atom.IsMultiSelected = innerAtom.IsMultiSelected;
                        }
                        dstFlw.AddLineAtom(atom);
                        // The index that AddIAtom returns is stored in the event data as
                        // ShapeIndex, so the added event carries the clone's position.
                        var atomIndex = owner.AddIAtom(atom, false);
                        var data = new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_ADDED, atom, owner)
                        {
                            ShapeIndex = atomIndex,
                            PageId = pageId
                        };
                        dsData.Add(data);
                    }
                }
            }
            // One batched event is raised for all clones; it is still raised with no entries when
            // none of the union atoms were line shapes.
            EventBus.GetInstance().AsycTriggerId(dsData);
        }
        #endregion

        /// <summary>
        /// 复制源图形的图形元素和批注到目标图形中
        /// </summary>
        public static void CloneUnionAtoms(IAtom srcAtom, IAtom dstAtom, Vector offset, string parentId)
        {
            if (srcAtom == null || dstAtom == null)
            {
                return;
            }

            //IAtom图形
            if (srcAtom is ICommentsFollow srcFlw)
            {
                if (dstAtom is ICommentsFollow dstFlw)
                {
                    AtomHelper.CloneUnionAtoms(srcFlw, dstFlw, offset, parentId, dstAtom.Rotate);
                    return;
                }
            }

            //IShape图形
            if (srcAtom.Shape is ICommentsFollow srcShapeFlw)
            {
                if (dstAtom.Shape is ICommentsFollow dstShapeFlw)
                {
                    AtomHelper.CloneUnionAtoms(srcShapeFlw, dstShapeFlw, offset, parentId, dstAtom.Rotate);
                }
            }
        }

        /// <summary>
        /// Returns the items of atoms that appear in collection, ordered by their index there;
        /// items not found are dropped. Null input returns null, not an empty sequence. Example:
        /// collection [A,B,C] and atoms [C,A] give indices 2 and 0, so the result is A, C.
        /// </summary>
        public static IEnumerable<IAtom> Sort(IList<IAtom> collection, IEnumerable<IAtom> atoms)
        {
            if (collection == null || atoms == null)
            {
                return null;
            }
            var sorts = new Dictionary<int, IAtom>();
            foreach (var item in atoms)
            {
                var index = collection.IndexOf(item);
                if (index >= 0)
                {
                    // The same item given twice has the same index, and Dictionary.Add then throws
                    // ArgumentException.
                    sorts.Add(index, item);
                }
            }
            return sorts.OrderBy(p => p.Key).ToDictionary(p => p.Key, p => p.Value).Values;
        }
    }
}
