/*
 * Shows the user's whiteboard file as a page list and opens its pages in a separate maximized
 * editor window, keeping local pages in step with a web service. On first load, a worker fetches
 * the whiteboard list. The first file's pages are then requested and applied on the UI thread,
 * while an empty list creates a new local file whose unsent pages are pushed up through the event
 * bus. A 10-second timer re-requests pages. The timer stops while the editor window is visible and
 * restarts when it hides, and the list window is hidden and shown in opposite step. Shared state
 * includes MateGlobal.Instance.CurrentFile, the lazily built editor window and EditControlValue.
 */
namespace Com.Zenvelin.Mate.UIControls {
    using Com.Zenvelin.Component.TipWindows;
    using Com.Zenvelin.Constant;
    using Com.Zenvelin.Extensions;
    using Com.Zenvelin.Mate.Dictionaries;
    using Com.Zenvelin.Mate.Utils;
    using Com.Zenvelin.Mate.WebInteraction;
    using Com.Zenvelin.Mate.Windows;
    using Com.Zenvelin.MateFiles;
    using Com.Zenvelin.MateFiles.Pages;
    using Com.Zenvelin.MateFiles.Shapes;
    using Com.Zenvelin.MsgCore;
    using Com.Zenvelin.Utils;
    using Com.Zenvelin.WhiteBoard;
    using Com.Zenvelin.WhiteBoard.Msgs;
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using EventCore;
    using log4net;
    using Newtonsoft.Json;
    using Com.Zenvelin.Web.Model;
    using MateFiles.FileHelpers;
    using Plugin;
    using Utils;
    using System.Collections.Generic;
    using System.Windows.Media;

    /// <summary>
    /// FileListControl.xaml 的交互逻辑
    /// </summary>
    public partial class FileListControl : UserControl, IUIContent, IDisposable, IPageCanvas {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Poll timer; it is null after UnInitTimer, so the next InitTimer builds a new one.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// Server last-modified time from the latest successful list or page response; it is null
        /// until then and is passed back on each list request.
        /// </summary>
        private long? lastCheckTime = null;
        /// <summary>
        /// Backing field for ShowWindow; it is reset to null when that window closes, so the next
        /// access builds a fresh one.
        /// </summary>
        private ShowWindows showWindow = null;

        private bool isInit = false;

        // Set while the list window is hidden because the editor window is shown.
        private bool hiddenForEditor = false;

        /// <summary>
        /// Looked up in the control's resources on every access; the cast throws if the resource is
        /// absent or of another type.
        /// </summary>
        private ViewModels.FilesModel filesModel => (ViewModels.FilesModel)this.Resources["filesModel"];

        public bool IsInit {
            get {
                return isInit;
            }
        }

        /// <summary>
        /// Builds the editor window on first access and caches it. The owner is the window holding
        /// this control, or else the window stored as "MainWindow" in GlobalConfig. WPF refuses an
        /// owner window that has not been shown, so a candidate that is not loaded or has no
        /// presentation source is dropped and the window is created without an owner. The window is
        /// published under "MateWindow", the key UpdateOfflineWhiteBoardData falls back to.
        /// </summary>
        public ShowWindows ShowWindow {
            get {
                if (this.showWindow == null) {
                    Window mainWindow = Window.GetWindow(this);
                    if (mainWindow == null) {
                        mainWindow = GlobalConfig.GetParams("MainWindow") as Window;
                    }

                    if (mainWindow != null && !mainWindow.IsLoaded ||
                        (mainWindow != null && PresentationSource.FromVisual(mainWindow) == null)) {
                        mainWindow = null;
                    }

                    this.showWindow = new ShowWindows() {
                        Owner = mainWindow,
                        WindowState = WindowState.Maximized
                    };
                    GlobalConfig.SetParams("MateWindow", this.showWindow);
                    // Closed clears the cache; IsVisibleChanged drives the swap between the list
                    // window and the editor window.
                    this.showWindow.Closed += ShowWindow_Closed;
                    this.showWindow.IsVisibleChanged += ShowWindow_IsVisibleChanged;
                }

                return this.showWindow;
            }
        }

        /// <summary>
        /// Visibility changes are routed to the same Init/Dispose pair as Loaded/Unloaded, so
        /// hiding the control tears it down and showing it sets it up again.
        /// </summary>
        public FileListControl() {
            this.InitializeComponent();
            this.Loaded += UiControl_Loaded;
            this.Unloaded += UiControl_Unloaded;
            IsVisibleChanged += FileListControl_IsVisibleChanged;
        }

        /// <summary>
        /// Id sent with the PAGE_UPLOAD_ID dot event. A new one is made each time the control
        /// becomes visible, and the same one is sent again when it hides, pairing the two events.
        /// </summary>
        private String uuidFileListControl = null;

