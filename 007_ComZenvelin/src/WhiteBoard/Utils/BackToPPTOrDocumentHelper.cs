/*
 * Tracks window handles of slide shows or documents that were playing when the annotation
 * whiteboard opened, so the board can offer a way back to one of them. JSON messages arrive
 * through BackToPPT_Operate. DealMsg adds or removes handles in backToPPT_SlideShowPPTs, each
 * tagged with a back type. UpdateBackToPPTList prunes dead or hidden windows and picks the current
 * target; that property's setter pushes the back type to AdjustControlTextAction on the UI
 * dispatcher. A repeating timer reruns the pruning until the list is empty, and BackToPPT_OpenPPT
 * sends the chosen handle and back type over the named pipe.
 */
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.Utils;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;

namespace Com.Zenvelin.WhiteBoard.Utils
{
    /// <summary>
    /// 用于处理返回PPT或者演示文稿播放状态的帮助类
    /// </summary>
    public class BackToPPTOrDocumentHelper
    {
        /// <summary>
        /// Back-type tags stored with each handle; "PPT" is the default when a message has no
        /// BackType, and "Document" entries are also removed once their window is hidden.
        /// </summary>
        public const string BackToPPTMsg = "PPT";
        public const string BackToDocumentMsg = "Document";
        /// <summary>
        /// 调用BackToPPTOrDocumentHelper类的OwnerCanvas
        /// </summary>
        public WhiteBoardCanvas OwnerCanvas;

        #region 处理退出批注白板返回PPT相关代码
        /// <summary>
        /// Window handle to back type, holding every playing window still eligible as a return
        /// target. It is only changed inside Dispatcher.Invoke calls or the UI-thread timer body.
        /// </summary>
        private Dictionary<IntPtr, string> backToPPT_SlideShowPPTs = new Dictionary<IntPtr, string>();
        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The chosen return target. IntPtr.Zero with an empty string means none, and
        /// BackToPPT_OpenPPT then does nothing.
        /// </summary>
        private KeyValuePair<IntPtr, string> backToPPT_IsOpenWhiteBoard = new KeyValuePair<IntPtr, string>(IntPtr.Zero, string.Empty);

        /// <summary>
        /// Every assignment, even of an unchanged value, calls AdjustControlTextAction
        /// synchronously on the UI thread, so that action must be set before the first update.
        /// </summary>
        KeyValuePair<IntPtr, string> BackToPPT_IsOpenWhiteBoard
        {
            get { return backToPPT_IsOpenWhiteBoard; }
            set
            {
                backToPPT_IsOpenWhiteBoard = value;
                //使用Invoke的原因就是因为此属性是被背景线程使用到，使用了背景线程，后续修改此属性的控制显示变化时需要使用UI线程，
                //否则后续修改控制的属性会抛出异常，若保证属性能更新显示，故操作UI控制时应考虑使用UI线程的问题
                Application.Current.Dispatcher.Invoke(() =>
                {
                    AdjustControlTextAction(backToPPT_IsOpenWhiteBoard.Value);
                });
            }
        }


