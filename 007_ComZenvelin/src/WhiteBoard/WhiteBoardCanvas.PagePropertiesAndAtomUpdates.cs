/*
 * Exposes the canvas's current file, page, pen type, background colour and roaming switch as
 * properties, and routes atom edits into the undo list and the event bus. A single atom goes
 * OperaAtomOrAtoms → OperaAtom → UpdateAtom. UpdateAtom gets a shape index from CloudOpera, stores
 * a clone of the atom in curAtomClone and fires one ShapeEventData. A group goes through
 * OperaAtoms. It reads curAtomClone as the group's "before" snapshot, builds one batch undo entry
 * and gathers a per-atom event from UpdateAtoms into one ShapesEventData that is fired once. Both
 * paths therefore need curAtomClone to be set before an edit, by UpdateAtom, UpdateAtoms or
 * UpdateCurAtomClone.
 */
using CefSharp;
using CefSharp.Wpf;
using Com.Zenvelin.Component;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MateFiles.Texts;
using Com.Zenvelin.Plugin;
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
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Point = System.Windows.Point;

namespace Com.Zenvelin.WhiteBoard
{
    public partial class WhiteBoardCanvas
    {
        #region Member Variables

        #region public
        /// <summary>
        /// Lazy page accessor. When the cached field is null it tries
        /// CurFile.SlidePages[SlideIndex]. If that finds nothing and the file has no slides, it
        /// calls AddPage(-1) and logs the calling stack. The setter hands the whole switch to
        /// UpdatePage.
        /// </summary>
        public SlidePage CurPage
        {
            get
            {
                if (curPage == null)
                {
                    // Keeps the index inside [0, SlidesCount). With SlidesCount 3 and SlideIndex 3
                    // no lookup happens. Because the count is not 0, no page is added either, so
                    // the getter returns null.
                    if (SlidesCount > SlideIndex && SlideIndex > -1)
                    {
                        curPage = CurFile.SlidePages[SlideIndex];
                    }
                    if (curPage == null && SlidesCount == 0)
                    {
                        AddPage(-1);
                        string st = new StackTrace().ToString();
                        log.Debug("CurPage 访问堆栈：" + st);
                        log.Error("curPage is null and add a page.");
                    }
                }
                return curPage;
            }
            set
            {
                UpdatePage(value);
            }
        }

        /// <summary>
        /// Reads the field directly, so unlike CurPage it never triggers the lookup or AddPage.
        /// </summary>
        public bool IsCurPageIsNull
        {
            get
            {
                return curPage == null;
            }
        }
        /// <summary>
        /// 画笔类型
        /// </summary>
        public InkType InkType
        {
            get
            {
                return penType;
            }
            set
            {
                // Acts only on a real change. UpdateMenuSwitchPath runs before penType is
                // overwritten so it sees old and new values, then OnInkTypeChange gets the new
                // one.
                if (penType != value)
                {
                    UpdateMenuSwitchPath(penType, value);
                    penType = value;
                    OnInkTypeChange(penType);
                }

            }
        }

        /// <summary>
        /// Maps an InkType onto the ToolType menu state. Text is treated as pointer. Any value
        /// outside the four cases leaves ToolType as it was.
        /// </summary>
        private void UpdateMenuSwitchPath(InkType field, InkType value)
        {
            if (field != value)
            {
                if (value == InkType.text)
                {
                    value = InkType.pointer;
                }
                switch (value)
                {
                    case InkType.pointer:
                        this.ToolType = ToolType.Pointer;
                        break;
                    case InkType.pen:
                        this.ToolType = ToolType.Pen;
                        break;
                    case InkType.eraser:
                        this.ToolType = ToolType.Eraser;
                        break;
                    case InkType.lasso:
                        this.ToolType = ToolType.Lasso;
                        break;
                }
            }
        }

