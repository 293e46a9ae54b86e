/*
 * Drives a WPF thumbnail strip for the slide pages of the white-board canvas's current file. It
 * keeps each page's NO equal to its list position. Clicks, paging and jumps all go through
 * DisplaySelectedPhoto, which moves the canvas to the page, selects and scrolls to the thumbnail,
 * shows the photo in the camera window and broadcasts a ChangePhotoEventMsg.
 * SetFile(WhiteBoardCanvas) has to run before Loaded triggers Init, since Init subscribes to that
 * canvas's pages and otherwise only logs the failure. The vertical scroll bar is shown by wheel or
 * mouse movement and hidden by a 400 ms timer or on mouse leave.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Com.Zenvelin.AppInteraction.Dictionaries;
using Com.Zenvelin.AppInteraction.Event;
using Com.Zenvelin.AppInteraction.Windows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard;
using EventCore;
using log4net;

namespace Com.Zenvelin.AppInteraction.UIControls
{
    /// <summary>
    /// PhotoThums.xaml 的交互逻辑
    /// </summary>
    public partial class PhotoThums : UserControl, IUIContent, IDisposable
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IPageCanvas pageCanvas;
        public IPageCanvas PageCanvas
        {
            // Falls back to boardCanvas when no separate page canvas was assigned, so GotoPage in
            // DisplaySelectedPhoto reaches the board canvas by default.
            private get { return pageCanvas ?? boardCanvas; }
            set { pageCanvas = value; }
        }

        /// <summary>
        /// Counts the ListBox's items, so it reflects whatever the list currently shows rather than
        /// reading SlidePages directly.
        /// </summary>
        public int TotalPicCount => listFiles.Items.Count;

        /// <summary>
        /// Toggled by repeated clicks on the current thumbnail: true means the next such click
        /// shows the photo, false means it returns to the live camera.
        /// </summary>
        private bool canDisplayPhoto = true; //是否可以显示拍照画面
        private WhiteBoardCanvas boardCanvas;
        private bool isInit = false; //是否已经初始化
        public bool IsInit => isInit;
        private DispatcherTimer wheelStopTimer; //鼠标滑动滚轮后的定时器
        /// <summary>
        /// Set when the mouse moves over the scroll grid and cleared when it leaves the scroll bar;
        /// the wheel timer hides the bar only while this is false.
        /// </summary>
        private bool isMoveInScroll = false;
        /// <summary>
        /// Cleared while BtnOpenFile awaits, so a second click arriving before the first finishes
        /// is dropped.
        /// </summary>
        private bool canPress = true;
        private Grid gridScroll;
        /// <summary>
        /// Template parts exist only after the ListBox and ScrollViewer templates are applied, so
        /// the lookup is lazy and returns null until then. The MouseMove handler is attached only
        /// when the grid is first cached, so it is never doubled.
        /// </summary>
        private Grid gidScroll
        {
            get
            {
                if (null == gridScroll)
                {
                    var scroll = listFiles.Template.FindName("scroll", listFiles) as ScrollViewer;
                    if (null != scroll)
                    {
                        var grid = scroll.Template.FindName("GridScroll", scroll) as Grid;
                        if (null != grid)
                        {
                            gridScroll = grid;
                            gridScroll.MouseMove += GridScroll_MouseMove;
                        }

                        return grid;
                    }

                    return null;
                }

                return gridScroll;
            }
        }

        private ScrollBar scrollBar;
        /// <summary>
        /// Same lazy template lookup as gidScroll; the MouseLeave and IsVisibleChanged handlers are
        /// attached once, on the first successful lookup.
        /// </summary>
        private ScrollBar verScrollBar
        {
            get
            {
                if (null == scrollBar)
                {
                    var scroll = listFiles.Template.FindName("scroll", listFiles) as ScrollViewer;
                    if (null != scroll)
                    {
                        var bar = scroll.Template.FindName("PART_VerticalScrollBar", scroll) as ScrollBar;
                        if (null != bar)
                        {
                            scrollBar = bar;
                            scrollBar.MouseLeave += ScrollBar_MouseLeave;
                            scrollBar.IsVisibleChanged += ScrollBar_IsVisibleChanged;
                        }

                        return scrollBar;
                    }

                    return null;
                }

                return scrollBar;
            }
        }

        /// <summary>
        /// Page count remembered by listFiles_IsVisibleChanged to decide whether to scroll to the
        /// selected item.
        /// </summary>
        private int lastSlideCount = 0;

        public int Index { get; set; } = 0;

        public PhotoThums()
        {
            InitializeComponent();
            Loaded += UiControl_Loaded;
            Unloaded += UiControl_Unloaded;
        }

        #region PageControl

        /// <summary>
        /// Example: with 5 pages and Index 4, Page(true) computes 5, which is out of range, so
        /// nothing is displayed; Page(false) would go to 3.
        /// </summary>
        public async Task Page(bool next)
        {
            if (DataContext is FileContent content)
            {
                // Paging past either end is ignored and Index keeps its current value.
                var newIndex = next ? Index + 1 : Index - 1;
                if (newIndex < 0 || newIndex >= content.SlidePages.Count)
                {
                    return;
                }

                Index = newIndex;
                log.Debug("Page:CurGotoIndex:" + Index);
                var file = content.SlidePages[Index];
                await DisplaySelectedPhoto(file);
            }
        }

        #endregion

        public void SetFile(FileContent file)
        {
            DataContext = file;
        }

        /// <summary>
        /// A null canvas is ignored. Each call adds the list handlers again, so repeated calls
        /// subscribe them repeatedly.
        /// </summary>
        public void SetFile(WhiteBoardCanvas boardCanvas)
        {
            if (null != boardCanvas)
            {
                this.boardCanvas = boardCanvas;
                DataContext = boardCanvas.CurFile;
                listFiles.IsVisibleChanged += PhotoThums_IsVisibleChanged;
                listFiles.Loaded += ListFiles_Loaded;
            }
        }

        /// <summary>
        /// isInit is set before the try, so a failed attempt is not repeated until UnInit clears
        /// the flag. The selection is cleared even when initialization fails.
        /// </summary>
        public void Init()
        {
            if (isInit)
            {
                return;
            }

            isInit = true;

            try
            {
                Window.GetWindow(this).Closed += WindowClosed;
                boardCanvas.CurFile.SlidePages.CollectionChanged += SlidePages_CollectionChanged;
                UpdatePicSn();
                InitTimer();
            }
            catch (Exception ex)
            {
                log.Error("Init", ex);
            }

            listFiles.SelectedIndex = -1;
        }

        /// <summary>
        /// Renumbers every page after any add, remove or move. Example: removing b from [a, b, c]
        /// leaves c with NO 1.
        /// </summary>
        private void SlidePages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (SlidePage page in boardCanvas.CurFile.SlidePages)
            {
                page.NO = boardCanvas.CurFile.SlidePages.IndexOf(page);
            }
        }

        /// <summary>
        /// Applies the same renumbering once for pages that already existed before the
        /// collection-change subscription.
        /// </summary>
        public void UpdatePicSn()
        {
            foreach (SlidePage page in boardCanvas.CurFile.SlidePages)
            {
                page.NO = boardCanvas.CurFile.SlidePages.IndexOf(page);
            }
        }

        /// <summary>
        /// The timer is stopped and dropped, and InitTimer builds a new one on the next Init.
        /// </summary>
        public void UnInit()
        {
            if (isInit)
            {
                UnInitTimer();
            }

            isInit = false;
        }

        /// <summary>
        /// Reached from both Unloaded and window Closed; the isInit guard in UnInit makes a second
        /// call do nothing.
        /// </summary>
        public void Dispose()
        {
            UnInit();
            GC.SuppressFinalize(this);
        }

        public void ClearSelectedPhoto()
        {
            listFiles.SelectedItem = null;
        }

        #region UI事件管理

        /// <summary>
        /// 全屏加载控件
        /// </summary>
        public void UiControl_Loaded(object sender, RoutedEventArgs e)
        {
            Init();
        }

        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        private void WindowClosed(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// 控件卸载
        /// </summary>
        public void UiControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        #endregion

        public void ScollToTop()
        {
            // Installs a dispatcher context on the calling thread, then posts the scroll, so it
            // runs later on the application dispatcher rather than inside the caller.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(pl =>
            {
                var scrollViewer = ControlsTool.FindVisualChild<ScrollViewer>(listFiles, false);
                scrollViewer?.ScrollToTop();
            }, null);
        }

        public void ScollToBottom()
        {
            log.Debug("ScollToBottom:");
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(pl =>
            {
                var scrollViewer = ControlsTool.FindVisualChild<ScrollViewer>(listFiles, false);
                if (null != scrollViewer)
                {
                    scrollViewer.ScrollToBottom();
                    var count = boardCanvas.CurFile.SlidePages.Count;
                    // Requires at least one page: with none, count - 1 is -1 and the indexer
                    // throws inside the posted callback.
                    listFiles.SelectedItem = boardCanvas.CurFile.SlidePages[count - 1];
                    Index = count - 1;
                }
            }, null);
        }

        public void ScollToItem()
        {
            log.Debug("ScollToItem:");
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(pl =>
            {
                var scrollViewer = ControlsTool.FindVisualChild<ScrollViewer>(listFiles, false);
                if (null != scrollViewer)
                {
                    // Reads SelectedItem when the callback runs, which is the item
                    // DisplaySelectedPhoto selected just before posting.
                    listFiles.ScrollIntoView(listFiles.SelectedItem);
                }
            }, null);
        }

        /// <summary>
        /// 重新开始演示后的初始化
        /// </summary>
        public void RestartIni()
        {
            Index = 0;
            canDisplayPhoto = true;
        }

        private void InitTimer()
        {
            if (null == wheelStopTimer)
            {
                // While running it ticks every 400 ms, and each tick may hide the scroll bar.
                wheelStopTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(400)
                };
                wheelStopTimer.Tick += WheelStopTimer_Tick;
            }
        }

        private void UnInitTimer()
        {
            if (null != wheelStopTimer)
            {
                wheelStopTimer.Stop();
                wheelStopTimer = null;
            }
        }

        /// <summary>
        /// Acts on button release, because the handler returns while the left button is still
        /// pressed.
        /// </summary>
        private async void BtnOpenFile(object sender, MouseButtonEventArgs e)
        {
            log.Debug("BtnOpenFile");
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            // Clicks whose source is not bound to a SlidePage, such as empty list space, are
            // ignored.
            var file = (e.OriginalSource as FrameworkElement)?.DataContext as SlidePage;
            if (null == file)
            {
                return;
            }

            if (!canPress)
            {
                log.Debug("防止频繁点击");
                return;
            }

            var index = boardCanvas.CurFile.IndexOf(file);
            canPress = false;
            // A click on the current thumbnail toggles between the photo and the camera. Example:
            // clicking a new page 2 shows it and sets the flag to false. Clicking page 2 again
            // returns to the camera, clears the selection and sets the flag to true. A third click
            // shows the photo again.
            if (index == Index)
            {
                canPress = false;
                Index = index;
                //重复图片处理
                if (Window.GetWindow(this) is MainWindow mainW)
                {
                    // While the camera is live, a repeat click always shows the photo.
                    if (mainW.camControl.IsPlaying)
                    {
                        canDisplayPhoto = true;
                    }

                    if (canDisplayPhoto)
                    {
                        await DisplaySelectedPhoto(file);
                    }
                    else
                    {
                        await mainW.ReturnTakePhoto(false);
                        listFiles.SelectedItem = null;
                    }


                    canDisplayPhoto = !canDisplayPhoto;
                }
            }
            else
            {
                Index = index;
                await DisplaySelectedPhoto(file);
                canDisplayPhoto = false;
            }

            canPress = true;
        }

        /// <summary>
        /// A jumpIndex of -1 keeps the current Index; any other value replaces Index first. Only
        /// non-jump calls send the change-page dot model.
        /// </summary>
        public async Task DisplaySelectedPhoto(SlidePage file, int jumpIndex = -1, bool isReLoad = false)
        {
            if (jumpIndex == -1)
            {
                boardCanvas.SlideIndex = Index;
            }
            else
            {
                Index = jumpIndex;
                boardCanvas.SlideIndex = jumpIndex;
            }

            // Clears the canvas's selected element before switching pages.
            boardCanvas.SelectAtom = null;

            PageCanvas.GotoPage(Index);

            listFiles.SelectedItem = file;

            ScollToItem();
            // The ChangePhotoEventMsg below is triggered only after this display task completes,
            // carrying the page Index.
            await GlobalProperty.Instance.CameraWin.DisplayPhoto(file.SnapThumbsFilePath, Index);

            var pcMsg = new ChangePhotoEventMsg
            {
                Index = Index
            };
            EventBus.GetInstance().AsycTriggerAction(pcMsg);

            if (jumpIndex == -1)
            {
                GernerMethod.SendDotModel(DotOperaType.AltimeterDotOpera_ChangePage);
            }
        }

        /// <summary>
        /// True when the deleted page's index is the one currently shown.
        /// </summary>
        public bool IsCurPageDeleted(int deleteIndex)
        {
            return deleteIndex == Index;
        }

        private void ClosePopup(object sender, RoutedEventArgs e)
        {
            ControlsTool.FindVisualParent<AltimeterWhiteBoardControl>(this, false)?.ShowPopup(false);
        }

        /// <summary>
        /// Re-syncs the selection with the canvas's SlideIndex whenever visibility changes. The
        /// IsLoaded check skips changes that happen before the list has loaded.
        /// </summary>
        private void PhotoThums_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (listFiles.IsLoaded)
            {
                listFiles.SelectedIndex = boardCanvas.SlideIndex;
            }
        }

        private void ListFiles_Loaded(object sender, RoutedEventArgs e)
        {
            listFiles.SelectedIndex = boardCanvas.SlideIndex;
        }

        private void ListFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            log.Debug("ListFiles_SelectionChanged:");
        }

        private void WheelStopTimer_Tick(object sender, EventArgs e)
        {
            if (null == verScrollBar)
            {
                return;
            }

            // Hides the bar only when the mouse is outside the scroll area. Stopping here means
            // the timer keeps ticking while the mouse stays in that area.
            if (!isMoveInScroll && verScrollBar.Visibility == Visibility.Visible)
            {
                verScrollBar.Visibility = Visibility.Hidden;
                wheelStopTimer.Stop();
            }
        }

        private void GridScroll_MouseMove(object sender, MouseEventArgs e)
        {
            isMoveInScroll = true;
            if (null != verScrollBar)
            {
                verScrollBar.Visibility = Visibility.Visible;
            }
        }

        private void ScrollBar_MouseLeave(object sender, MouseEventArgs e)
        {
            isMoveInScroll = false;
            if (null != verScrollBar)
            {
                verScrollBar.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Makes the grid and the scroll bar alternate: the grid is shown when the bar is Hidden
        /// and hidden when the bar is Visible. Collapsed changes nothing.
        /// </summary>
        private void ScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (null != verScrollBar && null != gidScroll)
            {
                if (verScrollBar.Visibility == Visibility.Hidden)
                {
                    gidScroll.Visibility = Visibility.Visible;
                }

                if (verScrollBar.Visibility == Visibility.Visible)
                {
                    gidScroll.Visibility = Visibility.Hidden;
                }
            }
        }

        private void ListFiles_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Any wheel movement shows the bar and starts the timer that later hides it.
            if (Math.Abs(e.Delta) > 0 && null != verScrollBar)
            {
                verScrollBar.Visibility = Visibility.Visible;
                wheelStopTimer.Start();
            }
        }

        private void listFiles_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            log.Debug("listFiles_IsVisibleChanged:");
            if (Equals(e.NewValue, true))
            {
                // When pages were added beyond lastSlideCount, it returns without scrolling and
                // without updating the count.
                if (boardCanvas.CurFile.SlidePages.Count > lastSlideCount)
                {
                    return;
                }
                lastSlideCount = boardCanvas.CurFile.SlidePages.Count;
                ScollToItem();
            }
        }

        /// <summary>
        /// 打开文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOpenPhotoDir(object sender, RoutedEventArgs e)
        {
            // Opens Windows Explorer on the user's photo folder.
            FileUtil.StartProcess("explorer.exe", Constants.ShowcasePhotoPathforUser);
        }
    }
}
