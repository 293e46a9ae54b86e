/*
 * Code-behind for a camera window that pairs a live document-camera preview (camControl) with a
 * whiteboard canvas, where page 0 is a transparent camera page and each later page holds one
 * captured photo. Hardware key messages, device plug events and toolbar clicks flow through
 * DoSomethingByKey, OnDevicePlugedIn and ToolTakePhoto_TakePhotoClick into StartPlay, TakePhoto
 * and ReturnTakePhoto. A finished capture comes back through CamControl_CapturePhotoEnd into
 * AddImage, which appends the page, its thumbnail, its PhotoMap entry and its PhotoTransforms
 * entry. Strokes drawn on a displayed photo queue their page for thumbnail regeneration by a
 * dispatcher timer, and deleting a .jpeg in the user photo folder removes the matching page. The
 * session is persisted by Save when the window closes and rebuilt by ReStrartIni when it becomes
 * visible; MainWindow_Loaded registers the bus handlers and creates photoList, toolSetting,
 * toolTakePhoto and thumbsTimer, which many other members use.
 */
using Altimeter.Models;
using Com.Zenvelin.AppInteraction.Dictionaries;
using Com.Zenvelin.AppInteraction.Event;
using Com.Zenvelin.AppInteraction.Models;
using Com.Zenvelin.AppInteraction.UIControls;
using Com.Zenvelin.AppInteraction.Windows;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Event;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Timer = System.Timers.Timer;
using DisPlayEvenArgs = System.EventArgs;

namespace Com.Zenvelin.AppInteraction.Windows
{
    /// <summary>
    /// 摄像头播放窗口
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Backing field for CanOpenTestWin; null means the value has not yet been read from
        /// Constants.IsTest.
        /// </summary>
        private bool? canOpenTestWin;

        /// <summary>
        /// Native handle read through a new WindowInteropHelper on each access; it is IntPtr.Zero
        /// until the window's HWND exists, which DoSomethingByKey checks before acting on a device
        /// plug-in.
        /// </summary>
        public IntPtr CurrentWinPrt
        {
            get { return new WindowInteropHelper(this).Handle; }
        }

        /// <summary>
        /// Gates the Ctrl+T test window in MainWindow_KeyDown. The first read copies
        /// Constants.IsTest into the field, a value assigned through the setter takes precedence,
        /// and assigning null makes the next read copy Constants.IsTest again.
        /// </summary>
        public bool? CanOpenTestWin
        {
            get
            {
                if (!canOpenTestWin.HasValue)
                {
                    canOpenTestWin = Constants.IsTest;
                }
                return canOpenTestWin;
            }
            set { canOpenTestWin = value; }
        }

        /// <summary>
        /// Timer that drains thumbsSlidePages and regenerates photo thumbnails; it is created in
        /// MainWindow_Loaded, so it is null before the window has loaded.
        /// </summary>
        DispatcherTimer thumbsTimer;
        public DispatcherTimer ThumbsTimer => thumbsTimer;

        public ToolSetting ToolSetting
        {
            get
            {
                return this.toolSetting;
            }
        }
        /// <summary>
        /// Take-photo toolbar button created in MainWindow_Loaded; its click either captures or
        /// returns to preview, depending on camControl.IsPlaying.
        /// </summary>
        ToolTakePhoto toolTakePhoto;
        public ToolTakePhoto TakePhotoControl
        {
            get
            {
                return toolTakePhoto;
            }
        }

        /// <summary>
        /// Owner handle stored by SetOwner and only applied later, when MainWindowVisibled calls
        /// WindowUtil.SetOwnerHandle.
        /// </summary>
        private IntPtr ownerWindow = IntPtr.Zero;

        private readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 构造方法
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Constants.IsAltimeter = true;
            InitEvent();

            // The whiteboard chrome is bound to the canvas here, but the pages themselves are only
            // created later by InitCameraPage in MainWindow_Loaded.
            altimeterWhiteBoardControl.Init(boardCanvas);

