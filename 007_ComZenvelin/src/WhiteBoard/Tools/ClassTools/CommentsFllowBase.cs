/*
 * Tracks line atoms that lie inside an annotation's outline so they move, scale, rotate and get
 * deleted together with it. CheckUnion tests a line's geometry against OutLine and hands matches
 * to AddLineAtom. AddLineAtom records the atom in UnionAtoms and hooks the line's DisposedAction,
 * so a line deleted on its own drops out of the list. Translate replays each annotation edit on
 * every captured line, RemoveLineAtom detaches one line and resets its angle fields, and
 * RemoveAllUnionAtom deletes them all through Owner. UnionAtom exposes the captured atoms to JSON
 * as a list of ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Newtonsoft.Json;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    public class CommentsFllowBase : ICommentsFollow
    {
        /// <summary>
        /// 批注的运动方式 批注不同的地方,
        /// 因为泛型的通病而继承自这个父类是任然延续批注原有的坑，
        /// 编辑方式参见<see cref="CommentsEditTypes"/>
        /// </summary>
        public int EditType { get; set; }

        /// <summary>
        /// Region that CheckUnion tests lines against; nothing in this class assigns it, so its
        /// value comes from an override.
        /// </summary>
        public virtual RectangleGeometry OutLine { get; }

        public List<IAtom> UnionAtoms { get; set; }

        /// <summary>
        /// Backing id list; it holds the assigned or deserialized value until UnionAtoms has
        /// entries.
        /// </summary>
        List<string> unionAtom;

        [JsonProperty("unionAtoms")]
        public virtual List<string> UnionAtom
        {
            get
            {
                // While atoms are captured, the id list is rebuilt from them on every read, so it
                // follows additions and removals. With none captured, the last assigned list is
                // returned, which may be null.
                if (UnionAtoms.Count > 0)
                    unionAtom = UnionAtoms.Select(p => p.Id).ToList();
                return unionAtom;

            }
            set { unionAtom = value; }
        }

        public bool IsDisposing { get; set; }


        public WhiteBoardCanvas Owner { get; set; }




        #region 将线管理起来

        /// <summary>
        /// Starts with an empty list so CheckUnion and Translate can iterate without a null check.
        /// </summary>
        public CommentsFllowBase()
        {
            UnionAtoms = new List<IAtom>();
        }

        /// <summary>
        /// Returns true for a line atom whose geometry is not wholly outside OutLine, adding it
        /// only if no captured atom has the same Id; for non-line atoms it returns false.
        /// </summary>
        public virtual bool CheckUnion(IAtom atom)
        {
            bool ret = false;
            if (atom.Shape is LineShape line)
            {
                //判断简便点的
                var rect = OutLine;
                // Every detail except Empty counts as captured, including a partial overlap
                // (Intersects).
                switch (rect.FillContainsWithDetail(line.Geometry))
                {
                    //包含且不包含交集状态才算在内
                    case IntersectionDetail.NotCalculated:
                    case IntersectionDetail.FullyInside:
                    case IntersectionDetail.FullyContains:
                    case IntersectionDetail.Intersects:
                        //包含的情况
                        if (UnionAtoms.Find(p => p.Id == atom.Id) == null)
                        {
                            AddLineAtom(atom);
                        }
                        ret = true;
                        break;
                    default:

                        break;

                }

            }

            return ret;
        }

        /// <summary>
        /// 将atom加入管理
        /// </summary>
        /// <param name="atom"></param>
        public virtual bool AddLineAtom(IAtom atom)
        {
            // Any exception is swallowed and reported as false; a non-line atom still returns true
            // without being added.
            try
            {
                //将外部的线图元捕获的时候 
                if (UnionAtoms == null)
                {
                    UnionAtoms = new List<IAtom>();
                }
                var shape = atom.Shape;

                if (shape is LineShape line)
                {
                    // This is a reference check, unlike the Id check in CheckUnion, so a repeated
                    // direct call with the same atom does not add a duplicate.
                    if (!UnionAtoms.Contains(atom))
                        UnionAtoms.Add(atom);
                    line.Owner = Owner;
                    // When the line is deleted on its own, this callback drops it from UnionAtoms.
                    // While RemoveAllUnionAtom has IsDisposing set, the callback leaves the list
                    // alone, so that method's foreach never sees its list change.
                    line.DisposedAction = () =>
                    {
                        //删除图元的时候，如果不是批注的释放移除就自己移除
                        if (!line.IsDisposing)
                            UnionAtoms.Remove(atom);
                    };
                }

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// 移除掉批注上的一维图元并且将一维图元回复到以前状态
        /// </summary>
        /// <param name="atom"></param>
        public void RemoveLineAtom(IAtom atom)
        {
            // Does nothing when no lines are captured.
            if (UnionAtoms == null || UnionAtoms.Count <= 0)
                return;

            if (atom.Shape is LineShape line)
            {
                // The UnionAtom getter builds a fresh id list from UnionAtoms, so this removal
                // runs before the atom leaves UnionAtoms.
                UnionAtom.Remove(atom.Id);
                UnionAtoms.Remove(atom);

                // Clears the parent link, resets the rotation fields and drops the delete
                // callback, so a later deletion of the line no longer touches this annotation.
                line.ParentId = null;
                line.BaseAngle = 999f;
                line.CurrentAngle = 0f;
                line.Rotate = 0f;
                line.DisposedAction = null;
            }

        }


        /// <summary>
        /// 当批注删除的时候移除批注上所有的相关线图元
        /// </summary>
        public virtual void RemoveAllUnionAtom()
        {
            // Does nothing when the annotation has no owner canvas.
            if (Owner != null)
            {
                if (UnionAtoms?.Count > 0)
                {
                    foreach (var atom in UnionAtoms)
                    {
                        if (atom.Shape is LineShape line)
                        {
                            // The flag brackets the removal, so the DisposedAction set in
                            // AddLineAtom skips UnionAtoms.Remove while this loop iterates.
                            line.IsDisposing = true;
                            Owner.RemoveIAtom(atom); //使用批注容器的API
                            line.IsDisposing = false;
                        }
                    }
                }
            }

        }



        /// <summary>
        /// 迁移线图元
        /// </summary>
        /// <param name="vector">批注中心位置的偏移量</param>
        /// <param name="scale">比例</param>
        /// <param name="scaleCenter">按比例缩放的中心点</param>
        /// <param name="rotateCenter">旋转中心</param>
        /// <param name="index">编辑的类型 11按比例  9按比例旋转 7 旋转 5移动</param>
        /// <param name="angle">当前批注旋转的角度</param>
        public virtual void Translate(Vector vector, double scale, Point scaleCenter, Point rotateCenter, int index, double angle = 0)
        {
            // The edit kind is recorded even when no lines are moved.
            EditType = index;
            // Type 6 leaves the captured lines untouched.
            if (index == 6)
            {

                return;
            }



            foreach (var atom in UnionAtoms)
            {
                if (atom.Shape is LineShape shape)
                {
                    shape.Moving = true;

                    // Rotation is relative to the line's own BaseAngle and rounded to five
                    // decimals; angle 30.1234567 with BaseAngle 10 gives 20.12346.
                    var val = Math.Round(angle - shape.BaseAngle, 5);
                    //进行批注的缩放和移动
                    switch (index)
                    {
                        // Types 9 and 11 both scale uniformly about scaleCenter and rotate about
                        // rotateCenter; type 7 rotates about rotateCenter without scaling; every
                        // other type is a plain move by vector.
                        case 7:
                            shape.Scale(1, 1, scaleCenter, rotateCenter, vector, val, true);
                            break;
                        case 9:
                            shape.Scale(scale, scale, scaleCenter, rotateCenter, vector, val, true);
                            break;
                        case 11:
                            shape.Scale(scale, scale, scaleCenter, rotateCenter, vector, val, true);
                            break;
                        default:
                            // For a plain move, the annotation's centre offset is applied to the
                            // line.
                            shape.MoveTo(vector.X, vector.Y);
                            break;
                    }

                    {
                        // Flags the atom for re-render and asks for a redraw, because its geometry
                        // has changed.
                        atom.Dirty = true;
                        atom.InvalidateVisual();
                    }



                }

            }
        }

        #endregion
    }
}
