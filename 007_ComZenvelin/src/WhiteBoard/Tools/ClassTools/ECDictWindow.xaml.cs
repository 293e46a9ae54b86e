/*
 * Singleton popup window for dictionary lookup that floats over the whiteboard canvas MyOwner.
 * GetInstance creates it lazily under a lock; OnClosed and the close storyboard clear the
 * instance, so the next call builds a fresh window. Show plays a pop-in storyboard that, when
 * done, focuses the text box and shows the soft keyboard. The generate button closes the window
 * and adds a WordControl to the canvas through MyOwner.AddECDict. The window reports its on-screen
 * area through UnTurboRegions and publishes activation, deactivation, mouse-up and visibility
 * changes on the EventBus.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Utils;
using EventCore;
using RG.WPF.English.Controls;
using RG.WPF.English.Model;
using RG.WPF.Toolkit.Base;
using RG.WPF.Toolkit.StylusplugIn;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// ECDictWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ECDictWindow : Window, IUnTurbo
    {
        // 白板容器
        public WhiteBoardCanvas MyOwner;
        /// <summary>
        /// The single live window, or null once it has closed.
        /// </summary>
        private static ECDictWindow instance = null;
        private static readonly object lockObj = new object();
        private Storyboard closeStory;
        private Storyboard showStory;
        /// <summary>
        /// Set when a word was generated, so the close storyboard's completion knows to add a word
        /// to the canvas.
        /// </summary>
        private bool isGenerated;

        /// <summary>
        /// 禁止RTDot画图的区域，用于解决在快捷输入窗口以“碰一下”方式画图的问题
        /// </summary>
        public Rect TurboRegion
        {
            // This window reports no single region, since its area comes from UnTurboRegions, and
            // assignments are ignored.
            get { return Rect.Empty; }
            set { }
        }

        /// <summary>
        /// 禁止RTDot画图的区域，用于解决在快捷输入窗口以“碰一下”方式画图的问题
        /// </summary>
        public List<Rect> UnTurboRegions
        {
            get
            {
                // Needs MyOwner set and the viewbox laid out. The viewbox's top-left and
                // bottom-right corners are mapped through screen coordinates into canvas space,
                // which gives one rectangle.
                var ls = new List<Rect>();
                //取出快捷输入窗的区域
                var winPoint = MyOwner.PointFromScreen(viewbox.PointToScreen(new Point()));
                var winPoint2 = MyOwner.PointFromScreen(viewbox.PointToScreen(new Point(viewbox.ActualWidth, viewbox.ActualHeight)));
                ls.Add(new Rect(winPoint, winPoint2));

                return ls;
            }
            set { }
        }

        /// <summary>
        /// parentWidth only sizes a newly created window; an existing window is returned unchanged.
        /// </summary>
        public static ECDictWindow GetInstance(double parentWidth = 1920)
        {
            lock (lockObj)
            {
                if (instance == null)
                {
                    instance = new ECDictWindow(parentWidth);
                }
            }

            return instance;
        }

        /// <summary>
        /// The constructor is private, so a window can only be obtained through GetInstance.
        /// </summary>
        private ECDictWindow(double parentWidth = 1920)
        {
            InitializeComponent();

            // Resizes the content whenever display settings change.
            DpiUtil.DisplaySettingsChanged += DpiUtil_DisplaySettingsChanged;

            UpdateSize(parentWidth);

            ecDictControl.RefreshViewSize();
            ecDictControl.SoftKeyboard.Visibility = Visibility.Visible; //默认虚拟键盘是开的

            Loaded += ECDictWindow_Loaded;
            Closed += ECDictWindow_Closed;
            ecDictControl.GenerateClick += EcDictControl_GenerateClick;
            ecDictControl.DbAddress = Constant.Constants.ECDictDbFile;
            isGenerated = false;

            // Each storyboard is cloned from application resources, so the Completed handlers
            // added here and the Begin calls act on this window's own copy.
            closeStory = ((Storyboard) Application.Current.Resources["RG.Storyboard.Window.Close.Pop"]).Clone();
            closeStory.Completed += (s, a) =>
            {
                // On completion the instance is cleared. If a word was generated, the pointer tool
                // is selected and a display-mode WordControl built from the control's word info is
                // added before the window closes.
                instance = null; //清空instance
                if (isGenerated)
                {
                    MyOwner.SetActiveTool("pointer");
                    var word = new WordControl();
                    word.SetECDictData(ecDictControl.GetWordInfo(), ECDictControl.ECDictMode.文档展示);
                    MyOwner.AddECDict(word, null);
                    isGenerated = false;
                }

                Close();
            };

            showStory = ((Storyboard) Application.Current.Resources["RG.Storyboard.PPT.Window.Show.Pop"]).Clone();
            showStory.Completed += (s, a) =>
            {
                ecDictControl.FocusText();
                ecDictControl.SoftKeyboard.Visibility = Visibility.Visible;
                DpiUtil.UpdateWindowSize(this);
            };

            this.IsVisibleChanged += ECDictWindow_IsVisibleChanged;
            this.PreviewMouseUp += ECDictWindow_PreviewMouseUp;
            Activated += ECDictWindow_Activated;
            Deactivated += ECDictWindow_Deactivated;
        }

        private void UpdateSize(double parentWidth)
        {
            // The viewbox is a third of the parent width; w equals that width, and h scales 350 by
            // the same ratio, so the scale centre sits mid-content. For example, 1920 gives width
            // 640, ratio 1 and centre (320, 175), while 960 gives width 320, ratio 2 and centre
            // (160, 87.5).
            viewbox.Width = parentWidth / 3;
            var ratio = 640 / viewbox.Width;
            var w = 640 / ratio;
            var h = 350 / ratio;
            scaleTransform.CenterX = w / 2;
            scaleTransform.CenterY = h / 2;
        }

        private void DpiUtil_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Uses the width of DpiUtil.ActualWindowSize, not the width given at creation.
            UpdateSize(DpiUtil.ActualWindowSize.Width);
        }

        private void ECDictWindow_Closed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Closes the window, switches the canvas to the pointer tool and clears its selection,
        /// then places the entered word on the canvas as a display-mode WordControl built from
        /// GetInfo.
        /// </summary>
        private void EcDictControl_GenerateClick(object sender, RoutedEventArgs e)
        {
            //生成后固定样式
            Close();
            isGenerated = true;
            var word = new WordControl();
            MyOwner.SetActiveTool("pointer");
            MyOwner.CleanSelect();
            var info = ecDictControl.GetInfo();
            info.Mode = ECDictControl.ECDictMode.文档展示;
            MyOwner.AddECDict(word, info);
        }

        private void ECDictWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Marks the dictionary control as hosted here once it loads, but only when its
            // containing window really is an ECDictWindow.
            ecDictControl.Loaded += (ecd, ee) =>
            {
                if (Window.GetWindow(ecd as ECDictControl) is ECDictWindow)
                {
                    (ecd as ECDictControl).IsInECDictWindow = true;
                }
            };
            if (this.Content is UIElement uie)
            {
                // Turns off stylus plug-ins on the elements in the window's content.
                DisableSylusPlugInFrameworkElementHelper.DisableAllSylusPlugInFrameworkElementInContent(uie);
            }
            Utils.PowerPointHelper.ActivedCurrentWindow();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button held down, which is true inside this handler,
            // so the window follows the drag.
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Clearing the instance here lets GetInstance create a new window after any kind of
            // close.
            instance = null; //清空instance
            base.OnClosed(e);
        }

        /// <summary>
        /// Hides Window.Show: the window appears, then the pop-in storyboard plays at half speed as
        /// a controllable storyboard. On completion it focuses the input, shows the soft keyboard
        /// and updates the window size through DpiUtil.
        /// </summary>
        public new void Show()
        {
            base.Show();
            showStory.SetSpeedRatio(0.5);
            showStory.Begin(this, true);
        }

        /// <summary>
        /// Returns the current window or null; unlike GetInstance, it never creates one.
        /// </summary>
        public new static ECDictWindow GetWindow()
        {
            return instance;
        }

        /// <summary>
        /// This handler and the three below publish the same event type with different ChangeType
        /// values, so listeners can follow this window's state.
        /// </summary>
        private void ECDictWindow_Deactivated(object sender, EventArgs e)
        {
            EventBus.Instance.TriggerAction(new UnturboWinChangeEventData()
            {
                ChangeObj = this,
                WinChangeType = ChangeType.DeActive
            });
        }

        private void ECDictWindow_Activated(object sender, EventArgs e)
        {
            EventBus.Instance.TriggerAction(new UnturboWinChangeEventData()
            {
                ChangeObj = this,
                WinChangeType = ChangeType.Active
            });
        }

        private void ECDictWindow_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            EventBus.Instance.TriggerAction(new UnturboWinChangeEventData()
            {
                ChangeObj = this,
                WinChangeType = ChangeType.ClickUp
            });
        }

        private void ECDictWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A visible window maps to ChangeType.Visable and a hidden one to ChangeType.Hidden.
            if ((bool) e.NewValue)
            {
                EventBus.Instance.TriggerAction(new UnturboWinChangeEventData()
                {
                    ChangeObj = this,
                    WinChangeType = ChangeType.Visable
                });
            }
            else
            {
                EventBus.Instance.TriggerAction(new UnturboWinChangeEventData()
                {
                    ChangeObj = this,
                    WinChangeType = ChangeType.Hidden
                });
            }
        }
    }
}
