/*
 * Defines Atom, the WPF element that places one drawing shape on a whiteboard page, together with
 * an automation peer for it. Most Atom properties forward to the wrapped Shape, which holds
 * geometry, selection flags, attributes and page parameters. Atom adds rendering, screen culling,
 * cloning, pasting, colour swapping and JSON output. Static helpers rebuild atoms from a
 * shape-type name and rebuild class-tool cards from saved JSON tokens. Rendering and multi-select
 * tests share a screen rectangle that is cached statically for all atoms, and the page transform
 * maps shape bounds into that screen space.
 */
using System;
using System.Collections.Generic;
using Com.Zenvelin.MateFiles.Shapes;
using System.Windows.Controls;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.WhiteBoard.Enums;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.WhiteBoard.Features;
using Com.Zenvelin.MateFiles.Attributes;
using System.Windows.Input;
using Newtonsoft.Json;
using Com.Zenvelin.Extensions;
using System.Windows.Ink;
using log4net;
using System.Reflection;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;

namespace Com.Zenvelin.MateFiles.Pages
{
    // Inside the namespace so it wins over the namespace Com.Zenvelin.Tools (in Com.Zenvelin.Dot).
    using Tools = Com.Zenvelin.WhiteBoard.Tools;

    /// <summary>
    /// Newtonsoft serializes this class with opt-in members, so only the properties tagged
    /// JsonProperty (type, shapeId, boundSize, data, width, height, location, rotate) appear in the
    /// ToString output.
    /// </summary>
    [Serializable]
    [AtomIgnore]
    [JsonObject(MemberSerialization.OptIn)]
    public class Atom : UIElement, IAtom, ICloneFeature, ICopyFeature
    {
        private readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Starts with an empty Shape so the forwarding members work before a real shape is
        /// assigned.
        /// </summary>
        private Shape shape = new Shape();

        public Atom()
        {
            // High-quality bitmap scaling is the default; the Shape setter lowers it for brush-pen
            // writing shapes.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
            Stylus.SetIsPressAndHoldEnabled(this, false);
        }

        public Atom(Shape shape)
            : this()
        {
            this.SetValue(Stylus.IsPressAndHoldEnabledProperty, false);
            Stylus.SetIsPressAndHoldEnabled(this, false);

            this.shape = shape;
        }

        /// <summary>
        /// Turns a shape-type name into a new Atom. A name that is not a ShapeType member falls
        /// back to ShapeType.none, and the result is null when Shape.TryParse returns no shape for
        /// that type.
        /// </summary>
        public static Atom TryParse(string name)
        {
            ShapeType shapeType;
            var isParseOk = Enum.TryParse(name, out shapeType);
            if (!isParseOk)
            {
                shapeType = ShapeType.none;
            }
            var shape = Shape.TryParse(shapeType);
            if (shape == null)
            {
                return null;
            }
            Atom atom = new Atom(shape);
            return atom;
        }

