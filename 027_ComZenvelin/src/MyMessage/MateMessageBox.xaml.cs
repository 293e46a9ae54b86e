/*
 * Shows a custom modal message dialog and returns the user's choice as a MessageBoxResult. Every
 * public Show overload funnels into Show(MsgInfo), which moves to the application dispatcher
 * thread when called from elsewhere. CreateMessageBox then builds the window: it fills in the
 * text, picks the visible buttons, limits the text width, places the box against an owner or the
 * screen, and can install a global mouse hook. The button handlers map the layout to a result,
 * store it in dlgResult and close the window, and Show reads that field after ShowDialog returns.
 * A static field holds the one current box, so creating a new box closes the previous one.
 */
using System;
using System.Threading;
using System.Windows;
using Com.Zenvelin.Constant;
using RG.WPF.Toolkit.MouseHook;
using Com.Zenvelin.Utils;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;

namespace Com.Zenvelin.MyMessage {
    /// <summary>
    /// MateMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class MateMessageBox : Window {

        /// <summary>
        /// These values lie outside the defined MessageBoxButton members (OK, OKCancel, YesNoCancel
        /// and YesNo are 0, 1, 3 and 4) and select the Exit button layouts in UpdateButtonStatus.
        /// Btn_OK and Btn_Cancle handle them in their default branches, giving OK and Cancel.
        /// </summary>
        private const MessageBoxButton ExitOnly = (MessageBoxButton)5;
        private const MessageBoxButton ExitCancel = (MessageBoxButton)6;

        private MessageBoxButton bType;
        /// <summary>
        /// This is the result Show returns. It stays None, the enum's zero value, unless a button
        /// handler or the outside-click hook sets it before closing.
        /// </summary>
        private MessageBoxResult dlgResult;
        private MouseHook mh;

        /// <summary>
        /// This is the box currently tracked. CreateMessageBox closes and replaces it, so a box
        /// that is still open ends its ShowDialog as soon as a newer box is created.
        /// </summary>
        static MateMessageBox myBox;

        public MateMessageBox() {
            InitializeComponent();
            Utils.DpiUtil.UpdateWindowSize(this);
            Loaded += new RoutedEventHandler(MyMessageBox_Loaded);
            IsVisibleChanged += MateMessageBox_IsVisibleChanged;
        }

