/*
 * Provides one shared window, created on first use, around the poetry search control. The
 * control's preview, insert-to-PPT and insert buttons are re-raised as the window's own events;
 * callers subscribe to these and drop them with ClearEventBinding. Hiding, or the control's close
 * request, starts a 10 ms opacity fade that then activates the owner and really hides the window,
 * and Show stops that fade first. The size is recomputed from the screen width on each Show and
 * display change. Closing the window clears the shared instance, so the next Instance call builds
 * a new one.
 */
using RG.WPF.Poetry.Controls;
using RG.WPF.Poetry.Controls.Enum;
using Com.Zenvelin.Utils;
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// 古诗文窗口
    /// </summary>
    public partial class PoetryWindow : Window
    {
        /// <summary>
        /// Holds the shared window; PoetryWindow_Closed sets it back to null.
        /// </summary>
        private static PoetryWindow instance = null;

        private static readonly object lockObj = new object();

        /// <summary>
        /// 关闭动画
        /// </summary>
        private Storyboard closeStoryboard;

        /// <summary>
        /// 预览按钮点击事件
        /// </summary>
        public event RoutedEventHandler OnPreviewButton;

        /// <summary>
        /// 插入PPT按钮点击事件
        /// </summary>
        public event RoutedEventHandler OnInsertToPPTButton;

        /// <summary>
        /// 插入到白板按钮点击事件
        /// </summary>
        public event RoutedEventHandler OnInsertButton;

        /// <summary>
        /// 单例
        /// </summary>
        public static PoetryWindow Instance
        {
            get
            {
                // The null check and the creation run under lockObj, so callers arriving together
                // get the same window.
                lock (lockObj)
                {
                    if (instance == null)
                    {
                        instance = new PoetryWindow();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// 延迟实例化单例
        /// </summary>
        public static PoetryWindow Lazy
        {
            get
            {
                // Returns the current window without creating one; the result is null before first
                // use and after a close.
                return instance;
            }
        }

        /// <summary>
        /// 白板画布拥有者
        /// </summary>
        public WhiteBoardCanvas MyOwner { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        private PoetryWindow()
        {
            InitializeComponent();

            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Every new window starts in the WhiteBoard scene until SetTargetScene changes it.
            SetTargetScene(TARGETSCENE.WhiteBoard);

            // A left press anywhere on the window starts dragging it.
            MouseLeftButtonDown += (s, e) => DragMove();
            DpiUtil.DisplaySettingsChanged += DpiUtil_DisplaySettingsChanged;
            poetryControl.CloseWindow += OnCloseWindow;
            poetryControl.PrviewButtonClick += OnPreviewButtonClick;
            poetryControl.InsertToPPTButtonClick += OnInsertToPPTButtonClick;
            poetryControl.InsertButtonClick += OnInsertButtonClick;

            #region 关闭动画
            closeStoryboard = new Storyboard();
            // A 10 ms fade from 1 to 0. Completed calls base.Hide, because calling this class's
            // Hide would start the fade again.
            DoubleAnimation doubleAnimation = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(10));
            Storyboard.SetTarget(doubleAnimation, this);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(UIElement.OpacityProperty));
            closeStoryboard.Children.Add(doubleAnimation);
            closeStoryboard.Completed += (s, e) =>
            {
                Owner?.Activate();
                base.Hide();
            };
            #endregion
        }

        /// <summary>
        /// 从古诗文库搜索
        /// </summary>
        public void doSearch(string keyword)
        {
            // Searches the poetry library straight away, without the control's timer.
            poetryControl.doSearchWithoutTimer(keyword);
        }

        /// <summary>
        /// 获取诗文卡信息
        /// </summary>
        public Com.Zenvelin.SQLite.Model.PoetryInfo GetPoetryInfo()
        {
            return poetryControl.getPoetryInfo();
        }

        /// <summary>
        /// 获取作者信息
        /// </summary>
        public Com.Zenvelin.SQLite.Model.PoetryAuthor GetAuthorInfo()
        {
            return poetryControl.getPoetryAuthor();
        }

        /// <summary>
        /// 设置场景
        /// </summary>
        /// <param name="scene"></param>
        public void SetTargetScene(TARGETSCENE scene)
        {
            poetryControl.TargetScene = scene;
        }

        /// <summary>
        /// 展示控件
        /// </summary>
        public new void Show()
        {
            // Show and Hide are declared with new, not override, so these versions run only when
            // called through a PoetryWindow reference. Stopping the storyboard removes any held
            // fade, so opacity is back to 1 before the window is shown.
            closeStoryboard.Stop();
            UpdateSize();
            base.Show();
            this.Activate();
        }

        /// <summary>
        /// 隐藏控件
        /// </summary>
        public new void Hide()
        {
            // 关闭预览播放
            poetryControl.InvokeCheckAll(false);
            // The window stays visible until the fade's Completed handler calls base.Hide.
            closeStoryboard.Begin();
        }

        /// <summary>
        /// 清除预览、插入到PPT、插入到白板按钮的事件绑定
        /// </summary>
        public void ClearEventBinding()
        {
            // Setting the events to null drops every subscriber, so only the handlers added by the
            // next caller run.
            OnPreviewButton = null;
            OnInsertToPPTButton = null;
            OnInsertButton = null;
        }

        /// <summary>
        /// 更新窗口大小
        /// </summary>
        public void UpdateSize()
        {
            // 应对Win+D显示电脑桌面和小窗口由SizedChanged引发Size变更问题
            Com.Zenvelin.Utils.DpiUtil.UpdateActualWindowSize();
            // The size is scaled from a 1920-wide layout; for example, on a screen 1280 wide the
            // ratio is 0.667, giving 653 by 451.
            double ratio = Com.Zenvelin.Utils.DpiUtil.ActualWindowSize.Width / 1920;
            this.Width = 980 * ratio;
            this.Height = 676 * ratio;
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="s"></param>
        /// <param name="e"></param>
        private void OnCloseWindow(object s, RoutedEventArgs e)
        {
            // The close button fades and hides the window without closing it, so the shared
            // instance is kept.
            closeStoryboard.Begin();
        }

        private void OnPreviewButtonClick(object sender, RoutedEventArgs e)
        {
            // Each button click is re-raised as the window's event; the null-conditional Invoke
            // skips it when no one has subscribed.
            OnPreviewButton?.Invoke(sender, e);
        }

        private void OnInsertToPPTButtonClick(object sender, RoutedEventArgs e)
        {
            OnInsertToPPTButton?.Invoke(sender, e);
        }

        private void OnInsertButtonClick(object sender, RoutedEventArgs e)
        {
            OnInsertButton?.Invoke(sender, e);
        }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PoetryWindow_Closed(object sender, EventArgs e)
        {
            // Clearing the field lets Instance build a new window after a real close; until then
            // Lazy returns null.
            instance = null;
        }


        private void DpiUtil_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Resizes the window when the display settings change, using the same rule as Show.
            UpdateSize();
        }
    }
}
