/*
 * Whiteboard control variant that, on Loaded, sets the global Constants.IsAltimeter flag and hides
 * the insert, tool and add-page controls. It also binds gridRight's visibility to cbHideTool and
 * the DataContext's SlidesCount. Page turns are handed out through NextPageEvent and PrePageEvent,
 * while the host keeps the page counter and the enabled state of the page buttons current through
 * ChangeSlideIndex and ChangeSlideCount. Toolbar click handlers forward to the WhiteBoardCanvas in
 * DataContext, and hosts add tool elements, thumbnail content and popups through the Add methods.
 */
namespace Com.Zenvelin.WhiteBoard
{
    #region using

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;

    using Com.Zenvelin.Utils;
    using System.Windows.Data;
    using Com.Zenvelin.WhiteBoard.Converters;
    using System.CodeDom;
    using Com.Zenvelin.Constant;
    using Com.Zenvelin.Login;
    using Com.Zenvelin.MateFiles.Pages;

    using RG.WPF.SolidGeometry;
    using Com.Zenvelin.MateFiles.Pages.Events;
    using Com.Zenvelin.MateFiles.Shapes;



#endregion using

    /// <summary>  *
    /// AltimeterWhiteBoardControl.xaml 的交互逻辑
    /// </summary>
    public class AltimeterWhiteBoardControl : WhiteBoardControl
    {
        #region 构造函数

        /// <summary>
        /// Last popup passed to AddPopup without isLoadEvent; a later call replaces it.
        /// </summary>
        private Popup curentPop = null;

        /// <summary>
        /// The canvas this board hosts is its DataContext (set by Init or the constructor), as in WhiteBoardControl.
        /// </summary>
        private WhiteBoardCanvas boardCanvas => this.DataContext as WhiteBoardCanvas;
        public AltimeterWhiteBoardControl()
        {
            this.InitializeComponent();
            this.Loaded += this.AltimeterWhiteBoardControl_Loaded;
            this.Unloaded += AltimeterWhiteBoardControl_Unloaded;

            userHead.btnClose.Content = "关闭展台";

            
        }

        private void AltimeterWhiteBoardControl_Unloaded(object sender, RoutedEventArgs e)
        {
           // Removes the handler list attached at Loaded; the removal matches only if the
           // ThumbsOpen subscribers have not changed in between.
           this.thumbsPopup.Opened -= this.thumbsOpen;
        }

        public AltimeterWhiteBoardControl(WhiteBoardCanvas whiteBoard) 
            : this()
        {
            this.DataContext = whiteBoard;
        }

        #endregion

        #region 方法

        public void AddTool(UIElement content, bool overry = false)
        {
            // When overry is true, AddTools is cleared first, so the new content replaces rather
            // than adds.
            if (overry)
            {
                this.AddTools.Children.Clear();
            }
            this.AddTools.Children.Add(content);
        }

        public void AddContent(UIElement uIElement)
        {

                // Fixes the thumbnail host at 260 wide by 706 high before showing the element.
                thumbsThums.Height = 706;
                thumbsThums.Width = 260;
            this.thumbsThums.Content = uIElement;
        }

        public void ShowRight(bool isShow = true)
        {
                // When shown, the offsets are -9 vertical and -79 horizontal; otherwise both are
                // 60.
                thumbsPopup.VerticalOffset = isShow ? -9 : 60;
            thumbsPopup.HorizontalOffset = isShow ? -79 : 60;
        }

        public void AddPopup(Popup popup, bool isLoadEvent = false)
        {
            // With isLoadEvent, the popup's Opened and Closed events are wired to this control's
            // PopupOpen and PopupClosed handlers and the popup is not stored; otherwise it is only
            // stored in curentPop.
            if (isLoadEvent)
            {
                popup.Opened += this.PopupOpen;
                popup.Closed += this.PopupClosed;
            }
            else
            {
                curentPop = popup;
            }
        }

        public void ShowPopup(bool show = true)
        {
            // Toggles through cbPages.IsChecked rather than opening a popup directly.
            this.cbPages.IsChecked = show;
        }

        public void ChangeSlideIndex(int index)
        {
            this.runSlideIndex.Text = index.ToString();
            int count;
            // Page numbers are 1-based: index 1 of 3 disables Previous and enables Next, and index
            // 3 of 3 does the reverse. If the count text is not a number, the buttons are left
            // unchanged.
            if (int.TryParse(this.runSlideCount.Text, out count))
            {
                DisablePageBtn(index > 1, index < count);
            }
        }

