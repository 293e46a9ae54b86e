/*
 * Handles raw input on the whiteboard canvas. Touch and stylus lifts finish strokes, end a
 * temporary eraser and may turn the page. Key presses drive Shift multi-select, clipboard,
 * undo/redo, zoom and delete, and Space or Alt starts hand roaming. Roaming stores the active tool
 * in lastActiveTool, switches to pointer, and the key-up handler restores it and ends roaming.
 * isFirstShift, HasSelectInSpace, inputDevice and tempEraTool carry state between the down and up
 * handlers. Visibility changes send dot events and reset or reload the board, and a window message
 * hook drops the cached clip object.
 */
using CefSharp;
using CefSharp.Wpf;
using Com.Zenvelin.Component;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MateFiles.Texts;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.Properties;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.WhiteBoard.Utils;
using Com.Zenvelin.WhiteBoard.ViewModels;
using EventCore;
using log4net;
using RG.WPF.English.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Point = System.Windows.Point;

namespace Com.Zenvelin.WhiteBoard
{
    public partial class WhiteBoardCanvas : Canvas, RG.WPF.Toolkit.Base.IUnTurbo, INotifyPropertyChanged, IDisposable, IPageCanvas
    {
        protected override void OnTouchUp(System.Windows.Input.TouchEventArgs e)
        {
            // In pen mode with IsAltimeter set, the touch-up is forwarded before the split-view
            // check, so that mode still sees it in split view.
            if (IsPen && IsAltimeter)
            {
                InvokeBoardTouchUp(e);
            }

            if (IsSplitView)
            {
                return;
            }
            // Only the touch device that started the temporary eraser resets it; lifts from other
            // fingers leave the eraser in place.
            if (inputDevice != null && e.TouchDevice.Id == inputDevice.Id)
            {
                ResetTempEraTool(e.GetTouchPoint(this).Position);
            }
            base.OnTouchUp(e);
            log.Debug("WhiteBoardTools OnTouchUp");
        }

        protected override void OnStylusUp(System.Windows.Input.StylusEventArgs e)
        {
            try
            {
                if (IsSplitView)
                {
                    OnSplitEraserMouseUp(e.GetPosition(this), e);
                    return;
                }
                // With more than one touch down, a lift only records whether it could turn the
                // page. The stroke and the page change wait for the last touch.
                if (TouchesOver.Count() > 1)
                {
                    if (checkCanChangePage(e))
                    {
                        otherStylusUpCanChangePage = true;
                        log.DebugFormat("otherStylusUpCanChangePage is true e.Source is {0}", e.Source.GetType().FullName);
                    }
                }
                else
                {
                    otherStylusUpCanChangePage = false;
                    log.Debug("----------------------clear --------------");
                    // Outside PPT mode, or in altimeter mode, the device-up finish runs and the
                    // collected move points are cleared, but only when no temporary eraser is
                    // active.
                    if (!IsPPT || IsAltimeter)
                    {
                        if (tempEraTool == null)
                        {
                            InkControl_PPTModeDeviceUpEvent(this, null);
                            MovePointsLists.Clear();
                        }
                    }
                    if (checkCanChangePage(e))
                    {
                        CheckToChangePage(e);
                    }
                    otherStylusUpCanChangePage = false;
                }
                // A temporary eraser ends once at most one touch remains. If the chosen tool is
                // not the eraser, the tool is reset and the method returns before BoardMouseUp.
                if (tempEraTool != null && TouchesOver.Count() <= 1)
                {
                    SetEraserSizeRange(false, null);
                    if (!IsEraser)
                    {
                        ResetTempEraTool(e.GetPosition(this));
                        return;
                    }
                    tempEraTool = null;
                }
                if (!CheckCanTouch(e.OriginalSource))
                {
                    return;
                }
                log.Debug("WhiteBoardTools OnStylusUp:" + TouchesOver.Count().ToString() + " and e.StylusDevice.Id is " + e.StylusDevice.Id.ToString());
                // For pointer or multi-pen the stroke ends only when the lifted stylus is the sole
                // remaining touch. For example, one touch with a different Id, or two touches,
                // returns early.
                if (tempEraTool == null && (IsPointer || IsMultiPen))
                {
                    if (TouchesOver.Count() == 1 && TouchesOver.FirstOrDefault((TouchDevice x) => x.Id == e.StylusDevice.Id) == null || TouchesOver.Count() > 1)
                    {
                        log.Debug(" 当前还存在触笔，需要另外操作");
                        return;
                    }

                    BoardMouseUp(e.GetPosition(this));
                    inputDevice = null;
                }
                else if (inputDevice == null || inputDevice.Id == e.StylusDevice.Id)
                {
                    BoardMouseUp(e.GetPosition(this));
                    inputDevice = null;
                }
                this.ReleaseAllTouchCaptures();
            }
            finally
            {
                base.OnStylusUp(e);
            }
        }

