/*
 * Hosts a popup for whiteboard QR-code login that attaches to an external owner window handle and
 * reports to it through named-pipe calls. A caller sets PHandle to attach the window, and Init
 * shows and hides it once without activation; IsInit stays false until then, so the visibility
 * handler does nothing during that cycle. Each time the window is shown it resets QR scanning on
 * the shared MainViewModel. When it loses focus and the login window is not up, it sends a hide
 * notice over the pipe. TargetX, TargetY and WhiteboardType place and size it, and the login
 * window it creates on demand shares the same DataContext and gives focus back to the owner when
 * it closes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.Login.Events;
using MateLuncher.Data;
using System.IO;
using Newtonsoft.Json;
using System.Linq.Expressions;
using Image = System.Drawing.Image;
using System.Drawing.Imaging;
using System.Windows.Interop;
using System.Windows.Media;
using EventCore;
using IntPtr = System.IntPtr;
using Application = System.Windows.Application;
using MainWindow = Com.Zenvelin.Login.MainWindow;
using Path = System.IO.Path;
using Point = System.Drawing.Point;

namespace Com.Zenvelin.Login
{
    /// <summary>
    /// WhiteBoardQrCodeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteBoardQrCodeWindow : Window
    {
        private readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private MainViewModel viewModel;
        /// <summary>
        /// Resolves the MainViewModel from DataContext on first access and caches it; while
        /// DataContext is not a MainViewModel the result is null and the lookup is retried on the
        /// next access.
        /// </summary>
        private MainViewModel ViewModel
        {
            get
            {
                if (viewModel == null)
                {
                    viewModel = DataContext as MainViewModel;
                }
                return viewModel;
            }
        }

        /// <summary>
        /// Primary screen size and the XAML-declared window size are captured in the constructor;
        /// UpdateSize always scales from initBaseWidth/initBaseHeight, so repeated calls do not
        /// compound.
        /// </summary>
        private double initScreenWidth;

        private double initScreenHeight;

        private double initBaseWidth;
        private double initBaseHeight;

        /// <summary>
        /// Owner area size from the last UpdateSize call, forwarded with SendWhiteOpenResource.
        /// </summary>
        private double parentWidth = 1920;
        private double parentHeight = 1080;
        private double targetX;
        /// <summary>
        /// Setting this moves the window six scaled units right of the target; e.g. with
        /// ScalSize.Width 1.5 and a value of 100, Left becomes 109.
        /// </summary>
        public double TargetX
        {
            get { return targetX; }
            set
            {
                targetX = value;
                this.Left = this.targetX + 6 * ScreenUtil.ScalSize.Width;
            }
        }

        private double targetY;
        /// <summary>
        /// Puts the window's bottom edge at targetY by subtracting ActualHeight as it is at that
        /// moment, so a later height change leaves the edge off targetY until this or
        /// WhiteboardType is set again.
        /// </summary>
        public double TargetY
        {
            get { return targetY; }
            set
            {
                targetY = value;
                this.Top = this.targetY - this.ActualHeight;
                log.Debug("WhiteBoardQrCodeWindow Top: "+this.Top);
            }
        }

        private WhiteboardType whiteboardType;
        /// <summary>
        /// Record collapses the second grid row and bdRect and uses the shorter head height, and
        /// any other type restores them; Height is set to NaN so the window sizes to its content,
        /// and then Top is re-anchored to targetY.
        /// </summary>
        public WhiteboardType WhiteboardType
        {
            get { return whiteboardType; }
            set
            {
                whiteboardType = value;
                if (value == WhiteboardType.Record)
                {
                    row2.Height = new GridLength(0);
                    bdRect.Visibility = Visibility.Collapsed;
                    GridHead.Height = 359;
                    this.Height = Double.NaN;
                    Top = targetY - this.ActualHeight;
                }
                else
                {
                    row2.Height = new GridLength(49);
                    bdRect.Visibility = Visibility.Visible;
                    GridHead.Height = 408 ;
                    this.Height = Double.NaN;
                    Top = targetY - this.ActualHeight;
                }
            }
        }

        private int pHandle;

        /// <summary>
        /// Owner window handle held as an int; setting it calls SetOwner at once, which ignores
        /// zero.
        /// </summary>
        public int PHandle
        {
            get
            {
                return pHandle;
            }
            set
            {
                pHandle = value;
                SetOwner(this, pHandle);
            }
        }

        /// <summary>
        /// Native handle of this window, assigned in the Loaded handler; it is zero until then, and
        /// SetOwner passes it to GetParent and SetForegroundWindow.
        /// </summary>
        public nint Handle
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the last non-zero owner handle passed to SetOwner.
        /// </summary>
        nint hwnd = IntPtr.Zero;

        private bool handWriteStatus;

        /// <summary>
        /// Updates the tbMultiHandWrite toggle only when the value changes; the value is also sent
        /// with the pipe's hide and open-resource messages.
        /// </summary>
        public bool HandWriteStatus
        {
            get
            {
                return handWriteStatus;
            }
            set
            {
                if (handWriteStatus != value)
                {
                    handWriteStatus = value;
                    tbMultiHandWrite.IsChecked = value;
                }
            }
        }

        private WhiteBoradLoginWindow loginWindow;
        /// <summary>
        /// Created on first access with this window's DataContext; its Deactivated event sends a
        /// hide notice, and its HideEvent returns the foreground to the owner.
        /// </summary>
        public WhiteBoradLoginWindow LoginWindow
        {
            get
            {
                if (loginWindow == null)
                {
                    loginWindow = new WhiteBoradLoginWindow
                    {
                        DataContext = DataContext
                    };
                    loginWindow.Deactivated += LoginWindow_Deactivated;
                    loginWindow.HideEvent += HideEventHandler;
                }
                return loginWindow;
            }
        }

        /// <summary>
        /// Checks the backing field first, so asking about visibility never creates the login
        /// window.
        /// </summary>
        private bool IsLoginWindowVisible { get { return loginWindow != null && LoginWindow.IsVisible; } }

        public bool IsInit { get; set; }

        public WhiteBoardQrCodeWindow()
        {
            InitializeComponent();
            initScreenHeight = SystemParameters.PrimaryScreenHeight;
            initScreenWidth = SystemParameters.PrimaryScreenWidth;
            initBaseWidth = Width;
            initBaseHeight = Height;
            // Shares the application main window's view model, so QR and login state are common to
            // both.
            DataContext = Application.Current.MainWindow.DataContext;
            Loaded += WhiteBoardQrCodeWindow_Loaded;
            IsVisibleChanged += WhiteBoardQrCodeWindow_IsVisibleChanged;
            this.Deactivated += QrCodeWindow_Deactivated;
            // Subscribes to login events; a login carrying a token clears the input flag and
            // refocuses the owner.
            EventBus.GetInstance().Register<LoginEventData>(LoginEventHandler);
        }

        /// <summary>
        /// Scales both dimensions by parentWidth/1920 only; e.g. parentWidth 1280 gives about
        /// 0.667, so a base width of 300 becomes 200.
        /// </summary>
        public void UpdateSize(double parentWidth = 1920, double parentHeight = 1080)
        {
            this.parentWidth = parentWidth;
            this.parentHeight = parentHeight;
            double scaleBili = parentWidth / 1920;
            this.Width = scaleBili * initBaseWidth;
            this.Height = scaleBili * initBaseHeight;
        }

        /// <summary>
        /// Shows and hides the window without activating it so it is created before it is first
        /// really displayed; ShowActivated is then restored so later Show calls take focus.
        /// </summary>
        public void Init()
        {
            this.IsInit = false;
            ShowActivated = false;
            this.Show();
            this.Hide();
            ShowActivated = true;
            this.IsInit = true;
        }

        /// <summary>
        /// Reports only whether the login window is visible; this window's own visibility is not
        /// checked.
        /// </summary>
        public bool IsShowed()
        {
            return loginWindow != null && LoginWindow.IsVisible;
        }

        /// <summary>
        /// Hides at most one window: this one if it is visible, otherwise the login window if it is
        /// showing.
        /// </summary>
        public void HideWindow()
        {
            if (this.IsVisible)
            {
                Hide();
            }
            else if (IsLoginWindowVisible)
            {
                LoginWindow.Hide();
            }
        }

        private void WhiteBoardQrCodeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Captures the native handle, hides the window from Alt+Tab and applies the owner
            // again, because PHandle may have been set while Handle was still zero.
            Handle = (PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource).Handle;
            WindowUtil.HideOnAltTab(Handle);
            SetOwner(this, PHandle);

            bool isActivated = Activate();
            log.Debug("白板二维码激活 " + (isActivated ? "成功" : "失败"));
        }

        private void WhiteBoardQrCodeWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsInit)
            {
                return;
            }
            // On show, ScaningQrCode is set to false and then to true, so it passes through false
            // and anything that reacts to it becoming true runs again even if it was already true.
            if (e.NewValue.Equals(true))
            {
                ViewModel.LoginViewModel.NeedManualRefresh = false;
                ViewModel.LoginViewModel.ScaningQrCode = false;
                ViewModel.LoginViewModel.ScaningQrCode = true;
                return;
            }
            else if (!ViewModel.IsShowQrCode && !ViewModel.IsMainWindowShowed && !ViewModel.LoginViewModel.ShowQrMsg)
            {
                ViewModel.LoginViewModel.ScaningQrCode = false;
            }
            PopupHelp.IsOpen = false;
        }

        private void QrCodeWindow_Deactivated(object sender, EventArgs e)
        {
            // Losing focus to the visible login window does not count as a hide.
            if (!IsLoginWindowVisible)
            {
                SendHide();
            }
        }

        private void LoginWindow_Deactivated(object sender, EventArgs e)
        {
            SendHide();
        }

        private void HideEventHandler(object sender, EventArgs e)
        {
            // Returns the foreground to the owner window given by PHandle.
            NativeMethods.SetForegroundWindow((IntPtr)PHandle);
        }
        private void BtnAccount_Click(object sender, RoutedEventArgs e)
        {
            // Calls ShowCenter(5) on every open MainWindow and then hides this popup.
            foreach (Window item in Application.Current.Windows)
            {
                if (item is MainWindow mainWindow)
                {
                    mainWindow.ShowCenter(5);
                }
            }
            Hide();
        }
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            PopupHelp.IsOpen = !PopupHelp.IsOpen;
        }

        private void BtnCloseHelp_Click(object sender, RoutedEventArgs e)
        {
            PopupHelp.IsOpen = false;
        }


        private void OpenCloud_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            SendOpenResource(true);
        }

        private void SendOpenResource(bool isOpen)
        {
            // CloudH5 and LinkH5 are both reported as the cloud-H5 case; position goes out as the
            // current Left and the stored targetY, with the last parent size.
            bool isCloudH5 = WhiteboardType == WhiteboardType.CloudH5 || WhiteboardType == WhiteboardType.LinkH5;
            if (isOpen)
            {
                // A usage event is recorded only when opening.
                GernerMethod.SendDotModel(DotOperaType.STUDENT_OPEN_WHITEBOARD);
            }
            PipeInterfaces.Instances().SendWhiteOpenResource(isOpen, PHandle, HandWriteStatus, Left, targetY, parentWidth, parentHeight, isCloudH5);
        }

        private void SetOwner(Window window, int handle)
        {
            if (window == null)
            {
                return;
            }

            IntPtr pH = (IntPtr)handle;
            // A zero handle leaves the owner unchanged. Otherwise the method attaches the owner,
            // logs this window's native parent, brings this window to the foreground and logs
            // whether Owner ended up set.
            if (pH != IntPtr.Zero)
            {
                hwnd = pH;
                WindowUtil.SetOwnerHandle(window, pH);
                IntPtr currentWhiteParentHandle = NativeMethods.GetParent(Handle);//获取当前白板辅助进程的父节点（即保存到当前类中Handle属性上的值，这里的值可能是白板主程序线程的句柄）
                log.Debug($"SetOwner CurParent:{currentWhiteParentHandle} SetValue:{handle}");
                NativeMethods.SetForegroundWindow(Handle);
                if (window.Owner == null)
                {
                    log.Info($"WhiteBoradQrCodeWindow SetOwner is Failed");
                }
                else
                {
                    log.Info($"WhiteBoradQrCodeWindow SetOwner is Succus and CurOwner Handle is {handle}");
                }
            }
        }

        private void SendHide()
        {
            PipeInterfaces.Instances().SendWhiteLoginHided(PHandle, HandWriteStatus);
        }

        private void LoginEventHandler(object sender, IEventData eventData)
        {
            LoginEventData loginEventData = eventData as LoginEventData;
            // Ignores events that are not LoginEventData or whose token is empty.
            if (loginEventData == null)
            {
                return;
            }
            if (!loginEventData.Token.IsEmpty())
            {
                ViewModel.LoginViewModel.IsInput = false;
                HideEventHandler(null, null);
            }
        }
    }
}