        /// <summary>
        /// 文件
        /// </summary>
        public FileContent CurFile
        {
            get
            {
                return this.curFile;
            }
            set
            {
                // Switching files first resets SlideIndex to -1, then sets it to 0 only if the new
                // file has pages. A file with 0 pages leaves the index at -1, and assigning null
                // from no file changes nothing here.
                if (this.curFile != value)
                {
                    if (this.curFile != null)
                    {
                        this.SlideIndex = -1;
                    }
                    this.curFile = value;
                    if (this.curFile != null && this.curFile.PageCount > 0)
                    {
                        this.SlideIndex = 0;
                    }
                }
                // Runs even when the same file is assigned again, so re-assigning refreshes the
                // CurSlidePage notification and the cached SlidesCount.
                if (curFile != null)
                {
                    this.SetPropretyChanged(this, "CurSlidePage");
                    SlidesCount = curFile.SlidePages.Count;
                }
            }
        }
        /// <summary>
        /// 背景颜色
        /// </summary>
        public System.Windows.Media.Color BgColor
        {
            get { return bgColor; }
            set
            {
                if (bgColor != value)
                {
                    bgColor = value;
                    // Deep colour mode is true only when the colour's ARGB text equals that exact
                    // value. Any other colour, even a close one, turns it off.
                    IsDeepColorMode = value.ToString().Equals("#FF1B2920");
                    // With a page, the colour is stored on the page and the canvas copies the
                    // page's Background brush. Without one, a plain solid brush is built from the
                    // colour.
                    if (curPage != null)
                    {
                        curPage.BgColor = value;
                        Background = curPage.Background;
                    }
                    else
                    {
                        Background = new SolidColorBrush(bgColor);
                    }
                }
            }
        }

        public LassoTool CurrentLassoTool
        {
            get
            {
                return currentLassoTool;
            }
            set
            {
                currentLassoTool = value;
                SetPropretyChanged(this, "CurrentLassoTool");
            }
        }

        public PointerTool CurrentMultiSelect
        {
            get
            {
                return currentMultiSelect;
            }
            set
            {
                currentMultiSelect = value;
                SetPropretyChanged(this, "CurrentMultiSelect");
            }
        }

        public bool IsDeepColorMode
        {
            get { return isDeepColorMode; }
            set { isDeepColorMode = value; SetPropretyChanged(this, "IsDeepColorMode"); }
        }

        private bool CanRomeInPC
        {
            get
            {
                // Desktop roaming is allowed only when this is the whiteboard with no touches over
                // it. Both mouse buttons must be released, and the tool must be pointer, pen or
                // eraser, or lasso while its recognition panel is not visible.
                if (IsWhiteBoard && TouchesOver.Count() < 1 && (IsPointer || IsPen || (IsLasso && CurrentLassoTool.RecognitionVisibility != Visibility.Visible) || IsEraser) && Mouse.LeftButton == MouseButtonState.Released
                   && Mouse.RightButton == MouseButtonState.Released)
                {
                    return true;
                }
                return false;

            }
            set => canRomeInPC = value;
        }

        public string MathCode { get; set; }

        public event Action<SlidePage, IAtom> AtomAdded;

        public event PropertyChangedEventHandler PropertyChanged;

        public PoemPreview PoemPreview
        {
            get
            {
                return GetCurrentPoemPreview();
            }
        }

        public MathInsertWindow MathInsertWindow
        {
            get
            {
                return GetCurrentMathInsertWindow();
            }
        }
        /// <summary>
        /// Awaits the code from the NetPad interface, then assigns MathCode on a thread-pool
        /// thread. A null result leaves MathCode unchanged.
        /// </summary>
        private async void GetCode()
        {
            string mcode = await RG.WPF.Math.Controls.Tool.NetPadWebInterfaces.Main.GetCode();
            await Task.Run(() =>
            {
                if (mcode == null)
                {
                    return;
                }
                MathCode = mcode.ToString();
            });
        }

        public ChromiumWebBrowser ChromiumWebBrowser
        {
            get
            {
                return chromiumWebBrowser;
            }

            set
            {
                chromiumWebBrowser = value;
            }
        }