        /// <summary>
        /// Parses the name the same way as TryParse, but returns only the Type chosen by
        /// Shape.GetType and builds nothing.
        /// </summary>
        public static Type GetType(string name)
        {
            ShapeType shapeType;
            var isParseOk = Enum.TryParse(name, out shapeType);
            if (!isParseOk)
            {
                shapeType = ShapeType.none;
            }
            return Shape.GetType(shapeType);
        }
        /// <summary>
        /// Rebuilds a class-tool card from a saved JSON token, which is read three ways. The whole
        /// token is deserialized as a ClassToolBase to get the shared fields, its data.info node is
        /// re-serialized into a string that each card type parses itself, and its data node becomes
        /// the sync shape that ends up as the card's Shape. The card type is chosen by secondType.
        /// An unrecognised or unparseable entry yields a DefaultClassToolBase that keeps only the
        /// Id.
        /// </summary>
        public static Tools.ClassTools.ClassToolBase CreateClassTools(Newtonsoft.Json.Linq.JToken item)
        {
            var temp = item.ToObject<Tools.ClassTools.ClassToolBase>();
            var oldData = JsonConvert.SerializeObject(item["data"]["info"]);
            var temp2 = item["data"].ToObject(typeof(Tools.ClassTools.ClassToolSyncShape)) as Tools.ClassTools.ClassToolSyncShape;
            var createByOldData = true;
            // A missing info node serializes to the text null. It becomes an empty string, and the
            // cards are told not to build from old data.
            if (oldData == null || oldData == "null")
            {
                oldData = "";
                createByOldData = false;
            }
            // NaN coordinates are replaced by 0 so that the location and the rect built from it
            // hold usable numbers.
            var tempX = double.IsNaN(temp.Location.X) ? 0 : temp.Location.X;
            var tempY = double.IsNaN(temp.Location.Y) ? 0 : temp.Location.Y;

            temp.Location = new Point(tempX, tempY);
            var rect = new Rect(temp.Location.X, temp.Location.Y, temp.RealWidth, temp.RealHeight);
            ClassToolBase classToolBase = null;
            var type = item["secondType"].ToString();
            switch (type)
            {
                case "hanzi":
                    classToolBase = new Tools.ClassTools.HanziCard(
                            oldData, temp.Owner, temp.PagePara,
                            temp.Location, RG.WPF.Chinese.Controls.CharacterMode.Stroke, createByOldData, rect);
                    break;
                case "sixiansange":
                    classToolBase = new Tools.ClassTools.Letter(oldData, temp.Owner, temp.PagePara,
                            temp.Location, createByOldData, rect);
                    break;
                case "wordcard":
                    var wordControl = new RG.WPF.English.Controls.WordControl(oldData, createByOldData);
                    classToolBase = new Tools.ClassTools.WordCard(wordControl, temp.Owner, temp.PagePara, rect);
                    break;
                case "solidgeometry":
                    // The first read only learns the geometry type, and each branch reads again
                    // with that type. Cube and any unrecognised type both build a CubeCard.
                    var saveInfo = BaseSolidGeometryCard.GetSaveInfo(oldData);
                    switch (saveInfo.Type)
                    {
                        case RG.WPF.SolidGeometry.Constans.GeometryType.Cone:
                            saveInfo = BaseSolidGeometryCard.GetSaveInfo(oldData, saveInfo.Type);
                            classToolBase = new ConeCard(oldData, saveInfo, temp.Owner, temp.PagePara, rect);
                            break;
                        case RG.WPF.SolidGeometry.Constans.GeometryType.Cylinder:
                            saveInfo = BaseSolidGeometryCard.GetSaveInfo(oldData, saveInfo.Type);
                            classToolBase = new CylinderCard(oldData, saveInfo, temp.Owner, temp.PagePara, rect);
                            break;
                        case RG.WPF.SolidGeometry.Constans.GeometryType.Cube:
                        default:
                            saveInfo = BaseSolidGeometryCard.GetSaveInfo(oldData, saveInfo.Type);
                            classToolBase = new CubeCard(oldData, saveInfo, temp.Owner, temp.PagePara, rect);
                            break;
                    }
                    break;
                case "plaingeometry":
                    classToolBase = BasePlainGeometryCard.Create(oldData, temp.Owner, temp.PagePara,
                        new System.Windows.Point(tempX, tempY));
                    break;
                case "poetrycard":
                    var innerPoetryCardPreviewData = Newtonsoft.Json.JsonConvert.DeserializeObject<Com.Zenvelin.SQLite.Model.Poetry>(oldData);
                    // With an empty info string the deserializer returns null, so this case breaks
                    // out without a card and the default card is returned below.
                    if (innerPoetryCardPreviewData == null)
                    {
                        break;
                    }
                    var poetryData = new RG.WPF.Poetry.Controls.PoetryCardControl();
                    poetryData.Author = innerPoetryCardPreviewData.Author;
                    poetryData.Poetry = innerPoetryCardPreviewData.Info;
                    var poetryCardPreview = new Tools.ClassTools.PoemPreview(poetryData, temp.RealWidth, temp.RealHeight);
                    var poetryCard = new Tools.ClassTools.PoetryCard(poetryCardPreview.PoetryCardControl, new RG.WPF.Poetry.Controls.AudioPlayer() { PoetryInfo = poetryData.Poetry }, poetryCardPreview, false, rect);
                    if (poetryCard.AudioPlayer.PoetryMediaPlayer != null)
                    {
                        poetryCard.AudioPlayer.PoetryMediaPlayer.LastBgmPosition = innerPoetryCardPreviewData.LastBgmPosition;
                        poetryCard.AudioPlayer.PoetryMediaPlayer.LastContentPosition = innerPoetryCardPreviewData.LastContentPosition;
                    }
                    else
                    {
                        LogUtil.Log.Error("云端还原时多媒体初始化失败");
                    }
                    classToolBase = poetryCard;
                    break;
                case "poetrypreview":
                    var PoetryCardPreviewData = Newtonsoft.Json.JsonConvert.DeserializeObject<Com.Zenvelin.SQLite.Model.Poetry>(oldData);
                    if (PoetryCardPreviewData == null)
                    {
                        break;
                    }
                    var POetryData = new RG.WPF.Poetry.Controls.PoetryCardControl();
                    POetryData.Author = PoetryCardPreviewData.Author;
                    POetryData.Poetry = PoetryCardPreviewData.Info;
                    double width;
                    double height;
                    // A zero width means no saved size, so the preview falls back to 1920 by 1080;
                    // otherwise the saved width and height are used together.
                    if (temp.RealWidth == 0)
                    {
                        width = 1920;
                        height = 1080;
                    }
                    else
                    {
                        width = temp.RealWidth;
                        height = temp.RealHeight;
                    }
                    var poetryCardPreview111 = new Tools.ClassTools.PoemPreview(POetryData, width, height,
                        PoetryCardPreviewData.TitleFlag, PoetryCardPreviewData.PoetFlag, PoetryCardPreviewData.OFlag, PoetryCardPreviewData.IFlag, PoetryCardPreviewData.LoactionX, PoetryCardPreviewData.LoactionY);
                    var poetryCard111 = new Tools.ClassTools.PoetryCard(POetryData, new RG.WPF.Poetry.Controls.AudioPlayer() { PoetryInfo = POetryData.Poetry }, poetryCardPreview111);
                    // The preview takes the card's audio player, so the playback positions set
                    // below land on the player both objects hold.
                    poetryCardPreview111.AudioPlayer = poetryCard111.AudioPlayer;
                    if (poetryCardPreview111.AudioPlayer.PoetryMediaPlayer != null)
                    {
                        poetryCardPreview111.AudioPlayer.PoetryMediaPlayer.LastBgmPosition = PoetryCardPreviewData.LastBgmPosition;
                        poetryCardPreview111.AudioPlayer.PoetryMediaPlayer.LastContentPosition = PoetryCardPreviewData.LastContentPosition;
                    }
                    else
                    {
                        LogUtil.Log.Error("云端还原时多媒体初始化失败");
                    }
                    // Places the card near the middle of the preview with up to 5% jitter on each
                    // axis. For a 1920-wide preview the centre 960 becomes a value from 912 up to
                    // 1008, and then the fixed 198 is subtracted.
                    Random seed = new Random();
                    double locationX = poetryCardPreview111.RealWidth * 0.5;
                    double locationY = poetryCardPreview111.RealHeight * 0.5;
                    double randomX = seed.NextDouble() * 2 - 1;
                    locationX = locationX * (1 + randomX * 0.05f);
                    double randomY = seed.NextDouble() * 2 - 1;
                    locationY = locationY * (1 + randomY * 0.05f);
                    poetryCard111.Location = new Point(locationX - 198, locationY - 207);
                    poetryCardPreview111.PoetryCard = poetryCard111;
                    classToolBase = poetryCardPreview111;
                    break;
                case "physicsline":
                    classToolBase = new PhysicsLineCard(temp.Owner, temp.PagePara, new Point(tempX, tempY), oldData, null, createByOldData, rect);
                    break;
                case "physicsFlatThrow":
                    classToolBase = new FlatThrowCard(temp.Owner, temp.PagePara, new Point(tempX, tempY), oldData, rect, createByOldData);
                    break;
                case "mathCard":
                    width = 1920;
                    height = 1080;
                    var math = Newtonsoft.Json.JsonConvert.DeserializeObject<SQLite.Model.MathInfo>(oldData);
                    if (math == null)
                    {
                        break;
                    }
                    classToolBase = new MathCardWindow(math.Code, math.FileID, math.Name, null, false, rect, true);
                    break;
                case "chemist":
                    classToolBase = ChemistCard.GetChemistCardByRWordJson(oldData, new Rect(temp.Location, new Size(temp.RealWidth, temp.RealHeight)));
                    break;
                default:
                    break;
            }

            if (classToolBase == null)
            {
                LogUtil.Log.Error("CreateClassTools classToolBase is Null:" + item["secondType"]?.ToString());
                return new Tools.ClassTools.DefaultClassToolBase() { Id = temp.Id };
            }
            // The fields shared by every card are copied after construction, overriding whatever
            // the constructors set, and IsCloudAsync is switched on.
            classToolBase.Id = temp.Id;

            classToolBase.IsCloudAsync = true;
            classToolBase.UnionAtom = temp.UnionAtom;
            classToolBase.RealWidth = temp.RealWidth;
            classToolBase.Rotate = temp.Rotate;
            classToolBase.Location = temp.Location;
            classToolBase.RealHeight = temp.RealHeight;
            // The sync shape is linked to the card, keyed by the card's SecondType, before it
            // becomes the card's Shape.
            temp2.SetClassToolBase(classToolBase.SecondType, classToolBase);
            classToolBase.Shape = temp2;

            return classToolBase;
        }