        private System.Timers.Timer backToPPT_Timer;
        /// <summary>
        /// Messages are ignored when the canvas is itself a PPT, document or timer board, or when
        /// the message is null or empty. Otherwise parsing and timer setup run on the UI thread. A
        /// JSON or number-format error is logged here, and StartCheckTimer is then skipped for that
        /// message.
        /// </summary>
        public void BackToPPT_Operate(string msgParams)
        {
            if (OwnerCanvas == null)
            {
                log.Info("BackToPPT_Operate OwnerCanvas Is Null Return");
                return;
            }
            //批注白板是演示文稿则不处理
            //批注白板是PPT则不处理
            //批注白板是计时器则不处理
            log.Info($"BackToPPT_Operate: IsPPT:{OwnerCanvas.IsPPT}, IsDocument:{OwnerCanvas.IsDocument}, IsAltimeter:{OwnerCanvas.IsAltimeter}, msgParams:{(msgParams == null ? "null" : msgParams)}");
            if (OwnerCanvas.IsPPT || OwnerCanvas.IsDocument || OwnerCanvas.IsAltimeter || string.IsNullOrEmpty(msgParams))
            {
                log.Info("BackToPPT_Operate Retrun");
                return;
            }
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    DealMsg(msgParams);
                    StartCheckTimer(msgParams);
                });
            }
            catch (Exception ex)
            {
                log.Error("BackToPPT_Operate Error: " + ex.GetBaseException());
            }
        }

        /// <summary>
        /// Returns true only when a target exists, the canvas is not a PPT, document or timer
        /// board, and the pipe message was built and sent without throwing. Because of
        /// short-circuit evaluation, OwnerCanvas is not touched when there is no target.
        /// </summary>
        public bool BackToPPT_OpenPPT()
        {
            //批注白板是演示文稿则不处理
            //批注白板是PPT则不处理
            //批注白板是计时器则不处理
            if (string.IsNullOrEmpty(BackToPPT_IsOpenWhiteBoard.Value) || OwnerCanvas.IsPPT || OwnerCanvas.IsDocument || OwnerCanvas.IsAltimeter)
            {
                return false;
            }
            try
            {
                log.Info("BtnClose_Click : BackToPPT_OpenPPT");
                // The payload carries the message type, the target handle as an int and its back
                // type.
                var json = JsonConvert.SerializeObject(new Dictionary<string, object> {
                   { "type", PipeMsgType.DLPNotifyPPTShareStatus },
                   { "WhiteBoardBackToPPT", BackToPPT_IsOpenWhiteBoard.Key.ToInt32() },
                   { "BackType", BackToPPT_IsOpenWhiteBoard.Value }
                });
                PipeInterfaces.Instances().SendMsg(json, null);
                return true;
            }
            catch (Exception ex)
            {
                log.Error("BackToPPT_OpenPPT Error:" + ex.GetBaseException());
                return false;
            }
        }

        /// <summary>
        /// A single message may carry several keys. They are handled in a fixed order:
        /// OpenWhiteBoard, WhiteBoardShowed, SlideShowBegin, SlideShowEnd, AllSlideShowEnd. The
        /// list is refreshed after each one.
        /// </summary>
        private void DealMsg(string msgParams)
        {
            var msgObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            // BackType applies to every handle added by this message; when it is absent or null,
            // handles are tagged "PPT".
            var backTypeStr = BackToPPTMsg;
            if (msgObj.ContainsKey("BackType") && msgObj["BackType"] != null)
            {
                backTypeStr = msgObj["BackType"].ToString();
            }
            log.Info($"BackToPPT_Operate BackType: {backTypeStr}");
            //打开批注播放界面后
            if (msgObj.ContainsKey("OpenWhiteBoard") && msgObj["OpenWhiteBoard"] != null)
            {
                log.Info($"BackToPPT_Operate OpenWhiteBoard BackType: {backTypeStr}");
                // The value is a ';'-separated list of integer handles, such as "1234;5678". An
                // empty or non-numeric item makes Convert.ToInt32 throw, which stops processing of
                // the rest of the message.
                var sfids = msgObj["OpenWhiteBoard"].ToString().Split(';');
                foreach (var item in sfids)
                {
                    var id = new IntPtr(Convert.ToInt32(item));
                    // A handle already tracked keeps its first back type; duplicates are ignored.
                    if (!backToPPT_SlideShowPPTs.ContainsKey(id))
                    {
                        backToPPT_SlideShowPPTs.Add(id, backTypeStr);
                    }
                }
                UpdateBackToPPTList();
            }
            //显示批注播放界面后
            if (msgObj.ContainsKey("WhiteBoardShowed") && msgObj["WhiteBoardShowed"] != null)
            {
                log.Info($"BackToPPT_Operate WhiteBoardShowed BackType: {backTypeStr}");
                var sfids = msgObj["WhiteBoardShowed"].ToString().Split(';');
                foreach (var item in sfids)
                {
                    var id = new IntPtr(Convert.ToInt32(item));
                    if (!backToPPT_SlideShowPPTs.ContainsKey(id))
                    {
                        backToPPT_SlideShowPPTs.Add(id, backTypeStr);
                    }
                }
                UpdateBackToPPTList();
            }
            //打开演示文稿播放时
            if (msgObj.ContainsKey("SlideShowBegin") && msgObj["SlideShowBegin"] != null)
            {
                log.Info($"BackToPPT_Operate SlideShowBegin BackType: {backTypeStr}");
                var sfid = new IntPtr(Convert.ToInt32(msgObj["SlideShowBegin"]));
                if (!backToPPT_SlideShowPPTs.ContainsKey(sfid))
                {
                    backToPPT_SlideShowPPTs.Add(sfid, backTypeStr);
                }
                UpdateBackToPPTList();
            }
            //退回PPT模式播放时
            if (msgObj.ContainsKey("SlideShowEnd") && msgObj["SlideShowEnd"] != null)
            {
                log.Info($"BackToPPT_Operate SlideShowEnd BackType: {backTypeStr}");
                var sfid = new IntPtr(Convert.ToInt32(msgObj["SlideShowEnd"]));
                // Removal of a handle that is not tracked is a no-op.
                if (backToPPT_SlideShowPPTs.ContainsKey(sfid))
                {
                    backToPPT_SlideShowPPTs.Remove(sfid);
                }
                UpdateBackToPPTList();
            }
            //关闭所有播放模式时
            if (msgObj.ContainsKey("AllSlideShowEnd"))
            {
                log.Info($"BackToPPT_Operate AllSlideShowEnd BackType: {backTypeStr}");
                // ToList takes a copy so entries can be removed while iterating.
                foreach (var item in backToPPT_SlideShowPPTs.Where(p => p.Value == backTypeStr).ToList())
                {
                    if (backToPPT_SlideShowPPTs.ContainsKey(item.Key))
                    {
                        backToPPT_SlideShowPPTs.Remove(item.Key);
                    }
                }
                UpdateBackToPPTList();
            }
        }
        private void StartCheckTimer(string msgParams)
        {
            var msgObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            //处理计时器
            if (backToPPT_SlideShowPPTs.Count() > 0 && !msgObj.ContainsKey("WhiteBoardBackToPPT"))
            {
                if (backToPPT_Timer != null)
                {
                    backToPPT_Timer.Stop();
                    backToPPT_Timer.Close();
                    backToPPT_Timer.Dispose();
                    backToPPT_Timer = null;
                }
                // The callback disables the timer while it runs and re-enables it in finally, so
                // ticks do not overlap. Once the list is empty it clears the target and disposes
                // the timer, and the null check in finally then leaves it off.
                backToPPT_Timer = BasicUtil.SetTimers(() =>
                {
                    if (backToPPT_Timer != null)
                    {
                        backToPPT_Timer.Enabled = false;
                    }
                    try
                    {
                        // The timer may have been disposed on the UI thread between the tick
                        // starting and this check.
                        if (backToPPT_Timer == null)
                        {
                            return;
                        }
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                        UpdateBackToPPTList();
                        if (backToPPT_SlideShowPPTs.Count() <= 0)
                        {
                            BackToPPT_IsOpenWhiteBoard = new KeyValuePair<IntPtr, string>(IntPtr.Zero, string.Empty);
                            backToPPT_SlideShowPPTs.Clear();
                            if (backToPPT_Timer != null)
                            {
                                backToPPT_Timer.Stop();
                                backToPPT_Timer.Close();
                                backToPPT_Timer.Dispose();
                                backToPPT_Timer = null;
                            }
                        }
                        });
                        return;
                    }
                    catch (Exception ex)
                    {
                        log.Error("BackToPPT_Operate BackToPPTTimer Error: " + ex.GetBaseException());
                    }
                    finally
                    {
                        if (backToPPT_Timer != null)
                        {
                            backToPPT_Timer.Enabled = true;
                        }
                    }
                }, 1500);
            }
        }

        /// <summary>
        /// First drops handles whose window no longer exists, and "Document" handles whose window
        /// is not visible. Then it chooses the target, which is cleared when nothing is left.
        /// </summary>
        private void UpdateBackToPPTList()
        {
            foreach (var item in backToPPT_SlideShowPPTs.ToList())
            {
                //删除不存在的窗口
                if (BasicUtil.CheckWindowExists(item.Key) == false)
                {
                    backToPPT_SlideShowPPTs.Remove(item.Key);
                    continue;
                }
                //退回演示文稿模式但是不需要退出PPT时
                if (item.Value == BackToDocumentMsg)
                {
                    //演示文稿进入非播放状态时，同时PPT也处于非播放状态时，满足条件
                    if (NativeMethods.IsWindowVisible(item.Key.ToInt32()) == false)
                    {
                        backToPPT_SlideShowPPTs.Remove(item.Key);
                        continue;
                    }
                }
            }
            if (backToPPT_SlideShowPPTs.Count() > 0)
            {
                // EnumWindows walks the top-level windows. The first one that is tracked becomes
                // the target, and returning false stops the walk there.
                NativeMethods.EnumWindows(new NativeMethods.WNDENUMPROC((hwnd, lparam) =>
                {
                    if (backToPPT_SlideShowPPTs.ContainsKey(hwnd))
                    {
                        BackToPPT_IsOpenWhiteBoard = new KeyValuePair<IntPtr, string>(hwnd, backToPPT_SlideShowPPTs[hwnd]);
                        return false;
                    }
                    return true;
                }), 0);
            }
            else
            {
                BackToPPT_IsOpenWhiteBoard = new KeyValuePair<IntPtr, string>(IntPtr.Zero, string.Empty);
            }
        }
        #endregion
        /// <summary>
        /// 需要调用的外部程序修改控件的类，此变量的赋值会在BackToPPT_IsOpenWhiteBoard，类私有字段和BackToPPTOrDocumentHelper类中设置调用，只近在字段设置时进行调用，使用了Action代表没有返回
        /// </summary>
        public Action<string> AdjustControlTextAction;
    }
}
