/*
 * Lets several atoms be handled as one IAtom. Geometry and capability queries are answered from
 * the members: the bound is the union of their bounds, rotating and resizing need every member to
 * allow it, and point transforms or fixed scale need only one member. Visibility is read from and
 * written to the members. Most other IAtom members return a fixed value and ignore writes, so the
 * collection holds little state of its own beyond its list.
 */
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.WhiteBoard.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.WhiteBoard.Features;
using Com.Zenvelin.MateFiles.Attributes;
using System.Windows.Automation.Peers;


namespace Com.Zenvelin.MateFiles.Pages
{
    /// <summary>
    /// Both a List of atoms and an atom itself: the list holds the members, and the IAtom side
    /// reports on them as one group.
    /// </summary>
    [Serializable]
    public class AtomCollection : List<IAtom>, IAtom
    {
        public Rect Bound
        {
            get
            {
                // Starts from Rect.Empty, which Union replaces with the first member's bound, so
                // an empty collection yields Rect.Empty.
                var bound = Rect.Empty;
                foreach (var atom in this)
                {
                    bound.Union(atom.Bound);
                }
                return bound;
            }
        }

        public Thickness MarginBound { get { return new Thickness(0); } }


        /// <summary>
        /// All is true on an empty collection, so with no members this reports true, while the Any
        /// checks below report false.
        /// </summary>
        public bool CanRotate => this.All(a => a.CanRotate);

        public bool CanTransPoint => this.Any(a => a.CanTransPoint);


        public bool Dirty { get => false; set { } }

        public double Height { get => 0; set { } }

        public bool KeepScale => this.Any(a => a.KeepScale);

        public Point Location
        {
            get
            {
                return Bound.Location;
            }
            set
            {

            }
        }

        public string Name { get => null; }

        public PageParameter PagePara { get => null; set { } }

        public Transform PageTransform => null;

        public bool Resizable
        {
            get => this.All(a => a.Resizable);
            set
            {

            }
        }

        public string Id { get => "atomcollection"; set { } }

        public bool IsSelected { get => false; set { } }

        public bool IsMultiSelected { get => false; set { } }

        /// <summary>
        /// IsMouseDownBeforSelect and IsFirstDraw are the only plain stored properties here; the
        /// other writable members discard what is assigned.
        /// </summary>
        public bool IsMouseDownBeforSelect { get; set; }

        public Matrix ScaleMatrix { get => Matrix.Identity; set { } }

        public double Width { get => 0; set { } }

        public AtomAttribute AtomAttr { get => null; set { } }

        public Com.Zenvelin.MateFiles.Shapes.Shape Shape { get => null; set { } }

        public double Rotate { get => 0; set { } }

        public Visibility Visibility
        {
            // Reports the first member that is not Visible, so one Hidden or Collapsed member
            // makes the whole group report that value; an empty group reports Visible.
            get
            {
                foreach (var atom in this)
                {
                    if (atom.Visibility != Visibility.Visible)
                    {
                        return atom.Visibility;
                    }
                }
                return Visibility.Visible;
            }
            set
            {
                // A write reaches every member, so hiding the group hides each atom in it.
                foreach (var atom in this)
                {
                    atom.Visibility = value;
                }
            }
        }

        public virtual MenuType MenuType
        {
            get
            {
                return MenuType.CanNone;
            }
        }

        public bool IsFirstDraw { get; set; }

        public bool IsHighlight { get => false; set { } }

        public virtual bool ChangeColor(Color color)
        {
            return false;
        }

        public AtomCollection() : base()
        {
        }

        /// <summary>
        /// Inserts only when index is an existing position. With three members, index 1 inserts
        /// before the current second member, while -1, 3 or any larger value appends.
        /// </summary>
        public void Add(IAtom shape, int index = -1)
        {
            if (index > -1 && index < base.Count)
            {
                base.Insert(index, shape);
            }
            else
            {
                base.Add(shape);
            }
        }

        public IBaseAtom Clone()
        {
            return null;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Hides List.FindAll so the matches come back as an AtomCollection, in their original
        /// order, and keep the group behaviour.
        /// </summary>
        public new AtomCollection FindAll(Predicate<IAtom> match)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }

            AtomCollection list = new AtomCollection();
            for (int i = 0; i < base.Count; i++)
            {
                if (match(base[i]))
                {
                    list.Add(base[i]);
                }
            }
            return list;
        }

        public int HitShape(Point point)
        {
            // Hit-tests against the union bound only, so a point in a gap between members still
            // counts as a hit.
            if (Bound.Contains(point))
            {
                return (int)ShapeMode.B;
            }
            return (int)ShapeMode.NONE;
        }

        public void InvalidateVisual()
        {

        }

        public void MoveTo(Point newPnt)
        {

        }

        public void MoveTo(Rect newRect, int index = 0)
        {

        }

        bool IAtom.EqualAtom(IAtom atom)
        {
            return false;
        }

        public bool HasMultisSelect(Rect rect)
        {
            return false;
        }

        public bool HasMultisSelect(Geometry geometry, bool isFill)
        {
            return false;
        }

        public void RefleshOpera()
        {
        }
    }

}
