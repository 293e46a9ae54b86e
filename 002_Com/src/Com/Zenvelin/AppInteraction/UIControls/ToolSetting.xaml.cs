/*
 * Implements the camera settings panel. It covers picking the video source, zooming and rotating,
 * and toggling AI rectification, automatic shooting and autofocus. The control is its own
 * DataContext, and its properties raise PropertyChanged so the bound toggles and tip text refresh.
 * A CameraPlayer must be supplied through the constructor, SetCameraControl or InitCameraPlayer
 * before the handlers run, because most of them use curCamera without checking it. The device list
 * is rebuilt from the camera each time the settings button is clicked. Changing the selection may
 * start a new preview. A transient tip popup closes itself through a timer.
 */
using Com.Zenvelin.AppInteraction.Dictionaries;
using Com.Zenvelin.AppInteraction.Windows;
using log4net;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Windows.Devices.Enumeration;

namespace Com.Zenvelin.AppInteraction.UIControls
{
    /// <summary>
    /// ToolSetting.xaml 的交互逻辑
    /// </summary>
    public partial class ToolSetting : UserControl, INotifyPropertyChanged
    {
        private CameraPlayer curCamera;
        /// <summary>
        /// A single timer reused for every tip; TimerTick detaches its own handler, so each start
        /// closes the tip once.
        /// </summary>
        private DispatcherTimer tipOpenTimer = new DispatcherTimer();
        /// <summary>
        /// 声明日志
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 是否开启启用矫正按钮
        /// </summary>
        private bool isAutoModify = true;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 是否允许选择摄像头后启动取景
        /// </summary>
        public bool CanStartCapture { get; set; } = true;

        /// <summary>
        /// 是否开启启用AI矫正
        /// </summary>
        public bool IsAutoModify
        {
            get { return isAutoModify; }
            set
            {
                isAutoModify = value;
                // Turning rectification off puts the camera back at its stored non-AI rotation,
                // but only when the control is hosted in a MainWindow.
                if (isAutoModify)
                {
                    //发送打点
                    GernerMethod.SendDotModel(DotOperaType.FCAM_FRAME_AUTO_RECTIFY);

                }
                else
                {
                    //恢复进来时候的角度
                    MainWindow window = Window.GetWindow(this) as MainWindow;
                    if (window != null)
                    {
                        window.camControl.RoateAngle(window.camControl.UnAiRotation, false);
                    }
                }
                RaisePropertyChanged("IsAutoModify");
            }
        }

        /// <summary>
        /// Set to true while Tools_Popup is open and to false when it closes; BtnSet_Click reads it
        /// so that the settings button toggles the popup.
        /// </summary>
        private bool shouldClosePop = false;

        /// <summary>
        /// 是否开启自动拍摄
        /// </summary>
        public bool IsAutoScan
        {
            get { return isAutoScan; }
            set
            {
                isAutoScan = value;
                if (isAutoScan)
                {
                    //发送打点
                    GernerMethod.SendDotModel(DotOperaType.FCAM_FRAME_FAST_SHOOT);
                }
                RaisePropertyChanged("IsAutoScan");
            }
        }
        private bool isAutoScan = false;

        public bool EnableAutoFocus
        {
            get { return enableAutoFocus; }
            set
            {
                enableAutoFocus = value;
                // CanFocusTip is computed, so it is raised here too so that the bound tip text is
                // read again.
                RaisePropertyChanged("EnableAutoFocus");
                RaisePropertyChanged("CanFocusTip");
            }
        }
        private bool enableAutoFocus = false;

        public bool IsAutoFocus
        {
            get { return isAutoFocus; }
            set
            {
                isAutoFocus = value;
                // The camera's autofocus is switched only when a camera is attached; the flag
                // itself is always stored.
                if (curCamera != null)
                    curCamera.EnableAutoFocus(isAutoFocus);
                RaisePropertyChanged("IsAutoFocus");
                RaisePropertyChanged("CanFocusTip");
            }
        }
        private bool isAutoFocus = false;
        public bool EnableFocus
        {
            get { return enableFocus; }
            set
            {
                enableFocus = value;
                RaisePropertyChanged("EnableFocus");
            }
        }
        private bool enableFocus = true;
        public string CanFocusTip//可对焦提示
        {
            get
            {
                // The getter has side effects. It resets the title colour and EnableFocus on every
                // read and then dims or disables them in photo mode. There are three results:
                // autofocus on with a playing camera, an unsupported message while a still photo
                // is shown, and off otherwise. It requires curCamera to be set.
                tbAutoFocusTitle.Foreground = Brushes.Black;
                EnableFocus = true;
                if (IsAutoFocus && EnableAutoFocus && curCamera.IsPlaying)
                {
                    return "已开启自动对焦";
                }
                if (curCamera.Photo.Visibility == Visibility.Visible)
                {
                    tbAutoFocusTitle.Foreground = (Brush)SR.GetValue("Brushes.Text.Disabled");
                    EnableFocus = false;
                    return "暂不支持自动对焦功能";
                }

                return "已关闭自动对焦";
            }
        }
        public ToolSetting(Com.Zenvelin.WhiteBoard.AltimeterWhiteBoardControl control = null, CameraPlayer cameraPlayer = null)
        {
            InitializeComponent();
            this.DataContext = this;
            curCamera = cameraPlayer;
        }