        public void ChangeSlideCount(int count)
        {
            // Same rule, reading the current index from runSlideIndex; for example, raising the
            // count from 3 to 4 while on page 3 enables Next.
            this.runSlideCount.Text = count.ToString();
            int index;
            if (int.TryParse(this.runSlideIndex.Text, out index))
            {
                this.DisablePageBtn(index > 1, index < count);
            }
        }

        public void DisablePageBtn(bool canPre, bool canNext)
        {
            this.prePage.IsEnabled = canPre;
            this.nextPage.IsEnabled = canNext;
        }

        /// <summary>
        /// Raises NextPageEvent instead of turning a page itself; with no subscriber, nothing
        /// happens.
        /// </summary>
        public override void Next()
        {
            if (this.NextPageEvent != null)
            {
                this.NextPageEvent();
            }
        }

        public override void Pre()
        {
            if (this.PrePageEvent != null)
            {
                this.PrePageEvent();
            }
        }

        /// <summary>
        /// These handlers require DataContext to be a WhiteBoardCanvas; otherwise boardCanvas is
        /// null and the call throws.
        /// </summary>
        private void RbRotateClick(object sender, RoutedEventArgs e)
        {
            boardCanvas.RotateAtom();
        }

        private void RbBringtofrontClick(object sender, RoutedEventArgs e)
        {
            boardCanvas.BringtofrontAtom();
        }

        private void RbEditClick(object sender, RoutedEventArgs e)
        {
            boardCanvas.EditAtom();
        }

        private void RbSelAllClick(object sender, RoutedEventArgs e)
        {
            boardCanvas.SelAllText();
        }

        private void RbCopyClick(object sender, RoutedEventArgs e)
        {
            boardCanvas.CopyAtom();
        }

        private void RbPasteClick(object sender, RoutedEventArgs e)
        {
            boardCanvas.Paste();
        }

        /// <summary>
        /// Forwards to whichever ThumbsOpen subscribers exist at the time of the call.
        /// </summary>
        private void ThumbsPopupOpen(object sender, EventArgs e)
        {
            if (this.thumbsOpen != null)
            {
                this.thumbsOpen(sender, e);
            }
        }

        #endregion

        #region 事件

        /// <summary>
        /// 下一页
        /// </summary>
        public event Action NextPageEvent;

        /// <summary>
        /// 上一页
        /// </summary>
        public event Action PrePageEvent;

        private event EventHandler thumbsOpen;

        /// <summary>
        /// Custom accessors over the private delegate. Loaded attaches the delegate's current value
        /// to thumbsPopup.Opened, so a handler added after Loaded is not run when that popup opens.
        /// </summary>
        public event EventHandler ThumbsOpen
        {
            add { this.thumbsOpen += value; }
            remove { this.thumbsOpen -= value; }
        }

        #endregion

        private void AltimeterWhiteBoardControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Combining adds the handler list as it is now, and later ThumbsOpen subscriptions
                // are not attached here. Loaded fires again each time the control re-enters the
                // tree, which repeats this step and the binding below.
                this.thumbsPopup.Opened += this.thumbsOpen;



                // Process-wide flag; it is set here and is not reset on Unloaded.
                Constants.IsAltimeter = true;

                // gridRight's visibility is computed by GridRightVisibilityMultiConverter from
                // cbHideTool.IsChecked and SlidesCount on the DataContext.
                MultiBinding mulBind = new MultiBinding();
                mulBind.Bindings.Add(new System.Windows.Data.Binding() { ElementName="cbHideTool",Path=new PropertyPath("IsChecked") });
                mulBind.Bindings.Add(new System.Windows.Data.Binding() { Path = new PropertyPath("SlidesCount") });
                mulBind.Converter = new GridRightVisibilityMultiConverter();
                this.gridRight.SetBinding(UIElement.VisibilityProperty, mulBind);

                insertShape.Visibility = Visibility.Collapsed;
                PART_Popup.Visibility = Visibility.Collapsed;
                insertMore.Visibility = Visibility.Collapsed;
                Tools_Popup.Visibility = Visibility.Collapsed;
                addPage.Visibility = Visibility.Collapsed;

                this.thumbsThums.SetValue(RG.WPF.Toolkit.Controls.Helper.ControlsHelper.ContentThicknessProperty, new Thickness(0, -15, 100, 0));
                LogUtil.Log.Info("AltimeterBoardControl Loaded Success");
            }
            catch (Exception ex)
            {
                // A failure anywhere above is only written to the console, and the setup steps
                // after it are skipped.
                Console.WriteLine(ex);
            }
        }
    }
}