        private void FileListControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if ((bool)e.NewValue) {
                uuidFileListControl = System.Guid.NewGuid().ToString("N");
                GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.PAGE_UPLOAD_ID, uuidFileListControl);
            } else {
                if (!String.IsNullOrEmpty(uuidFileListControl)) {
                    GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.PAGE_UPLOAD_ID, uuidFileListControl);
                }
            }

            // Visibility can change before the control is loaded, and Loaded will run Init then,
            // so only a loaded control is set up or torn down here.
            if (!this.IsLoaded) {
                return;
            }

            if ((bool)e.NewValue) {
                this.UiControl_Loaded(sender, null);
            } else {
                this.UiControl_Unloaded(sender, null);
            }
        }

        /// <summary>
        /// Setup guarded by isInit. In order, it hooks the window's Closing, marks the page list as
        /// not yet scrolled, starts the list fetch on a separate thread, subscribes to bus events,
        /// starts polling and hands this control to the page list as its page canvas.
        /// </summary>
        public void Init() {
            if (this.isInit) {
                return;
            }

            // Set before the try, so a throw part-way through still leaves the control counted as
            // initialised, and a later Init call returns at once.
            this.isInit = true;

            try {
                Window.GetWindow(this).Closing += WindowClosed;
                //判断是否是第一次加载来的标识
                pageList.Tag = false;

                // GetFilePages blocks on the web call and may sleep, so it is started through
                // BasicUtil.SetThreads instead of being called here.
                BasicUtil.SetThreads(GetFilePages);

                EventBus.GetInstance().Register(ModuleMsgType.SetUserInfo, SetUserHandler);
                EventBus.GetInstance().Register(ModuleMsgType.PcModeWhiteBoardDeletePage, PcModeDeleteWhiteBoardPage);

                this.InitTimer();
                this.pageList.PageCanvas = this;
            } catch (Exception ex) {
                log.Error("Init", ex);
            }
        }

        /// <summary>
        /// Reverses Init except for the window Closing hook: it stops polling, clears the page list
        /// selection and file, and drops the bus subscriptions. It returns at once when not
        /// initialised, so Dispose may be called repeatedly.
        /// </summary>
        public void UnInit() {
            log.Info("FileListControl UnInit:" + isInit.ToString());
            if (!this.isInit) {
                return;
            }

            this.isInit = false;
            this.UnInitTimer();
            this.pageList.CbSel.IsChecked = false;
            this.pageList.SetFile((FileContent)null);

            EventBus.GetInstance().UnRegister(ModuleMsgType.SetUserInfo, SetUserHandler);
            EventBus.GetInstance().UnRegister(ModuleMsgType.PcModeWhiteBoardDeletePage, PcModeDeleteWhiteBoardPage);
        }

        public void Dispose() {
            this.UnInit();
        }

        public void UiControl_Loaded(object sender, RoutedEventArgs e) {
            this.Init();
        }

        /// <summary>
        /// The list window is closing, so hiddenForEditor is cleared; with isInit also cleared by
        /// Dispose, later visibility changes of the editor window are ignored by
        /// ShowWindow_IsVisibleChanged.
        /// </summary>
        private void WindowClosed(object sender, EventArgs e) {
            this.hiddenForEditor = false;
            this.Dispose();
        }

        public void UiControl_Unloaded(object sender, RoutedEventArgs e) {
            this.Dispose();
        }

        /// <summary>
        /// Restarts polling after a token change, but only while the control is loaded and visible,
        /// so a hidden or torn-down control is not revived.
        /// </summary>
        public void StartTimerByTokenChanged() {
            if (this.IsLoaded && this.IsVisible) {
                this.InitTimer();
            }
        }

        /// <summary>
        /// Editor content shared by the open, add-page and go-to-page paths. It is created on
        /// demand, and UpdateOfflineWhiteBoardData looks it up inside the editor window when it is
        /// still null.
        /// </summary>
        public EditControl EditControlValue;

        /// <summary>
        /// Opens the editor window on whatever file the editor already holds, then goes full screen
        /// through TaskBar.DoWithoutTaskBar when GlobalConfig.IsScreen is true. The dot event sends
        /// 2 here, against 1 from GotoPage.
        /// </summary>
        public void ShowEmptyWhiteBoard() {
            if (this.EditControlValue == null) {
                this.EditControlValue = new EditControl();
            }

            this.ShowWindow.SetContent(EditControlValue);
            this.ShowWindow.Show();
            if (GlobalConfig.IsScreen == true) {
                TaskBar.DoWithoutTaskBar(() => {
                    FullScreenHelper.StartFullScreen(this.ShowWindow);
                }, EditControlValue.renderCanvas);
            }
            GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.PAGE_PREVIEW_AND_OPEN_TYPE, 2);
        }

        /// <summary>
        /// In screen logout mode, the editor keeps its content and control, and only its
        /// atom-loading flags are reset. Otherwise the content is detached, the control's events
        /// are removed, and it is disposed and cleared so the next open builds a new one.
        /// </summary>
        public void ResetShowWindow() {
            if (this.EditControlValue != null) {
                if (!Constants.IsScreenLogoutMode) {
                    this.ShowWindow.SetContent(null);
                }

                EditControlValue.renderCanvas.IsLoadAtom = false;
                EditControlValue.renderCanvas.WaitLoadAtom = 0;
                if (!Constants.IsScreenLogoutMode) {
                    EditControlValue.UnInitEvent();
                    EditControlValue.Dispose();
                    this.EditControlValue = null;
                }
            }
        }

        public void Pre() {
        }

        public void Next() {
        }

        /// <summary>
        /// Points the editor at the current global file before adding, so the page goes into that
        /// file, then shows the editor window; index is passed to the canvas unchanged.
        /// </summary>
        public void AddPage(int index = -1) {
            if (this.EditControlValue == null) {
                this.EditControlValue = new EditControl();
            }
            EditControlValue.renderCanvas.CurFile = MateGlobal.Instance.CurrentFile;

            EditControlValue.renderCanvas.AddPage(index);
            this.ShowWindow.SetContent(EditControlValue);
            this.ShowWindow.Show();
            GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.PAGE_ADD_TYPE);
        }

        public void GotoPage(int index) {
            if (this.EditControlValue == null) {
                this.EditControlValue = new EditControl();
            }

            // Without a current file that has pages, the call only logs and returns, having at
            // most created the editor control.
            if (MateGlobal.Instance.CurrentFile == null || !MateGlobal.Instance.CurrentFile.HasPage) {
                this.log.Error("MateGlobal.Instance.CurrentFile Is Null or Zero");
                return;
            }

            // If the editor still holds a file with the same Owner as the global current file, its
            // SlidePages collection is carried over into the global file before the swap, so pages
            // held by the editor are not replaced by the global copy.
            if (this.EditControlValue.renderCanvas.CurFile != null) {
                SlidePages files = this.EditControlValue.renderCanvas.CurFile.SlidePages;
                if (files != null && this.EditControlValue.renderCanvas.CurFile.Owner == MateGlobal.Instance.CurrentFile.Owner) {
                    MateGlobal.Instance.CurrentFile.SlidePages = files;
                }
            }
            EditControlValue.renderCanvas.CurFile = MateGlobal.Instance.CurrentFile;

            EditControlValue.renderCanvas.GotoPage(index);
            this.ShowWindow.SetContent(EditControlValue);
            this.ShowWindow.Show();
            GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.PAGE_PREVIEW_AND_OPEN_TYPE, 1);
        }

        /// <summary>
        /// Removes pages of the current file by index and reports all of them in one PagesEventMsg
        /// sent on the bus.
        /// </summary>
        public void DeletePages(params int[] indexs) {
            FileContent file = MateGlobal.Instance.CurrentFile;
            if (file == null) {
                return;
            }

            // Pages are looked up by their original indexes before any removal. For example,
            // indexes 1 and 3 on a four-page file capture those two pages, both are then removed
            // by reference, and the messages carry PageIndex 1 and 3. Out-of-range indexes are
            // skipped, while a repeated index makes Dictionary.Add throw ArgumentException, which
            // nothing here catches.
            Dictionary<int, SlidePage> pageDict = new Dictionary<int, SlidePage>();
            foreach (int index in indexs) {
                if (index >= 0 && index < file.PageCount) {
                    pageDict.Add(index, file.SlidePages[index]);
                }
            }

            PagesEventMsg pagesData = new PagesEventMsg(this);
            foreach (var page in pageDict) {
                file.SlidePages.Remove(page.Value);
                PageEventMsg pageEData = new PageEventMsg((long)EventDefines.RemovePage, page.Value, this) {
                    PageIndex = page.Key
                };
                pagesData.Add(pageEData);
            }

            EventBus.GetInstance().AsycTriggerId(pagesData);
            // The count reported is indexs.Length, which includes any skipped out-of-range
            // indexes.
            GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.PAGE_DEL_TYPE, 2, indexs.Length);
        }

        /// <summary>
        /// Started from GetUserFileEnd through BasicUtil.SetThreads, it resolves a thumbnail for
        /// each page in turn. Nothing is fetched when the network is flagged as down, and any
        /// exception ends the loop and is logged.
        /// </summary>
        private void DownLoadThumbnailImg(SlidePages oldFiles) {
            try {
                if (oldFiles == null || MateGlobal.Instance.IsNetError) {
                    return;
                }

                FileUtil.CreateDirectory(CloudHelper.Instances().ThumbsFolder);

                for (int i = 0; i < oldFiles.Count; i++) {
                    this.UpdateThumbnailImg(oldFiles[i]);
                    System.Windows.Forms.Application.DoEvents();
                }
            } catch (Exception ex) {
                this.log.Error("DownLoadThumbnailImg", ex);
            }
        }

        /// <summary>
        /// Cached thumbnails are named "{Id}_{PageVer}.png" in the thumbs folder, so a page with Id
        /// "p7" at version 3 maps to "p7_3.png", and a version bump forces a new download. Returns
        /// true when the file is already there (its path is then set on the page) or a download was
        /// requested, and false when this version was already tried.
        /// </summary>
        private bool UpdateThumbnailImg(SlidePage slide) {
            String filepath = Path.Combine(CloudHelper.Instances().ThumbsFolder, string.Format("{0}_{1}.png", slide.Id, slide.PageVer));
            if (File.Exists(filepath)) {
                slide.SnapThumbsFilePath = filepath;
                return true;
            } else {
                // IsDownThumbsVersion holds the version string of the last finished attempt.
                // WriteImage sets it after a success or after an error reply, so a match with no
                // file on disk means this version is not requested again.
                if (Object.Equals(slide.IsDownThumbsVersion, slide.PageVer.ToString() ?? "")) {
                    return false;
                }

                Task<Stream> asyncpage = WebInterfaces.Main.GetUrlImage(slide.Id);
                if (asyncpage != null) {
                    // WriteImage runs as a continuation with the page passed as state; this method
                    // does not wait for it.
                    asyncpage.ContinueWith(WriteImage, slide);
                }
                return true;
            }
        }

        /// <summary>
        /// Writes a downloaded thumbnail to the same "{Id}_{PageVer}.png" path that
        /// UpdateThumbnailImg checks.
        /// </summary>
        private void WriteImage(Task<Stream> obj, Object slide) {
            SlidePage page = slide as SlidePage;
            if (page == null) {
                this.log.Error("WriteImage Error: State Not is Shapes.Image");
                return;
            }

            if (obj.IsCompleted) {
                String path = null;
                try {
                    if (obj.IsFaulted || obj.Result == null) {
                        this.log.Error("WriteImage Error: Result Is Null", obj.Exception);
                        return;
                    }

                    path = Path.Combine(CloudHelper.Instances().ThumbsFolder, string.Format("{0}_{1}.png", page.Id, page.PageVer));
                    using (FileStream stream = new FileStream(path, FileMode.Create)) {
                        obj.Result.CopyTo(stream);
                    }

                    try {
                        FileInfo file = new FileInfo(path);
                        // A reply under 2048 bytes whose text starts with "{" is read as a JSON
                        // ResultBase error, not an image. Its message is logged, the version is
                        // marked as tried so it is not requested again, and the file is deleted.
                        // Any failure in this check is logged, and the file is kept as the
                        // thumbnail.
                        if (file.Length < 2048) {
                            var result = FileUtil.ReadFile(path);
                            if (result.StartsWith("{")) {
                                var r = JsonConvert.DeserializeObject<ResultBase<string>>(result);
                                this.log.Error(r.Message);
                                page.IsDownThumbsVersion = page.PageVer.ToString() ?? "";
                                FileUtil.DeleteFile(path, true);
                                return;
                            }
                        }
                    } catch (Exception ex) {
                        LogUtil.Log.Error(ex);
                    }

                    page.SnapThumbsFilePath = path;
                    page.IsDownThumbsVersion = page.PageVer.ToString() ?? "";
                } catch (Exception ex) {
                    ex.WriteToConsoleLine();
                    this.log.Error("WriteImage", ex);
                    if (path != null) {
                        FileUtil.DeleteFile(path, true);
                    }
                }
            } else {
                this.log.Error("WriteImage", obj.Exception);
            }
        }

        /// <summary>
        /// Reuses the existing timer or creates one that calls Timer_Tick every 10000 ms, then
        /// starts it.
        /// </summary>
        private void InitTimer() {
            if (this.timer == null) {
                this.timer = BasicUtil.SetTimers(this.Timer_Tick, 10000L, true);
            }

            this.timer.Start();
        }

        /// <summary>
        /// The timer is dropped after stopping it, so InitTimer builds a fresh one.
        /// </summary>
        private void UnInitTimer() {
            if (this.timer != null) {
                this.timer.Stop();
                this.timer = null;
            }
        }

        /// <summary>
        /// Blocks on the list request with Wait, so Init starts it through BasicUtil.SetThreads
        /// instead of on the calling thread.
        /// </summary>
        public void GetFilePages() {
            WaitingBox.ShowTransparent(this, SR.GetString("In Loading"));
            try {
                log.Info("GetWhiteboardList");
                // Only files[0] of the returned collection is used below.
                var listTask = WebInterfaces.Main.GetWhiteboardList(0, 1, lastCheckTime);
                listTask.Wait();
                log.Info("GetWhiteboardList End");
                WaitingBox.CloseMsg(true);
                var result = listTask.Result;
                var files = result.Content as FileCollection;
                //获取列表页
                if (result.Success) {
                    lastCheckTime = result.LastModifiedTime;
                    FileContent file = null;
                    if (files.Count > 0) {
                        //获取文件的详细信息
                        WaitingBox.ShowTransparent(this, SR.GetString("Mate_Loading"));

                        file = files[0];
                        MateGlobal.Instance.CurrentFile = file;
                        this.GetPages(file.FileId);
                    } else {
                        // With no file on the server, a new file is added to the model. The method
                        // then waits up to 40 × 150 ms = 6 s for user info, because
                        // UpdateOfflineWhiteBoardData builds config keys and the page owner from
                        // the user id.
                        file = this.filesModel.AddNew();
                        int times = 0;
                        while (MateGlobal.Instance.UserInfo.IsEmpty() && times < 40) {
                            times++;
                            Thread.Sleep(150);
                            log.Info($"GetFilePages End ：MateGlobal.Instance.UserInfo.IsEmpty() and times = {times} Continue!!");
                        }
                        // Called with no server result, so the editor keeps its local pages
                        // (trimmed to one if all are blank) and pushes those with PageVer 0 as new
                        // pages.
                        this.UpdateOfflineWhiteBoardData(null, file.FileId);
                        FileHelper.Instances().CurContent = file;
                    }

                    filesModel.RaisePropertyChanged(filesModel, "CurPages");
                } else {
                    // Codes 2401 and 1601 are only logged as info, and any other code as an error;
                    // each returns without touching the model.
                    switch (result.Code) {
                        case 2401:
                            this.log.Info("GetFilePages:" + result.Code.ToString());
                            return;

                        case 1601:
                            this.log.Info("GetFilePages:" + result.Code.ToString());
                            return;

                        default:
                            this.log.Error("GetFilePages:" + result);
                            return;
                    }
                }
            } catch (Exception ex) {
                this.log.Error("RefleshFiles", ex);
                WaitingBox.CloseMsg(true);
            }
        }

        /// <summary>
        /// Starts an asynchronous page request and returns without waiting; GetUserFileEnd handles
        /// the result with a retry counter of 0 as state. Returns false only when no id is given
        /// and there is no current file; it also returns true after a caught exception.
        /// </summary>
        private bool GetPages(String fileId = null) {
            try {
                if (string.IsNullOrEmpty(fileId)) {
                    if (MateGlobal.Instance.CurrentFile == null) {
                        return false;
                    }

                    fileId = MateGlobal.Instance.CurrentFile.FileId;
                }

                log.Info("GetUserFileById");
                UtilTools.RunCurrent(() => {
                    WebInterfaces.Main.GetPageList(fileId).ContinueWith(this.GetUserFileEnd,0);
                });

            } catch (Exception ex) {
                this.log.Error("GetPages", ex);
                WaitingBox.CloseMsg(true);
            }
            return true;
        }

        /// <summary>
        /// Merges a server page list into the editor's canvas and uploads local pages not yet on
        /// the server; with a null result, only the local pages are handled. Off the UI thread it
        /// re-posts itself through the dispatcher and returns, so all work below runs on the UI
        /// thread; without Application.Current it does nothing.
        /// </summary>
        private void UpdateOfflineWhiteBoardData(ResultBase<FileContent> result, String fileID = "") {
            if (Application.Current == null) {
                return;
            }

            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread) {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                    this.UpdateOfflineWhiteBoardData(result, fileID);
                }));
                return;
            }
            try {
                // The editor window may be known only through GlobalConfig, and the editor control
                // is found in its visual tree when the field is null; if either is missing,
                // nothing changes.
                Window mateWindow = this.showWindow;
                if (mateWindow == null) {
                    mateWindow = GlobalConfig.GetParams("MateWindow") as Window;
                }

                if (mateWindow != null) {
                    if (this.EditControlValue == null) {
                        this.EditControlValue = mateWindow.FindVisualChild<EditControl>();
                    }

                    if (this.EditControlValue != null) {
                        int shapeCount = 0;
                        WhiteBoardCanvas canvas = (WhiteBoardCanvas)this.EditControlValue.boardControl.DataContext;

                        // Saved pen settings are read per user and pen type, with the key built as
                        // SavePenMode + user id + "_" + the pen type number.
                        string penMode = Constants.SavePenMode ?? "";
                        String penModeType = ((int)InkConstants.PenType).ToString() ?? "";
                        String penSetMent = DataLayer.Instance.GetConfig(penMode + MateGlobal.Instance.UserInfo.Id.ToString() + "_" + penModeType);

                        // Returns early when the editor already holds the same file with the same
                        // number of pages as the server copy.
                        if (result != null) {
                            if (EditControlValue.renderCanvas.CurFile.FileId == result.Content.FileId &&
                                EditControlValue.renderCanvas.CurFile.SlidePages.Count ==
                                result.Content.SlidePages.Count) {
                                log.Info($"editControl.renderCanvas.CurFile.FileId == result.Content.FileId &&" +
                                       $"   editControl.renderCanvas.CurFile.SlidePages.Count == result.Content.SlidePages.Count Return!!");
                                return;
                            }
                        }

                        // Stops at the first page that has shapes, so shapeCount only serves as a
                        // zero or non-zero test of whether any page has content.
                        for (int i = 0; i < canvas.CurFile.SlidePages.Count; i++) {
                            shapeCount += canvas.CurFile.SlidePages[i].ShapeCount;
                            if (shapeCount > 0) {
                                break;
                            }
                        }

                        // With no shapes on any page, blank local pages are dropped and the stored
                        // pen settings applied. The loop step i--, i++ leaves i at 0, so each pass
                        // removes the current first page. With a null result, or a server result
                        // with no pages, removal stops at one remaining page. With a server result
                        // that has pages, every local page goes: three blank pages and two server
                        // pages leave none before the two are inserted.
                        if (shapeCount == 0) {
                            // 如果用户是空白页面 则删除所有的， 取长传的。
                            for (int i = 0; i < canvas.CurFile.SlidePages.Count; i--, i++) {
                                if ((result == null && canvas.CurFile.SlidePages.Count == 1) ||
                                    (result != null && result.Content.SlidePages.Count == 0 && canvas.CurFile.SlidePages.Count == 1)) {
                                    break;
                                }
                                canvas.CurFile.SlidePages.Remove(canvas.CurFile.SlidePages[i]);
                                log.Info("删除一页空白");
                            }
                            canvas.SetPenSizeAndColorWithConfig(penSetMent);
                            log.Info("白板判断未书写，替换配置属性。");

                        } else {
                            // When content exists, the pen settings are saved only if some page
                            // contains a LineShape; otherwise the stored settings are applied, as
                            // for a blank board.
                            bool isCanShowLast = false;
                            foreach (SlidePage item in canvas.CurFile.SlidePages) {
                                if (isCanShowLast) {
                                    break;
                                }

                                foreach (IAtom atom in item.Atoms) {
                                    if (atom.Shape is LineShape) {
                                        isCanShowLast = true;
                                        break;
                                    }
                                }
                            }

                            if (!isCanShowLast) {
                                canvas.SetPenSizeAndColorWithConfig(penSetMent);
                                log.Info("白板判断未书写，替换配置属性。");
                            } else {
                                canvas.SavePenKindMode();
                                log.Info("白板判断有书写，记录属性");
                            }

                            // Records the page on screen as the user's last page through the
                            // canvas.
                            if (canvas.CurPage != null) {
                                canvas.SetLastPageID(MateGlobal.Instance.UserInfo.Id.ToString() ?? "", canvas.CurPage.Id);
                            }
                        }

                        // Pages are now owned by the current user, and GotoPage compares this
                        // Owner before carrying pages over.
                        canvas.CurFile.Owner = MateGlobal.Instance.UserInfo.Id.ToString() ?? "";
                        if (result != null) {
                            canvas.CurFile.IsOnLineInserting = true;
                            // Server pages are inserted at position 0 from last to first, so they
                            // end up in server order ahead of any local pages. IsOnLineInserting
                            // is cleared before index 1, so it is true only for indexes 2 and
                            // above: with three pages, only page 2 goes in with the flag set.
                            for (int i = result.Content.SlidePages.Count - 1; i >= 0; i--) {
                                if (i == 1) {
                                    canvas.CurFile.IsOnLineInserting = false;
                                }
                                canvas.InsertPage(result.Content.SlidePages[i], 0, false);
                            }
                            canvas.CurFile.IsOnLineInserting = false;
                        }

                        // The global current file is taken from the canvas only with no server
                        // result and no current file; afterwards both share the same SlidePages
                        // collection.
                        if (result == null && MateGlobal.Instance.CurrentFile == null) {
                            MateGlobal.Instance.CurrentFile = canvas.CurFile;
                        }
                        MateGlobal.Instance.CurrentFile.SlidePages = canvas.CurFile.SlidePages;
                        // An explicit fileID takes precedence; otherwise the server file's id is
                        // used.
                        EditControlValue.renderCanvas.CurFile.FileId = string.IsNullOrEmpty(fileID) ? result.Content.FileId : fileID;
                        // PageVer 0 marks a page the server has not seen. Each such page gets its
                        // matrix copied into Ext and its version raised to 1 so it is not sent
                        // again. It is then announced with an AddPage event, a thumbnail event if
                        // its snapshot file exists, and one batched ShapesEventData for all its
                        // atoms.
                        for (int i = 0; i < canvas.CurFile.SlidePages.Count; i++) {
                            if (canvas.CurFile.SlidePages[i].PageVer == 0) {
                                canvas.CurFile.SlidePages[i].Ext.PageMatrix = canvas.CurFile.SlidePages[i].PagePara.Matrix;
                                log.Info("上传第" + (i + 1).ToString() + "页");
                                canvas.CurFile.SlidePages[i].PageVer += 1;
                                EventBus.GetInstance().AsycTriggerId(new PageEventMsg((long)EventDefines.AddPage, canvas.CurFile.SlidePages[i], this) {
                                    PageIndex = i
                                });
                                if (File.Exists(canvas.CurFile.SlidePages[i].SnapThumbsFilePath)) {
                                    PageEventMsg pageEventMsg = new PageEventMsg((long)EventDefines.UpdatePageThumPath, canvas.CurFile.SlidePages[i], this) {
                                        PageIndex = i
                                    };
                                    pageEventMsg.UpFiles.Add(canvas.CurFile.SlidePages[i].Id, canvas.CurFile.SlidePages[i].SnapThumbsFilePath);
                                    EventBus.GetInstance().AsycTriggerId(pageEventMsg);
                                    log.Info("上传第" + (i + 1).ToString() + "页的缩略图 " + canvas.CurFile.SlidePages[i].SnapThumbsFilePath);
                                }

                                ShapesEventData shapesData = new ShapesEventData(this) {
                                    PageId = canvas.CurFile.SlidePages[i].Id,
                                };
                                foreach (IAtom atom in canvas.CurFile.SlidePages[i].Atoms) {
                                    ShapeEventData shapeData = new ShapeEventData((long)EventDefines.AddShape, atom, this) {
                                        ShapeIndex = canvas.CurFile.SlidePages[i].Atoms.IndexOf(atom),
                                        PageId = canvas.CurFile.SlidePages[i].Id
                                    };
                                    shapesData.Add(shapeData);
                                    // Image shapes also attach their backing file from the images
                                    // folder under the temp folder, keyed by atom id.
                                    if (atom.Shape is Com.Zenvelin.MateFiles.Shapes.Image) {
                                        Com.Zenvelin.MateFiles.Shapes.Image image = atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image;
                                        String imgFile = Path.Combine(FileConstants.TempFolder, "images", image.BakFile);
                                        shapesData.UpFiles.Add(atom.Id, imgFile);
                                    }
                                    // The batch is sent when the last atom is reached, so a page
                                    // with no atoms sends no shapes event.
                                    if (atom == canvas.CurFile.SlidePages[i].Atoms.Last()) {
                                        this.log.Info($"正在合并上传第{i +1 }页的元素 {shapesData.Count} 个 ,图片文件数量 {shapesData.UpFiles.Count} 个：");
                                        EventBus.GetInstance().AsycTriggerId(shapesData);
                                    }
                                }
                            }
                        }

                        // 修正跳转到未创建的页面
                        if (shapeCount == 0) {
                            // 修正跳转到未创建的页面
                            DataLayer.Instance.RefleshConfig();

                            // For a board that started blank, the editor jumps to the saved last
                            // page, or to the final page when no id is stored or that page is
                            // gone. For example, with three pages and no stored id it goes to
                            // index 2. No jump is made when the stored page is already on screen.
                            String lastPageID = DataLayer.Instance.GetConfig("lastPage" + MateGlobal.Instance.UserInfo.Id);
                            int turntoIndex = 0;
                            if (string.IsNullOrEmpty(lastPageID)) {
                                log.Info($"string.IsNullOrEmpty(lastPageID)");
                                turntoIndex = canvas.CurFile.SlidePages.Count - 1;
                                canvas.GotoPage(turntoIndex);
                            } else {
                                log.Info($"FileListControl 725  Get lastPageID is {lastPageID}");
                                SlidePage page = canvas.CurFile.SlidePages.FirstOrDefault(x => x.Id == lastPageID);
                                if (page != null) {
                                    if (canvas.CurPage == null) {
                                        turntoIndex = canvas.CurFile.SlidePages.IndexOf(page);
                                        canvas.GotoPage(turntoIndex);
                                    } else {
                                        if (canvas.CurPage.Id != lastPageID) {
                                            turntoIndex = canvas.CurFile.SlidePages.IndexOf(page);
                                            log.Info($"正在前往  "+ turntoIndex + " + 1  页");
                                            canvas.GotoPage(turntoIndex);
                                        } else {
                                            log.Info($"页面ID一样，无需前往");
                                        }
                                    }
                                } else {
                                    log.Info($"那一页没了，前往最后一页");
                                    turntoIndex = canvas.CurFile.SlidePages.Count - 1;
                                    canvas.GotoPage(turntoIndex);
                                }
                            }

                            // turntoIndex stays 0 when no jump was made or the target is the first
                            // page; in that case the editor's GetWebCurPage is called.
                            if (turntoIndex == 0) {
                                EditControlValue.GetWebCurPage();
                            }
                        } else {
                            log.Info("FileListControl： 不需要跳页");
                        }

                        // A thumbnail of the current page is made now, so that the first one is
                        // not taken from a still-white canvas.
                        canvas.CreateThumbNow(canvas.CurPage);
                        log.Info("生成一下临时缩略图，防止第一次生成的是白底的。");

                        // Each property is assigned its own value, so any effect comes from the
                        // setters.
                        canvas.SlidesCount = canvas.SlidesCount;
                        canvas.SlideIndex = canvas.SlideIndex;
                        canvas.IsLoadAtom = true;
                    }
                } else {
                    this.log.Info("MateWindow is Null");
                }
            } catch (Exception ex) {
                log.Error("尝试更新mateWindow时出错 " + ex);
            }
        }

        /// <summary>
        /// Continuation of GetPageList; the state is a retry counter, raised by one on each call.
        /// The server copy replaces the current file when there is no current file, its Filever
        /// differs, the current file has no pages, or the current file has one page while the
        /// server has more. Otherwise only thumbnails and first-load scrolling are handled.
        /// </summary>
        private void GetUserFileEnd(Task<ResultBase<FileContent>> obj, object parma) {
            try {
                int times = (int)parma;
                log.Info($"GetUserFileById End {times}");
                times++;
                ResultBase<FileContent> result = obj.Result;
                log.Info(result.ToString().Substring(0, Math.Min(400, result.ToString().Length)));
                if (result.Success) {
                    this.pageList.PagesModel.SelectIndex = -1;
                    this.lastCheckTime = result.LastModifiedTime;
                    if (MateGlobal.Instance.CurrentFile == null || MateGlobal.Instance.CurrentFile.Filever != result.Content.Filever || MateGlobal.Instance.CurrentFile.PageCount == 0
                        || (MateGlobal.Instance.CurrentFile.PageCount == 1 && result.Content.PageCount > 1)) {
                        //服务器上的数据已经过更改， 白板界面应该要更改 防止移动写字的时候，还在上传自己本地的文件。
                        if (MateGlobal.Instance.UserInfo.IsEmpty()) {
                            // While user info is not yet set, the method sleeps 150 ms and calls
                            // itself with the same task, for counter values 1 to 40 (about 6 s).
                            // After that, IsUpdateWhiteBoard is cleared and the server copy is not
                            // applied.
                            if (times <= 40) {
                                Thread.Sleep(150);
                                log.Info($"GetUserFileById End ：MateGlobal.Instance.UserInfo.IsEmpty() and times = {times} Continue!!");
                                this.GetUserFileEnd(obj, times);
                            } else {
                                MateGlobal.Instance.IsUpdateWhiteBoard = false;
                                log.Info($"GetUserFileById End ：MateGlobal.Instance.UserInfo.IsEmpty() and times = 40  End!!");
                            }
                            return;
                        } else {
                            // The global file is replaced at once, while the page list update and
                            // the editor merge run through UtilTools.RunCurrent.
                            MateGlobal.Instance.CurrentFile = result.Content;
                            UtilTools.RunCurrent(() => {
                                this.pageList.SetFile(result.Content);
                                this.UpdateOfflineWhiteBoardData(result);
                            });
                            FileHelper.Instances().CurContent = result.Content;
                            filesModel.RaisePropertyChanged(filesModel, "CurPages");
                        }

                    } else {
                        log.Info("未更新白板页面  result.Content.SlidePages.Count : " + result.Content.SlidePages.Count.ToString());
                    }

                    // Thumbnails are fetched on a separate thread for whichever file is current
                    // after the update.
                    BasicUtil.SetThreads(new Action(() => {
                        this.DownLoadThumbnailImg(MateGlobal.Instance.CurrentFile.SlidePages);
                    }));

                    UtilTools.RunCurrent(() => {
                        try {
                            // Init sets Tag to false, so only the first successful response after
                            // setup scrolls the page list to its end.
                            if (pageList.Tag != null && ((bool)pageList.Tag) == false) {
                                this.pageList.ScollToEnd();
                                log.Info("第一次加载，滚动到末尾");
                                pageList.Tag = true;
                            }
                        } catch (Exception ex) {
                            this.log.Error("第一次加载 滚动到末尾这出错了");
                            this.log.Error(ex);
                        }
                    });

                } else {
                    // Code 2401 stops polling until InitTimer runs again, for example from
                    // SetUserHandler or StartTimerByTokenChanged.
                    switch (result.Code) {
                        case 2401:
                            this.UnInitTimer();
                            return;

                        default:
                            this.log.Error("GetUserFileEnd:" + result.Message);
                            return;
                    }
                }
            } catch (Exception ex) {
                LogUtil.Log.Error(ex);
            } finally {
                // Runs on every exit, including each recursive retry, so the waiting box opened by
                // GetFilePages gets closed.
                WaitingBox.CloseMsg(true);
            }
        }

        private void ShowWindow_Closed(object sender, EventArgs e) {
            this.showWindow = null;
            GlobalConfig.SetParams("MateWindow", null);
        }

        /// <summary>
        /// Hides the list window while the editor window is shown, and brings it back with polling
        /// and a fresh page request when the editor hides. Hiding the list window hides this
        /// control, which runs Dispose and clears isInit, so hiddenForEditor is what lets the
        /// return path still run.
        /// </summary>
        private void ShowWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (!this.isInit && !this.hiddenForEditor) {
                return;
            }

            if (object.Equals(e.NewValue, true)) {
                this.UnInitTimer();
                this.hiddenForEditor = true;
                Window.GetWindow(this).Hide();
            } else {
                this.hiddenForEditor = false;
                this.InitTimer();
                Window.GetWindow(this).Show();
                this.GetPages();
            }
        }

        /// <summary>
        /// Called on each tick of the poll timer; it only starts the asynchronous page request.
        /// </summary>
        private void Timer_Tick() {
            this.GetPages();
        }

        /// <summary>
        /// A non-blank user parameter restarts polling, including after a 2401 response stopped it.
        /// </summary>
        private void SetUserHandler(Object sender, IEventData eventData) {
            ModuleEventData md = eventData as ModuleEventData;
            if (md != null) {
                if (string.IsNullOrWhiteSpace(md.EventParams)) {
                    return;
                }

                this.InitTimer();
            }
        }
        /// <summary>
        /// PC模式删除页面过程中，会改动MateGlobal.Instance.CurrentFile,小Mate有自己的判断规则，所以，大Mate需要同步删除页面。
        /// PC模式发送数据过来就是数组 0,12,3
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventData"></param>
        private void PcModeDeleteWhiteBoardPage(Object sender, IEventData eventData) {
            // EventParams is a comma-separated list, and each entry is matched against page Id
            // rather than position, with unmatched entries skipped. The removal runs on the UI
            // thread and does nothing if no editor control or canvas exists yet.
            ModuleEventData moduleData = eventData as ModuleEventData;
            if (moduleData != null && moduleData.EventParams !=null && !String.IsNullOrEmpty(moduleData.EventParams)) {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                    if (EditControlValue == null) {
                        return;
                    }

                    WhiteBoardCanvas canvas = (WhiteBoardCanvas)EditControlValue.boardControl.DataContext;
                    if (canvas == null) {
                        return;
                    }

                    string[] deletePageIndex = moduleData.EventParams.Split(',');
                    for (int i = 0; i < deletePageIndex.Length; i++) {
                        String id = deletePageIndex[i] ;
                        SlidePage page = canvas.CurFile.SlidePages.FirstOrDefault(x => x.Id == id);
                        if (page != null) {
                            canvas.CurFile.SlidePages.RemovePage(page);
                            log.InfoFormat("PC模式删除页面了，大Mate中同步修改一下防止二次上传。pageID is  {0}", page.Id);
                        }
                    }
                }));
            }
        }
    }
}