        public bool IsCurentUpdate
        {
            private get
            {
                return isCurentUpdate;
            }

            set
            {
                isCurentUpdate = value;
            }
        }

        public bool InInserting { get; private set; }
        #endregion

        #region 漫游
        public bool CanRoaming
        {
            // The checks run in order. The stored flag can veto everything, and the desktop
            // conditions of CanRomeInPC then allow roaming outright. Otherwise pointer or
            // multi-pen is required, and a kept lasso or a lasso atom in the multi-select blocks
            // it.
            get
            {
                if (canRoaming == false)
                {
                    return false;
                }
                if (CanRomeInPC)
                {
                    return true;
                }
                if (!IsPointer && !IsMultiPen)
                {
                    return false;
                }
                if (CurrentLassoTool.IsKeep)
                {
                    return false;
                }
                if (CurrentMultiSelect.IsLassoAtom)
                {
                    return false;
                }
                return true;
            }
            set
            {
                // Only a real change is logged and switches roaming on through InitRoaming or off
                // through UnitRoaming, so assigning the same value twice does nothing.
                if (canRoaming != value)
                {
                    log.Debug("CanRoaming:value = " + value);
                    canRoaming = value;
                    if (canRoaming)
                    {
                        InitRoaming();
                    }
                    else
                    {
                        UnitRoaming();
                    }
                }
            }
        }

        #endregion

        #endregion

        #region Protect Functions

        #region public
        public void RaiseAtomAdded(SlidePage page, IAtom atom)
        {
            if (AtomAdded != null)
            {
                AtomAdded(page, atom);
            }
        }

        /// <summary>
        /// Goes through the CurPage getter, so on a file with no slides this call can add a page
        /// before rendering.
        /// </summary>
        public void UpdateCanvas(bool force = false)
        {
            if (CurPage != null)
            {
                CurPage.Render(force);
            }
        }

