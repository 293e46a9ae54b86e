/*
 * Applies shape changes to the current page, records them as undo entries and publishes them on
 * the event bus with the page id, and places batches of images on the canvas. CloudOpera handles
 * one atom per ActionType and pushes one undo object. OperaAtoms and AddErasorUndo handle eraser
 * results as one undo list. The three image entry points share a grid layout. They remember the
 * last insert point per page and shift repeat batches by 32,32, set InInserting and clear it about
 * 100 ms after finishing. Each new image is sent in a ShapesEventData whose UpFiles maps the new
 * atom id to the image's file reference.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Msgs;
using EventCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RG.WPF.Toolkit.Base;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.WhiteBoard.MsgModel;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Application = System.Windows.Application;
using Rectangle = System.Windows.Shapes.Rectangle;
using Image = Com.Zenvelin.MateFiles.Shapes.Image;
using WinForms = System.Windows.Forms;
using System.ComponentModel;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;

namespace Com.Zenvelin.WhiteBoard {
    public partial class WhiteBoardCanvas : Canvas, IUnTurbo, INotifyPropertyChanged, IDisposable,IPageCanvas {
        /// <summary>
        /// 批注粘滞笔迹上传
        /// </summary>
        /// <param name="atom">Atom父Shape</param>
        /// <param name="id">需要上传的笔迹类型</param>
        /// <param name="param">备用参数</param>
        public void UpdateComments(IAtom atom, long id, object param = null) {
            // The atom itself is used when it implements ICommentsFollow; otherwise its Shape is
            // tried, and when neither yields a follower nothing is sent.
            ICommentsFollow commentsFollowShape = atom as ICommentsFollow ?? atom.Shape;
            if(commentsFollowShape != null) {
                ShapesEventData shapes = new ShapesEventData(this) { PageId = CurPage.Id };
                // Union atoms missing from the current page (IndexOf gives -1) are skipped, except
                // for delete events, which are sent even then.
                foreach (var item in commentsFollowShape.UnionAtoms) {
                    int index = CurPage.IndexOf(item);
                    if (index >= 0||id == EventBusConst.EVENT_VALUE_ID_SHAPE_DELETED) {
                        // The page index is shifted by baseCount. For example, index 4 with
                        // baseCount 2 gives ShapeIndex 6, and a missing atom on delete gives
                        // baseCount - 1.
                        ShapeEventData shape = new ShapeEventData(id, item, this) { ShapeIndex = index + this.baseCount, PageId = CurPage.Id };
                        shapes.Add(shape);
                    }
                }
                // All union atoms go out as a single bus event, and only when at least one was
                // collected.
                if (shapes.Count > 0) {
                    EventBus.GetInstance().AsycTriggerId(shapes);
                    log.Info($"正在进行批注跟随上传，批量上传笔迹数量: {shapes.Count}");
                }
            }
        }

        /// <summary>
        /// Returns the page index affected by the action, or -1 when nothing was done. The undo
        /// object is created before the switch and gets its before/after data filled per case. It
        /// reaches the undo stack only for an index above -1 with pushUndoList set. Exceptions are
        /// logged and the index reached so far is returned.
        /// </summary>
        public int CloudOpera(IAtom atom, ActionType type = ActionType.update, object param = null, bool isInnerOperation = false, bool pushUndoList = true, bool isCloudAsync = false) {
            // Class tools are never applied through this path and produce no undo entry.
            if (atom is DefaultClassToolBase) { return -1; }
            int index = -1;
            try {
                UndoRedoObject uro = this.CreateUndoObject(atom, type, isInnerOperation);
                switch (type) {
                    case ActionType.add: {
                            {
                                index = AddIAtom(atom, isCloudAsync);
                            }
                            break;
                        }
                    case ActionType.insert: {
                            // A null or non-integer param falls back to appending, and the index
                            // becomes AddIAtom's result. On a valid integer the parsed position
                            // itself is returned.
                            string pos = param != null ? param.ToString() : "";
                            if(int.TryParse(pos, out index)) {
                                InsertIAtom(index, atom, null, isCloudAsync);
                            } else {
                                index = AddIAtom(atom, isCloudAsync);
                            }
                        }
                        break;
                    case ActionType.move: {
                            string pos = param != null ? param.ToString() : "";
                            // A move needs an integer target position; without one the method
                            // returns -1 and records no undo.
                            if (!int.TryParse(pos, out index))
                                return -1;

                            // The source position is looked up by Id before Move runs, so the undo
                            // entry can hold both ends, for example 2 before and 5 after.
                            var clone = CurPage.Find(x => x.Id == atom.Id);
                            if (clone == null) return -1;
                            var srcPos = CurPage.IndexOf(clone);

                            Move(atom, index);

                            uro.OUndoRedoData.OBeforeObject = srcPos;
                            uro.OUndoRedoData.OAfterObject = index;
                        }
                        break;
                    case ActionType.delete: {
                            index = this.Delete(atom.Id, false);
                        }
                        break;
                    case ActionType.update: {
                            // Update may overwrite curAtomClone. The value held before this call
                            // is restored, so the before-object below is the state captured prior
                            // to this update.
                            IBaseAtom cur = curAtomClone;
                            index = this.Update(atom, isCloudAsync);
                            curAtomClone = cur;
                            if (index > -1) {
                                ///因为内存原因，对于纯几何卡片，笔迹仅记录最后状态，不记录之前的笔迹状态
                                if(atom is BasePlainGeometryCard || atom is BaseSolidGeometryCard) {
                                    // For geometry cards the before-object is set only when the
                                    // saved clone's type is assignable from the atom's type;
                                    // otherwise it stays unset and the mismatch is logged.
                                    if (curAtomClone == null) {
                                        log.Debug("这里是因为Update没做curAtomClone 赋值导致的");
                                    }else if (curAtomClone.GetType().IsAssignableFrom(atom.GetType())) {
                                        uro.OUndoRedoData.OBeforeObject = curAtomClone;
                                    }else {
                                        log.Debug("这里是因为Update没做curAtomClone赋值，因此curAtomClone还是上一个Atom的克隆");
                                    }
                                }else {
                                    uro.OUndoRedoData.OBeforeObject = curAtomClone;
                                }

                                // The after-state is a clone taken once Update has finished.
                                uro.OUndoRedoData.OAfterObject = atom.Clone();
                            }
                        }
                        break;
                }
                // Uses the non-short-circuit &; both operands are plain reads, so the result is
                // the same as &&.
                if (index > -1 & pushUndoList) {
                    uro.IShapeIndex = index;
                    this.PushNewUro2UndoList(uro);
                }
            }
            catch (Exception ex) {
                log.Error("CloudOpera", ex);
            }
            return index;
        }

        /// <summary>
        /// Applies a list of eraser results to the page. Only items flagged IsNeedUpToCloud get a
        /// bus event and an undo object. Undo objects are inserted at the front, so the list holds
        /// them in reverse of application order. The canvas is refreshed once after the whole list.
        /// </summary>
        public void OperaAtoms(List<EraserAtom> erasers, ActionType action = ActionType.update) {
            UndoRedoList uros = new UndoRedoList() { EActionType = action };
            // The parent for insert actions comes from the first delete item whose shape is a
            // LineShape. With no match, parent is null.
            EraserAtom firstdeletedAtom = erasers.Where(p => p.Action == ActionType.delete).FirstOrDefault();
            string parentId = "";
            if (firstdeletedAtom != null) {
                LineShape cultshape = firstdeletedAtom.Atom.Shape as LineShape;
                if (cultshape != null) {
                    parentId = cultshape.ParentId;
                }
            }
            IAtom parent = CurPage.Finds(p => p.Id == parentId).FirstOrDefault();
            foreach (var item in erasers) {
                // ADDED is the default event id, also used for actions not matched by the switch.
                long eventId = EventBusConst.EVENT_VALUE_ID_SHAPE_ADDED;
                switch (item.Action) {
                    case ActionType.add: {
                        AddIAtom(item.Atom, false);
                    }
                        break;
                    case ActionType.insert: {
                            eventId = EventBusConst.EVENT_VALUE_ID_SHAPE_INSERTED;
                            InsertIAtom(item.Index, item.Atom, parent, false);
                        }
                        break;
                    case ActionType.delete: {
                            eventId = EventBusConst.EVENT_VALUE_ID_SHAPE_DELETED;
                            RemoveIAtom(item.Atom);
                        }
                        break;
                    case ActionType.update: {
                            eventId = EventBusConst.EVENT_VALUE_ID_SHAPE_CHANGED;
                            UpdateIAtom(item.Atom);
                        }
                        break;
                    default:
                        break;
                }
                // Unflagged items change the page locally but produce neither an event nor an undo
                // entry.
                if (item.IsNeedUpToCloud) {
                    EventBus.GetInstance().AsycTriggerId(new ShapeEventData(eventId, item.Atom, this) { ShapeIndex = item.Index, PageId = CurPage.Id });
                    uros.Insert(0, item.ToUndoObject());
                }
            }
            if (uros.Count > 0) {
                this.PushNewUro2UndoList(uros);
            }
            UpdateCanvas(false);
        }

        /// <summary>
        /// Unlike OperaAtoms, only add items change the page here; insert, delete and update items
        /// only choose the event id. Every item, flagged or not, gets an event entry and an undo
        /// object. They are sent as one batch event and one Eraser undo list when the input is
        /// non-empty.
        /// </summary>
        public void AddErasorUndo(List<EraserAtom> erasers) {
            try {
                var uros = new UndoRedoList() { EActionType = ActionType.Eraser };
                var shapes = new ShapesEventData(this) { PageId = curPage.Id };
                foreach (var item in erasers) {
                    long id = EventBusConst.EVENT_VALUE_ID_SHAPE_ADDED;
                    switch (item.Action) {
                        case ActionType.add: {
                                this.AddIAtom(item.Atom, false);
                            }
                            break;
                        case ActionType.insert: {
                                id = EventBusConst.EVENT_VALUE_ID_SHAPE_INSERTED;
                            }
                            break;
                        case ActionType.delete: {
                                id = EventBusConst.EVENT_VALUE_ID_SHAPE_DELETED;
                            }
                            break;
                        case ActionType.update: {
                                id = EventBusConst.EVENT_VALUE_ID_SHAPE_CHANGED;
                            }
                            break;
                        default:
                            break;
                    }
                    ShapeEventData shape = new ShapeEventData(id, item.Atom, this) { ShapeIndex = item.Index, PageId = CurPage.Id };
                    shapes.Add(shape);
                    uros.Insert(0, item.ToUndoObject());
                }
                if (uros.Count > 0) {
                    EventBus.GetInstance().AsycTriggerId(shapes);
                    this.PushNewUro2UndoList(uros);
                }
            }
            catch(Exception ex) {
                this.log.Error("", ex);
            }
        }

        /// <summary>
        /// 添加图片
        /// </summary>
        public void AddImages(bool isAppPic, bool isResource = false, params string[] files) {
            // Null or empty input, or reaching the photo limit in CheckPhotoMaxOut, ends the call
            // before InInserting is set.
            if (files == null || files.Count() < 1) { return; }
            if (CheckPhotoMaxOut()) { return; }
            if (isAppPic) {
                // object.Equals accepts a boxed or non-bool IsScreen and is true only for a boxed
                // true.
                if (object.Equals(GlobalConfig.IsScreen, true)) {
                    Window.GetWindow(this).WindowState = System.Windows.WindowState.Maximized;
                }
                Window.GetWindow(this).Visibility = Visibility.Visible;
                Window.GetWindow(this).Activate();
                SetActiveTool("pointer");
            }
            try {
                log.Debug("AddImages Begin：图片数量：" + files.Length.ToString());
                CheckSlideScal(2.4, 500);
                // Cleared in finally via a 100 ms delayed continuation, so it is reset even when
                // placement throws.
                this.InInserting = true;
                double width = Image.DefaultMaxSize.Width;
                double height = Image.DefaultMaxSize.Height;
                Point point = new Point(0, 0);
                var marginal = 0;
                var photoNum = files.Count();
                // rowCount holds images per row (at most 3) and colCount the number of rows. For
                // example, 5 images give rowCount 3 and colCount 2.
                var colCount = (photoNum - 1) / 3 + 1;
                var rowCount = Math.Min(photoNum, 3);
                Point oldPos = new Point(12, 52);
                // Image size depends on batch count. photoNum is rewritten to a bucket (4 for 4–6
                // images, 7 for more), and that bucket is what LastInsertImgCount is compared
                // against. For large batches oldPos.Y is -height/2, which lets the block start
                // above the top.
                switch (photoNum) {
                    case 1:
                        width = Image.AddOneImgSize.Width;
                        height = Image.AddOneImgSize.Height;
                        break;
                    case 2:
                        width = Image.AddTwoImgSize.Width;
                        height = Image.AddTwoImgSize.Height;
                        marginal = 42;
                        break;
                    case 3:
                        width = Image.AddLessSixImgSize.Width;
                        height = Image.AddLessSixImgSize.Height;
                        marginal = 10;
                        break;
                    case 4:
                    case 5:
                    case 6:
                        width = Image.AddLessSixImgSize.Width;
                        height = Image.AddLessSixImgSize.Height;
                        photoNum = 4;
                        marginal = 10;
                        oldPos = new Point(13, 57);
                        break;
                    default:
                        width = Image.DefaultMaxSize.Width;
                        height = Image.DefaultMaxSize.Height;
                        photoNum = 7;
                        marginal = 10;
                        oldPos = new Point(0, -height / 2);
                        break;
                }
                // The gap is halved (42 becomes 21, 10 becomes 5) before centering. For example,
                // ActualWidth 1900, width 500, marginal 5 and rowCount 3 give x = (1900 - 1515) /
                // 2 = 192.5, never below oldPos.X.
                marginal = marginal / 2;
                point = new Point(Math.Max((this.ActualWidth - (width + marginal) * rowCount) / 2, oldPos.X), Math.Max((this.ActualHeight - (height + marginal) * colCount) / 2, oldPos.Y));
                if (!isResource && !isAppPic) {
                    // A new page, an empty page id, no previous point or a different count bucket
                    // resets the cascade to the centered point. A repeat multi-image batch on the
                    // same page moves 32,32 from the last one. A repeat single image keeps the
                    // centered point.
                    if (LastInsertImgPoint == default(Point) || LastSlidePageId != CurPage.Id || string.IsNullOrEmpty(LastSlidePageId) || LastInsertImgCount != photoNum) {
                        LastInsertImgPoint = point;
                        LastSlidePageId = CurPage.Id;
                    }else if(photoNum > 1) {
                        LastInsertImgPoint += new Vector(32, 32);
                        point = LastInsertImgPoint;
                    }
                }
                UndoRedoList uros = new UndoRedoList() { EActionType = ActionType.batch };
                ShapesEventData shapes = new ShapesEventData(this);
                var fileIndex = 0;
                foreach (var file in files) {
                    Image img = this.CreateImage(file, (int)width, (int)height, isAppPic);
                    if (img == null) { log.Debug("生成图片为null..."); continue; }
                    img.Owner = this;//必须先为Image设置Owner属性，再设置Location 属性
                    // Grid cell with 8 px spacing: column fileIndex % 3 and row fileIndex / 3. For
                    // example, fileIndex 4 is offset by (width+8, height+8).
                    Point loc = point + new Vector((width + 8) * (fileIndex % 3), (height + 8) * (fileIndex / 3));
                    float divSize = 0;
                    // LastInsertImgCount still holds the previous batch's bucket here. A repeated
                    // single image or a phone photo passes DivSize to GetRandomLocation, and every
                    // other case passes 0.
                    if ((files.Count() == 1 && LastInsertImgCount == 1) | isAppPic) {
                        divSize = Image.DivSize.Width;
                        img.IsAppImage = isAppPic;
                    }
                    // GetRandomLocation's result is added to the grid cell position.
                    loc = GetRandomLocation(width, height, (int)img.Width, (int)img.Height, divSize) + new Vector(loc.X, loc.Y);
                    if (isResource) {
                        // Resource images ignore the grid and cascade on LastCloudImgPoint, which
                        // is shared with AddCloudImages along with LastSlidePageId.
                        if (LastCloudImgPoint == default(Point) || LastSlidePageId != CurPage.Id || string.IsNullOrEmpty(LastSlidePageId)) {
                            LastCloudImgPoint = loc;
                            LastSlidePageId = CurPage.Id;
                        }else {
                            LastCloudImgPoint += new Vector(32, 32);
                            loc = LastCloudImgPoint;
                        }
                        SetActiveTool("pointer");
                    }
                    img.Location = loc;
                    Atom newAtom = new Atom() {Shape = img};
                    this.AddIAtom(newAtom,false);
                    uros.Add(this.CreateUndoObject(newAtom, ActionType.add, false));//插入撤销对象
                    ShapeEventData shape = new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_ADDED, newAtom, this) { PageId = CurPage.Id, ShapeIndex = -1 };
                    // UpFiles records the Href produced by CreateImage before Href is replaced by
                    // the atom id, so these two steps must stay in this order.
                    shape.UpFiles.Add(newAtom.Id, img.Href);
                    img.Href = newAtom.Id;
                    shapes.Add(shape);
                    fileIndex++;
                    // Only the last placed image is selected.
                    if (fileIndex == files.Count()) {
                        SelectAtom = newAtom;
                        RefleshSeletion(true);
                    }
                    // Pumps the dispatcher after each image so the UI updates during long batches.
                    DispatcherHelper.DoEvents();
                    //如果是班牌拍照的图片，用完之后删除
                    if (isAppPic) {
                        Task.Run(() => { FileUtil.DeleteFile(file, false); });
                    }
                }
                // Only plain local inserts update the count bucket; resource and phone-photo
                // batches leave the cascade state untouched.
                if (!isResource && !isAppPic) {
                    LastInsertImgCount = photoNum;
                }
                //插入撤销栈并发送事件
                if (uros.Count > 0) {
                    this.PushNewUro2UndoList(uros);
                }
                // Triggered even when every CreateImage returned null and the batch is empty.
                EventBus.GetInstance().AsycTriggerId(shapes);
                log.Debug("AddImages End...");
            }
            catch (Exception ex) {
                log.Error("AddImages: " + ex);
            }
            finally {
                Task.Delay(100).ContinueWith(t => InInserting = false);
            }
        }

        /// <summary>
        /// 从云端添加图片，电脑端进入StudentActivity会添加5张图片,
        /// 本机从云端返回的图片信息包含图片fileId后添加
        /// </summary>
        public IAtom AddCloudImages(string pictureId) {
            // Returns null on null input, on the photo limit, or when placement throws.
            if (pictureId == null) { return null; }
            if (CheckPhotoMaxOut()) { return null; }
            try {
                CheckSlideScal(2.4, 500);
                double width = Image.AddOneImgSize.Width;
                double height = Image.AddOneImgSize.Height;
                // A single image is centered, clamped at 0, then cascaded on LastCloudImgPoint.
                Point point = new Point(Math.Max((this.ActualWidth - width) / 2, 0), Math.Max((this.ActualHeight - height) / 2, 0));
                log.Debug("AddCloudImages Begin：");
                Image img = new Image();
                img.Owner = this;
                UndoRedoList uros = new UndoRedoList() { EActionType = ActionType.batch };
                ShapesEventData shapes = new ShapesEventData(this);
                if (LastCloudImgPoint == default(Point) || LastSlidePageId != CurPage.Id || string.IsNullOrEmpty(LastSlidePageId)) {
                    LastCloudImgPoint = point;
                    LastSlidePageId = CurPage.Id;
                }else {
                    LastCloudImgPoint += new Vector(32, 32);
                    point = LastCloudImgPoint;
                }
                // The atom gets a fixed location and size directly, rather than through the
                // Owner-then-Location order used for the other images.
                Atom newAtom = new Atom() { Shape = img, Location = point, Height = 863, Width = 1534 };
                this.AddIAtom(newAtom,false);
                uros.Add(this.CreateUndoObject(newAtom, ActionType.add, false));//插入撤销对象
                ShapeEventData shape = new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_ADDED, newAtom, this) { PageId = CurPage.Id, ShapeIndex = -1 };
                // Href is set to the atom id before being recorded, so this UpFiles entry maps the
                // id to itself.
                img.Href = newAtom.Id;
                shape.UpFiles.Add(newAtom.Id, img.Href);
                shapes.Add(shape);
                // The new image is selected, and undo, bus event and pointer tool follow in that
                // order.
                SelectAtom = newAtom;
                RefleshSeletion(true);
                DispatcherHelper.DoEvents();
                if (uros.Count > 0) {
                    this.PushNewUro2UndoList(uros);
                }
                EventBus.GetInstance().AsycTriggerId(shapes);
                SetActiveTool("pointer");
                log.Debug("AddCloudImages End...");
                GernerMethod.SendDotModel(DotOperaType.GENERCIC_CLICK_EVENT, new object[] { "cloud" });
                return newAtom;
            }
            catch (Exception ex) {
                log.Error("AddCloudImages: " + ex);
                return null;
            }
            finally {
                Task.Delay(100).ContinueWith(t => InInserting = false);
            }
        }

        /// <summary>
        /// Parses a JSON PhotoMsg and places one placeholder image per listed image, marked as
        /// downloading. Each message image is registered against its atom in AppReceivePhotoDic.
        /// </summary>
        public void AddAppToWhriteBoardImages(string imageMsg) {
            try {
                //如果数据没加载
                if (!IsLoadAtom) {
                    log.Debug("Loading UpdatePageAtom");
                    Task.Delay(100).ContinueWith(t =>
                    Application.Current.Dispatcher.BeginInvoke((Action)delegate {
                        WaitLoadAtom ++;
                        if(WaitLoadAtom > 100) {
                            IsLoadAtom = true;
                            WaitLoadAtom = 0;
                        }
                        //防止白板数据为空，导致页面出现两次，所以数据没加载添加IsLoadAtom字段，加载好之后再执行以下
                        this.AddAppToWhriteBoardImages(imageMsg);
                    }));
                    return;
                }
                if (CheckPhotoMaxOut()) { return; }
                if (string.IsNullOrEmpty(imageMsg)) { return; }

                var imgMsg = JsonConvert.DeserializeObject<PhotoMsg>(imageMsg);
                if (imgMsg == null || imgMsg.Images == null || imgMsg.Images.Count() < 1) { return; }
                Window window = Window.GetWindow(this);
                if (window != null) {
                    if (object.Equals(GlobalConfig.IsScreen, true)) {
                        window.WindowState = System.Windows.WindowState.Maximized;
                    }
                    window.Visibility = Visibility.Visible;
                    window.Activate();
                }
                GernerMethod.SendDotModel(DotOperaType.GENERCIC_CLICK_EVENT, new object[] { "AppPPT" });
                log.Debug("AddAppToWhriteBoardImages Begin：图片数量：" + imgMsg.Images.Count.ToString());
                //保留手机上传白板之前白板的工具状态
                var inktype = ToolManager.ActiveTool.InkType;
                CheckSlideScal(2.4, 500);
                //设置手机上传图片到白板之后的工具状态保持不变
                SetActiveTool(inktype.ToString());
                this.InInserting = true;
                Atom newAtom;
                double width = Image.DefaultMaxSize.Width;
                double height = Image.DefaultMaxSize.Height;
                Point point = new Point(0, 0);
                var marginal = 0;
                var photoNum = imgMsg.Images.Count();
                var colCount = (photoNum - 1) / 3 + 1;
                var rowCount = Math.Min(photoNum, 3);
                Point oldPos = new Point(12, 52);
                switch (photoNum) {
                    case 1:
                        width = Image.AddOneImgSize.Width;
                        height = Image.AddOneImgSize.Height;
                        break;
                    case 2:
                        width = Image.AddTwoImgSize.Width;
                        height = Image.AddTwoImgSize.Height;
                        marginal = 42;
                        break;
                    case 3:
                        width = Image.AddLessSixImgSize.Width;
                        height = Image.AddLessSixImgSize.Height;
                        marginal = 10;
                        break;
                    case 4:
                    case 5:
                    case 6:
                        width = Image.AddLessSixImgSize.Width;
                        height = Image.AddLessSixImgSize.Height;
                        photoNum = 4;
                        marginal = 10;
                        oldPos = new Point(13, 57);
                        break;
                    default:
                        width = Image.DefaultMaxSize.Width;
                        height = Image.DefaultMaxSize.Height;
                        photoNum = 7;
                        marginal = 10;
                        oldPos = new Point(0, -height / 2);
                        break;
                }
                marginal = marginal / 2;
                point = new Point(Math.Max((this.ActualWidth - (width + marginal) * rowCount) / 2, oldPos.X), Math.Max((this.ActualHeight - (height + marginal) * colCount) / 2, oldPos.Y));
                // Same cascade rule as AddImages, but with its own App point, page id and count,
                // so phone batches and local batches do not shift each other.
                if (LastAppImgPoint == default(Point) || LastAppSlidePageId != CurPage.Id || string.IsNullOrEmpty(LastAppSlidePageId) || photoNum != LastAppImgCount) {
                    LastAppImgPoint = point;
                    LastAppSlidePageId = CurPage.Id;
                }else if(photoNum > 1){
                    LastAppImgPoint += new Vector(32, 32);
                    point = LastAppImgPoint;
                }
                UndoRedoList uros = new UndoRedoList() { EActionType = ActionType.batch };
                ShapesEventData shapes = new ShapesEventData(this);
                var fileIndex = 0;
                foreach (var img in imgMsg.Images) {
                    img.PageId = CurPage.Id;
                    // Oversized images are scaled by the larger of the two ratios, keeping aspect.
                    // For example, 2000x1000 in a 1000x800 slot gives ratios 2 and 1.25, so both
                    // sides are divided by 2, giving 1000x500.
                    if(img.Width > (int)width || img.Height > (int)height) {
                        double hPer = ((double)img.Width / (int)width);
                        double vPer = Math.Max(((double)img.Height / (int)height),hPer);
                        img.Height = (int)Math.Round((double)img.Height / vPer);
                        img.Width = (int)Math.Round((double)img.Width / vPer);
                    }
                    Image image = new Image() { Height = img.Height,Width = img.Width };
                    image.Owner = this;//必须先为Image设置Owner属性，再设置Location 属性
                    Point loc = point + new Vector((width + 8) * (fileIndex % 3), (height + 8) * (fileIndex / 3));
                    float divSize = 0;
                    // LastAppImgCount still holds the previous batch's bucket; it is updated only
                    // after the loop.
                    if (imgMsg.Images.Count() == 1 && LastAppImgCount == 1) {
                        divSize = Image.DivSize.Width;
                    }
                    loc = GetRandomLocation(width, height, (int)image.Width, (int)image.Height, divSize) + new Vector(loc.X, loc.Y);
                    image.IsAppImage = true;
                    image.Location = loc;
                    newAtom = new Atom() { Shape = image };
                    this.AddIAtom(newAtom,false);
                    uros.Add(this.CreateUndoObject(newAtom, ActionType.add, false));//插入撤销对象
                    ShapeEventData shape = new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_ADDED, newAtom, this) { PageId = CurPage.Id, ShapeIndex = -1 };
                    // The placeholder refers to the uploaded file by FileId, which UpFiles maps to
                    // the new atom id.
                    image.Href = img.FileId;
                    shape.UpFiles.Add(newAtom.Id, image.Href);
                    //对文件正在上传的添加标示
                    image.IsDownLoading = true;
                    shapes.Add(shape);
                    fileIndex++;
                    DispatcherHelper.DoEvents();
                    // The message image is time-stamped and mapped to its placeholder atom in
                    // AppReceivePhotoDic.
                    img.sortTime = DateTime.Now;
                    log.Debug("AppReceivePhotoDic 手机上传图片添加占位图");
                    this.AppReceivePhotoDic.Add(img,newAtom);//白板添加手机图片字典
                }
                // Stores the bucketed count, not the raw image count, for the next cascade
                // comparison.
                LastAppImgCount = photoNum;

                //插入撤销栈并发送事件
                if (uros.Count > 0) {
                    this.PushNewUro2UndoList(uros);
                }
                EventBus.GetInstance().AsycTriggerId(shapes);
                log.Debug("AddAppToWhriteBoardImages End...");
            }
            catch (Exception ex) {
                log.Error("AddAppToWhriteBoardImages: " + ex);
            }
            finally {
                Task.Delay(100).ContinueWith(t => InInserting = false);
            }
        }
    }
}