        protected void OnWindowKeyDown(KeyEventArgs e)
        {
            this.WriteToConsoleLine("OnWindowKeyDown:[{0}] Time :[{1}]", e.Key, e.Timestamp);
            base.OnKeyDown(e);
            // Alt+Space is marked handled so that key press goes no further.
            if (((Keyboard.Modifiers == ModifierKeys.Alt) && (e.SystemKey == Key.Space)))
            {
                e.Handled = true;
            }
            // Shift with the mouse up switches to the pointer unless text is being edited or the
            // text tool is active. The first press wraps the current selection into a MultiAtoms
            // and highlights each member.
            if ((e.KeyboardDevice.Modifiers == ModifierKeys.Shift && Mouse.LeftButton == MouseButtonState.Released))
            {
                if (!IsAltimeter && !IsPPT && !IsDocument)
                {
                    if ((SelectAtom != null && SelectAtom.Shape is Text editingText && editingText.IsEditing) || ToolManager.ActiveTool.InkType == InkType.text)
                    {
                        return;
                    }
                    SetActiveTool(InkType.pointer.ToString());
                    // isFirstShift is cleared after the first wrap and set again on Shift key-up,
                    // so repeated key-down events from a held Shift do not rebuild the selection.
                    if (isFirstShift)
                    {
                        if (!(SelectAtom is MultiAtoms))
                        {
                            MultiAtoms muAtom = new MultiAtoms(new List<IAtom>())
                            {
                                OwnerCanvas = this
                            };
                            if (SelectAtom != null)
                            {
                                muAtom.MultiAtom.Add(SelectAtom);
                            }
                            SelectAtom = muAtom;
                        }

                        foreach (var item in (SelectAtom as MultiAtoms).MultiAtom)
                        {
                            item.Dirty = true;
                            item.IsHighlight = true;
                            item.IsMultiSelected = true;
                            if (item is UIElement uIElement)
                            {
                                uIElement.IsHitTestVisible = true;
                            }
                        }
                        resizingContext.ClearSizeGrip();
                        isFirstShift = false;
                        UpdateCanvas();
                    }
                    ShowAtomMenu = false;
                }
            }
            else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.W:
                    case Key.X:
                        break;
                    case Key.C:
                        CopyAtom();
                        return;
                    case Key.V:
                        {
                            // Timestamp is in milliseconds, so a paste within 1000 ms of
                            // lastKeyVTime is ignored. For example, 5400 minus 5000 gives 400, and
                            // no paste happens.
                            if ((e.Timestamp - lastKeyVTime) < 1000)
                            {
                                return;
                            }
                            Console.WriteLine("lastKeyVTime = " + lastKeyVTime.ToString());
                            Paste(true, e);
                            break;
                        }
                    case Key.Z:
                        {
                            Undo(null);
                            break;
                        }
                    case Key.Y:
                        {
                            Redo(null);
                            break;
                        }
                    case Key.Add:
                    case Key.OemPlus:
                        if (IsAltimeter)
                        {
                            break;
                        }
                        // Zoom steps by 0.1 around the canvas centre and is rounded to one
                        // decimal. For example, a scale of 1.23 becomes Math.Round(1.33, 1), which
                        // is 1.3.
                        CanvasScal(new Point(this.ActualWidth / 2, this.ActualHeight / 2), Math.Round(SlideScal + 0.1, 1));
                        break;
                    case Key.Subtract:
                    case Key.OemMinus:
                        if (IsAltimeter)
                        {
                            break;
                        }
                        CanvasScal(new Point(this.ActualWidth / 2, this.ActualHeight / 2), Math.Round(SlideScal - 0.1, 1));
                        break;
                    default:
                        break;
                }
            }
            else if (e.Key == Key.LeftAlt || e.Key == Key.RightAlt || e.Key == Key.System)
            {
                OnKeyRomingDown();
            }
            else
            {
                switch (e.Key)
                {
                    case Key.Space:
                        {
                            OnKeyRomingDown();
                            break;
                        }
                    case Key.Up:
                        {
                            break;
                        }
                    case Key.Delete:
                        {
                            DeleteAtom();
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        private void OnKeyRomingDown()
        {
            // The current tool is saved only while lastActiveTool is empty. Repeated key-down
            // events then cannot overwrite it with the pointer tool set here.
            if (!IsPointer && CanRomeInPC)
            {
                IsRomingKeydown = true;
                if (lastActiveTool == null)
                {
                    lastActiveTool = ActiveTool;
                    SetActiveTool(InkType.pointer.ToString());
                }
            }
            // Dragging a selected atom with the left button keeps roaming from starting.
            if (SelectAtom != null && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }
            // A visible selection rectangle sets HasSelectInSpace. While that flag is set and the
            // rectangle is gone, roaming stays blocked until the key-up handler clears it.
            if (mulitSelect.MultiRectVisibility == Visibility.Visible)
            {
                HasSelectInSpace = true;
                return;
            }
            if (HasSelectInSpace && mulitSelect.MultiRectVisibility != Visibility.Visible)
            {
                return;
            }
            // 在这里取消由于空格而画出来的选择框
            CleanSelect();
            // Switching the cursor and turning off hit-testing on every atom makes drags reach the
            // canvas instead of the shapes.
            this.Cursor = SpaceCursor;
            foreach (var item in CurPage.Atoms)
            {
                if (item is UIElement uie)
                {
                    uie.IsHitTestVisible = false;
                }
            }
            // If the button is already pressed and no roaming is running (InRoaming is null),
            // roaming starts at once from the current mouse position.
            if (Mouse.LeftButton == MouseButtonState.Pressed && mulitSelect.MultiRectVisibility != Visibility.Visible && object.Equals(InRoaming, null))
            {
                Point point = Mouse.GetPosition(this);
                StartRoaming(point);
            }
        }

        protected void OnWindowKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // In altimeter, PPT or document mode the method returns here, so the Shift, Alt and
            // Space handling below never runs there.
            if ((IsAltimeter || IsPPT || IsDocument))
            {
                return;
            }
            switch (e.Key)
            {
                case Key.LeftShift:
                case Key.RightShift:
                    {
                        // Releasing Shift reduces the group selection. One member becomes a plain
                        // selection, none clears the selection and hides the menu, and more stay
                        // grouped.
                        isFirstShift = true;
                        if (Mouse.LeftButton != MouseButtonState.Pressed)
                        {
                            if (SelectAtom is MultiAtoms m)
                            {
                                if (m.MultiAtom.Count == 1)
                                {
                                    SelectAtom = m.MultiAtom[0];
                                }
                                else if (m.MultiAtom.Count < 1)
                                {
                                    SelectAtom = null;
                                    ShowAtomMenu = false;
                                }
                                else
                                {
                                    SelectAtom = m;
                                }
                            }
                            // Selected atoms lose their highlight. IsMultiSelected is cleared on
                            // every atom unless the selection is still a MultiAtoms.
                            foreach (var item in CurPage.Atoms)
                            {
                                if (item.IsSelected)
                                {

                                    item.Dirty = true;
                                    item.IsHighlight = false;
                                }
                                if (!(SelectAtom is MultiAtoms))
                                {
                                    item.IsMultiSelected = false;
                                }
                            }
                            RefleshSeletion(true);
                            UpdateCanvas();
                        }
                        break;
                    }
                default:
                    break;
            }
            if (e.Key == Key.RightAlt || e.Key == Key.LeftAlt || e.Key == Key.System)
            {
                if (lastActiveTool != null)
                {
                    SetActiveTool(lastActiveTool.InkType.ToString());
                }
                lastActiveTool = null;
                IsRomingKeydown = false;

                // If a selection rectangle was drawn during roaming, the flag and cursor are reset
                // and the method stops before ending roaming.
                if (HasSelectInSpace && mulitSelect.MultiRectVisibility != Visibility.Visible)
                {
                    HasSelectInSpace = false;
                    SpaceCursor = null;
                    this.Cursor = Cursors.Arrow;
                    e.Handled = true;
                    return;
                }
                // Roaming ends only when Space is not still held, so releasing one of the two
                // roaming keys keeps the other active.
                if (!Keyboard.IsKeyDown(Key.Space))
                {
                    EndRoming(true);
                }
                UpdateCanHit();
                e.Handled = true;
            }
            if (e.Key == Key.Space)
            {
                if (lastActiveTool != null)
                {
                    SetActiveTool(lastActiveTool.InkType.ToString());
                }
                lastActiveTool = null;
                IsRomingKeydown = false;
                if (HasSelectInSpace && mulitSelect.MultiRectVisibility != Visibility.Visible)
                {
                    HasSelectInSpace = false;
                    SpaceCursor = null;
                    this.Cursor = Cursors.Arrow;
                    return;
                }
                // Mirror of the Alt branch: roaming ends only when neither Alt key is still down.
                // This branch does not mark the event handled.
                if (!Keyboard.IsKeyDown(Key.LeftAlt) && !Keyboard.IsKeyDown(Key.RightAlt))
                {
                    EndRoming(true);
                }
                UpdateCanHit();
            }
        }


        private void WhiteBoardCanvas_KeyDown(object sender, KeyEventArgs e)
        {
            OnWindowKeyDown(e);
        }

        private void WhiteBoardCanvas_KeyUp(object sender, KeyEventArgs e)
        {
            OnWindowKeyUp(e);
        }

        private void WhiteBoardCanvas_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // In PPT mode the only response is the gesture tip on show.
            if (IsPPT)
            {
                if ((bool)e.NewValue)
                {
                    ShowGestureTip();
                }
            }
            else
            {
                if (((bool)e.NewValue))
                {
                    ShowGestureTip();
                    // Each showing gets a new id, and the same id goes with the dot event sent
                    // when the board is hidden again.
                    uuidWhiteBoard = Guid.NewGuid().ToString("N");
                    GernerMethod.SendDotModel(DotOperaType.白板工具打开, uuidWhiteBoard);
                    ChangeWinState(sender, ChangeType.VisibilityChange);
                }
                else
                {
                    if (!string.IsNullOrEmpty(uuidWhiteBoard))
                    {
                        GernerMethod.SendDotModel(DotOperaType.白板工具打开, uuidWhiteBoard);
                    }
                    ChangeWinState(sender, ChangeType.VisibilityChange);
                }
                if (false.Equals(e.NewValue))
                {
                    // On hide, IsLoadAtom is cleared unless GlobalConfig.IsScreen is set.
                    // ResetWhiteBoard then runs on every change, and atoms are reloaded only after
                    // a show.
                    if (GlobalConfig.IsScreen == false)
                    {
                        IsLoadAtom = false;
                    }
                }
                ResetWhiteBoard();
                if (true.Equals(e.NewValue))
                {
                    OnLoadAtoms(false);
                }
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // For the one message id checked, the cached LastClipObject is dropped. Every message
            // returns hwnd, and handled is never set here.
            if (msg == 0x0308)
            {
                LastClipObject = null;
            }
            return hwnd;
        }
    }
}