        #region 属性
        /// <summary>
        /// Shared by every Atom, so the first atom that finds a Panel ancestor sets the rectangle
        /// all of them use for culling.
        /// </summary>
        private static Rect screenSize = Rect.Empty;
        private Rect ScreenSize
        {
            get
            {
                // Measures again while the cache is empty or under one unit in either dimension,
                // for example before layout when ActualWidth is still 0. Once a real size is
                // stored, it is kept as is.
                if (screenSize.IsEmpty || screenSize.Width < 1 || screenSize.Height < 1)
                {
                    var panel = this.FindVisualParent<Panel>(true);
                    if (panel != null)
                    {
                        screenSize = new Rect(0, 0, panel.ActualWidth, panel.ActualHeight);
                    }
                }
                return screenSize;
            }
        }

        /// <summary>
        /// Serialized as type; this shape-name text is what TryParse reads back when an atom is
        /// cloned.
        /// </summary>
        [JsonProperty("type")]
        public virtual string Name
        {
            get
            {
                if (shape == null)
                {
                    return ShapeType.none.ToString() ?? "";
                }
                return shape.Name.ToString() ?? "";
            }
        }

        public virtual AtomAttribute AtomAttr
        {
            get
            {
                // A shape without attributes is given the shared default on its first read, so
                // this getter returns the default rather than null.
                if (shape.AtomAttr == null)
                {
                    shape.AtomAttr = AtomAttribute.DefaultDrawingAttribute;
                }

                return shape.AtomAttr;
            }
            set
            {
                shape.AtomAttr = value;
            }
        }

