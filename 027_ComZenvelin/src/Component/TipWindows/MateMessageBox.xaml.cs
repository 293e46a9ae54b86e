/*
 * Shows a custom modal or modeless message box built from a MsgInfo and keeps at most one box in
 * the static myBox field, closing any earlier box before creating a new one. Every Show overload
 * ends in Show(MsgInfo), which marshals to the UI thread, builds the window through
 * CreateMessageBox and UpdateMsgInfo, then either blocks in ShowDialog and returns the clicked
 * result, or shows the box modeless and reports the result later through ReturnAction when it
 * closes. Placement follows the owner (a Window, a hosted element or a native handle) or the
 * screen. Optional extras are a global mouse hook that closes on outside clicks, a 500 ms timer
 * that keeps a topmost box on top, and a countdown that auto-closes the box.
 */
using RG.WPF.Toolkit.MouseHook;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Com.Zenvelin.Component.TipWindows {
	/// <summary>
	/// MateMessageBox.xaml 的交互逻辑
	/// </summary>
	public partial class MateMessageBox : Window {
		#region 成员属性

		/// <summary>
		/// Set by the button handlers just before Close; for dialogs it is what Show returns, and
		/// for modeless boxes it is passed to ReturnAction.
		/// </summary>
		public MessageBoxResult DlgResult { get; private set; }

		/// <summary>
		/// Values outside the standard MessageBoxButton members, used to select the Exit-button
		/// layouts in UpdateButtonStatus and the OK/Cancel results in the click handlers.
		/// </summary>
		private const MessageBoxButton ExitOnlyButtons = (MessageBoxButton)5;
		private const MessageBoxButton ExitCancelButtons = (MessageBoxButton)6;

		/// <summary>
		/// The single live box; CreateMessageBox and CloseMsgBox close and replace or clear it.
		/// </summary>
		private static MateMessageBox myBox;
		private MsgInfo _msg;
		private MouseHook mh;
		private MessageBoxButton bType;
		private DispatcherTimer _timer;
		/// <summary>
		/// True from Loaded until OnClosing or the Closed handler; the countdown thread polls it to
		/// stop early.
		/// </summary>
		private bool isShow = false;
		#endregion
		#region 初始化方法
		public MateMessageBox() {
			InitializeComponent();
			Utils.DpiUtil.UpdateWindowSize(this);
			Loaded += MyMessageBox_Loaded;
			IsVisibleChanged += MateMessageBox_IsVisibleChanged;
		}

		public MateMessageBox(MsgInfo info) : this() {
			UpdateMsgInfo(info);
		}

		#endregion
		#region 静态方法

		/// <summary>
		/// Off the UI thread this queues the call with BeginInvoke and returns None at once, so
		/// callers never receive the real result from that path.
		/// </summary>
		public static MessageBoxResult Show(string strMsg, Window onwer, string caption = "") {
			if(Application.Current.Dispatcher.Thread!=Thread.CurrentThread) {
				Application.Current.Dispatcher.BeginInvoke(new Action(() => {
					Show(strMsg, onwer, caption);
				}));
				return MessageBoxResult.None;
			}
			return Show(new MsgInfo() { FirstMsg= strMsg, Owner=onwer, Caption=caption });
		}

		public static MessageBoxResult Show(string strMsg, string caption = "", MessageBoxButton btnType = MessageBoxButton.OK) {
			Utils.LogUtil.Log.Info("MyMessageBox_Show 1");
			return Show(new MsgInfo() { FirstMsg = strMsg, Caption = caption, BtnType = btnType });
		}

		/// <summary>
		/// Off the UI thread this blocks in Dispatcher.Invoke until the dialog closes, so the
		/// caller does receive the clicked result.
		/// </summary>
		public static MessageBoxResult Show(string strMsg, string strMsg2, string caption) {
			if(Application.Current.Dispatcher.Thread!=Thread.CurrentThread) {
				var result = MessageBoxResult.None;
				Application.Current.Dispatcher.Invoke(new Action(() => {
					result = Show(strMsg, strMsg2, caption);
				}));
				return result;
			}
			return Show(new MsgInfo() { FirstMsg = strMsg, SecMsg = strMsg2, Caption = caption });
		}

		/// <summary>
		/// Catches and logs any exception, returning None; None is also returned for modeless boxes
		/// and when no Application exists.
		/// </summary>
		public static MessageBoxResult Show(MsgInfo msg) {
			try {
				Utils.LogUtil.Log.Debug(msg);

				if(Application.Current==null) {
					return MessageBoxResult.None;
				}

				if(Application.Current.Dispatcher.Thread!=Thread.CurrentThread) {
					var result = MessageBoxResult.None;
					Application.Current.Dispatcher.Invoke(new Action(()=> {
						result = Show(msg);
					}));
					return result;
				}
				
				MateMessageBox box = CreateMessageBox(msg);
				if(msg.IsShowDialog) {
					bool? dialogResult = box.ShowDialog();
					// Closing without setting DialogResult makes ShowDialog return false, so this
					// is the normal path that returns the button's DlgResult.
					if(dialogResult.HasValue && !dialogResult.Value) {
						return box.DlgResult;
					}
				} else {
					myBox.Show();
					// The Closed handler is attached only for modeless boxes, so ReturnAction
					// fires for them and not for dialogs.
					myBox.Closed += MateMessageBox_Closed; 
				}
			}catch(Exception ex) {
				Utils.LogUtil.Log.Error("MessageBoxResult Show", ex);
			}
			return MessageBoxResult.None;
		}


		public static void CloseMsgBox() {
			if(Application.Current.Dispatcher.Thread!=Thread.CurrentThread) {
				Application.Current.Dispatcher.Invoke(new Action(()=> {
					if(myBox != null) {
						myBox.Closed -= MateMessageBox_Closed;
						myBox.Close();
						myBox = null;
					}
				}));
			}
			if(myBox != null) {
				myBox.Closed -= MateMessageBox_Closed;
				myBox.Close();
				myBox = null;
			}
		}

		static void ShowBeginInvoke(string strMsg, Window onwer, string caption = "", MessageBoxButton btnType = MessageBoxButton.OK,MessageBoxImage bIcon=MessageBoxImage.Asterisk) {
			CreateMessageBox(new MsgInfo() { FirstMsg = strMsg, Owner = onwer, Caption = caption, BtnType = btnType, BIcon = bIcon });
#pragma warning disable CS0219 // 变量“result”已被赋值，但从未使用过它的值
			bool? result = myBox.ShowDialog();
#pragma warning restore CS0219 // 变量“result”已被赋值，但从未使用过它的值
		}

		static MateMessageBox CreateMessageBox(MsgInfo msg) {
			Utils.LogUtil.Log.Info("MyMessageBox CreateMessageBox");
			// The old box's Closed handler is removed first so replacing it does not invoke its
			// ReturnAction.
			if(myBox != null) {
				myBox.Closed -= MateMessageBox_Closed;
				myBox.Close();
				myBox = null;
			}
			myBox = new MateMessageBox();
			myBox.UpdateMsgInfo(msg);
			return myBox;
		}

		/// <summary>
		/// Applies text, buttons and sizing, then placement; later steps override earlier ones, so
		/// an explicit Top/Left or OwnerHandle wins over the owner-based placement chosen above.
		/// </summary>
		private void UpdateMsgInfo(MsgInfo msg) {
			if (msg == null)
			{
				return;
			}
			SetInfoMsg(msg);

			UpdateButtonStatus(msg);

			UpdateTxtMaxWidth(msg);

			bType = msg.BtnType;

			Topmost = false;
			_msg = msg;
			// An owner is used only when it is loaded and attached to a presentation source;
			// otherwise the box is centered on the screen and made topmost.
			if (msg.Owner != null && msg.Owner.IsLoaded && PresentationSource.FromVisual(msg.Owner) != null)
			{
				Topmost = false;
				if (msg.Owner is Window)
				{
					Window owner = msg.Owner as Window;
					this.Owner = owner;
					WindowStartupLocation = WindowStartupLocation.CenterOwner;
					if (double.IsNaN(msg.Width))
					{
						// With no requested size the box takes 23% of the width and 25% of the
						// height reported by DpiUtil.
						this.Width = Utils.DpiUtil.ActualWindowSize.Width * 0.23;
						this.Height = Utils.DpiUtil.ActualWindowSize.Height * 0.25;
					}
					else
					{
						this.Width = msg.Width * Utils.DpiUtil.ActialWindowScale;
						this.Height = msg.Height * Utils.DpiUtil.ActialWindowScale;
						// The content grid is sized in unscaled units, subtracting its margins
						// from the requested size.
						this.grdContent.Width = msg.Width - grdContent.Margin.Left - grdContent.Margin.Right;
						this.grdContent.Height = msg.Height - grdContent.Margin.Top - grdContent.Margin.Bottom;
					}
				} else
				{
					// An owner inside a Popup makes the box topmost so it can appear above the
					// popup.
					if (Utils.ControlsTool.FindVisualParent<Popup>(msg.Owner, true) != null)
					{
						Topmost = true;
					}
					Window owner = RG.WPF.Toolkit.Controls.TreeHelper.TryFindParent<Window>(msg.Owner);
					this.Owner = owner;
					double scale = Utils.DpiUtil.DPI / 96d;
					// The owner's centre is taken in screen pixels and divided by DPI/96 to get
					// WPF units; for example at DPI 144 a centre of (1500, 900) becomes (1000,
					// 600), and a box 400 wide gets Left = 800.
					Point ownerPoint = msg.Owner.PointToScreen(new Point(msg.Owner.ActualWidth / 2, msg.Owner.ActualHeight / 2));
					if (double.IsNaN(msg.Width))
					{
						this.Width = 400 * Utils.DpiUtil.ActialWindowScale;
						this.Height = 681 * Utils.DpiUtil.ActialWindowScale;
					}
					else
					{
						this.Width = msg.Width * Utils.DpiUtil.ActialWindowScale;
						this.Height = msg.Height * Utils.DpiUtil.ActialWindowScale;
						this.grdContent.Width = msg.Width - grdContent.Margin.Left - grdContent.Margin.Right;
						this.grdContent.Height = msg.Height - grdContent.Margin.Top - grdContent.Margin.Bottom;
					}
					ownerPoint.X /= scale;
					ownerPoint.Y /= scale;
					WindowStartupLocation = WindowStartupLocation.Manual;
					Top = ownerPoint.Y - this.Height / 2;
					Left = ownerPoint.X - this.Width / 2;
				}
			}
			else
			{
				WindowStartupLocation = WindowStartupLocation.CenterScreen;
				Topmost = true;
				if (!double.IsNaN(msg.Width))
				{
					this.Width = msg.Width * Utils.DpiUtil.ActialWindowScale;
					this.Height = msg.Height * Utils.DpiUtil.ActialWindowScale;
					this.grdContent.Width = msg.Width - grdContent.Margin.Left - grdContent.Margin.Right;
					this.grdContent.Height = msg.Height - grdContent.Margin.Top - grdContent.Margin.Bottom;
				}
			}

			// Top and Left are used only when they differ, so a position with equal values such as
			// (0, 0) counts as no position.
			if (msg.Top != msg.Left) {
				WindowStartupLocation = WindowStartupLocation.Manual;
				Top = msg.Top;
				Left = msg.Left;
			} else {
				// A native owner handle switches to manual placement; the actual centering happens
				// in MyMessageBox_Loaded, once the window handle exists.
				if(msg.OwnerHandle != IntPtr.Zero) {
					WindowStartupLocation = WindowStartupLocation.Manual;
					Topmost = false;
				}
			}

			// Replaces the default close handler so the close button yields None instead of Cancel
			// or No.
			if(msg.IsOverrideCloseButton) {
				btnClose.Click -= Btn_Close;
				btnClose.Click += delegate (object sss, RoutedEventArgs eee) {
					DlgResult = MessageBoxResult.None;
					Close();
				};
			}

			if(!double.IsNaN(msg.SecLineHeight)) {
				lb_msg2.LineHeight = msg.SecLineHeight;
			}

			if(msg.IsShowIcon) {
				stpTitle.Visibility = Visibility.Visible;
			}

			if(msg.IsSetMouseHook) {
				// The hook is created once per window; a click outside the window's screen
				// rectangle sets None, closes the box and then runs MouseHookAction.
				if(mh == null) {
					mh = new MouseHook();
					mh.SetHook();
					mh.MouseClickEvent += delegate (object ss,System.Windows.Forms.MouseEventArgs ee) {
						if(!IsLoaded)
							return;
						// Clicks over any of the buttons are ignored so the button's own handler
						// decides the result.
						if(this.btnClose.IsStylusOver || this.btnClose.IsMouseOver ||
						this.btn_OK.IsStylusOver || this.btn_OK.IsMouseOver ||
						this.btn_Cancle.IsStylusOver || this.btn_Cancle.IsMouseOver||
						this.btn_Exit.IsStylusOver || this.btn_Exit.IsMouseOver) {
							return;
						}
						try {
							Point windowUpperLeft = this.PointToScreen(new Point(0, 0));
							Point windowLowerRight = this.PointToScreen(new Point(this.RenderSize.Width, this.RenderSize.Height));
							if(!Utils.PointUtil.IsPointInArea(new Point(ee.Location.X, ee.Location.Y), windowUpperLeft, windowLowerRight.X - windowUpperLeft.X, windowLowerRight.Y - windowUpperLeft.Y)) {
								DlgResult = MessageBoxResult.None;
								Close();
								msg.MouseHookAction?.Invoke();
							}
						} catch(InvalidOperationException) {

						}
					};
				}
				// Removes the global hook when the window closes so it does not outlive the box.
				Closed += delegate (object ss, EventArgs ee) {
					mh?.UnHook();
				};
			}
		}

		private void SetInfoMsg(MsgInfo msg) {
			lb_msg.Text = msg.FirstMsg;
			if(!String.IsNullOrEmpty(msg.SecMsg)) {
				lb_msg2.Text = msg.SecMsg;
				lb_msg2.Visibility = Visibility.Visible;
			}else {
				lb_msg2.Visibility = Visibility.Collapsed;
			}

			if(!String.IsNullOrEmpty(msg.Caption)) {
				Title = msg.Caption;
			}
			// The integer ContentAlignment value is cast directly to VerticalAlignment, so it must
			// use that enum's numbering.
			dp_conetnt.VerticalAlignment = (VerticalAlignment)msg.ContentAlignment;
		}

		/// <summary>
		/// All buttons are hidden first and the OK button reset to 122 wide; a lone OK button is
		/// widened to 256. Unknown button types fall to the single-OK layout.
		/// </summary>
		private void UpdateButtonStatus(MsgInfo msg) {
			this.btn_OK.Visibility = Visibility.Collapsed;
			this.btn_Exit.Visibility = Visibility.Collapsed;
			this.btn_Cancle.Visibility = Visibility.Collapsed;
			this.btn_OK.Width = 122;
			switch(msg.BtnType) {
				case MessageBoxButton.OK:
				default:
					this.btn_OK.Visibility = Visibility.Visible;
					this.btn_OK.Width = 256;
					break;
				case MessageBoxButton.OKCancel:
					this.btn_OK.Visibility = Visibility.Visible;
					this.btn_Cancle.Visibility = Visibility.Visible;
					break;
				case MessageBoxButton.YesNoCancel:
					btn_OK.Content="重试";
					this.btn_OK.Visibility = Visibility.Visible;
					this.btn_Cancle.Visibility = Visibility.Visible;
					break;
				case MessageBoxButton.YesNo:
					this.btn_OK.Content = "是（Y）";
					this.btn_OK.Visibility = Visibility.Visible;
					this.btn_Cancle.Content = "否（N）";
					this.btn_Cancle.Visibility = Visibility.Visible;
					break;
				case ExitCancelButtons:
					this.btn_Exit.Visibility = Visibility.Visible;
					this.btn_Cancle.Visibility = Visibility.Visible;
					break;
				case ExitOnlyButtons:
					this.btn_Exit.Visibility = Visibility.Visible;
					break;
			}
			if(!string.IsNullOrEmpty(msg.OkContent)) {
				btn_OK.Content = msg.OkContent;
				// OkContent labels both the OK and Exit buttons, since only one of them is visible
				// in any layout.
				btn_Exit.Content = msg.OkContent;
			}
			if(!string.IsNullOrEmpty(msg.CancleContent)) {
				btn_Cancle.Content = msg.CancleContent;
			}

		}

		private void UpdateTxtMaxWidth(MsgInfo msg) {
			// Zero means no limit, leaving the XAML width and alignment in place.
			if(msg.TxtMaxWitth==0)
				return;
			lb_msg.MaxWidth = msg.TxtMaxWitth;
			lb_msg.TextAlignment = msg.TxtTextAlignment;
		}

		/// <summary>
		/// Runs on a background thread, relabelling the OK button each second through the
		/// dispatcher; with Showtime 3 it shows "(3s)", "(2s)", "(1s)" after the label, then closes
		/// the box if it still has a presentation source. It stops without closing once isShow
		/// turns false.
		/// </summary>
		void CountDownCloseWindow() {
			if(_msg.Showtime>0) {
				var okContent = btn_OK.Content.ToString();
				var secondsLeft = _msg.Showtime;
				Utils.BasicUtil.SetThreads(()=> {
					while(secondsLeft>0) {
						if(!isShow) {
							return;
						}
						this.Dispatcher.Invoke(()=> {
							btn_OK.Content = okContent+" ("+secondsLeft.ToString()+"s)";
						});
						secondsLeft--;
						Thread.Sleep(1000);
					}
					this.Dispatcher.Invoke(()=> {
						if (PresentationSource.FromVisual(this) != null)
						{
							this.Close();
						}
					});
				}, "MyMessageBoxCountDownThread");
			}
		}
		#endregion
		#region 窗口事件

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
			// Clearing isShow here stops the countdown thread before the window goes away.
			isShow = false;
			HwndSource hwndsource = PresentationSource.FromVisual(this) as HwndSource;
			if(hwndsource != null) {
				// GetWindow with GW.OWNER returns the owner window, which is brought to the front so
				// focus does not jump to another application.
				IntPtr pHwnd = Utils.NativeMethods.GetWindow(hwndsource.Handle, GW.OWNER);
				if(pHwnd != IntPtr.Zero) {
					Utils.NativeMethods.SetForegroundWindow(pHwnd);
				}
			}
			base.OnClosing(e);
		}

		protected override void OnClosed(EventArgs e) {
			base.OnClosed(e);
			// Stops the keep-on-top timer so it no longer fires against a closed window.
			if(_timer!=null) {
				_timer.Stop();
				_timer = null;
			}
		}

		private void MyMessageBox_Loaded(object sender, RoutedEventArgs e) {
			Utils.LogUtil.Log.Info("MyMessageBox_Loaded");
			isShow = true;
			HwndSource mSource = PresentationSource.FromVisual(this) as HwndSource;
			if(mSource==null)
				return;

			IntPtr mHandle = mSource.Handle;
			// Needs the native handle, so it runs on Loaded rather than in the constructor.
			Utils.WindowUtil.HideOnAltTab(mHandle);
			// With a native owner the window rectangle is measured, converted with ScalSize,
			// centred on the owner's rectangle and the owner set, since WPF's CenterOwner cannot
			// use a raw handle.
			if(_msg.OwnerHandle != IntPtr.Zero) {
				LRect rect;
				Utils.NativeMethods.GetWindowRect(mHandle, out rect);
				LRect ownerRect;
				Utils.NativeMethods.GetWindowRect(_msg.OwnerHandle, out ownerRect);

				double w = rect.Right - rect.Left;
				double h = rect.Bottom - rect.Top;
				w /= Utils.DpiUtil.ScalSize.Width;
				h /= Utils.DpiUtil.ScalSize.Height;

				int width = ownerRect.Right - ownerRect.Left;
				int height = ownerRect.Bottom - ownerRect.Top;

				double x = ownerRect.Left + (width - w) / 2;
				double y = ownerRect.Top + (height - h) / 2;

				Utils.WindowUtil.SetOwnerHandle(mHandle, _msg.OwnerHandle);
				Utils.NativeMethods.SetWindowPos(mHandle, SetWindowPosAfter.TOP, (int)x, (int)y, (int)w, (int)h, SetWindowPosFlags.AsynchronousWindowPosition);
			}

			// The timer runs only for topmost boxes that asked to stay on top.
			if(Topmost && _msg.KeepTopmost) {
				_timer = new DispatcherTimer();
				_timer.Tick += OnTimer_Ticked;
				_timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
				_timer.Start();
			}
			CountDownCloseWindow();
		}

		void OnTimer_Ticked(object sender, EventArgs e) {
			HwndSource mSource = PresentationSource.FromVisual(this) as HwndSource;
			if(mSource != null) {//被弹窗覆盖
				IntPtr mHandle = mSource.Handle;
				// GetWindow with GW.HWNDPREV returns the window just above this one in the z-order; non-zero
				// means the box is covered.
				IntPtr mHwnd = Utils.NativeMethods.GetWindow(mHandle, GW.HWNDPREV);
				if(mHwnd != IntPtr.Zero) {
					System.Text.StringBuilder sb = new System.Text.StringBuilder(256);

					Utils.NativeMethods.GetWindowText(mHwnd, sb, 255);
					Utils.LogUtil.Log.Debug("弹窗被覆盖拉 " + sb);
					// Re-asserts topmost without moving, resizing or activating the box, so focus
					// stays where it was.
					Utils.NativeMethods.SetWindowPos(mHandle, SetWindowPosAfter.TOPMOST, 0, 0, 0, 0, SetWindowPosFlags.NoSize | SetWindowPosFlags.NoMove | SetWindowPosFlags.NoActivate);
					Utils.LogUtil.Log.Debug("已经回来了");
				}

			}
		}
		/// <summary>
		/// Attached in the constructor but does nothing.
		/// </summary>
		private void MateMessageBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
		}
		/// <summary>
		/// Static so the same handler can be detached by CreateMessageBox and CloseMsgBox without a
		/// reference to the lambda.
		/// </summary>
		static void MateMessageBox_Closed(object sender, EventArgs e) {
			MateMessageBox mbox = sender as MateMessageBox;
			if(mbox!=null && mbox._msg != null) {
				mbox.isShow = false;
				mbox._msg.ReturnAction?.Invoke(mbox.DlgResult);
			}
		}

		#endregion
		#region 成员事件
		/// <summary>
		/// Results follow the button type: the OK and Exit layouts give OK, the YesNo and
		/// YesNoCancel layouts give Yes. ButtonOkClickedAction runs after Close, so after
		/// ReturnAction for modeless boxes.
		/// </summary>
		private void Btn_OK(object sender, RoutedEventArgs e) {
			switch(bType) {
				case MessageBoxButton.OK:
				case MessageBoxButton.OKCancel:
				case ExitCancelButtons:
				case ExitOnlyButtons:
					DlgResult = MessageBoxResult.OK;
					break;
				case MessageBoxButton.YesNoCancel:
				case MessageBoxButton.YesNo:
					DlgResult = MessageBoxResult.Yes;
					break;
				default:
					DlgResult = MessageBoxResult.OK;
					break;
			}
			Close();
			_msg?.ButtonOkClickedAction?.Invoke();
		}

		/// <summary>
		/// Mirrors Btn_OK, giving No for the YesNo and YesNoCancel layouts and Cancel otherwise.
		/// </summary>
		private void Btn_Cancle(object sender, RoutedEventArgs e) {
			switch(bType) {
				case MessageBoxButton.OK:
				case MessageBoxButton.OKCancel:
				case ExitCancelButtons:
				case ExitOnlyButtons:
					DlgResult = MessageBoxResult.Cancel;
					break;
				case MessageBoxButton.YesNoCancel:
				case MessageBoxButton.YesNo:
					DlgResult = MessageBoxResult.No;
					break;
				default:
					DlgResult = MessageBoxResult.Cancel;
					break;
			}
			Close();
		}

		/// <summary>
		/// YesNoCancel closes with Cancel; every other layout behaves like the Cancel button,
		/// giving Cancel or No.
		/// </summary>
		public void Btn_Close(object sender, RoutedEventArgs e) {
			if(bType==MessageBoxButton.YesNoCancel) {
				DlgResult = MessageBoxResult.Cancel;
				Close();
				return;
			}
			Btn_Cancle(sender, e);
		}

		#endregion
	}
}
