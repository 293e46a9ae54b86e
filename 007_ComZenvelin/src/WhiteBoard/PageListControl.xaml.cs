/*
 * Shows the current whiteboard file's pages as thumbnails through the bound PagesModel. It lets
 * the user open a page, add a blank page, multi-select and delete pages, and append a page read
 * from a JSON file. Page commands go through PageCanvas, which uses an explicitly set canvas or
 * else the WhiteBoardCanvas passed to SetFile. MouseStylusDown, MouseStylusUp and MouseStylusLeave
 * share lastPoint and distance, so a press and release count as a tap only when the pointer barely
 * moves. Scrolling turns the vertical offset into a row index for the model and raises
 * ScrollChanged, while a 400 ms wheel timer hides the scroll bar again. Loaded runs Init once, and
 * Unloaded or closing the window runs UnInit, so the next Loaded initialises again.
 */
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.Utils;
using Com.Zenvelin.WhiteBoard.ViewModels;
using EventCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// PageListControl.xaml 的交互逻辑
    /// </summary>
    public partial class PageListControl : UserControl, IDisposable, IUIContent
    {
        private readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Explicit canvas set through PageCanvas; while it is null, page commands fall back to
        /// boardCanvas.
        /// </summary>
        private IPageCanvas pageCanvas = null;
        /// <summary>
        /// Set by SetFile(WhiteBoardCanvas); its SlideIndex drives the initial scroll position in
        /// the Loaded and IsVisibleChanged handlers.
        /// </summary>
        private WhiteBoardCanvas boardCanvas = null;
        /// <summary>
        /// Read by SetRowOrColItem and by every row-height calculation (200 when vertical, 163
        /// otherwise); normally set through SetVerticalOrHorizontalShow.
        /// </summary>
        public bool IsVerticalShowThumbnail = false;//垂直或者横向显示缩略图
        #region 鼠标滚轮滚动timer
        /// <summary>
        /// 鼠标滚轮滚动timer
        /// </summary>
        private DispatcherTimer wheelStopTimer;
        /// <summary>
        /// 鼠标是否在滚动区域
        /// </summary>
        private bool isMoveInScroll;
        /// <summary>
        /// Template parts cached by GidScroll and VerScrollBar on the first lookup that finds them.
        /// </summary>
        private Grid gridScroll;
        private ScrollBar scrollBar;
        #endregion
        /// <summary>
        /// Looks up "GridScroll" inside the ScrollViewer named "scroll" in listFiles' template.
        /// Until both are found it returns null and retries on the next access. MouseMove is hooked
        /// only when the grid is first cached, so the handler is never added twice.
        /// </summary>
        private Grid GidScroll
        {
            get
            {
                if (gridScroll == null)
                {
                    ScrollViewer scrollViewer = this.listFiles.Template.FindName("scroll", this.listFiles) as ScrollViewer;
                    if (scrollViewer != null)
                    {
                        var gridSourll = scrollViewer.Template.FindName("GridScroll", scrollViewer) as Grid;
                        if (gridSourll != null)
                        {
                            gridScroll = gridSourll;
                            gridScroll.MouseMove += GridScroll_MouseMove;
                        }

                        return gridSourll;
                    }

                    return null;
                }

                return gridScroll;
            }
        }
        /// <summary>
        /// Same lazy lookup for the template's PART_VerticalScrollBar. MouseLeave and
        /// IsVisibleChanged are attached once, when the bar is first cached.
        /// </summary>
        private ScrollBar VerScrollBar
        {
            get
            {
                if (scrollBar == null)
                {
                    ScrollViewer scrollViewer = this.listFiles.Template.FindName("scroll", this.listFiles) as ScrollViewer;
                    if (scrollViewer != null)
                    {
                        var scrollbar = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;
                        if (scrollbar != null)
                        {
                            scrollBar = scrollbar;
                            scrollBar.MouseLeave += ScrollBar_MouseLeave;
                            this.scrollBar.IsVisibleChanged += ScrollBar_IsVisibleChanged;
                        }

                        return scrollbar;
                    }

                    return null;
                }

                return scrollBar;
            }
        }
        /// <summary>
        /// Guards Init so that repeated Loaded events do not subscribe to Closed again or recreate
        /// the timer; UnInit clears it.
        /// </summary>
        private bool isInit = false;
        public bool IsInit { get { return isInit; } }

        public PagesModel PagesModel { get { return pagesModel; } }

        public CheckBox CbSel { get { return cbSel; } }

        public bool IsUseVerticalDefalutThumbnail { get; set; }

        public bool IsUseGrayDefaultThumbnail { get; set; }

        public System.Windows.Media.Stretch ThumbnailImageStretch { get; set; } = System.Windows.Media.Stretch.UniformToFill;

        public System.Windows.Media.Brush ThumbnailBackground { get; set; } = System.Windows.Media.Brushes.Transparent;

        public PageListControl()
        {
            InitializeComponent();
            this.Loaded += UiControl_Loaded;
            this.Unloaded += UiControl_Unloaded;
            // The upload button stays visible only when EnvirType equals 1.
            if (Constants.EnvirType != 1) //主讲客户端
            {
                this.btnUploadPage.Visibility = Visibility.Collapsed;
            }
        }

        public void Init()
        {
            // isInit is set before the try block, so an exception is only logged and Init is not
            // retried until UnInit resets the flag.
            if (isInit)
            {
                return;
            }
            isInit = true;
            try
            {
                Window.GetWindow(this).Closed += WindowClosed;
                InitTimer();
            }
            catch (Exception exception)
            {
                this.log.Error(nameof(Init), exception);
            }
        }
        public void UnInit()
        {
            // Stops and drops the wheel timer. Clearing isInit lets a later Loaded initialise
            // again.
            if (isInit)
            {
                UnInitTimer();
            }
            isInit = false;
        }

        public void Dispose()
        {
            // Can run twice, from Unloaded and from window close; the second run finds no timer
            // and does nothing.
            UnInit();
        }

        public void UiControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.log.Info("UiControl_Loaded");

            // Init must come first so the window hook and timer exist. The row and column counts
            // then use the control's actual laid-out size.
            Init();

            SetRowOrColItem();
        }
        private void WindowClosed(object sender, EventArgs e)
        {
            Dispose();
        }
        public void UiControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.log.Info("UiControl_Unloaded");

            Dispose();
        }

        private void SetRowOrColItem()
        {
            // In horizontal mode, a list 500 high gives ceil(500/163) = 4 rows, and one 650 wide
            // gives floor(650/200) = 3 columns. A zero size still yields 1 through Math.Max.
            // Vertical mode always uses 2 rows by 5 columns.
            this.pagesModel.RowItem = IsVerticalShowThumbnail ? 2 : Math.Max(1, (int)Math.Ceiling(this.listFiles.ActualHeight / 163));
            this.pagesModel.ColItem = IsVerticalShowThumbnail ? 5 : Math.Max(1, (int)Math.Floor(this.listFiles.ActualWidth / 200));
        }
        /// <summary>
        /// 设置缩略图垂直或者横向显示
        /// </summary>
        /// <param name="isVerticalShow"></param>
        public void SetVerticalOrHorizontalShow(bool isVerticalShow = false,
            bool isUseVerticalDefalutThumbnail = false,
            bool isUseGrayDefaultThumbnail = false,
            System.Windows.Media.Stretch thumbnailImageStretch = System.Windows.Media.Stretch.UniformToFill,
            string brushStr = "")
        {
            // Swaps the item template, container style, margin and fixed height for the chosen
            // orientation. It does not recompute rows and columns; that happens on the next size
            // change or Loaded. An empty brushStr means a transparent background; otherwise the
            // string is parsed by BrushConverter, e.g. "#FFEEEEEE".
            IsVerticalShowThumbnail = isVerticalShow;
            if (IsVerticalShowThumbnail)
            {
                listFiles.Margin = new Thickness(10, 17, 0, 0);
                Height = 538;
                listFiles.ItemTemplate = (DataTemplate)this.FindResource("PageVerticalDataItem");
                listFiles.ItemContainerStyle = (Style)this.FindResource("PageVerticalItem");
            }
            else
            {
                listFiles.Margin = new Thickness(12, 17, 5, 0);
                Height = 648;
                listFiles.ItemTemplate = (DataTemplate)this.FindResource("PageDataItem");
                listFiles.ItemContainerStyle = (Style)this.FindResource("PageItem");
            }
            IsUseVerticalDefalutThumbnail = isUseVerticalDefalutThumbnail;
            IsUseGrayDefaultThumbnail = isUseGrayDefaultThumbnail;
            this.ThumbnailImageStretch = thumbnailImageStretch;
            if (string.IsNullOrEmpty(brushStr))
            {
                this.ThumbnailBackground = System.Windows.Media.Brushes.Transparent;
            }
            else
            {
                System.Windows.Media.BrushConverter brushConverter = new System.Windows.Media.BrushConverter();
                System.Windows.Media.Brush brush = (System.Windows.Media.Brush)brushConverter.ConvertFromString(brushStr);
                this.ThumbnailBackground = brush;
            }
        }
        public void SetFile(WhiteBoardCanvas boardCanvas)
        {
            // A null canvas is ignored entirely, so the model's file and boardCanvas keep their
            // previous values.
            if (boardCanvas != null)
            {
                pagesModel.FileContent = boardCanvas.CurFile;
                this.boardCanvas = boardCanvas;
                #region 防止入会问题，上来先滚到底部问题(上来前先滚一下，解决入会问题)
                if (boardCanvas != null)
                {
                    // Removing each handler before adding it keeps exactly one subscription when
                    // SetFile is called repeatedly for the same list.
                    listFiles.IsVisibleChanged -= PageListControl_IsVisibleChanged;
                    listFiles.IsVisibleChanged += PageListControl_IsVisibleChanged;
                    listFiles.Loaded -= ListFiles_Loaded;
                    listFiles.Loaded += ListFiles_Loaded;
                }
                #endregion
            }
        }

        public void SetFile(Com.Zenvelin.MateFiles.Pages.FileContent file)
        {
            // A null file clears the model's content but leaves the selection checkbox as it was.
            pagesModel.FileContent = file;
            if (file != null)
            {
                // With no pages there is nothing to select, so the multi-select checkbox is hidden
                // and the current call stack is logged.
                this.cbSel.Visibility = file.SlidePages.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
                if(this.cbSel.Visibility == Visibility.Collapsed)
                {
                    string stackTrace = new System.Diagnostics.StackTrace().ToString();
                    log.Debug($"cbSel.Visibility:不显示{stackTrace}");
                }
            }
        }

        public void ScollToEnd()
        {
            UtilTools.RunCurrent(new Action(delegate ()
            {
                // Scrolls the first ScrollViewer found under listFiles; does nothing if the
                // template has not produced one yet.
                var scrollView = this.listFiles.FindVisualChild<ScrollViewer>(false);
                if (scrollView != null)
                {
                    scrollView.ScrollToBottom();
                }
            }));
        }


        public void AdjustSelectSlidePageByIndex(int index)
        {
            pagesModel.SelectIndex = index;
        }
        /// <summary>
        /// Gesture state shared by the down, up and leave handlers. lastPoint is null when no left
        /// press or stylus down is pending.
        /// </summary>
        double distance;
        Point? lastPoint = null;
        private void MouseStylusDown(object sender, RoutedEventArgs e)
        {
            //触控屏，MouseDown事件会触发两次，ChangedButton为None的，也添加处理下
            //同时点击
            if (e is MouseButtonEventArgs)
            {
                // Touch input also raises promoted mouse events; skipping mouse events while a
                // stylus is over the element keeps one touch from being handled twice.
                if ((e.OriginalSource as FrameworkElement).IsStylusOver)
                {
                    log.Info($"MouseDown StylusOver Return");
                    return;
                }
                MouseButtonEventArgs mouseButton = e as MouseButtonEventArgs;
                log.Info($"MouseDown LeftButton: {mouseButton.LeftButton.ToString()} ChangedButton: {mouseButton.ChangedButton.ToString()}");
                // Any other button cancels a pending gesture, so its release cannot count as a
                // tap.
                if (mouseButton.ChangedButton != MouseButton.Left)
                {
                    lastPoint = null;
                    distance = 0;
                    return;
                }
                if (mouseButton.LeftButton == MouseButtonState.Pressed)
                {
                    lastPoint = mouseButton.GetPosition(this);
                    distance = 0;
                }
            }
            else if (e is StylusEventArgs)
            {
                StylusEventArgs eventArgs = e as StylusEventArgs;
                lastPoint = eventArgs.GetPosition(this);
                distance = 0;
                log.Info($"StylusDown Point({lastPoint.Value.X},{lastPoint.Value.Y})");

            }
        }
        private void MouseStylusUp(object sender, RoutedEventArgs e)
        {
            if (e is MouseButtonEventArgs)
            {
                MouseButtonEventArgs mouseButton = e as MouseButtonEventArgs;
                if (mouseButton.OriginalSource != null && (mouseButton.OriginalSource as FrameworkElement).IsStylusOver)
                {
                    log.Info($"MouseUp StylusOver Return");
                    return;
                }
                // Releasing another button clears the gesture, so the try block below returns at
                // the lastPoint check.
                if (mouseButton.ChangedButton != MouseButton.Left)
                {
                    lastPoint = null;
                    distance = 0;
                    return;
                }
                if (lastPoint != null)
                {
                    var pos = mouseButton.GetPosition(this);
                    this.distance = (pos - lastPoint.Value).Length;
                }
            }
            else if (e is StylusEventArgs)
            {
                StylusEventArgs eventArgs = e as StylusEventArgs;
                if (eventArgs != null && lastPoint != null)
                {
                    var cur = eventArgs.GetPosition(this);
                    distance = (cur - lastPoint.Value).Length;
                    log.Info($"StylusUp({cur.X},{cur.Y}) MoveX:{cur.X - lastPoint.Value.X}  MoveY:{cur.Y - lastPoint.Value.Y}");

                }
            }

            try
            {
                // Reached after a leave, a non-left press, or an up with no matching down.
                if (!lastPoint.HasValue)
                {
                    log.Info($"lastPoint == null Return");
                    return;

                }
                this.log.Info($"MouseStylusUp distance: {distance.ToString()}");
                // Example: down at (100,100) and up at (106,108) is a distance of exactly 10,
                // which still counts as a tap.
                if (distance > 10)
                {
                    // 超过10像素认为是移动，触发滚动
                    return;
                }
                var fe = e.OriginalSource as FrameworkElement;
                var page = fe?.DataContext as SlidePage;
                if (page == null)
                {
                    return;
                }
                // Clicks on a page's checkbox are counted by PageChecked instead.
                if (fe is CheckBox || fe.TemplatedParent is CheckBox)
                {
                    // 当前正在操作选中框
                    return;
                }
                if (cbSel.IsChecked == true)
                {
                    // 多选操作，修改选中状态
                    page.IsSelected = !page.IsSelected;
                    return;
                }
                // The order matters: checkbox clicks, then multi-select toggling, then add or
                // navigate. In selection mode a tap only toggles the page, even on the empty page.
                if (page.IsEmpty)
                {
                    // 空白页白板，新建白板
                    log.Info($"MouseStylusUp AddNewPageClick");
                    AddNewPageClick(sender, e);
                }
                else
                {
                    // 跳转到对应页
                    log.Info($"MouseStylusUp GotoPage");
                    // The page's position in CurPages is used directly as the canvas page index.
                    var index = pagesModel.CurPages.IndexOf(page);
                    this.PageCanvas.GotoPage(index);

                    ClosePopup();

                    pagesModel.SelectIndex = index;
                }
            }
            catch (Exception exception)
            {
                this.log.Error("MouseStylusUp Error: ", exception);
            }
            finally
            {
                // Each release ends the gesture, whatever branch returned or threw.
                lastPoint = null;
                distance = 0;
            }


        }

        private void MouseStylusLeave(object sender, RoutedEventArgs e)
        {
            // Leaving cancels a pending press, so releasing after dragging off the list does not
            // open a page.
            lastPoint = null;
            distance = 0;
            log.Info($"MouseStylusLeave");
        }
        private void AddNewPageClick(object sender, RoutedEventArgs e)
        {
            // Adding is disabled while multi-select is on.
            if (cbSel.IsChecked == true)
                return;

            // SelectIndex is set to the current page count, one past the last existing page (5 for
            // a five-page file), before AddPage is called.
            pagesModel.SelectIndex = pagesModel.FileContent.PageCount;
            PageCanvas.AddPage(-1);

            ClosePopup();
        }
        public IPageCanvas PageCanvas
        {
            // Private getter: callers outside may only assign a canvas. It returns null when
            // neither a canvas nor SetFile(WhiteBoardCanvas) has been provided.
            private get
            {
                if(pageCanvas == null)
                {
                    return this.boardCanvas;
                }
                else
                {
                    return pageCanvas;
                }
            }
            set
            {
                pageCanvas = value;
            }
        }

        private void ListFiles_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Any wheel movement shows the scroll bar and starts the 400 ms timer, which hides the
            // bar again once the pointer is not over the scroll area.
            if (Math.Abs(e.Delta) > 0 && VerScrollBar != null)
            {
                VerScrollBar.Visibility = Visibility.Visible;
                wheelStopTimer.Start();
            }
        }

        private void BtnComplete(object sender, RoutedEventArgs e)
        {
            // 取消选择
            cbSel.IsChecked = false;
            // Leaving selection mode resets the count; page selection flags are cleared by
            // BgnSelected.
            pagesModel.SelectCount = 0;
        }

        private void BgnSelected(object sender, RoutedEventArgs e)
        {
            // 取消选择
            if (cbSel.IsChecked == true)
                cbSel.Visibility = Visibility.Collapsed;
            else
                cbSel.Visibility = Visibility.Visible;

            foreach (var item in pagesModel.CurPages)
            {
                item.IsSelected = false;
            }
            pagesModel.SelectCount = 0;
            pagesModel.SelectPages.Clear();
            btnPageDelete.IsEnabled = pagesModel.SelectCount > 0;
            // An empty page list hides the checkbox whatever its state.
            if(pagesModel.CurPages.Count==0)
            {
                log.Debug($"BgnSelected cbSel.Visibility:不显示");
                cbSel.Visibility = Visibility.Collapsed;
            }
        }

        private void DeletePage(object sender, RoutedEventArgs e)
        {
            var indexs = new List<int>();
            bool isDeleteAll = false;
            var deletePageid = new List<string>();
            // Walking backwards makes indexs descending, e.g. selected pages 1, 3 and 4 give [4,
            // 3, 1]. deletePageid follows the same order.
            for (var i = pagesModel.CurPages.Count - 1; i > -1; i--)
            {
                var page = pagesModel.CurPages[i];
                if (page.IsSelected)
                {
                    indexs.Add(i);
                    deletePageid.Add(page.Id);
                }
            }

            if (indexs.Count < 1)
            {
                MateMessageBox.Show("未选择白板页", "", MessageBoxButton.OK);
                return;
            }
            bool isInPop = false;
            WhiteBoardCanvas boardCanvas = null;
            WhiteBoardControl boardControl = null;
            // A WhiteBoardCanvas as the parent's DataContext marks the list as hosted in the
            // board's pop-up; that path also updates the selection and reattaches handlers below.
            var cancel = (this.Parent as FrameworkElement).DataContext as WhiteBoardCanvas;
            if (cancel != null)
            {
                isInPop = true;
                boardCanvas = cancel;
                boardControl = this.FindVisualParent<WhiteBoardControl>(true);
                // Detached while the confirmation box is open, because showing it deactivates this
                // window and would otherwise run the board control's Deactivated handler.
                if (boardControl != null)
                    Window.GetWindow(this).Deactivated -= boardControl.WhiteBoardControl_Deactivated;
            }

            MsgInfo mes = new MsgInfo()
            {
                FirstMsg = SR.GetString("确定删除白板页？"),
                SecMsg = SR.GetString("将永久性删除，不能撤销"),
                Owner = this,
                BtnType = (MessageBoxButton)6,
                BIcon = MessageBoxImage.Question,
                OkContent = SR.GetString("Delete"),
            };

            if (isInPop)
            {
                // In the pop-up the message box gets a mouse hook whose action only logs the
                // click.
                mes.IsSetMouseHook = true;
                mes.MouseHookAction = () =>
                {
                    log.Debug($"窗体外点击，关闭弹窗");
                };
            }
            if (MateMessageBox.Show(mes) == MessageBoxResult.OK)
            {
                // Computed before DeletePages, while CurPages still holds the deleted pages.
                isDeleteAll = this.PagesModel.CurPages.Count == indexs.Count;
                this.PageCanvas.DeletePages(indexs.ToArray());
                pagesModel.SelectCount = 0;

                if (isInPop)
                {
                    // Finds the canvas's current page by Id among the remaining pages. SelectIndex
                    // stays -1 if it is gone, and the list scrolls to the end when it is the last
                    // page.
                    var curId = boardCanvas.CurPage.Id;
                    pagesModel.SelectIndex = -1;
                    for(int i=0;i< pagesModel.FileContent.SlidePages.Count;i++ )
                    {
                        if(pagesModel.FileContent.SlidePages[i].Id == curId)
                        {
                            pagesModel.SelectIndex = i;
                            break;
                        }
                    }
                    if (pagesModel.SelectIndex == boardCanvas.CurFile.SlidePages.Count - 1)
                        ScollToEnd();

                    EventBus.GetInstance().AsycTriggerId(new Com.Zenvelin.WhiteBoard.Msgs.PageEventMsg(103L, null, this) { PageIndex = pagesModel.SelectIndex });
                }
                else
                {
                    // Ids are joined with a trailing comma, e.g. "a,b,", and sent as a
                    // PcModeWhiteBoardDeletePage module event.
                    var content = string.Empty;
                    foreach (var item in deletePageid)
                    {
                        content += item;
                        content += ",";
                    }
                    var data = new ModuleEventData(ModuleMsgType.PcModeWhiteBoardDeletePage, content);
                    EventCore.EventBus.GetInstance().AsycTriggerId(data);
                }
                pagesModel.IsSelected = false;
            }

            // Reattaches the Deactivated handler. After deleting every page, it is also called
            // directly with null arguments.
            if (isInPop && boardControl != null)
            {
                Window.GetWindow(this).Deactivated += boardControl.WhiteBoardControl_Deactivated;
                if (isDeleteAll)
                    boardControl.WhiteBoardControl_Deactivated(null, null);
            }
        }

        private void PageChecked(object sender, RoutedEventArgs e)
        {
            // Keeps SelectCount and SelectPages in step with each checkbox toggle; Delete is
            // enabled only while the count is above zero.
            var page = (sender as CheckBox)?.DataContext as SlidePage;
            if (sender is CheckBox && (sender as CheckBox).IsChecked == true)
            {
                this.pagesModel.SelectCount += 1;
                this.pagesModel.SelectPages.Add(page);
            }
            else
            {
                this.pagesModel.SelectCount -= 1;
                this.pagesModel.SelectPages.Remove(page);
            }
            this.btnPageDelete.IsEnabled = this.pagesModel.SelectCount > 0;
        }

        #region 鼠标滚轮滚动timer
        private void InitTimer()
        {
            // Created only once per Init and not started here; the first wheel event starts it.
            if (wheelStopTimer == null)
            {
                wheelStopTimer = new DispatcherTimer();
                wheelStopTimer.Interval = TimeSpan.FromMilliseconds(400);
                wheelStopTimer.Tick += WheelStopTimer_Tick;
            }
        }
        private void UnInitTimer()
        {
            if (wheelStopTimer != null)
            {
                wheelStopTimer.Stop();
                // Dropping the instance means the next Init builds a fresh timer with a new Tick
                // subscription.
                wheelStopTimer = null;
            }
        }

        private void ClosePopup()
        {
            // Closes the nearest Popup ancestor; does nothing when the list is not hosted in one.
            var popup = this.FindVisualParent<Popup>(false);
            if (popup != null)
            {
                popup.IsOpen = false;
            }
        }
        #endregion

        private void ScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The scroll grid and the scroll bar swap: the grid shows while the bar is hidden and
            // hides while it is visible. Collapsed leaves the grid unchanged.
            if (VerScrollBar != null && GidScroll != null)
            {
                if (VerScrollBar.Visibility == Visibility.Hidden)
                {
                    GidScroll.Visibility = Visibility.Visible;
                }

                if (VerScrollBar.Visibility == Visibility.Visible)
                {
                    GidScroll.Visibility = Visibility.Hidden;
                }
            }
        }
        private void ListFiles_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps RowItem and ColItem matched to the list's current size.
            SetRowOrColItem();
        }


        private void ListFilesScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only vertical movement changes the first visible row, so other scroll changes are
            // ignored.
            if (e.VerticalChange == 0)
                return;
            string.Format("ListFilesScrollChanged：{0}- {1}", e.VerticalOffset, e.ViewportHeight).WriteToConsoleLine();

            var scrollView = e.OriginalSource as ScrollViewer;
            string.Format("Height:{0}", scrollView.ExtentHeight).WriteToConsoleLine();
            // 163 is one horizontal-layout row (153 thumbnail height plus 10 bottom margin), so
            // the floor gives the index of the first visible row. Example: an offset of 400 gives
            // row 2. The vertical layout uses 190-high cells, so its rows are 200 (190 plus 10).
            var offset = (int)Math.Floor(e.VerticalOffset / (IsVerticalShowThumbnail ? 200 : 163));
            // The model scrolls to the computed row, and its resulting ShowIndex is reported to
            // ScrollChanged subscribers.
            this.pagesModel.ScrollToLine(offset);
            OnScrollChanged(this.pagesModel.ShowIndex);
        }

        private void WheelStopTimer_Tick(object sender, EventArgs e)
        {
            if (VerScrollBar == null)
            {
                return;
            }

            // While the pointer is over the scroll area the timer keeps ticking every 400 ms and
            // hides the bar only after the pointer leaves.
            if (!isMoveInScroll && VerScrollBar.Visibility == Visibility.Visible)
            {
                VerScrollBar.Visibility = Visibility.Hidden;
                wheelStopTimer.Stop();
            }
        }
        private void GridScroll_MouseMove(object sender, MouseEventArgs e)
        {
            // Marks the pointer as inside the scroll area, so WheelStopTimer_Tick keeps the bar
            // visible; ScrollBar_MouseLeave clears the flag.
            isMoveInScroll = true;
            if (VerScrollBar != null)
            {
                VerScrollBar.Visibility = Visibility.Visible;
            }
        }
        private void ScrollBar_MouseLeave(object sender, MouseEventArgs e)
        {
            isMoveInScroll = false;
            if (VerScrollBar != null)
            {
                VerScrollBar.Visibility = Visibility.Hidden;
            }
        }

        public event EventHandler<ScrollIndexEventArgs> ScrollChanged;
        private void OnScrollChanged(int bgnIndex)
        {
            ScrollChanged?.Invoke(this, new ScrollIndexEventArgs(bgnIndex));
        }
        #region Uuid页面打开埋点
        /// <summary>
        /// One id is shared by the show event and the matching hide event, so both analytics
        /// records carry it.
        /// </summary>
        private string uuidPage;
        private void PageListControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var cancel = (this.Parent as FrameworkElement).DataContext as WhiteBoardCanvas;
            // Analytics run only when the parent's DataContext is a WhiteBoardCanvas. Showing
            // creates a new id; hiding resends the last id if there is one.
            if (cancel != null)
            {
                if (((bool)e.NewValue) == true)
                {
                    this.uuidPage = System.Guid.NewGuid().ToString("N");
                    GernerMethod.SendDotModel(DotOperaType.主讲端白板点击白板页图标按钮, uuidPage);
                }
                else
                {
                    if (!string.IsNullOrEmpty(uuidPage))
                    {
                        GernerMethod.SendDotModel(DotOperaType.主讲端白板点击白板页图标按钮, uuidPage);
                    }
                }
            }

            // Runs on both show and hide once listFiles is loaded. boardCanvas is always set here,
            // since only SetFile(WhiteBoardCanvas) attaches this handler.
            if (this.listFiles.IsLoaded)
            {
                this.pagesModel.SelectIndex = boardCanvas.SlideIndex;
                Console.WriteLine("PageListControl_IsVisibleChanged:" + listFiles.SelectedIndex.ToString() );
                // Example: SlideIndex 10 with 3 columns gives ceil(3.33) = 4. In horizontal mode
                // the offset is (4 - 2) * 163 = 326, leaving the page's row about two rows down
                // from the top.
                int scrollVal = (int)Math.Ceiling(boardCanvas.SlideIndex / (double)this.pagesModel.ColItem);

                double verticaloffset = Math.Max(0, (scrollVal - 2) * (IsVerticalShowThumbnail ? 200 : 163));
                var scrollView = listFiles.FindVisualChild<ScrollViewer>(false);
                if (scrollView != null)
                    scrollView.ScrollToVerticalOffset(verticaloffset);


                // ListIndex change notification is raised later through BasicUtil.SetTimers
                // instead of immediately.
                BasicUtil.SetTimers(() =>
                {
                    pagesModel.RaisePropertyChanged(pagesModel, "ListIndex");
                }, 1, false);
            }
        }
        #endregion

        #region 防止入会问题，上来先滚到底部问题(上来前先滚一下，解决入会问题) 
        /// <summary>
        /// Waits 50 ms on a background thread, then marshals the scroll onto listFiles' dispatcher,
        /// where the ScrollViewer must be touched.
        /// </summary>
        private async Task ScrollToVerticalOffsetTask(ScrollViewer scrollView,double verticaloffset)
        {
            await Task.Delay(50);
            await listFiles.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (scrollView != null)
                    scrollView.ScrollToVerticalOffset(verticaloffset);
            }));
        }
        private void ListFiles_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses the same row arithmetic as PageListControl_IsVisibleChanged. PPT and document
            // files scroll after a 50 ms delay; other files scroll immediately.
            this.pagesModel.SelectIndex = boardCanvas.SlideIndex;
            Console.WriteLine("ListFiles_Loaded:" + listFiles.SelectedIndex.ToString());
            int scrollVal = (int)Math.Ceiling(boardCanvas.SlideIndex / (double)this.pagesModel.ColItem);
            double verticaloffset = Math.Max(0, (scrollVal - 2) * (IsVerticalShowThumbnail ? 200 : 163));
            var scrollView = listFiles.FindVisualChild<ScrollViewer>(false);
            if (boardCanvas.IsPPT || boardCanvas.IsDocument)
            {
                Task.Run(() => ScrollToVerticalOffsetTask(scrollView, verticaloffset));
            }
            else
            {
                if (scrollView != null)
                    scrollView.ScrollToVerticalOffset(verticaloffset);
            }
        }
        #endregion

        #region 上传白板页
        private void BtnUploadPageClick(object sender, RoutedEventArgs e)
        {
            SlidePage slide = null;
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            // A chosen path that no longer exists yields a new blank SlidePage. A JSON parse
            // failure is logged and nothing is added. A file that deserializes to null is skipped
            // too.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filePath = dlg.FileName;
                if (System.IO.File.Exists(filePath))
                {
                    try
                    {
                        slide = JsonConvert.DeserializeObject<SlidePage>(FileUtil.ReadFile(filePath, null), new ShapeConverter());
                    }
                    catch (Exception exception)
                    {
                        this.log.Error(nameof(BtnUploadPageClick), exception);
                        return;
                    }
                }
                else
                {
                    slide = new SlidePage();
                }
                if (slide == null)
                {
                    return;
                }
                // The page is appended to the file's page list first, then announced on the event
                // bus with PageIndex -1.
                this.pagesModel.FileContent.SlidePages.Add(slide);
                EventBus.GetInstance().AsycTriggerId(new PageEventMsg(101L, slide, this)
                {
                    PageIndex = -1
                });
            }
        }
        #endregion
    }
}