        /// <summary>
        /// 对一个Atom进行操作，会自动给CurFile添加到SlidePage的Page
        /// </summary>
        /// <param name="atom">操作对象</param>
        /// <param name="type">操作类型</param>
        /// <param name="param">附带参数</param>
        /// <param name="isInnerOperation">是内部操作，不需要消息出去</param>
        public void OperaAtomOrAtoms(IAtom atom, ActionType type = ActionType.update, object param = null, bool isInnerOperation = false)
        {
            // Dispatch by runtime type. MultiAtoms is unwrapped to its MultiAtom list and an
            // AtomCollection is passed as it is. Only a plain atom keeps param and
            // isInnerOperation. Any exception is logged and not rethrown.
            try
            {
                if (atom == null)
                {
                    log.Error("OpearAtom atom is null");
                    return;
                }
                if (atom is MultiAtoms muAtoms)
                {
                    OperaAtoms(muAtoms.MultiAtom, type);
                    return;
                }

                if (atom is AtomCollection atoms)
                {
                    OperaAtoms(atoms, type);
                    return;
                }
                OperaAtom(atom, type, param, isInnerOperation);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        public void OperaAtoms(IEnumerable<IAtom> atoms, ActionType type = ActionType.update)
        {
            if (atoms == null)
            {
                log.Error("OperaAtoms atoms is null");
                return;
            }
            // Count() enumerates the sequence once just to reject an empty input before any undo
            // or event work starts.
            if (atoms.Count() == 0)
            {
                log.Error("OperaAtoms atoms.Count = 0");
                return;
            }
            // The before-state of the whole group is the snapshot stored earlier in curAtomClone.
            // If that snapshot is not an AtomCollection, the batch is dropped without undo or
            // events.
            AtomCollection curAtoms = curAtomClone as AtomCollection;
            if (curAtoms == null)
            {
                log.Error("OperaAtoms curAtomClone is not AtomCollection");
                return;
            }
            // insert keeps the ADDED type. Any type not listed, batch included, is rejected before
            // anything is changed.
            long msgType = EventBusConst.EVENT_VALUE_ID_SHAPE_ADDED;
            switch (type)
            {
                case ActionType.delete:
                    msgType = EventBusConst.EVENT_VALUE_ID_SHAPE_DELETED;
                    break;
                case ActionType.insert:
                    break;
                case ActionType.update:
                    msgType = EventBusConst.EVENT_VALUE_ID_SHAPE_CHANGED;
                    break;
                case ActionType.move:
                    msgType = EventBusConst.EVENT_VALUE_ID_SHAPE_MOVED;
                    break;
                default:
                    log.Error(string.Format("OperaAtoms Could Support the Type: {0}", type));
                    return;
            }
            UndoRedoList undoRedos = new UndoRedoList { EActionType = ActionType.batch };
            ShapesEventData shapeEvents = new ShapesEventData(this)
            {
                PageId = CurPage.Id
            };
            // An atom is skipped when it is null, a line that follows another shape, or has an Id
            // not found in the snapshot. Only matched atoms get an undo step, an event and a
            // comment update.
            foreach (IAtom atom in atoms)
            {
                if (atom == null)
                {
                    log.Error("OperaAtoms has NULL atom");
                    continue;
                }
                if (AtomHelper.IsFollowedLineShape(atom.Shape as LineShape, this)) continue;
                UndoRedoObject newUro = CreateUndoObject(atom, type, false);
                IAtom lastAtom = curAtoms.FirstOrDefault(a => a.Id == atom.Id);
                if (lastAtom == null)
                {
                    log.Error(string.Format("lastAtom 找不到记录的Atom {0}", atom));
                    continue;
                }
                // The before side reuses the snapshot element, while the after side is a fresh
                // clone. Later edits to the live atom then do not alter the recorded states.
                newUro.OUndoRedoData.OBeforeObject = lastAtom;
                newUro.OUndoRedoData.OAfterObject = atom.Clone();
                undoRedos.Add(newUro);
                // pushUndoList is false, so CloudOpera does not push a per-atom undo step; the
                // batch entry below holds them. Each event lands in shapeEvents instead of being
                // fired alone.
                UpdateAtoms(ref shapeEvents, atom, type, null, false, false);
                UpdateComments(atom, msgType);
            }
            // The batch is pushed only when at least one atom matched. The event below is still
            // fired, even if it carries no shapes.
            if (undoRedos.Count > 0)
            {
                PushNewUro2UndoList(undoRedos);
            }
            EventBus.GetInstance().AsycTriggerId(shapeEvents);
        }

        public void OperaAtom(IAtom atom, ActionType type = ActionType.update, object param = null, bool isInnerOperation = false)
        {
            try
            {
                if (atom == null)
                {
                    log.Error("OpearAtom atom is null");
                    return;
                }
                Console.WriteLine("OperaAtom:" + atom.Id);
                // UpdateAtom returns -1 when CloudOpera gives a negative index or an exception
                // occurs. Any other value is the message type that UpdateComments receives.
                long r = UpdateAtom(atom, type, param, isInnerOperation);
                if (r == -1)
                {
                    return;
                }
                UpdateComments(atom, r, param);
            }
            catch (Exception ex)
            {
                log.Error("OpearAtom", ex);
            }
        }

        /// <summary>
        /// 更新(添加，删除，移动)Atom
        /// </summary>
        /// <param name="atom"></param>
        /// <param name="type"></param>
        /// <param name="param"></param>
        /// <param name="isInnerOperation"></param>
        /// <param name="pushUndoList">是否默认加入到操作链表中</param>
        /// <returns></returns>
        public long UpdateAtom(IAtom atom, ActionType type = ActionType.update, object param = null, bool isInnerOperation = false, bool pushUndoList = true)
        {
            // ADDED is the default, so insert and any type without a case below are reported as
            // additions.
            long msgType = EventBusConst.EVENT_VALUE_ID_SHAPE_ADDED;
            try
            {
                int shapeIndex = CloudOpera(atom, type, param, isInnerOperation, pushUndoList);
                // A negative index from CloudOpera stops here, before curAtomClone is replaced or
                // any event is fired.
                if (shapeIndex < 0)
                {
                    return -1;
                }
                switch (type)
                {
                    case ActionType.delete:
                        msgType = EventBusConst.EVENT_VALUE_ID_SHAPE_DELETED;
                        // Deleting a poetry card also sets its small card's PlayStatus to the
                        // pause label.
                        PoetryCard poetry = atom as PoetryCard;
                        if (poetry != null)
                        {
                            (poetry).PoetrySmallCardControl.PlayStatus = "暂停";
                        }
                        break;
                    case ActionType.update:
                        msgType = EventBusConst.EVENT_VALUE_ID_SHAPE_CHANGED;
                        break;
                    case ActionType.move:
                        msgType = EventBusConst.EVENT_VALUE_ID_SHAPE_MOVED;
                        break;
                }
                //记录当前图形的拷贝
                curAtomClone = atom.Clone();
                ShapeEventData shapeEvent;
                EventCore.EventBus eventBus = EventCore.EventBus.GetInstance();
                shapeEvent = new ShapeEventData(msgType, atom, this, null)
                {
                    ShapeIndex = shapeIndex,
                    PageId = CurPage.Id
                };
                // Pending upload files of a class tool are copied into the event and then cleared,
                // so the same entries are not attached to a later event.
                if (atom is ClassToolBase classMagic && classMagic.UpFiles != null)
                {
                    foreach (var item in classMagic.UpFiles)
                    {
                        shapeEvent.UpFiles.Add(item.Key, item.Value);
                    }
                    classMagic.UpFiles.Clear();
                }
                eventBus.AsycTriggerId(shapeEvent);
            }
            catch (Exception ex)
            {
                log.Error("OpearAtom", ex);
                return -1;
            }
            return msgType;
        }

        /// <summary>
        /// Lets a caller take the before snapshot ahead of an edit. A null atom leaves the previous
        /// snapshot in place.
        /// </summary>
        public void UpdateCurAtomClone(IBaseAtom atom)
        {
            if (atom!=null)
            {
                curAtomClone = atom.Clone();
            }
        }

        /// <summary>
        /// Same steps as UpdateAtom without the poetry-card handling. The event is appended to the
        /// caller's ShapesEventData rather than fired, so the caller decides when the combined
        /// event goes out.
        /// </summary>
        public long UpdateAtoms(ref ShapesEventData shapes, IAtom atom, ActionType type = ActionType.update, object param = null, bool isInnerOperation = false, bool pushUndoList = true)
        {
            long msgType = EventBusConst.EVENT_VALUE_ID_SHAPE_ADDED;
            try
            {
                int shapeIndex = CloudOpera(atom, type, param, isInnerOperation, pushUndoList);
                if (shapeIndex < 0)
                {
                    return -1;
                }
                switch (type)
                {
                    case ActionType.delete:
                        msgType = EventBusConst.EVENT_VALUE_ID_SHAPE_DELETED;
                        break;
                    case ActionType.update:
                        msgType = EventBusConst.EVENT_VALUE_ID_SHAPE_CHANGED;
                        break;
                    case ActionType.move:
                        msgType = EventBusConst.EVENT_VALUE_ID_SHAPE_MOVED;
                        break;
                }
                //记录当前图形的拷贝
                curAtomClone = atom.Clone();
                ShapeEventData shapeEvent;
                shapeEvent = new ShapeEventData(msgType, atom, this, null)
                {
                    ShapeIndex = shapeIndex,
                    PageId = CurPage.Id
                };
                if (atom is ClassToolBase classMagic && classMagic.UpFiles != null)
                {
                    foreach (var item in classMagic.UpFiles)
                    {
                        shapeEvent.UpFiles.Add(item.Key, item.Value);
                    }
                    classMagic.UpFiles.Clear();
                }
                shapes.Add(shapeEvent);
            }
            catch (Exception ex)
            {
                log.Error("OpearAtoms", ex);
                return -1;
            }
            return msgType;
        }
        #endregion

        #endregion
    }
}
