/*
 * Turns whiteboard page and shape events from the EventBus into page, shape and batch messages and
 * sends them out. Some go straight out through WebInterfaces.Main.OperaPage or MsgInterfaces, and
 * others go into a queue keyed by Id that a background thread drains. Instances builds the single
 * instance, and its Init registers the handlers, creates the queue and starts the sender thread;
 * UnInstances undoes this. Queued messages with attached files are sent only after their uploads
 * finish, and a failed upload puts the message back in the queue. On logout the pending messages
 * are saved to SQLite through BLLMqttMsg, and on login that user's stored messages are loaded back
 * into the queue.
 */
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MQTT.Msgs;
using Com.Zenvelin.MQTTInteraction.Model;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.SQLite;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.WhiteBoard;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using EventCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.Mate.WebInteraction;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Constant;
using log4net;
using Com.Zenvelin.Web.Model;
using MqttType = Com.Zenvelin.MQTTInteraction.Model.MqttType;

namespace Com.Zenvelin.Mate.Msgs
{
    /// <summary>
    /// Shared instance reached through Instances; NotifyObject supplies the RaisePropertyChanged
    /// calls that report IsSynchro.
    /// </summary>
    internal class MqttInterfaces : NotifyObject
    {
        /// <summary>
        /// Thread running WebThread, started in Init; its loop keeps going only while isInit is
        /// true.
        /// </summary>
        private Thread webThread;
        /// <summary>
        /// Guards webMsg and the matching GlobalConfig.MsgInterfaceDic entries, which the event
        /// handlers, the sender thread and the upload continuations all change.
        /// </summary>
        private readonly object webobj = new object();
        /// <summary>
        /// Messages waiting to be sent, keyed by Id, or by MessageId when reloaded from the
        /// database. Writing an existing key replaces the earlier message, so only the latest
        /// message per key is sent. Null until Init runs.
        /// </summary>
        private Dictionary<string, TextMsg> webMsg;
        /// <summary>
        /// True while any message is still queued; a change is raised when PoshFile queues a
        /// message and after each pass of WebThread.
        /// </summary>
        public bool IsSynchro
        {
            get { return webMsg.Count > 0; }
        }

        readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created on the first Instances call and set back to null by UnInstances.
        /// </summary>
        private static MqttInterfaces main;
        /// <summary>
        /// Stops Init and UnInit from running twice, and doubles as the run flag of WebThread's
        /// loop.
        /// </summary>
        private bool isInit;
        /// <summary>
        /// Set by the first clear-all-shapes event, so the delayed clearing of
        /// GlobalConfig.MqttTextMsgs is scheduled only once per instance.
        /// </summary>
        private bool hadDeleteMsgList;

        /// <summary>
        /// Gives EvlaTo the SQLite file in Constants.DatabaseFile before any database call is made
        /// through BLLMqttMsg.
        /// </summary>
        public MqttInterfaces()
        {

            EvlaTo.SetConnectionString(Constants.DatabaseFile, false);
        }


        /// <summary>
        /// Replaced on each clear-all-shapes event by the stored message JSON that contains the
        /// cleared page's id.
        /// </summary>
        private List<string> deleteMessagesList = new List<string>();
        /// <summary>
        /// The first call creates the instance and runs Init; later calls return the same instance
        /// until UnInstances clears it.
        /// </summary>
        public static MqttInterfaces Instances()
        {
            if (main == null)
            {
                main = new MqttInterfaces();
                main.Init();
            }
            return main;
        }
        private BLLMqttMsg bLLMqttMsg;
        /// <summary>
        /// Created on first use; SetUserHandler uses it to save pending messages on logout and to
        /// reload them on login.
        /// </summary>
        public BLLMqttMsg BLLMqttMsg
        {
            get
            {
                if (bLLMqttMsg == null)
                {
                    bLLMqttMsg = new BLLMqttMsg(true);
                }
                return bLLMqttMsg;
            }
        }
        /// <summary>
        /// Runs UnInit and drops the instance, so the next Instances call builds and initialises a
        /// new one; returns true even when none existed.
        /// </summary>
        public static bool UnInstances()
        {
            if (main != null)
            {
                main.UnInit();
                main = null;
            }

            return true;
        }

