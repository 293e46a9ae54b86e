/*
 * Holds the fill, line, font and transform settings of a drawn shape and turns them into WPF Pen,
 * Brush and Transform objects. Fill and line are created on first read and an unset font falls
 * back to FontAttr.DefaultFontAttr, so code can read them without setting them first. IsDefault
 * reports whether nothing differs from the defaults. The static OverrideAttribute merges a base
 * attribute with an override one, always working on clones so neither input is changed.
 */
using Com.Zenvelin.MateFiles.Shapes;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Attributes
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AtomAttribute : NotifyObject, IAtomAttribute
    {
        private FillBrushes fillBrush;
        private Line line;
        private FontAttr fontAttr;
        /// <summary>
        /// Shared template behind DefaultDrawingAttribute, built once on first read.
        /// </summary>
        private static AtomAttribute defaultDrawingAttribute;
        private ShapeTransform transform = new ShapeTransform();

        public FillBrushes FillBrush
        {
            get
            {
                if (fillBrush == null)
                {
                    fillBrush = new FillBrushes();
                }
                return fillBrush;
            }
            set { fillBrush = value; }
        }

        public Line Line
        {
            get
            {
                if (line == null)
                {
                    line = new Line();
                }
                return line;
            }
            set { line = value; }
        }

        public FontAttr FontAttr
        {
            get
            {
                if (fontAttr == null)
                {
                    fontAttr = FontAttr.DefaultFontAttr;
                }
                return fontAttr;
            }
            set { fontAttr = value; }
        }

        /// <summary>
        /// 形状 变换
        /// </summary>
        public ShapeTransform ShapeTransform { get { return transform; } set { transform = value; } }

        public static AtomAttribute DefaultDrawingAttribute
        {
            get
            {
                if (defaultDrawingAttribute == null)
                {
                    defaultDrawingAttribute = new AtomAttribute()
                    {
                        FillBrush = new FillBrushes(),
                        Line = new Line(),
                    };
                }
                // A clone is handed out on each read, so changes made by one caller do not reach
                // the cached template or other callers.
                return defaultDrawingAttribute.Clone();
            }
        }

        public AtomAttribute()
        { }

        IAtomAttribute IAtomAttribute.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Each part is cloned. The null checks never hit for fill and line because their getters
        /// create them; a null transform stays null.
        /// </summary>
        public AtomAttribute Clone()
        {
            return new AtomAttribute()
            {
                FillBrush = FillBrush == null ? null : FillBrush.Clone(),
                Line = Line == null ? null : Line.Clone(),
                transform = this.transform == null ? null : ShapeTransform.Clone(),
                FontAttr = FontAttr == null ? null : fontAttr.Clone(),
            };
        }

        public Pen GetPen()
        {
            return Line.GetPen();
        }

        public Brush GetBrush(string basePath = null)
        {
            return FillBrush.GetBrush(basePath);
        }

        public Transform GetTransform()
        {
            return new MatrixTransform(transform.Matrix);
        }

        /// <summary>
        /// The font field is read directly, so an unset font counts as default without being
        /// created. Fill and line are created by their getters if missing, and the transform must
        /// be the identity matrix.
        /// </summary>
        public bool IsDefault()
        {
            if (FillBrush.IsDefault() && Line.IsDefault() && (fontAttr == null || fontAttr.IsDefault()) && ShapeTransform.Matrix == Matrix.Identity)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a new attribute and leaves both inputs untouched. A null or default base gives a
        /// clone of the override, or, with no override, a clone of the base (null when both are
        /// null). A null or default override gives a clone of the base. Otherwise a clone of the
        /// base takes the override's fill, line and font.
        /// </summary>
        public static AtomAttribute OverrideAttribute(AtomAttribute baseAttr, AtomAttribute overrideAttr)
        {
            if (baseAttr == null || baseAttr.IsDefault())
            {
                return overrideAttr != null ? overrideAttr.Clone() : (baseAttr == null ? null : baseAttr.Clone());
            }
            if (overrideAttr == null || overrideAttr.IsDefault())
            {
                return baseAttr.Clone();
            }
            var mergeAttr = baseAttr.Clone();
            mergeAttr.OverrideAttribute(overrideAttr);
            return mergeAttr;
        }

        /// <summary>
        /// Fill, line and font are merged through their own Override helpers, while the transform
        /// stays as it was; iovrAttr is expected to be an AtomAttribute.
        /// </summary>
        public void OverrideAttribute(IAtomAttribute iovrAttr)
        {
            var overrideAttr = iovrAttr as AtomAttribute;
            FillBrush = FillBrushes.OverrideFillBrushes(FillBrush, overrideAttr.FillBrush);
            Line = Attributes.Line.OverrideLine(Line, overrideAttr.Line);
            FontAttr = Attributes.FontAttr.OverrideFontAttr(FontAttr, overrideAttr.FontAttr);
        }
    }
}
