/*
 * Shows an Office or PDF document in a PDF viewer with a whiteboard canvas laid over it, and turns
 * Office files into PDF through a Word export helper before showing them. LoadDocument runs after
 * a short delay off the UI thread and picks ShowWord or ShowPdf by file type. The outcome is
 * reported through DocumentShowHelper state, dot-model calls and message windows, all keyed by
 * OpenFilePath. Viewer events drive the whiteboard's page count, page index and scroll position,
 * and whiteboard events drive the viewer's paging and scrolling, so the two stay in step.
 * Event-bus handlers add local or cloud images, with a retrying fetch for cloud images, and show
 * gesture tips. Closing normally hides the window instead of closing it, and Dispose resets the
 * window's state for the next document.
 */
using Com.Zenvelin.DocumentsShow.Events;
using Com.Zenvelin.DocumentsShow.Interaction.WebInteraction;
using Com.Zenvelin.DocumentsShow.Interaction.WebInteraction.Model;
using Com.Zenvelin.DocumentsShow.Models;
using Com.Zenvelin.DocumentsShow.TipWindows;
using Com.Zenvelin.DocumentsShow.UIControls;
using Com.Zenvelin.DocumentsShow.Utils;
using Com.Zenvelin.DocumentViewer.Controls;
using Com.Zenvelin.DocumentViewer.Models;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using Com.Zenvelin.WhiteBoard;
using EventCore;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.Controls.CommonTool;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using WdExportFormat = Microsoft.Office.Interop.Word.WdExportFormat;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Constant;
using static Com.Zenvelin.Internal.InkControl;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;
using DpiUtil = Com.Zenvelin.Utils.DpiUtil;
using Image = Com.Zenvelin.MateFiles.Shapes.Image;
using Shape = Com.Zenvelin.MateFiles.Shapes.Shape;
using System.Net;

namespace Com.Zenvelin.DocumentsShow.Windows
{
    /// <summary>
    /// DocumentShowWindow.xaml
    /// </summary>
    public partial class DocumentShowWindow : Window
    {
        /// <summary>
        /// Outcome of one open attempt. Blocken is chosen only when the file is reported damaged
        /// (PdfError.Damaged or OpenWordResults.Broken), and it leads to the "file is damaged"
        /// message instead of the general failure message.
        /// </summary>
        private enum OpenStates
        {
            Success, Blocken, Fail,
        }
        /// <summary>
        /// Created in the constructor from boardControl, the Word helper and the viewer. Thumbnail
        /// loading is started from the page list's scroll and load handlers and stopped on page
        /// list unload and in Dispose.
        /// </summary>
        private Utils.ShowThumbnailsHelper showThumbnailsHelper;
        /// <summary>
        /// Set after the first password prompt, so every later prompt for the same document shows
        /// the wrong-password text. Dispose clears it so the next document starts with a blank
        /// prompt.
        /// </summary>
        private bool isShowedPasswordWindow;
        /// <summary>
        /// Last thumbnail scroll index seen. PageList_ScrollChanged ignores repeats of it, and
        /// PageList_Loaded restarts thumbnail loading from it.
        /// </summary>
        private int scrollIndex;
        /// <summary>
        /// 用于调用关闭DocumentsShowWindow的判断
        /// </summary>
        public bool IsCloseing
        {
            // True when the flag has been set explicitly. Otherwise it is true when the window is
            // not shown while the viewer is still loading a PDF or Word is still opening, so a
            // window hidden in the middle of a load counts as closing.
            get
            {
                if (isCloseing)
                {
                    return true;
                }
                else
                {
                    return (!IsWindowShow) && (viewer.IsLoadingPDF || wordExportPdfHelper.IsOpeningWord);
                }
            }
            set { isCloseing = value; }
        }

        /// <summary>
        /// Viewer_PDFLoaded reads this field directly, so only the explicit flag stops it there,
        /// not the derived loading condition of the property.
        /// </summary>
        private bool isCloseing;
        /// <summary>
        /// 用于DotModel开始判断
        /// </summary>
        public string OpenFilePath = string.Empty;
        /// <summary>
        /// 关闭时隐藏窗体，不真正关闭
        /// </summary>
        public bool IsCloseToHideMode = true;

        public bool IsWindowShow
        {
            // Reads IsLoaded and IsVisible through ToolsHelper.DispatcherInvoke because
            // LoadDocument calls this from a background continuation, and WPF properties belong to
            // the UI thread. The captured local carries the answer out of the lambda.
            get
            {
                bool isWindowShow = false;
                ToolsHelper.DispatcherInvoke(() =>
                {
                    if (this.IsLoaded == true && this.IsVisible == true)
                    {
                        isWindowShow = true;
                    }
                });
                return isWindowShow;
            }
        }

        private WordExportPdfHelper wordExportPdfHelper = new WordExportPdfHelper();
        private CirclePointWindow circlePointWin;
        /// <summary>
        /// Builds the tip window lazily on first access, with this window as its owner and the
        /// "known" click handler attached. Setting it to null makes the next read build a fresh
        /// one. Every read refreshes the parent size it is given.
        /// </summary>
        private CirclePointWindow CirclePointWin
        {
            get
            {
                if (circlePointWin == null)
                {
                    circlePointWin = new CirclePointWindow();
                    circlePointWin.KnownClickEvent += CirclePointWin_KnownClickEvent;
                    circlePointWin.Owner = GetWindow(this);
                }
                // Before layout ActualHeight is 0, so the declared size scaled by DpiUtil.ScalSize
                // is used instead. For example, Height 1080 at a scale of 1.25 gives 1350.
                double parentHeight = this.ActualHeight == 0 ? (DpiUtil.ScalSize.Height * this.Height) : this.ActualHeight;
                double parentWidth = this.ActualWidth == 0 ? (DpiUtil.ScalSize.Width * this.Width) : this.ActualWidth;
                circlePointWin.parentHeight = parentHeight;
                circlePointWin.parentWidth = parentWidth;
                return circlePointWin;
            }
            set
            {
                circlePointWin = value;
            }
        }

