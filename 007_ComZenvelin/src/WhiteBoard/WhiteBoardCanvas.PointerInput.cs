/*
 * Routes mouse, touch and stylus input on the whiteboard canvas to the active tool, and also
 * handles image pasting and swipe-based page turning. Press, move and release handlers pass
 * positions to BoardMouseDown, BoardMouseMove and BoardMouseUp, which forward them to ActiveTool.
 * Pen mode with at most one touch over the canvas makes most handlers return early. Split view
 * sends input to the split-view handlers instead. The handlers share inputDevice, the stylus that
 * owns the current stroke, and MovePointsLists, the points recorded per stylus id. RemeberPoints
 * fills MovePointsLists during stylus moves, and CheckToChangePage reads it through
 * GetApplicationGesture and then clears it.
 */
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using EventCore;
using Newtonsoft.Json;
using RG.WPF.Chemist;
using RG.WPF.Letter;
using RG.WPF.Math.Controls;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.SolidGeometry.Controls;
using RG.WPF.Toolkit.Base;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.Controls.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Threading;

namespace Com.Zenvelin.WhiteBoard
{
    public partial class WhiteBoardCanvas : Canvas, IUnTurbo, INotifyPropertyChanged, IDisposable, IPageCanvas
    {
        #region BOARD  MOUSE
        /// <summary>
        /// In split view only the split eraser handler sees the move and the active tool gets
        /// nothing. Otherwise the point goes to ActiveTool, and nothing happens when no tool is
        /// active.
        /// </summary>
        private void BoardMouseMove(Point point)
        {
            if (IsSplitView)
            {
                OnSplitEraserMouseMove(point); //不是远程区域的点也需要响应橡皮动画
                return;
            }

            ActiveTool?.MouseMove(point);
        }

        /// <summary>
        /// Ends a press: frees the mouse and every touch capture, then lets the tool finish with
        /// the final point, then sets ShowAtomMenu so the menu appears again.
        /// </summary>
        private void BoardMouseUp(Point point)
        {
            // While an insert is pending the captures stay held, so the insert can keep receiving
            // the pointer.
            if (InInserting) return;
            ReleaseMouseCapture();
            ReleaseAllTouchCaptures();
            ClearMaxOrMinVec();
            ActiveTool?.MouseUp(point);
            ShowAtomMenu = true;
        }
        #endregion

        #region Picture
        /// <summary>
        /// Turns each file into an image atom placed 16 units down and right of the one before. The
        /// whole paste becomes one batch undo entry and one shape-added event.
        /// </summary>
        private void PastImages(bool isCtrlV = false, params string[] files)
        {
            CheckSlideScal(2.4, 500);
            GernerMethod.SendDotModel(DotOperaType.InsertImage);
            double w = Com.Zenvelin.MateFiles.Shapes.Image.DefaultMaxSize.Width;
            double h = Com.Zenvelin.MateFiles.Shapes.Image.DefaultMaxSize.Height;
            // Ctrl+V centres a default-size box in the canvas. With a 1000 by 800 canvas and a 400
            // by 300 default, it starts at (300, 250). Any other paste starts at the mouse.
            Point point = isCtrlV ? new Point((ActualWidth - w) / 2, (ActualHeight - h) / 2) : Mouse.GetPosition(this);
            // A stored previous start point overrides both choices, so repeated pastes cascade
            // instead of stacking on the same spot.
            if (LastInsertImgPoint != default(Point))
                point = LastInsertImgPoint + new Vector(16, 16);
            // The start point is stored, not the last image's location. The next paste therefore
            // starts 16 units past this start and places its first image 32 units past it.
            LastInsertImgPoint = point;
            LastSlidePageId = CurPage.Id;
            // Collecting every add in one batch means a single undo removes the whole paste.
            UndoRedoList batchUro = new UndoRedoList() { EActionType = ActionType.batch };
            ShapesEventData data = new ShapesEventData(this);
            int addCount = 0;
            foreach (var file in files)
            {
                // Files for which CreateImage returns null are skipped and do not move the
                // placement point.
                Com.Zenvelin.MateFiles.Shapes.Image image = CreateImage(file, (int)w, (int)h, false);
                if (image != null)
                {
                    // The offset is added before placing, so even the first image sits 16 units
                    // past the start point.
                    point += new Vector(16, 16);
                    image.Location = point;
                    Atom atom = new Atom() { Shape = image };
                    AddIAtom(atom, false);
                    batchUro.Add(CreateUndoObject(atom, ActionType.add, false));
                    ShapeEventData d = new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_ADDED, atom, this)
                    {
                        PageId = CurPage.Id,
                        ShapeIndex = -1
                    };
                    // The original Href is recorded against the atom id before Href is overwritten
                    // with that id. Reversing these two lines would lose the source path.
                    d.UpFiles.Add(atom.Id, image.Href);
                    //上传本地文件至网盘  并赋值
                    image.Href = atom.Id;
                    data.Add(d);
                    addCount += 1;
                    // Set on every iteration, so the last image created ends up selected.
                    this.SelectAtom = atom;
                }
            }
            // The undo entry and the event are only produced when at least one image was created.
            // A paste where every file fails leaves the undo list untouched.
            if (batchUro.Count > 0)
            {
                this.PushNewUro2UndoList(batchUro);
                EventBus.GetInstance().AsycTriggerId(data);
            }
        }
        #endregion

