/*
 * Wraps a list of selected atoms so that the whole selection acts as one atom. The capability
 * flags AND together the members' own flags, and the menu flags are intersected across members.
 * The bound is the union of the member bounds, mapped through the owner canvas's current page
 * matrix. Many IAtom members return fixed values or do nothing, because the group draws nothing
 * itself. OwnerCanvas must be set before Bound, Width, Height or HitShape is read, and MultiAtom
 * must not be null for the flag and menu properties.
 */
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.WhiteBoard;
using Com.Zenvelin.WhiteBoard.Enums;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Pages
{
    /// <summary>
    /// 组合Atom
    /// </summary>
    public class MultiAtoms : IAtom, IBaseAtom, IDisposable
    {
        /// <summary>
        /// Backing field for PagePara, created on first read.
        /// </summary>
        private PageParameter pagePara = null;

        /// <summary>
        /// Supplies the current page whose matrix maps the combined bound in Bound.
        /// </summary>
        public WhiteBoardCanvas OwnerCanvas;

        /// <summary>
        /// 组合ATOM
        /// </summary>
        public List<IAtom> MultiAtom { get; set; }

        /// <summary>
        /// Always reports the same fixed id; assignments are ignored.
        /// </summary>
        public string Id { get => "MultiAtoms"; set { } }

        public virtual string Name => "MultiAtoms";

        public virtual AtomAttribute AtomAttr { get; set; }

        //是否可调节大小
        public virtual bool Resizable
        {
            get
            {
                // True only when every member is resizable; an empty list gives true, and the loop
                // stops at the first false. KeepScale and CanRotate follow the same rule.
                bool resizable = true;
                foreach (var atom in MultiAtom)
                {
                    resizable = resizable && atom.Resizable;
                    if (!resizable)
                    {
                        break;
                    }
                }
                return resizable;
            }
        }

        //等比缩放
        public virtual bool KeepScale
        {
            get
            {
                bool result = true;
                foreach (var atom in MultiAtom)
                {
                    result = result && atom.KeepScale;
                    if (!result)
                    {
                        break;
                    }
                }
                return result;
            }
        }

        //能否旋转
        public virtual bool CanRotate
        {
            get
            {
                bool result = true;
                foreach (var atom in MultiAtom)
                {
                    result = result && atom.CanRotate;
                    if (!result)
                    {
                        break;
                    }
                }
                return result;
            }
        }

        //能否点变换
        public virtual bool CanTransPoint
        {
            get
            {
                // A group never offers point editing, whatever its members allow.
                return false;
            }
        }

        public bool Dirty { get; set; }

        public Transform PageTransform => PagePara.Transform;

        public virtual bool IsSelected
        {
            // A group is treated as always selected; the setter ignores its value.
            get => true;
            set { }
        }
        public bool IsMultiSelected { get; set; }
        public virtual bool IsMouseDownBeforSelect { get; set; }
        public virtual bool IsFirstDraw
        {
            // Always true; the setter ignores its value.
            get => true;
            set { }
        }

        public virtual Rect Bound
        {
            get
            {
                // Null members are skipped; if no member remains, the union stays Empty.
                Rect bound = Rect.Empty;
                foreach (var atom in MultiAtom)
                {
                    if (atom != null)
                    {
                        // A member's ScaleMatrix is applied only when it is not the identity, so
                        // unscaled members use their raw bound.
                        Rect rect = atom.ScaleMatrix.IsIdentity ? atom.Bound : new MatrixTransform(atom.ScaleMatrix).TransformBounds(atom.Bound);
                        if (bound.IsEmpty)
                        {
                            bound = rect;
                        }
                        else
                        {
                            bound.Union(rect);
                        }
                    }
                }

                // The final mapping uses the canvas's current page matrix, not this group's own
                // PagePara.
                return new MatrixTransform(OwnerCanvas.CurPage.PagePara.Matrix).TransformBounds(bound);
            }
        }

        public Shape Shape { get => null; set { } }
        /// <summary>
        /// Width and Height are recomputed from Bound on every read; assigning them has no effect.
        /// </summary>
        public virtual double Width { get => Bound.Width; set { } }
        public virtual double Height { get => Bound.Height; set { } }
        public virtual Point Location { get; set; }
        public virtual Matrix ScaleMatrix { get; set; }

        //旋转角度
        public double Rotate { get; set; }

        public virtual PageParameter PagePara
        {
            get
            {
                if (pagePara == null)
                {
                    pagePara = new PageParameter();
                }
                return pagePara;
            }
            set
            {
                pagePara = value;
            }
        }
        public virtual MenuType MenuType
        {
            get
            {
                // Starts from a fixed flag set and ANDs in each member's flags, so only options
                // that every member offers remain.
                MenuType menuType = (MenuType)133;
                foreach (var atom in MultiAtom)
                {
                    menuType = menuType & atom.MenuType;
                }

                // 多选的时候去掉分隔符
                if ((menuType & MenuType.Separator) == MenuType.Separator)
                {
                    // The check above ensures that the subtraction clears exactly the Separator
                    // bit.
                    menuType -= MenuType.Separator;
                }

                // 多选图形添加颜色菜单
                if (MultiAtom.Exists(a => a.Shape is LineShape))
                {
                    // If any member holds a line shape, the colour option and a separator are
                    // added back after the intersection.
                    menuType |= MenuType.CanColorful | MenuType.Separator;
                }

                return menuType;
            }
        }
        public Visibility Visibility { get; set; }

        public Thickness MarginBound => new Thickness();

        public bool IsHighlight { get; set; }

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public MultiAtoms(List<IAtom> atoms)
        {
            MultiAtom = atoms;
        }

        /// <summary>
        /// 获取多选图形的colo
        /// </summary>
        /// <returns></returns>
        public string GetLinesColor()
        {
            // Members without a line shape are ignored. Two red lines give red's string, while a
            // red and a blue line give an empty string; so do no lines at all.
            string color = string.Empty;
            foreach (IAtom atom in MultiAtom)
            {
                if (atom.Shape is LineShape lineShape)
                {
                    // 颜色为空 || 之前的线条颜色和这个线条颜色一样
                    if (string.IsNullOrEmpty(color) || color == lineShape.LineColor.ToString())
                    {
                        color = lineShape.LineColor.ToString();
                    }
                    else
                    {
                        // 存在多个颜色同时选中不能改变
                        color = string.Empty;
                        break;
                    }
                }
            }
            return color;
        }

        /// <summary>
        /// A member with a null Shape makes the result false; an empty list gives true.
        /// </summary>
        public bool OnlyLine()
        {
            foreach (IAtom atom in MultiAtom)
            {
                if (atom.Shape == null)
                {
                    return false;
                }
                if (!(atom.Shape is LineShape))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Members whose Shape is null count as plain atoms; the result is false as soon as any
        /// member holds a line shape.
        /// </summary>
        public bool OnlyAtom()
        {
            foreach (IAtom atom in MultiAtom)
            {
                if (atom.Shape != null)
                {
                    if (atom.Shape is LineShape)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public virtual int HitShape(Point point)
        {
            // Any point inside the combined bound hits, unless Shift is the only modifier held, in
            // which case -1 is returned.
            if (Bound.Contains(point) && Keyboard.Modifiers != ModifierKeys.Shift)
            {
                return (int)HitButton.RotateButtons;
            }
            return -1;
        }

        public virtual IBaseAtom Clone()
        {
            // A null or empty selection yields no clone.
            if (MultiAtom == null || MultiAtom.Count == 0)
            {
                return null;
            }

            var atoms = new AtomCollection();
            foreach (var item in MultiAtom)
            {
                if (item != null)
                {
                    var copyItem = item.Clone() as IAtom;
                    if (copyItem != null)
                    {
                        // The copy keeps the source member's Id.
                        copyItem.Id = item.Id;
                        atoms.Add(copyItem, -1);
                    }
                }
            }
            return atoms;
        }

        public virtual void MoveTo(Rect newRect, int index = 0)
        {

        }

        bool IAtom.EqualAtom(IAtom atom)
        {
            // A group never compares equal to another atom.
            return false;
        }
        public override string ToString()
        {
            // Json.NET reads every public getter, including Bound and MenuType, so the same
            // preconditions on OwnerCanvas and MultiAtom apply here.
            return JsonConvert.SerializeObject(this);
        }

        public virtual bool HasMultisSelect(Rect rect)
        {
            return false;
        }

        public virtual bool HasMultisSelect(Geometry geometry, bool isFill = false)
        {
            return false;
        }

        /// <summary>
        /// The methods below are intentional no-ops or constant results for a group.
        /// </summary>
        public void RefleshOpera()
        {
        }

        public void InvalidateVisual()
        {
        }

        public bool ChangeColor(Color color)
        {
            return false;
        }

        public void Dispose()
        {
        }
    }
}