        private void ToolSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Closes the settings popup when the hosting window becomes hidden; hooked up by
            // LoadVisibleChanged.
            if ((bool)e.NewValue == false)
            {
                Tools_Popup.IsOpen = false;
            }
        }
        private void PopupOpen(object sender, EventArgs e)
        {
            shouldClosePop = true;
        }
        private async void CbxSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            log.Debug("CbxSource_SelectionChanged:");
            var currentbox = sender as ComboBox;
            if (currentbox == null) return;
            var currentFilter = currentbox.SelectedIndex;
            log.Debug("CurrentFilter:" + currentFilter);
            // Index -1 means no selection, for example after the ItemsSource has been replaced, so
            // nothing is changed.
            if (currentFilter == -1) return;
            log.Debug("curCamera.CurrentDevice :" + curCamera.CurrentDevice);
            // Re-selecting the device that is already playing does nothing; a new index, or any
            // index while stopped, switches the device.
            if (curCamera.IsPlaying == false || curCamera.CurrentDevice != currentFilter)
            {
                log.Debug("设置curCamera.CurrentDevice为" + currentFilter);
                curCamera.CurrentDevice = currentFilter;
                curCamera.CurrentDeviceID = currentbox.SelectedValue.ToString();

                // CanStartCapture works as a one-shot switch: a false value skips starting the
                // preview once and is then reset to true.
                if (!CanStartCapture)
                {
                    log.Debug("设置成不启动取景，不进行播放");
                    CanStartCapture = true;
                    return;
                }

                // In photo mode the switch is only recorded through ChangeCamInShowPhto, and the
                // preview is not started.
                if (curCamera.Photo.Visibility == Visibility.Visible)
                {
                    log.Debug("当前在图片显示模式，不进行播放");
                    curCamera.ChangeCamInShowPhto = true;
                    return;
                }
                await curCamera.StartCapturePreviewAsync();
                //发送打点
                GernerMethod.SendDotModel(DotOperaType.FCAM_FRAME_SELECT_CAMERA);
            }
        }

        private void BtnClosePopup(object sender, RoutedEventArgs e)
        {
            Tools_Popup.IsOpen = false;
        }
        private async void BtnSet_Click(object sender, MouseButtonEventArgs e)
        {
            // If the popup is already open, shouldClosePop is true and this closes it; otherwise
            // it opens. The device list is then refreshed and reselected.
            Tools_Popup.IsOpen = !shouldClosePop;
            await SetSelectedItem(curCamera);
        }
        /// <summary>
        /// 缩放
        /// </summary>
        private void BtnScalClick(object sender, RoutedEventArgs e)
        {
            int direction;
            // A missing or non-numeric Tag parses to 0. A negative Tag such as "-1" gives +0.1,
            // and anything else, including 0, gives -0.1.
            int.TryParse((sender as Button).Tag?.ToString(), out direction);
            var sc = direction < 0 ? 0.1 : -0.1;
            curCamera.Scal(sc, sc);
        }

        /// <summary>
        /// 旋转90度
        /// </summary>
        private void BtnRoateClick(object sender, RoutedEventArgs e)
        {
            int direction;
            int.TryParse((sender as Button).Tag?.ToString(), out direction);
            // A positive Tag rotates by -90, and a zero, negative or missing Tag rotates by 90.
            var angle = direction > 0 ? -90 : 90;
            curCamera.RoateAngle(angle);
        }

        /// <summary>
        /// 关闭popup弹窗
        /// </summary>
        private void PopupClose(object sender, EventArgs e)
        {
            shouldClosePop = false;
        }
        /// <summary>
        /// 自动取消
        /// </summary>
        private void PopTipOpened(object sender, EventArgs e)
        {
            // Started when the tip opens, so the tip closes about two seconds after ShowTip.
            StartCloseTimer(2);//Tips.2s后消失
        }
        /// <summary>
        /// 开启关闭popup定时器
        /// </summary>
        private void StartCloseTimer(int seconds = 2)
        {
            tipOpenTimer.Interval = TimeSpan.FromSeconds(seconds);
            tipOpenTimer.Tick += TimerTick;
            tipOpenTimer.Start();
        }
        /// <summary>
        /// 定时器时间结束,结束定时器
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            TipPopup.IsOpen = false;
            tipOpenTimer.Stop();
            tipOpenTimer.Tick -= TimerTick;
        }
        private void ChangeBtnState(bool isEnabled = true)
        {
            // Covers only zoom and rotate; the toggle buttons are handled by EnableAllButton.
            this.btnRotateLeft.IsEnabled = isEnabled;
            this.btnRotateRight.IsEnabled = isEnabled;
            this.btnEnlarge.IsEnabled = isEnabled;
            this.btnReduce.IsEnabled = isEnabled;
        }
        /// <summary>
        /// 设置控件按钮是否可用
        /// </summary>
        /// <param name="isEnable"></param>
        public void EnableAllButton(bool isEnable = true)
        {
            btnEnlarge.IsEnabled = isEnable;
            btnReduce.IsEnabled = isEnable;
            btnRotateLeft.IsEnabled = isEnable;
            btnRotateRight.IsEnabled = isEnable;
            // Unlike ChangeBtnState, this also sets the rectification and auto-shoot toggles.
            togBtnAutoModify.IsEnabled = isEnable;
            togBtnAutoScan.IsEnabled = isEnable;
        }

        /// <summary>
        /// 更新视图相机资源
        /// </summary>
        /// <returns></returns>
        public async Task UpdateSource()
        {
            await curCamera.UpdateWebCarema();
            cbxSource.ItemsSource = curCamera.Devices;

            // With no camera found, zoom and rotate are disabled; they are re-enabled as soon as a
            // device exists.
            if (curCamera.Devices.Count < 1)
            {
                ChangeBtnState(false);
            }
            else
                ChangeBtnState(true);
        }

        public void SetCameraControl(CameraPlayer camera)
        {
            this.curCamera = camera;
        }

        /// <summary>
        /// 初始化相机组件
        /// </summary>
        public async Task InitCameraPlayer(CameraPlayer camera)
        {
            log.Debug("InitCameraPlayer:");
            this.curCamera = camera;
            if (curCamera != null)
            {
                await curCamera.UpdateWebCarema();
                cbxSource.ItemsSource = curCamera.Devices;
                cbxSource.DisplayMemberPath = "Name";
                cbxSource.SelectedValuePath = "Id";
                for (int i = 0; i < curCamera.Devices.Count; i++)
                {
                    // Preselects the first device whose name matches one of two fixed names.
                    // Setting SelectedIndex raises SelectionChanged, which can start the preview.
                    if (curCamera.Devices[i].Name == "RG-IIB-HS1000E" || curCamera.Devices[i].Name == "RG-IIB-HS1000E_V2")
                    {
                        log.Debug("发现存在高拍仪设备");
                        cbxSource.SelectedIndex = i;
                        break;
                    }
                }
            }
            else
            {
                // A null camera empties the source list.
                cbxSource.ItemsSource = null;
            }
        }
        /// <summary>
        /// 设置是否显示矫正和自动拍摄功能
        /// </summary>
        /// <param name="isVisible"></param>
        public void SetAIVisiable(bool isVisible)
        {

            this.Dispatcher.Invoke(() =>
             {
                 if (isVisible)
                 {
                     spModify.Visibility = Visibility.Visible;
                     spScan.Visibility = Visibility.Visible;
                 }
                 else
                 {
                     // Collapsed frees the rectification row's layout space, while Hidden keeps
                     // the space of the shooting row.
                     spModify.Visibility = Visibility.Collapsed;
                     spScan.Visibility = Visibility.Hidden;
                 }
             });

        }
        /// <summary>
        /// 更新该选项下的摄像头
        /// </summary>
        /// <param name="camera"></param>
        public async Task SetSelectedItem(CameraPlayer camera)
        {
            if (curCamera != null)
            {
                await curCamera.UpdateWebCarema();
                cbxSource.ItemsSource = curCamera.Devices;
                cbxSource.DisplayMemberPath = "Name";
                cbxSource.SelectedValuePath = "Id";
                for (int i = 0; i < curCamera.Devices.Count; i++)
                {
                    // The target id is the saved CamDeviceID when one is present and otherwise the
                    // passed camera's current id. The first device in curCamera's list with that
                    // id is selected, and if none matches, no index is set here.
                    string lasteDeviceId = "";
                    if (GlobalProperty.Instance.LastParams != null
                        && !string.IsNullOrEmpty(GlobalProperty.Instance.LastParams.CamDeviceID))
                    {
                        lasteDeviceId = GlobalProperty.Instance.LastParams.CamDeviceID;
                    }
                    else
                    {
                        lasteDeviceId = camera.CurrentDeviceID;
                    }
                    if (curCamera.Devices[i].Id == lasteDeviceId)
                    {
                        log.Debug("更新视频源：SelectedIndex:" + i);
                        cbxSource.SelectedIndex = i;
                        break;
                    }
                }
            }
        }
        public void LoadVisibleChanged()
        {
            Window window = Window.GetWindow(this);
            // GetWindow returns the host window, so this must be called after the control has been
            // placed in a window.
            window.IsVisibleChanged += ToolSetting_IsVisibleChanged;
        }

        public void ShowTip()
        {
            Window toolWindow = Window.GetWindow(this);
            // The tip opens only when the host window exists, has the same visibility as this
            // control and is not minimized.
            if (toolWindow != null && toolWindow.Visibility == this.Visibility && toolWindow.WindowState != WindowState.Minimized)
            {
                TipPopup.IsOpen = true;
            }
        }

        public void RaisePropertyChanged(string propertyName)
        {
            // The null check avoids raising the event when no binding has subscribed yet.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