        #region PointsList
        /// <summary>
        /// 看看需要记一下点不
        /// </summary>
        /// <param name="e"></param>
        /// <param name="point"></param>
        private void RemeberPoints(StylusEventArgs e, Point point)
        {
            // Keeps one point list per stylus id. A point equal to the last one recorded is
            // dropped, so a stylus resting in place does not pad the list.
            if (MovePointsLists.ContainsKey(e.StylusDevice.Id))
            {
                if (MovePointsLists[e.StylusDevice.Id].LastOrDefault() != point)
                    MovePointsLists[e.StylusDevice.Id].Add(point);
            }
            else
            {
                // The first move of a stylus creates its list already holding that point, so lists
                // are never empty.
                MovePointsLists.Add(e.StylusDevice.Id, new List<Point> { point });

            }
        }
        #endregion
        #region  Gesture

        /// <summary>
        /// 使用WPF手势识别方法获取动作
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private ApplicationGesture GetApplicationGesture(List<List<Point>> list)
        {
            // Works on the lists currently in MovePointsLists and returns the first decision any
            // of them yields, or NoGesture when none does.
            ApplicationGesture gesture = ApplicationGesture.NoGesture;
            list = MovePointsLists.Values.ToList();
            foreach (var values in list)
            {
                StrokeCollection strokeColl = new StrokeCollection();
                // A list with fewer than two points cannot form a stroke and is skipped.
                if (values.Count >= 2)
                {
                    //由StrokeCollection集合包含Stroke,每一个Stroke包含多个StylusPoints点组成，每一个点StylusPoint(X,Y,S) 组成。
                    StylusPointCollection stylusp = new StylusPointCollection();
                    foreach (var p in values)
                        stylusp.Add(new StylusPoint(p.X, p.Y, 1));
                    Stroke stro = new Stroke(stylusp);
                    strokeColl.Add(stro);
                    // Each list is recognised as its own single-stroke collection, so points from
                    // different styluses are never mixed into one stroke.
                    var result = Recognizer.Recognize(strokeColl).ToList();
                    if (result.Count >= 1)
                    {
                        //不是笔势，手势动作 结合具体逻辑判断其长度什么的
                        if (result.First().ApplicationGesture == ApplicationGesture.NoGesture)
                        {
                            // When the recognizer finds no gesture, a path whose ends lie under 15
                            // units apart counts as a tap. For example, (100,100) to (108,105) is
                            // about 9.4 units long and is skipped.
                            if (Point.Subtract(values.First(), values.Last()).Length < 15)
                            {
                                continue;
                            }
                            Point[] points = values.ToArray();
                            // Paths that IsPointCanBeLine rejects are skipped, so only roughly
                            // straight drags get a direction.
                            if (!points.IsPointCanBeLine())
                            {
                                continue;
                            }
                            // The direction comes from the first and last points only, through
                            // GetGesture.
                            gesture = GetGesture(points.First(), points.Last());

                            return gesture;

                        }
                        else
                        {
                            // A gesture the recognizer identifies is returned as it is, without
                            // the length or straightness checks.
                            gesture = result.First().ApplicationGesture;
                            return gesture;
                        }
                    }
                }
            }

            //最终结果 大多数情况为 NoGesture
            return gesture;
        }
        #endregion
        /// <summary>
        /// Decides what a finished stylus swipe does, based on where it landed. Swipes on controls
        /// are ignored, swipes in content turn pages on horizontal moves, and swipes elsewhere also
        /// turn pages on vertical moves.
        /// </summary>
        private void CheckToChangePage(StylusEventArgs e)
        {
            var d = e.OriginalSource as DependencyObject;
            // Because && binds tighter than ||, a Run only counts when it sits inside a
            // StylusPlugInTextBlock. Touches on these elements drop the recorded points and turn
            // no page.
            if (d is StylusPlugInTextBlock || d is StylusPlugInCheckBox || d is StylusPlugInButton
                || TreeHelper.TryFindParent<StylusPlugInTextBlock>(d) != null && d is Run
                || d is Thumb)
            {
                if (PoemPreview.ClassToolControl is RG.WPF.Poetry.Controls.PoemPreviewControl ToolControl && ToolControl.CheckedPopup == null)
                    log.Debug("CheckToChangePage 点在按钮上了，无操作");
                MovePointsLists.Clear();
                return;
            }
            // The content area is anything inside a ScrollViewer or the Canvas named "canvas".
            if (TreeHelper.TryFindParent<ScrollViewer>(d) != null || (d is Canvas canvas && canvas.Name == "canvas"))
            {
                //内容区域的滑动 校验
                if (MovePointsLists.Any() && MovePointsLists.ContainsKey(e.StylusDevice.Id))
                {
                    ApplicationGesture gesture = GetApplicationGesture(MovePointsLists.Values.ToList());
                    switch (gesture)
                    {
                        // Vertical swipes in the content area are only logged and turn no page.
                        case ApplicationGesture.Up:
                        case ApplicationGesture.Down:
                            log.Debug("CheckToChangePage 在内容区，上下 ");
                            break;
                        case ApplicationGesture.NoGesture:
                            if (PoemPreview != null)
                            {
                                if (PoemPreview.ClassToolControl is RG.WPF.Poetry.Controls.PoemPreviewControl ToolControl)
                                {
                                    // A tap or short move while a poem popup is open closes the
                                    // popup. It returns early, after clearing the points itself.
                                    if (ToolControl.CheckedPopup != null)
                                    {
                                        ToolControl.ClosePotryPopupWindow();
                                        MovePointsLists.Clear();
                                        log.Debug("CheckToChangePage CheckedPopup 存在");
                                        return;
                                    }
                                    else
                                    {
                                        log.Debug("CheckToChangePage  NoGesture 无操作");
                                        MovePointsLists.Clear();
                                    }
                                }

                            }
                            break;
                        // Left means next page and Right means previous page. The buttons are
                        // pressed through automation, so the owner control's own page logic runs.
                        case ApplicationGesture.Left:
                            log.Debug("CheckToChangePage 滚动区域 Left");
                            //下一页
                            AutomationPeerHelper.InvokeIt(OwnerControl.nextPage);
                            GernerMethod.SendDotModel(DotOperaType.PPT_Zoom_Roll);
                            break;
                        case ApplicationGesture.Right:
                            log.Debug("CheckToChangePage 滚动区域 Right");
                            //上一页
                            AutomationPeerHelper.InvokeIt(OwnerControl.prePage);
                            GernerMethod.SendDotModel(DotOperaType.PPT_Zoom_Roll);
                            break;
                    }

                }
                else
                {
                    log.Debug("CheckToChangePage 未获取到任何点");
                    return;
                }
                // Every content-area case that reaches this line clears the points, so the next
                // swipe starts fresh.
                MovePointsLists.Clear();

                return;
            }
            // Outside the content area vertical swipes also turn pages: Down goes back and Up goes
            // forward.
            if (MovePointsLists.Any() && MovePointsLists.ContainsKey(e.StylusDevice.Id))
            {
                ApplicationGesture gesture = GetApplicationGesture(MovePointsLists.Values.ToList());
                switch (gesture)
                {
                    case ApplicationGesture.Down:

                        // Vertical page turns are suppressed when IsMicrosoftOpenPPT is true.
                        // Horizontal ones below still run.
                        if (IsMicrosoftOpenPPT == false)
                        {
                            log.Debug("CheckToChangePage 非内容区域 Down");
                            AutomationPeerHelper.InvokeIt(OwnerControl.prePage);
                        }
                        break;
                    case ApplicationGesture.Up:

                        if (IsMicrosoftOpenPPT == false)
                        {
                            log.Debug("CheckToChangePage 非内容区域 Up");
                            AutomationPeerHelper.InvokeIt(OwnerControl.nextPage);
                        }
                        break;
                    case ApplicationGesture.NoGesture:
                        // With a poem preview present, a tap closes any open popup and clears the
                        // points. Without one, the case falls through to the clear at the end.
                        if (PoemPreview != null)
                        {
                            if (PoemPreview.ClassToolControl is RG.WPF.Poetry.Controls.PoemPreviewControl ToolControl)
                                if (ToolControl.CheckedPopup != null)
                                    ToolControl.ClosePotryPopupWindow();
                            MovePointsLists.Clear();
                            return;
                        }
                        break;
                    case ApplicationGesture.Left:
                        AutomationPeerHelper.InvokeIt(OwnerControl.nextPage);
                        log.Debug("CheckToChangePage 非内容区域 Left ");
                        GernerMethod.SendDotModel(DotOperaType.PPT_Zoom_Roll);
                        break;
                    case ApplicationGesture.Right:
                        AutomationPeerHelper.InvokeIt(OwnerControl.prePage);
                        log.Debug("CheckToChangePage 非内容区域 Right ");
                        GernerMethod.SendDotModel(DotOperaType.PPT_Zoom_Roll);
                        break;
                }
            }
            else
            {
                // Returns without clearing, as in the content-area branch.
                log.Debug("CheckToChangePage 非内容区域 没记录到任何点");
                return;
            }
            MovePointsLists.Clear();
        }