        /// <summary>
        /// Hands the message to MsgInterfaces under its KeyId, skipping the local queue.
        /// </summary>
        public void PushMsg(TextMsg msg)
        {
            MsgInterfaces.Instances().PushMsg(msg.KeyId, msg);
        }

        /// <summary>
        /// Messages without an Id are sent at once because the queue needs a key. All others are
        /// queued for WebThread, so their files can upload first and they wait out network errors.
        /// </summary>
        public void PoshFile(TextMsg msg)
        {
            RaisePropertyChanged("IsSynchro");
            if (string.IsNullOrEmpty(msg.Id))
            {
                PushMsg(msg);
                return;
            }
            // The message and its text go into webMsg and MsgInterfaceDic under the same Id,
            // keeping the two in step; a second message with that Id replaces the first in both.
            lock (webobj)
            {
                webMsg[msg.Id] = msg;
                GlobalConfig.MsgInterfaceDic[msg.Id] = msg.ToString();
            }
            // Wakes WebThread if it is waiting on an empty queue.
            weblock.Set();
        }

        /// <summary>
        /// Stops the instance through UnInit; unlike UnInstances it leaves the shared instance in
        /// place.
        /// </summary>
        public void Dispose()
        {
            UnInit();
        }
        /// <summary>
        /// Registers the page, shape and user handlers, creates the queue, starts the sender thread
        /// and subscribes to incoming MQTT messages. isInit is set before this work, so a failure
        /// part-way is logged and a second call returns at once.
        /// </summary>
        protected void Init()
        {
            if (isInit)
            {
                return;
            }

            isInit = true;

            try
            {
                InitEvent();
                // The queue is created before the thread starts, because WebThread reads webMsg
                // straight away.
                webMsg = new Dictionary<string, TextMsg>();

                // WebThread runs on the thread that BasicUtil.SetThreads returns.
                webThread = BasicUtil.SetThreads(WebThread, null);
                EventBus.GetInstance().Register<MqttMsgEventData<MqttMsg>>(OnMsgReceived);
            }
            catch (Exception e)
            {
                this.Log.Error("MsgInterfaces Init", e);
            }
        }

        /// <summary>
        /// isInit is cleared before weblock is set, so a WebThread waiting on an empty queue wakes
        /// up, sees the flag and leaves its loop.
        /// </summary>
        protected void UnInit()
        {
            if (!isInit)
            {
                return;
            }
            UnInitEvent();
            isInit = false;
            weblock.Set();
            EventBus.GetInstance().UnRegister<MqttMsgEventData<MqttMsg>>(OnMsgReceived);
        }
        /// <summary>
        /// Builds the database row for a message. The command type is cast between the two MqttType
        /// enums by numeric value. MessageJson holds msg.ToString(), which SetUserHandler later
        /// parses back with TextMsgConverter.
        /// </summary>
        public static MqttMsgModel GetSqlModelFromMqtt(TextMsg msg)
        {
            return new MqttMsgModel()
            {
                CommandType = (Com.Zenvelin.SQLite.Model.MqttType)msg.CommandType,
                MessageId = msg.MessageId,
                PushTopic = msg.PushTopic,
                MessageType = msg.GetType().ToString(),
                MessageJson = msg.ToString()
            };
        }
        /// <summary>
        /// Auto-reset signal for WebThread, set by PoshFile, UnInit and the login reload; each Set
        /// releases one wait.
        /// </summary>
        private static AutoResetEvent weblock = new AutoResetEvent(false);

