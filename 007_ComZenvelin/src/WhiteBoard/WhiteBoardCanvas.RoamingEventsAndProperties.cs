/*
 * Turns stylus, touch, mouse and wheel input into canvas roaming (panning and zooming), and
 * exposes the bindable state of the whiteboard: selection, slide position, undo and redo, pen size
 * and colour, and edit modes. Each input handler first checks CheckCanRoming and then calls
 * RoamingDown, RoamingMove, RoamingUp or StartRoaming, using stylus or touch ids, or id 0 for the
 * mouse. The handlers share state: firstDownTime and firstDownStylusId time the first contact so
 * that a large eraser contact can be told apart from a roaming gesture. The nullable InRoaming
 * stays unset until a down has been accepted, and true restarts roaming when contacts change.
 * Property setters mostly store a value and then raise SetPropretyChanged. Several of them ignore
 * the assigned value and only ask bindings to read the computed getter again.
 */
using log4net;
using Microsoft.Win32;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Internal.Ink;
using Com.Zenvelin.MateFiles;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.Internal;
using RG.WPF.Letter.Controls;
using RG.WPF.Poetry.Controls;
using RG.WPF.SolidGeometry;
using RG.WPF.Toolkit.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Speech.AudioFormat;
using System.Speech.Synthesis;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Login;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Contexts;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// Interaction logic for whiteboard.xaml
    /// </summary>
    public partial class WhiteBoardCanvas : INotifyPropertyChanged, IDisposable, IUnTurbo, IPageCanvas
    {
        #region 漫游

        /// <summary>
        /// Ends roaming for the lifted stylus. If other contacts are still over the canvas, it puts
        /// back the tool type and operation list saved before RoamingUp and restarts roaming at the
        /// lift point, so the remaining fingers keep panning.
        /// </summary>
        private void RoamingStylusUpEvent(object sender, StylusEventArgs e)
        {
            try
            {
                log.Debug("RoamingStylusUpEvent:" + e.StylusDevice.Id);
                if (!CheckCanRoming())
                {
                    return;
                }
                var curType = this.curType;
                List<OperaData> operaDatas = new List<OperaData>(this.operaDatas);
                if (this.DownPoint.HasValue) { var downPoint = this.DownPoint.Value; };

                RoamingUp(e.StylusDevice.Id, e.GetPosition(this));



                // Roaming restarts only if a contact other than the lifted one remains. Example:
                // two fingers down and one lifted gives count 2, so it restarts. If only the
                // lifted stylus is still listed, count is 1 with the same id, so it does not.
                var count = this.TouchesOver.Count();
                if ((count == 1 && (this.TouchesOver.First()).Id != e.StylusDevice.Id) || count > 1)
                {
                    this.curType = curType;
                    this.lastType = curType;
                    this.operaDatas = operaDatas;
                    StartRoaming(e.GetPosition(this));
                }


            }
            finally
            {
                // This runs in finally so the timing window closes even if RoamingUp throws. Only
                // the contact recorded as first can clear it, so lifting a second finger leaves
                // the eraser check in RoamingStylusEvent active.
                if (firstDownStylusId == e.StylusDevice.Id)
                {
                    firstDownTime = -1;
                }
            }

        }

        private void RoamingStylusDownEvent(object sender, StylusDownEventArgs e)
        {

            log.Debug("RoamingStylusDownEvent:" + e.StylusDevice.Id + "-InAir:" + e.StylusDevice.InAir);
            // The clock starts only when no first contact is pending (firstDownTime is -1). Later
            // contacts do not move the start time.
            if (firstDownTime < 0)
            {
                firstDownTime = BasicUtil.GetTickTimes();
                firstDownStylusId = e.StylusDevice.Id;
            }

            if (!CheckCanRoming())
            {
                return;
            }

            // While already roaming, a new contact re-anchors the gesture at its position instead
            // of starting a new down.
            if (InRoaming == true)
            {
                StartRoaming(e.GetPosition(this));
                return;
            }


            RoamingDown(e.StylusDevice.Id, e.GetPosition(this));
        }

        /// <summary>
        /// Handles stylus moves. With zero or one contact, a move roams only on a document, and not
        /// when it comes from a class tool; on the whiteboard a single contact never roams. Two or
        /// more contacts skip straight to the roaming checks.
        /// </summary>
        private void RoamingStylusEvent(object sender, StylusEventArgs e)
        {
            if (this.TouchesOver.Count() <= 1)
            {
                if (IsDocument == true)
                {
                    if (e.Source is ClassToolBase)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }



            // An InRoaming with no value means no accepted down has started a gesture, so the move
            // is ignored.
            if (InRoaming.HasValue == false || CheckCanRoming() == false)
            {
                return;
            }


            if (firstDownTime > 0)
            {
                //添加橡皮擦只有4个touch不进行漫游，添加普通的Touch
                if ((BasicUtil.GetTickTimes() - firstDownTime) < 400)
                {
                    var window = Window.GetWindow(this);
                    // Only contacts larger than MinEraserTouchCheckSize in both width and height,
                    // measured against the window, are eraser candidates.
                    var touchs = this.TouchesOver
                        .Where(x => x.GetTouchPoint(window).Bounds.Width > MinEraserTouchCheckSize
                                 && x.GetTouchPoint(window).Bounds.Height > MinEraserTouchCheckSize
                        );
                    if (touchs.Count() > 0)
                    {
                        var t = touchs.FirstOrDefault()?.GetTouchPoint(window);
                        // The first large contact is passed to CheckSetEraserSizeV1. When that
                        // returns true, roaming ends and this move is dropped.
                        if (CheckSetEraserSizeV1(t))
                        {
                            // 这种情况是橡皮不移动，不应该打开漫游
                            // 但是笔记本 ppt的 橡皮的touchs是没有大小的 这个时候 firstDownTime一直记录着 橡皮的touch 发出的 所以让橡皮走了漫游
                            // 这种情况之解决笔记本的白板的状态

                            log.Debug("这个时候应该是橡皮不应该漫游了");
                            EndRoming(true);
                            return;
                        }
                    }
                }
            }
            RoamingMove(e.StylusDevice.Id, e.GetPosition(this));
        }

        /// <summary>
        /// Mouse roaming uses device id 0. A button press starts the gesture, a left-button release
        /// raises MouseClicked and then ends it, and moves roam only while the left button is held.
        /// </summary>
        private void RoamingMouseEvent(object sender, MouseEventArgs e)
        {
            // Touch转为Mouse时不做漫游
            var stylusOrNoRoamKey = IsStylusOver || (Keyboard.IsKeyDown(Key.Space) || Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) == false && IsDocument == false;

            // Even with a roam key held, the whiteboard does not roam while the multi-selection
            // rectangle is visible.
            if (stylusOrNoRoamKey ||
                ((Keyboard.IsKeyDown(Key.Space) || Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) == true &&
                 IsDocument == false && mulitSelect.MultiRectVisibility == Visibility.Visible))
            {
                return;
            }

            if (e is MouseButtonEventArgs)
            {
                if (!CheckCanRoming())
                {
                    return;
                }
                MouseButtonEventArgs args = e as MouseButtonEventArgs;
                if (args.ChangedButton == MouseButton.Left)
                {
                    switch (args.ButtonState)
                    {
                        case MouseButtonState.Released:
                            MouseClicked?.Invoke(this, e);
                            RoamingUp(0, e.GetPosition(this));
                            break;
                        case MouseButtonState.Pressed:
                            RoamingDown(0, e.GetPosition(this));
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                // Moves arrive as plain MouseEventArgs, so only a held left button counts as a
                // drag.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (InRoaming.HasValue == false || CheckCanRoming() == false)
                    {
                        return;
                    }
                    RoamingMove(0, e.GetPosition(this));
                }
            }
        }

        /// <summary>
        /// On each touch event, every touch over the canvas is checked. A touch whose stylus device
        /// has no target is added to disableStylusIds; one that has a target is removed, and the
        /// baseline count is taken again. canCleanInk is true when a targetless touch raised the
        /// count above that baseline.
        /// </summary>
        private void RoamingTouchEvent(object sender, TouchEventArgs e)
        {
            Console.WriteLine("RoamingTouchEvent:" + e.TouchDevice.Id);
            var canCleanInk = false;
            var disableStylusIdOrginLen = this.disableStylusIds.Count;
            foreach (TouchDevice touchDevice in this.TouchesOver)
            {
                Console.WriteLine($"RoamingTouchEvent:{touchDevice.Id},{touchDevice.Target},{touchDevice.ActiveSource},{touchDevice.CaptureMode},{touchDevice.DirectlyOver},{touchDevice}");

                if (InkOperation.GetStylusDevice(touchDevice.Id).Target == null)
                {
                    disableStylusIds.Add(touchDevice.Id);
                    canCleanInk = this.disableStylusIds.Count > disableStylusIdOrginLen;
                }
                else
                {
                    disableStylusIds.Remove(touchDevice.Id);
                    disableStylusIdOrginLen = this.disableStylusIds.Count;
                }
            }
            var cnt = this.TouchesOver.Count();
            Console.WriteLine("TouchesOver Count:" + cnt + ",disableStylusIds.Count:" + this.disableStylusIds.Count);
            // In pen mode, a newly disabled contact resets the ink control, clears gesture
            // readiness and drops the first-down timing.
            if (this.disableStylusIds.Count > 0 && this.IsPen && canCleanInk)
            {
                // 笔记本 橡皮和普通笔同时使用 书写就失去响应了
                inkControl.ResetInk();
                inkControl.ReadyToGetsure = false;
                firstDownTime = -1;
            }
            // During roaming, a touch change re-anchors the gesture at this touch point.
            if (InRoaming == true)
            {
                StartRoaming(e.GetTouchPoint(this).Position);
                return;
            }
            // Setting InRoaming to false gives it a value, which lets later stylus moves past the
            // HasValue check in RoamingStylusEvent and RoamingMouseEvent.
            if (CheckCanRoming())
            {
                InRoaming = false;
            }
        }
        #endregion

        /// <summary>
        /// Wheel input zooms or scrolls only with the pointer tool on a document, or when
        /// CanRomeInPC is set.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!CheckCanRoming())
            {
                return;
            }
            if ((IsPointer && IsDocument) || CanRomeInPC)
            {
                var po = e.GetPosition(this);
                // The integer division runs first. Example: Delta 120 gives 0.1, Delta -240 gives
                // -0.2, and a fine-grained Delta of 60 gives 0, so there is no zoom change.
                var b = (e.Delta / 120) * 0.1d;
                if (IsDocument)
                {
                    // On a document, Ctrl plus wheel asks listeners to zoom to SlideScal + b with
                    // no offset. Without Ctrl, the wheel scrolls 100 units: a negative Delta
                    // (wheel down) gives Y -100.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        ShowScal = true;
                        RoamingEvent?.Invoke(this, new RoamingEventArgs() { Offset = new Vector() { X = 0, Y = 0 }, Scale = SlideScal + b, RoamType = RoamType.Mouse });
                    }
                    else
                    {
                        if (e.Delta < 0)
                        {
                            RoamingEvent?.Invoke(this, new RoamingEventArgs() { Offset = new Vector() { X = 0, Y = -100 }, Scale = SlideScal, RoamType = RoamType.Mouse });
                        }
                        else
                        {
                            RoamingEvent?.Invoke(this, new RoamingEventArgs() { Offset = new Vector() { X = 0, Y = 100 }, Scale = SlideScal, RoamType = RoamType.Mouse });
                        }
                    }
                }
                else
                {
                    // On the whiteboard the canvas is scaled around the cursor, rounded to one
                    // decimal. Example: SlideScal 1.0 with b 0.1 gives 1.1.
                    CanvasScal(po, Math.Round(SlideScal + b, 1));
                    GernerMethod.SendDotModel(DotOperaType.PPT_Zoom_Roll, 1);
                }
            }
        }

        /// <summary>
        /// Counts a click when the only contact is the capturing stylus, roaming never started, and
        /// the pointer moved less than 10 units from DownPoint, or from the origin if DownPoint is
        /// null. Exceptions from click handlers are logged. Roaming state is reset in every case.
        /// </summary>
        private void RoamingLostMouseCapture(object sender, MouseEventArgs e)
        {

            var downPoint = this.DownPoint ?? new System.Windows.Point(0, 0);

            if (this.TouchesOver.Count() == 1 && (this.TouchesOver.First()).Id == e.StylusDevice.Id)
            {
                if (InRoaming == false)
                {
                    if ((e.GetPosition(this) - downPoint).Length < 10)
                    {
                        try
                        {
                            MouseClicked?.Invoke(this, e);
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                        }
                    }
                }
            }
            RomingReset();
        }

        /// <summary>
        /// When the owner window loses activation, roaming is reset, the window state changes to
        /// hidden, hit-testing is updated and the roaming key state is reset.
        /// </summary>
        private void OwnerWindow_Deactivated(object sender, EventArgs e)
        {
            RomingReset();
            ///激活或者失去激活
            ChangeWinState(sender, ChangeType.Hidden);
            UpdateCanHit();
            RestRomingKeyUp();
        }

        #region 属性成员
        public ToolManager ToolManager
        {
            get
            {
                return toolManager;
            }

            set
            {
                toolManager = value;
            }
        }
        public bool HasSelect
        {
            get
            {
                return SelectAtom != null;
            }
        }
        /// <summary>
        /// The getter is true only outside the whiteboard, with the pointer tool, and with the
        /// stored flag set. The setter stores the raw flag whatever the current mode.
        /// </summary>
        public bool AdvanceOnClick
        {
            get
            {
                return IsNotWhteBoard && IsPointer && advanceOnClick;
            }
            set
            {
                advanceOnClick = value;
                log.DebugFormat("advanceOnClick :{0}", value);
            }
        }

        public bool ReadyToGesture
        {
            get
            {
                return inkControl.ReadyToGetsure;
            }
        }

        /// <summary>
        /// This searches the window's visual tree on every access, so callers that use it often pay
        /// for a tree walk each time.
        /// </summary>
        public WhiteBoardControl OwnerControl
        {
            get
            {
                return Window.GetWindow(this).FindVisualChild<WhiteBoardControl>(false);
            }
        }

        public UserLeftPanel UserHead
        {
            get
            {
                return OwnerControl?.userHead;
            }
        }

        private IAtom selectAtom;
        /// <summary>
        /// The setter works in a fixed order. It deselects the old atom unless Shift is held,
        /// returns early while an image is being scaled, adjusts z-order, switches hit-testing for
        /// multi-selections, sends a usage event by shape type, then stores and selects the new
        /// atom and notifies the menu bindings.
        /// </summary>
        public IAtom SelectAtom
        {
            get
            {
                return selectAtom;
            }
            set
            {
                // Holding Shift keeps the old atom selected so that selections can be added to.
                if (selectAtom != null && Keyboard.Modifiers != ModifierKeys.Shift)
                {
                    selectAtom.IsSelected = false;
                }
                if (value != null && isAddImgScaling)//避免上传图片时被取消
                {
                    return;
                }
                SwitchTempTop(selectAtom, value);


                // Members of a new multi-selection stop taking hit tests, so input goes to the
                // group. Otherwise, members of the previous multi-selection are made hit-testable
                // again.
                var multi = value as MultiAtoms;
                if (multi != null && Keyboard.Modifiers != ModifierKeys.Shift)
                {
                    foreach (var atom in multi.MultiAtom)
                    {
                        var uiAtom = atom as UIElement;
                        if (uiAtom != null)
                        {
                            uiAtom.IsHitTestVisible = false;
                        }
                    }
                }
                else
                {
                    var multiAtom = selectAtom as MultiAtoms;
                    if (multiAtom != null)
                    {
                        foreach (var atom in multiAtom.MultiAtom)
                        {
                            var uiAtom = atom as UIElement;
                            if (uiAtom != null)
                            {
                                uiAtom.IsHitTestVisible = true;
                            }
                        }
                    }
                }
                if (!(value is MultiAtoms) && value != null)
                {
                    if (value.Shape is Com.Zenvelin.MateFiles.Shapes.LineShape)
                    {
                        if (GlobalConfig.IsScreen == true)
                        {
                            GernerMethod.SendDotModel(DotOperaType.Choose_Line_Bezier, 1);
                        }
                        else
                        {
                            GernerMethod.SendDotModel(DotOperaType.Choose_Line_Normal, 1);
                        }
                    }
                    else
                    {
                        if (GlobalConfig.IsScreen == true)
                        {
                            GernerMethod.SendDotModel(DotOperaType.Choose_Text_Normal, 1);
                        }

                        else
                        {
                            GernerMethod.SendDotModel(DotOperaType.Choose_Edit_Normal, 1);
                        }

                    }
                }
                selectAtom = value;
                if (selectAtom != null)
                {
                    selectAtom.IsSelected = true;
                    // Keyboard focus is moved to the window after every non-null selection.
                    KeyFoucsOnWin();
                }
                SetPropretyChanged(this, "ShowAtomMenu");
                SetPropretyChanged(this, "MenuType");
            }
        }



        /// <summary>
        /// Turns off the input method for the window, makes it focusable for just as long as it
        /// takes to focus itself, then restores the original Focusable value.
        /// </summary>
        private void KeyFoucsOnWin()
        {
            var win = Window.GetWindow(this);
            InputMethod.SetIsInputMethodEnabled(win, false);
            var oldFocusState = win.Focusable;
            win.Focusable = true;
            System.Windows.Input.FocusManager.SetFocusedElement(win, win);
            var focusRst = win.Focus();
            Console.WriteLine($"focusRst:{focusRst}{Keyboard.FocusedElement}");
            win.Focusable = oldFocusState;
        }
        /// <summary>
        /// Applies the z-index to the atom and to the LineShape atoms in its UnionAtoms, read from
        /// the atom itself when it is ICommentsFollow and otherwise from its Shape. This way lines
        /// attached to an atom move in depth with it.
        /// </summary>
        void SetZIndex(IAtom atom, int index)
        {
            if (atom == null)
            {
                return;
            }
            var uiElement = atom as UIElement;
            if (uiElement != null)
            {
                Panel.SetZIndex(uiElement, index);
            }
            var uiAtomUnit = atom as ICommentsFollow;
            if (uiAtomUnit != null)
            {
                foreach (var uiatom in uiAtomUnit.UnionAtoms)
                {
                    if (uiatom.Shape is Com.Zenvelin.MateFiles.Shapes.LineShape)
                    {
                        Panel.SetZIndex(uiatom as UIElement, index);
                    }
                }
            }
            else
            {
                var shapeFollow = atom.Shape as ICommentsFollow;
                if (shapeFollow != null)
                {
                    foreach (var uiatom in shapeFollow.UnionAtoms)
                    {
                        if (uiatom.Shape is Com.Zenvelin.MateFiles.Shapes.LineShape)
                        {
                            Panel.SetZIndex(uiatom as UIElement, index);
                        }
                    }
                }
            }

        }

        void CancelTop(IAtom atom)
        {
            SetZIndex(atom, 0);
        }


        void BringUp(IAtom atom)
        {
            SetZIndex(atom, 10);
        }


        /// <summary>
        /// Lowers the previous selection to z-index 0 and raises the new one to 10. Members of a
        /// multi-selection are always moved. A single atom is raised only if it is text, an image
        /// or a line.
        /// </summary>
        void SwitchTempTop(IAtom before, IAtom after)
        {
            if (before != null)
            {
                var multiBefore = before as MultiAtoms;
                if (multiBefore != null)
                {
                    foreach (var atom in multiBefore.MultiAtom)
                    {
                        CancelTop(atom);
                    }
                }
                // The previous atom is lowered if it is text or an image, if nothing is newly
                // selected, or if it is a line whose ParentId differs from the new atom's Id. A
                // line attached to the newly selected atom therefore stays on top. The after ==
                // null test comes first, so after.Id is never read on null.
                if ((before.Shape is Com.Zenvelin.MateFiles.Texts.Text) || (before.Shape is Com.Zenvelin.MateFiles.Shapes.Image) || after == null || (before.Shape is Com.Zenvelin.MateFiles.Shapes.LineShape && (before.Shape as Com.Zenvelin.MateFiles.Shapes.LineShape).ParentId != after.Id))
                {
                    CancelTop(before);
                }
            }
            if (after != null)
            {
                var multiAfter = after as MultiAtoms;
                if (multiAfter != null)
                {
                    foreach (var atom in multiAfter.MultiAtom)
                    {
                        BringUp(atom);
                    }
                }
                if (after.Shape is Com.Zenvelin.MateFiles.Texts.Text || after.Shape is Com.Zenvelin.MateFiles.Shapes.Image || after.Shape is Com.Zenvelin.MateFiles.Shapes.LineShape)
                {
                    BringUp(after);
                }
            }
        }

        private object lastClipObject;
        public object LastClipObject
        {
            get
            {
                return lastClipObject;
            }
            set
            {
                lastClipObject = value;
            }
        }

        /// <summary>
        /// Once the control is loaded, turning this on puts thumbCanvas into the nearest parent
        /// Grid if it has no parent, and turning it off takes it out again. Before loading, only
        /// the flag is stored.
        /// </summary>
        public bool NeedUpdateThums
        {
            get
            {
                return needUpdateThums;
            }
            set
            {
                needUpdateThums = value;
                if (IsLoaded)
                {
                    if (needUpdateThums == true && thumbCanvas.Parent == null)
                    {
                        this.FindVisualParent<Grid>(false).Children.Add(thumbCanvas);
                        thumbCanvas.Margin = new Thickness(0, 0, 0, 0);
                    }
                    if (needUpdateThums == false && thumbCanvas.Parent != null)
                    {
                        (thumbCanvas.Parent as Grid).Children.Remove(thumbCanvas);
                    }
                }
            }
        }
        public bool IsMultiPen
        {
            get
            {
                // True only in pen mode with more than one contact and no temporary eraser active.
                return (IsPen && TouchesOver.Count() > 1 && tempEraTool == null);
            }
        }

        public int SlideIndex
        {
            get
            {
                return curIndex;
            }


            // On a real change, audio is hidden and the popup closed, OnBeforeSlideChanged runs
            // before curIndex moves, OnSlideChanged runs after, and the saved mute ids are
            // cleared. UpdatePageAtom and the notification run even when the index is unchanged.
            set
            {
                if (curIndex != value)
                {
                    HidenAudioPlayerONSlideChanged();
                    ClosePoetyPopupWindow();
                    OnBeforeSlideChanged();
                    curIndex = value;
                    OnSlideChanged(curIndex);
                    GlobalNotifyProperty.LastPlayerMutePoetryID = string.Empty;
                    GlobalNotifyProperty.LastSystemMutePoetryID = string.Empty;
                }
                UpdatePageAtom();
                SetPropretyChanged(this, "SlideIndex");
            }
        }
        /// <summary>
        /// A write-only index change that skips the slide-change hooks and UpdatePageAtom, and
        /// raises only the SlideIndex notification.
        /// </summary>
        public int OnlyChangeSlideIndexForPPT
        {
            set
            {
                HidenAudioPlayerONSlideChanged();
                ClosePoetyPopupWindow();
                curIndex = value;
                SetPropretyChanged(this, "SlideIndex");
            }
        }

        public int SlidesCount
        {
            get
            {
                return CurFile == null ? 0 : CurFile.PageCount;
            }
            // The assigned value is ignored. Any assignment only asks bindings to read the page
            // count again. CanUndo, CanRedo, CanPrev and CanNext use the same pattern.
            set
            {
                //不需要判断，直接通知就行了
                SetPropretyChanged(this, "SlidesCount");
            }
        }

        public bool CanUndo
        {
            get
            {
                return undoList.Count > 0;
            }
            set
            {
                SetPropretyChanged(this, "CanUndo");
            }
        }
        public bool CanRedo
        {
            get
            {
                return redoList.Count > 0;
            }
            set
            {
                SetPropretyChanged(this, "CanRedo");
            }

        }

        public bool CanPrev
        {
            get
            {
                // Always true outside the whiteboard. On the whiteboard, CanNext with 5 slides is
                // false at index 4 and true at 3.
                return SlideIndex > 0 || IsNotWhteBoard;
            }
            set
            {
                SetPropretyChanged(this, "CanPrev");
            }
        }
        public bool CanNext
        {
            get
            {
                return SlideIndex < SlidesCount - 1 || IsNotWhteBoard;
            }
            set
            {
                SetPropretyChanged(this, "CanNext");
            }
        }

        /// <summary>
        /// Converts between the UI pen size and the ink width. It uses this user's inkDA unless the
        /// active target is someone else who has a pen status, in which case it uses that target's
        /// current pen.
        /// </summary>
        public double PenSize
        {
            get
            {
                var tmpda = IsMySelf || CurActiveTarget.PenStatus == null ? inkDA : CurActiveTarget.PenStatus.CurPen;
                if (tmpda.PenType == PenType.Higlighter)
                {
                    // Highlighter example: width 26 gives (26 - 12) / 2 = 7.
                    return (tmpda.Width - 12) / 2d;
                }
                //我们的画笔用的是size 3,4,5是异常的，给UI设置的时候需要特殊换算
                var size = tmpda.Width;
                if (size == 3 || size == 4 || size == 5)
                {
                    return tmpda.Width - 2;
                }
                // For other pens, widths 3 to 5 map to sizes 1 to 3, while width 6 gives 4 and
                // width 8 gives 5.
                return tmpda.Width / 2 + 1;
            }
            set
            {
                //画笔设置
                if (!IsMySelf && CurActiveTarget.PenStatus != null && !CurActiveTarget.PenStatus.CanAdjustPenSize)
                {
                    return;
                }
                var tmpda = IsMySelf || CurActiveTarget.PenStatus == null ? inkDA : CurActiveTarget.PenStatus.CurPen;
                if (tmpda.PenType == PenType.Higlighter)
                {
                    tmpda.Width = value * 2 + 12;
                    tmpda.Height = value * 2 + 12;
                }
                else
                {
                    //我们的画笔用的是size 3,4,5是异常的，给UI设置的时候需要特殊换算
                    if (value == 1 || value == 2 || value == 3)
                    {
                        // This inverts the getter. Sizes 1 to 3 become widths 3 to 5, and size 4
                        // becomes 2 * 3 = 6, which the getter reads back as 6 / 2 + 1 = 4. For a
                        // highlighter, size 7 becomes 7 * 2 + 12 = 26.
                        tmpda.Width = tmpda.Height = 2 + value;
                    }
                    else
                    {
                        tmpda.Width = tmpda.Height = 2 * (value - 1);
                    }
                }

                SetPropretyChanged(this, "PenSize");

                // No usage event is sent while IsGettingPenSizeAndColor is set.
                if (IsGettingPenSizeAndColor == false)
                {
                    GernerMethod.SendDotModel(DotOperaType.PenSize_Change, PenSize);
                }
            }
        }

        /// <summary>
        /// This is set as a side effect of reading PenTypeIconFontMain.
        /// </summary>
        public string PenTypeIconFontHead //此属性必须放在PenTypeIconFontMain前面。
        {
            get;
            set;
        }

        /// <summary>
        /// Picks an icon key base from the active pen type, with unknown types falling back to the
        /// pencil. Reading it also stores the "_color" resource string in PenTypeIconFontHead and
        /// raises notifications for that and for SupportTurboVisibility, then returns the key base
        /// + "2" string.
        /// </summary>
        public string PenTypeIconFontMain
        {
            get
            {
                var type = IsMySelf || CurActiveTarget.PenStatus == null ? inkDA.PenType : CurActiveTarget.PenStatus.CurPen.PenType;
                string str;

                switch (type)
                {
                    case PenType.NormalPen:
                    case PenType.PenPPTToFreetouch:
                        str = "icon_pen_gangbi";
                        break;
                    case PenType.Higlighter:
                        str = "icon_pen_yingguang";
                        break;
                    case PenType.SignaturePen:
                        str = "icon_pen_maobi";
                        break;
                    case PenType.NormalPencil:
                    default:
                        str = "icon_pen_pencil";
                        break;
                }

                var colorKey = str + "_color";
                this.PenTypeIconFontHead = SR.GetString(colorKey);
                SetPropretyChanged(this, "PenTypeIconFontHead");
                SetPropretyChanged(canvas, "SupportTurboVisibility");

                return SR.GetString(str + "2");
            }
        }

        public Visibility SupportTurboVisibility
        {
            get
            {
                // Depends only on this user's inkDA, not on a remote target's pen.
                if (IsSupportTurbo && inkDA.PenType != PenType.Higlighter)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility SplitviewTurboSupport
        {
            get
            {
                if (SupportTurboVisibility == Visibility.Visible)
                {
                    // Also requires andriodVersion to be set and greater than 1. When it is null,
                    // the result is Collapsed.
                    if (andriodVersion != null && andriodVersion > 1)
                    {
                        return Visibility.Visible;
                    }
                }
                return Visibility.Collapsed;
            }
        }
        public Color PenColor
        {
            get
            {
                //mate的画笔设置
                if (!IsMySelf && CurActiveTarget.PenStatus != null)
                {
                    return CurActiveTarget.PenStatus.CurPen.Color;
                }
                return inkDA.Color;
            }
            // Only this user's pen colour is written. For another user, the setter only notifies
            // and reports the colour the getter currently returns.
            set
            {
                //课堂互动中非发起人的修改不这样做
                if (IsMySelf)
                {
                    inkDA.Color = value;
                }
                SetPropretyChanged(this, "PenColor");
                if (IsGettingPenSizeAndColor == false)
                {
                    GernerMethod.SendDotModel(DotOperaType.PenColor_Change, PenColor);
                }
            }
        }

        public Brush TextColor
        {
            get
            {
                // A multi-selection has no single text colour, so it reads as null. The setter
                // writes to any non-null selection.
                if (SelectAtom != null && !(SelectAtom is MultiAtoms))
                {
                    return SelectAtom.AtomAttr.FontAttr.Color;
                }
                return null;
            }
            set
            {
                if (SelectAtom != null)
                {
                    SelectAtom.AtomAttr.FontAttr.Color = value;
                }
                SetPropretyChanged(this, "TextColor");
            }
        }

        public bool ShowAtomMenu
        {
            get
            {
                // Reading this while the menu is visible also runs CheckEditTipCanShow.
                if (showAtomMenu && SelectAtom != null)
                {
                    CheckEditTipCanShow();
                }
                return showAtomMenu && SelectAtom != null;
            }
            set
            {
                if (showAtomMenu != value)
                {
                    showAtomMenu = value;
                    SetPropretyChanged(this, "ShowAtomMenu");
                }
            }
        }

        public bool AtomCaptureTouch
        {
            get
            {
                return IsPenWriting && SelectAtom is LetterControl;
            }
        }

        private bool isPenWriting = false;
        /// <summary>
        /// Pen writing and keyboard input exclude each other. Turning one on clears the other's
        /// backing field directly and sets its own class tool mode, and both notifications are
        /// raised either way.
        /// </summary>
        public bool IsPenWriting
        {
            get { return isPenWriting; }
            set
            {
                isPenWriting = value;
                if (value)
                {
                    isKeyboardInput = false;
                    ChangeClassToolMode(ClassToolEditMode.Penwriting);
                }
                else
                {
                    ChangeClassToolMode(ClassToolEditMode.Default);
                }
                SetPropretyChanged(this, "IsPenWriting");
                SetPropretyChanged(this, "IsKeyboardInput");
            }
        }
        private bool isKeyboardInput = false;
        public bool IsKeyboardInput
        {
            get { return isKeyboardInput; }
            set
            {
                isKeyboardInput = value;
                if (value)
                {
                    isPenWriting = false;
                    ChangeClassToolMode(ClassToolEditMode.KeyboardInput);
                }
                else
                {
                    ChangeClassToolMode(ClassToolEditMode.Default);
                }
                SetPropretyChanged(this, "IsPenWriting");
                SetPropretyChanged(this, "IsKeyboardInput");
            }
        }

        private bool isHanziEditing = false;
        public bool IsHanziEditing
        {
            get { return isHanziEditing; }
            set
            {
                // Acts only on a real change. Turning it on clears isPenWriting without raising
                // the IsPenWriting notification.
                if (isHanziEditing != value)
                {
                    isHanziEditing = value;
                    SetPropretyChanged(this, "IsHanziEditing");
                    if (value)
                    {
                        isPenWriting = false;
                        ChangeClassToolMode(ClassToolEditMode.Handwriting);
                    }
                    else
                    {
                        ChangeClassToolMode(ClassToolEditMode.Default);
                    }
                }
            }
        }

        private bool isShowSixiansangeEditTip = false;
        public bool IsShowSixiansangeEditTip //用于显示六线三格范围提示
        {
            get { return isShowSixiansangeEditTip; }
            set
            {
                isShowSixiansangeEditTip = value;
                SetPropretyChanged(this, "IsShowSixiansangeEditTip");
            }
        }
        /// <summary>
        /// 决定原地放大缩小手柄可否接受Touch。只在原子被选中后，书写模式中才有意义。
        /// </summary>
        public bool CanSizeGripActionTouch
        {
            get
            {
                return IsPenWriting && SelectAtom is IClassTool;
            }
        }

        private MenuType menuType = MenuType.Atom;
        /// <summary>
        /// A selected atom's own MenuType overrides the stored one. The setter still stores the
        /// value and notifies even while an atom is selected.
        /// </summary>
        public MenuType MenuType
        {
            get
            {
                if (selectAtom == null)
                {
                    return menuType;
                }
                return selectAtom.MenuType;
            }

            set
            {
                this.menuType = value;
                SetPropretyChanged(this, "MenuType");
            }
        }

        private Visibility loadingVisibility = Visibility.Collapsed;
        public Visibility LoadingVisibility
        {
            get { return loadingVisibility; }
            set
            {
                loadingVisibility = value;
                SetPropretyChanged(this, "LoadingVisibility");
            }
        }
        #endregion

        /// <summary>
        /// A temporary eraser takes precedence over the ToolManager's active tool. With neither
        /// present, the result is null.
        /// </summary>
        private IDrawTool ActiveTool
        {
            get
            {
                if (tempEraTool != null)
                {
                    return tempEraTool;
                }
                if (ToolManager != null)
                {
                    return ToolManager.ActiveTool;
                }
                return null;
            }
        }

        #region 方法定义

        /// <summary>
        /// A null or empty list is ignored, so the recognizer keeps its current gestures.
        /// </summary>
        public void SetEnabledGestures(IEnumerable<ApplicationGesture> applicationGestures)
        {
            if (applicationGestures == null)
            {
                return;
            }
            if (applicationGestures.Count() == 0)
            {
                return;
            }
            Recognizer.SetEnabledGestures(applicationGestures);
        }

        //获取到所有钉钉墨迹的配置，并解析成笔的颜色和粗细。
        public void SetPenSizeAndColorWithConfig(string config)
        {
            // An empty config falls back to defaults for the current pen type: yellow at size 7
            // (width 26) for a highlighter, otherwise red at size 2 (width 4).
            if (string.IsNullOrEmpty(config))
            {
                PenColor = InkConstants.PenType == PenType.Higlighter ? (Application.Current.TryFindResource("Brushes.Pen.Yellow") as SolidColorBrush).Color : (Application.Current.TryFindResource("Brushes.Pen.Red") as SolidColorBrush).Color;
                PenSize = InkConstants.PenType == PenType.Higlighter ? 7 : 2;
                log.Info($"这个模式={Constants.SavePenMode}没有记录，设置颜色为{PenColor},PenSize ={PenSize}");
            }
            else
            {
                try
                {
                    // The config has the form "colour_size". Example: "FF0000_4" gets a "#"
                    // prefix, parses as red, and size 4 becomes width 6 through the PenSize
                    // setter.
                    var cArr = config.Split('_');
                    if (!string.IsNullOrEmpty(cArr[0]))
                    {
                        if (!cArr[0].StartsWith("#"))
                        {
                            cArr[0] = "#" + cArr[0];
                        }
                        this.PenColor = (Color)ColorConverter.ConvertFromString(cArr[0]);
                        // The colour is applied before the size is parsed. If there is no "_" part
                        // or the size does not parse, the exception is caught and logged, and the
                        // new colour remains.
                        this.PenSize = double.Parse(cArr[1]);
                    }
                }
                catch (Exception e)
                {
                    log.Error("WhiteBoardTool  SetPenSizeAndColorWithConfig Error:" + e);
                }
            }
            // The pen settings control, if any, reloads its pen mode after either branch.
            PenSetting?.penSettingControl.ReLoadPenMode();
        }
        #endregion
    }
}