        public AtomAttribute ParentDrawingAttr { get => shape.ParentDrawingAttr; set => shape.ParentDrawingAttr = value; }

        string id;
        [JsonProperty("shapeId")]
        public string Id
        {
            get
            {
                // Creates a 32-character hex GUID without hyphens on first read; assigning null
                // makes the next read generate a new one.
                if (id == null)
                {
                    id = Guid.NewGuid().ToString("N");
                }
                return id;
            }
            set
            {
                id = value;
            }
        }

        public virtual bool Resizable
        {
            get
            {
                return shape.Resizable;
            }
        }
        public virtual bool KeepScale
        {
            get
            {
                return shape.KeepScale;
            }
        }
        public virtual bool CanRotate
        {
            get
            {
                return shape.CanRotate;
            }
        }

        public virtual bool CanTransPoint
        {
            get
            {
                return shape.CanTransPoint;
            }
        }

        public bool Dirty
        {
            get
            {
                return shape.Dirty;
            }
            set
            {
                shape.Dirty = value;
            }
        }

        public Geometry PathClip { get; set; }

        public Transform PageTransform
        {
            get
            {
                return PagePara.Transform;
            }
        }

        public virtual bool IsSelected
        {
            get
            {
                return shape.IsSelected;
            }
            set
            {
                // Only a real change is written and redrawn, so assigning the same value again
                // causes no redraw.
                if (IsSelected != value)
                {
                    shape.IsSelected = value;
                    InvalidateVisual();
                }
            }
        }