        /// <summary>
        /// Sender loop: each pass moves up to 100 messages out of webMsg and MsgInterfaceDic,
        /// sending them or handing them to an upload task, then raises IsSynchro. It waits on
        /// weblock only when the queue is empty.
        /// </summary>
        private void WebThread()
        {
            while (isInit)
            {
                // While the network flag is set the queue is left alone; the flag is checked again
                // after five seconds or sooner if weblock is set.
                if (MateGlobal.Instance.IsNetError)
                {
                    weblock.WaitOne(5000);
                    continue;
                }

                // One pass handles at most 100 messages, so IsSynchro is reported between batches;
                // with 250 queued, the first pass leaves 150 and the loop goes round again without
                // waiting.
                for (int i = 0; i < 100; i++)
                {
                    if (webMsg.Count < 1)
                    {
                        break;
                    }

                    lock (webobj)
                    {
                        var element = webMsg.First();
                        // Messages with files upload on a separate task, and UploadPictureEnd then
                        // sends them or puts them back. The message leaves the queue now, so a
                        // failed upload has to add it again.
                        if (element.Value.UpFiles.Count > 0)
                        {
                            Task<bool> task = new Task<bool>(UploadFiles, element.Value);
                            task.ContinueWith(UploadPictureEnd, element.Value);
                            task.Start();
                            webMsg.Remove(element.Key);
                            GlobalConfig.MsgInterfaceDic.Remove(element.Key);
                        }
                        else
                        {
                            // Messages without files go to MsgInterfaces at once and are removed
                            // from both dictionaries.
                            PushMsg(element.Value);
                            webMsg.Remove(element.Key);
                            GlobalConfig.MsgInterfaceDic.Remove(element.Key);
                        }
                    }
                }

                RaisePropertyChanged("IsSynchro");

                // The wait has no timeout: an empty queue sleeps until PoshFile, the login reload
                // or UnInit sets weblock.
                if (webMsg.Count < 1)
                {
                    weblock.WaitOne();
                }
            }
        }