        /// <summary>
        /// Off the dispatcher thread this overload queues the dialog with BeginInvoke and returns
        /// None at once, so that caller never sees the user's choice. On the dispatcher thread it
        /// blocks and returns the real result.
        /// </summary>
        public static MessageBoxResult Show(string strMsg, Window onwer, string caption = "") {
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread) {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                    Show(strMsg, onwer, caption);
                }));
                return MessageBoxResult.None;
            }
            else {
                return Show(new MsgInfo() {
                    FirstMsg = strMsg,
                    Owner = onwer,
                    Caption = caption
                });
            }
        }

        /// <summary>
        /// This overload has no thread check of its own because Show(MsgInfo) does the marshaling
        /// and blocks a background caller until the dialog closes.
        /// </summary>
        public static MessageBoxResult Show(string strMsg, string caption = "", MessageBoxButton btnType = MessageBoxButton.OK) {

            LogUtil.Log.Info("MyMessageBox_Show 1");
            return Show(new MsgInfo() {
                FirstMsg = strMsg,
                Caption = caption,
                BtnType = btnType
            });
        }


        /// <summary>
        /// Unlike the owner overload, this one uses the blocking Invoke, so a background caller
        /// waits and receives the actual result.
        /// </summary>
        public static MessageBoxResult Show(string strMsg, string strMsg2, string caption) {
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread) {
                MessageBoxResult result = MessageBoxResult.None;
                Application.Current.Dispatcher.Invoke(() => {
                    result = Show(strMsg, strMsg2, caption);
                });
                return result;
            }
            else {
                return Show(new MsgInfo() {
                    FirstMsg = strMsg,
                    SecMsg = strMsg2,
                    Caption = caption
                });
            }
        }


        public static MessageBoxResult Show(MsgInfo msg) {
            try {
                LogUtil.Log.Debug(msg);
                // Without a running Application there is no dispatcher to show the dialog on, so
                // the call returns None.
                if (Application.Current == null) {
                    return MessageBoxResult.None;
                }
                if (Application.Current.Dispatcher.Thread != Thread.CurrentThread) {
                    MessageBoxResult result = MessageBoxResult.None;
                    Application.Current.Dispatcher.Invoke(() => {
                        result = Show(msg);
                    });
                    return result;
                }
                else {
                    MateMessageBox box = CreateMessageBox(msg);
                    // The handlers close the window without setting DialogResult, so ShowDialog
                    // returns false after a normal close and the stored dlgResult is returned. Any
                    // other outcome falls through to None.
                    if (box.ShowDialog() == false) {
                        return box.dlgResult;
                    }
                }
            }
            catch (Exception e) {
                // Exceptions raised while creating or showing the dialog are logged and swallowed,
                // and the caller gets None.
                LogUtil.Log.Error("MessageBoxResult Show", e);
            }

            return MessageBoxResult.None;
        }



        /// <summary>
        /// This builds the box the same way Show does, but it shows the static box directly and
        /// discards the ShowDialog result.
        /// </summary>
        private static void ShowBeginInvoke(string strMsg, Window onwer,
            string caption = "", MessageBoxButton btnType = MessageBoxButton.OK, MessageBoxImage bIcon = MessageBoxImage.Asterisk) {
            CreateMessageBox(new MsgInfo() {
                FirstMsg = strMsg,
                Owner = onwer,
                Caption = caption,
                BtnType = btnType,
                BIcon = bIcon
            });
            bool b = (bool)myBox.ShowDialog();
        }

        /// <summary>
        /// The affirmative button maps to OK for the OK layouts and to Yes for YesNo and
        /// YesNoCancel.
        /// </summary>
        private void Btn_OK(object sender, RoutedEventArgs e) {
            switch (bType) {
                case MessageBoxButton.OK:
                case MessageBoxButton.OKCancel:
                    dlgResult = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.YesNoCancel:
                case MessageBoxButton.YesNo:
                    dlgResult = MessageBoxResult.Yes;
                    break;
                default:
                    dlgResult = MessageBoxResult.OK;
                    break;
            }
            Close();
        }

        /// <summary>
        /// This mirrors Btn_OK: it gives Cancel for the OK and Exit layouts and No for the Yes
        /// layouts, so YesNoCancel never yields MessageBoxResult.Cancel.
        /// </summary>
        private void Btn_Cancle(object sender, RoutedEventArgs e) {
            switch (bType) {
                case MessageBoxButton.OK:
                case MessageBoxButton.OKCancel:
                    dlgResult = MessageBoxResult.Cancel;
                    break;
                case MessageBoxButton.YesNoCancel:
                case MessageBoxButton.YesNo:
                    dlgResult = MessageBoxResult.No;
                    break;
                default:
                    dlgResult = MessageBoxResult.Cancel;
                    break;
            }
            Close();
        }

        /// <summary>
        /// The title-bar close button counts as Cancel or No, unless CreateMessageBox replaces this
        /// handler because IsOverrideCloseButton is set.
        /// </summary>
        public void Btn_Close(object sender, RoutedEventArgs e) {
            Btn_Cancle(sender, e);
        }


        private static MateMessageBox CreateMessageBox(MsgInfo msg) {
            LogUtil.Log.Info("MyMessageBox CreateMessageBox");
            if (myBox != null) {
                myBox.Close();
                myBox = null;
            }
            myBox = new MateMessageBox();

            myBox.SetInfoMsg(msg);
            myBox.UpdateButtonStatus(msg);
            myBox.UpdateTxtMaxWidth(msg);
            myBox.bType = msg.BtnType;
            myBox.Topmost = false;
            // An owner is used only when it is loaded and attached to a presentation source.
            // Otherwise the box is centred on the screen and made topmost.
            if (msg.Owner != null && msg.Owner.IsLoaded && PresentationSource.FromVisual(msg.Owner) != null) {
                if (msg.Owner is Window) {
                    myBox.Owner = msg.Owner as Window;
                    myBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else {
                    // A non-window owner that sits inside a Popup makes the box topmost.
                    if (ControlsTool.FindVisualParent<Popup>(msg.Owner, true) != null) {
                        myBox.Topmost = true;
                    }
                    myBox.Owner = Window.GetWindow(msg.Owner);
                    // PointToScreen gives device pixels, so the owner's centre is divided by
                    // DPI/96. For example, at DPI 144 the factor is 1.5, a centre of (1500, 900)
                    // becomes (1000, 600), and a 400 by 200 box gets Left 800 and Top 500.
                    double dpi = Utils.DpiUtil.DPI / 96.0;
                    myBox.WindowStartupLocation = WindowStartupLocation.Manual;
                    Point p = msg.Owner.PointToScreen(new Point(msg.Owner.ActualWidth / 2, msg.Owner.ActualHeight / 2));
                    p.X = p.X / dpi;
                    p.Y = p.Y / dpi;
                    myBox.Top = p.Y - (myBox.Height / 2);
                    myBox.Left = p.X - (myBox.Width / 2);
                }
            }
            else {
                myBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                myBox.Topmost = true;
            }

            // Explicit coordinates override every placement chosen above. Because zero means
            // unset, a box cannot be placed at exactly (0, 0).
            if (msg.Top != 0 || msg.Left != 0) {
                myBox.WindowStartupLocation = WindowStartupLocation.Manual;
                myBox.Top = msg.Top;
                myBox.Left = msg.Left;
            }

            // The close handler is swapped so that the close button yields None instead of Cancel
            // or No.
            if (msg.IsOverrideCloseButton) {
                myBox.btnClose.Click -= new RoutedEventHandler(myBox.Btn_Close);
                myBox.btnClose.Click += new RoutedEventHandler((sss, eee) => {
                    myBox.dlgResult = MessageBoxResult.None;
                    myBox.Close();
                });
            }
            if (msg.IsSetMouseHook) {
                if (myBox.mh == null) {
                    myBox.mh = new MouseHook();
                    myBox.mh.SetHook();
                    //鼠标钩子
                    myBox.mh.MouseClickEvent += new MouseHook.MouseClickHandler((ss, ee) => {
                        // Clicks over any of the dialog's own buttons are left for those buttons
                        // to handle.
                        if (myBox.btnClose.IsStylusOver || myBox.btnClose.IsMouseOver
                                || myBox.btn_OK.IsStylusOver || myBox.btn_OK.IsMouseOver
                                || myBox.btn_Cancle.IsStylusOver || myBox.btn_Cancle.IsMouseOver
                                || myBox.btn_Exit.IsStylusOver || myBox.btn_Exit.IsMouseOver) {
                            return;
                        }
                        // The box's screen rectangle is rebuilt from its corners on every click. A
                        // click outside it closes the box with None and then runs MouseHookAction
                        // if one is set.
                        Point topLeft = myBox.PointToScreen(new Point(0, 0));
                        Point bottomRight = myBox.PointToScreen(new Point(myBox.RenderSize.Width, myBox.RenderSize.Height));
                        if (!PointUtil.IsPointInArea(new Point(ee.Location.X, ee.Location.Y), topLeft, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y)) {
                            myBox.dlgResult = MessageBoxResult.None;
                            myBox.Close();
                            //发送鼠标点击事件
                            if (msg.MouseHookAction != null) {
                                msg.MouseHookAction();
                            }
                        }

                    });
                }
                // The hook is released when the box closes, so the global hook does not outlive
                // the dialog.
                myBox.Closed += new EventHandler((ss, ee) => {
                    if (myBox.mh != null) {
                        myBox.mh.UnHook();
                    }
                });
            }

            return myBox;
        }

        private void SetInfoMsg(MsgInfo msg) {
            lb_msg.Text = msg.FirstMsg;
            // The second line is shown only when it has text. An empty caption leaves the title as
            // the XAML sets it.
            if (!string.IsNullOrEmpty(msg.SecMsg)) {
                lb_msg2.Text = msg.SecMsg;
                lb_msg2.Visibility = Visibility.Visible;
            }
            else {
                lb_msg2.Visibility = Visibility.Collapsed;
            }

            if (!string.IsNullOrEmpty(msg.Caption)) {
                this.Title = msg.Caption;
            }
        }

        private void UpdateButtonStatus(MsgInfo msg) {
            // All buttons start hidden at the paired width of 122. The switch then reveals the set
            // for the layout, and a lone OK button widens to 256.
            btn_OK.Visibility = Visibility.Collapsed;
            btn_Exit.Visibility = Visibility.Collapsed;
            btn_Cancle.Visibility = Visibility.Collapsed;
            btn_OK.Width = 122;

            switch (msg.BtnType) {
                case MessageBoxButton.OK:
                default:
                    btn_OK.Visibility = Visibility.Visible;
                    btn_OK.Width = 256;
                    break;
                case MessageBoxButton.OKCancel:
                    btn_OK.Visibility = Visibility.Visible;
                    btn_Cancle.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNoCancel:
                    btn_OK.Content = "重试";
                    btn_OK.Visibility = Visibility.Visible;
                    btn_Cancle.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNo:
                    btn_OK.Content = "是（Y）";
                    btn_OK.Visibility = Visibility.Visible;
                    btn_Cancle.Content = "否（N）";
                    btn_Cancle.Visibility = Visibility.Visible;
                    break;
                case ExitCancel:
                    btn_Exit.Visibility = Visibility.Visible;
                    btn_Cancle.Visibility = Visibility.Visible;
                    break;
                case ExitOnly:
                    btn_Exit.Visibility = Visibility.Visible;
                    break;
            }

            // Custom OK text is applied to both the OK and Exit buttons, since each layout shows
            // only one of them.
            if (!string.IsNullOrEmpty(msg.OkContent)) {
                btn_OK.Content = msg.OkContent;
                btn_Exit.Content = msg.OkContent;
            }

            if (!string.IsNullOrEmpty(msg.CancleContent)) {
                btn_Cancle.Content = msg.CancleContent;
            }
        }

        private void UpdateTxtMaxWidth(MsgInfo msg) {
            // Leaving the value at 0 keeps the XAML max width and text alignment unchanged.
            if (msg.TxtMaxWitth == 0)//默认 为0
            {
                return;
            }
            lb_msg.MaxWidth = msg.TxtMaxWitth;
            lb_msg.TextAlignment = msg.TxtTextAlignment;
        }

        private void MyMessageBox_Loaded(object sender, RoutedEventArgs e) {
            LogUtil.Log.Info("MyMessageBox_Loaded");
            // The native window handle exists only once the window has a presentation source,
            // which is why this runs on Loaded rather than in the constructor.
            WindowUtil.HideOnAltTab((PresentationSource.FromVisual(this) as HwndSource).Handle);
        }

        private void MateMessageBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
        }
    }
}