            // Display changes and session unlocks both restart the preview, through
            // SystemEvents_DisplaySettingsChanged and SystemEvents_SessionSwitch.
            ScreenUtil.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            //监听用户锁屏解锁事件
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Each call adds another SizeChanged subscription, so calling Init more than once
            // makes Window_SizeChanged run several times per resize.
            SizeChanged += Window_SizeChanged;
        }

        /// <summary>
        /// Appends a captured photo file as the new last page. Page 0 is the camera page, so after
        /// the append SlidesCount - 1 is both the new page's index and the photo count. That index
        /// keys the thumbnail, the slide counters and PhotoTransforms, while PhotoMap is keyed by
        /// photoList.TotalPicCount - 1.
        /// </summary>
        public async Task AddImage(string fileName)
        {
            // A missing file is only logged and the method returns with the board unchanged.
            if (!File.Exists(fileName))
            {
                log.Error($"{fileName}文件不存在...");
                return;
            }

            //声笔拍照增强
            boardCanvas.AddPageWithoutGoto(-1);

            // Strokes drawn on the camera page are the source; cloning leaves page 0 untouched
            // while its atoms are copied onto the new photo page.
            SlidePage clone = boardCanvas.CurFile.SlidePages[0].CloneUsedByCreatThumb();
            // A file name containing "New" marks a photo that is not enhanced: no strokes are
            // carried over, its stored rotation is 0 and it is displayed right away at the end.
            bool isEnhance = !Path.GetFileName(fileName).Contains("New");
            if (isEnhance)
            {
                foreach (var atom in clone.Atoms.Where(p => p.Shape is LineShape))
                {
                    LineShape shape = atom.Shape as LineShape;
                    // Only top-level line strokes are copied; shapes with a ParentId and geometry
                    // shapes stay on the camera page.
                    if (string.IsNullOrEmpty(shape.ParentId) && !(atom.Shape is GeometryShape))
                    {
                        Rect rect = GetBounds(camControl.PhotoShow, camControl);
                        // The pivot for scaling is the centre of the displayed photo, expressed in
                        // canvas coordinates.
                        Point centerPoint = camControl.PhotoShow.TranslatePoint(new Point(camControl.PhotoShow.ActualWidth / 2, camControl.PhotoShow.ActualHeight / 2), boardCanvas);

                        //图片实际绘制中心点
                        Point sourcePoint = new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);

                        Matrix m = Matrix.Identity;
                        m.RotateAt(camControl.rt.Angle, centerPoint.X, centerPoint.Y);
                        MatrixTransform mt1 = new MatrixTransform(m);
                        Rect cr = mt1.TransformBounds(new Rect(camControl.PhotoShow.RenderSize));

                        double scale1 = cr.Height / camControl.ActualHeight;
                        m.ScaleAt(1 / scale1, 1 / scale1, centerPoint.X, centerPoint.Y);

                        // Size of the image as drawn. For a quarter-turn rotation, width and
                        // height are swapped so that the ratio below is taken along the displayed
                        // width.
                        camControl.GetDrawSize(out double dWidth, out double dHeight);
                        // C# % keeps the sign, so -90 and -270 must be listed as well; for example
                        // 450 gives 90 and -450 gives -90, and both cause a swap.
                        double angle = camControl.UnAiRotation % 360;
                        if (angle == -90 || angle == 90 || angle == 270 || angle == -270)
                        {
                            double temp = dWidth;
                            dWidth = dHeight;
                            dHeight = temp;
                        }

                        // Ratio of on-screen width to drawn width. A PhotoShow 960 wide showing an
                        // image drawn 1920 wide gives 0.5, so with ScaleX 1 the stroke is enlarged
                        // 2x below, taking screen strokes into image coordinates.
                        scale1 = camControl.PhotoShow.ActualWidth / dWidth;

                        Rect r = GetBounds(camControl.PhotoShow, camControl);
                        // Offset of the drawn image centre from the fixed point (960, 540); the
                        // stroke is moved by the negative of this offset after scaling.
                        Vector moveOffset = sourcePoint - new Point(960, 540);

                        // Dividing also by the camera control's own ScaleTransform undoes any zoom
                        // applied to the preview.
                        shape.Scale(1 / scale1 / camControl.st.ScaleX, 1 / scale1 / camControl.st.ScaleY, centerPoint, centerPoint);
                        shape.MoveTo(-moveOffset.X, -moveOffset.Y);//需要移动一下； 支持偏离移动

                        // The atom is marked dirty and its geometry rebuilt before invalidating,
                        // so it re-renders with the new transform before it is added to the last
                        // page.
                        atom.Dirty = true;
                        shape.UpdateGeometry();
                        atom.InvalidateVisual();

                        boardCanvas.CurFile.SlidePages[boardCanvas.SlidesCount - 1].AddShape(atom);
                    }
                }
            }

            // The last page is rendered once, after all copied atoms have been added.
            boardCanvas.CurFile.SlidePages[boardCanvas.SlidesCount - 1].Render();

            altimeterWhiteBoardControl.SetThums(fileName, boardCanvas.SlidesCount - 1);

            altimeterWhiteBoardControl.ChangeSlideCount(boardCanvas.SlidesCount - 1);
            photoList.ScollToBottom();
            altimeterWhiteBoardControl.ChangeSlideIndex(boardCanvas.SlidesCount - 1);
            // The map is locked on itself while this photo's file is recorded under the thumbnail
            // list's last position.
            lock (GlobalProperty.Instance.LastParams.PhotoMap)
            {
                GlobalProperty.Instance.LastParams.PhotoMap.Add(photoList.TotalPicCount - 1, fileName);
            }

            // An existing entry for this index, such as one restored from saved parameters, keeps
            // its scale and only gets the current angle. A new entry stores the negated angle for
            // enhanced photos and 0 otherwise.
            if (camControl.PhotoTransforms.ContainsKey(boardCanvas.SlidesCount - 1))
            {
                camControl.PhotoTransforms[boardCanvas.SlidesCount - 1].RotateAngle = camControl.CurrentModifyAngle;
            }
            else
            {
                camControl.PhotoTransforms.Add(boardCanvas.SlidesCount - 1, new PageTransform()
                {
                    RotateAngle = isEnhance ? -(camControl.CurrentModifyAngle) : 0,
                    Scale = 1
                });
            }

            // Non-enhanced photos are shown immediately, after checking again that the file still
            // exists.
            if (!isEnhance)
            {
                if (File.Exists(fileName))
                {
                    await photoList.DisplaySelectedPhoto(boardCanvas.CurFile.SlidePages[boardCanvas.SlidesCount - 1], boardCanvas.SlidesCount - 1, false);
                }
                else
                {
                    log.Error($"{fileName}增强图片后不存在...");
                }
            }
        }


        /// <summary>
        /// 将FileContent赋值给白板控件
        /// </summary>
        /// <param name="fileContent"></param>
        public void SetContent(FileContent fileContent)
        {
            boardCanvas.CurFile = fileContent;
        }

        public void SetPageCount(int count)
        {
            boardCanvas.SetPageCount(count);
        }

        /// <summary>
        /// 设置主窗口的Owner
        /// </summary>
        /// <param name="hwnd"></param>
        public void SetOwner(IntPtr hwnd)
        {
            ownerWindow = hwnd;
        }

        #region 摄像头变动处理

        /// <summary>
        /// 设备拔插处理,需通知工具栏播放状态
        /// </summary>
        public async void OnDevicePluged()
        {
            // Runs on "closed" key messages. If the document camera was playing, its preview stops
            // and a disconnected message is shown. If any device is playing, the current device
            // index moves down by one before the settings list refreshes its selection.
            if (camControl.IsShowcasePlaying)
            {
                await camControl.StopPreview(true);
                camControl.msgCamera.ShowMsg(Altimeter.UIControls.CameraPlayerMsgControl.CameraPlayerMsgTypes.UnExist, "CameraDisconnected", MessageBoxImage.Asterisk);
            }

            if (camControl.IsPlaying)
                camControl.CurrentDevice--;

            await toolSetting?.SetSelectedItem(camControl);
        }

        /// <summary>
        /// 插入高拍仪
        /// </summary>
        public async void OnDevicePlugedIn()
        {
            // If another device is already playing, the index moves up by one and only the
            // settings list is refreshed. Otherwise, and only while the window is visible, the
            // player is reinitialised and preview is started, unless a photo is being shown or the
            // key monitor has just been initialised.
            if (camControl.IsPlaying && !camControl.IsShowcasePlaying)
            {
                camControl.CurrentDevice++;
                if (toolSetting != null)
                {
                    log.Debug("高拍仪插入，有其他设备在播放，只更新数据源");
                }

                await toolSetting?.SetSelectedItem(camControl);
            }
            else if (Visibility == Visibility.Visible)
            {
                await toolSetting?.InitCameraPlayer(camControl);
                if (camControl.Photo.Visibility == Visibility.Visible)
                {
                    log.Debug("当前在图片展示中,不进行取景...");
                    return;
                }
                if (Com.Zenvelin.Login.KeyMonitor.ShowCaseMonitor.Instance.IsMonitorInited)
                {
                    log.Debug("高拍仪按键监控刚打开，不进行播放...");
                    // The just-initialised flag is consumed here, so only the first plug-in after
                    // monitor init skips playback.
                    Com.Zenvelin.Login.KeyMonitor.ShowCaseMonitor.Instance.IsMonitorInited = false;
                    return;
                }
                await StartPlay();
            }
        }

        #endregion

        /// <summary>
        /// 播放摄像头画面
        /// </summary>
        public async Task StartPlay(int filter = 0)
        {
            try
            {
                // Capture restarts only when nothing is playing or a different device index is
                // requested; asking again for the playing device does nothing. Failures are
                // logged, not rethrown.
                if (!camControl.IsPlaying || camControl.CurrentDevice != filter)
                {
                    camControl.CurrentDevice = filter;
                    await camControl.StartCapturePreviewAsync(true, true, false, false, false);
                }
            }
            catch (Exception ex)
            {
                log.Error("StartPlay:" + ex.ToString());
            }
        }

        /// <summary>
        /// 拍照
        /// </summary>
        public async Task TakePhoto()
        {
            // SlidesCount includes the camera page, so 1 means no photo yet, and the right-hand
            // panel is shown for the first capture.
            if (boardCanvas.SlidesCount == 1)
            {
                altimeterWhiteBoardControl.ShowRight(true);
            }
            // 51 slides is the camera page plus 50 photos, the limit named in the message.
            if (this.boardCanvas.SlidesCount >= 51)
            {
                TipStoryboardWindow.ShowMsg("抱歉！拍照次数已达最大50张上限！", this, icon: "icon_warn", width: 270);
                return;
            }
            // Only triggers the capture; the new page is added afterwards by AddImage through
            // CapturePhotoEnd.
            await camControl.CapturePhoto();

            // The popup is only shown when the window is maximised and visible.
            if (WindowState == WindowState.Maximized && Visibility == Visibility.Visible)
            {
                altimeterWhiteBoardControl.ShowPopup(true);
            }
        }


        /// <summary>
        /// 从图像预览返回到拍照状态
        /// </summary>
        public async Task ReturnTakePhoto(bool isReini = false)
        {
            log.Debug("ReturnTakePhoto:");
            // Returning to preview hides the photo view and moves the canvas to camera page 0,
            // while the thumbnail strip keeps the index of the page the user was on.
            GlobalProperty.Instance.CameraWin.ChangePicShowVisibilty(false);
            // 設置當前頁顯示
            int index = boardCanvas.SlideIndex;
            boardCanvas.GotoPage(0);
            altimeterWhiteBoardControl.ChangeSlideIndex(index);
            camControl.StopDisplayPic();
            camControl.ReCoverPage();
            // isReini is passed through to the capture call; ReStrartIni passes true when the
            // restored session's last page was the camera page.
            await camControl.StartCapturePreviewAsync(false, false, isReini, false, true);
        }

        /// <summary>
        /// Rebuilds the session. With both record files present, the canvas and parameters are
        /// loaded and either the camera page (LastPageIndex 0) or the saved photo is shown;
        /// otherwise a fresh camera page is created and preview starts. Because of the early
        /// return, AddTool, photoList.RestartIni and ChangeSlideIndex(1) at the end run only on the
        /// fresh path.
        /// </summary>
        public async Task ReStrartIni(bool isLogoutRestar = false)
        {
            // IsLoadLastParam is held true only while the restored first page is set up, and is
            // reset afterwards.
            camControl.IsLoadLastParam = false;
            if (File.Exists(Constants.FileConentRecord) && File.Exists(Constants.ParameterRecord))
            {
                var curFile = FileContent.Create(Constants.FileConentRecord);
                boardCanvas.CurFile = curFile;
                // A null result keeps the loaded canvas but skips all the restoring below, and the
                // method still returns.
                var lastParam = GlobalProperty.Instance.LastParams.Load(Constants.ParameterRecord);
                GlobalProperty.Instance.LastParams = lastParam;
                if (lastParam != null)
                {
                    camControl.PhotoTransforms = lastParam.PhotoTransforms;
                    camControl.IsLoadLastParam = true;
                    int index = lastParam.LastPageIndex;
                    if (index == 0)
                    {
                        GlobalProperty.Instance.CameraWin.ChangePicShowVisibilty(false);
                        camControl.CurrentPageIndex = 0;
                        await ReturnTakePhoto(true);
                        // Restoring to the camera page selects index 1 in both the strip and
                        // photoList.
                        altimeterWhiteBoardControl.ChangeSlideIndex(1);
                        photoList.Index = 1;
                    }
                    else
                    {
                        // The saved page's thumbnail file is looked up in PhotoMap by page index.
                        // IsPlaying is cleared because a photo, not the preview, is now on screen.
                        altimeterWhiteBoardControl.SetThums(GlobalProperty.Instance.LastParams.PhotoMap[index], index);
                        camControl.CurrentPageIndex = index;
                        GlobalProperty.Instance.CameraWin.ChangePicShowVisibilty(true);
                        await photoList.DisplaySelectedPhoto(curFile.SlidePages[lastParam.LastPageIndex], lastParam.LastPageIndex, false);
                        camControl.IsPlaying = false;
                    }
                    camControl.IsLoadLastParam = false;
                    // The remaining thumbnails are set on a worker thread, skipping page 0 and the
                    // page already handled above; with 4 pages and index 2, pages 1 and 3 are set.
                    // SetFile touches the UI, so it is marshalled with Dispatcher.Invoke.
                    await Task.Run(() =>
                    {
                        for (int i = 1, k = curFile.SlidePages.Count; i < k; i++)
                        {
                            if (i != index)
                            {
                                altimeterWhiteBoardControl.SetThums(GlobalProperty.Instance.LastParams.PhotoMap[i], i);
                            }
                        }

                        Dispatcher.Invoke(() =>
                        {
                            photoList.SetFile(boardCanvas.CurFile);
                        });
                        photoList.UpdatePicSn();
                    });
                    altimeterWhiteBoardControl.ChangeSlideCount(boardCanvas.SlidesCount - 1);
                }
                return;
            }
            else
            {
                InitCameraPage();
                // On a fresh start, the saved parameters are discarded and any displayed photo is
                // cleared before preview starts.
                GlobalProperty.Instance.CameraWin.ChangePicShowVisibilty(false);
                camControl.InitUI();
                GlobalProperty.Instance.LastParams = null;
                camControl.StopDisplayPic();

                await camControl.StartCapturePreviewAsync(false, true, true, isLogoutRestar, false);
                // After a logout restart in screen mode, the window is made topmost for about a
                // second while the user header logs in, and Topmost is then cleared on the UI
                // thread.
                if (isLogoutRestar && Visibility == Visibility.Visible && WindowState != WindowState.Minimized &&
                    GlobalConfig.IsScreen == true && !Constants.IsScreenLogoutMode)
                {
                    Topmost = true;
                    altimeterWhiteBoardControl.userHead.Login();
                    Task.Delay(1000).ContinueWith((t) =>
                    {
                        Dispatcher.Invoke(() => { Topmost = false; });
                    });
                }
            }
            altimeterWhiteBoardControl.AddTool(toolSetting, true);
            photoList.RestartIni();
            altimeterWhiteBoardControl.ChangeSlideIndex(1);
        }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        /// <param name="reallyClose">是否真的关闭</param>
        internal void Close(bool reallyClose)
        {
            // closeTrue is read by OnClosing; false makes OnClosing minimise and hide the window
            // first.
            closeTrue = reallyClose;
            base.Close();
        }

        /// <summary>
        /// 显示提示
        /// </summary>
        public void ShowTip()
        {
            toolSetting?.ShowTip();
        }

        /// <summary>
        /// RemoveFileWatcher and AddFileWatch detach and reattach the page-removal handler; each
        /// call to AddFileWatch adds one more subscription.
        /// </summary>
        public void RemoveFileWatcher()
        {
            fileSystemWatcher.Deleted -= FileSystemWatcher_Deleted;
        }

        public void AddFileWatch()
        {
            fileSystemWatcher.Deleted += FileSystemWatcher_Deleted;
        }

        /// <summary>
        /// 保存当前文件和参数
        /// </summary>
        public void Save()
        {
            // Writes the canvas to FileConentRecord and the camera state to ParameterRecord, the
            // two files ReStrartIni needs together. OnClosing calls it on a worker thread for a
            // logged-in user.
            boardCanvas.CurFile.Save(Constants.FileConentRecord, boardCanvas.CurFile);
            GlobalProperty.Instance.LastParams.CamDeviceID = camControl.CurrentDeviceID;
            GlobalProperty.Instance.LastParams.LastPageIndex = camControl.CurrentPageIndex;
            GlobalProperty.Instance.LastParams.PhotoTransforms = camControl.PhotoTransforms;
            GlobalProperty.Instance.LastParams.Save(Constants.ParameterRecord);
        }

        public void DisableToolSettingChange()
        {
            // Does nothing until toolSetting has been created in MainWindow_Loaded.
            if (toolSetting != null)
            {
                toolSetting.CanStartCapture = false;
            }
        }

        private void SetWindowForeground()
        {
            // Waits 200 ms on a pool thread, then on the UI thread brings the window to the
            // foreground and the top of the z-order, but only if it is still visible by then.
            Task.Run(() =>
                {
                    Thread.Sleep(200);
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (!this.IsVisible)
                        {
                            return;
                        }
                        Com.Zenvelin.Utils.LogUtil.Log.Debug($"SetWindowForeground - Task");
                        IntPtr mian = WindowUtil.GetWindowHandle(this);
                        NativeMethods.SetForegroundWindow(mian);
                        NativeMethods.ChangeWindowZIndex(mian, 0);
                    }));
                }
            );
        }

        private Rect GetBounds(FrameworkElement transformControl, FrameworkElement realtiveControl)
        {
            // Bounding box of transformControl's full area mapped into realtiveControl's
            // coordinates, so any rotation or scale between the two is included.
            return transformControl.TransformToVisual(realtiveControl).TransformBounds(new Rect(0, 0, transformControl.ActualWidth, transformControl.ActualHeight));
        }

        private void InitEvent()
        {
            // The shared view model gets a back reference to this window; the rest of the setup
            // waits for Loaded.
            DataContext = GlobalProperty.Instance.MainViewModel;
            GlobalProperty.Instance.MainViewModel.Win = this;
            Loaded += MainWindow_Loaded;
        }

        private void KeyProcessHandler(object sender, EventCore.IEventData eventData)
        {
            // Dispatcher.Invoke returns once DoSomethingByKey reaches its first await, not when it
            // finishes.
            KeyEventMsg keyEventMsg = eventData as KeyEventMsg;
            if (keyEventMsg != null)
            {
                Dispatcher.Invoke(() => DoSomethingByKey(keyEventMsg.KeyValue));
            }
        }

        private void ChangePhotoHandler(object sender, EventCore.IEventData eventData)
        {
            // Payloads of other types are ignored; the index is applied on the UI thread.
            ChangePhotoEventMsg changePhotoEventMsg = eventData as ChangePhotoEventMsg;
            if (changePhotoEventMsg != null)
            {
                Dispatcher.Invoke(() => altimeterWhiteBoardControl.ChangeSlideIndex(changePhotoEventMsg.Index));
            }
        }

        private void UnInitEvent()
        {
            // Each call mirrors a registration in MainWindow_Loaded with a delegate over the same
            // method and instance; in .NET, such delegates compare equal.
            EventCore.EventBus.GetInstance().UnRegister(103L, new EventCore.BusEventHanlder(this.BoardPageHandler));
            EventCore.EventBus.GetInstance().UnRegister<ChangePhotoEventMsg>(new EventCore.BusEventHanlder(ChangePhotoHandler));
            EventCore.EventBus.GetInstance().UnRegister<KeyEventMsg>(new EventCore.BusEventHanlder(KeyProcessHandler));
            EventCore.EventBus.GetInstance().UnRegister(18L, new EventCore.BusEventHanlder(ShowGestureHandler));
            EventCore.EventBus.GetInstance().UnRegister(130L, new EventCore.BusEventHanlder(OneStrokeSetHandler));
            EventCore.EventBus.GetInstance().UnRegister<Com.Zenvelin.Event.NetChangedEventData>(NetChangedEventHandler);
        }

        private void InitCameraPage()
        {
            // photoList is pointed at the file before its pages are cleared; on the first call,
            // from MainWindow_Loaded, photoList is still null.
            if (boardCanvas.CurFile == null)
            {
                boardCanvas.CurFile = new FileContent();
            }

            if (photoList != null)
            {
                photoList.SetFile(boardCanvas.CurFile);
            }

            boardCanvas.CurFile.SlidePages.Clear();

            // After the clear, the transparent camera page with Id "-1" is inserted at 0, so
            // SlidesCount - 1 is 0 and the canvas goes to it.
            cameraPage = SlidePage.Empty.Clone();
            cameraPage.BgColor = Colors.Transparent;
            cameraPage.Id = "-1";
            boardCanvas.InsertPage(cameraPage, 0, true);
            boardCanvas.GotoPage(boardCanvas.SlidesCount - 1);
            camControl.ChangePicShowVisibilty(false);
            altimeterWhiteBoardControl.ShowRight(false);
        }

        /// <summary>
        /// Loops on its own thread, started in MainWindow_Loaded, sampling this process's CPU use
        /// through WMI about once a second. It backs off for five minutes while the document camera
        /// plays or camControl is operating, skips sampling while casting, and ends when the query
        /// returns nothing.
        /// </summary>
        private void MonitorCpuUseage()
        {
            log.Debug("Start MonitorCpuUseage:");
            //get cpu usage for the current process     
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_Process WHERE ProcessID = " + Process.GetCurrentProcess().Id);
            DateTime preSampleTime = DateTime.MinValue;
            DateTime lastSampleTime;
            double cpuUsage;
            double detalMilliseconds;
            ulong preTime = 0;
            ulong lastproessorTime;
            while (true)
            {
                Thread.Sleep(1000);

                if (camControl.IsShowcasePlaying)
                {
                    Thread.Sleep(5 * 60000);
                }
                else if (camControl.IsOperating)
                {
                    Thread.Sleep(5 * 60000);
                }
                else
                {
                    if (!camControl.IsShowcasePlaying)
                    {
                        if (!camControl.IsOperating)
                        {
                            if (!GlobalProperty.Instance.IsCasting)
                            {
                                try
                                {
                                    ManagementObjectCollection gets = searcher.Get();
                                    if (gets == null || gets.Count < 1)
                                    {
                                        log.Debug("gets == null || gets.Count < 1，停止监控");
                                        break;
                                    }
                                    else
                                    {
                                        foreach (ManagementObject mobj in gets.OfType<ManagementObject>())
                                        {
                                            // The first sample only stores a baseline time and CPU
                                            // total; no usage is computed until the next pass.
                                            if (preSampleTime == DateTime.MinValue)
                                            {
                                                preSampleTime = DateTime.Now;
                                                mobj.Get();
                                                preTime = (ulong)(mobj["UserModeTime"]) + (ulong)(mobj["KernelModeTime"]);//进程已经占用CPU时间
                                            }
                                            else
                                            {
                                                lastSampleTime = DateTime.Now;
                                                mobj.Get();
                                                lastproessorTime = (ulong)(mobj["UserModeTime"]) + (ulong)(mobj["KernelModeTime"]);

                                                detalMilliseconds = (lastSampleTime - preSampleTime).TotalMilliseconds; //两次采样的时间间隔

                                                // UserModeTime and KernelModeTime count
                                                // 100-nanosecond units, so dividing by milliseconds
                                                // × 100 × cores gives a percentage of all cores. For
                                                // example, 400,000 units over 1,000 ms on 2 cores
                                                // gives 400000 / 200000 = 2%.
                                                cpuUsage = (lastproessorTime - preTime) / (detalMilliseconds * 100 * Environment.ProcessorCount);
                                                preTime = lastproessorTime;
                                                preSampleTime = lastSampleTime;
                                                // Above 15%, the key monitor is restarted on the UI
                                                // thread and sampling pauses for ten minutes; the
                                                // next sample's interval then spans that pause.
                                                if (cpuUsage > 15)
                                                {
                                                    log.Debug("Current ProcessorUsage:" + cpuUsage);
                                                    log.Debug("开始重新启动高拍仪物理按键监控");
                                                    Dispatcher.Invoke(() =>
                                                    {
                                                        Com.Zenvelin.Login.KeyMonitor.ShowCaseMonitor.Instance.UnInit();
                                                        Thread.Sleep(100);
                                                        Com.Zenvelin.Login.KeyMonitor.ShowCaseMonitor.Instance.Init();
                                                    });
                                                    Thread.Sleep(600000);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("MonitorCpuUseage", ex);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 查找弹窗并关闭
        /// </summary>
        /// <param name="myVisual">visual对象</param>
        private void FindPopupAndClose(Visual myVisual)
        {
            // Depth-first walk of the visual tree that closes every Popup named "TipPopup"; the
            // walk continues into every child, popups included.
            if (myVisual == null)
            {
                return;
            }
            // 取得可视孩子的总数
            int visualChildCount = VisualTreeHelper.GetChildrenCount(myVisual);
            for (int i = 0; i < visualChildCount; i++)
            {
                // 确认对象
                Visual childVisual = VisualTreeHelper.GetChild(myVisual, i) as Visual;
                if (childVisual != null)
                {
                    Popup popup = childVisual as Popup;
                    if (popup != null && popup.Name == "TipPopup")
                    {
                        popup.IsOpen = false;
                    }
                    FindPopupAndClose(childVisual);
                }
            }
        }

        #region 缩略图状态切换

        /// <summary>
        /// 打开缩略图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void altimeterWhiteBoardControl_ThumbsOpen(object sender, EventArgs e)
        {
            // Opening the thumbnails hides the right panel, and closing them shows it again.
            altimeterWhiteBoardControl.ShowRight(false);
        }

        /// <summary>
        /// 关闭缩略图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void altimeterWhiteBoardControl_ThumbsClose(object sender, EventArgs e)
        {
            altimeterWhiteBoardControl.ShowRight(true);
        }

        /// <summary>
        /// 隐藏工具
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void altimeterWhiteBoardControl_ControlToolHide(object sender, EventArgs e)
        {
            // Only a RadioButton sender hides the popup.
            if (sender is RadioButton)
            {
                altimeterWhiteBoardControl.ShowPopup(false);
            }
        }
        #endregion

        #region 页面处理

        private void BoardPageHandler(object sender, EventCore.IEventData eventData)
        {
            // Events raised by other canvases are ignored; for this canvas, the event id is read
            // and nothing else happens.
            if (eventData.EventSource != this.boardCanvas)
            {
                return;
            }
            long eventId = eventData.EventId;
        }

        #endregion

        #region 高拍仪事件处理

        /// <summary>
        /// 根据键值进行操作
        /// </summary>
        /// <param name="value"></param>
        private async Task DoSomethingByKey(object value)
        {

            log.Info("DoSomethingByKey,Key:" + value?.ToString());
            // Handles four key values: "open" and "closed" compared case-insensitively, and "9"
            // and "8" compared exactly; any other value is only logged.
            if (value.ToString().ToLower() == "open")
            {
                // Each "open" key event within 40 seconds of the one before counts toward a reconnect
                // limit, a longer gap starts the count again; past 8 events a 40-second countdown is
                // shown instead of reopening the device.
                if (DateTime.Now - usbResetTime > TimeSpan.FromSeconds(40))
                {
                    usbReset = 0;
                }
                usbResetTime = DateTime.Now;
                usbReset++;
                if (usbReset > 8)
                {
                    // The countdown restarts at 40 only after the previous one has run out, so
                    // further "open" events during a countdown just call Start again without
                    // resetting it.
                    if (timernum < 1)
                    {
                        timernum = 40;
                    }

                    if (timer == null)
                    {
                        // Created on first need and kept. Each tick decrements and shows the
                        // remaining seconds; at 0 it clears usbReset and stops itself, so the next
                        // "open" is handled normally.
                        timer = BasicUtil.SetTimers(() =>
                        {
                            timernum--;
                            camControl.msgCamera.ShowMsg(Altimeter.UIControls.CameraPlayerMsgControl.CameraPlayerMsgTypes.NormalMsg, "FrequentlyDisconnected", MessageBoxImage.Asterisk, ":" + timernum);
                            if (timernum < 1)
                            {
                                usbReset = 0;
                                timer.Stop();
                            }
                        }, 1000, true);
                    }
                    timer.Start();
                    return;
                }
                // The device flag is set even when no window handle exists yet and the plug-in is
                // therefore not acted on.
                GlobalProperty.Instance.IsDeviceIn = true;


                if (CurrentWinPrt == IntPtr.Zero)
                {
                    return;
                }
                OnDevicePlugedIn();
            }
            else if (value.ToString().ToLower() == "closed")
            {
                GlobalProperty.Instance.IsDeviceIn = false;
                OnDevicePluged();
            }
            else if (value.ToString() == "9")
            {
                // "9" only brings a hidden window up; a visible one is left as it is.
                if (Visibility != Visibility.Visible)
                {
                    ShowWindow();
                }
            }
            else if (value.ToString() == "8")
            {
                log.Debug("camControl.IsPlaying:" + camControl.IsPlaying + ",WindowState:" + WindowState + ",Visiable:" + Visibility);
                // "8" captures only while a preview is playing and the window is not minimised.
                if (camControl.IsPlaying && WindowState != WindowState.Minimized)
                {
                    await TakePhoto();
                }
            }
        }

        public void ShowWindow()
        {
            // Shows, maximises and foregrounds the window through both WPF and native calls, with
            // SetForegroundWindow issued before and after the native maximise.
            log.Debug("ShowWindow:" + Visibility);
            Show();
            Visibility = Visibility.Visible;
            WindowState = WindowState.Maximized;
            NativeMethods.SetForegroundWindow(CurrentWinPrt);
            NativeMethods.ShowWindow(CurrentWinPrt, NativeMethods.WindowState.ShowMaximized);
            NativeMethods.ShowWindowAsync(CurrentWinPrt, (int)NativeMethods.WindowState.ShowMaximized);
            NativeMethods.SetForegroundWindow(CurrentWinPrt);
            Activate();
        }
        #endregion

        #region 图片处理
        private void BoardCanvas_AtomAdded(SlidePage slidePage, IAtom atom)
        {
            // Only strokes added while a captured photo is displayed (not playing, photo visible)
            // queue their page; nothing is queued during live preview.
            if (camControl.IsPlaying || camControl.Photo.Visibility != Visibility.Visible)
            {
                return;
            }
            // locker guards thumbsSlidePages against the timer callback, which dequeues under the
            // same lock.
            lock (locker)
            {
                thumbsSlidePages.Enqueue(slidePage);
                // 这里更新缩略图不能采用防抖动方式
                if (!thumbsTimer.IsEnabled)
                {
                    thumbsTimer.Start();
                }
            }
        }
        #endregion

        #region Window事件处理
        /// <summary>
        /// 重置最大高宽
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            log.Debug($"Window_SizeChanged: CurDpi:{ScreenUtil.GetCurProcessDpi()},CurWindowState:{WindowState}");
            // A resize that does not minimise first polls on a worker thread for up to 200 ms for
            // isDPIChanged, clearing it if seen. Afterwards, a window that is not maximised is
            // made visible, maximised and activated, so it does not stay at normal size.
            if (WindowState != WindowState.Minimized)
            {
                await Task.Run(() =>
                 {
                     Stopwatch dpiChangedwatch = new Stopwatch();
                     dpiChangedwatch.Start();
                     bool isDiChanged = false;
                     while (true)
                     {
                         if (dpiChangedwatch.ElapsedMilliseconds > 200)
                         {
                             break;
                         }
                         if (isDPIChanged)
                         {
                             isDiChanged = true;
                             break;
                         }
                         Thread.Sleep(1);
                     }
                     if (isDiChanged)
                     {
                         isDPIChanged = false;
                     }
                 });

                if (WindowState == WindowState.Maximized)
                {
                    return;
                }

                Visibility = Visibility.Visible;
                WindowState = WindowState.Maximized;
                Activate();

            }
        }

        private void ShowGestureHandler(object sender, EventCore.IEventData eventData)
        {
            // Does nothing without a logged-in user.
            if (GlobalProperty.Instance.CurUser.IsEmpty())
            {
                //没有登录用户，此功能没啥意义
                return;
            }
            ModuleEventData eventMsg = eventData as ModuleEventData;
            // Event 18 with parameter "oneStroke" stores the flag under "oneStroke" plus the user
            // id, sends it over the pipe and hides the gesture popup on the UI thread.
            if (eventMsg != null && !string.IsNullOrEmpty(eventMsg.EventParams) && eventMsg.EventParams == "oneStroke")
            {
                GlobalConfig.SetParams("oneStroke" + GlobalProperty.Instance.CurUser.Id, true);
                PipeInterfaces.Instances().SendSetUserConfig("oneStroke", true, null);
                Dispatcher.Invoke(() => altimeterWhiteBoardControl.HideGesturePopup());
            }
        }

        private void OneStrokeSetHandler(object sender, EventCore.IEventData eventData)
        {
            if (GlobalProperty.Instance.CurUser.IsEmpty())
            {
                //没有登录用户，此功能没啥意义
                return;
            }
            // Event 130 forwards the current one-stroke switch over the pipe.
            PipeInterfaces.Instances().SendSetUserConfig("oneStrokeOn", GlobalNotifyProperty.IsEnableOneStroke, null);
        }
        #endregion

        #region Window相关

        /// <summary>
        /// 加载处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The order here matters: bus handlers are registered, then the camera page is
            // created, then the tool controls, photo strip and thumbnail timer that the handlers
            // use are built.
            log.Debug($"MainWindow_Loaded: {App.WindowType}");

            // Screen mode starts with the pen tool; otherwise no tool is active.
            boardCanvas.SetActiveTool(GlobalConfig.IsScreen == true ? "pen" : null);

            altimeterWhiteBoardControl.ControlToolHide += altimeterWhiteBoardControl_ControlToolHide;
            altimeterWhiteBoardControl.ThumbsOpen += altimeterWhiteBoardControl_ThumbsOpen;

            EventCore.EventBus.GetInstance().Register(103L, new EventCore.BusEventHanlder(this.BoardPageHandler));
            EventCore.EventBus.GetInstance().Register<ChangePhotoEventMsg>(new EventCore.BusEventHanlder(ChangePhotoHandler));
            EventCore.EventBus.GetInstance().Register<KeyEventMsg>(new EventCore.BusEventHanlder(KeyProcessHandler));
            EventCore.EventBus.GetInstance().Register(18L, new EventCore.BusEventHanlder(ShowGestureHandler));
            EventCore.EventBus.GetInstance().Register(130L, new EventCore.BusEventHanlder(OneStrokeSetHandler));
            EventCore.EventBus.GetInstance().Register<Com.Zenvelin.Event.NetChangedEventData>(NetChangedEventHandler);
            // Called before photoList exists, so InitCameraPage skips SetFile;
            // photoList.SetFile(boardCanvas) below picks the canvas up.
            InitCameraPage();
            boardCanvas.NeedUpdateThums = false;
            boardCanvas.CanRoaming = false;
            altimeterWhiteBoardControl.ShowRight(false);
            altimeterWhiteBoardControl.NextPageEvent += AltimeterWhiteBoardControl_NextPageEvent;
            altimeterWhiteBoardControl.PrePageEvent += AltimeterWhiteBoardControl_PrePageEvent;

            // The key monitor started here is restarted by MonitorCpuUseage when CPU use is high;
            // the monitoring thread is started right after.
            Com.Zenvelin.Login.KeyMonitor.ShowCaseMonitor.Instance.Init();
            BasicUtil.SetThreads(MonitorCpuUseage);


            toolTakePhoto = new ToolTakePhoto();
            toolTakePhoto.TakePhotoClick += ToolTakePhoto_TakePhotoClick;
            altimeterWhiteBoardControl.AddExtTool(toolTakePhoto, false);


            //拍照时与白板控件交互
            camControl.CapturePhotoEnd += CamControl_CapturePhotoEnd;

            // Device handlers reach toolSetting through ?. and do nothing with it before this
            // point.
            toolSetting = new ToolSetting(altimeterWhiteBoardControl, camControl);
            altimeterWhiteBoardControl.AddTool(toolSetting, false);
            toolSetting.LoadVisibleChanged();
            altimeterWhiteBoardControl.AddPopup(toolSetting.Tools_Popup, true);

            photoList = new PhotoThums();
            photoList.SetFile(boardCanvas);
            altimeterWhiteBoardControl.AddContent(photoList);
            camControl.WhiteBoardCanvas = boardCanvas;
            altimeterWhiteBoardControl.SetUserBinding(new Binding("CurUser") { Source = GlobalProperty.Instance, Mode = BindingMode.OneWay });
            altimeterWhiteBoardControl.ChangeSlideIndex(1);
            boardCanvas.DisableMenuItem();
            // Added strokes queue thumbnail work; pressing on the canvas pauses the thumbnail
            // timer and releasing it starts the timer again.
            boardCanvas.AtomAdded += BoardCanvas_AtomAdded;

            boardCanvas.MouseDown += BoardCanvas_MouseDown;
            boardCanvas.MouseUp += BoardCanvas_MouseUp;

            WindowInteropHelper windowHelper = new WindowInteropHelper(this);

            // Only deletions of .jpeg files in the user photo folder are watched. The watcher
            // raises events on a pool thread, so FileSystemWatcher_Deleted marshals its page work
            // with Dispatcher.Invoke.
            fileSystemWatcher = new FileSystemWatcher(Constants.ShowcasePhotoPathforUser, "*.jpeg");
            fileSystemWatcher.Deleted += FileSystemWatcher_Deleted;
            fileSystemWatcher.EnableRaisingEvents = true;

            // Each tick makes as many passes as there were queued items when it began, skipping
            // any page whose index was already handled in the same tick. For example, a queue of
            // page 2, page 2, page 3 regenerates page 2 once and page 3 once.
            thumbsTimer = BasicUtil.SetDispatcherTimer(async () =>
            {
                SlidePage thumbsSlidePage = null;
                string path = "";
                int index = 0;
                List<int> hasCreat = new List<int>();
                for (int i = thumbsSlidePages.Count - 1; i >= 0; i--)
                {
                    lock (locker)
                    {
                        if (thumbsSlidePages.Count < 1)
                        {
                            thumbsTimer.Stop();
                            return;
                        }
                        thumbsSlidePage = thumbsSlidePages.Dequeue();
                        index = boardCanvas.CurFile.IndexOf(thumbsSlidePage);
                        if (hasCreat.Contains(index))
                        {
                            continue;
                        }
                        hasCreat.Add(index);
                    }

                    // Thumbnails are only rebuilt in photo preview; items dequeued during live
                    // preview are dropped.
                    if (!camControl.IsPlaying && camControl.Photo.Visibility == Visibility.Visible)//拍照预览状态下才重新生成缩略图
                    {
                        var stwatch = new Stopwatch();
                        stwatch.Restart();
                        string oldPaht = thumbsSlidePage.SnapThumbsFilePath;
                        // Without a stored thumbnail path, the camera control supplies one from
                        // the index. The old thumbnail is cleared, the new one is rendered on a
                        // worker thread, and then it is set.
                        if (string.IsNullOrEmpty(oldPaht))
                        {
                            oldPaht = camControl.GetSlideThumbsPath(index);
                        }
                        if (!string.IsNullOrEmpty(oldPaht))
                        {
                            altimeterWhiteBoardControl.SetThums(null, index);
                            await Task.Run(() =>
                            {
                                path = boardCanvas.CreateAltimeterThumb(thumbsSlidePage, camControl.Photo, oldPaht, true);
                            });
                            log.Debug("【缩略图生成耗时：】" + stwatch.ElapsedMilliseconds);
                            stwatch.Stop();
                            altimeterWhiteBoardControl.SetThums(path, index);
                        }
                    }
                }
                thumbsTimer.Stop();//生成完所有的缩略图就关闭Timer
            }
            , 3000, false);
            // Stopped right after creation, so it only runs once BoardCanvas_AtomAdded or a
            // mouse-up starts it.
            thumbsTimer.Stop();
            this.KeyDown += MainWindow_KeyDown;

            // Gesture recognition is reset with an empty list of touch positions.
            global::Zenvelin.Internal.Ink.Utils.GestureRecognition.SetGestureRecognition(new List<global::Zenvelin.Internal.Ink.Utils.TouchPositionInfo>());
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+T opens the test window but
            // Ctrl+Shift+T does not.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.T && CanOpenTestWin == true)
            {
                Altimeter.Windows.AutoModifyAngleWin.TestWin.ShowWin();
            }
        }

        private void BoardCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // For stylus input, the timer restarts only once no touches remain on the canvas.
            // Start after Stop restarts the interval, so generation waits a full interval after
            // the last stroke.
            if (IsStylusOver)
            {
                if (!boardCanvas.TouchesOver.Any())
                {
                    thumbsTimer.Start();
                }
                return;
            }

            thumbsTimer.Start();
        }

        private void BoardCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Pending thumbnail generation is held off while a stroke is being drawn;
            // BoardCanvas_MouseUp starts it again.
            thumbsTimer.Stop();
        }

        private void FileSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            // A path that exists again is ignored. Otherwise, the page is found by its thumbnail
            // path, built as "Thums_" plus the deleted file's name inside ShowcaseDirPath.
            string fileName = e.FullPath;
            if (!File.Exists(fileName))
            {
                log.Debug("文件被删了：" + fileName);
                string tempFile = Path.Combine(Constants.ShowcaseDirPath, "Thums_" + Path.GetFileName(fileName));
                SlidePage deleteItem = boardCanvas.CurFile.SlidePages.FirstOrDefault(p => p.SnapThumbsFilePath == tempFile);
                if (deleteItem != null)
                {
                    Dispatcher.Invoke(async () =>
                    {
                        // count is taken before the deletion. If a preview is playing, or
                        // photoList reports that the current page was not the one deleted, the
                        // selection moves to the last photo; otherwise the next branch chooses
                        // where to go.
                        int count = boardCanvas.CurFile.SlidePages.Count;
                        int deleteIndex = boardCanvas.CurFile.IndexOf(deleteItem);
                        camControl.DeletePage(deleteIndex);

                        boardCanvas.DeletePages(deleteIndex);

                        altimeterWhiteBoardControl.ChangeSlideCount(boardCanvas.SlidesCount - 1);

                        if (camControl.IsPlaying || !photoList.IsCurPageDeleted(deleteIndex))
                        {
                            altimeterWhiteBoardControl.ChangeSlideIndex(boardCanvas.SlidesCount - 1);
                        }
                        else
                        {//删除当前页
                            if (camControl.IsPhoto)
                            {
                                // With only the camera page left, the canvas goes to page 0 and
                                // preview restarts.
                                if (boardCanvas.SlidesCount == 1)
                                {
                                    boardCanvas.GotoPage(0);

                                    await camControl.StartCapturePreviewAsync(false, false, false, false, true);
                                }
                                // The next photo takes the deleted slot. With count 4, deleting
                                // index 3 jumps to 2 and deleting index 2 jumps to 2, the former
                                // page 3; deleting the only photo (count 2, index 1) gives 0 and
                                // returns to preview.
                                int jump2Index = 0;
                                if (deleteIndex == count - 1)
                                {
                                    jump2Index = count - 2;
                                }
                                else
                                {
                                    jump2Index = deleteIndex;
                                }
                                if (jump2Index == 0)
                                {
                                    await ReturnTakePhoto();
                                }
                                else
                                {
                                    await photoList.DisplaySelectedPhoto(boardCanvas.CurFile.SlidePages[jump2Index], jump2Index, false);
                                }
                                altimeterWhiteBoardControl.ChangeSlideIndex(jump2Index);
                            }
                        }
                    });
                }
            }
        }

        private void NetChangedEventHandler(object sender, EventCore.IEventData eventData)
        {
            NetChangedEventData eventMsg = eventData as NetChangedEventData;
            if (eventMsg != null)
            {
                // Only the error flag is copied into the global notify property.
                GlobalNotifyProperty.NetError = eventMsg.IsError;
            }
        }

        private async void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Preview restarts on unlock only when a device is selected; lock and other session
            // events are ignored.
            if (!string.IsNullOrEmpty(camControl.CurrentDeviceID))
            {
                if (e.Reason == SessionSwitchReason.SessionUnlock)
                {
                    log.Debug("屏幕解锁了，重新播放画面...");
                    await camControl.StartCapturePreviewAsync(false, true, false, false, false);
                }
            }
        }

        private async void AltimeterWhiteBoardControl_PrePageEvent()
        {
            await photoList.Page(false);
        }

        private async void AltimeterWhiteBoardControl_NextPageEvent()
        {
            await photoList.Page(true);
        }

        private void CamControl_CapturePhotoEnd(object sender, EventArgs e)
        {
            // The capture result arrives as a file name in sender, and blank names are ignored;
            // AddImage is not awaited here.
            string fileName = sender as string;
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return;
            }
            AddImage(fileName);
        }

        private async void ToolTakePhoto_TakePhotoClick(object sender, EventArgs e)
        {
            log.Debug("ToolTakePhoto_TakePhotoClick:IsPlaying:" + camControl.IsPlaying);
            // The button stays disabled for the whole operation, so repeated clicks cannot start a
            // second action. It is re-enabled in finally even if the action throws, and the 200 ms
            // delay runs after re-enabling.
            TakePhotoControl.IsEnabled = false;
            try
            {
                if (camControl.IsPlaying)
                {
                    GernerMethod.SendDotModel(DotOperaType.Camera_Takephoto);
                    await TakePhoto();
                }
                else
                {
                    GernerMethod.SendDotModel(DotOperaType.Camera_CancelLV);
                    await ReturnTakePhoto();
                }
            }
            finally
            {
                TakePhotoControl.IsEnabled = true;
                await Task.Delay(200);
            }

        }

        #region 关闭窗口
        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="e"></param>
        protected override async void OnClosing(CancelEventArgs e)
        {
            log.Debug("OnClosing");

            // Closing is cancelled while camControl is enhancing a photo.
            if (camControl.IsScaning)
            {
                log.Debug("正在拍照增强中，不关闭...");
                e.Cancel = true;
                return;
            }

            if (!closeTrue)
            {//仅收起
                WindowState = WindowState.Minimized;
                NativeMethods.ShowWindow(CurrentWinPrt, NativeMethods.WindowState.Hide);
                Visibility = Visibility.Collapsed;
            }
            // Tip popups and tip messages are closed whether or not the window really closes.
            FindPopupAndClose(this);
            TipWindow.CloseMsg();
            await Task.Run(() =>
            {
                // A logged-in user (non-null, Id not -1) gets the session saved for ReStrartIni.
                // Otherwise only the device id is kept in config and the showcase working folder
                // is deleted.
                if (GlobalProperty.Instance.CurUser != null && GlobalProperty.Instance.CurUser.Id != -1)
                {
                    Save();
                }
                else
                {
                    GlobalProperty.Instance.SetConfig("DeviceKey", GlobalProperty.Instance.LastParams.CamDeviceID);
                    FileUtil.DelectDir(Constants.ShowcaseDirPath);
                }
            });
            base.OnClosing(e);
            GernerMethod.SendDotModel(DotOperaType.Camera_Exit);//设备打点
        }
        #endregion

        /// <summary>
        /// 关闭窗口后
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            log.Debug("OnClosed");
            base.OnClosed(e);
            // Bus handlers are removed only after the base close processing.
            UnInitEvent();
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            log.Debug($"OnStateChanged  {WindowState}");
            switch (WindowState)
            {
                // In screen mode, a normal state is turned back into maximised; the window is
                // activated either way.
                case WindowState.Normal:
                    if (true == GlobalConfig.IsScreen)
                    {
                        WindowState = WindowState.Maximized;
                    }
                    Activate();
                    break;

                case WindowState.Minimized:
                    break;
                case WindowState.Maximized:
                    // Maximising also schedules the delayed foreground call.
                    SetWindowForeground();
                    Activate();
                    break;
            }
        }

        private async void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            log.Debug($"Window_IsVisibleChanged:Visibility:{Visibility}");

            SetWindowForeground();

            // When started with a window type, this waits up to 3 s in 20 ms steps for Loaded,
            // because the visible path needs the controls created there; if the window still has
            // not loaded, nothing else happens.
            if (App.WindowType != StartAppType.None)
            {
                Stopwatch sw1 = new Stopwatch();
                sw1.Restart();

                while (!IsLoaded)
                {
                    await Task.Delay(20);
                    if (sw1.ElapsedMilliseconds > 3000)
                    {
                        log.Debug("3秒未load主界面");
                        sw1.Stop();
                        break;
                    }
                }
            }
            if (!IsLoaded)
            {
                return;
            }
            if (Equals(e.NewValue, true))
            {
                #region 显示窗口
                await MainWindowVisibled();
                #endregion
            }
            else if (Equals(e.NewValue, false))
            {
                #region 隐藏窗口
                // Hiding stops the reconnect countdown and the preview.
                timer?.Stop();
                await camControl.StopPreview(true);
                #endregion
            }
        }

        public async Task MainWindowVisibled()
        {
            // Runs each time the window becomes visible after loading. Without a logged-in user,
            // the previous session's records and photo folders are wiped first. Then config, tools
            // and the take-photo button are prepared, ReStrartIni is started without being
            // awaited, the stored owner is applied and the pipe is started if it is not connected.
            TaskBar.DoWithoutTaskBar(null, this);
            //加载最近拍摄照片
            if (GlobalProperty.Instance.CurUser == null || GlobalProperty.Instance.CurUser.Id == -1)
            {
                await Task.Run(() =>
                     {

                         try
                         {
                             // The deletion handler is detached during the wipe so that removing
                             // old photos does not delete canvas pages, and it is reattached
                             // afterwards.
                             fileSystemWatcher.Deleted -= FileSystemWatcher_Deleted;
                             log.Debug($"删除文件夹前移除监控");

                             FileUtil.DeleteFile(Constants.ParameterRecord);
                             FileUtil.DeleteFile(Constants.FileConentRecord);
                             FileUtil.DelectDir(Constants.ShowcaseDirPath);
                             DelectDir(Constants.ShowcasePhotoPathforUser);
                             FileUtil.CreateDirectory(Constants.ShowcasePhotoPathforUser);

                             fileSystemWatcher.Deleted += FileSystemWatcher_Deleted;
                             log.Debug($"创建文件夹前重新监控");
                         }
                         catch (Exception ex)
                         {
                             log.Error($"Window_IsVisibleChanged:{ex}");
                         }
                     });
            }
            log.Debug($"WindowType:{App.WindowType}");
            if (App.WindowType != StartAppType.None)
            {
                GlobalConfig.InitConfig();
            }

            toolSetting.SetCameraControl(camControl);

            TakePhotoControl.IsEnabled = true;

            ReStrartIni();
            WindowUtil.SetOwnerHandle(this, ownerWindow);
            bool isActivated = Activate();
            log.Debug($"Altimeter Activate Result: {isActivated}");

            if (!PipeInterfaces.Instances().IsConnected)
            {
                PipeInterfaces.Instances().Start(38406, false);
            }

        }

        /// <summary>
        /// 递归删除文件夹目录及文件
        /// </summary>
        /// <param name="srcPath"></param>
        private void DelectDir(string srcPath)
        {
            // Empties srcPath but keeps the folder itself, deleting subfolders recursively. Any
            // failure is logged and ends the loop, leaving the remaining entries in place.
            try
            {
                log.Debug($"删除历史记录...");
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
                foreach (FileSystemInfo i in fileinfo)
                {
                    if (i is DirectoryInfo)            //判断是否文件夹
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                        subdir.Delete(true);          //删除子目录和文件
                    }
                    else
                    {
                        File.Delete(i.FullName);      //删除指定文件
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("DelectDir" + ex);
            }
        }

        private async void SystemEvents_DisplaySettingsChanged(object sender, DisPlayEvenArgs e)
        {
            log.Info("SystemEvents_DisplaySettingsChanged:");
            // Preview restarts only when a device id is set.
            if (!string.IsNullOrEmpty(camControl.CurrentDeviceID))
            {
                //当设备有视频时才需要重播
                log.Debug("屏幕分辨率改变了，重新播放画面...");
                await camControl.StartCapturePreviewAsync(false, false, false, false, true);
            }
        }
        #endregion

        private void boardCanvas_BoardTouchEvent(object sender, TouchEventArgs e)
        {
            // Canvas touch events are raised again on the camera control.
            camControl.RaiseEvent(e);
        }

        protected override void OnPreviewTouchUp(TouchEventArgs e)
        {
            // The board background is cleared when no touch remains over the window, or when the
            // only remaining touch is active.
            int touchCount = TouchesOver.Count();
            if (touchCount < 1)
            {
                boardCanvas.Background = null;
            }

            if (touchCount == 1 && TouchesOver.ElementAt(0).IsActive)
            {
                boardCanvas.Background = null;
            }
        }

        #region 全局变量

        /// <summary>
        /// Polled and cleared by Window_SizeChanged.
        /// </summary>
        private bool isDPIChanged = false;

        /// <summary>
        /// usbReset counts "open" key events that arrive less than 40 s apart, and usbResetTime
        /// holds the time of the latest one; see DoSomethingByKey.
        /// </summary>
        private int usbReset = 0;
        private DateTime usbResetTime = DateTime.MinValue;
        /// <summary>
        /// Seconds left in the reconnect countdown driven by timer; the timer is stopped whenever
        /// the window is hidden.
        /// </summary>
        private int timernum = 0;
        private System.Timers.Timer timer;

        /// <summary>
        /// Set by Close(bool); false makes OnClosing hide the window first.
        /// </summary>
        private bool closeTrue;

        private ToolSetting toolSetting;

        /// <summary>
        /// Thumbnail strip created in MainWindow_Loaded and pointed at the canvas file.
        /// </summary>
        private PhotoThums photoList;

        /// <summary>
        /// Transparent page kept at index 0 of the canvas as the camera page.
        /// </summary>
        private SlidePage cameraPage;

        /// <summary>
        /// Guards thumbsSlidePages between BoardCanvas_AtomAdded and the thumbnail timer.
        /// </summary>
        private readonly object locker = new object();

        /// <summary>
        /// Created in MainWindow_Loaded; its Deleted handler is detached and reattached around
        /// folder wipes.
        /// </summary>
        FileSystemWatcher fileSystemWatcher;
        /// <summary>
        /// Pages whose thumbnails need regenerating. The queue can hold duplicates, which the timer
        /// skips within one tick.
        /// </summary>
        private readonly Queue<SlidePage> thumbsSlidePages = new Queue<SlidePage>();
        #endregion
    }
}
