/*
 * Hosts a whiteboard canvas and toolbar that sit over a running PPT slide show and pass page, key
 * and tool events to the PPT side through PPTMsgDeal, tagged with PPTMateKey. Event-bus handlers
 * are registered in Loaded and removed in Unloaded. Images arriving from the PPT side are added
 * either from a local path or as cloud placeholders. A cloud placeholder goes through SetAtomHref,
 * then UpdateSource, then WriteImage, and the canvas is updated back on the dispatcher. A
 * smart-circle hint window is created lazily and shown at most once per user. Closing is
 * intercepted, and the window is reset and hidden rather than destroyed.
 */
using Com.Zenvelin.Constant;
using static Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using static Com.Zenvelin.Internal.InkControl;
using Com.Zenvelin.MateAddin.Dictionaries;
using Com.Zenvelin.DocumentsShow.Models;
using Com.Zenvelin.DocumentsShow.Events;
using Com.Zenvelin.MateAddin.Interaction.WebInteraction;
using Com.Zenvelin.DocumentsShow.Interaction.WebInteraction;
using Com.Zenvelin.DocumentsShow.Interaction.WebInteraction.Model;
using Com.Zenvelin.DocumentsShow.UIControls;
using Com.Zenvelin.MateAddin.Utils; 
using Com.Zenvelin.DocumentsShow.Utils;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard;
using Com.Zenvelin.WhiteBoard.PPTAddInEvent;
using EventCore; 
using Newtonsoft.Json;
using RG.WPF.Toolkit.Controls.CommonTool;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// WhiteBoardWin.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteBoardWindow : Window
    {
        /// <summary>
        /// Set to true when OnClosing starts and back to false only after the delayed hide has run
        /// on the dispatcher, so it stays true for the whole hide sequence.
        /// </summary>
        public bool IsClosing = false;

        /// <summary>
        /// 上次滚动到的指标
        /// </summary>
        private int scrollIndex = 0;
        #region 智能画圆
        /// <summary>
        /// 智能画圆Windows
        /// </summary>
        private CirclePointWindow circlePointWin = null;

        /// <summary>
        /// Creates the hint window on first access, subscribes its click handler once and makes
        /// this window its owner. Every get refreshes the parent size. Before layout, ActualHeight
        /// is 0, so the size falls back to the declared size times ScreenUtil.ScalSize, e.g. Height
        /// 600 at a factor of 1.5 gives 900.
        /// </summary>
        public CirclePointWindow CirclePointWin
        {
            get
            {
                if (circlePointWin == null)
                {
                    circlePointWin = new CirclePointWindow();
                    circlePointWin.KnownClickEvent += CirclePointWin_KnownClickEvent;
                    circlePointWin.Owner = Window.GetWindow(this);
                }

                var height = ActualHeight == 0 ? ScreenUtil.ScalSize.Height * Height : ActualHeight;
                var width = ActualWidth == 0 ? ScreenUtil.ScalSize.Width * Width : ActualWidth;
                circlePointWin.parentHeight = height;
                circlePointWin.parentWidth = width;
                return circlePointWin;
            }
            set { circlePointWin = value; }
        }

        #endregion

        public IntPtr OwnerWindow = IntPtr.Zero;

        public string PPTMateKey = "";

        //处理PPT->Mate添加图片
        private void AddImg(object sender, IEventData eventData)
        {
            // Only the active whiteboard window takes the image, so an inactive or hidden instance
            // ignores the broadcast event.
            if (!IsActive)
            {
                return;
            }
            ImageEventData imageEventData = eventData as ImageEventData;
            if (imageEventData != null)
            {
                // A path carrying the ",IsCloud" marker is a cloud image id, e.g. "12345,IsCloud"
                // becomes "12345" and is parsed as a long. A placeholder atom is added first, then
                // the server lookup starts with the state array [atom, id, attempts = 1] that
                // SetAtomHref reads back.
                if (imageEventData.ImgPath.Contains(",IsCloud"))
                {
                    var imgId = imageEventData.ImgPath.Replace(",IsCloud", "");
                    IAtom atom = boardCanvas.AddCloudImages(imgId);
                    MateWebInterfaces.Main.GetImageToWhriteBoard(long.Parse(imgId), atom.Id)
                        .ContinueWith(SetAtomHref, new object[] { atom, imgId, 1 });
                    // Brings this window to the foreground after the image is added.
                    NativeMethods.SetForegroundWindow(WindowUtil.GetWindowHandle(Window.GetWindow(this)));
                }
                else
                {
                    // A plain local path is added to the canvas directly, with no download step.
                    boardCanvas.AddImages(false, true, imageEventData.ImgPath);
                    NativeMethods.SetForegroundWindow(WindowUtil.GetWindowHandle(Window.GetWindow(this)));
                }
            }
        }

        /// <summary>
        /// Continuation of the cloud lookup, so it may run off the UI thread, which is why canvas
        /// work below is posted with Dispatcher.BeginInvoke. The state array layout is [0] atom,
        /// [1] image id, [2] attempt count.
        /// </summary>
        private void SetAtomHref(Task<Web.Model.ResultBase<CloudImgModel>> obj, object status)
        {
            var attempts = (int)((object[])status)[2];
            var atom = ((object[])status)[0] as Atom;
            // On success the shape's Href is set to the returned FileId, and that Href is what
            // UpdateSource downloads.
            if (obj.Result.Success && atom != null)
            {
                (atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).Href = obj.Result.Content.FileId;

                //图片大尺寸缩略处理
                if (obj.Result.Content.Width > (int)Com.Zenvelin.MateFiles.Shapes.Image.AddOneImgSize.Width || obj.Result.Content.Height > (int)Com.Zenvelin.MateFiles.Shapes.Image.AddOneImgSize.Height)
                {
                    // Both ratios are taken against the size limit, and the larger one is used as
                    // the divisor. This way both sides fit and the aspect ratio is kept. For a
                    // limit of 800x600, a 1600x600 image gives wp 2 and hp 1, so it becomes
                    // 800x300.
                    var wp = ((double)obj.Result.Content.Width / (int)Com.Zenvelin.MateFiles.Shapes.Image.AddOneImgSize.Width);
                    var hp = ((double)obj.Result.Content.Height / (int)Com.Zenvelin.MateFiles.Shapes.Image.AddOneImgSize.Height);
                    var imgSp = Math.Max(hp, wp);
                    (atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).Height = (int)Math.Round(obj.Result.Content.Height / imgSp);
                    (atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).Width = (int)Math.Round(obj.Result.Content.Width / imgSp);
                    (atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).Dirty = true;

                    // The atom's own size is kept equal to the shape's scaled size so selection
                    // bounds match the drawn image.
                    atom.Height = (int)Math.Round(obj.Result.Content.Height / imgSp);
                    atom.Width = (int)Math.Round(obj.Result.Content.Width / imgSp);
                }
                // Starts the actual byte download now that Href is known. It runs only when the
                // shape has no ImageSource yet.
                UpdateSource(atom);
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    atom.Shape?.UpdateGeometry();
                    // Clearing SelectAtom before setting it makes the setter see a change even if
                    // this atom was already selected, so the selection is redrawn.
                    boardCanvas.SelectAtom = null;
                    boardCanvas.SelectAtom = atom;
                    boardCanvas.RefleshSeletion(true);
                    DispatcherHelper.DoEvents();
                }));
            }
            else
            {
                LogUtil.Log.Debug($"打开资源添加云图片到白板失败， 重新添加：{obj.Result.Message}");
                // Gives up on a network error, a 404 or a count above 3, and retries otherwise.
                // Starting from 1, the counter goes 2 (retry), 3 (retry), 4 (give up), so at most
                // three lookups are made in total.
                attempts++;
                if (MateWebInterfaces.Main.IsNetError || obj.Result.Code == 404 || attempts > 3)
                {
                    // On giving up, the placeholder is shown as an error image and redrawn. Three
                    // seconds later it is removed.
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (atom != null)
                        {
                            (atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).IsErrorImage = true;
                            (atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).IsDownLoading = false;
                            (atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).ImageSource = null;
                            atom.Dirty = true;
                            boardCanvas.UpdateCanvas(false);
                            DispatcherHelper.DoEvents();
                            Task.Delay(3000).ContinueWith(t =>
                            {
                                Dispatcher.Invoke(() =>
                                {
                                    // The atom is deleted only if it is still on the current page,
                                    // so a page switch or a manual delete in the meantime is left
                                    // alone.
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
                    // Retries with the same atom and id and the incremented count, chaining back
                    // into this method.
                    MateWebInterfaces.Main.GetImageToWhriteBoard(long.Parse(((object[])status)[1] + ""), atom.Id).ContinueWith(SetAtomHref, new object[] { ((object[])status)[0], ((object[])status)[1], attempts });
                }
            }
        }

        /// <summary>
        /// Downloads bitmap data only for Image shapes that have no ImageSource yet. IsDownLoading
        /// is raised for the fetch and cleared at once when GetUrlImage returns no task. WriteImage
        /// finishes the job.
        /// </summary>
        public void UpdateSource(IAtom atom)
        {
            if (!(atom.Shape is Com.Zenvelin.MateFiles.Shapes.Image image))
            {
                return;
            }
            if (image.ImageSource == null)
            {
                image.IsDownLoading = true;
                var stream = MateWebInterfaces.Main.GetUrlImage(image.Href);
                if (stream != null)
                {
                    stream.ContinueWith(WriteImage, atom);
                }
                else
                {
                    image.IsDownLoading = false;
                }
            }
        }

        /// <summary>
        /// Saves the downloaded stream as "&lt;atomId&gt;.png" in the images folder, then marks the
        /// image dirty and redraws on the dispatcher. Each path that gets past the shape check
        /// clears IsDownLoading.
        /// </summary>
        private void WriteImage(Task<Stream> obj, object state)
        {
            LogUtil.Log.Debug("WriteImage Begin…………");
            IAtom atom = state as IAtom;
            if (atom == null)
            {
                LogUtil.Log.Error("WriteImage Error: State Not is Shapes.Image");
                return;
            }
            Shape shape = atom.Shape;
            if (!(shape is Com.Zenvelin.MateFiles.Shapes.Image image))
            {
                LogUtil.Log.Error("WriteImage Error: State Not is Shapes.Image");
                return;
            }
            if (obj.IsCompleted)
            {
                string path = null;
                try
                {
                    if (obj.IsFaulted || obj.Result == null)
                    {
                        LogUtil.Log.Error("WriteImage Error: Result Is Null", obj.Exception);
                        image.IsDownLoading = false;
                        return;
                    }
                    Stream stream = obj.Result;
                    // The file name depends only on the atom id, e.g. atom "a1" writes "a1.png",
                    // so a repeated download for the same atom overwrites the same file.
                    image.BakFile = atom.Id + ".png";
                    path = Path.Combine(FileConstants.ImagesFolder, image.BakFile);
                    FileUtil.CreateDirectory(FileConstants.ImagesFolder);

                    // Create truncates, so no trailing bytes of an older, longer file remain.
                    using (var fileStream = new FileStream(path, FileMode.Create))
                    {
                        stream.CopyTo(fileStream);
                    }
                    try
                    {
                        // A file under 2048 bytes that begins with "{" is treated as a JSON error
                        // reply from the server rather than image data. Its message is logged and
                        // the file is deleted, so no broken image is drawn.
                        if (new FileInfo(path).Length < 2048)
                        {
                            string fileContent = FileUtil.ReadFile(path, System.Text.Encoding.UTF8);
                            if (fileContent.StartsWith("{"))
                            {
                                var tempResult = JsonConvert.DeserializeObject<Web.Model.ResultBase<string>>(fileContent);
                                LogUtil.Log.Error(tempResult.Message);
                                FileUtil.DeleteFile(path, true);
                                image.IsDownLoading = false;
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // If this check itself fails, the error is logged and the file is kept and
                        // treated as an image.
                        LogUtil.Log.Error("WriteImage ReadFile Error: ", ex);
                    }

                    // Marking the image Dirty makes the next UpdateCanvas reload it from BakFile.
                    image.Dirty = true;
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        image.IsDownLoading = false;
                        boardCanvas.UpdateCanvas(false);
                    }));
                }
                catch (Exception ex)
                {
                    // Any failure while writing deletes the partial file, if its path was already
                    // set.
                    LogUtil.Log.Error("WriteImage", ex);
                    if (path != null)
                    {
                        FileUtil.DeleteFile(path, true);
                    }
                }
                finally
                {
                    LogUtil.Log.Debug($"WriteImage End:{path}…………");
                }
            }
            else
            {
                LogUtil.Log.Error("WriteImage", obj.Exception);
            }
            image.IsDownLoading = false;
        }

        /// <summary>
        /// Sets up the canvas for overlay use, with a transparent background, no roaming and no
        /// thumbnail updates. It then wires window and toolbar events. The event-bus handlers are
        /// registered later, in Loaded.
        /// </summary>
        public WhiteBoardWindow()
        {
            InitializeComponent();
            boardCanvas.SetInkControlType(AppTypeEnum.CrossPlatForm);
            boardControl.Init(boardCanvas);
            IsVisibleChanged += WhiteBoardWindow_IsVisibleChanged;
            boardCanvas.CanRoaming = false;
            boardCanvas.NeedUpdateThums = false;
            boardCanvas.BgColor = Colors.Transparent;
            this.boardControl.SetCanShowDesktop(true);
            Loaded += WhiteBoardWindow_Loaded;
            Unloaded += WhiteBoardWindow_Unloaded;
            Deactivated += WhiteBoardWindow_Deactivated;
            boardControl.ControlToolHide += BoardControl_ControlToolHide;
            StateChanged += WhiteBoardWindow_StateChanged;
            ScreenUtil.UpdateWindowSize(this);
            SizeChanged += WhiteBoardWindow_SizeChanged;

            // The toolbar's open-whiteboard action is routed to WhiteboardBackToPPTHelper.
            boardControl.OpenWhiteBoardAction = WhiteboardBackToPPTHelper.Instance.OpenWhiteBoard;
            PreviewKeyDown += WhiteBoardWindow_PreviewKeyDown;
        }

        public void SetContent(FileContent fileContent)
        {
            boardCanvas.CurFile = fileContent;
        }
        /// <summary>
        /// Adding pages is allowed only when the count is below 1, e.g. 0 enables it and 5 disables
        /// it.
        /// </summary>
        public void SetPageCount(int count)
        {
            boardControl.CanAddPage(count < 1);
            boardCanvas.SetPageCount(count);
        }

        /// <summary>
        /// If the window is not loaded yet, the handle is only stored.
        /// WhiteBoardWindow_IsVisibleChanged applies it when the window is shown.
        /// </summary>
        public void SetOwner(IntPtr hwnd)
        {
            OwnerWindow = hwnd;
            LogUtil.Log.Debug("SetOwner:" + IsLoaded);
            if (IsLoaded)
            {
                WindowUtil.SetOwnerHandle(this, OwnerWindow);
            }
        }

        public void SetThums(string fileName, int slideIndex = -1)
        {
            boardControl.SetThums(fileName, slideIndex);
        }


        /// <summary>
        /// 隐藏翻页工具
        /// </summary>
        /// <param name="isHide"></param>
        public void HidePageList(bool isHide)
        {
            boardControl.HidePageList(isHide);
        }

        /// <summary>
        /// Applies a background only while the canvas is in pointer mode. "Transparent" takes a
        /// shortcut when the current brush differs. Other strings go through BrushConverter, which
        /// accepts color names and "#RRGGBB"/"#AARRGGBB" forms.
        /// </summary>
        public void SetBackground(object sender, IEventData eventData)
        {
            if (boardCanvas.IsPointer && eventData is BackgroundEventData eventDataBackgroud)
            {
                LogUtil.Log.Debug($"设置背景颜色为：{eventDataBackgroud.BackColor}");
                if (eventDataBackgroud.BackColor.Equals("Transparent") && this.boardCanvas.Background != Brushes.Transparent)
                {
                    boardCanvas.Background = Brushes.Transparent;
                    return;
                }

                var bc = new BrushConverter();
                var brush = (Brush)bc.ConvertFromString(eventDataBackgroud.BackColor);
                boardCanvas.Background = brush;
            }
        }

        /// <summary>
        /// Drops the canvas selection whenever the window loses activation.
        /// </summary>
        private void WhiteBoardWindow_Deactivated(object sender, EventArgs e)
        {
            boardCanvas.CleanSelect();
        }


        /// <summary>
        /// Every state change except minimizing tells the PPT side that the whiteboard is showing.
        /// </summary>
        private void WhiteBoardWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState != WindowState.Minimized)
            {
                PPTMsgDeal.Instance.SendMateMsgToPPT(PPTMateKey, MateAddinToPPTMsgTypes.WhiteBoardWin_WhiteboardShow, string.Empty);
            }
        }


        /// <summary>
        /// Stores the "don't show again" flag locally under the key plus the user id, then waits
        /// synchronously for the server update. Errors are only logged.
        /// </summary>
        private void SetUserPointConfig(string pointKey)
        {
            try
            {

                GlobalConfig.SetParams(pointKey + GlobalProperty.Instance.UserInfo.Id, true);
                MateWebInterfaces.Main.SetUserConfig(pointKey, true).Wait();
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("SetUserPointConfig:" + ex);
            }
        }

        /// <summary>
        /// Does nothing without a login token. Otherwise it pushes the current one-stroke setting
        /// through the pipe.
        /// </summary>
        private void OneStrokeSetHandler(object sender, IEventData eventData)
        {
            if (string.IsNullOrEmpty(GlobalProperty.Instance.Token))
            {
                return;
            }

            PipeInterfaces.Instances().SendSetUserConfig("oneStrokeOn",
                GlobalNotifyProperty.IsEnableOneStroke, null);
        }

        /// <summary>
        /// Dispatches on the event's parameter string. Unknown or empty parameters are ignored.
        /// </summary>
        private void ShowGestureHandler(object sender, IEventData eventData)
        {
            if (eventData is ModuleEventData data)
            {
                if (string.IsNullOrEmpty(data.EventParams))
                {
                    return;
                }
                string param = data.EventParams;
                switch (param)
                {
                    // The hint is offered only to a logged-in user who has not dismissed it
                    // before. That flag is written by SetUserPointConfig under "smartCircle" plus
                    // the user id.
                    case "smartCircle":
                        {
                            if (string.IsNullOrEmpty(GlobalProperty.Instance.Token))
                            {
                                break;
                            }
                            object isNotShowCircleAgain = GlobalConfig.GetParams($"smartCircle{GlobalProperty.Instance.UserInfo.Id}");
                            if (isNotShowCircleAgain != null && (bool)isNotShowCircleAgain)
                            {
                                break;
                            }
                            // A hint window that is hidden while its owner is visible and not
                            // minimized is discarded, so the property getter below builds a fresh
                            // one.
                            if (this.circlePointWin != null)//画bug后台先进来
                            {
                                if (!this.circlePointWin.IsVisible
                                    && this.circlePointWin.Owner != null
                                    && this.circlePointWin.Owner.IsVisible
                                    && this.circlePointWin.Owner.WindowState != WindowState.Minimized)
                                {
                                    circlePointWin = null;
                                }
                            }

                            // Reading CirclePointWin here creates the window if needed. Showing is
                            // skipped when the window is already visible or the owner is hidden or
                            // minimized.
                            if (CirclePointWin.IsVisible
                                || CirclePointWin.Owner == null
                                || !CirclePointWin.Owner.IsVisible
                                || CirclePointWin.Owner.WindowState == WindowState.Minimized)
                            {
                                break;
                            }
                            boardControl.CloseAllNotification();
                            LogUtil.Log.Debug("Prepare To Show CirclePointWin: " + ActualWidth);
                            // isCirclePointWinPreShow blocks a second show while an earlier
                            // request is still waiting in dq.
                            if (isCirclePointWinPreShow)
                            {
                                LogUtil.Log.Debug("CirclePointWin Already Pre Show");
                                return;
                            }
                            // Before layout, ActualWidth is 0, so dq waits on a worker thread for
                            // a real width before showing.
                            if (ActualWidth <= 0 || ActualWidth == double.NaN)
                            {
                                isCirclePointWinPreShow = true;
                                Task.Run(dq);
                            }
                            else
                            {
                                isCirclePointWinPreShow = true;
                                CirclePointWin.Show();
                                LogUtil.Log.Debug("CirclePointWin Show");
                                isCirclePointWinPreShow = false;
                            }
                        }

                        break;
                    case "oneStroke":

                        // Records the one-stroke flag locally per user, sends it through the pipe
                        // and closes the open popups.
                        GlobalConfig.SetParams($"oneStroke{GlobalProperty.Instance.UserInfo.Id}", true);
                        PipeInterfaces.Instances().SendSetUserConfig("oneStroke", true, null);
                        boardControl.CloseAllNotification();
                        boardControl.HideGesturePopup();
                        break;
                    case "oneStrokeShow":
                        boardControl.CloseAllNotification();
                        // Uses the field rather than the property so that no hint window is
                        // created just to hide it.
                        this.circlePointWin?.Hide();
                        break;
                }
            }
        }

        /// <summary>
        /// A click on the hint hides it, persists the dismissal on another thread through
        /// SetUserPointConfig and returns focus to the board.
        /// </summary>
        private void CirclePointWin_KnownClickEvent(object sender, RoutedEventArgs e)
        {
            CirclePointWin.Hide();
            BasicUtil.SetThreads<string>(SetUserPointConfig, "smartCircle");
            Activate();
        }

        #region IsVisibleChanged

        /// <summary>
        /// Each time the window becomes visible, it reapplies the native owner, offers the
        /// smart-circle hint and takes activation.
        /// </summary>
        private void WhiteBoardWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Equals(e.NewValue, true))
            {
                LogUtil.Log.Debug("WhiteBoardWindow_IsVisibleChanged:");
                WindowUtil.SetOwnerHandle(this, OwnerWindow);

                ShowGestureHandler(null, new ModuleEventData(ModuleMsgType.ShowGesture, "smartCircle"));

                Activate();
            }
        }

        #endregion

        #region Unloaded
        /// <summary>
        /// Mirrors WhiteBoardWindow_Loaded. It removes the bus handlers and the page-list handlers
        /// that Loaded added.
        /// </summary>
        private void WhiteBoardWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            UnInitEvent();

            boardControl.PageList.ScrollChanged -= PageList_ScrollChanged;
            boardControl.PageList.Loaded -= PageList_Loaded;
            boardControl.PageList.Unloaded -= PageList_Unloaded;
        }

        #endregion

        #region Loaded
        /// <summary>
        /// Runs once the visual tree exists. It picks the pen tool when GlobalConfig.IsScreen is
        /// true, sets gestures, binds user info, hooks the page list and registers the event-bus
        /// handlers.
        /// </summary>
        private void WhiteBoardWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LogUtil.Log.Debug("WhiteBoardWindow_Loaded:");
            boardControl.AddExtTool(new Altimeter(), false);
            boardCanvas.SetActiveTool((GlobalConfig.IsScreen == true ? "pen" : null));
            Constants.IsPPT = true;
            boardCanvas.UserHead.btnClose.Content = "结束放映";
            boardCanvas.SetInkControlType(AppTypeEnum.CrossPlatForm);
            boardCanvas.SetEnabledGestures(Constants.GestureEnableList);

            boardControl.SetUserBinding(new Binding("UserInfo")
            {
                Source = GlobalProperty.Instance,
                Mode = BindingMode.OneWay
            });
            boardControl.PageList.ScrollChanged += PageList_ScrollChanged;
            boardControl.PageList.Loaded += PageList_Loaded;
            boardControl.PageList.Unloaded += PageList_Unloaded;
            InitEventBus();
            ShowGestureHandler(null, new ModuleEventData(ModuleMsgType.ShowGesture, "smartCircle"));
            HidePageList(true);
            // With no user info, an empty token is sent through the pipe.
            if (GlobalProperty.Instance.UserInfo.IsEmpty())
            {
                PipeInterfaces.Instances().SendToken("");
            }
        }

        #endregion

        /// <summary>
        /// Cancels the real close so this instance can be reused. It resets the board, moves the
        /// window above the screen (Top = -Height, e.g. -800 for a height of 800) and notifies the
        /// PPT side. After about 80 ms it hides both the WPF window and the native handle, then
        /// clears IsClosing.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            IsClosing = true;
            e.Cancel = true;
            WindowState = WindowState.Normal;
            Top = -Height;
            if (boardCanvas.IsSplitView)
            {
                boardCanvas.IsSplitView = false;
            }

            // The current file is disposed before its pages are cleared and the board is reset.
            boardCanvas.CurFile.Dispose();
            boardCanvas.ClearAllPages(true);
            boardCanvas.ResetWhiteBoard();
            boardControl.HideLicensedTip();
            WindowState = WindowState.Normal;

            PPTMsgDeal.Instance.SendMateMsgToPPT(PPTMateKey, MateAddinToPPTMsgTypes.WhiteboardWin__Close, string.Empty);
            Task.Run(() =>
            {
                Thread.Sleep(80);
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    Hide();
                    NativeMethods.ShowWindow(new WindowInteropHelper(this).Handle, NativeMethods.WindowState.Hide);
                    LogUtil.Log.Debug("OnClosing:WhiteboardWin()");
                    IsClosing = false;
                }));
            });
        }

        /// <summary>
        /// Waits 800 ms, then starts slide image generation from the last scrolled index.
        /// </summary>
        private async void PageList_Loaded(object sender, RoutedEventArgs e)
        {
            await Task.Delay(800);
            PPTMsgDeal.Instance.StartPowerPointImage(this, scrollIndex);
        }

        private void PageList_Unloaded(object sender, RoutedEventArgs e)
        {
            PPTMsgDeal.Instance.StopPowerPointImage(this);
        }

        /// <summary>
        /// Repeated reports of the same index are ignored. A new index restarts image generation
        /// from that slide.
        /// </summary>
        private void PageList_ScrollChanged(object sender, ScrollIndexEventArgs e)
        {
            if (scrollIndex == e.ScrollIndex)
            {
                return;
            }
            scrollIndex = e.ScrollIndex;
            PPTMsgDeal.Instance.StartPowerPointImage(this, e.ScrollIndex);
        }

        /// <summary>
        /// Down, PageDown (Key.Next) and Right go to the next slide. Up, PageUp (Key.Prior) and
        /// Left go to the previous one. Escape calls Close, which OnClosing turns into a hide.
        /// Handled keeps the keys from reaching the controls.
        /// </summary>
        public void WhiteBoardWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (
            e.Key == Key.Down ||
            e.Key == Key.Next ||
            e.Key == Key.Next ||
            e.Key == Key.Right)
            {
                LogUtil.Log.Debug(
                string.Format("PPT WhiteBoardWindow KeyDown Next{0}: Key: {1}", PPTMateKey, e.Key));
                PPTMsgDeal.Instance.Next(PPTMateKey);
                e.Handled = true;
            }
            if (
            e.Key == Key.Up ||
            e.Key == Key.Prior ||
            e.Key == Key.Prior ||
            e.Key == Key.Left)
            {
                LogUtil.Log.Debug(
                string.Format("PPT WhiteBoardWindow KeyDown Previous{0}: Key: {1}", PPTMateKey, e.Key));
                PPTMsgDeal.Instance.Previous(PPTMateKey);
                e.Handled = true;
            }
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            // Any exception from the native call is swallowed, so a mouse move never fails.
            base.OnPreviewMouseMove(e);
            try
            {
                NativeMethods.ShowCursor(1);//得到系统鼠标光标的显示计数器,以取消之前调用ShowCursor().
            }
            catch { }
        }

        #region EVENT
        /// <summary>
        /// Two handlers are registered by event type and two by message id. UnInitEvent must remove
        /// exactly the same set.
        /// </summary>
        private void InitEventBus()
        {
            EventBus.Instance.Register<ImageEventData>(AddImg);
            EventBus.Instance.Register<BackgroundEventData>(SetBackground);
            EventBus.GetInstance().Register(ModuleMsgType.ShowGesture, ShowGestureHandler);
            EventBus.GetInstance().Register(130, OneStrokeSetHandler);
        }

        private void UnInitEvent()
        {
            EventBus.Instance.UnRegister<ImageEventData>(AddImg);
            EventBus.Instance.UnRegister<BackgroundEventData>(SetBackground);
            EventBus.GetInstance().UnRegister(ModuleMsgType.ShowGesture, ShowGestureHandler);
            EventBus.GetInstance().UnRegister(130, OneStrokeSetHandler);
        }
        #endregion
        /// <summary>
        /// Forwards the toolbar's hide to the PPT side.
        /// </summary>
        private void BoardControl_ControlToolHide(object sender, EventArgs e)
        {
            PPTMsgDeal.Instance.SendMateMsgToPPT(PPTMateKey, MateAddinToPPTMsgTypes.WhiteBoard_ToolHide, "");
        }

        /// <summary>
        /// Keeps an existing hint window's parent size current without creating one.
        /// </summary>
        private void WhiteBoardWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.circlePointWin != null)
            {
                this.circlePointWin.parentHeight = ActualHeight;
                this.circlePointWin.parentWidth = ActualWidth;
            }
        }

        private void boardCanvas_WhiteBoardChangePreEvent(object sender, EventArgs e)
        {
            // Previous sends false with -1, next sends true with -1 and go-to sends true with the
            // target index, all under PPTMateKey.
            WhiteBoardChangePageEventArgs eventArgs = new WhiteBoardChangePageEventArgs(false, -1);
            PPTMsgDeal.Instance.WhiteBoardChangePage(PPTMateKey, eventArgs);
        }

        private void boardCanvas_WhiteBoardChangeNextEvent(object sender, EventArgs e)
        {
            WhiteBoardChangePageEventArgs eventArgs = new WhiteBoardChangePageEventArgs(true, -1);
            PPTMsgDeal.Instance.WhiteBoardChangePage(PPTMateKey, eventArgs);
        }

        private void boardCanvas_WhiteBoardChangeGotoPageEvent(object sender, int e)
        {
            WhiteBoardChangePageEventArgs eventArgs = new WhiteBoardChangePageEventArgs(true, e);
            PPTMsgDeal.Instance.WhiteBoardChangePage(PPTMateKey, eventArgs);
        }

        /// <summary>
        /// True from the moment a hint show is requested until CirclePointWin.Show has run.
        /// </summary>
        private bool isCirclePointWinPreShow = false;
        private void dq()
        {
            // Polls the width on the UI thread every 100 ms from the worker thread. It then shows
            // the hint on the UI thread and clears the pending flag.
            while (Dispatcher.Invoke(() => ActualWidth <= 0 || ActualWidth == double.NaN))
            {
                Thread.Sleep(100);
            }
            ToolsHelper.DispatcherInvoke(() =>
            {
                CirclePointWin.Show();
                LogUtil.Log.Debug("CirclePointWin Show Task");
                isCirclePointWinPreShow = false;
            });
        }
    }
}