        private bool isFirstDraw = true;

        public virtual bool IsFirstDraw
        {
            get
            {
                // Reading consumes the flag: the first read returns it and clears it, so a new
                // atom reports true once and then false until the setter raises it again.
                var temp = isFirstDraw;
                isFirstDraw = false;
                return temp;
            }
            set
            {
                isFirstDraw = value;
            }
        }

        public virtual bool IsMultiSelected
        {
            get
            {
                return Shape.IsMultiSelected;
            }
            set
            {
                // Multi-selection and highlight are kept in step: changing the multi-select flag
                // sets the highlight to the same value.
                if (Shape.IsMultiSelected != value)
                {
                    Shape.IsMultiSelected = value;
                    IsHighlight = value;
                }
            }
        }

        public virtual bool IsHighlight
        {
            get
            {
                return Shape.IsHighlight;
            }
            set
            {
                Shape.IsHighlight = value;
            }
        }

        public virtual bool IsMouseDownBeforSelect { get; set; }

        public Point Center { get => shape.Center; }

        [JsonProperty("boundSize")]
        public virtual Rect Bound { get { return Shape.Bound; } }

        [JsonProperty("data")]
        public Shape Shape
        {
            get
            {
                return shape;
            }
            set
            {
                // When a shape is replaced, a width or height of -1 on the new shape is taken from
                // the old one. For example, a new shape with Width -1 replacing one of Width 200
                // ends up with Width 200.
                if (shape != null)
                {
                    if (value.Width == -1)
                    {
                        value.Width = shape.Width;
                    }
                    if (value.Height == -1)
                    {
                        value.Height = shape.Height;
                    }
                    // Brush-pen writing is drawn with unspecified bitmap scaling instead of the
                    // high-quality mode set in the constructor.
                    if (value is ChineseBrushPenWritingShape)
                    {
                        RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.Unspecified);
                    }
                }
                shape = value;
            }
        }


        [JsonProperty("width")]
        public virtual double Width
        {
            get
            {
                if (shape == null)
                {
                    // Returns -1 when there is no shape, the same value the Shape setter treats as
                    // "take the old size".
                    return -1;
                }
                return shape.Width;
            }
            set
            {
                if (shape.Width != value)
                {
                    shape.Width = value;
                }
            }
        }
        [JsonProperty("height")]
        public virtual double Height
        {
            get
            {
                if (shape == null)
                {
                    return -1;
                }
                return shape.Height;
            }
            set
            {
                if (shape.Height != value)
                {
                    shape.Height = value;
                }
            }
        }

