/*
 * Hosts a WPF control as a whiteboard atom. It keeps the atom's page position, size, rotation and
 * JSON-visible state, renders PNG snapshots of its content for cloud sync, and carries the line
 * atoms drawn over it. Subclasses plug in through virtual hooks such as GetInfo, GetRealWidth,
 * BeforeSaveFile, SetOwner and Clone; here these do nothing or return null or NaN, so the base
 * falls back to its cached fields. Property setters go through Update or Coerce, which call these
 * hooks around the assignment. Lines captured by CheckUnion are stored in UnionAtoms and then
 * follow the tool in z-order, Translate and RefleshOpera. Sync runs CloudAsync, then SaveFile and
 * RenderImage, then Owner.UpdateAtom with the ClassToolSyncShape returned by Shape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    public class ClassToolBase : UserControl, IAtom, IBaseAtom, IDisposable, IClassTool, ICommentsFollow, Features.ICopyFeature
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected",
            typeof(bool), typeof(ClassToolBase), new PropertyMetadata(false, IsSelectedPropertyChanged));

        public static readonly DependencyProperty ViewboxWidthProperty = DependencyProperty.Register("ViewboxWidth",
            typeof(double), typeof(ClassToolBase), new PropertyMetadata(800.0));

        public static readonly DependencyProperty ViewboxHeightProperty = DependencyProperty.Register("ViewboxHeight",
            typeof(double), typeof(ClassToolBase), new PropertyMetadata(640.0));

        /// <summary>
        /// Default menu for a tool; CloneMenuType adds CanClone on top of it for tools that allow
        /// cloning.
        /// </summary>
        protected static readonly MenuType BasicMenuType = MenuType.Move | MenuType.Delete;

        protected static readonly MenuType CloneMenuType = MenuType.CanClone | BasicMenuType;
        /// <summary>
        /// Last known Info value; the getter overwrites it whenever GetInfo returns non-null.
        /// </summary>
        protected object _info;

        protected string _id;
        protected System.Windows.Point _location;
        protected PageParameter _pagePara;
        protected double _realHeight;
        protected double _realWidth;
        protected double _rotate;
        protected string _secondType;
        protected WhiteBoardCanvas _owner;
        protected ClassToolEditMode _classToolEditMode;
        protected RectangleGeometry _outline;
        protected ClassToolSyncShape _shape;
        /// <summary>
        /// Maps a snapshot href to its PNG path; SaveFile clears it before adding, so after each
        /// save it holds one entry.
        /// </summary>
        protected Dictionary<string, string> _upFiles;
        /// <summary>
        /// Ids assigned through the UnionAtom setter, for example from JSON, are kept here and
        /// returned until live UnionAtoms exist.
        /// </summary>
        private List<string> unionAtom;

        [JsonProperty("secondType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ShapeType SecondType { get; set; }

        public bool IsCloudAsync { get; set; }

        public FrameworkElement ClassToolControl { get; set; }

        public object Info
        {
            get
            {
                // Base GetInfo returns null, so the stored value is kept; a subclass that returns
                // its current data refreshes the cache on each read.
                _info = GetInfo() ?? _info;
                return _info;
            }

            // Coerce runs Info_ChangeAfter even when the new value equals the old one.
            set { Coerce(ref _info, value, null, Info_ChangeAfter); }
        }

        public Dictionary<string, string> UpFiles
        {
            get { return _upFiles ?? (_upFiles = new Dictionary<string, string>()); }
        }

        [JsonProperty("width")]
        public double RealWidth
        {
            get
            {
                // Invoke is synchronous, so a read from another thread still queries the control
                // on its dispatcher thread and waits before returning.
                Dispatcher.Invoke(new Action(() =>
                {
                    double newValue = GetRealWidth();
                    // NaN from the hook means no live size, so the last known width is kept.
                    _realWidth = double.IsNaN(newValue) ? _realWidth : newValue;
                }));
                return _realWidth;
            }
            // Update skips SetRealWidth when the value equals the cached one.
            set { Update(ref _realWidth, value, null, SetRealWidth); }
        }

        [JsonProperty("height")]
        public double RealHeight
        {
            get
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    double newValue = GetRealHeight();
                    _realHeight = double.IsNaN(newValue) ? _realHeight : newValue;
                }));
                return _realHeight;
            }
            // As with width, an unchanged value never reaches SetRealHeight.
            set { Update(ref _realHeight, value, null, SetRealHeight); }
        }

        public double ViewboxWidth
        {
            get { return (double) GetValue(ViewboxWidthProperty); }
            set { SetValue(ViewboxWidthProperty, value); }
        }

        public double ViewboxHeight
        {
            get { return (double) GetValue(ViewboxHeightProperty); }
            set { SetValue(ViewboxHeightProperty, value); }
        }

        /// <summary>
        /// Rebuilds RenderTransform from ScaleMatrix followed by the page matrix, but only while
        /// PagePara is set and Dirty is true.
        /// </summary>
        public virtual void Update()
        {
            if (PagePara != null && Dirty)
            {
                Matrix matrix = ScaleMatrix;
                matrix.Append(PagePara.Matrix);
                if (!matrix.IsIdentity)
                {
                    // Wrapping the matrix as T(v)·M·T(−v) applies it in page coordinates, even
                    // though Canvas.Left/Top already place the control at Location. With scale 2
                    // and Location (10,10), the local origin maps to (10,10)·2 − (10,10) =
                    // (10,10), which is page point (20,20).
                    var v = Location;
                    matrix.TranslatePrepend(v.X, v.Y);
                    matrix.Translate(-v.X, -v.Y);
                }

                // OnRender calls Update on every render, so the transform is replaced only when
                // the matrix actually changed.
                if (RenderTransform.Value != matrix)
                {
                    RenderTransform = new MatrixTransform(matrix);
                }
            }
        }


        /// <summary>
        /// The work is queued at ContextIdle priority, so it runs after pending higher-priority
        /// dispatcher work such as layout and rendering, and the control has its size when the
        /// snapshot is taken.
        /// </summary>
        public void CloudAsync(FrameworkElement control, bool update = false, bool isInnerOperation = false,
            bool pushUndoList = true)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate
            {
                if (Shape is ClassToolSyncShape && Owner != null)
                {
                    // The PNG is regenerated only when update is requested and the owner is
                    // neither a PPT nor a document board; the atom update is sent either way.
                    if (update && !Owner.IsPPT && !Owner.IsDocument)
                        SaveFile(control);
                    Owner.UpdateAtom(this, ActionType.update, null, isInnerOperation, pushUndoList);
                }
            }));
        }

        /// <summary>
        /// Every call creates a new href, so the sync payload points at a new file name instead of
        /// overwriting the previous snapshot.
        /// </summary>
        public virtual void SaveFile(FrameworkElement control)
        {
            if (control == null)
            {
                return;
            }

            ClassToolSyncShape classShap = Shape as ClassToolSyncShape;
            if (classShap == null)
            {
                return;
            }

            // Clearing first means only the newest snapshot is queued for upload.
            UpFiles.Clear();
            classShap.Href = Guid.NewGuid().ToString();
            // BakFile gets the same name; ClassToolSyncShape.FileMd5 reads this file from the
            // images folder.
            string fileName = classShap.BakFile = classShap.Href + ".png";
            string file = Path.Combine(FileConstants.TempFolder, "images", fileName);
            UpFiles.Add(classShap.Href, file);
            // The hook's return value is passed back to AfterSaveFile, so a subclass can adjust
            // the control for rendering and restore it afterwards.
            object param = BeforeSaveFile();
            RenderImage(file, control);
            AfterSaveFile(param);
        }

        /// <summary>
        /// 内容变了 (如改色) 后重新生成快照, 同步时带上新的图片
        /// </summary>
        public void SetMustHref()
        {
            // Nothing is written while ClassToolControl is null.
            SaveFile(ClassToolControl);
        }

        /// <summary>
        /// Renders into the thumbs folder under a new GUID name and returns that path, or an empty
        /// string when there is no control or rendering fails.
        /// </summary>
        public virtual string CreateThumbnail()
        {
            if (ClassToolControl == null)
            {
                return "";
            }

            string fileName = string.Format("{0}.png", Guid.NewGuid());
            string file = Path.Combine(FileConstants.TempFolder, "thumbs", fileName);
            if (!RenderImage(file, ClassToolControl))
            {
                return "";
            }

            return file;
        }

        /// <summary>
        /// Writes element as a PNG at file and reports success. It returns false for a null or
        /// empty path, a null element, an element with no positive size, or any exception.
        /// </summary>
        protected bool RenderImage(string file, FrameworkElement element)
        {
            if (string.IsNullOrEmpty(file) || element == null)
            {
                return false;
            }

            try
            {
                // The old file is deleted first because it is reopened with OpenOrCreate, which
                // would leave the tail of a longer old file after a shorter new PNG.
                if (File.Exists(file))
                    File.Delete(file);
                string folder = Path.GetDirectoryName(file);
                FileUtil.CreateDirectory(folder);

                double width, height;
                // Actual size wins once layout has run, and explicit Width/Height is the fallback.
                // Because NaN > 0 is false, an auto-sized element that was never measured ends in
                // the zero-size branch.
                if (element.ActualWidth > 0 && element.ActualHeight > 0)
                {
                    width = element.ActualWidth;
                    height = element.ActualHeight;
                }
                else if (element.Width > 0 && element.Height > 0)
                {
                    width = element.Width;
                    height = element.Height;
                }
                else
                {
                    LogUtil.Log.Info("SaveFile control Width&Height Is Zero");
                    return false;
                }

                // At 96 DPI one pixel equals one device-independent unit. The casts truncate, so
                // 120.7 × 80.2 gives a 120 × 80 bitmap.
                var bitmap = new RenderTargetBitmap((int) width, (int) height, 96, 96, PixelFormats.Default);
                bitmap.Render(element);
                var png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(bitmap));
                using (var stream = File.Open(file, FileMode.OpenOrCreate))
                {
                    png.Save(stream);
                }

                FileUtil.SetAccessRule(folder);
                return true;
            }
            catch (Exception)
            {
                // A partly written file is removed so no broken PNG stays at that path.
                if (File.Exists(file))
                {
                    FileUtil.DeleteFile(file, true);
                }

                return false;
            }
        }

        public virtual void SizeChangeEnd()
        {
        }

        private static void IsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = d as ClassToolBase;
            if (self != null)
            {
                self.OnIsSelectedChanged((bool) e.NewValue);
            }
        }


        public virtual void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {
        }

        /// <summary>
        /// A selected tool goes to z-index 10 and returns to 0 when deselected; ChangeZIndex moves
        /// its attached lines along with it.
        /// </summary>
        protected virtual void OnIsSelectedChanged(bool isSelected)
        {
            if (isSelected)
            {
                ChangeZIndex(10);
            }
            else
            {
                ChangeZIndex(0);
            }
        }

        protected virtual object GetInfo()
        {
            return null;
        }

        protected virtual void Info_ChangeAfter(object value)
        {
        }

        protected virtual object BeforeSaveFile()
        {
            return null;
        }

        protected virtual void AfterSaveFile(object param)
        {
        }

        /// <summary>
        /// Base ids are random GUIDs, used only when no id has been assigned.
        /// </summary>
        protected virtual string GetId()
        {
            return Guid.NewGuid().ToString();
        }

        [JsonProperty("shapeId")]
        public string Id
        {
            set { _id = value; }
            get
            {
                // The id is created on first read and then kept; an assigned empty id is also
                // replaced by a generated one.
                if (string.IsNullOrEmpty(_id))
                {
                    _id = GetId();
                }

                return _id;
            }
        }

        protected virtual double GetRealWidth()
        {
            return double.NaN;
        }

        protected virtual void SetRealWidth(double value)
        {
        }

        protected virtual double GetRealHeight()
        {
            return double.NaN;
        }

        protected virtual void SetRealHeight(double value)
        {
        }

        [JsonProperty("location")]
        public virtual System.Windows.Point Location
        {
            get { return _location; }
            set { Coerce(ref _location, value, null, Location_ChangeAfter); }
        }

        protected virtual void SetOwner(bool inSet = true)
        {
        }

        protected virtual void PagePara_ChangeBefore(PageParameter field, PageParameter value)
        {
        }

        protected virtual void ClassToolEditMode_ChangeBefore(ClassToolEditMode field, ClassToolEditMode value)
        {
        }

        /// <summary>
        /// Location is in canvas coordinates, so moving the tool means setting Canvas.Left/Top;
        /// Update later builds the render transform around this point.
        /// </summary>
        protected virtual void Location_ChangeAfter(System.Windows.Point value)
        {
            Canvas.SetLeft(this, value.X);
            Canvas.SetTop(this, value.Y);
        }

        /// <summary>
        /// Like Coerce, but returns early when old and new are equal by Equals, so neither hook
        /// runs.
        /// </summary>
        protected void Update<T>(ref T field, T value, Action<T, T> before = null, Action<T> after = null)
        {
            if (Equals(field, value))
            {
                return;
            }

            Coerce(ref field, value, before, after);
        }

        /// <summary>
        /// Always calls before(old, new), then assigns, then calls after(new), whether or not the
        /// value changed.
        /// </summary>
        protected void Coerce<T>(ref T field, T value, Action<T, T> before = null, Action<T> after = null)
        {
            if (before != null)
            {
                before(field, value);
            }

            field = value;
            if (after != null)
            {
                after(value);
            }
        }

        /// <summary>
        /// Only attached atoms whose shape is a LineShape follow the z-index; other union atoms
        /// keep their own.
        /// </summary>
        protected void ChangeZIndex(int zIndex = 0)
        {
            SetValue(Canvas.ZIndexProperty, zIndex);
            foreach (var atom in UnionAtoms)
            {
                if (atom.Shape is LineShape)
                {
                    Canvas.SetZIndex(atom as UIElement, zIndex);
                }
            }
        }

        public virtual Rect Bound { get; }

        public virtual Thickness MarginBound
        {
            get { return new Thickness(0); }
        }

        public bool IsSelected
        {
            get { return (bool) GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        [JsonProperty("type")]
        public string Name
        {
            // Every class tool is serialized with the fixed type "subject".
            get { return "subject"; }
        }

        public virtual bool Dirty { get; set; }

        public virtual Matrix ScaleMatrix { get; set; }

        public virtual bool Resizable { get; set; }

        public virtual bool CanRotate { get; set; }

        public virtual bool CanTransPoint { get; set; }

        [JsonProperty("rotate")]
        public virtual double Rotate
        {
            get { return _rotate; }
            set { _rotate = value; }
        }

        public virtual IBaseAtom Clone()
        {
            return null;
        }

        #region 复制粘贴

        /// <summary>
        /// 粘贴的卡片加载完成 (内容就绪) 时发出, 剪贴板这时才把它同步到云端
        /// </summary>
        public event EventHandler CopyAtomAdded;

        protected void RaiseCopyAtomAdded(object sender)
        {
            CopyAtomAdded?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Base Clone returns null, so Copy and Paste return null unless a subclass overrides
        /// Clone.
        /// </summary>
        public virtual IAtom Copy()
        {
            return Clone() as IAtom;
        }

        /// <summary>
        /// 以副本 (新 Id) 放到 location; 加载完成后发出 CopyAtomAdded
        /// </summary>
        public virtual IAtom Paste(Point location, Vector vector, WhiteBoardCanvas owner)
        {
            // The clone gets a new GUID so the pasted card is a separate atom. Owner and location
            // then go through their setters, so SetOwner and Location_ChangeAfter run.
            var card = Clone() as ClassToolBase;
            if (card == null)
            {
                return null;
            }
            card.Id = Guid.NewGuid().ToString();
            card.Owner = owner;
            card.Location = location;
            // The handler removes itself before raising, so CopyAtomAdded fires once, on the first
            // Loaded, even if the card is loaded again later.
            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
            {
                card.Loaded -= loaded;
                card.RaiseCopyAtomAdded(card);
            };
            card.Loaded += loaded;
            return card;
        }

        #endregion

        /// <summary>
        /// Returns 10 whenever the mouse or stylus is over the control and -1 otherwise; the point
        /// argument is not used.
        /// </summary>
        public virtual int HitShape(Point point)
        {
            if (!IsMouseOver && !IsStylusOver)
            {
                return -1;
            }

            return 10;
        }


        public virtual void MoveTo(Rect newRect, int index = 0)
        {
        }

        public virtual bool IsMultiSelected { get; set; }

        public virtual bool IsMouseDownBeforSelect { get; set; }

        public virtual PageParameter PagePara
        {
            get { return _pagePara; }
            set { Update(ref _pagePara, value, PagePara_ChangeBefore); }
        }

        public virtual Transform PageTransform { get; set; }

        public virtual bool IsFirstDraw { get; set; }

        [JsonProperty("data")]
        public virtual Shape Shape
        {
            // The shape is created on first read with the current SecondType. The setter keeps
            // only ClassToolSyncShape values; any other value leaves null, and the next read
            // creates a new shape.
            get { return _shape ?? (_shape = new ClassToolSyncShape(SecondType, this)); }
            set { _shape = value as ClassToolSyncShape; }
        }

        /// <summary>
        /// Matches when it is the same object, or when Id and full runtime type agree and the
        /// subclass's Compare accepts; base Compare always does.
        /// </summary>
        public bool EqualAtom(IAtom atom)
        {
            if (this == atom)
            {
                return true;
            }

            if (atom.Id != Id)
            {
                return false;
            }

            if (atom.GetType().FullName != GetType().FullName)
            {
                return false;
            }

            ClassToolBase classToolBase = atom as ClassToolBase;
            if (classToolBase != null)
            {
                return Compare(classToolBase);
            }

            return false;
        }

        protected virtual bool Compare(ClassToolBase classTool)
        {
            return true;
        }

        public virtual bool ChangeColor(Color color)
        {
            return false;
        }

        /// <summary>
        /// The bound is scaled by ScaleMatrix before testing, and any overlap with the selection
        /// rectangle, partial or full, counts as selected.
        /// </summary>
        public virtual bool HasMultisSelect(Rect rect)
        {
            RectangleGeometry rectGeometry = new RectangleGeometry();
            rectGeometry.Rect = Bound;
            rectGeometry.Transform = new MatrixTransform(ScaleMatrix);

            RectangleGeometry selectedRectangle = new RectangleGeometry(rect);

            return selectedRectangle.FillContainsWithDetail(rectGeometry) != IntersectionDetail.Empty;
        }

        /// <summary>
        /// Unlike the Rect overload, this tests the bound without ScaleMatrix. With isFill it
        /// checks the bound's fill against geometry; otherwise it tests the geometry's outline,
        /// drawn with a default Pen, against the bound.
        /// </summary>
        public virtual bool HasMultisSelect(Geometry geometry, bool isFill = false)
        {
            RectangleGeometry rectGeometry = new RectangleGeometry(Bound);
            IntersectionDetail detail = IntersectionDetail.Empty;
            if (isFill)
                detail = rectGeometry.FillContainsWithDetail(geometry);
            else
            {
                detail = geometry.StrokeContainsWithDetail(new Pen(), rectGeometry);
            }

            return detail != IntersectionDetail.Empty;
        }

        /// <summary>
        /// For each attached line, clears its moving state and cached geometry, resets LineMatrix
        /// to identity and rebuilds the geometry; Dirty is set on this tool.
        /// </summary>
        public virtual void RefleshOpera()
        {
            foreach (var atom in UnionAtoms)
            {
                LineShape line = atom.Shape as LineShape;
                if (line != null)
                {
                    line.Moving = false;
                    line.LineMatrix = Matrix.Identity;
                    line.Geometry = null;
                    Dirty = true;
                    line.UpdateGeometry();
                    line.ClickGeometry = null;
                }
            }
        }

        public virtual ClassToolEditMode ClassToolEditMode
        {
            get { return _classToolEditMode; }
            // Coerce runs ClassToolEditMode_ChangeBefore on every assignment, even with the same
            // mode.
            set { Coerce(ref _classToolEditMode, value, ClassToolEditMode_ChangeBefore); }
        }

        public int EditType { get; set; }

        /// <summary>
        /// One RectangleGeometry is reused, and its Rect follows Bound on each read; callers get
        /// the current bound but share the same instance.
        /// </summary>
        public virtual RectangleGeometry OutLine
        {
            get
            {
                if (_outline == null)
                {
                    _outline = new RectangleGeometry();
                }

                _outline.Rect = Bound;

                // When CanRotate is false the previous transform is left in place; a zero angle
                // clears the transform instead of adding an identity rotation.
                if (CanRotate)
                {
                    var c = PointExtension.Center(Bound);
                    _outline.Transform = Rotate == 0 ? null : new RotateTransform(Rotate, c.X, c.Y);
                }

                return _outline;
            }
        }

        [JsonProperty("unionAtoms")]
        public List<string> UnionAtom
        {
            get
            {
                // Live atoms take precedence: once any exist, their ids replace the stored list,
                // so earlier loaded ids are returned only while nothing is attached.
                if (UnionAtoms.Count > 0)
                {
                    unionAtom = UnionAtoms.Select(p => p.Id).ToList();
                }

                return unionAtom;
            }
            set { unionAtom = value; }
        }

        public bool IsDisposing { get; set; }

        public virtual WhiteBoardCanvas Owner
        {
            get
            {
                // With no explicit owner, the visual parent is used if it is a WhiteBoardCanvas,
                // and SetOwner(false) signals that it came from the getter.
                if (_owner == null)
                {
                    _owner = VisualTreeHelper.GetParent(this) as WhiteBoardCanvas;
                    if (_owner != null)
                        SetOwner(false);
                }

                return _owner;
            }
            set
            {
                // Setting null clears the field, but the next read may resolve the owner from the
                // visual parent again.
                _owner = value;
                if (value != null)
                    SetOwner();
            }
        }

        public bool IsHighlight { get; set; }

        public List<IAtom> UnionAtoms { get; set; } = new List<IAtom>();

        public virtual AtomAttribute AtomAttr { get; set; } = AtomAttribute.DefaultDrawingAttribute;

        public virtual MenuType MenuType { get; set; } = BasicMenuType;

        public virtual bool KeepScale { get; set; } = true;

        /// <summary>
        /// Only LineShape atoms are considered. A line is attached when the outline result is
        /// NotCalculated, FullyInside, FullyContains or Intersects, and the method then returns
        /// true even if the line was already attached.
        /// </summary>
        public virtual bool CheckUnion(IAtom atom)
        {
            bool hasChange = false;
            LineShape line = atom.Shape as LineShape;
            if (line != null)
            {
                //check the line if inside the shape
                var result = OutLine?.FillContainsWithDetail(line.Geometry);
                if (result != null)
                {
                    switch (result)
                    {
                        case IntersectionDetail.NotCalculated:
                            break;
                        case IntersectionDetail.FullyInside:
                            break;
                        case IntersectionDetail.FullyContains:
                            break;
                        case IntersectionDetail.Intersects:
                            break;
                        // Empty, meaning no contact, ends here without attaching.
                        default:
                            return hasChange;
                    }

                    // Duplicates are checked by Id here, while AddLineAtom checks by object
                    // reference.
                    if (UnionAtoms.Find(p => p.Id == atom.Id) == null)
                    {
                        AddLineAtom(atom);
                    }

                    hasChange = true;
                }
            }

            return hasChange;
        }

        /// <summary>
        /// Attaches a line atom and ties its removal to this tool. Non-line atoms are ignored but
        /// still return true; false comes only after a logged exception.
        /// </summary>
        public bool AddLineAtom(IAtom atom)
        {
            try
            {
                if (UnionAtoms == null)
                {
                    UnionAtoms = new List<IAtom>();
                }

                Shape shape = atom.Shape;
                var line = shape as LineShape;
                if (line != null)
                {
                    if (!UnionAtoms.Contains(atom))
                    {
                        UnionAtoms.Add(atom);
                    }

                    line.Owner = Owner;
                    // When the line is disposed on its own, it drops out of UnionAtoms; while its
                    // IsDisposing is set, as in RemoveAllUnionAtom, the callback does nothing.
                    line.DisposedAction = () =>
                    {
                        if (line.IsDisposing)
                        {
                            return;
                        }

                        UnionAtoms.Remove(atom);
                    };
                }

                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("ClassToolBase AddAtom", ex);
            }

            return false;
        }

        /// <summary>
        /// Detaches a line without deleting it, resetting its parent id, angles, rotation and
        /// dispose callback so this tool no longer tracks it.
        /// </summary>
        public void RemoveLineAtom(IAtom atom)
        {
            if (UnionAtoms == null || UnionAtoms.Count <= 0)
            {
                return;
            }

            LineShape line = atom.Shape as LineShape;
            if (line != null)
            {
                // The UnionAtom getter first rebuilds the cached id list from UnionAtoms, and then
                // the id is removed from that list.
                UnionAtom.Remove(atom.Id);
                UnionAtoms.Remove(atom);
                line.ParentId = null;
                line.BaseAngle = 999;
                line.CurrentAngle = 0;
                line.Rotate = 0;
                line.DisposedAction = null;
            }
        }

        /// <summary>
        /// Removes every attached line from the owner canvas; without an owner nothing happens.
        /// </summary>
        public void RemoveAllUnionAtom()
        {
            if (Owner != null)
            {
                if (UnionAtoms?.Count > 0)
                {
                    foreach (var atom in UnionAtoms)
                    {
                        LineShape line = atom.Shape as LineShape;
                        if (line != null)
                        {
                            // IsDisposing is set so that, if removal runs the line's
                            // DisposedAction, the callback returns without changing UnionAtoms
                            // while this foreach enumerates it, which a List does not allow.
                            line.IsDisposing = true;
                            Owner.RemoveIAtom(atom);
                            line.IsDisposing = false;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Applies the tool's edit gesture to attached lines. The index is stored in EditType and 6
        /// returns at once; 9 and 11 scale each line, 5 moves it, and any other index only marks
        /// lines dirty and rebuilds their geometry.
        /// </summary>
        public void Translate(Vector vector, double scale, Point scaleCenter, Point rotateCenter, int index,
            double angle = 0)
        {
            try
            {
                EditType = index;
                if (index == 6)
                {
                    return;
                }

                foreach (var atom in UnionAtoms)
                {
                    LineShape line = atom.Shape as LineShape;
                    if (line != null)
                    {
                        // The angle is taken relative to each line's BaseAngle and rounded to five
                        // decimals; angle 30 with BaseAngle 10 gives 20.
                        double rotateAngle = Math.Round(angle - line.BaseAngle, 5);
                        if (index == 9 || index == 11)
                        {
                            line.Scale(scale, scale, scaleCenter, rotateCenter, vector, rotateAngle, true);
                        }
                        else if (index == 5)
                        {
                            line.MoveTo(vector.X, vector.Y);
                        }

                        atom.Dirty = true;
                        line.UpdateGeometry();
                        atom.InvalidateVisual();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, and any remaining lines are skipped.
                LogUtil.Log.Error(ex.StackTrace);
            }
        }

        public virtual void Dispose()
        {
        }


        Visibility IAtom.Visibility
        {
            get { return Visibility; }
            set { Visibility = value; }
        }

        void IAtom.InvalidateVisual()
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Update runs first so the render transform matches the current page and scale before
        /// drawing.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Update();
            base.OnRender(drawingContext);
            if (!IsSelected)
            {
                return;
            }

            if (IsHighlight)
            {
                Pen boardPen = new Pen(new SolidColorBrush(
                    (Color) ColorConverter.ConvertFromString("#FFC933")), 2);
                boardPen.DashStyle = new DashStyle(new List<double>() {2, 2}, 0);
                // The thickness is divided by the page scale so the dashed border keeps the same
                // on-screen width; at scale 2 it is 0.5 units. This replaces the 2 passed to the
                // constructor.
                boardPen.Thickness = 1 / PagePara.Scal.Width;
                // Drawn in local coordinates from the origin with Bound's size; this reads
                // PagePara, so PagePara must be set whenever a selected tool is highlighted.
                drawingContext.DrawRoundedRectangle(null, boardPen, new Rect(new Point(0, 0), Bound.Size), 0, 0);
            }
        }

        /// <summary>
        /// Uses the sync shape's ClassToolPeer, which exposes the tool's JSON through the Value
        /// pattern; otherwise the base peer is used.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            var shap = Shape as ClassToolSyncShape;
            if (shap != null)
            {
                return shap.OnCreateAutomationPeer(null);
            }

            return base.OnCreateAutomationPeer();
        }
    }
}