        /// <summary>
        /// UpFiles pairs an upload key with a local path, and each file that exists on disk is
        /// uploaded in turn. The method blocks until each upload ends and skips missing files
        /// without counting them as failures. The first fault, cancellation or unsuccessful result
        /// returns false; an argument that is not a TextMsg returns true.
        /// </summary>
        private bool UploadFiles(object obj)
        {
            var wbMsg = obj as TextMsg;
            if (wbMsg == null)
            {
                return true;
            }
            foreach (var file in wbMsg.UpFiles)
            {
                if (File.Exists(file.Value))
                {
                    var task = WebInterfaces.Main.UploadWbPicture(file.Key, file.Value);
                    try
                    {
                        task.Wait();
                    }
                    catch (AggregateException e)
                    {
                        this.Log.Error("UploadWbPicture", e);
                        return false;
                    }
                    if (task.IsCanceled)
                    {
                        this.Log.Error("UploadWbPicture", task.Exception);
                        return false;
                    }
                    if(!task.Result.Success)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void InitEvent()
        {
            // Page events go to BoardPageHandler, shape events to WhiteBoardHandler and user
            // changes to SetUserHandler; UnInitEvent must unregister exactly the same pairs.
            EventBus.GetInstance().Register((long)EventDefines.AddPage, BoardPageHandler);
            EventBus.GetInstance().Register((long)EventDefines.MoveSlidePage, BoardPageHandler);
            EventBus.GetInstance().Register((long)EventDefines.RemovePage, BoardPageHandler);
            EventBus.GetInstance().Register((long)EventDefines.SetThumPage, BoardPageHandler);
            EventBus.GetInstance().Register((long)EventDefines.UpdatePageMatrix, BoardPageHandler);
            EventBus.GetInstance().Register((long)EventDefines.UpdatePageThumPath, BoardPageHandler);
            EventBus.GetInstance().Register((long)EventDefines.UpdateBgColor, BoardPageHandler);
            EventBus.GetInstance().Register((long)EventDefines.UpdatePageTime, BoardPageHandler);

            EventBus.GetInstance().Register((long)EventDefines.AddShape, WhiteBoardHandler);
            EventBus.GetInstance().Register((long)EventDefines.UpdateShape, WhiteBoardHandler);
            EventBus.GetInstance().Register((long)EventDefines.RemoveShape, WhiteBoardHandler);
            EventBus.GetInstance().Register((long)EventDefines.MoveShape, WhiteBoardHandler);
            EventBus.GetInstance().Register((long)EventDefines.DeleteAllShapes, WhiteBoardHandler);
            EventBus.GetInstance().Register((long)EventDefines.OrderChanged, WhiteBoardHandler);
            EventBus.GetInstance().Register((long) EventDefines.UpdateShapeAtribute, WhiteBoardHandler);
            EventBus.GetInstance().Register((long) EventDefines.UpdateShapes, WhiteBoardHandler);

            EventBus.GetInstance().Register((long)EventDefines.SetUserInfo, SetUserHandler);
        }

        private void UnInitEvent()
        {
            // Mirrors InitEvent pair for pair, so a later Init does not register any handler
            // twice.
            EventBus.GetInstance().UnRegister((long)EventDefines.AddPage, BoardPageHandler);
            EventBus.GetInstance().UnRegister((long)EventDefines.MoveSlidePage, BoardPageHandler);
            EventBus.GetInstance().UnRegister((long)EventDefines.RemovePage, BoardPageHandler);
            EventBus.GetInstance().UnRegister((long)EventDefines.SetThumPage, BoardPageHandler);
            EventBus.GetInstance().UnRegister((long)EventDefines.UpdatePageMatrix, BoardPageHandler);
            EventBus.GetInstance().UnRegister((long)EventDefines.UpdatePageThumPath, BoardPageHandler);
            EventBus.GetInstance().UnRegister((long)EventDefines.UpdateBgColor, BoardPageHandler);
            EventBus.GetInstance().UnRegister((long)EventDefines.UpdatePageTime, BoardPageHandler);

            EventBus.GetInstance().UnRegister((long)EventDefines.AddShape, WhiteBoardHandler);
            EventBus.GetInstance().UnRegister((long)EventDefines.UpdateShape, WhiteBoardHandler);
            EventBus.GetInstance().UnRegister((long)EventDefines.RemoveShape, WhiteBoardHandler);
            EventBus.GetInstance().UnRegister((long)EventDefines.MoveShape, WhiteBoardHandler);
            EventBus.GetInstance().UnRegister((long)EventDefines.DeleteAllShapes, WhiteBoardHandler);
            EventBus.GetInstance().UnRegister((long)EventDefines.OrderChanged, WhiteBoardHandler);
            EventBus.GetInstance().UnRegister((long) EventDefines.UpdateShapeAtribute, WhiteBoardHandler);
            EventBus.GetInstance().UnRegister((long) EventDefines.UpdateShapes, WhiteBoardHandler);

            EventBus.GetInstance().UnRegister((long)EventDefines.SetUserInfo, SetUserHandler);
        }

        /// <summary>
        /// Returns null when no file is open, when the event's page is not in the current file, or
        /// when the event comes from a document canvas. Otherwise it builds a ShapeMsg with the
        /// event's content, page, shape index and files, and picks the action from the event id;
        /// ids not listed keep the default Save.
        /// </summary>
        private ShapeMsg CreateShapeMsg(ShapeEventData eventData)
        {
            if (MateGlobal.Instance.CurrentFile == null
                || MateGlobal.Instance.CurrentFile.SlidePages.FirstOrDefault(x => x.Id == eventData.PageId) == null)
            {
                return null;
            }
            var canvas = eventData.EventSource as WhiteBoardCanvas;

            if (canvas != null && canvas.IsDocument)
            {
                return null;
            }
            var msg = new ShapeMsg(eventData.Content, eventData.PageId) {ShapeIdx = eventData.ShapeIndex, UpFiles = eventData.UpFiles};

            ActionType actionType = ActionType.Save;
            switch (eventData.EventId)
            {
                case (long)EventDefines.AddShape:
                case (long)EventDefines.UpdateShape:
                    actionType = ActionType.Save;
                    break;
                case (long)EventDefines.MoveShape:
                    actionType = ActionType.Move;
                    break;
                case (long)EventDefines.RemoveShape:
                    actionType = ActionType.Delete;
                    // A delete carries no Tag.
                    msg.Tag = null;
                    break;
                case (long)EventDefines.OrderChanged:
                    actionType = ActionType.Order;
                    // For a reorder the event's shape index is also sent as the new index.
                    msg.NewIdx = eventData.ShapeIndex;
                    break;
                case (long)EventDefines.UpdateShapeAtribute:
                    actionType = ActionType.Update;
                    break;
            }

            msg.ActionType = actionType;

            return msg;
        }

        /// <summary>
        /// A non-document canvas sender makes its file the current file before the checks, so a
        /// page event from a canvas switches MateGlobal.Instance.CurrentFile. The action comes from
        /// the event id: AddPage, UpdatePageMatrix and SetThumPage give Save, UpdatePageTime gives
        /// Update, MoveSlidePage gives Move and RemovePage gives Delete.
        /// </summary>
        private PageMsg CreatePageMsg(PageEventMsg eventMsg)
        {
            var sender = eventMsg.EventSource as WhiteBoardCanvas;
            if (sender != null)
            {
                if(sender.IsDocument)
                {
                    return null;
                }

                MateGlobal.Instance.CurrentFile = sender.CurFile;
            }


            // Removals skip the page check, so they are sent even when the page is no longer in
            // SlidePages.
            if (eventMsg.EventId != (long)EventDefines.RemovePage)
            {
                if (MateGlobal.Instance.CurrentFile == null
                    || MateGlobal.Instance.CurrentFile.SlidePages.FirstOrDefault(x => x.Id == eventMsg.Content.Id) ==
                    null)
                {
                    return null;
                }
            }

            ActionType actionType = ActionType.Save;
            switch (eventMsg.EventId)
            {
                case (long)EventDefines.AddPage:
                case (long)EventDefines.UpdatePageMatrix:
                    actionType = ActionType.Save;
                    break;
                case (long)EventDefines.RemovePage:
                    actionType = ActionType.Delete;
                    break;
                case (long)EventDefines.SetThumPage:
                    actionType = ActionType.Save;
                    break;
                case (long)EventDefines.UpdatePageTime:
                    actionType = ActionType.Update;
                    break;
                case (long)EventDefines.MoveSlidePage:
                    actionType = ActionType.Move;
                    break;
            }

            return new PageMsg(eventMsg.Content) { ActionType = actionType, UpFiles = eventMsg.UpFiles };
        }

        /// <summary>
        /// Builds a page attribute message naming one property, whose value is the value of the
        /// first UpFiles entry. An empty or null property name yields null. Document-canvas events
        /// are filtered out earlier, by BoardPageHandler.
        /// </summary>
        private FileBaseMsg CreatePageMsg(PageEventMsg eventMsg,String propertyName)
        {
            if (String.IsNullOrEmpty(propertyName) )
            {
                return null;
            }

            if (eventMsg.EventId != (long)EventDefines.RemovePage)
            {
                // Unlike the other overload, an open file with no pages passes this check; only a
                // non-empty page list has to contain the page.
                if (MateGlobal.Instance.CurrentFile == null
                    || (MateGlobal.Instance.CurrentFile.SlidePages.Count > 0 && MateGlobal.Instance.CurrentFile.SlidePages.FirstOrDefault(x => x.Id == eventMsg.Content.Id) ==
                    null))
                {
                    return null;
                }
            }

            var msg = new PageAttrMsg(eventMsg.Content.Id)
            {
                PageAction = PageAction.UpdatePageAttribute,
                UpFiles = eventMsg.UpFiles,
                PropertyName = propertyName,
                PropertyValue = eventMsg.UpFiles.FirstOrDefault().Value
            };
            return msg;
        }

        /// <summary>
        /// Runs after UploadFiles. On success it sends the message unless the user has logged out
        /// in the meantime, in which case the message is dropped. On failure it re-queues the
        /// message under its Id inside webobj, unless the same Id was queued again meanwhile.
        /// </summary>
        private void UploadPictureEnd(Task<bool> task, object msg)
        {
            var msgSend = msg as TextMsg;
            if (msgSend == null)
            {
                return;
            }
            // A cancelled task also falls into the failure branch below, so it is logged here and
            // then put back in the queue.
            if (task.IsCanceled)
            {
                this.Log.Error("UploadPictureEnd", task.Exception);
            }

            // task.Result is read only after RanToCompletion, so a faulted or cancelled task does
            // not throw at this point.
            if (task.Status == TaskStatus.RanToCompletion && task.Result)
            {
                log.Debug("UploadPictureEnd:图片上传成功");
                if (MateGlobal.Instance.UserInfo.IsEmpty())
                {
                    return;
                }
                PushMsg(msgSend);
            }
            else
            {
                log.Debug("UploadPictureEnd:图片上传失败");
                lock (webobj)
                {
                    if (!webMsg.ContainsKey(msgSend.Id))
                        webMsg.Add(msgSend.Id,msgSend);
                    if (!GlobalConfig.MsgInterfaceDic.ContainsKey(msgSend.Id))
                        GlobalConfig.MsgInterfaceDic.Add(msgSend.Id, msgSend.ToString());
                }
            }
        }

        #region  event  hanlder
        /// <summary>
        /// Drops events when no user is logged in or when they come from a document canvas.
        /// Thumbnail events carry several pages, each sent at once through OperaPage. Matrix,
        /// thumbnail-path and background-colour changes become attribute messages that go through
        /// the queue. Every other page event is sent at once through OperaPage.
        /// </summary>
        private void BoardPageHandler(object sender, IEventData eventData)
        {
            if (MateGlobal.Instance.UserInfo.IsEmpty())
            {
                return;
            }
            var canvas = eventData.EventSource as WhiteBoardCanvas;
            if (canvas != null && canvas.IsDocument)
            {
                return;
            }
            switch (eventData.EventId)
            {
                case (long)EventDefines.SetThumPage:
                    {
                        // A SetThumPage event that is not a PagesEventMsg is dropped without
                        // sending anything.
                        var pages = eventData as PagesEventMsg;
                        if (pages == null)
                        {
                            return;
                        }

                        foreach (var page in pages)
                        {
                            var msg = CreatePageMsg(page);
                            if (msg != null)
                            {
                                WebInterfaces.Main.OperaPage(msg.GetJsonText());
                            }
                        }
                    }
                    break;
                case (long)EventDefines.UpdatePageMatrix:
                    {
                        var eventMsg = eventData as PageEventMsg;
                        if (eventMsg == null)
                        {
                            return;
                        }

                        // PropertyValue comes from the first uploaded file, and PoshFile queues
                        // the message, so WebThread uploads that file before the message is
                        // pushed.
                        var msg = CreatePageMsg(eventMsg, "PageMatrix");
                        if (msg != null)
                        {
                            PoshFile(msg);
                        }
                    }
                    break;
                case (long)EventDefines.UpdatePageThumPath:
                    {
                        var eventMsg = eventData as PageEventMsg;
                        if (eventMsg == null)
                        {
                            return;
                        }
                        var msg = CreatePageMsg(eventMsg,"ThumPath");
                        if (msg != null)
                        {
                            PoshFile(msg);
                        }
                    }
                    break;
                case (long)EventDefines.UpdateBgColor:
                    {
                        var eventMsg = eventData as PageEventMsg;
                        if (eventMsg == null)
                        {
                            return;
                        }
                        var msg = CreatePageMsg(eventMsg, "BgColor");
                        log.Debug("CreatePageMsg ：BgColor BgColor BgColor ");
                        if (msg != null)
                        {
                            PoshFile(msg);
                        }
                    }
                    break;
                default:
                    {
                        var eventMsg = eventData as PageEventMsg;
                        if (eventMsg == null)
                        {
                            return;
                        }
                        // Covers AddPage, MoveSlidePage, RemovePage and UpdatePageTime, which
                        // bypass the queue.
                        var msg = CreatePageMsg(eventMsg);
                        if (msg != null)
                        {
                            WebInterfaces.Main.OperaPage(msg.GetJsonText());
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Has the same login and document-canvas guards as BoardPageHandler. A multi-shape update
        /// is split: shapes with files are queued one by one so their uploads can run, and the rest
        /// go out together in one BatchMsg for the file and page. Clear-all raises the stored
        /// messages for the page again, and any other shape event is checked against the current
        /// file and queued.
        /// </summary>
        private void WhiteBoardHandler(object sender, IEventData eventData)
        {
            if (MateGlobal.Instance.UserInfo.IsEmpty())
            {
                return;
            }
            var canvas = eventData.EventSource as WhiteBoardCanvas;
            if (canvas != null && canvas.IsDocument)
            {
                return;
            }
            switch (eventData.EventId)
            {
                case (long)EventDefines.UpdateShapes:
                    var shapes = eventData as ShapesEventData;
                    if (shapes == null || MateGlobal.Instance.CurrentFile == null)
                    {
                        return;
                    }
                    // CurrentFile is dereferenced here after the null check above. CreateShapeMsg's
                    // null check only applies to each shape, later.
                    var batchMsg = new BatchMsg(MateGlobal.Instance.CurrentFile.FileId,shapes.PageId);
                    log.Debug("UpdateShapes: Shape.Count:"+shapes.Count);
                    foreach (var shapeEvent in shapes)
                    {
                        var shapeMsg = CreateShapeMsg(shapeEvent);
                        if (shapeMsg != null)
                        {
                            // With five shapes where two have files, this gives two queued
                            // messages and one batch of three.
                            if (shapeEvent.UpFiles.Count >0)
                            {
                                PoshFile(shapeMsg);
                            }
                            else
                            {
                                batchMsg.Operations.Add(shapeMsg);
                            }
                        }
                    }
                    // If every shape was dropped or had files, no empty batch is sent.
                    if (batchMsg.Operations.Count > 0)
                    {
                        System.Console.WriteLine("WhiteBoardHandler:" + batchMsg.KeyId);
                        PushMsg(batchMsg);
                    }
                    break;
                case (long)EventDefines.DeleteAllShapes:
                    var pageEvent = eventData as PageEventMsg;
                    // The whiteboard sends the clear as a ShapeEventData without an atom, with the
                    // page in PageId.
                    string id = pageEvent?.Content?.Id ?? (eventData as ShapeEventData)?.PageId;
                    if (id != null)
                    {
                        // The match is a plain substring test on the raw JSON, so any stored
                        // message whose text contains the page id is selected.
                        deleteMessagesList = GlobalConfig.MqttTextMsgs.Where(x => x.Contains(id)).ToList();
                        foreach (string json in deleteMessagesList)
                        {
                            var mqttMsgEventData = new MqttMsgEventData<TextMsg>(json, new TextMsgConverter());
                            // Each selected message is raised on the bus as an incoming TextMsg
                            // event, the same path OnMsgReceived uses for received messages.
                            EventBus.GetInstance().AsycTriggerAction(mqttMsgEventData);
                            this.Log.Debug(string.Format("手动增加未同步的图元！ json = {0}", json));
                        }
                        if (!hadDeleteMsgList)
                        {
                            hadDeleteMsgList = true;
                            // Only the first clear schedules this: two seconds later every entry
                            // in GlobalConfig.MqttTextMsgs is removed, whatever page it belongs
                            // to.
                            Task.Delay(2000).ContinueWith(t => GlobalConfig.MqttTextMsgs.Clear());
                        }
                    }
                    break;
                default:
                    {
                        var shapeEvent = eventData as ShapeEventData;
                        if (shapeEvent == null)
                        {
                            return;
                        }
                        // Shapes on pages outside the current file are dropped before any message
                        // is built.
                        if (MateGlobal.Instance.CurrentFile == null
                            || MateGlobal.Instance.CurrentFile.SlidePages.FirstOrDefault(x => x.Id == shapeEvent.PageId) ==
                            null)
                        {
                            return;
                        }
                        var msg = CreateShapeMsg(shapeEvent);
                        if (msg != null)
                        {
                            PoshFile(msg);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The event parameter is JSON for the user, lowercased as a whole before parsing, so its
        /// string values are lowercased too. An empty user means logout: queued messages and
        /// messages MsgInterfaces still holds are written to the database, and the local queue is
        /// emptied. Otherwise stored rows are tied to this user, loaded into the queue, deleted
        /// from the database and the sender is woken.
        /// </summary>
        private void SetUserHandler(object sender, IEventData eventData)
        {
            var argData = eventData as ModuleEventData;
            if (argData == null)
            {
                return;
            }
            var canvas = eventData.EventSource as WhiteBoardCanvas;
            if (canvas != null && canvas.IsDocument)
            {
                return;
            }

            var args = argData.EventParams;
            if(String.IsNullOrWhiteSpace(args))
            { return; }

            args = args.ToLower();
            var model = JsonConvert.DeserializeObject<UserModel>(args);
            if (model.IsEmpty())
            {
                if (null != webMsg)
                {
                    // This locks webobj, so the sender thread cannot change the queue meanwhile.
                    lock (webobj)
                    {
                        foreach (var item in webMsg)
                        {
                            MqttMsgModel msgModel = GetSqlModelFromMqtt(item.Value);
                            this.Log.Debug(string.Format("加入了一条未上传的MQ到数据库 json = {0}", msgModel.MessageJson));
                            BLLMqttMsg.Add(msgModel);
                        }
                        foreach (var key in webMsg.Keys.ToList())
                        {
                            // Drops the same Ids from MsgInterfaceDic so it matches the queue
                            // being emptied.
                            GlobalConfig.MsgInterfaceDic.Remove(key);
                        }
                        webMsg.Clear();
                    }
                }
                // Messages already handed to MsgInterfaces are saved as well; only TextMsg entries
                // are stored and others are skipped. They stay in MsgDic.
                if (null != MsgInterfaces.Instances().MsgDic && MsgInterfaces.Instances().MsgDic.Count() > 0)
                {
                    List<MqttMsg> sendingMessagesList = MsgInterfaces.Instances().MsgDic.ConvertAll(x => x.Msg);
                    foreach (var item in sendingMessagesList)
                    {
                        if (item is TextMsg)
                        {
                            MqttMsgModel msgModel = GetSqlModelFromMqtt(item as TextMsg);
                            this.Log.Debug(string.Format("加入了一条未上传的MQ到数据库 json = {0}", msgModel.MessageJson));
                            BLLMqttMsg.Add(msgModel);
                        }

                    }
                }
            }
            else
            {

                // UpdateLoginUser runs with the new user's id before the stored rows are read back
                // with All.
                BLLMqttMsg.UpdateLoginUser(model.Id.ToString());
                if (BLLMqttMsg.All().Count > 0)
                {
                    lock (webobj)
                    {
                        foreach (MqttMsgModel item in BLLMqttMsg.All())
                        {
                            TextMsg textMsg = JsonConvert.DeserializeObject<TextMsg>(item.MessageJson, new TextMsgConverter());
                            // Reloaded messages are keyed by MessageId; a row whose id is already
                            // queued is skipped and not added to MqttTextMsgs either.
                            if (!webMsg.ContainsKey(textMsg.MessageId))
                            {
                                webMsg.Add(textMsg.MessageId, textMsg);
                                GlobalConfig.MsgInterfaceDic.Add(textMsg.MessageId, textMsg.ToString());
                                // The raw JSON is also kept in MqttTextMsgs, which the
                                // clear-all-shapes branch searches by page id.
                                GlobalConfig.MqttTextMsgs.Add(item.MessageJson);
                                this.Log.Debug(string.Format("加入了一条未上传的MQ到字典 msgID = {0} json = {1}", item.MessageId, item.MessageJson));
                            }
                        }
                    }
                    // The user's stored rows are deleted only once the queue holds something, and
                    // weblock then wakes the sender to send them.
                    if (webMsg.Count() > 0)
                    {
                        BLLMqttMsg.DeleteAllByUserID(model.Id.ToString());
                        weblock.Set();
                    }
                }

            }
        }
        #endregion
        #region  MQTT Msg Handler

        /// <summary>
        /// Reads only CommandType from the raw JSON first. Push, initial and final messages are
        /// then parsed again from the same string as a TextMsg event, which is raised
        /// asynchronously on the bus. AcceptMessageEnd and any other type are ignored.
        /// </summary>
        protected void OnMsgReceived(object sender, IEventData eventData)
        {
            var argData = eventData as MqttMsgEventData<MqttMsg>;
            if (argData == null)
            {
                return;
            }
            var args = argData.StrMsg;
            if (String.IsNullOrWhiteSpace(args))
            { return; }
            var mqttMsg = JsonConvert.DeserializeObject<MqttMsg>(args);

            try
            {
                switch (mqttMsg.CommandType)
                {
                    case MqttType.PushMessage:
                    case MqttType.InitialMessage:
                    case MqttType.FinalMessage:
                        var msg = new MqttMsgEventData<TextMsg>(args, new TextMsgConverter());
                        EventBus.GetInstance().AsycTriggerAction(msg);
                        break;
                    case MqttType.AcceptMessageEnd:
                        break;
                }
            }
            catch (Exception exception)
            {
                this.Log.Error("MsgInterfaces_MsgReceived", exception);
            }
        }
        #endregion
    }
}