        [JsonProperty("location")]
        public virtual Point Location
        {
            get
            {
                return shape.Location;
            }
            set
            {
                // Moving an atom discards any pending scale by resetting the matrix to identity
                // before the new location is stored.
                ScaleMatrix = Matrix.Identity;
                shape.Location = value;
            }
        }

        public virtual Matrix ScaleMatrix
        {
            get
            {
                return shape.ScaleMatrix;
            }
            set
            {
                shape.ScaleMatrix = value;
            }
        }
        [JsonProperty("rotate")]
        public double Rotate
        {
            get
            {
                return shape.Rotate;
            }
            set
            {
                // Folds the angle into one turn and rounds it to five decimals. For example, 370
                // becomes 10, 725.123456 becomes 5.12346, and -30 stays -30 because % keeps the
                // sign.
                shape.Rotate = Math.Round(value % 360, 5);
            }
        }

        public double LineSize
        {
            get
            {
                return shape.LineSize;
            }
            set
            {
                shape.LineSize = value;
            }
        }

        public Color LineColor
        {
            get
            {
                return shape.LineColor;
            }
            set
            {
                shape.LineColor = value;
            }
        }

        public virtual PageParameter PagePara { get => Shape.PagePara; set => Shape.PagePara = value; }

        public virtual MenuType MenuType { get => Shape.MenuType; }
        public Thickness MarginBound { get { return new Thickness(0); } }
        public bool InScreen
        {
            get
            {
                // The atom counts as on screen unless its page-transformed bound lies wholly
                // beyond one edge of the cached screen rect, so a partial overlap still counts.
                // While no Panel has been found the cache is Rect.Empty, whose infinite edges make
                // this false.
                var bound = PagePara.Transform.TransformBounds(Bound);
                if (bound.Left > ScreenSize.Right || bound.Top > ScreenSize.Bottom || bound.Right < ScreenSize.Left || bound.Bottom < ScreenSize.Top)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Explicit implementation that maps the interface member onto UIElement.Visibility.
        /// </summary>
        Visibility IAtom.Visibility
        {
            get
            {
                return Visibility;
            }
            set
            {
                Visibility = value;
            }
        }

        #endregion
        public void InvalidateVisual()
        {
            base.InvalidateVisual();
        }

        public virtual int HitShape(System.Windows.Point point)
        {
            return shape.HitShape(point);
        }

        /// <summary>
        /// Builds an atom of the same shape type from Name and copies attributes (with a cloned
        /// AtomAttribute), page parameters, location and rotation. It then swaps in a clone of this
        /// atom's shape and sets the size on that clone. Returns null when Name yields no shape.
        /// </summary>
        public virtual IBaseAtom Clone()
        {
            var temp = TryParse(this.Name);
            if (temp == null)
            {
                return null;
            }
            temp.AtomAttr = this.AtomAttr.Clone();
            temp.PagePara = this.PagePara;
            temp.Location = this.Location;
            temp.Rotate = this.Rotate;
            temp.shape = this.shape.Clone();
            temp.Height = this.Height;
            temp.Width = this.Width;
            return temp;
        }

        /// <summary>
        /// Produces a standalone copy at a new location: the parent id and union list are cleared
        /// so the copy belongs to no group.
        /// </summary>
        public IAtom Clone(IAtom srcAtom, Point location)
        {
            var temp = Clone() as IAtom;
            temp.Location = location;
            temp.IsFirstDraw = false;
            temp.Shape.ParentId = null;
            temp.Shape.UnionAtoms = new List<IAtom>();
            // Line geometry is shifted by the offset from this atom's location; moving from
            // (100,100) to (150,120) shifts it by (50,20). The copy's location is then read from
            // the bounds of the moved geometry.
            if (temp.Shape is LineShape line)
            {
                var offset = location - Location;
                line.MoveTo(offset.X, offset.Y);
                temp.Location = line.Geometry.Bounds.Location;
            }
            else if (Shape is Com.Zenvelin.MateFiles.Shapes.Image image && image.IsDownLoading)
            {
                // While this atom's image is still downloading, the copy's Id is recorded on the
                // source image.
                image.CloneImages.Add(temp.Id);
            }
            return temp;
        }

        #region 复制粘贴

        /// <summary>
        /// 图元的副本立即可用, 不会发出 (只有卡片等待内容就绪)
        /// </summary>
        public event EventHandler CopyAtomAdded;

        /// <summary>
        /// Copy returns the same kind of copy as Clone, placed where this atom is.
        /// </summary>
        public IAtom Copy()
        {
            return Clone() as IAtom;
        }

        public IAtom Paste(Point location, Vector vector, WhiteBoard.WhiteBoardCanvas owner)
        {
            // A paste is a located clone that is then attached to the target canvas through its
            // shape's Owner.
            var atom = Clone(this, location);
            if (atom?.Shape != null)
            {
                atom.Shape.Owner = owner;
            }
            return atom;
        }

        #endregion

        public virtual void MoveTo(Rect newRect, int index = 0)
        {
            // A NaN anywhere in the target rect is logged with the current stack trace, and the
            // move is dropped, leaving the shape and Dirty unchanged.
            if (double.IsNaN(newRect.Width) || double.IsNaN(newRect.Height) || double.IsNaN(newRect.X) || double.IsNaN(newRect.Y))
            {
                log.ErrorFormat("Atom MoveTo:{0}", new System.Diagnostics.StackTrace().ToString());
                return;
            }
            shape.MoveTo(newRect, index);
            Dirty = true;
        }

        public virtual void MoveTo(Point newPnt)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Off-screen atoms are skipped unless they are selected, so a selected atom keeps
            // drawing while it is scrolled out of view; each draw also clears the first-draw flag.
            if (InScreen || IsSelected)
            {
                Shape.OnRender(drawingContext);
                IsFirstDraw = false;
            }
        }

        public virtual void UpdateGeometry()
        {
        }

        /// <summary>
        /// 画操作点
        /// </summary>
        /// <param name="drawingContext"></param>
        protected virtual void DrawOperaPoint(DrawingContext drawingContext)
        {

        }

        internal virtual void OnLoaded(Panel panel)
        {
        }

        internal virtual void OnUnloaded(Panel panel)
        {
        }

        #region 操作
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            // The shape decides which automation peer represents this atom.
            return Shape.OnCreateAutomationPeer(this);
        }

