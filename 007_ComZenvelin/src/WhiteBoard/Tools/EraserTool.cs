/*
 * Implements an eraser tool for a whiteboard canvas. On pointer down and on each move, it sweeps
 * the segment from the previous point to the current one against every line-shape atom on the
 * current page that sits above the visible poem preview. Each stroke the sweep hits is replaced
 * with its surviving pieces through OwnerCanvas.OperaAtoms. The replacements build up in the
 * erasers list until MouseUp passes that list to the canvas undo stack and resets the tool. The
 * eraser radius grows with pointer speed between minSize and maxSize, smoothed against the
 * previous size. A circular cursor drawn through a DragDropAdorner follows that size and is also
 * refreshed on every render frame while the left button is held.
 */
using Com.Zenvelin.Internal;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    public class EraserTool : IDrawTool {
        /// <summary>
        /// These bounds are static, so SetEraserSizeRange changes them for every EraserTool
        /// instance at once.
        /// </summary>
        private static double minSize = 21.0;
        private static double maxSize = 72.0;
        private int radius = (int)minSize;
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IAtom shape;
        private Point? bgn_point;
        private List<IAtom> list_polyLine;
        /// <summary>
        /// Stays -1 until MouseDown or SetEraserSizeRange assigns a real size.
        /// </summary>
        private double cursize = -1.0;
        /// <summary>
        /// Size at the end of the previous segment; EraserLine uses it as the start width of the
        /// swept area, and UpdataCurSize blends it with the new target size.
        /// </summary>
        private double lastSize = minSize;
        private bool isErasering;
        /// <summary>
        /// Delete and insert records for the current stroke; cleared at MouseDown and in
        /// ResetMouseStatus, handed to the undo stack at MouseUp.
        /// </summary>
        private List<EraserAtom> erasers = new List<EraserAtom>();
        private Ellipse ellipseCursor;
        private Border borderCursor;
        private DragDropAdorner adorner;
        private AdornerLayer mAdornerLayer;
        /// <summary>
        /// Decayed running total of scaled move lengths that sets the smoothing weight in
        /// UpdataCurSize.
        /// </summary>
        private double movedistan;
        private IAtomAttribute optionSettings;
        /// <summary>
        /// Page index of the visible poem preview; shapes at or below it are skipped while erasing,
        /// and -1 means no shape is skipped.
        /// </summary>
        private int poemPreviewIndex = -1;
        public int Radius
        {
            get
            {
                // M11 is the canvas horizontal scale, so the radius is turned into canvas units:
                // radius 21 at scale 2 gives (21 + 1) / 2 = 11.
                double scale = OwnerCanvas.RenderTransform.Value.M11;
                return (int)((radius + 1) / scale);
            }
            set
            {
                radius = value;
                try
                {
                }
                catch (Exception e)
                {
                    this.log.Error("Create Cursor Exception", e);
                    OwnerCanvas.Cursor = Cursors.SizeAll;
                }
            }
        }

        public string Name
        {
            get { return "eraser"; }
        }

        public IAtom Data
        {
            get { return null; }
        }

        /// <summary>
        /// The explicit IDrawTool implementation further down returns false, so callers that hold
        /// the tool as an IDrawTool get false, not this value.
        /// </summary>
        public bool WindowMousePenetration
        {
            get { return true; }
        }

        public string EraserName { get; set; }

        public bool IsErasering
        {
            get { return isErasering; }
        }

        private AdornerLayer AdornerLayer
        {
            // The layer is looked up once and cached; UpdateCursor clears the cache when the
            // cursor moves to a new parent panel.
            get { return mAdornerLayer ?? (mAdornerLayer = AdornerLayer.GetAdornerLayer(OwnerCanvas)); }
        }

        public EraserTool() {
            ellipseCursor = new Ellipse() {
                Fill = new SolidColorBrush((Color)SR.GetValue("Color.Basic.White")) {Opacity = 0.6},
                StrokeThickness = 1,
                Stroke = SR.GetValue("Brushes.Brand.Main") as Brush,
                Cursor = Cursors.None
            };
            borderCursor = new Border() { Child = ellipseCursor };
            Panel.SetZIndex(borderCursor, -1);
            // The huge negative margin places the border far outside its panel's visible area, and
            // Z-index -1 puts it beneath its siblings.
            borderCursor.Margin = new Thickness(-9999999.0, -9999999.0, 0.0, 0.0);
            this.list_polyLine = new List<IAtom>();
        }

        /// <summary>
        /// Besides the shared static bounds, this resets this instance's current and last size to
        /// the new minimum.
        /// </summary>
        public void SetEraserSizeRange(bool isEraserInPen) {
            if(isEraserInPen)
            {
                minSize = 48;
                maxSize = 90.0;
            }
            else
            {
                minSize = 21.0;
                maxSize = 72.0;
            }
            this.cursize = minSize;
            this.lastSize = minSize;
        }

        /// <summary>
        /// Has an effect only after UpdateCursor has created the adorner. It also restarts the
        /// segment at the device's current position, so the next move does not sweep from an old
        /// point.
        /// </summary>
        public void SetCurDevice(StylusDevice currentDevice) {
            if (this.adorner != null) {
                this.adorner.InputDevice = currentDevice;
                this.bgn_point = new Point?(currentDevice.GetPosition(this.OwnerCanvas));
            }
        }

        public IAtomAttribute OptionSettings
        {
            get { return optionSettings; }
            set { optionSettings = value; }
        }
        public Matrix Matrix { get; set; }

        InkType IDrawTool.InkType
        {
            get { return InkType.eraser; }
        }

        /// <summary>
        /// Through the interface, Data is always null and assignments are ignored.
        /// </summary>
        IAtom IDrawTool.Data
        {
            get { return null; }
            set { }
        }

        bool IDrawTool.WindowMousePenetration
        {
            get { return false; }
        }

        public WhiteBoardCanvas OwnerCanvas { get; private set; }

        /// <summary>
        /// A null canvas throws. The cursor is built at once only if the left button is already
        /// down, and a failure while building it falls back to the SizeAll cursor.
        /// </summary>
        public void Start(WhiteBoardCanvas c) {
            if (c == null) {
                throw new ArgumentNullException();
            }

            OwnerCanvas = c;
            if (OwnerCanvas != null) {
                try {
                    log.Debug("Eraser Start；" + EraserName);
                    if (Mouse.LeftButton == MouseButtonState.Pressed) {
                        UpdateCursor(radius);
                    }
                }
                catch (Exception e) {
                    log.Error("Create Cursor Exception", e);
                    OwnerCanvas.Cursor = Cursors.SizeAll;
                }
                CompositionTarget.Rendering += OnCompositionTargetRendering;
            }
        }

        /// <summary>
        /// ResetMouseStatus releases capture on OwnerCanvas, so it has to run before the canvas
        /// reference is cleared; the render hook is removed in every case.
        /// </summary>
        public void Stop() {
            if (OwnerCanvas != null) {
                ResetMouseStatus();
                OwnerCanvas.Cursor = Cursors.Arrow;
                OwnerCanvas = null;
            }

            if (shape != null) {
                shape.IsSelected = false;
                shape = null;
            }
            CompositionTarget.Rendering -= OnCompositionTargetRendering;
        }

        /// <summary>
        /// Always returns false. In split view, a second press while a stroke is still in progress
        /// is ignored.
        /// </summary>
        public bool MouseDown(Point pt, bool isDouble = false) {

            try
            {
                if (OwnerCanvas == null)
                {
                    log.Debug("EraserTool MouseDown:OwnerCanvas is Null.");
                    return false;
                }
                if (OwnerCanvas.IsSplitView && isErasering)
                    return false;
                isErasering = true;
                cursize = minSize;
                lock (erasers)
                {
                    erasers.Clear();
                    Console.WriteLine("MouseDown:erasers.Clear");
                }
                // With bgn_point equal to pt, UpdataCurSize sees a zero-length move. The target
                // size is then minSize, and the blend weight 0 / movedistan leaves cursize equal
                // to lastSize once movedistan is positive.
                bgn_point = pt;
                 UpdataCurSize(pt);
                UpdateCursor(cursize);
                if(OwnerCanvas.PoemPreview != null && OwnerCanvas.PoemPreview.IsVisible)
                    poemPreviewIndex = OwnerCanvas.CurPage.IndexOf(OwnerCanvas.PoemPreview);
                else
                    poemPreviewIndex = -1;
                // Shapes are visited from the top index down, and each one's own index is passed
                // on, because EraserLine records it as the position for the delete and insert
                // entries.
                for (int i = OwnerCanvas.CurPage.ShapeCount - 1; i > -1; i--) {
                    shape = OwnerCanvas.CurPage[i];
                    if (i <= poemPreviewIndex || !(shape.Shape is LineShape))
                        continue;
                    EraserLine(pt, shape, i);
                }
                GernerMethod.SendDotModel((DotOperaType)0xD03, new object[0]);
                OwnerCanvas.UpdateCanvas(false);
                // Mouse capture is taken only outside split view.
                if(!OwnerCanvas.IsSplitView)
                    OwnerCanvas.CaptureMouse();
            }
            catch (Exception e)
            {
                log.Error("IDrawTool.MouseDown", e);
            }

            return false;
        }

        public void MouseMove(Point pt) {
            if (OwnerCanvas == null)
                return;
            if (!isErasering)
            {
                log.Debug("EraserTool MouseMove:isErasering is false.");
                return;
            }
            // Covers a move that arrives without a stored start point, such as after SetCurDevice
            // was never called; the first segment then has zero length.
            if (!bgn_point.HasValue) {
                bgn_point = pt;
            }

            UpdataCurSize(pt);
            UpdateCursor(cursize);

            for (int i = OwnerCanvas.CurPage.ShapeCount - 1; i > -1; i--) {
                shape = OwnerCanvas.CurPage[i];
                if (i <= poemPreviewIndex || !(shape.Shape is LineShape))
                    continue;
                EraserLine(pt, shape, i);
            }
            OwnerCanvas.UpdateCanvas(false);
            // The end size and end point of this segment become the start of the next, so
            // consecutive segments join without gaps.
            lastSize = cursize;
            bgn_point = pt;
        }

        public void MouseUp(Point pt) {
            // Reset before the null check, so the next stroke starts with no preview limit even if
            // the canvas is gone.
            poemPreviewIndex = -1;
            lock (erasers)
            {
                if (OwnerCanvas == null)
                {
                    log.Debug("EraserTool MouseUp:OwnerCanvas is Null.");
                    return;
                }
                OwnerCanvas.AddErasorUndo(erasers);
                if (erasers.Count > 0)
                {
                    // The added notification is raised only when the stroke actually erased
                    // something.
                    OwnerCanvas.RaiseAtomAdded(OwnerCanvas.CurPage, null);
                }
            }
            ResetMouseStatus();
        }

        void IDrawTool.Release() {
        }
        /// <summary>
        /// Both endpoints are mapped into page coordinates. The widths add half the stroke
        /// thickness to the eraser size and divide by the slide scale: lastSize 21, LineSize 4 and
        /// SlideScal 1 give a start width of 23.
        /// </summary>
        private void EraserLine(Point point, IAtom iatom, int i)
        {
            // Atoms that are off screen are left untouched.
            if (iatom is Atom && !(iatom as Atom).InScreen)
                return;

            var list = new List<EraserAtom>();
            LineShape shape = iatom.Shape as LineShape;
            if (shape == null)
                return;
            Point styluspointP1 = ChangePointToAtom(bgn_point.Value);
            Point styluspointP2 = ChangePointToAtom(point);
            var width1 = (lastSize + 0.5 * shape.LineSize) / OwnerCanvas.SlideScal;
            var width2 = (cursize + 0.5 * shape.LineSize) / OwnerCanvas.SlideScal;
            bool isHit = false;
            // The start width is passed twice and the end width once, so the swept area tapers
            // from width1 to width2.
            var collections = InkOperation.SubPointForArea(shape.StylusPoints, new EraserInfo(styluspointP1, styluspointP2, width1, width1, default(EraserType), width2), out isHit);
            // isHit means the stroke was hit. The original is deleted and each surviving piece is
            // put back at the same index as a new atom with a cleared geometry and id.
            if (isHit)
            {
                //需要给pages的atom设置状态
                EraserAtom eraserAtom = new EraserAtom() { Atom = iatom, Index = i, Action = ActionType.delete, IsNeedUpToCloud = false };
                list.Add(eraserAtom);
                if (collections.Count > 0)
                {
                    foreach (System.Windows.Input.StylusPointCollection sc in collections)
                    {
                        LineShape clone = shape.Clone() as LineShape;
                        clone.Geometry = null;
                        clone.StylusPoints = sc;
                        eraserAtom = new EraserAtom() { Atom = new Atom(clone) { IsFirstDraw = false, Id = null }, Index = i, Action = ActionType.insert, IsNeedUpToCloud = false };
                        list.Add(eraserAtom);
                    }
                }
                // The delete and the inserts are applied to the page together as a single eraser
                // operation.
                OwnerCanvas.OperaAtoms(list, ActionType.Eraser);
                // If iatom is a piece inserted earlier in this same stroke, its pending insert
                // record is dropped along with the new delete entry at list[0]. The net record
                // stays one delete of the original plus inserts of the current pieces.
                if (erasers.FindAll(x => x.Atom == iatom).Count > 0)
                {
                    list.RemoveAt(0);
                    erasers.RemoveAll(x => x.Atom == iatom);
                }
                erasers.AddRange(list);
            }
        }

        /// <summary>
        /// Replays the eraser paths stored on the line shape (shape.Erasers) segment by segment,
        /// with the same delete and insert bookkeeping as EraserLine. The stored points and widths
        /// are used as they are, without mapping them to page coordinates. Each eraser path needs
        /// at least one point, because Points[0] is read without a check.
        /// </summary>
        private void UpdateAppEraser(Point point, IAtom iatom, int i)
        {
            var list = new List<EraserAtom>();
            LineShape shape = iatom.Shape as LineShape;
            foreach (EraserShape erShape in shape.Erasers)
            {
                EraserPoint preEraserPoint = erShape.Points[0];
                for (int j = 1; j < erShape.Points.Count; j++)
                {
                    EraserPoint nextEraserPoint = erShape.Points[j];
                    bool isHit = false;
                    var collections = InkOperation.SubPointForArea(shape.StylusPoints, new EraserInfo(preEraserPoint.Point, nextEraserPoint.Point, preEraserPoint.Width, preEraserPoint.Width, default(EraserType), nextEraserPoint.Width), out isHit);
                    if (isHit)
                    {
                        //需要给pages的atom设置状态
                        EraserAtom eraserAtom = new EraserAtom() { Atom = iatom, Index = i, Action = ActionType.delete, IsNeedUpToCloud = false };
                        list.Add(eraserAtom);
                        if (collections.Count > 0)
                        {
                            foreach (System.Windows.Input.StylusPointCollection sc in collections)
                            {
                                LineShape clone = shape.Clone() as LineShape;
                                clone.StylusPoints = sc;
                                eraserAtom = new EraserAtom() { Atom = new Atom(clone) { IsFirstDraw = false }, Index = i, Action = ActionType.insert, IsNeedUpToCloud = false };
                                list.Add(eraserAtom);
                            }
                        }
                        OwnerCanvas.OperaAtoms(list, ActionType.Eraser);
                        if (erasers.FindAll(x => x.Atom == iatom).Count > 0)
                        {
                            list.RemoveAt(0);
                            erasers.RemoveAll(x => x.Atom == iatom);
                        }
                            erasers.AddRange(list);
                    }
                }
            }
        }

        /// <summary>
        /// Requires a non-null OwnerCanvas. Removing the adorner means the next UpdateCursor builds
        /// a fresh one that is bound to the current stylus.
        /// </summary>
        private void ResetMouseStatus() {
            isErasering = false;
            bgn_point = null;
            cursize = minSize;
            lastSize = cursize;
            OwnerCanvas.ReleaseMouseCapture();
            if (adorner != null)
            {
                AdornerLayer.Remove(adorner);
                adorner = null;
            }
            erasers.Clear();
        }

        private void UpdateCursor(double size) {
            if (Application.Current == null) {
                return;
            }
            // Calls from other threads are re-posted to the UI dispatcher, because the cursor
            // elements belong to that thread.
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread) {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { UpdateCursor(size); }));
                return;
            }
            // Nothing is drawn when there is no canvas, or when CanRender for EraserName returns
            // true.
            if (OwnerCanvas == null || OwnerCanvas.CanRender(EraserName)) {
                return;
            }

            // The border is moved into the canvas ToolCanvas when needed. The cached adorner layer
            // is dropped because the layer found for the new parent can differ.
            if (borderCursor.Parent != OwnerCanvas.ToolCanvas) {
                if (borderCursor.Parent != null)
                    (borderCursor.Parent as Panel).Children.Remove(borderCursor);
                mAdornerLayer = null;
                OwnerCanvas.AddToolControl(borderCursor, true);
            }
            // Sizes below minSize are raised to it; the border is then 2 × size on each side, so
            // 21 gives 42 × 42.
            size = Math.Max(size, minSize);
            if (adorner == null) {
                Rect? pen = null;
                // Without an EraserName, the adorner has no pen bound. With a name, the bound and
                // ink control come from that split view's info.
                if (EraserName == null)
                {
                    adorner = new DragDropAdorner(borderCursor, null);                    
                }
                else
                {
                    SplitViewInfo info;
                    if (OwnerCanvas.TryGetSplitViewInfo(EraserName, out info))
                    {
                        pen = info.SplitInkControl.PenBound;
                    }
                    adorner = new DragDropAdorner(borderCursor, pen, info.SplitInkControl);
                }
                adorner.InputDevice = Stylus.CurrentStylusDevice;
                AdornerLayer.Add(adorner);
            }
            borderCursor.Width = size * 2;
            borderCursor.Height = size * 2;
            AdornerLayer.Update();
        }

        /// <summary>
        /// Builds a small rectangle whose side equals the pressure factor, maps it with the inverse
        /// page transform and returns the top-left of the mapped bounds, keeping the pressure. For
        /// a positive scale plus translation, that corner is exactly the mapped point.
        /// </summary>
        private StylusPoint ChangePointToAtom(StylusPoint styluspoint)
        {
            Rect rect = new Rect(styluspoint.ToPoint(),new Size(styluspoint.PressureFactor, styluspoint.PressureFactor));
            rect = OwnerCanvas.CurPage.PagePara.Transform.Inverse.TransformBounds(rect);
            return new StylusPoint(rect.X, rect.Y, styluspoint.PressureFactor);
        }

        private Point ChangePointToAtom(Point point)
        {
            // A fixed pressure of 0.5 is used, which makes the helper rectangle 0.5 × 0.5.
            return ChangePointToAtom(new StylusPoint(point.X, point.Y, 0.5F)).ToPoint();
        }

        /// <summary>
        /// Needs bgn_point to be set. Move length is scaled by M11, and the target size rises
        /// linearly up to a 15-unit move. With min 21 and max 72, a first move of 6 gives 21 + 51 ×
        /// 0.4 = 41.4; movedistan becomes 6 and the weight is 1, so cursize is 41.4. A following
        /// move of 3 takes movedistan to 9, decayed to 8.55, so the weight is about 0.351. That
        /// blends 41.4 toward the target 31.2 and gives about 37.8.
        /// </summary>
        private void UpdataCurSize(Point point)
        {
            Vector vector = point - bgn_point.Value;
            double strokeLength = vector.Length * OwnerCanvas.RenderTransform.Value.M11;
            movedistan = movedistan + strokeLength;
            cursize = minSize + (maxSize - minSize) * Math.Min(1.0, strokeLength / 15.0);
            if (movedistan > 0)
            {
                // The decay never drops the total below the current step, so the blend weight
                // strokeLength / movedistan stays within 0 to 1.
                movedistan = Math.Max(movedistan * 0.95, strokeLength);
                cursize = ((1 - (strokeLength / movedistan)) * lastSize) + ((strokeLength / movedistan) * cursize);
            }
            else
            {
                // Used only when nothing has moved yet, so the weight cannot come from movedistan.
                cursize = lastSize * InkConstants.PreWeightRatio + cursize * InkConstants.WeightRatio;
            }
            cursize = Math.Max(cursize, minSize);
            cursize = Math.Min(cursize, maxSize);
        }

        private void OnCompositionTargetRendering(object sender, EventArgs e) {
            // Keeps the cursor size in step with cursize on every frame while a stroke is in
            // progress.
            if (isErasering && Mouse.LeftButton == MouseButtonState.Pressed) {
                UpdateCursor(cursize);
            }
        }
    }

    /// <summary>
    /// One recorded page change, a delete or an insert of an atom at an index, that ToUndoObject
    /// turns into an undo entry.
    /// </summary>
    public class EraserAtom
    {
        private ActionType action = ActionType.none;

        private IAtom atom;
        private object oldValue;
        private object newValue;
        private int index = -1;
        /// <summary>
        /// Defaults to true; the eraser's own records set it to false.
        /// </summary>
        private bool isNeedUpToCloud = true;
        public ActionType Action
        {
            set { this.action = value; }
            get { return this.action; }
        }
        public IAtom Atom
        {
            set
            {
                // The value must not be null, because its Shape is read. For brush-pen writing,
                // the cast to Atom has to succeed for the scaling mode to be set on it.
                if (value.Shape is ChineseBrushPenWritingShape)
                {
                    RenderOptions.SetBitmapScalingMode((value as Atom), BitmapScalingMode.Unspecified);
                }
                this.atom = value;
            }
            get
            {
                return this.atom;
            }
        }
        public object OldValue
        {
            set
            {
                this.oldValue = value;
            }
            get
            {
                return this.oldValue;
            }
        }
        public object NewValue
        {
            set
            {
                this.newValue = value;
            }
            get
            {
                return this.newValue;
            }
        }

        /// <summary>
        /// 撤销速记的下标，-1表示下标未知，待增删图元后设置
        /// </summary>
        public int Index
        {
            set { this.index = value; }
            get { return this.index; }
        }
        /// <summary>
        /// 标识这个图元是否需要上传到云端
        /// </summary>
        public bool IsNeedUpToCloud
        {
            set { this.isNeedUpToCloud = value; }
            get { return this.isNeedUpToCloud; }
        }
        public UndoRedoObject ToUndoObject()
        {
            // OldValue and NewValue become the before and after objects, and Index becomes the
            // shape index of the undo entry.
            UndoData undoData = new UndoData { OBeforeObject = this.OldValue, OAfterObject = this.NewValue };
            UndoRedoObject TempUndoRedoObject = new UndoRedoObject
            {
                EActionType = this.Action,
                EObjectType = ObjectType.Atom,
                OActionObject = this.Atom,
                OUndoRedoData = undoData,
                IShapeIndex = Index
            };
            return TempUndoRedoObject;
        }
    }
}
