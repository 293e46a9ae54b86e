/*
 * Runs a floating WPF timer window that offers a countdown and a count-up stopwatch, each with a
 * normal, a minimized and a maximized view. Assigning the TimerWinState property is the only path
 * between views: UpdateTimerWin compares the new state with the old field, toggles the panels and
 * resizes or moves the window. Button handlers start, pause and reset the three timer controls of
 * a mode together, set isTimeRun and stamp opTime. A one-second DispatcherTimer then shrinks a
 * running timer to its minimized view once five seconds pass without interaction. Countdown
 * progress comes back through downTimer's SyncTimeEvent into SyncDownTime, and GetInstance keeps
 * one shared window until Closed runs UnInit.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using RG.WPF.Toolkit.Controls.Helper;
using Com.Zenvelin;
using Com.Zenvelin.Utils;

namespace RG.WPF.Toolkit.Controls.CommonTool
{
    /// <summary>
    /// 倒计时
    /// </summary>
    public partial class TimerWindow : Window
    {

        /// <summary>
        /// One-second tick timer created and started in Init; each tick asks Timer_Tick whether to
        /// minimize, and UnInit stops it.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// Length in seconds of the current countdown, set by the preset buttons or the minute and
        /// second selectors; SyncDownTime divides by it to get the progress percentage.
        /// </summary>
        int downSecond = 1;
        /// <summary>
        /// True while the red last-ten-seconds brush is applied, so SyncDownTime can put the brand
        /// brush back if a later sync reports more than 10 seconds.
        /// </summary>
        bool isInTen = false;
        /// <summary>
        /// True while either timer is counting; Timer_Tick only minimizes the window when it is
        /// set, and every pause and reset handler clears it.
        /// </summary>
        private bool isTimeRun = false;
        /// <summary>
        /// Gates DragMove. It is cleared while maximized and while a selector panel is pressed, and
        /// set again on mouse release when not maximized.
        /// </summary>
        private bool isAllowDrag = true;
        /// <summary>
        /// Set between left-button press and release on the window, so Timer_Tick never resizes the
        /// window under a press or drag.
        /// </summary>
        private bool isMouseDown = false;
        /// <summary>
        /// Strings "0" to "59" shared as items by both selectors, so a selector's CurrentIndex
        /// equals the number it shows; btnDownStart relies on this.
        /// </summary>
        public List<string> TimerSource { get; set; }
        /// <summary>
        /// Time of the last user action; Timer_Tick waits at least five seconds after it before
        /// minimizing.
        /// </summary>
        private DateTime opTime = DateTime.Now;
        /// <summary>
        /// Backing field for TimerWinState. UpdateTimerWin reads it as the old state, so it must
        /// still hold the previous value when that method runs.
        /// </summary>
        private TimerWindowState timerWindowState;
        /// <summary>
        /// Normal-view size from UpdateSize, used by the minimize offsets and to restore size;
        /// normalLeft and normalTop store the position saved before a minimize or maximize.
        /// </summary>
        private double normalHeight;
        private double normalWidth;
        private double normalLeft;
        private double normalTop;


        /// <summary>
        /// Time of the last left-button press; a release within 200 ms of it counts as a click
        /// rather than a drag.
        /// </summary>
        private DateTime clickTime = DateTime.Now;
        //当前屏幕数量
        private int screenCount = 1;

        //父元素宽度 高度（dip）
        private double parentWidth = 1920;
        private double parentHeight = 1080;
        /// <summary>
        /// Init must run before UpdateSize, since it sets the initial state and wires the selectors
        /// before sizes are applied. The handler on the static DpiUtil event is removed in UnInit
        /// on close, so the static event no longer keeps a reference to this window.
        /// </summary>
        public TimerWindow(double parentWidth = 1920, double parentHeight = 1080)
        {
            InitializeComponent();
            Init();
            UpdateSize(parentWidth, parentHeight);

            //屏幕显示设置变化时 更新计时器大小
            DpiUtil.DisplaySettingsChanged += DpiUtil_DisplaySettingsChanged;

            this.Closed += Timer_Closed;
        }

        /// <summary>
        /// Returns the shared window without creating it, so it is null before GetInstance is first
        /// called and again after the window closes.
        /// </summary>
        public static Window GetWindow()
        {
            return instance;
        }

        //按当前站点获取父元素位置大小并更新计时器大小
        //参数dip
        public void UpdateSize(double parentWidth,double parentHeight)
        {
            // The stored parent height is not used for sizing here, only by InitMaximized later.
            this.parentWidth = parentWidth;
            this.parentHeight = parentHeight;

            // Width becomes a third of the parent width and height keeps the 640:450 ratio.
            // Example: parent 1920 gives scale 640, ratio 1, so 640x450; parent 1280 gives scale
            // about 426.7, ratio 1.5, so about 426.7x300.
            var scale = this.parentWidth / 3;
            double ratio = 640 / scale;

            // The chained assignment gives both maximized viewboxes and the window the same
            // height; the same pattern follows for width.
            var vbHeight = 
                this.maxViewbox.Height =
                this.maxDownViewbox.Height =
                this.Height =
                450 / ratio;
            this.normalHeight = vbHeight;
            var vbWidth =
                this.maxViewbox.Width =
                this.maxDownViewbox.Width =
                this.Width =
                640 / ratio;
            this.normalWidth = vbWidth;
        }

        //倒计时进行中同步
        private void SyncDownTime(int countSeconds)
        {
            // Percentage of the countdown still remaining, for example 45 of 60 seconds gives 75.
            // All progress bars share this value.
            double value = 100.0 * countSeconds / downSecond;
            this.downingPro.Value = value;
            this.miniPro.Value = value;
            this.miniPro2.Value = value;

            // The elapsed share is scaled by 270 and compared with 4 to choose between the two
            // minimized bars. With downSecond 60, count 60 gives 0, so miniPro2 shows; count 59
            // gives about 4.5, so miniPro shows. The visibility checks mean each swap happens only
            // once per crossing.
            if ((100 - value) / 100.0 * 270 > 4 && miniPro.Visibility == Visibility.Collapsed)
            {
                miniPro2.Visibility = Visibility.Collapsed;
                miniPro.Visibility = Visibility.Visible;
            }

            if ((100 - value) / 100.0 * 270 <= 4 && miniPro2.Visibility == Visibility.Collapsed)
            {
                miniPro.Visibility = Visibility.Collapsed;
                miniPro2.Visibility = Visibility.Visible;
            }

            this.maxDowningPro.Value = value;

            //10秒内
            if (countSeconds > 10 && isInTen)
            {
                isInTen = false;
                this.downingPro.Background =
                miniPro.Background =
                maxDowningPro.Background =
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString(Application.Current.Resources["Brushes.Brand.Main"].ToString()));
            }
            // Only an exact count of 10 switches to red and plays the warning sound. A countdown
            // that starts below 10 never reports 10, so btnDownStart applies the red brush itself.
            if (countSeconds == 10)
            {
                isInTen = true;
                this.downingPro.Background =
                miniPro.Background =
                maxDowningPro.Background =
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString(Application.Current.Resources["Brushes.Rainbow.Red"].ToString()));
                using (System.Media.SoundPlayer wavPlayer = new System.Media.SoundPlayer(RG.WPF.Toolkit.Properties.Resources.timer_down_ten))
                {
                    wavPlayer.Load();
                    wavPlayer.Play();
                }
            }
            //到时间
            if(countSeconds == 0)
            {
                btnDowningPause.IsEnabled = false;
                using (System.Media.SoundPlayer wavPlayer = new System.Media.SoundPlayer(RG.WPF.Toolkit.Properties.Resources.timer_down_over))
                {
                    wavPlayer.Load();
                    wavPlayer.Play();
                }

                //计时结束时进度条外层颜色设为透明
                this.maxDowningPro.BorderStroke = new SolidColorBrush(Colors.Transparent);

            }
            else
            {
                if (!btnDowningPause.IsEnabled)
                {
                    btnDowningPause.IsEnabled = true;
                }
            }
        }

        //倒计时取消 分 秒 选择器同步
        private void SyncCurrentIndex(int index)
        {
            //分和秒都为0时不能开始
            if (minuteSelector.CurrentIndex == 0 && secondSelector.CurrentIndex == 0)
            {
                this.btnDownStart.IsEnabled = false;
            }
            else
            {
                if (!this.btnDownStart.IsEnabled)
                {
                    this.btnDownStart.IsEnabled = true;
                }
            }
        }



        #region Private Method
        /// <summary>
        /// Runs once from the constructor, before UpdateSize. It fills the selectors, subscribes to
        /// the selector and countdown events, and starts the tick timer.
        /// </summary>
        private void Init()
        {
            //Windows 7 下正计时时间显示位置调整
            OperatingSystem os = Environment.OSVersion;
            Version vs = os.Version;

            if (vs.Major == 6 && vs.Minor == 1)
            {
                this.upTimer.Margin = new Thickness(2, 85, 0, 0);
            }

            // Going through the property runs UpdateTimerWin while the backing field still holds
            // its default value.
            this.TimerWinState = TimerWindowState.DownNormal;

            TimerSource = new List<string>();
            for (int i = 0; i < 60; i++)
            {
                TimerSource.Add(i.ToString());
            }
            minuteSelector.Items = TimerSource;
            // Both selectors feed the same handler, which validates the minute and second pair
            // together.
            minuteSelector.SyncCurrentIndexEvent += SyncCurrentIndex;
            secondSelector.Items = TimerSource;
            secondSelector.SyncCurrentIndexEvent += SyncCurrentIndex;
            //倒计时进行中同步
            downTimer.SyncTimeEvent += SyncDownTime;

            //定时器创建并启动 以检测是否可以变为最小
            timer = new DispatcherTimer();
            // One-second interval, the resolution of the five-second idle check in Timer_Tick.
            timer.Interval = TimeSpan.FromSeconds(1.0);
            timer.Tick += Timer_Tick;
            timer.Start();

            //屏幕数量
            screenCount = System.Windows.Forms.Screen.AllScreens.Count();
        }

        /// <summary>
        /// 判断是否可以变为最小
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            //鼠标按下中
            if (isMouseDown) return;

            //操作后 5秒钟内不变化
            if ((DateTime.Now - opTime).TotalSeconds < 5) return;

            // Only a normal view of a running timer can auto-minimize; both operands hold the same
            // value, read once through the property and once through the field.
            if (TimerWinState == TimerWindowState.DownNormal || timerWindowState == TimerWindowState.UpNormal)
            {
                //计时进行中
                if (isTimeRun)
                {
                    //只有一个屏幕时 判断计时器是否靠近屏幕边缘
                    if (screenCount < 2)
                    {
                        //获取到主要屏幕 即物理屏幕 可点区域
                        var width = SystemParameters.PrimaryScreenWidth;
                        var height = SystemParameters.PrimaryScreenHeight;
                        //仅需考虑计时器此时的宽和高情况
                        var h = this.Height;
                        var w = this.Width;
                        var top = this.Top;
                        var left = this.Left;

                        // Skips when less than 36% of the window height is above the screen
                        // bottom; with h 450 on a 1080-high screen that means top above 918. With
                        // the countdown offsets, the minimized view would then start about 0.044h
                        // from the bottom.
                        if ((height - top) / h < .36)
                        {
                            return;
                        }

                        // Skips when more than 68.75% of the width is past the left edge (left
                        // below -440 for w 640); the countdown's minimized view, from 0.28125w to
                        // 0.71875w, would then end within 0.03125w of the screen.
                        if ((left / w) < -0.6875)
                        {
                            return;
                        }

                        // Skips when less than 31.25% of the width remains before the right edge
                        // (left above width minus 200 for w 640), so the minimized view would
                        // start within 0.03125w of that edge.
                        if (((width - left) / w) < 0.3125)
                        {
                            return;
                        }

                    }
                    //切换到计时器最小状态
                    if (TimerWinState == TimerWindowState.DownNormal)
                    {
                        TimerWinState = TimerWindowState.DownMin;
                    }
                    if (TimerWinState == TimerWindowState.UpNormal)
                    {
                        TimerWinState = TimerWindowState.UpMin;
                    }

                }
            }
        }
        #endregion

        /// <summary>
        /// UpdateTimerWin runs before the field is written so it can compare old and new state;
        /// swapping these two lines would break every restore from minimized or maximized.
        /// </summary>
        public TimerWindowState TimerWinState
        {
            get { return this.timerWindowState; }
            set
            {
                UpdateTimerWin(value);
                this.timerWindowState = value;
            }
        }

        /// <summary>
        /// True for either maximized view.
        /// </summary>
        public bool IsMax
        {
            get { return TimerWinState == TimerWindowState.UpMax || TimerWinState == TimerWindowState.DownMax; }
        }

        /// <summary>
        /// Saves the current position, fills the parent area from the origin and blocks dragging.
        /// Size is not saved, since InitNormal restores it from normalHeight and normalWidth.
        /// </summary>
        private void InitMaximized()
        {
            normalLeft = this.Left;
            normalTop = this.Top;

            //获取计时器工作台父元素的宽度 高度
            var width = parentWidth;
            var height = parentHeight;

            this.Height = height;
            this.Width = width;
            
            this.Left = 0;
            this.Top = 0;

            isAllowDrag = false;
        }

        /// <summary>
        /// Shrinks and shifts the window so the minimized content sits inside the old normal area.
        /// It branches on the old state, so it only resizes when coming from a normal view.
        /// </summary>
        private void InitMinized()
        {
            normalLeft = this.Left;
            normalTop = this.Top;

            //倒计时
            if (timerWindowState == TimerWindowState.DownNormal)
            {
                // With a 640x450 normal view, the countdown becomes 280x166 at left+180, top+142;
                // the count-up case below becomes 410x160 at left+115, top+145.
                this.Height = 166.0 * this.normalHeight / 450;
                this.Width = 280.0 * this.normalWidth / 640;

                this.Left = normalLeft + 360.0 * this.normalWidth / 1280;//1280
                this.Top = normalTop + 284.0 * this.normalHeight / 900;//900
            }
            //正计时
            if (timerWindowState == TimerWindowState.UpNormal)
            {
                this.Height = 160.0 * this.normalHeight / 450;
                this.Width = 410.0 * this.normalWidth / 640;

                this.Left = normalLeft + 230.0 * this.normalWidth / 1280;
                this.Top = normalTop + 290.0 * this.normalHeight / 900;
            }
        }

        /// <summary>
        /// Reverses InitMinized by subtracting the same offsets from the current minimized
        /// position, using the old state to pick them. Example: a countdown minimized at left 500
        /// with normalWidth 640 returns to 320.
        /// </summary>
        private void InitMiniNormal()
        {
            normalLeft = this.Left;
            normalTop = this.Top;
            //从最小状态恢复为正常大小
            this.Height = this.normalHeight;//450
            this.Width = this.normalWidth;//640

            //这里是当前窗口靠边状态的 停靠状态的区域来切换回来的
            if (timerWindowState == TimerWindowState.DownMin)
            {
                this.Left = normalLeft - 360.0 * this.normalWidth / 1280;//1280
                this.Top = normalTop - 284.0 * this.normalHeight / 900;//900
            }
            if (timerWindowState == TimerWindowState.UpMin)
            {
                this.Left = normalLeft - 230.0 * this.normalWidth / 1280; ;//1280
                this.Top = normalTop - 290.0 * this.normalHeight / 900; ;//900
            }
        }

        /// <summary>
        /// Restores the size and the position saved by InitMaximized, then allows dragging again.
        /// </summary>
        private void InitNormal()
        {
            this.Height = this.normalHeight;//450
            this.Width = this.normalWidth;
            this.Left = normalLeft;
            this.Top = normalTop;
            isAllowDrag = true;
        }
            
        /// <summary>
        /// Guards creation of the shared instance in GetInstance; the instance is set to null again
        /// in UnInit.
        /// </summary>
        private static readonly object lockObj = new object();
        private static TimerWindow instance = null;
        /// <summary>
        /// Creates the window on the first call or after a close. Later calls ignore the size
        /// arguments and return the existing window.
        /// </summary>
        public static TimerWindow GetInstance(double parentWidth = 1920, double parentHeight = 1080)
        {
            lock (lockObj)
            {
                if (null == instance)
                    instance = new TimerWindow(parentWidth, parentHeight);
            }
            return instance;
        }

        /// <summary>
        /// 窗体关闭时释放资源
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Closed(object sender, EventArgs e)
        {
            // Releases subscriptions and timers, and clears the shared instance, whenever the
            // window closes.
            UnInit();
        }

        #region Button Event Handler
        public void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Leaves the custom minute and second picker and returns to the preset buttons.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            this.mainView.Visibility = Visibility.Visible;
            this.moreView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Chooses by button content: "30" is 30 seconds and "1", "2", "3", "5" are minutes. Any
        /// other content opens the custom picker and sends "更多" instead of a duration.
        /// </summary>
        private void btnSmart_Click(object sender, RoutedEventArgs e)
        {
            var context = (sender as Button).Content.ToString();
            switch (context)
            {
                case "30"://30秒按钮
                    downSecond = 30;
                    GernerMethod.SendDotModel(DotOperaType.DotOpTimerWindow, new object[] { downSecond });

                    this.downTimer.CountSecond = 30;
                    this.miniTimer.CountSecond = 30;
                    this.maxDownTimer.CountSecond = 30;
                    break;
                case "1"://一分钟
                    downSecond = 60;
                    GernerMethod.SendDotModel(DotOperaType.DotOpTimerWindow, new object[] { downSecond });

                    this.downTimer.CountSecond = 60;
                    this.miniTimer.CountSecond = 60;
                    this.maxDownTimer.CountSecond = 60;
                    break;
                case "2"://两分钟
                    downSecond = 120;
                    GernerMethod.SendDotModel(DotOperaType.DotOpTimerWindow, new object[] { downSecond });

                    this.downTimer.CountSecond = 120;
                    this.miniTimer.CountSecond = 120;
                    this.maxDownTimer.CountSecond = 120;
                    break;
                case "3"://三分钟
                    downSecond = 180;
                    GernerMethod.SendDotModel(DotOperaType.DotOpTimerWindow, new object[] { downSecond });

                    this.downTimer.CountSecond = 180;
                    this.miniTimer.CountSecond = 180;
                    this.maxDownTimer.CountSecond = 180;
                    break;
                case "5"://五分钟
                    downSecond = 300;
                    GernerMethod.SendDotModel(DotOperaType.DotOpTimerWindow, new object[] { downSecond });

                    this.downTimer.CountSecond = 300;
                    this.miniTimer.CountSecond = 300;
                    this.maxDownTimer.CountSecond = 300;
                    break;
                default:
                    //默认选择的是更多
                    GernerMethod.SendDotModel(DotOperaType.DotOpTimerWindow, new object[] { "更多" });
                    break;
            }

            // Preset buttons share the start path of btnDownStart: reset the border, start all
            // three countdown controls, return to the normal view and show the running panel.
            if (context == "30" || context == "1" || context == "2" || context == "3" || context == "5")
            {
                //进度条外层颜色
                this.maxDowningPro.BorderStroke = new SolidColorBrush(
                    (Color)ColorConverter.ConvertFromString(
                        Application.Current.Resources["Brushes.Border.02"].ToString()));

                this.downTimer.IsStart = true;
                this.miniTimer.IsStart = true;
                this.maxDownTimer.IsStart = true;
                //倒计时和倒计时结束按钮可见
                this.isTimeRun = true;

                // This causes no change if the window is already in DownNormal.
                this.TimerWinState = TimerWindowState.DownNormal;

                this.timeGrid.Visibility = Visibility.Collapsed;
                this.downTime.Visibility = Visibility.Visible;
                this.btnDowningPause.Visibility = Visibility.Visible;
                this.btnDowningStart.Visibility = Visibility.Collapsed;

                // Restarts the five-second wait before Timer_Tick may minimize.
                opTime = DateTime.Now;
            }
            else
            {//选择更多 默认 5 0
                // Preset values are indexes because TimerSource lists 0 to 59, so these lines
                // preselect 5:00.
                this.mainView.Visibility = Visibility.Collapsed;
                this.moreView.Visibility = Visibility.Visible;
                this.minuteSelector.CurrentIndex = 5;
                this.secondSelector.CurrentIndex = 0;
            }

        }

        private void btnDownStart_Click(object sender, RoutedEventArgs e)
        {
            GernerMethod.SendDotModel(DotOperaType.DotOpTimerView, new object[] { 0 });

            // Example: minute index 2 and second index 30 give 150 seconds.
            downSecond = minuteSelector.CurrentIndex * 60 + secondSelector.CurrentIndex;
            this.downTimer.CountSecond = downSecond;
            // Below 10, SyncDownTime never sees exactly 10, so the red last-seconds style is
            // applied here at start.
            if(downSecond < 10)
            {
                //前10秒倒计时效果
                isInTen = true;
                this.downingPro.Background =           
                miniPro.Background =
                maxDowningPro.Background =
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString(Application.Current.Resources["Brushes.Rainbow.Red"].ToString()));
            }
            //进度条外层颜色
            this.maxDowningPro.BorderStroke = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(
                    Application.Current.Resources["Brushes.Border.02"].ToString()));

            // Each countdown control gets its CountSecond before IsStart is set.
            this.downTimer.IsStart = true;
            this.miniTimer.CountSecond = downSecond;
            this.miniTimer.IsStart = true;
            this.maxDownTimer.CountSecond = downSecond;
            this.maxDownTimer.IsStart = true;
            //倒计时和倒计时结束按钮可见
            this.isTimeRun = true;

            this.TimerWinState = TimerWindowState.DownNormal;

            this.timeGrid.Visibility = Visibility.Collapsed;
            this.downTime.Visibility = Visibility.Visible;
            this.btnDowningPause.Visibility = Visibility.Visible;
            this.btnDowningStart.Visibility = Visibility.Collapsed;

            opTime = DateTime.Now;
        }

        /// <summary>
        /// Resumes after a pause without resetting CountSecond, so counting continues from where it
        /// stopped.
        /// </summary>
        private void btnDowningStart_Click(object sender, RoutedEventArgs e)
        {
            //点击倒计时计时开始按钮 向外发送埋点消息
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.DotOpTimerView, new object[] { 0 });

            this.btnDowningPause.Visibility = System.Windows.Visibility.Visible;
            this.btnDowningStart.Visibility = System.Windows.Visibility.Collapsed;
            this.downTimer.IsStart = true;
            this.miniTimer.IsStart = true;
            this.maxDownTimer.IsStart = true;
            this.isTimeRun = true;

            opTime = DateTime.Now;
        }

        /// <summary>
        /// Stops all three countdown controls; clearing isTimeRun also stops auto-minimize. opTime
        /// is left unchanged.
        /// </summary>
        private void btnDowningPause_Click(object sender, RoutedEventArgs e)
        {
            //点击倒计时停止按钮 向外发送埋点消息
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.DotOpTimerPause, new object[] { 0 });

            this.downTimer.IsStart = false;
            this.miniTimer.IsStart = false;
            this.maxDownTimer.IsStart = false;
            this.isTimeRun = false;

            this.btnDowningPause.Visibility = System.Windows.Visibility.Collapsed;
            this.btnDowningStart.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Stops counting and shows the picker again; CountSecond and brushes stay until the next
        /// start.
        /// </summary>
        private void btnDowningRest_Click(object sender, RoutedEventArgs e)
        {
            //点击倒计时重置按钮 向外发送埋点消息
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.DotOpTimerReset, new object[] { 0 });

            this.downTimer.IsStart = false;
            this.miniTimer.IsStart = false;
            this.maxDownTimer.IsStart = false;
            this.isTimeRun = false;
            this.timeGrid.Visibility = Visibility.Visible;
            this.downTime.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// All three count-up controls restart from zero. The state is set last, after the running
        /// panel is shown.
        /// </summary>
        private void btnUpStart_Click(object sender, RoutedEventArgs e)
        {
            //点击正计时开始按钮 向外发送埋点消息
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.DotOpTimerView, new object[] { 1 });

            //正计时从0开始
            this.upTimer.CountSecond = 0;
            this.upTimer.IsStart = true;
            this.miniUpTimer.CountSecond = 0;
            this.miniUpTimer.IsStart = true;
            this.maxUpTimer.CountSecond = 0;
            this.maxUpTimer.IsStart = true;
            this.isTimeRun = true;

            this.timeGrid.Visibility = Visibility.Collapsed;
            this.upTime.Visibility = Visibility.Visible;
            this.btnUpingPause.Visibility = Visibility.Visible;
            this.btnUpingStart.Visibility = Visibility.Collapsed;

            opTime = DateTime.Now;
            this.TimerWinState = TimerWindowState.UpNormal;
        }

        /// <summary>
        /// Pauses all three count-up controls and swaps pause for resume.
        /// </summary>
        private void btnUpingPause_Click(object sender, RoutedEventArgs e)
        {
            //点击正计时停止按钮 向外发送埋点消息
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.DotOpTimerPause, new object[] { 1 });

            this.upTimer.IsStart = false;
            this.miniUpTimer.IsStart = false;
            this.maxUpTimer.IsStart = false;
            this.isTimeRun = false;

            this.btnUpingPause.Visibility = System.Windows.Visibility.Collapsed;
            this.btnUpingStart.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Resumes counting up from the current value without resetting it.
        /// </summary>
        private void btnUpingStart_Click(object sender, RoutedEventArgs e)
        {
            //点击正计时开始按钮 向外发送埋点消息
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.DotOpTimerView, new object[] { 1 });

            this.btnUpingPause.Visibility = System.Windows.Visibility.Visible;
            this.btnUpingStart.Visibility = System.Windows.Visibility.Collapsed;
            this.upTimer.IsStart = true;
            this.miniUpTimer.IsStart = true;
            this.maxUpTimer.IsStart = true;
            this.isTimeRun = true;

            opTime = DateTime.Now;
        }

        /// <summary>
        /// Stops counting up and shows the picker again.
        /// </summary>
        private void btnUpingRest_Click(object sender, RoutedEventArgs e)
        {
            //点击正计时重置按钮 向外发送埋点消息
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.DotOpTimerReset, new object[] { 1 });

            this.upTimer.IsStart = false;
            this.miniUpTimer.IsStart = false;
            this.maxUpTimer.IsStart = false;
            this.isTimeRun = false;
            this.timeGrid.Visibility = Visibility.Visible;
            this.upTime.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// True for any countdown state, so count-up states give false.
        /// </summary>
        public bool IsDown
        {
            get { return timerWindowState == TimerWindowState.DownMin || timerWindowState == TimerWindowState.DownMax || timerWindowState == TimerWindowState.DownNormal; }
        }
        /// <summary>
        /// 在主界面计时器按钮隐藏前进行调用。进行回复默认设置
        /// </summary>
        public void BeforeHideTimer()
        {
            // Resets through the automation helper so the reset button's click handler runs,
            // including its SendDotModel call. A count-up reset also moves back to the countdown
            // tab.
            if(!IsDown)
            {
                AutomationPeerHelper.InvokeIt(btnUpingRest);
                this.DownTab.IsSelected = true;
                return;
            }
            // A countdown reset also closes the custom picker so the preset buttons show next
            // time.
            AutomationPeerHelper.InvokeIt(btnDowningRest);
            this.moreView.Visibility = Visibility.Collapsed;
            this.mainView.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// The press is timed before DragMove, which returns when the button is released, so a drag
        /// gives a long press time.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isMouseDown = true;

            clickTime = DateTime.Now;
            //最大化不允许拖动
            if (isAllowDrag)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Separates a click from a drag by press length, restoring a minimized or maximized view
        /// on a click.
        /// </summary>
        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //鼠标松开 判断是单击还是拖动 drop
            TimeSpan usedTime = DateTime.Now - clickTime;

            opTime = DateTime.Now;

            isMouseDown = false;

            // Drag is re-enabled here after a selector panel cleared it, except while maximized.
            if (TimerWinState != TimerWindowState.UpMax && TimerWinState != TimerWindowState.DownMax)
            {
                isAllowDrag = true;
            }

            // Presses longer than 200 ms count as drags and change no state.
            if (usedTime.TotalMilliseconds > 200) return;

            // Two separate checks are fine: after the first switches to DownNormal, the second no
            // longer matches.
            if (TimerWinState == TimerWindowState.DownMin || TimerWinState == TimerWindowState.DownMax)
            {
                TimerWinState = TimerWindowState.DownNormal;
            }

            if (TimerWinState == TimerWindowState.UpMin || TimerWinState == TimerWindowState.UpMax)
            {
                TimerWinState = TimerWindowState.UpNormal;
            }
        }

        /// <summary>
        /// Maximizes the countdown view.
        /// </summary>
        private void btnFullScreen_Click(object sender, RoutedEventArgs e)
        {
            //点击倒计时计时最大化按钮 向外发送埋点消息
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.DotOpTimerView, new object[] { 0 });
            this.TimerWinState = TimerWindowState.DownMax;

        }

        /// <summary>
        /// Maximizes the count-up view.
        /// </summary>
        private void btnUpFullScreen_Click(object sender, RoutedEventArgs e)
        {
            //点击正计时计时最大化按钮 向外发送埋点消息
            Com.Zenvelin.GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.DotOpTimer, new object[] { 1 });
            this.TimerWinState = TimerWindowState.UpMax;
        }



        #endregion


        /// <summary>
        /// A press on the minute panel clears isAllowDrag, which blocks DragMove if the window's
        /// own press handler runs after it.
        /// </summary>
        private void MinutePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isAllowDrag = false;
        }
        /// <summary>
        /// Allows dragging again once the minute panel is released.
        /// </summary>
        private void MinutePanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isAllowDrag = true;
        }
        /// <summary>
        /// Same drag block as the minute panel, for the second panel.
        /// </summary>
        private void SecondPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isAllowDrag = false;
        }

        /// <summary>
        /// Allows dragging again once the second panel is released.
        /// </summary>
        private void SecondPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isAllowDrag = true;
        }
        
        /// <summary>
        /// Called only from the Closed handler. It removes every subscription made in the
        /// constructor and Init and clears the shared instance so GetInstance builds a new window
        /// next time. It then stops all six timer controls and the tick timer.
        /// </summary>
        private void UnInit()
        {
            //取消屏幕显示设置变化的订阅
            DpiUtil.DisplaySettingsChanged -= DpiUtil_DisplaySettingsChanged;

            minuteSelector.SyncCurrentIndexEvent -= SyncCurrentIndex;
            secondSelector.SyncCurrentIndexEvent -= SyncCurrentIndex;
            downTimer.SyncTimeEvent -= SyncDownTime;
            
            instance = null;
            downTimer.IsStart = false;
            maxDownTimer.IsStart = false;
            upTimer.IsStart = false;
            maxUpTimer.IsStart = false;
            miniTimer.IsStart = false;
            miniUpTimer.IsStart = false;
            timer.Stop();
        }

        //状态变化时 内容改变与窗口位置大小变化
        private void UpdateTimerWin(TimerWindowState value)
        {
            // Moving to a normal view depends on where it comes from: from minimized it undoes the
            // offsets, from maximized it restores the saved position. A normal state set again
            // changes nothing, and min or max targets apply without checking the old state.
            switch (value)
            {
                // The countdown and count-up views share normalWindow, so both normal cases only
                // swap between it and their own min or max panel.
                case TimerWindowState.DownNormal:
                    if (this.timerWindowState == TimerWindowState.DownMin)
                    {
                        this.normalWindow.Visibility = Visibility.Visible;
                        InitMiniNormal();
                        this.miniWindow.Visibility = Visibility.Collapsed;
                        return;
                    }
                    if (this.timerWindowState == TimerWindowState.DownMax)
                    {
                        this.maxDownWindow.Visibility = Visibility.Collapsed;
                        InitNormal();
                        this.normalWindow.Visibility = Visibility.Visible;
                        return;
                    }
                    break;
                case TimerWindowState.UpNormal:
                    if (this.timerWindowState == TimerWindowState.UpMin)
                    {
                        this.miniUpWindow.Visibility = Visibility.Collapsed;
                        InitMiniNormal();
                        this.normalWindow.Visibility = Visibility.Visible;
                        return;
                    }
                    if (this.timerWindowState == TimerWindowState.UpMax)
                    {
                        this.maxUpWindow.Visibility = Visibility.Collapsed;
                        InitNormal();
                        this.normalWindow.Visibility = Visibility.Visible;
                        return;
                    }
                    break;
                case TimerWindowState.DownMax:
                    this.normalWindow.Visibility = Visibility.Collapsed;
                    InitMaximized();
                    this.maxDownWindow.Visibility = Visibility.Visible;
                    break;
                case TimerWindowState.DownMin:
                    this.normalWindow.Visibility = Visibility.Collapsed;
                    InitMinized();
                    this.miniWindow.Visibility = Visibility.Visible;
                    break;
                case TimerWindowState.UpMax:
                    this.normalWindow.Visibility = Visibility.Collapsed;
                    InitMaximized();
                    this.maxUpWindow.Visibility = Visibility.Visible;
                    break;
                case TimerWindowState.UpMin:
                    this.normalWindow.Visibility = Visibility.Collapsed;
                    InitMinized();
                    this.miniUpWindow.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 屏幕显示设置变化 recevie DpiUtil.DisplaySettingsChanged event;
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DpiUtil_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // The window is first brought back to its normal state, the size is recomputed from the
            // new window size, then the current state is applied again so views and sizes agree.
            var state = TimerWinState;
            if (state == TimerWindowState.DownMin || state == TimerWindowState.DownMax)
            {
                TimerWinState = TimerWindowState.DownNormal;
            }
            if (state == TimerWindowState.UpMin || state == TimerWindowState.UpMax)
            {
                TimerWinState = TimerWindowState.UpNormal;
            }
            // The window first returns to its normal view so the saved position applies, then
            // UpdateSize uses the new size from DpiUtil. Setting the old state again refills the
            // new parent area or shrinks from the new normal size.
            UpdateSize(DpiUtil.ActualWindowSize.Width, DpiUtil.ActualWindowSize.Height);
            TimerWinState = state;
        }

    }
}