        /// <summary>
        /// Equality first requires the same Id. Shape equality then decides, and the two JSON
        /// serializations are compared only when the other atom has no shape.
        /// </summary>
        bool IAtom.EqualAtom(IAtom atom)
        {
            if (atom == null)
            {
                return false;
            }
            if (this.Id != atom.Id)
            {
                return false;
            }
            if (atom.Shape != null)
            {
                return atom.Shape.ShapeEquals(this.Shape);
            }
            return object.Equals(this?.ToString() ?? "", atom?.ToString() ?? "");
        }
        #endregion

        #region 序列化

        public override string ToString()
        {
            // Produces JSON from the opt-in properties; AtomPeer also exposes this text as its
            // Value.
            return JsonConvert.SerializeObject(this);
        }

        #endregion

        /// <summary>
        /// 服务于笔记本面板选中图形主动板会闪烁的问题
        /// </summary>
        public virtual bool ChangeColor(Color color)
        {
            // The colour to replace is the opposite of the target: asking for white turns black
            // content white, and any other colour replaces white content.
            SolidColorBrush brush = new SolidColorBrush(color);
            string oldColor = color.ToString();
            if (color == Colors.White)
            {
                oldColor = Colors.Black.ToString();
            }
            else
            {
                oldColor = Colors.White.ToString();
            }

            // Text and lines are matched by comparing colour strings, so only an exact match such
            // as #FFFFFFFF is recoloured, and the first match returns true.
            if (this.Shape is Com.Zenvelin.MateFiles.Texts.Text text && text.FontAttr.Color.ToString() == oldColor)
            {
                text.FontAttr.Color = brush;
                this.Dirty = true;
                this.InvalidateVisual();
                return true;
            }
            if (this.Shape is LineShape line)
            {
                // Highlighter strokes are semi-transparent, so the colour to match becomes its #65
                // form and the new colour's alpha is lowered. Here 256 * 0.6 = 153.6 rounds to
                // 154, so white's alpha of 255 drops to 101, which is 0x65.
                if (this.Shape is HighLightPenWritingShape)
                {
                    if (oldColor == Colors.White.ToString())
                    {
                        oldColor = "#65FFFFFF";
                    }
                    else if (oldColor == Colors.Black.ToString())
                    {
                        oldColor = "#65000000";
                    }
                    var alpha = Convert.ToInt32(256 * 0.6);
                    color.A -= (byte)alpha; //和高光画笔默认颜色保持一致
                }
                if (line.LineColor.ToString() == oldColor)
                {
                    line.LineColor = color;
                    this.Dirty = true;
                    this.InvalidateVisual();
                    return true;
                }
            }
            return false;
        }

