/*
 * Selection tool for the whiteboard canvas. MouseDown hit-tests the current selection, then the
 * page, and selects the hit atom, toggles it into a multi-selection with Shift, or clears the
 * selection on empty space. A drag from empty space then grows either a rectangle (MouseMove) or a
 * freehand lasso (TouchMove), and collects the covered atoms into selectAtoms. MouseUp turns that
 * result into a single or multi selection on Data and sends a dot-model event. Data is a proxy for
 * OwnerCanvas.SelectAtom, so Start must supply the canvas before any input arrives. The bindable
 * properties let a view draw the rectangle and lasso overlays.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.WhiteBoard.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static log4net.Appender.ColoredConsoleAppender;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    [JsonObject(MemberSerialization.OptOut)]
    public class PointerTool : NotifyObject, IDrawTool
    {
        /// <summary>
        /// Logger for exceptions swallowed in MouseDown and MouseDoubleClick, and for the
        /// lasso-closing debug message.
        /// </summary>
        private readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private WhiteBoardCanvas ownerCanvas;
        public InkType InkType => InkType.pointer;
        /// <summary>
        /// 当前数据对象
        /// </summary>
        public IAtom Data
        {
            // Data is not stored in this class; reading and writing both go through OwnerCanvas,
            // so they need Start to have run and Stop not to have run since.
            get { return OwnerCanvas.SelectAtom; }
            set
            {
                OwnerCanvas.SelectAtom = value;
            }
        }

        public Matrix Matrix { get => matrix; set => matrix = value; }
        public bool WindowMousePenetration => true;

        private IAtomAttribute optionSettings;
        public IAtomAttribute OptionSettings { get => optionSettings; set => optionSettings = value; }

        bool canMouseMove;
        bool canMouseUp;
        /// <summary>
        /// Set in TouchMove once the lasso has moved at least 50 along either axis from the press
        /// point; cleared on MouseUp and in ClearMultiSelect.
        /// </summary>
        public bool IsLassoAtom = false;//是否套索选择器操作
        PathGeometry geometry;
        /// <summary>
        /// Rectangle overlay in canvas coordinates. Width and Height both being 0 marks "no
        /// rectangle yet" for MouseMove.
        /// </summary>
        double width, height, top, left;
        Visibility visibility = Visibility.Collapsed;
        Visibility rectVisibility = Visibility.Collapsed;
        Visibility multiVisibility = Visibility.Collapsed;
        /// <summary>
        /// Set only when a press lands on empty space. While it is null, MouseMove and TouchMove do
        /// nothing.
        /// </summary>
        Point? startPoint;
        /// <summary>
        /// Starts at 1. TouchMove sets it to 1 while the lasso is open and to 2 once it closes; a
        /// growing rectangle sets it to 3. MouseUp sends argument 3 for a value of 1 and argument 2
        /// for 2 or 3.
        /// </summary>
        private int dotType = 1;
        bool isFill = false;
        /// <summary>
        /// Lasso points converted with PointFromScreen. Only their count is read, when choosing the
        /// geometry to hit-test.
        /// </summary>
        private List<Point> points = new List<Point>();
        public WhiteBoardCanvas OwnerCanvas { get => ownerCanvas; private set => ownerCanvas = value; }

        public PointerTool()
        {
            // Ensures Geometry is a non-null empty PathGeometry before MouseDown calls
            // Geometry.Clear.
            ClearMultiSelect();
        }

        #region 接口
        void IDrawTool.Start(WhiteBoardCanvas framework)
        {
            if (framework == null)
                throw new ArgumentNullException();
            OwnerCanvas = framework;
            if (OwnerCanvas != null)
                OwnerCanvas.Cursor = Cursors.Arrow;
        }
        /// <summary>
        /// After Stop, OwnerCanvas is null, so Data and the input handlers need Start to run again.
        /// </summary>
        void IDrawTool.Stop()
        {
            if (OwnerCanvas != null)
            {
                OwnerCanvas.Cursor = null;
                OwnerCanvas = null;
            }
        }

        /// <summary>
        /// Candidate selection from the last rectangle or lasso hit-test or Shift toggle; MouseUp
        /// expects it to be a MultiAtoms.
        /// </summary>
        IAtom selectAtoms;//鼠标操作作用的多选对象
        private Matrix matrix = Matrix.Identity;

        /// <summary>
        /// 鼠标按下
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="isDouble"></param>
        /// <returns></returns>
        public bool MouseDown(Point pt, bool isDouble = false)
        {
            // A double-click without Shift rotates through MouseDoubleClick and reports the press
            // as handled; a Shift double-click falls through to normal selection.
            if (isDouble && Keyboard.Modifiers != ModifierKeys.Shift)
            {
                MouseDoubleClick(pt);
                return true;
            }
            try
            {
                // Set first and cleared again if an atom is hit, so a drag selection starts only
                // from empty space.
                startPoint = pt;
                bool needRefleashSelection = false;
                IAtom curHitAtom;
                // The current selection is tested first, so a click inside it keeps it even where
                // the page hit-test would find another atom on top. A HitShape result above -1
                // counts as a hit.
                if (OwnerCanvas.SelectAtom != null && OwnerCanvas.SelectAtom.HitShape(pt) > -1)
                    curHitAtom = OwnerCanvas.SelectAtom;
                else
                    curHitAtom = OwnerCanvas.CurPage.Hit(pt);
                // In document mode a hit line counts as empty space.
                if (curHitAtom != null && curHitAtom.Shape is LineShape line && OwnerCanvas.IsDocument)
                    curHitAtom = null;//文档习题模式不让移动线条
                if (curHitAtom != null)
                {
                    startPoint = null;
                    // Shift+click toggles the hit atom in and out of the current multi-selection.
                    // If the selection is not a MultiAtoms, only the before-selection marks are
                    // set.
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        foreach (var item in OwnerCanvas.CurPage.Atoms)
                        {
                            if (item.IsSelected)
                                item.IsMouseDownBeforSelect = true;
                        }
                        MultiAtoms multiAtom = OwnerCanvas.SelectAtom as MultiAtoms;//获取多选对象
                        if (multiAtom != null)
                        {
                            // IsMultiSelected is taken from the state before IsSelected flips, so
                            // both end up equal.
                            curHitAtom.IsMultiSelected = !curHitAtom.IsSelected;
                            curHitAtom.IsSelected = !curHitAtom.IsSelected;
                            if (curHitAtom.IsSelected)//选择
                            {
                                curHitAtom.IsHighlight = true;
                                multiAtom.MultiAtom.Add(curHitAtom);
                            }
                            else//取消选择
                            {
                                curHitAtom.IsMouseDownBeforSelect = false;
                                multiAtom.MultiAtom.Remove(curHitAtom);
                            }
                            curHitAtom.InvalidateVisual();
                            selectAtoms = multiAtom;
                            // The same MultiAtoms is assigned again so the canvas sees the change.
                            // canMouseUp lets MouseUp run its reset and resolution.
                            Data = selectAtoms;
                            canMouseUp = true;
                        }
                    }
                    else//如果之前的Atom是当前选中的Atom，并且要选中的Atom是当前选中的Atom，那么还是以前的，否则改变指针
                    {
                        MultiAtoms multiAtom = Data as MultiAtoms;//获取多选对象
                        if (multiAtom != null)//由多选转为单选
                        {
                            // The multi-selection is broken up only when the hit atom is not the
                            // multi object itself or is unselected. Members' z-index returns to 0,
                            // and the canvas and list are cleared before the hit atom is selected.
                            if (Data != curHitAtom || !curHitAtom.IsSelected)
                            {
                                foreach (var item in multiAtom.MultiAtom)
                                {
                                    Panel.SetZIndex(item as UIElement, 0);
                                }
                                Data.IsSelected = false;
                                OwnerCanvas.CleanSelect();
                                multiAtom.MultiAtom.Clear();
                            }
                            curHitAtom.IsSelected = true;
                            Data = curHitAtom;
                        }
                        else//本来就是单选
                        {
                            if (Data != curHitAtom || !curHitAtom.IsSelected)//如果现在选中的是以前选中的，那么无视本次操作
                            {
                                if (Data != null)
                                    Data.IsSelected = false;
                                curHitAtom.IsSelected = true;
                                Data = curHitAtom;
                            }
                        }
                        // Every non-Shift hit, single or multi, refreshes the selection frame.
                        needRefleashSelection = true;
                    }
                }
                else//本次命中到的Atom为null
                {
                    // Without Shift, empty space clears the selection. The mouse is captured so
                    // the drag keeps reporting outside the canvas.
                    if (Keyboard.Modifiers != ModifierKeys.Shift)
                    {
                        if (Data != null)
                        {
                            MultiAtoms multiAtom = Data as MultiAtoms;//获取多选对象
                            if (multiAtom != null)//由多选转为单选
                            {
                                foreach (var item in multiAtom.MultiAtom)
                                {
                                    Panel.SetZIndex(item as UIElement, 0);
                                }
                                Data.IsSelected = false;
                                OwnerCanvas.CleanSelect();
                                multiAtom.MultiAtom.Clear();
                            }
                            else//本来就是单选
                            {
                                Data.IsSelected = false;
                                // Only clearing a single selection asks for a frame refresh; the
                                // multi case relies on CleanSelect.
                                needRefleashSelection = true;
                            }
                            Data = null;
                        }
                        selectAtoms = null;
                        OwnerCanvas.CaptureMouse();//捕获鼠标
                    }
                    else
                    {
                        // Shift on empty space keeps the selection, marks current members and arms
                        // MouseUp, so a following drag adds to the selection.
                        canMouseUp = true;
                        foreach (var item in OwnerCanvas.CurPage.Atoms)
                        {
                            if (item.IsSelected)
                                item.IsMouseDownBeforSelect = true;
                        }
                    }
                }
                if (needRefleashSelection)
                    RefleshSeletion(pt);//刷新多选框范围
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed; the lasso reset below still runs.
                log.Error("IDrawTool.MouseDown", ex);
            }
            // Each press empties the lasso path and points, so the next TouchMove starts a new
            // figure.
            this.Geometry.Clear();
            points.Clear();
            // Single presses always report not handled; only the double-click path returns true.
            return false;
        }

        #endregion
        /// <summary>
        /// Bindable overlay state. Each setter raises PropertyChanged on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        public PathGeometry Geometry
        {
            get { return geometry; }
            set
            {
                geometry = value;
                RaisePropertyChanged("Geometry");
            }
        }
        public double Width
        {
            get { return width; }
            set
            {
                width = value;
                RaisePropertyChanged("Width");
            }
        }

        public double Height
        {
            get { return height; }
            set
            {
                height = value;
                RaisePropertyChanged("Height");
            }
        }
        public double Top
        {
            get { return top; }
            set
            {
                top = value;
                RaisePropertyChanged("Top");
            }
        }
        public double Left
        {
            get { return left; }
            set
            {
                left = value;
                RaisePropertyChanged("Left");
            }
        }
        public Visibility MultiSelectVisibility
        {
            get { return visibility; }
            set
            {
                visibility = value;
                RaisePropertyChanged("MultiSelectVisibility");
            }
        }
        public Visibility MultiRectVisibility
        {
            get { return rectVisibility; }
            set
            {
                rectVisibility = value;
                RaisePropertyChanged("MultiRectVisibility");
            }
        }
        public Visibility MultiVisibility
        {
            get { return multiVisibility; }
            set
            {
                multiVisibility = value;
                RaisePropertyChanged("MultiVisibility");
            }
        }

        private Brush fillColor = Brushes.Transparent;
        public Brush FillColor { get => fillColor; set { fillColor = value; RaisePropertyChanged("FillColor"); } }
        void IDrawTool.MouseMove(Point point)
        {
            // While Space or either Alt key is held, the move is left to the canvas, unless the
            // rectangle overlay is already visible.
            if ((Keyboard.IsKeyDown(Key.Space) || Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) && multiVisibility != Visibility.Visible)
                return;//移动画布
            // No drag selection after a press on an atom, or in altimeter, PPT or document mode.
            if (!startPoint.HasValue || OwnerCanvas.IsAltimeter || OwnerCanvas.IsPPT || OwnerCanvas.IsDocument)
                return;
            // The first move seeds a 1x1 rectangle at the move point and arms move and up
            // handling, without hit-testing. Only MouseUp and ClearMultiSelect reset the size to
            // 0.
            if (Height == 0 && Width == 0)
            {
                Height = 1;
                Width = 1;
                Top = point.Y;
                Left = point.X;
                canMouseMove = true;
                canMouseUp = true;
                MultiRectVisibility = Visibility.Visible;
                MultiVisibility = Visibility.Visible;
                return;
            }
            if (canMouseMove)
            {
                dotType = 3;
                // Normalises the rectangle to its top-left corner. For example, start (100,100)
                // and point (60,130) give Width 40, Height 30, Left 60 and Top 100. If the point
                // shares an X or a Y with the start, none of the four branches runs and Left/Top
                // keep their earlier values.
                Height = Math.Abs(point.Y - startPoint.Value.Y);
                Width = Math.Abs(point.X - startPoint.Value.X);
                if (point.Y < startPoint.Value.Y)
                {
                    if (point.X < startPoint.Value.X)
                    {
                        Left = point.X;
                        Top = point.Y;
                    }
                }
                if (point.Y > startPoint.Value.Y)
                {
                    if (point.X > startPoint.Value.X)
                    {
                        Left = startPoint.Value.X;
                        Top = startPoint.Value.Y;
                    }
                }
                if (point.Y > startPoint.Value.Y)
                {
                    if (point.X < startPoint.Value.X)
                    {
                        Left = point.X;
                        Top = startPoint.Value.Y;
                    }
                }
                if (point.Y < startPoint.Value.Y)
                {
                    if (point.X > startPoint.Value.X)
                    {
                        Left = startPoint.Value.X;
                        Top = point.Y;
                    }
                }
                // Drags under 5 in both directions update the overlay size but do not hit-test.
                if (Width < 5 && Height < 5)
                    return;
                MultiRectVisibility = Visibility.Visible;
                MultiVisibility = Visibility.Visible;
                Rect rect = new Rect(new Point(Left, Top), new Size(Width, Height));
                // The hit result is kept for MouseUp; Data is not changed during the drag.
                selectAtoms = OwnerCanvas.CurPage.GetMultisSelectAtoms(rect);
                OwnerCanvas.UpdateCanvas(false);
            }
        }
        /// <summary>
        /// Lasso counterpart of MouseMove. The first call after a press starts a figure; later
        /// calls append segments and re-test the path.
        /// </summary>
        public void TouchMove(Point point)
        {
            if (!startPoint.HasValue || OwnerCanvas.IsAltimeter || OwnerCanvas.IsPPT || OwnerCanvas.IsDocument)
                return;

            if (Geometry.Figures.Count == 0)
            {
                points.Clear();
                // Coordinates are truncated to integers. The figure uses the point as given, while
                // the points list stores its PointFromScreen conversion.
                point = new Point((int)point.X, (int)point.Y);
                //点
                points.Add(ownerCanvas.PointFromScreen(point));
                this.Geometry.Clear();//清空所有渲染
                PathFigure figure = new PathFigure() { StartPoint = point };
                Geometry.Figures.Add(figure);
                canMouseMove = true;
                canMouseUp = true;
                MultiSelectVisibility = Visibility.Visible;
                MultiVisibility = Visibility.Visible;
                return;
            }
            if (canMouseMove)
            {
                //点
                point = new Point((int)point.X, (int)point.Y);
                points.Add(ownerCanvas.PointFromScreen(point));

                MultiSelectVisibility = Visibility.Visible;
                MultiVisibility = Visibility.Visible;
                PathFigure currentPath = Geometry.Figures[0];
                // Each move appends a smooth-joined line to the single figure.
                LineSegment seg = new LineSegment(point, true) { IsSmoothJoin = true };
                currentPath.Segments.Add(seg);
            }

            // A path with zero width or height is not hit-tested.
            if (Geometry.Bounds.Width <= 0 || Geometry.Bounds.Height <= 0)
            {
                return;
            }
            // Finds the bounding-box corner farthest from the lasso start. The distances are
            // dictionary keys, so if two are equal, Add throws and the catch uses the current
            // point, which makes hO 0.
            double h1 = UtilTools.GetLength(new List<Point>() { Geometry.Bounds.TopLeft, Geometry.Figures[0].StartPoint });
            double h2 = UtilTools.GetLength(new List<Point>() { Geometry.Bounds.BottomLeft, Geometry.Figures[0].StartPoint });
            double h3 = UtilTools.GetLength(new List<Point>() { Geometry.Bounds.TopRight, Geometry.Figures[0].StartPoint });
            double h4 = UtilTools.GetLength(new List<Point>() { Geometry.Bounds.BottomRight, Geometry.Figures[0].StartPoint });
            Dictionary<double, Point> maxFeatures = new Dictionary<double, Point>();
            Point pt;
            try
            {
                maxFeatures.Add(h1, Geometry.Bounds.TopLeft);
                maxFeatures.Add(h2, Geometry.Bounds.BottomLeft);
                maxFeatures.Add(h3, Geometry.Bounds.TopRight);
                maxFeatures.Add(h4, Geometry.Bounds.BottomRight);
                var key = Math.Max(Math.Max(Math.Max(h1, h2), h3), h4);
                pt = maxFeatures[key];
            }
            catch
            {
                pt = point;
            }
            // The lasso counts as closed once the pointer is more than half the box diagonal away
            // from that corner. For example, start (0,0), then (120,0), (120,80), now at (10,70):
            // the far corner is (120,80), hO is about 110.5 and half the diagonal is about 72.1,
            // so isFill becomes true.
            var hO = UtilTools.GetLength(new List<Point>() { pt, point });
            var hD = UtilTools.GetLength(new List<Point>() { Geometry.Bounds.BottomRight, Geometry.Bounds.TopLeft });
            Geometry.FillRule = FillRule.Nonzero;//设置图形填充规则：Nonzero，非零规则
            System.Windows.Media.Geometry path = Geometry.Clone();

            // isFill latches: once true it stays true until MouseUp resets it.
            if (!isFill)
            {
                dotType = 1;
                isFill = hO > hD / 2;
                if (isFill)
                {
                    dotType = 2;
                    log.Debug("进入圈选对象 长度：" + hO + "外边框斜边长度的一半：" + hD / 2);
                }
            }
            // After more than 50 points, a closed lasso is hit-tested with its Union combination
            // with an empty geometry instead of the plain clone.
            if (isFill && points.Count > 50)
            {
                path = System.Windows.Media.Geometry.Combine(Geometry, System.Windows.Media.Geometry.Empty, GeometryCombineMode.Union, null);
            }
            BrushConverter c = new BrushConverter();
            // The fill brush shows only for a closed lasso.
            FillColor = isFill ? c.ConvertFromString("#40FFC933") as Brush : Brushes.Transparent;
            // Filled and open lassos are passed to the page hit-test with the isFill flag, so the
            // page can treat them differently.
            selectAtoms = OwnerCanvas.CurPage.GetMultisSelectAtoms(path, isFill);
            OwnerCanvas.UpdateCanvas(false);

            // IsLassoAtom turns on only after the pointer moves at least 50 along either axis from
            // the press point.
            if (Math.Abs(point.X - startPoint.Value.X) < 50 && Math.Abs(point.Y - startPoint.Value.Y) < 50)
                return;
            IsLassoAtom = true;
        }
        /// <summary>
        /// Press state and mouse or stylus capture are always released. The overlay reset and
        /// selection resolution run only when a Shift press or a drag armed canMouseUp.
        /// </summary>
        void IDrawTool.MouseUp(Point pt)
        {
            startPoint = null;
            IsLassoAtom = false;
            canMouseMove = false;
            OwnerCanvas.ReleaseStylusCapture();
            OwnerCanvas.ReleaseMouseCapture();
            if (canMouseUp)
            {
                canMouseUp = false;
                MultiSelectVisibility = Visibility.Hidden;
                MultiRectVisibility = Visibility.Collapsed;
                MultiVisibility = Visibility.Collapsed;
                Height = 0;
                Width = 0;
                // dotType is not reset here.
                isFill = false;
                //如果上次是线被选中，那么此时点击其他地方的话，把线先弹起来
                if (Keyboard.Modifiers != ModifierKeys.Shift)
                    OwnerCanvas.CurPage.ClearLineShapeSelect();
                // selectAtoms is treated as a MultiAtoms in both branches below.
                if (selectAtoms != null)
                {
                    // Exactly one collected atom, without Shift, becomes a plain single selection.
                    // Any other count, or Shift held, becomes a multi-selection.
                    Data = null;
                    //选中的是单选对象（线也算）
                    //1.之前多选的变为单选
                    //2.本次圈选的为单选对象（线也算）
                    //方法：如果是多选的话，那么多选里边应该至少有两个对象，否则入下逻辑
                    if ((selectAtoms as MultiAtoms).MultiAtom.Count == 1 && Keyboard.Modifiers != ModifierKeys.Shift)
                    {
                        //记录下选择的这个对象
                        Data = ((MultiAtoms)selectAtoms).MultiAtom[0];
                        Data.Dirty = true;
                        Data.IsMouseDownBeforSelect = false;
                        //然后清空
                        if (Keyboard.Modifiers != ModifierKeys.Shift)
                        {
                            Data.IsMultiSelected = false;
                            // The canvas frame is refreshed here because the return below skips
                            // the refresh at the end.
                            OwnerCanvas.RefleshSeletion(true);
                            OwnerCanvas.UpdateCanvas(false);
                        }
                        // GlobalConfig.IsScreen chooses the screen or board event variant, and the
                        // line check chooses the line or element event. dotType 1 sends argument
                        // 3; 2 or 3 sends argument 2.
                        switch (dotType)
                        {
                            case 1:
                                if (Data.Shape != null && Data.Shape is LineShape line)
                                {
                                    GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.BOARD_SCREEN_LINE_SELECT_SINGLE : DotOperaType.BOARD_DOT_LINE_SELECT_SINGLE, new object[] { 3 });
                                }
                                else
                                {
                                    GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.BOARD_SCREEN_ELEMENT_SELECT_SINGLE : DotOperaType.BOARD_DOT_ELEMENT_SELECT_SINGLE, new object[] { 3 });
                                }
                                break;
                            case 2:
                            case 3:
                                if (Data.Shape != null && Data.Shape is LineShape lds)
                                {
                                    GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.BOARD_SCREEN_LINE_SELECT_SINGLE : DotOperaType.BOARD_DOT_LINE_SELECT_SINGLE, new object[] { 2 });
                                }
                                else
                                {
                                    GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.BOARD_SCREEN_ELEMENT_SELECT_SINGLE : DotOperaType.BOARD_DOT_ELEMENT_SELECT_SINGLE, new object[] { 2 });
                                }
                                break;
                        }
                        // Returns early, skipping the Shift-dependent refresh at the end.
                        return;
                    }
                    else//注意：此时Data还是null
                    {
                        // Members lose their before-selection marks and the multi object is bound
                        // to this canvas before it becomes Data.
                        foreach (var item in (selectAtoms as MultiAtoms).MultiAtom)
                        {
                            item.IsMouseDownBeforSelect = false;
                        }
                        ((MultiAtoms)selectAtoms).OwnerCanvas = OwnerCanvas;
                        Data = selectAtoms;//将这次操作之前的变为多选，或者以前就是多选，这次也是多选，这样如果这次出现了单选元素将在Data setter中变为单选
                        // OnlyLine and OnlyAtom choose the single-line or single-element event; a
                        // mixed set sends the multi event. Arguments follow the same dotType
                        // mapping as above.
                        switch (dotType)
                        {
                            case 1:
                                if ((selectAtoms as MultiAtoms).OnlyLine())
                                    GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.BOARD_SCREEN_LINE_SELECT_SINGLE : DotOperaType.BOARD_DOT_LINE_SELECT_SINGLE, new object[] { 3 });
                                else if ((selectAtoms as MultiAtoms).OnlyAtom())
                                    GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.BOARD_SCREEN_ELEMENT_SELECT_SINGLE : DotOperaType.BOARD_DOT_ELEMENT_SELECT_SINGLE, new object[] { 3 });
                                else
                                    GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.BOARD_SCREEN_ELEMENT_SELECT_MULTI : DotOperaType.BOARD_DOT_ELEMENT_SELECT_MULTI, new object[] { 3 });
                                break;
                            case 2:
                            case 3:
                                if ((selectAtoms as MultiAtoms).OnlyLine())
                                    GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.BOARD_SCREEN_LINE_SELECT_SINGLE : DotOperaType.BOARD_DOT_LINE_SELECT_SINGLE, new object[] { 2 });
                                else if ((selectAtoms as MultiAtoms).OnlyAtom())
                                    GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.BOARD_SCREEN_ELEMENT_SELECT_SINGLE : DotOperaType.BOARD_DOT_ELEMENT_SELECT_SINGLE, new object[] { 2 });
                                else
                                    GernerMethod.SendDotModel(GlobalConfig.IsScreen == true ? DotOperaType.BOARD_SCREEN_ELEMENT_SELECT_MULTI : DotOperaType.BOARD_DOT_ELEMENT_SELECT_MULTI, new object[] { 2 });
                                break;
                        }
                    }
                }

                // Without Shift, the selection frame is rebuilt and the canvas redrawn;
                // RefleshSeletion ignores the point.
                if (Keyboard.Modifiers != ModifierKeys.Shift)
                {
                    this.RefleshSeletion(pt);//强制刷新选中对象
                    OwnerCanvas.UpdateCanvas(false);
                }
            }

        }
        void IDrawTool.Release()
        {
            ClearMultiSelect();
        }

        /// <summary>
        /// Resets only the overlay, selectAtoms and IsLassoAtom. A fresh PathGeometry replaces the
        /// old one; canMouseUp, startPoint, isFill and dotType are left as they are.
        /// </summary>
        public void ClearMultiSelect()
        {
            #region 使用路径进行多选
            IsLassoAtom = false;
            selectAtoms = null;
            MultiSelectVisibility = Visibility.Collapsed;//多选动态路径
            MultiRectVisibility = Visibility.Collapsed;
            MultiVisibility = Visibility.Collapsed;
            Height = 0;
            Width = 0;
            Geometry = new PathGeometry();
            FillColor = Brushes.Transparent;
            #endregion


        }

        private void MouseDoubleClick(Point pt)
        {
            try
            {
                // A double-click rotates by 0 through the canvas; failures are logged and
                // swallowed.
                OwnerCanvas.RotateAtom(0);
            }
            catch (Exception ex)
            {
                log.Error("MouseDoubleClick", ex);
            }
        }

        /// <summary>
        /// 刷新多选框
        /// </summary>
        /// <param name="moustPnt">鼠标位置</param>
        private void RefleshSeletion(Point moustPnt)
        {
            // The mouse position is not used; the canvas always does a full refresh.
            OwnerCanvas.RefleshSeletion(true);
        }

    }
}
