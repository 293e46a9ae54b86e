/*
 * A WPF control that shows a large collection of native file items in a list box and keeps a view
 * model in step with the visible area. Item template, container style and item size come in as
 * dependency properties; each change is pushed into the list and the model. Each change of size
 * recomputes how many rows and columns fit. Vertical scrolling turns the offset into a first line
 * index for the model and raises ScrollChanged. A timer created on Loaded and dropped on Unloaded
 * hides the vertical scroll bar again after scrolling stops, unless the mouse is over the scroll
 * area.
 */
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Utils;
using log4net;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    ///     NativeLargeFileList.xaml 的交互逻辑
    /// </summary>
    public partial class NativeLargeFileList : UserControl
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The change callback assigns the new template straight to the list's ItemTemplate.
        /// </summary>
        public static readonly DependencyProperty ItemDataTemplateProperty = DependencyProperty.Register(
            "ItemDataTemplate", typeof(DataTemplate), typeof(NativeLargeFileList),
            new FrameworkPropertyMetadata(null, OnItemDataTemplateChanged));


        public static readonly DependencyProperty ItemStyleProperty = DependencyProperty.Register(
            "ItemStyle", typeof(Style), typeof(NativeLargeFileList),
            new FrameworkPropertyMetadata(null, OnItemStyleChanged));

        /// <summary>
        /// The default of NaN is also what the setter restores when it is given NaN.
        /// </summary>
        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register(
            "ItemHeight", typeof(double), typeof(NativeLargeFileList),
            new FrameworkPropertyMetadata(Double.NaN, OnItemHeightChanged));

        /// <summary>
        /// The default of positive infinity yields a single column, because any finite width
        /// divided by infinity floors to 0 and is then raised to 1.
        /// </summary>
        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register(
"ItemWidth", typeof(double), typeof(NativeLargeFileList),
new FrameworkPropertyMetadata(double.PositiveInfinity, OnItemWidthChanged));


        /// <summary>
        /// Hides the vertical scroll bar 400 ms after scrolling. It is null before Loaded and after
        /// Unloaded, so OnScrollChanged does nothing to the bar then.
        /// </summary>
        private DispatcherTimer wheelStopTimer;

        /// <summary>
        /// True once the mouse has moved over the scroll grid and false once it leaves the scroll
        /// bar. While it is true, the timer leaves the bar visible.
        /// </summary>
        private bool isMoveInScroll = false;


        private System.Windows.Controls.Grid gridScroll = null;
        /// <summary>
        /// Looks up "GridScroll" in the template of the list's "scroll" ScrollViewer, then caches
        /// it and subscribes MouseMove only on the first successful lookup. If either template part
        /// is not there yet, it returns null and tries again on the next access.
        /// </summary>
        private System.Windows.Controls.Grid GidScroll
        {
            get
            {
                if (gridScroll == null)
                {
                    var scv = this.listFiles.Template.FindName("scroll", this.listFiles) as ScrollViewer;
                    if (scv != null)
                    {
                        var grid = scv.Template.FindName("GridScroll", scv) as Grid;
                        if (grid != null)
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

        private System.Windows.Controls.Primitives.ScrollBar scrollBar;
        /// <summary>
        /// Same lazy lookup for the ScrollViewer's PART_VerticalScrollBar. Its MouseLeave and
        /// IsVisibleChanged handlers are attached once, when the bar is first found.
        /// </summary>
        private System.Windows.Controls.Primitives.ScrollBar VerScrollBar
        {
            get
            {
                if (scrollBar == null)
                {
                    var scv = this.listFiles.Template.FindName("scroll", this.listFiles) as ScrollViewer;
                    if (scv != null)
                    {
                        var sroll = scv.Template.FindName("PART_VerticalScrollBar", scv) as ScrollBar;
                        if (sroll != null)
                        {
                            scrollBar = sroll;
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
        public NativeLargeFileModel Model => model;

        [Bindable(true)]
        [Category("Design")]
        public DataTemplate ItemDataTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ItemDataTemplateProperty);
            }

            // A null value clears the local value instead of storing null, so the property falls
            // back to its default and any style setter.
            set
            {
                if (value == null)
                {
                    ClearValue(ItemDataTemplateProperty);
                }
                else
                {
                    SetValue(ItemDataTemplateProperty, value);
                }
            }
        }

        private static void OnItemDataTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (NativeLargeFileList)d;
            DataTemplate oldvalue = (DataTemplate)e.OldValue;
            DataTemplate newvalue = (DataTemplate)e.NewValue;
            ctrl.SetDataItemTemplete(newvalue);
        }

        [Bindable(true)]
        [Category("Design")]
        public Style ItemStyle
        {
            get
            {
                return (Style)GetValue(ItemStyleProperty);
            }

            set
            {
                if (value == null)
                {
                    ClearValue(ItemStyleProperty);
                }
                else
                {
                    SetValue(ItemStyleProperty, value);
                }
            }
        }

        private static void OnItemStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (NativeLargeFileList)d;
            Style oldvalue = (Style)e.OldValue;
            Style newvalue = (Style)e.NewValue;
            // Each of the three callbacks reapplies style, height and width together, taking the
            // current values of the other two. RowItem and ColItem are therefore recomputed from
            // the current actual size on every change.
            ctrl.SetItemStyle(newvalue, ctrl.ItemHeight,ctrl.ItemWidth);
        }

        [Bindable(true)]
        [Category("Design")]
        public double ItemHeight
        {
            get
            {
                return (double)GetValue(ItemHeightProperty);
            }

            // NaN clears the local value, which restores the NaN default.
            set
            {
                if (double.IsNaN(value))
                {
                    ClearValue(ItemHeightProperty);
                }
                else
                {
                    SetValue(ItemHeightProperty, value);
                }
            }
        }
        private static void OnItemHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (NativeLargeFileList)d;
            double oldvalue = (double)e.OldValue;
            double newvalue = (double)e.NewValue;
            ctrl.SetItemStyle(ctrl.ItemStyle, newvalue, ctrl.ItemWidth);
        }

        [Bindable(true)]
        [Category("Design")]
        public double ItemWidth
        {
            get
            {
                return (double)GetValue(ItemWidthProperty);
            }

            // NaN clears the local value, which restores the positive-infinity default, not NaN.
            set
            {
                if (double.IsNaN(value))
                {
                    ClearValue(ItemWidthProperty);
                }
                else
                {
                    SetValue(ItemWidthProperty, value);
                }
            }
        }
        private static void OnItemWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (NativeLargeFileList)d;
            double oldvalue = (double)e.OldValue;
            double newvalue = (double)e.NewValue;
            ctrl.SetItemStyle(ctrl.ItemStyle, ctrl.ItemHeight, newvalue);
        }

        public NativeLargeFileList()
        {
            this.InitializeComponent();
            this.Loaded += LargeFileList_Loaded;
            this.SizeChanged += LargeFileList_SizeChanged;
            this.Unloaded += LargeFileList_Unloaded;
        }

        /// <summary>
        /// Stops and discards the wheel timer; the next Loaded creates a fresh one.
        /// </summary>
        private void LargeFileList_Unloaded(object sender, RoutedEventArgs e)
        {
            this.UnInitTimer();
        }

        public void SetFiles(ObservableCollection<NativeFileModel> file)
        {
            // Replaces the collection of items the model works with.
            model.CurPages = file;
        }
        public void SetDataItemTemplete(DataTemplate fileData)
        {
            listFiles.ItemTemplate = fileData;
        }
        public void SetItemStyle(Style fileItem,double itemHeight, double itemWidth=double.PositiveInfinity)
        {
            listFiles.ItemContainerStyle = fileItem;
            // NaN width is mapped to infinity here too, for direct calls that bypass the property
            // setter.
            model.ItemWidth = double.IsNaN(itemWidth)?double.PositiveInfinity: itemWidth;
            model.ItemHeight = itemHeight;
            // Rows round up so a partly visible row still counts, while columns round down so only
            // whole items count. For example, 500×800 with 60×190 items gives ceil(8.33)=9 rows
            // and floor(4.21)=4 columns.
            model.RowItem =Math.Max(1, (int)Math.Ceiling(this.ActualHeight / model.ItemHeight)) ;              
            model.ColItem = Math.Max(1, (int)Math.Floor(this.ActualWidth / model.ItemWidth)) ;
        }

        public void ScollToHome()
        {
            // Installs a dispatcher context on the calling thread, so the scroll-to-top is queued
            // on the UI dispatcher and not run inline.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(
                      System.Windows.Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(pl =>
            {
                ScrollViewer scroll = ControlsTool.FindVisualChild<ScrollViewer>(listFiles, false);
                if (scroll !=null)
                {
                    scroll.ScrollToHome();
                }
            }, null);
        }

        private void InitTimer()
        {
            // The null check keeps a single timer. It starts at once, so the first tick can hide a
            // visible scroll bar 400 ms after load.
            if (wheelStopTimer == null)
            {
                wheelStopTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(400)
                };

                wheelStopTimer.Tick += WheelStopTimer_Tick;
                wheelStopTimer.Start();
            }
        }

        public void UnInitTimer()
        {
            if (wheelStopTimer != null)
            {
                wheelStopTimer.Stop();
                wheelStopTimer = null;
            }
        }

        private void ScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The scroll grid and the bar alternate: when the bar is hidden, the grid is shown as
            // the hover area, and when the bar is shown, the grid is hidden. Collapsed changes
            // neither.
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

        private void ListFilesScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Horizontal-only changes and extent or viewport changes without vertical movement are
            // ignored, so the model is not re-paged for them.
            if (e.VerticalChange == 0)
            {
                return;
            }
            string.Format("ListFilesScrollChanged：{0}- {1}", e.VerticalOffset, e.ViewportHeight).WriteToConsoleLine();
            var sv = e.OriginalSource as ScrollViewer;
            $"Height:{sv.ExtentHeight}".WriteToConsoleLine();
            int bgnIndex = (int)(e.VerticalOffset / model.ItemHeight);
            model.ScrollToLine(bgnIndex);
            this.OnScrollChanged(model.ShowIndex);
        }
        private void WheelStopTimer_Tick(object sender, EventArgs e)
        {
            // Ticks before the bar exists do nothing, and the timer keeps running.
            if (VerScrollBar == null)
            {
                return;
            }
            // The timer stops only after it hides the bar; OnScrollChanged starts it again. While
            // the mouse is in the scroll area, it keeps ticking without hiding anything.
            if (!isMoveInScroll && VerScrollBar.Visibility == Visibility.Visible)
            {
                VerScrollBar.Visibility = Visibility.Hidden;
                wheelStopTimer.Stop();
            }
        }

        private void GridScroll_MouseMove(object sender, MouseEventArgs e)
        {
            // Moving over the scroll grid reveals the bar and stops the timer from hiding it.
            isMoveInScroll = true;
            if (VerScrollBar != null)
            {
                VerScrollBar.Visibility = Visibility.Visible;
            }
        }
        private void ScrollBar_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the bar hides it at once and lets later timer ticks hide it again.
            isMoveInScroll = false;
            if (VerScrollBar != null)
            {
                VerScrollBar.Visibility = Visibility.Hidden;
            }
        }

        private void PageListControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Resets the model's selection to the first item on every visibility change, but only
            // once the list has loaded.
            if (listFiles.IsLoaded)
            {
                model.SelectIndex = 0;
                Console.WriteLine("PageListControl_IsVisibleChanged:" + listFiles.SelectedIndex);
            }
        }


        /// <summary>
        /// 控件滚动事件
        /// </summary>
        public event EventHandler<ScrollIndexEventArgs> ScrollChanged;
        /// <summary>
        /// The event carries the model's ShowIndex after ScrollToLine, not the raw line index.
        /// Starting the timer again hides the bar once scrolling has been idle for an interval.
        /// </summary>
        private void OnScrollChanged(int bgnIndex)
        {
            ScrollChanged?.Invoke(this, new ScrollIndexEventArgs(bgnIndex));

            if (VerScrollBar != null && wheelStopTimer != null)
            {
                VerScrollBar.Visibility = Visibility.Visible;
                wheelStopTimer.Start();
            }
        }

        /// <summary>
        /// 滚动条滚动完成触发事件
        /// </summary>
        public class ScrollIndexEventArgs : EventArgs
        {
            /// <summary>
            /// Set once in the constructor; the private setter makes it read-only to handlers.
            /// </summary>
            private int scrollIndex;
            public int ScrollIndex
            {
                get { return scrollIndex; }
                private set { scrollIndex = value; }
            }

            public ScrollIndexEventArgs(int scrollIndex)
            {
                this.ScrollIndex = scrollIndex;
            }
        }

        private void LargeFileList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Uses the new size from the event, because ActualHeight and ActualWidth may not
            // reflect it yet. The same rounding applies as in SetItemStyle.
            model.RowItem = Math.Max(1, (int)Math.Ceiling(e.NewSize.Height / model.ItemHeight));
            model.ColItem = Math.Max(1, (int)Math.Floor(e.NewSize.Width / model.ItemWidth));
        }

        private void LargeFileList_Loaded(object sender, RoutedEventArgs e)
        {
            // Creates the hide timer before looking up the list's ScrollViewer.
            InitTimer();
            DispatcherHelper.DoEvents();
            ScrollViewer scroll = ControlsTool.FindVisualChild<ScrollViewer>(listFiles, false);
            if (scroll != null)
            {
                // Touch panning is limited to vertical movement, matching the vertical-only
                // paging.
                scroll.PanningMode = PanningMode.VerticalOnly;
                scroll.ManipulationBoundaryFeedback += SCManipulationBoundaryFeedback;

            }
        }
        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking boundary feedback handled stops WPF from shifting the window when a touch
            // pan reaches the end of the list.
            e.Handled = true;
        }
    }
}