        public virtual bool HasMultisSelect(Rect rect)
        {
            // Off-screen atoms are never picked by a rectangle or geometry selection.
            if (!InScreen)
            {
                return false;
            }
            return Shape.HasMultisSelect(rect);
        }

        public virtual bool HasMultisSelect(Geometry geometry, bool isFill = false)
        {
            if (!InScreen)
            {
                return false;
            }
            return Shape.HasMultisSelect(geometry, isFill);
        }

        public virtual void RefleshOpera()
        {
            this.Shape?.RefleshOpera();
        }

        public virtual void Dispose()
        {
            Shape.Dispose();
        }

        public DotOperaType? DotType => null;
    }

    /// <summary>
    /// Automation peer that reports an Atom as a Custom control, with the atom's JSON text as its
    /// value and its on-screen rectangle as its bounding box.
    /// </summary>
    class AtomPeer : System.Windows.Automation.Peers.UIElementAutomationPeer, System.Windows.Automation.Provider.IValueProvider
    {
        protected readonly Atom atom;
        public virtual string Value => Owner.ToString();
        public virtual bool IsReadOnly => false;
        public AtomPeer(Atom owner) :base(owner)
        {
        this.atom = owner;
        }

        protected override string GetClassNameCore()
        {
            return "Atom";
        }

        public override object GetPattern(System.Windows.Automation.Peers.PatternInterface patternInterface)
        {
            switch (patternInterface)
            {
                case System.Windows.Automation.Peers.PatternInterface.Value:
                    return this;
                case System.Windows.Automation.Peers.PatternInterface.Text:
                    // Text is offered only when a subclass implements ITextProvider; otherwise the
                    // base peer answers.
                    if (this is System.Windows.Automation.Provider.ITextProvider) return this;
                    break;
            }
            return base.GetPattern(patternInterface);
        }

        protected override System.Windows.Automation.Peers.AutomationControlType GetAutomationControlTypeCore()
        {
            return System.Windows.Automation.Peers.AutomationControlType.Custom;
        }

        protected override Rect GetBoundingRectangleCore()
        {
            // Maps the bound through the page transform, then converts its corners to screen
            // coordinates; the formatted string is only passed to WriteToConsoleLine.
            var bound = atom.PageTransform.TransformBounds(atom.Bound);
            Rect rect = new Rect(atom.PointToScreen(bound.TopLeft), atom.PointToScreen(bound.BottomRight));
            string.Format("[{0}] - [{1}] - [{2}]", atom.Bound, bound, rect).WriteToConsoleLine();
            return rect;
        }

        /// <summary>
        /// Writes are accepted and ignored, so the value cannot be changed through automation even
        /// though IsReadOnly is false.
        /// </summary>
        public void SetValue(string value)
        {
        }
    }
}