        /// <summary>
        /// 是否可以  滑动切换页面
        /// </summary>
        /// <returns></returns>
        private bool checkCanChangePage(StylusEventArgs e)
        {
            // When otherStylusUpCanChangePage is set it alone decides the result, skipping every
            // other condition.
            log.Debug("checkCanChangePage :  " + e.Source.GetType().FullName + e.StylusDevice.Id.ToString());
            if (otherStylusUpCanChangePage)
                return otherStylusUpCanChangePage;
            // Otherwise page swiping needs PPT mode, a poem preview, the pointer tool and no
            // temporary eraser. The touch must also land on the preview while something is
            // selected, or anywhere except a plain or solid geometry card while nothing is
            // selected.
            return IsPPT && PoemPreview != null
                && IsPointer && tempEraTool == null
                && (
                (this.SelectAtom != null && e.Source is PoemPreview)
                || (this.SelectAtom == null && !(e.Source is BasePlainGeometryCard)
                    && !(e.Source is BaseSolidGeometryCard))
                );
        }
        #region  CheckTouchCan
        /// <summary>
        /// Returns false when the source is, or lies inside, a standard input control or scroll
        /// viewer, or is an InkCanvas, so those controls keep their own touch handling. Null or
        /// non-visual sources give true unless a parent lookup finds a match.
        /// </summary>
        private bool CheckCanTouch(object source)
        {
            var d = source as DependencyObject;
            //默认不可触摸控件
            if (TreeHelper.TryFindParent<Button>(d) != null || TreeHelper.TryFindParent<ComboBox>(d) != null || TreeHelper.TryFindParent<ComboBoxItem>(d) != null
                || TreeHelper.TryFindParent<ScrollViewer>(d) != null || d is InkCanvas || TreeHelper.TryFindParent<CheckBox>(d) != null || TreeHelper.TryFindParent<Slider>(d) != null
                || d is CheckBox || d is Button || d is ScrollViewer)
                return false;
            return true;
        }
        #endregion
        /// <summary>
        /// 待插入图片隐藏鼠标
        /// </summary>
        private void UpdateCanHit()
        {
            // Clears SpaceCursor, so a later Space or Alt hover in OnMouseMove sets a null cursor.
            // Every atom on the page that is a UIElement becomes hit-testable again. Atoms that
            // are not UIElements are left alone.
            SpaceCursor = null;
            Cursor = Cursors.Arrow;
            foreach (var atom in CurPage.Atoms)
            {
                if (atom is UIElement element)
                {
                    element.IsHitTestVisible = true;
                }
            }
        }