        /// <summary>
        /// Public handle that is only read here. When the window hides on close,
        /// NativeMethods.ShowWindow restores that window to normal.
        /// </summary>
        public IntPtr WindowHandle = IntPtr.Zero;
        /// <summary>
        /// Retry counter shared by all cloud image fetches in SetAtomHref. It starts at 1, rises on
        /// each failure and is set back to 1 when the code gives up.
        /// </summary>
        private int downLoadCloudImgCount = 1;
        #region DocumentWindow
        /// <summary>
        /// InitializeComponent must run first because every later line touches XAML-defined
        /// elements. The constructor wires the window lifecycle, the viewer events and the
        /// whiteboard events. The thumbnail helper is built last because it needs both the Word
        /// helper and the viewer.
        /// </summary>
        public DocumentShowWindow()
        {
            InitializeComponent();
            boardCanvas.SetInkControlType(AppTypeEnum.DocShow);
            boardControl.Init(boardCanvas);
            boardCanvas.NeedUpdateThums = false;
            boardControl.SetCanShowDesktop(true);
            Loaded += DocumentShowWindow_Loaded;
            Unloaded += DocumentShowWindow_Unloaded;
            Closing += DocumentShowWindow_Closing;
            Closed += DocumentShowWindow_Closed;
            StateChanged += DocumentShowWindow_StateChanged;
            SizeChanged += DocumentShowWindow_SizeChanged;
            Activated += DocumentShowWindow_Activated;

            viewer.PDFLoaded += Viewer_PDFLoaded;
            viewer.PasswordRequired += Viewer_PasswordRequired;
            // Page index and roaming are routed events raised inside the viewer's panel, so they
            // are handled here by bubbling rather than through a viewer event.
            AddHandler(RGPdfPanel.PageIndexChangedEvent, new EventHandler<PageIndexChangedEventArgs>(OnDocumentPageIndexChanged));
            AddHandler(RGPdfPanel.PageRoamingEvent, new EventHandler<PageRoamingEventArgs>(OnDocumentPageRoaming));
            viewer.ExportPage += Viewer_ExportPage;

            boardCanvas.WhiteBoardChangePreEvent += BoardCanvas_WhiteBoardChangePreEvent;
            boardCanvas.WhiteBoardChangeNextEvent += BoardCanvas_WhiteBoardChangeNextEvent;
            boardCanvas.WhiteBoardChangeGotoPageEvent += BoardCanvas_WhiteBoardChangeGotoPageEvent;
            boardCanvas.RoamingEvent += BoardCanvas_RoamingEvent;
            boardCanvas.RoamingEndEvent += BoardCanvas_RoamingEndEvent;
            boardCanvas.MouseMove += BoardCanvas_MouseMove;
            boardCanvas.MouseClicked += BoardCanvas_MouseClicked;

            boardControl.OpenWhiteBoardAction = WhiteboardBackToDocumentHelper.Instance.OpenWhiteBoard;
            showThumbnailsHelper = new ShowThumbnailsHelper(boardControl, wordExportPdfHelper, viewer);
        }

        /// <summary>
        /// Opens OpenFilePath on a continuation 70 ms later, off the UI thread. The password is
        /// empty on the first try and is the value typed into the password window on retries. After
        /// the attempt, if the window is no longer shown, the document is released right away.
        /// </summary>
        public void LoadDocument(string password = "")
        {
            Task.Delay(70).ContinueWith(_ =>
            {
                // The window may have been closed during the delay, so nothing is opened then.
                if (IsCloseing)
                {
                    return;
                }
                try
                {
                    // Office files go through the Word-to-PDF conversion. Every other type is
                    // handed to the viewer as a PDF.
                    if (DocumentShowHelper.Instance.GetDocumentInfo(OpenFilePath).FileType == FileType.OFFICE)
                    {
                        ShowWord(password);
                    }
                    else
                    {
                        ShowPdf(password);
                    }
                    DocumentShowHelper.Instance.CloseFileOpenBoxWindow(OpenFilePath);
                }
                catch (Exception e)
                {
                    LogUtil.Log.Error("DocumentShowWindow LoadPdf Error: " + e);
                    // Failures are reported only while the window is not closing, so closing
                    // during a load shows no failure message.
                    if (!IsCloseing)
                    {
                        GernerMethod.SendDotModel(DotOperaType.ShowOpen, OpenFilePath, 0);
                        DocumentShowHelper.Instance.SetDocumentState(OpenFilePath, OpenDocumentStates.OpenFail);
                        DocumentShowHelper.Instance.ShowOpenMessageWindow("打开文件失败，请尝试其他方式打开", OpenFilePath);
                    }
                }
                ToolsHelper.DispatcherInvoke(() =>
                {
                    if (!this.IsWindowShow)
                    {
                        LogUtil.Log.Debug("DocumentShowWindow IsClose: " + OpenFilePath);
                        Dispose();
                        // Dispose sets the flag to true. Clearing it afterwards lets the same
                        // window load the next document.
                        IsCloseing = false;
                    }
                });
            });
        }

        public void SetPageCount(int count)
        {
            // Clamps the count to at least one page; for example, 0 becomes 1. It is called with
            // viewer.TotalPages and with 1 from Dispose.
            if (count < 1)
            {
                count = 1;
            }
            boardControl.CanAddPage(count < 1);
            boardCanvas.SetPageCount(count);
        }

        private void ShowPdf(string password = "")
        {
            // Maps the result of the load to the dot model (1 for success, 0 otherwise), the
            // document state and the message window the user sees.
            OpenStates isSuccess = ShowPdf(OpenFilePath, password, DocumentViewer.Models.DocumentType.Pdf);
            if (isSuccess == OpenStates.Fail)
            {
                GernerMethod.SendDotModel(DotOperaType.ShowOpen, OpenFilePath, 0);
                DocumentShowHelper.Instance.SetDocumentState(OpenFilePath, OpenDocumentStates.OpenFail);
                DocumentShowHelper.Instance.ShowOpenMessageWindow("打开文件失败，请尝试其他方式打开", OpenFilePath);
            }
            else if (isSuccess == OpenStates.Blocken)
            {
                GernerMethod.SendDotModel(DotOperaType.ShowOpen, OpenFilePath, 0);
                DocumentShowHelper.Instance.SetDocumentState(OpenFilePath, OpenDocumentStates.OpenFail);
                DocumentShowHelper.Instance.ShowOpenMessageWindow("该文件已损坏", OpenFilePath);
            }
            else if (isSuccess == OpenStates.Success)
            {
                GernerMethod.SendDotModel(DotOperaType.ShowOpen, OpenFilePath, 1);
            }
        }

