/*
 * Tracks the windows and controls that carve holes out of the turbo inking region, and sends
 * region messages through GlobalProperty. Canvases are registered by Init or
 * WhiteboardChangeWinState. Change notices come from the event bus subscription made on the first
 * Init, or directly from WhiteboardChangeWinState, and both reach UnturboWinChangedHandle. That
 * handler refreshes the cached TurboWinInfo in UpdateListData, sets its active and visible flags
 * for the change type, and calls SendTurboRegion. SendTurboRegion either sends one region for a
 * chemist window, or picks a canvas and gives its ink controls the pen bounds clipped by the
 * cached unturbo rectangles.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Internal;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.MsgModel;
using RG.WPF.Chemist;
using RG.WPF.Toolkit.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace Com.Zenvelin.WhiteBoard.Utils
{
    internal class TurboRegionChangeHelper
    {
        private static TurboRegionChangeHelper instance;

        /// <summary>
        /// Registered canvases, keyed by the canvas's GetHashCode; the handler does nothing while
        /// this is empty.
        /// </summary>
        private Dictionary<int, WhiteBoardCanvas> whiteboardCanvass = new Dictionary<int, WhiteBoardCanvas>();

        /// <summary>
        /// Native window handles of the registered canvases, same keys as whiteboardCanvass; used
        /// by the EnumWindows fallback in GetOperateWhiteBoardCanvas.
        /// </summary>
        private Dictionary<int, IntPtr> whiteboardCanvasHandles = new Dictionary<int, IntPtr>();

        /// <summary>
        /// Cached state of every object that reported a change, keyed by the changed object's
        /// GetHashCode; entries are dropped on Hidden, or on DeActive when not visible.
        /// </summary>
        private Dictionary<int, TurboWinInfo> unTurboRegions = new Dictionary<int, TurboWinInfo>();

        /// <summary>
        /// The last WhiteBoardCanvas or ChemistWindow that reported a change other than DeActive or
        /// Hidden; a switch to a different object is what lets the Active branch send.
        /// </summary>
        private object whiteboardOrChemist;

        /// <summary>
        /// Gates the chemist-specific path: Active sends for a ChemistWindow only while this is
        /// true, and SendTurboRegion uses the single-region message only while it is true.
        /// </summary>
        private bool isChemistTurbo = true;

        /// <summary>
        /// Makes sure the event bus handler is registered once, however many canvases call Init.
        /// </summary>
        private bool isFirstInit = true;

        /// <summary>
        /// Lazily creates the one shared instance on first access, so every canvas feeds the same
        /// dictionaries.
        /// </summary>
        internal static TurboRegionChangeHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TurboRegionChangeHelper();
                }
                return instance;
            }
        }

        public void Init(WhiteBoardCanvas canvas)
        {
            AddWhiteboardList(canvas);

            if (isFirstInit)
            {
                isFirstInit = false;
                EventCore.EventBus.GetInstance().Register<UnturboWinChangeEventData>(new EventCore.BusEventHanlder(UnturboWinChangedHandle));
            }
        }

        /// <summary>
        /// Handles a canvas's own state change synchronously, without the event bus, wrapping it in
        /// the same event data type the bus would deliver.
        /// </summary>
        public void WhiteboardChangeWinState(WhiteBoardCanvas canvas, ChangeType type)
        {
            AddWhiteboardList(canvas);
            UnturboWinChangeEventData data = new UnturboWinChangeEventData(canvas, type);
            UnturboWinChangedHandle(canvas, data);
        }

        /// <summary>
        /// Does nothing unless at least one canvas is registered and none has SplitviewTurboSupport
        /// collapsed. Any exception is logged and swallowed, so one bad notice leaves the cached
        /// state as far as it got.
        /// </summary>
        private void UnturboWinChangedHandle(object sender, EventCore.IEventData eventData)
        {
            try
            {
                if ((whiteboardCanvass.Count() <= 0) || whiteboardCanvass.Any(p => p.Value.SplitviewTurboSupport == Visibility.Collapsed))
                {
                    LogUtil.Log.Debug("SplitviewTurboSupport == Visibility.Collapsed");
                    return;
                }
                UnturboWinChangeEventData data = eventData as UnturboWinChangeEventData;
                if (data == null)
                {
                    LogUtil.Log.Debug("Data is null");
                    return;
                }
                UpdateListData(data, out int hashCode, out bool isNewWin, out bool isTruboRegionChange);
                LogUtil.Log.Debug($"data.WinChangeType:{data.WinChangeType},data.ChangeObj:{data.ChangeObj},HashCode:{hashCode}");

                // UpdateListData has just added the entry if it was missing, so this lookup cannot
                // miss.
                TurboWinInfo turboInfo = unTurboRegions[hashCode];
                switch (data.WinChangeType)
                {
                    case ChangeType.Active:
                        {
                            // Clearing every other flag first keeps at most one entry active
                            // within this class, which SendTurboRegion's SingleOrDefault lookup
                            // depends on.
                            foreach (var item in unTurboRegions.Values.Where(p => p.IsWinActive))
                            {
                                item.IsWinActive = false;
                            }
                            turboInfo.IsWinActive = true;
                            // Sends only when the active object is a different whiteboard or
                            // chemist than last time and is visible; a repeat Active from the same
                            // object sends nothing.
                            if (isTruboRegionChange && turboInfo.IsWinActive && turboInfo.IsVisiable)
                            {
                                if (whiteboardOrChemist is ChemistWindow)
                                {
                                    if (isChemistTurbo == true)
                                    {
                                        SendTurboRegion(turboInfo, isNewWin, true, true);
                                    }
                                }
                                else
                                {
                                    SendTurboRegion(turboInfo, isNewWin, true, true);
                                }
                            }
                            break;
                        }
                    case ChangeType.DeActive:
                        {
                            turboInfo.IsWinActive = false;
                            // A hidden entry that loses focus is no longer needed; a visible one
                            // stays so its rectangles still clip the pen bound.
                            if (!turboInfo.IsVisiable)
                            {
                                unTurboRegions.Remove(hashCode);
                            }
                            break;
                        }
                    case ChangeType.Visable:
                        {
                            turboInfo.IsVisiable = true;
                            SendTurboRegion(turboInfo, isNewWin, null, true);
                            break;
                        }
                    case ChangeType.Hidden:
                        {
                            turboInfo.IsVisiable = false;
                            // The entry is removed before sending, and activeItem is passed as
                            // null, so SendTurboRegion looks up whichever remaining entry is
                            // active and the hidden object's rectangles no longer count.
                            unTurboRegions.Remove(hashCode);
                            SendTurboRegion(null, isNewWin, null, true);
                            break;
                        }
                    case ChangeType.ClickUp:
                        {
                            // needSend is left false here, so CanSendUpdateRegionMsg sends only if
                            // a region actually changed.
                            SendTurboRegion(turboInfo, isNewWin);
                            break;
                        }
                    case ChangeType.TraceChange:
                    case ChangeType.SizeChange:
                    case ChangeType.VisibilityChange: //控件可视性变化，更新 
                    case ChangeType.LoadSelectimg:
                        SendTurboRegion(turboInfo, isNewWin, null, true);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
            }
        }

        /// <summary>
        /// 发送挖孔消息
        /// </summary>
        /// <param name="activeItem"></param>
        /// <param name="isNewTurboRegion"></param>
        /// <param name="isActive"></param>
        /// <param name="needSend"></param>
        private void SendTurboRegion(TurboWinInfo activeItem = null, bool isNewTurboRegion = true, bool? isActive = null, bool needSend = false)
        {
            // With no item given, the single active entry is used; SingleOrDefault gives null when
            // none is active.
            if (activeItem == null)
            {
                activeItem = unTurboRegions.Values.Where(p => p.IsWinActive).SingleOrDefault();
            }
            if (activeItem != null)
            {
                if (!CanSendUpdateRegionMsg(activeItem, isNewTurboRegion, isActive, needSend))
                {
                    return;
                }
                // A chemist window gets one rectangle from its TurboRegion, truncated to ints, and
                // returns before the whiteboard path runs.
                if (isChemistTurbo && activeItem.ChangeWin is ChemistWindow)
                {
                    GlobalProperty.Instance.SendSingleTurboRegion((int)activeItem.TurboRegion.Left, (int)activeItem.TurboRegion.Top,
                              (int)activeItem.TurboRegion.Right, (int)activeItem.TurboRegion.Bottom, 3);
                    GlobalProperty.Instance.SendUnTurboRegion(isNewTurboRegion, true, false, null);
                    return;
                }
            }
            else if (!needSend)
            {
                return;
            }
            WhiteBoardCanvas whiteBoardCanvas = GetOperateWhiteBoardCanvas(activeItem);
            if (whiteBoardCanvas != null)
            {
                List<Internal.InkControl> inkControls = new List<Internal.InkControl>();
                // In split view each pane's ink control is clipped by its own PenBound, so every
                // pane gets its own unturbo list.
                if (whiteBoardCanvas.IsSplitView)
                {
                    foreach (var item in whiteBoardCanvas.SplitViews.Values)
                    {
                        List<Rect> rects = UpdateRegion(whiteBoardCanvas, item.SplitInkControl.PenBound);
                        item.SplitInkControl.UnTurboRegion = rects;
                        SetMask(rects);
                        inkControls.Add(item.SplitInkControl);
                    }
                }
                else
                {
                    List<Rect> rects = UpdateRegion(whiteBoardCanvas, whiteBoardCanvas.inkControl.PenBound);
                    whiteBoardCanvas.inkControl.UnTurboRegion = rects;
                    SetMask(rects);
                    inkControls.Add(whiteBoardCanvas.inkControl);
                }
                // Both messages go out after all ink controls hold their new UnTurboRegion lists.
                GlobalProperty.Instance.SendTurboRegion(whiteBoardCanvas.IsSplitView);
                GlobalProperty.Instance.SendUnTurboRegion(isNewTurboRegion, false, !whiteBoardCanvas.IsSplitView, inkControls);
            }
            else
            {
                LogUtil.Log.Debug($"GetOperateWhiteBoardCanvas Is Null");
            }
        }

        /// <summary>
        /// Null canvases are ignored. The handle is stored only once the canvas has a window with a
        /// non-zero handle, so later calls try again for a canvas registered before its window
        /// existed.
        /// </summary>
        private void AddWhiteboardList(WhiteBoardCanvas canvas)
        {
            if (canvas == null)
            {
                return;
            }
            int hashCode = canvas.GetHashCode();
            if (!whiteboardCanvass.ContainsKey(hashCode))
            {
                whiteboardCanvass[hashCode] = canvas;
            }
            if (!whiteboardCanvasHandles.ContainsKey(hashCode))
            {
                Window window = Window.GetWindow(canvas);
                if (window != null)
                {
                    IntPtr handle = new WindowInteropHelper(window).Handle;
                    if (handle != IntPtr.Zero)
                    {
                        whiteboardCanvasHandles[hashCode] = handle;
                    }
                }
            }
        }

        /// <summary>
        /// 根据控件事件，更新缓存中存储的数据
        /// </summary>
        /// <param name="data"></param>
        private void UpdateListData(UnturboWinChangeEventData data, out int hashCode, out bool isNewWin, out bool isTruboRegionChange)
        {
            isNewWin = false;
            isTruboRegionChange = false;
            // The changed object must implement IUnTurbo; otherwise the casts below throw and the
            // handler logs the exception.
            hashCode = data.ChangeObj.GetHashCode();
            if (unTurboRegions == null)
            {
                unTurboRegions = new Dictionary<int, TurboWinInfo>();
            }
            if (!unTurboRegions.ContainsKey(hashCode))
            {
                unTurboRegions.Add(hashCode, new TurboWinInfo()
                {
                    ChangeWin = data.ChangeObj as UIElement,
                    HashCode = hashCode,
                    IsVisiable = false,
                    IsWinActive = false,
                    TurboRegion = (data.ChangeObj as IUnTurbo).TurboRegion,
                    UnTurboRect = (data.ChangeObj as IUnTurbo).UnTurboRegions
                });
            }
            else
            {
                // The current regions are kept as Last values before being overwritten, which is
                // what CanSendUpdateRegionMsg compares against.
                unTurboRegions[hashCode].LastUnTurboRect = unTurboRegions[hashCode].UnTurboRect;
                unTurboRegions[hashCode].LastTurboRegion = unTurboRegions[hashCode].TurboRegion;
                unTurboRegions[hashCode].UnTurboRect = (data.ChangeObj as IUnTurbo).UnTurboRegions;
                unTurboRegions[hashCode].TurboRegion = (data.ChangeObj as IUnTurbo).TurboRegion;
            }
            var item = unTurboRegions[hashCode];
            UIElement win = item.ChangeWin;
            // The visible flag always reflects the element's live IsVisible, overriding the false
            // set for a new entry.
            if (win != null) { item.IsVisiable = win.IsVisible; }
            // DeActive and Hidden never change whiteboardOrChemist, so losing focus or hiding does
            // not count as a switch of target.
            if (data.WinChangeType != ChangeType.DeActive && data.WinChangeType != ChangeType.Hidden)
            {
                if (item.ChangeWin is WhiteBoardCanvas || item.ChangeWin is ChemistWindow)
                {
                    if (whiteboardOrChemist != item.ChangeWin)
                    {
                        whiteboardOrChemist = item.ChangeWin;
                        isTruboRegionChange = true;
                    }
                }
            }
        }

        /// <summary>
        /// 发送消息前，更新挖孔区域
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="rect">笔锋位置</param>
        private List<Rect> UpdateRegion(WhiteBoardCanvas canvas, Rect rect)
        {
            List<Rect> rectList = new List<Rect>();
            Window window = canvas != null ? Window.GetWindow(canvas) : null;
            string windowName = window == null ? string.Empty : window.ToString();
            foreach (var item in unTurboRegions.Values)
            {
                if (canvas != null)
                {
                    WhiteBoardCanvas otherCanvas = (item.ChangeWin as WhiteBoardCanvas);
                    if (otherCanvas != null && otherCanvas != canvas)
                    {
                        LogUtil.Log.Debug($"不是正在操作的白板:{windowName}，继续循环");
                        continue;
                    }
                }
                if (window != null)
                {
                    Window otherWindow = item.ChangeWin as Window;
                    if (otherWindow != null && otherWindow.Owner != null && otherWindow.Owner != window)
                    {
                        LogUtil.Log.Debug($"该学科工具的父窗口不是正在操作的白板:{windowName}，继续循环");
                        continue;
                    }
                }
                if (item.UnTurboRect != null && item.UnTurboRect.Count > 0)
                {
                    foreach (var rt in item.UnTurboRect)
                    {
                        // For example, a pen bound at (0,0) sized 100x100 and a rectangle at
                        // (50,50) sized 100x100 give (50,50) sized 50x50. Disjoint rectangles give
                        // Rect.Empty, and rectangles that only share an edge give zero width or
                        // height, so both are dropped.
                        Rect r = Rect.Intersect(rect, rt);
                        if (!r.IsEmpty && r.Width != 0 && r.Height != 0)
                        {
                            rectList.Add(r);
                        }
                    }
                }
            }
            return rectList;
        }

        /// <summary>
        /// 获取需要操作控件的方法
        /// </summary>
        /// <param name="activeItem"></param>
        /// <returns></returns>
        private WhiteBoardCanvas GetOperateWhiteBoardCanvas(TurboWinInfo activeItem)
        {
            WhiteBoardCanvas canvas = activeItem == null ? null : activeItem.ChangeWin as WhiteBoardCanvas;
            if (canvas == null)
            {
                foreach (var canvasKV in whiteboardCanvass)
                {
                    if (Window.GetWindow(canvasKV.Value).IsActive) //白板激活
                    {
                        canvas = canvasKV.Value;
                        break;
                    }
                }
            }
            if (canvas == null)
            {
                Window win = activeItem == null ? null : activeItem.ChangeWin as Window;
                if ((win != null) && (win.Owner != null))
                {
                    List<WhiteBoardCanvas> lstChildWB = ControlsTool.GetChildObjects<WhiteBoardCanvas>(win.Owner);
                    if (lstChildWB.Any())
                    {
                        canvas = lstChildWB.First();
                    }
                }
            }
            if (canvas == null)
            {
                // EnumWindows visits top-level windows until the callback returns false; returning
                // false on the first match stops the walk.
                NativeMethods.EnumWindows(delegate (IntPtr hwnd, int lparam)
                {
                    if (NativeMethods.IsWindowVisible(hwnd.ToInt32()))
                    {
                        // When no stored handle matches, FirstOrDefault yields the default key 0,
                        // and the ContainsKey check decides whether it counts.
                        int hashCode = whiteboardCanvasHandles.Where(p => p.Value == hwnd).Select(p => p.Key).FirstOrDefault();
                        if (whiteboardCanvass.ContainsKey(hashCode))
                        {
                            canvas = whiteboardCanvass[hashCode];
                            return false;
                        }
                    }
                    return true;
                }, 0);
            }
            if (canvas == null)
            {
                // If no canvas is visible, LastOrDefault yields a default pair whose Value is
                // null, so the method returns null.
                canvas = whiteboardCanvass.Where(p => p.Value.IsVisible).LastOrDefault().Value;
            }
            return canvas;
        }

        /// <summary>
        /// 每次需要发消息前，调用次方法确认是否需要发送消息
        /// </summary>
        /// <param name="infoItem"></param>
        /// <param name="isNewWin"></param>
        /// <param name="isActive"></param>
        /// <param name="isNeedSend"></param>
        /// <returns>ture:发送消息;false:不发送消息</returns>
        private bool CanSendUpdateRegionMsg(TurboWinInfo infoItem, bool isNewWin, bool? isActive, bool isNeedSend = false)
        {
            if (infoItem.TurboRegion != Rect.Empty && Equals(isActive, true))
            {
                return true;
            }
            if (isNeedSend)
            {
                return true;
            }
            if (isNewWin)
            {
                return true;
            }
            if (!Equals(infoItem.LastTurboRegion, infoItem.TurboRegion))
            {
                return true;
            }
            foreach (var rt in infoItem.UnTurboRect)
            {
                if (!infoItem.LastUnTurboRect.Contains(rt))
                {
                    return true;
                }
            }
            return false;
        }

        private void SetMask(List<Rect> rects)
        {
        }
    }
}