        /// <summary>
        /// 恢复漫游键按下
        /// </summary>
        private void RestRomingKeyUp()
        {
            // Restores the tool saved when the key went down, looked up by its InkType name.
            // Clearing lastActiveTool afterwards stops a second key-up from restoring it again.
            IsRomingKeydown = false;
            if (lastActiveTool != null)
            {
                SetActiveTool(lastActiveTool.InkType.ToString());
            }
            lastActiveTool = null;
        }
        #region 鼠标操作--当同时使用笔和鼠标时笔有优先权
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            try
            {
                // In pen mode with at most one touch, mouse presses are ignored outside split
                // view. base.OnMouseDown still runs through the finally block.
                if (IsPen && TouchesOver.Count() <= 1 && !isSplitView)
                {
                    return;
                }
                // A mouse event promoted from a stylus is normally handled by the stylus handlers,
                // so a single click returns here. The eraser instead claims the current stylus
                // device when none is held and carries on.
                if (IsStylusOver)
                {
                    log.Debug("WhiteBoardTools OnMouseDown: Other");
                    if (IsEraser && inputDevice == null)
                    {
                        inputDevice = Stylus.CurrentStylusDevice;
                    }
                    else if (e.ClickCount == 1)
                    {
                        return;
                    }
                }
                else
                {
                    log.Debug("WhiteBoardTools OnMouseDown: Mouse");
                }

                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // A single click starts a press, passing split-view region info only when the
                    // point falls inside a split region.
                    if (e.ClickCount == 1)
                    {
                        SplitViewInfo splitViewInfo;
                        if (IsSplitView && TryGetSplitViewInfo(e.GetPosition(this), out splitViewInfo))
                        {
                            BoardMouseDown(e.GetPosition(this), splitViewInfo);
                        }
                        else
                        {
                            BoardMouseDown(e.GetPosition(this), null);
                        }
                    }
                    else if (IsSplitView == false)
                        BoardMouseDoubleDown(e.GetPosition(this));
                }
            }
            finally
            {
                base.OnMouseDown(e);
            }
        }
        #endregion

        #region Touch
        /// <summary>
        /// 手指按下
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            try
            {
                //屏蔽套娃
                if (tempEraTool != null)
                    return;
                #region 高度计处理数据
                // Altimeter data is forwarded before the pen-mode check, so it is received even
                // when the touch goes no further.
                if (IsPen && IsAltimeter)
                {
                    InvokeBoardTouchDown(e);
                }
                #endregion


                // In pen mode a single touch is left to the pen, and only multi-touch continues.
                if (IsPen && TouchesOver.Count() <= 1)
                {
                    return;
                }
                if (!CheckCanTouch(e.OriginalSource))
                    return;
                // Touch down only filters and logs here. Any press for a stylus-backed touch
                // starts in OnStylusDown.
                log.Debug("WhiteBoardTools OnTouchDown Count:" + TouchesOver.Count().ToString());
            }
            catch (Exception ex)
            {
                log.Error("OnTouchDown", ex);
            }
            finally
            {
                base.OnTouchDown(e);
            }
        }
        #endregion

        #region 笔OnTouch
        /// <summary>
        /// 笔记按下
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStylusDown(StylusDownEventArgs e)
        {
            try
            {
                // Split view has its own stylus handler and skips all the checks below.
                if (IsSplitView)
                {
                    OnSplitViewModeStylusDown(e);
                }
                else
                {
                    // In pen mode, or while a lasso is kept, a lone touch returns here. Before
                    // that, IsNotWhteBoard with at least one touch records DownPoint.
                    if (IsPen || ((CurrentLassoTool?.IsKeep) ?? false))
                    {
                        //false 在选区域外按下
                        if (IsNotWhteBoard && TouchesOver.Count() >= 1)
                        {
                            DownPoint = e.GetPosition(this);
                        }
                        if (TouchesOver.Count() <= 1)
                        {
                            return;
                        }


                    }
                    if (!CheckCanTouch(e.OriginalSource))
                        return;
                    // Touches on a plain geometry card or a size grip are left to that control,
                    // unless a multi-selection is active or Shift is held.
                    if (e.Source is BasePlainGeometryCard ||
                         e.Source is BaseSizeGripControl)
                    {
                        if (!(SelectAtom is MultiAtoms) && Keyboard.Modifiers != ModifierKeys.Shift)
                        {
                            return;
                        }
                    }
                    //限制旋转框双指绘制 limit_23
                    if (e.Source is BaseSolidGeometryCard)
                    {
                        // A solid geometry card in any mode other than None keeps touches that
                        // land on its 3D visuals, so dragging inside the model cannot start a
                        // drawing.
                        if (!((e.Source as BaseSolidGeometryCard).Mode == RG.WPF.SolidGeometry.Constans.GeometryMode.None))
                        {
                            if (e.OriginalSource is BaseVisual3D || e.OriginalSource is System.Windows.Controls.Viewport3D)
                                return;
                        }
                    }
                    // The first stylus, or a new one after the held device leaves range, becomes
                    // the device that owns the stroke.
                    if (inputDevice == null || !inputDevice.InRange)
                    {
                        inputDevice = e.StylusDevice;
                    }
                    IEnumerable<TouchDevice> touchDevices = TouchesOver;
                    log.Debug("WhiteBoardTools OnStylusDown Count:" + touchDevices.Count().ToString());
                    // Continues only when no touches are over the canvas, or exactly one is and it
                    // carries this stylus's id. Two or more touches never start a press.
                    if (touchDevices.Count() == 1 && touchDevices.FirstOrDefault(x => x.Id == e.StylusDevice.Id) == null)
                        return;
                    else if (touchDevices.Count() > 1)
                        return;
                    // TapCount 1 starts a press. Any higher count is treated as a double press.
                    if (e.TapCount == 1)
                        BoardMouseDown(e.GetPosition(this), null);
                    else
                        BoardMouseDoubleDown(e.GetPosition(this));
                }

            }
            catch (Exception ex)
            {
                log.Error("OnStylusDown", ex);
            }
            finally
            {
                base.OnStylusDown(e);
            }
        }

        /// <summary>
        /// 鼠标按下移动
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            try
            {
                if (CurPage == null)
                    return;
                // Stylus-promoted moves are ignored here, as are moves while a poem preview is on
                // the page and the pointer tool is active.
                if (IsStylusOver || CurPage.Atoms.Any(x => x is PoemPreview) && ActiveTool is PointerTool)
                    return;
                // In pen mode with at most one touch and no temporary eraser, only the pen cursor
                // is shown.
                if (IsPen && !IsSplitView)
                    if (tempEraTool == null && TouchesOver.Count() <= 1)
                    {
                        inkControl.Cursor = Cursors.Pen;
                        return;//拿笔的时候执行下面方法将board_pen置隐藏
                    }
                SplitViewInfo splitViewInfo;
                if (IsSplitView && TryGetSplitViewInfo(e.GetPosition(this), out splitViewInfo))
                {
                    splitViewInfo.SplitInkControl.Cursor = Cursors.Pen;
                }

                Point point = e.GetPosition(this);
                // A left-button drag is sent to the tool and the hover cursor is not updated.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    BoardMouseMove(point);
                    return;
                }
                if (e.RightButton == MouseButtonState.Pressed)
                {
                    return;
                }

                // Hovering picks the cursor from whatever atom is under the point. Line shapes are
                // skipped in document mode.
                IAtom atom = CurPage.Hit(point, ShapeType.none);
                //点线探测不可以探测
                if (atom != null && atom.Shape is LineShape && IsDocument)
                {
                    atom = null;
                }
                if (atom != null)
                {
                    // HitShape gives the part of the atom under the point, and UpdateCursor turns
                    // it into a cursor, taking the atom's rotation into account.
                    int shape = atom.HitShape(point);
                    UpdateCursor(shape, atom.Rotate);
                }
                else if (Keyboard.IsKeyDown(Key.Space) || Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    Cursor = SpaceCursor;
                }
                else
                {
                    Cursor = Cursors.Arrow;
                }
                // A multi-selection overrides the hover result. -1 means the point is outside it
                // and gives the arrow.
                if (SelectAtom is MultiAtoms)
                {
                    int shape = SelectAtom.HitShape(point);
                    if (shape == -1)
                    {
                        Cursor = Cursors.Arrow;
                    }
                    else
                    {
                        UpdateCursor(shape, SelectAtom.Rotate);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("OnMouseMove", ex);
            }
            finally
            {
                base.OnMouseMove(e);
            }
        }
        #endregion

        #region 手指滑动OnTouch
        protected override void OnTouchMove(TouchEventArgs e)
        {
            // Touch moves only feed the altimeter, and only in pen mode.
            if (IsPen && IsAltimeter)
            {
                InvokeBoardTouchMove(e);
            }
            base.OnTouchMove(e);
        }
        #endregion

        #region  笔移动OnTouch
        protected override void OnStylusMove(StylusEventArgs e)
        {
            try
            {
                if (IsSplitView)
                {
                    OnSplitStylusMove(e);
                }
                else
                {
                    // The canvas cursor is hidden for every stylus move outside split view.
                    Cursor = Cursors.None;
                    #region 蒙版解决
                    // With IsNotWhteBoard, pen mode and any touch, the ink cursor is hidden and
                    // processing continues.
                    if (IsNotWhteBoard && IsPen && TouchesOver.Count() >= 1)
                    {
                        inkControl.Cursor = Cursors.None;
                    }
                    else
                    {
                        // A single pen touch without a temporary eraser is left to the pen and
                        // goes no further.
                        if (IsPen && tempEraTool == null && TouchesOver.Count() <= 1)
                        {
                            inkControl.Cursor = Cursors.None;
                            return;//拿笔的时候执行下面方法将board_pen置隐藏
                        }
                        else if (!CheckCanTouch(e.OriginalSource))
                        {
                            //诗词触摸添加分页
                            if (PoemPreview != null && IsPPT)
                            {
                                // Moves over controls still feed the swipe points in PPT mode with
                                // a poem preview, so a page swipe may start on a control.
                                RemeberPoints(e, e.GetPosition(this));
                            }
                            return;
                        }
                    }
                    #endregion

                    #region OnStylus绘制
                    try
                    {
                        if (ActiveTool is EraserTool)
                        {

                            // For the eraser, the first move from an unowned or out-of-range
                            // device claims this stylus, starts a press and hands the device to
                            // the eraser. After that only moves from that device reach the tool.
                            var point = e.GetPosition(this);
                            if (inputDevice == null || !inputDevice.InRange)
                            {
                                inputDevice = e.StylusDevice;
                                BoardMouseDown(point, null);
                                (ActiveTool as EraserTool).SetCurDevice(inputDevice);
                            }
                            if (inputDevice != null && inputDevice.Id == e.StylusDevice.Id)
                            {
                                BoardMouseMove(point);
                            }
                        }
                        else
                        {
                            Point point = e.GetPosition(this);
                            // Every non-eraser move is recorded for swipe detection before it is
                            // drawn.
                            RemeberPoints(e, point);
                            // With multiple pens, moves are forwarded only when IsNotWhteBoard,
                            // and the device is not checked.
                            if (IsMultiPen)
                            {
                                if (IsNotWhteBoard)
                                {
                                    BoardMouseMove(point);
                                }
                            }
                            else
                            {
                                // In single-pen mode, moves from any stylus other than the owning
                                // device are ignored.
                                if (inputDevice != null && inputDevice.Id == e.StylusDevice.Id)
                                {
                                    if (TouchesOver.Count() == 1 ||
                                        CurrentMultiSelect.IsLassoAtom)
                                    {
                                        // With one touch or a lasso, the pointer tool gets
                                        // TouchMove and the rest is skipped, unless a poem preview
                                        // is on the page.
                                        if (ActiveTool is PointerTool pTool)
                                        {
                                            //若是！诗词触摸
                                            if (!CurPage.Atoms.Any(a => a is PoemPreview))
                                            {
                                                pTool.TouchMove(point);
                                                return;
                                            }
                                        }

                                    }
                                    // BoardMouseMove and then Release run on every move from the
                                    // owning stylus.
                                    BoardMouseMove(point);
                                    // WPF 触摸Pen时不触发OnMouseUp只触发OnStylusUp 需要执行ActiveTool.Release();
                                    ActiveTool.Release();
                                }
                            }
                        }
                    }
                    catch (Exception e2)
                    {
                        log.Error("sizeGrip_TouchMove 1", e2);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                log.Error("OnStylusMove", ex);
            }
            finally
            {
                base.OnStylusMove(e);
            }
        }
        #endregion

        #region 鼠标抬起
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            try
            {
                // In split view stylus-promoted releases are ignored, and mouse releases go to the
                // split eraser handler.
                if (IsSplitView)
                {
                    if (IsStylusOver)
                        return;
                    OnSplitEraserMouseUp(e.GetPosition(this), e);
                }
                else
                {
                    // Pen-mode releases with at most one touch are ignored, matching the press
                    // handling.
                    if (IsPen && TouchesOver.Count() <= 1)
                    {
                        return;
                    }
                    if (IsStylusOver)
                    {
                        log.Debug("WhiteBoardTools OnMouseUp: Other");
                        if (e.ClickCount == 1)
                            return;
                    }
                    else
                    {
                        log.Debug("WhiteBoardTools OnMouseUp: Mouse");
                    }
                    Point point = e.GetPosition(this);
                    log.DebugFormat("point :{0} , PPTModePoemPreviewDownPoint :{1}", point, PPTModePoemPreviewDownPoint);
                    // A release at exactly the press point means a click without movement. With a
                    // poem preview and AdvanceOnClick, such a click may advance the slide.
                    if (point == PPTModePoemPreviewDownPoint && PoemPreview != null && AdvanceOnClick)
                    {
                        var d = e.OriginalSource as DependencyObject;
                        // Clicks on controls inside the preview only drop the recorded points and
                        // fall through to the normal release.
                        if (d is StylusPlugInTextBlock || d is StylusPlugInCheckBox || d is StylusPlugInButton
                            || TreeHelper.TryFindParent<StylusPlugInTextBlock>(d) != null && d is Run
                            || d is Thumb)
                        {
                            MovePointsLists.Clear();
                            log.DebugFormat("element {0} , MovePointsLists.Clear()", d.GetType().FullName);

                        }
                        else if (PoemPreview.ClassToolControl is RG.WPF.Poetry.Controls.PoemPreviewControl ToolControl)
                        {
                            // An open popup is closed, the click ends the press and no page turns.
                            if (ToolControl.CheckedPopup != null)
                            {
                                ToolControl.ClosePotryPopupWindow();
                                BoardMouseUp(e.GetPosition(this));
                                log.DebugFormat("CheckedPopup 存在");
                                return;
                            }
                            else if (ToolControl.ClosePopUpTime.AddMilliseconds(200) <= DateTime.Now)
                            {
                                //诗词关闭时间后200ms
                                log.Debug("OnMouseUp 诗词符合条件 下一页");
                                //下一页
                                AutomationPeerHelper.InvokeIt(OwnerControl.nextPage);
                                BoardMouseUp(e.GetPosition(this));
                                return;
                            }
                            else
                            {
                                log.DebugFormat("ClosePopUpTime {0} , Now {1}", ToolControl.ClosePopUpTime, DateTime.Now);
                            }
                        }
                    }

                    // Every path that does not return earlier ends the press here, so the tool
                    // always sees the release.
                    BoardMouseUp(e.GetPosition(this));
                }
            }
            finally
            {
                base.OnMouseUp(e);
            }
        }
        #endregion
    }
}