        /// <summary>
        /// Runs LoadPdf on the UI thread. isStep picks the overload that takes pageCount, which is
        /// used for Word files that are exported a few pages at a time. A damaged-file PdfException
        /// gives Blocken, and any other exception gives Fail.
        /// </summary>
        private OpenStates ShowPdf(string path, string password = "", DocumentType documentType = DocumentType.Pdf, bool isStep = false, int pageCount = 0)
        {
            OpenStates isSuccess = OpenStates.Fail;
            ToolsHelper.DispatcherInvoke(() =>
            {
                try
                {
                    if (isStep)
                    {
                        viewer.LoadPdf(path, pageCount, password, documentType);
                    }
                    else
                    {
                        viewer.LoadPdf(path, password, documentType);
                    }
                    isSuccess = OpenStates.Success;
                }
                catch (Exception e)
                {
                    LogUtil.Log.Error(string.Format("DocumentShowWindow ShowPdf Error: {0}", e));
                    isSuccess = OpenStates.Fail;
                    if (e is PdfException && ((PdfException)e).Error == PdfError.Damaged)
                    {
                        isSuccess = OpenStates.Blocken;
                    }
                }
            });
            return isSuccess;
        }

        /// <summary>
        /// Opens the file with Word and exports it to PDF starting from page 1. Only when a partial
        /// export loads successfully is the Word document left open, because Viewer_ExportPage
        /// later asks the same helper for more pages. Every other outcome closes it.
        /// </summary>
        private void ShowWord(string password = "")
        {
            OpenStates isSuccess = OpenStates.Fail;
            try
            {
                var word = wordExportPdfHelper.OpenDocument(OpenFilePath, password);
                // If the window was hidden while Word was opening, the document is closed and the
                // method returns without reporting anything, so no message appears for a closed
                // window.
                if (IsWindowClose())
                {
                    wordExportPdfHelper.CloseDocument();
                    LogUtil.Log.Debug("ShowWord Window Is Close Return");
                    return;
                }
                //正常打开
                if (word == WordExportPdfHelper.OpenWordResults.Success)
                {
                    isSuccess = OpenStates.Success;
                    DocumentInfoModel documentInfoModel = DocumentShowHelper.Instance.GetDocumentInfo(OpenFilePath);
                    // The second argument is the page the export starts from. The state tells
                    // whether the whole file, only a first part, or nothing was exported.
                    var exportModel = wordExportPdfHelper.ExportForStep(WdExportFormat.wdExportFormatPDF, 1);
                    switch (exportModel.ExportStepState)
                    {
                        //全部转完再打开
                        case WordExportPdfHelper.ExportForStepStates.ExportAllSuccess:
                            isSuccess = ShowPdf(exportModel.ExportPath, "", DocumentType.Word);
                            wordExportPdfHelper.CloseDocument();
                            break;
                        //转一页后打开，循环
                        case WordExportPdfHelper.ExportForStepStates.ExportStepSuccess:
                            isSuccess = ShowPdf(exportModel.ExportPath, "", DocumentType.Word, true, exportModel.PageCount);
                            // A partial export keeps Word open only when the first part loaded, so
                            // that later parts can still be exported.
                            if (isSuccess != OpenStates.Success)
                            {
                                wordExportPdfHelper.CloseDocument();
                            }
                            break;

                        case WordExportPdfHelper.ExportForStepStates.ExportFail:
                            isSuccess = OpenStates.Fail;
                            wordExportPdfHelper.CloseDocument();
                            break;
                    }
                }
                else
                {
                    wordExportPdfHelper.CloseDocument();
                    isSuccess = OpenStates.Fail;
                    // A document Word reports as broken gets the damaged-file message. Every other
                    // open failure gets the general one.
                    if (word == WordExportPdfHelper.OpenWordResults.Broken)
                    {
                        isSuccess = OpenStates.Blocken;
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Log.Error(string.Format("DocumentShowWindow ShowWord Error: {0}", e));
                isSuccess = OpenStates.Fail;
                wordExportPdfHelper.CloseDocument();
            }
            // Reporting here mirrors ShowPdf(string), so the user sees the same messages for
            // Office files and PDFs.
            if (isSuccess == OpenStates.Fail)
            {
                GernerMethod.SendDotModel(DotOperaType.ShowOpen, OpenFilePath, 0);
                DocumentShowHelper.Instance.SetDocumentState(OpenFilePath, OpenDocumentStates.OpenFail);
                DocumentShowHelper.Instance.ShowOpenMessageWindow("打开文件失败，请尝试其他方式打开", OpenFilePath);
            }
            else if (isSuccess == OpenStates.Blocken)
            {
                GernerMethod.SendDotModel(DotOperaType.ShowOpen, OpenFilePath, 0);
                DocumentShowHelper.Instance.SetDocumentState(OpenFilePath, OpenDocumentStates.OpenFail);
                DocumentShowHelper.Instance.ShowOpenMessageWindow("该文件已损坏", OpenFilePath);
            }
            else if (isSuccess == OpenStates.Success)
            {
                GernerMethod.SendDotModel(DotOperaType.ShowOpen, OpenFilePath, 1);
            }
        }

        private bool IsWindowClose()
        {
            // True only when the window is loaded but not visible, which is how hide-on-close
            // leaves it. A window that was never loaded gives false, so this is not simply the
            // opposite of IsWindowShow.
            bool iswindowClose = false;
            ToolsHelper.DispatcherInvoke(() =>
            {
                if (this.IsLoaded == true && this.IsVisible == false)
                {
                    iswindowClose = true;
                }
            });
            return iswindowClose;
        }

        private void Dispose()
        {
            // Setting the flag first makes the IsCloseing checks in LoadDocument, the Closing
            // handler and Viewer_PDFLoaded stop their work while teardown runs. The flag is not
            // cleared here; each caller clears it afterwards.
            IsCloseing = true;
            try
            {
                DocumentShowHelper.Instance.SetDocumentState(OpenFilePath, OpenDocumentStates.Closing);
                DocumentInfoModel documentInfoModel = DocumentShowHelper.Instance.GetDocumentInfo(OpenFilePath);

                // Thumbnails stop before the viewer unloads so the helper no longer reads pages
                // from it. An exception in any step is logged and skips the steps after it.
                showThumbnailsHelper.StopLoadThumns();
                viewer.Unload();
                wordExportPdfHelper.CloseDocument();
                isShowedPasswordWindow = false;
                // The password and message windows are stored on the document info so they can be
                // closed here with the document.
                documentInfoModel.InputPasswordWindow?.Close();
                documentInfoModel.InputPasswordWindow = null;
                documentInfoModel.OpenMessageWindow?.Close();
                documentInfoModel.OpenMessageWindow = null;
                DocumentShowHelper.Instance.CloseFileOpenBoxWindow(OpenFilePath);
                WhiteboardBackToDocumentHelper.Instance.SlideShowEnd(documentInfoModel.DocumentWindowHanlde);
                DocumentShowHelper.Instance.CloseDocument(OpenFilePath);
                ResetWhiteBoard();
                SetPageCount(1);
            }
            catch (Exception e)
            {
                LogUtil.Log.Error("DocumentShowWindow Dispose Error: " + e);
            }
        }

        private void GotoPage(int index)
        {
            // The index is zero-based. Callers convert from the viewer's one-based page numbers.
            boardCanvas.OnlyChangeSlideIndexForPPT = index;
            boardControl.PageList.AdjustSelectSlidePageByIndex(index);
        }

        private void ShowPasswordWindow()
        {
            // Closes the progress box and asks for a password. A non-empty answer shows a new
            // progress box and reloads the document through LoadDocument with that password. An
            // empty answer, as on cancel, closes this window.
            DocumentShowHelper.Instance.CloseFileOpenBoxWindow(OpenFilePath);
            DocumentInfoModel documentInfoModel = DocumentShowHelper.Instance.GetDocumentInfo(OpenFilePath);
            InputPasswordWindow inputPasswordWindow = new InputPasswordWindow();
            inputPasswordWindow.OKCancelClickEvent += (s, p) =>
            {
                if (!string.IsNullOrEmpty(p))
                {
                    string fileName = Path.GetFileName(OpenFilePath);
                    documentInfoModel.FileOpenBoxWindow = new FileOpenBoxWindow();
                    documentInfoModel.FileOpenBoxWindow.ShowMsg(fileName, documentInfoModel.DocumentShowWindow);
                    LoadDocument(p);
                }
                else
                {
                    this.Close();
                }
            };
            documentInfoModel.InputPasswordWindow = inputPasswordWindow;
            string name = Path.GetFileName(OpenFilePath);
            // The prompt is blank the first time and shows "密码错误" on every later prompt until
            // Dispose clears isShowedPasswordWindow.
            inputPasswordWindow.ShowWindow(this, name, isShowedPasswordWindow ? "密码错误" : "");
            isShowedPasswordWindow = true;
        }

        #region 事件处理
        private void InitEventBus()
        {
            // Registered in Loaded. UnInitEvent must unregister exactly the same keys and handlers
            // in Unloaded, or the handlers keep firing for an unloaded window.
            EventBus.Instance.Register<ImageEventData>(AddImg);
            EventBus.Instance.Register<BackgroundEventData>(SetBackground);
            EventBus.GetInstance().Register(18L, ShowGestureHandler);
            EventBus.GetInstance().Register(130L, OneStrokeSetHandler);
            EventBus.GetInstance().Register(16L, ShowAppPicHandler);
        }

        private void UnInitEvent()
        {
            EventBus.Instance.UnRegister<ImageEventData>(AddImg);
            EventBus.Instance.UnRegister<BackgroundEventData>(SetBackground);
            EventBus.GetInstance().UnRegister(18L, ShowGestureHandler);
            EventBus.GetInstance().UnRegister(130L, OneStrokeSetHandler);
            EventBus.GetInstance().UnRegister(16L, ShowAppPicHandler);
        }

        private void SetBackground(object sender, IEventData eventData)
        {
            // The background changes only while the canvas is in pointer mode. Other strings go
            // through BrushConverter, which accepts named colors and hex values and throws on text
            // it cannot parse.
            if (boardCanvas.IsPointer)
            {
                BackgroundEventData variables = eventData as BackgroundEventData;
                if (variables != null)
                {
                    LogUtil.Log.Debug("设置背景颜色为：" + variables.BackColor);
                    if (variables.BackColor.Equals("Transparent") && boardCanvas.Background != Brushes.Transparent)
                    {
                        boardCanvas.Background = Brushes.Transparent;
                    }
                    else
                    {
                        BrushConverter brushConverter = new BrushConverter();
                        Brush brush = (Brush)brushConverter.ConvertFromString(variables.BackColor);
                        boardCanvas.Background = brush;
                    }
                }
            }
        }

        private void ResetWhiteBoard()
        {
            // Split view is left before the current file is disposed and the pages are cleared.
            // Viewer_PDFLoaded calls this so strokes from the previous document do not stay on the
            // new one.
            if (boardCanvas.IsSplitView)
            {
                boardCanvas.IsSplitView = false;
            }
            boardCanvas.CurFile.Dispose();
            boardCanvas.ClearAllPages(true);
            boardCanvas.ResetWhiteBoard();
            boardControl.HideLicensedTip();
        }

        private void ShowGestureHandler(object sender, IEventData eventData)
        {
            // Dispatches on the EventParams text. Empty parameters or other event types are
            // ignored.
            if (eventData is ModuleEventData variables && !string.IsNullOrEmpty(variables.EventParams))
            {
                switch (variables.EventParams)
                {
                    case "smartCircle":
                        DataModel.UserModel login = GlobalProperty.Instance.UserInfo;
                        if (!string.IsNullOrEmpty(GlobalProperty.Instance.Token))
                        {
                            // The tip shows only for a logged-in user whose per-user "smartCircle"
                            // flag is not stored as true. SetUserPointConfig stores that flag once
                            // the user clicks the "known" button.
                            var isChecked = GlobalConfig.GetParams("smartCircle" + login.Id.ToString(), null);
                            if (isChecked == null || (bool)isChecked != true)
                            {
                                // An existing tip that is hidden while its owner is visible and
                                // not minimized is dropped so a fresh one is built. A tip that is
                                // visible, or whose owner is hidden or minimized, ends the
                                // handler.
                                if (circlePointWin != null)
                                {
                                    if (circlePointWin.IsVisible == false && circlePointWin.Owner != null
                                        && circlePointWin.Owner.IsVisible == true
                                        && circlePointWin.Owner.WindowState != WindowState.Minimized)
                                    {
                                        CirclePointWin = null;
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }

                                // Each read of CirclePointWin also refreshes the parent size it is
                                // given. The tip is shown only over a visible owner that is not
                                // minimized.
                                if (CirclePointWin.IsVisible == false && CirclePointWin.Owner != null
                                && CirclePointWin.Owner.IsVisible == true
                                && CirclePointWin.Owner.WindowState != WindowState.Minimized)
                                {
                                    boardControl.CloseAllNotification();
                                    CirclePointWin.Show();
                                }
                            }
                        }
                        break;

                    case "oneStroke":
                        // Saves the flag under a per-user key and sends it over the pipe before
                        // the notifications and the gesture popup are closed.
                        GlobalConfig.SetParams("oneStroke" + GlobalProperty.Instance.UserInfo.Id.ToString(), true);
                        PipeInterfaces.Instances().SendSetUserConfig("oneStroke", true);
                        boardControl.CloseAllNotification();
                        boardControl.HideGesturePopup();
                        break;

                    case "oneStrokeShow":
                        boardControl.CloseAllNotification();
                        // Null-conditional because the tip may never have been created.
                        circlePointWin?.Hide();
                        break;
                }
            }
        }

        private void ShowAppPicHandler(object sender, IEventData eventData)
        {
            try
            {
                LogUtil.Log.Debug("DocumentShowWindow ShowAppPicHandler Begin");
                if (eventData is ModuleEventData variables)
                {
                    // EventParams is a JSON object whose AppPicPath value is itself a JSON array
                    // string, and only its first entry is used. For example,
                    // {"AppPicPath":"[\"123\"]","IsOpenResourceToWb":true} becomes "123,IsCloud".
                    // If the IsOpenResourceToWb key is absent, no image is added. Parse errors are
                    // logged.
                    Dictionary<string, object> data = JsonConvert.DeserializeObject<Dictionary<string, object>>(variables.EventParams);
                    object appPicPath = null;
                    object isOpenResourceToWb_obj = null;
                    if (data.TryGetValue("AppPicPath", out appPicPath))
                    {
                        bool isOpenResourceToWb = false;
                        if (data.TryGetValue("IsOpenResourceToWb", out isOpenResourceToWb_obj))
                        {
                            isOpenResourceToWb = Convert.ToBoolean(isOpenResourceToWb_obj);
                            string[] urlList = JsonConvert.DeserializeObject<string[]>(appPicPath.ToString());
                            if (urlList.Length > 0)
                            {
                                string img = urlList[0];
                                if (isOpenResourceToWb)
                                {
                                    // The marker makes AddImg treat the entry as a cloud image id
                                    // rather than a local path.
                                    img = img + ",IsCloud";
                                }
                                ImageEventData imageEventData = new ImageEventData(img);
                                AddImg(sender, imageEventData);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("DocumentShowWindow ShowAppPicHandler Error: " + ex.ToString());
            }
        }

        private void AddImg(object sender, IEventData eventData)
        {
            // Only the active window takes the image, so when several document windows exist only
            // the focused one adds it.
            if (!this.IsActive)
            {
                LogUtil.Log.Debug("DocumentShowWindow AddImg window.IsActive Is Not Active Return");
                return;
            }
            if (eventData is ImageEventData variables)
            {
                if (variables.ImgPath.Contains(",IsCloud"))
                {
                    // The id must parse as a long. A placeholder atom is added at once, and the
                    // address request continues in SetAtomHref with the atom and the id packed
                    // into the state array.
                    string imgId = variables.ImgPath.Replace(",IsCloud", "");
                    IAtom atom = boardCanvas.AddCloudImages(imgId);

                    //请求云图片地址
                    MateWebInterfaces.Main.GetImageToWhriteBoard(long.Parse(imgId)).
                        ContinueWith(SetAtomHref, new object[] { atom, imgId });

                    NativeMethods.SetForegroundWindow(WindowUtil.GetWindowHandle(GetWindow(this)));
                }
                else
                {
                    // Local paths are added directly. Both branches then bring this window to the
                    // foreground.
                    boardCanvas.AddImages(false, true, variables.ImgPath);
                    NativeMethods.SetForegroundWindow(WindowUtil.GetWindowHandle(GetWindow(this)));
                }
            }
        }

        private void SetAtomHref(Task<ResultBase<CloudImgModel>> obj, object status)
        {
            // The state array holds the placeholder atom at index 0 and the id string at index 1,
            // as packed by AddImg and by the retry below.
            Atom atom = ((object[])status)[0] as Atom;
            //获取云图片地址成功
            if (obj.Result.Success && atom != null)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (atom.Shape as Image).Href = obj.Result.Content.FileId;
                    //设置图片大小
                    if (obj.Result.Content.Width > (int)Image.AddOneImgSize.Width || obj.Result.Content.Height > (int)Image.AddOneImgSize.Height)
                    {
                        // Scales by the larger of the width and height ratios so the image fits
                        // the default size with its aspect ratio kept. For example, with a
                        // 1600x900 image and a default of 800x600, the ratios are 2 and 1.5, so 2
                        // is used and the result is 800x450.
                        var scaleCount = (double)obj.Result.Content.Width / (int)Image.AddOneImgSize.Width;
                        double scaleHv = Math.Max((double)obj.Result.Content.Height / (int)Image.AddOneImgSize.Height, scaleCount);
                        (atom.Shape as Image).Height = (int)Math.Round(obj.Result.Content.Height / scaleHv);
                        (atom.Shape as Image).Width = (int)Math.Round(obj.Result.Content.Width / scaleHv);
                        (atom.Shape as Image).Dirty = true;
                        // The atom is stored in slide units, so the shape size is divided by the
                        // canvas scale SlideScal.
                        atom.Height = (int)Math.Round((obj.Result.Content.Height / scaleHv) / boardCanvas.SlideScal);
                        atom.Width = (int)Math.Round((obj.Result.Content.Width / scaleHv) / boardCanvas.SlideScal);
                    }
                    else
                    {
                        atom.Height = (int)Math.Round(obj.Result.Content.Height / boardCanvas.SlideScal);
                        atom.Width = (int)Math.Round(obj.Result.Content.Width / boardCanvas.SlideScal);
                    }
                    // Starts the download of the pixels now that Href holds the file id. The image
                    // keeps its loading state until WriteImage finishes.
                    UpdateSource(atom);
                    (atom.Shape as Image).UpdateGeometry();
                    // Clearing the selection first forces a real change, so the selection is
                    // rebuilt around the resized atom.
                    boardCanvas.SelectAtom = null;
                    boardCanvas.SelectAtom = atom;
                    DispatcherHelper.DoEvents();
                    boardCanvas.RefleshSeletion(true);
                }));
            }
            else
            {
                LogUtil.Log.Debug("打开资源添加云图片到白板失败， 重新添加：" + obj.Result.Message);
                downLoadCloudImgCount++;
                // The code gives up on a network error, a 404, or when the counter passes 3.
                // Because the counter starts at 1 and rises before this check, the third failure
                // takes it to 4, so there are at most three requests in all.
                if (MateWebInterfaces.Main.IsNetError || obj.Result.Code == (int)HttpStatusCode.NotFound || downLoadCloudImgCount > 3)
                {
                    downLoadCloudImgCount = 1;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (atom != null)
                        {
                            (atom.Shape as Image).IsErrorImage = true;
                            (atom.Shape as Image).IsDownLoading = false;
                            (atom.Shape as Image).ImageSource = null;
                            atom.Dirty = true;
                            boardCanvas.UpdateCanvas(false);
                            DispatcherHelper.DoEvents();
                            // The error image stays visible for 3 seconds and is then removed.
                            Task.Delay(3000).ContinueWith(t =>
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    // The atom is deleted only if it is still on the current page,
                                    // because the page may have changed or the user may already
                                    // have deleted it.
                                    if (boardCanvas.CurPage.Atoms.Contains(atom))
                                    {
                                        boardCanvas.Delete(atom.Id, false);
                                    }
                                    boardCanvas.UpdateCanvas(false);
                                    boardCanvas.RefleshSeletion(true);
                                });
                            });
                        }
                    }));
                }
                else
                {
                    // Retries with the same atom and id, so the next failure or success comes back
                    // through this method.
                    MateWebInterfaces.Main.GetImageToWhriteBoard(long.Parse((string)((object[])status)[1])).
                    ContinueWith(SetAtomHref, new object[] { ((object[])status)[0], ((object[])status)[1] });
                }
            }
        }

        private void UpdateSource(IAtom atom)
        {
            // Downloads the pixels only when the image has no source yet. IsDownLoading is set
            // before the request, and cleared at once if no task comes back.
            Image image = atom.Shape as Image;
            if (image == null)
            {
                return;
            }
            if (image.ImageSource == null)
            {
                image.IsDownLoading = true;
                Task<Stream> task = MateWebInterfaces.Main.GetUrlImage(image.Href);
                if (task != null)
                {
                    task.ContinueWith(WriteImage, atom);
                }
                else
                {
                    image.IsDownLoading = false;
                }
            }
        }

        private void WriteImage(Task<Stream> obj, object state)
        {
            LogUtil.Log.Debug("WriteImage Begin…………");
            // Continuation of the download started in UpdateSource. It writes the stream to the
            // temp images folder as "<atomId>.png" and records that name in BakFile, then redraws
            // the canvas on the UI thread.
            IAtom atom = state as IAtom;
            if (atom == null)
            {
                LogUtil.Log.Error("WriteImage Error: State Not is Shapes.Image");
                return;
            }
            Shape shape = atom.Shape;
            Image image = shape as Image;
            if (image == null)
            {
                LogUtil.Log.Error("WriteImage Error: State Not is Shapes.Image");
                return;
            }
            if (obj.IsCompleted)
            {
                string filename = null;
                try
                {
                    if (obj.IsFaulted || obj.Result == null)
                    {
                        LogUtil.Log.Error("WriteImage Error: Result Is Null", obj.Exception);
                        return;
                    }
                    var stream = obj.Result;
                    var folderPath = Path.Combine(FileConstants.TempFolder, "images");
                    FileUtil.CreateDirectory(folderPath);
                    image.BakFile = atom.Id + ".png";
                    filename = Path.Combine(folderPath, image.BakFile);
                    // Create truncates, so a shorter download over an existing file with the
                    // same atom id leaves no old trailing bytes.
                    using (FileStream fileStream = new FileStream(filename, FileMode.Create))
                    {
                        stream.CopyTo(fileStream);
                    }

                    try
                    {
                        // A download under 2048 bytes that starts with "{" is taken as a JSON
                        // error reply instead of an image. Its message is logged, the file is
                        // deleted and no redraw happens.
                        if (new FileInfo(filename).Length < 2048)
                        {
                            string fileText = FileUtil.ReadFile(filename, System.Text.Encoding.UTF8);
                            if (fileText.StartsWith("{"))
                            {
                                var result = JsonConvert.DeserializeObject<ResultBase<string>>(fileText);
                                LogUtil.Log.Error(result.Message);
                                FileUtil.DeleteFile(filename, true);
                                return;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogUtil.Log.Error("WriteImage ReadFile Error: ", e);
                    }

                    // Marking the shape dirty makes the canvas reload it from BakFile on the next
                    // update.
                    shape.Dirty = true;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        image.IsDownLoading = false;
                        boardCanvas.UpdateCanvas(false);
                    }));
                }
                catch (Exception e)
                {
                    LogUtil.Log.Error("WriteImage", e);
                    // A failure after the file was created deletes the partly written file.
                    if (filename != null)
                    {
                        FileUtil.DeleteFile(filename, true);
                    }
                }
                finally
                {
                    image.IsDownLoading = false;
                    LogUtil.Log.Debug("WriteImage End:" + filename + "…………");
                }
            }
            else
            {
                LogUtil.Log.Error("WriteImage", obj.Exception);
            }
            // Also cleared on this path so an incomplete task does not leave the image marked as
            // loading.
            image.IsDownLoading = false;
        }

        /// <summary>
        /// 点击了知道了按钮后，上传本地全局配置给服务器
        /// </summary>
        private void SetUserPointConfig(string pointKey)
        {
            try
            {
                // The local flag is stored under the same per-user key ShowGestureHandler checks.
                // The server call is awaited with Wait, which blocks the calling thread, so
                // CirclePointWin_KnownClickEvent runs this through BasicUtil.SetThreads.
                GlobalConfig.SetParams(pointKey + GlobalProperty.Instance.UserInfo.Id.ToString(), true);
                MateWebInterfaces.Main.SetUserConfig(pointKey, true).Wait();
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("SetUserPointConfig:" + ex);
            }
        }

        private void OneStrokeSetHandler(object sender, IEventData eventData)
        {
            if (string.IsNullOrEmpty(GlobalProperty.Instance.Token) == false)
            {
                // Only a logged-in user's current one-stroke setting is forwarded over the pipe.
                PipeInterfaces.Instances().SendSetUserConfig("oneStrokeOn", GlobalNotifyProperty.IsEnableOneStroke);
            }
        }

        #endregion

        /// <summary>
        /// 设置横向/竖向屏幕显示比例
        /// </summary>
        private void SetVerticalOrHorizontalShow()
        {
            // Chooses the thumbnail layout from the aspect ratio of the third page (index 2). With
            // no document, or fewer than three pages, the default Uniform layout is used.
            if (viewer.Document == null)
            {
                boardControl.PageList.SetVerticalOrHorizontalShow(true, true, true, Stretch.Uniform, "#F5F5F5");
                return;
            }
            if (viewer.Document.PageSizes.Count < 3)
            {
                boardControl.PageList.SetVerticalOrHorizontalShow(true, true, true, Stretch.Uniform, "#F5F5F5");
                return;
            }
            Size pageSize = viewer.Document.PageSizes[2];
            double ratio = pageSize.Width / pageSize.Height;
            double squareRatio = 1d;
            double nineSixteenRatio = 9 / 16d;
            // Landscape pages (ratio above 1) get the first two flags false and UniformToFill.
            // Portrait pages no narrower than 9:16 get UniformToFill; for example, an A4 page at
            // 595/842 ≈ 0.707 lands here. Narrower pages, and pages with a ratio of exactly 1, get
            // Uniform.
            if (ratio > squareRatio)
            {
                boardControl.PageList.SetVerticalOrHorizontalShow(false, false, true, Stretch.UniformToFill, "#F5F5F5");
            }
            else if (ratio < squareRatio && ratio >= nineSixteenRatio)
            {
                boardControl.PageList.SetVerticalOrHorizontalShow(true, true, true, Stretch.UniformToFill, "#F5F5F5");
            }
            else
            {
                boardControl.PageList.SetVerticalOrHorizontalShow(true, true, true, Stretch.Uniform, "#F5F5F5");
            }
        }

        #endregion

        #region WindowEvent
        private void DocumentShowWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!double.IsNaN(this.ActualWidth) && !double.IsNaN(this.ActualHeight))
            {
                var parentWidth = this.ActualWidth;
                // mainGrid always stays 1920 wide, and its height is scaled by the same factor to
                // keep the window's shape. For example, a 1280x720 window gives a factor of 1.5
                // and a height of 1080.
                double scaleCount = 1920 / parentWidth;
                double gridHeight = this.ActualHeight * scaleCount;
                this.mainGrid.Width = 1920;
                this.mainGrid.Height = gridHeight;
            }
            else
            {
                this.mainGrid.Width = 1920;
                this.mainGrid.Height = 1080;
            }
        }

        private void DocumentShowWindow_Activated(object sender, EventArgs e)
        {
            // Records that a document window is the active one for the dot model.
            GlobalConfig.CurrentActivateWindowTypeForDot = "Document";
        }

        private void DocumentShowWindow_Closing(object sender, CancelEventArgs e)
        {
            LogUtil.Log.Debug(OpenFilePath ?? "");
            // A close already in progress goes ahead without running Dispose again.
            if (IsCloseing)
            {
                return;
            }
            Dispose();
            // In hide mode, the close is cancelled and the window is hidden, and the window behind
            // WindowHandle is shown again. Otherwise the close goes on, and Closed runs Dispose a
            // second time.
            if (IsCloseToHideMode)
            {
                this.Hide();
                NativeMethods.ShowWindow(WindowHandle, WindowState.Normal);
                e.Cancel = true;
            }
            // Cleared so the next LoadDocument on this reused window is not treated as closing.
            IsCloseing = false;
        }

        private void DocumentShowWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Adds the extra tool, labels the close button, binds the user info, registers the
            // event-bus handlers and hooks the page list. Unloaded undoes the registrations and
            // hooks.
            boardControl.AddExtTool(new UIControls.Altimeter(), false);
            this.boardCanvas.UserHead.btnClose.Content = "结束放映";
            this.boardControl.SetUserBinding(new Binding() { Source = GlobalProperty.Instance, Path = new PropertyPath("UserInfo"), Mode = BindingMode.OneWay });
            InitEventBus();

            boardControl.PageList.ScrollChanged += PageList_ScrollChanged;
            boardControl.PageList.Loaded += PageList_Loaded;
            boardControl.PageList.Unloaded += PageList_Unloaded;

            this.UpdateLayout();
        }

        private void DocumentShowWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            UnInitEvent();
            boardControl.PageList.ScrollChanged -= PageList_ScrollChanged;
            boardControl.PageList.Loaded -= PageList_Loaded;
            boardControl.PageList.Unloaded -= PageList_Unloaded;
        }

        private void DocumentShowWindow_Closed(object sender, EventArgs e)
        {
            Dispose();
            this.IsCloseing = false;
            LogUtil.Log.Debug(OpenFilePath ?? "");
        }

        private void Viewer_PDFLoaded(object sender, EventArgs e)
        {
            // Uses the field, not the property, so only an explicit close stops this setup.
            if (isCloseing)
            {
                return;
            }
            // Clears the old whiteboard, lines up its roaming origin with the viewer at the
            // current zoom, and matches the page count to the document before fitting and choosing
            // the thumbnail layout. The document is then marked Opened and the progress box
            // closed.
            ResetWhiteBoard();
            boardCanvas.UpdatePageRoaming(viewer, 0, 0, viewer.CurrentZoom);
            SetPageCount(viewer.TotalPages);
            viewer.ZoomType = ZoomType.FitBest;
            SetVerticalOrHorizontalShow();
            DocumentShowHelper.Instance.SetDocumentState(OpenFilePath, OpenDocumentStates.Opened);
            DocumentShowHelper.Instance.CloseFileOpenBoxWindow(OpenFilePath);
        }

        private void Viewer_PasswordRequired(object sender, PasswordRequiredEventArgs e)
        {
            // Cancels the viewer's own prompt with an empty password and shows this window's
            // prompt later through BeginInvoke, so this handler returns first. An answer then
            // reloads the document through LoadDocument.
            DocumentShowHelper.Instance.SetDocumentState(OpenFilePath, OpenDocumentStates.InputPassword);
            e.Password = string.Empty;
            e.Cancel = true;
            ToolsHelper.DispatcherBeginInvoke(() =>
            {
                ShowPasswordWindow();
            });
        }

        private void BoardCanvas_WhiteBoardChangePreEvent(object sender, EventArgs e)
        {
            viewer.GotoPreviousPage();
        }

        private void BoardCanvas_WhiteBoardChangeGotoPageEvent(object sender, int e)
        {
            // The whiteboard index is zero-based and the viewer's page number is one-based; for
            // example, index 0 goes to page 1.
            viewer.GotoPage(e + 1);
        }

        private void BoardCanvas_WhiteBoardChangeNextEvent(object sender, EventArgs e)
        {
            viewer.GotoNextPage();
        }

        private void OnDocumentPageIndexChanged(object sender, PageIndexChangedEventArgs e)
        {
            // The reverse conversion: viewer page 3 selects whiteboard index 2.
            GotoPage(e.NewValue - 1);
        }

        //翻页，缩放滚动条的响应事件
        private void OnDocumentPageRoaming(object sender, PageRoamingEventArgs e)
        {
            // The whiteboard is moved by the negated viewer offset at the same zoom, so strokes
            // stay over the same document content.
            boardCanvas.UpdatePageRoaming(sender, -e.Offset.X, -e.Offset.Y, e.ZoomValue);
        }

        private void WordExportPdfHelper_PasswordRequired(object sender, WordExportPdfHelper.PasswordRequiredEventArgs e)
        {
            // Handles a Word password request the same way as Viewer_PasswordRequired.
            DocumentShowHelper.Instance.SetDocumentState(OpenFilePath, OpenDocumentStates.InputPassword);
            e.Password = string.Empty;
            e.Cancel = true;
            ToolsHelper.DispatcherBeginInvoke(() =>
            {
                ShowPasswordWindow();
            });
        }

        #region 翻页事件
        private void Viewer_ExportPage(object sender, int e)
        {
            // The viewer asks for pages from e onwards. Each successful partial export is appended
            // on the UI thread, with the one-based StartPageIndex turned into a zero-based index.
            // Other export states are ignored.
            var result = wordExportPdfHelper.ExportForStep(WdExportFormat.wdExportFormatPDF, e);
            //转一页后打开，循环
            if (result.ExportStepState == WordExportPdfHelper.ExportForStepStates.ExportStepSuccess)
            {
                ToolsHelper.DispatcherInvoke(() =>
                {
                    viewer.ContinuePdf(result.ExportPath, result.StartPageIndex - 1);
                });
            }
        }
        #endregion

        private void CirclePointWin_KnownClickEvent(object sender, RoutedEventArgs e)
        {
            // The tip is hidden and the flag is saved on another thread, because
            // SetUserPointConfig blocks on the server call. The window is then activated again.
            CirclePointWin.Hide();
            BasicUtil.SetThreads(SetUserPointConfig, "smartCircle");
            Activate();
        }

        private void DocumentShowWindow_StateChanged(object sender, EventArgs e)
        {
            // Any state other than minimized is forced back to Maximized, so restoring from
            // minimized returns to full screen. The result of GetDocumentInfo is discarded.
            if (this.WindowState != WindowState.Minimized)
            {
                DocumentShowHelper.Instance.GetDocumentInfo(OpenFilePath);
                this.WindowState = WindowState.Maximized;
            }
        }
        /// <summary>
        /// 响应白板翻页动作
        /// </summary>
        private void BoardCanvas_RoamingEvent(object sender, Com.Zenvelin.WhiteBoard.RoamingEventArgs e)
        {
            // Gestures on the whiteboard drive the viewer's scroll and zoom, the reverse of
            // OnDocumentPageRoaming.
            viewer.SetPanelScrollOffset(e.Offset.X, e.Offset.Y, e.Scale, e.ScaleCenter, (int)e.RoamType);
        }

        private void BoardCanvas_RoamingEndEvent(object sender, EventArgs e)
        {
            viewer.RoamingEndResetVerticalOffset();
        }

        /// <summary>
        /// 鼠标移动
        /// </summary>
        private void BoardCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Page links are checked on hover (false) only when no touch is over the window, Ctrl
            // is up and no mouse button is pressed, so drawing and dragging do not trigger link
            // checks.
            bool ctrlIsDown = (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
            if (!this.TouchesOver.Any() && !ctrlIsDown && e.LeftButton == MouseButtonState.Released &&
                e.RightButton == MouseButtonState.Released && e.MiddleButton == MouseButtonState.Released)
            {
                viewer.CheckPageLink(e.GetPosition(viewer), false);
            }
        }

        /// <summary>
        /// 鼠标点击事件
        /// </summary>
        private void BoardCanvas_MouseClicked(object sender, InputEventArgs e)
        {
            // Mouse and stylus clicks are mapped to viewer coordinates and passed with true, so
            // the link under the point is followed.
            if (e is MouseEventArgs mouseTouch)
            {
                viewer.CheckPageLink(mouseTouch.GetPosition(viewer), true);
            }
            else if (e is StylusEventArgs stylusTouch)
            {
                viewer.CheckPageLink(stylusTouch.GetPosition(viewer), true);
            }
        }
        #endregion

        #region 右侧缩略图
        private void PageList_ScrollChanged(object sender, ScrollIndexEventArgs e)
        {
            // Repeated events for the same index do not restart thumbnail loading.
            if (scrollIndex == e.ScrollIndex)
            {
                return;
            }
            scrollIndex = e.ScrollIndex;
            showThumbnailsHelper.StartLoadThums(e.ScrollIndex, OpenFilePath);
        }

        private async void PageList_Loaded(object sender, RoutedEventArgs e)
        {
            await Task.Delay(800);//缩放动画
            showThumbnailsHelper.StartLoadThums(scrollIndex, OpenFilePath);
        }

        private void PageList_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops thumbnail loading while the page list is not in the tree. PageList_Loaded
            // restarts it from scrollIndex.
            showThumbnailsHelper.StopLoadThumns();
        }
        #endregion
    }
}
