/*
 * Backs a small login window that shows a QR code or a phone and password form, sharing
 * MainWindow's view model instead of creating its own. Init primes the window by showing and
 * hiding it once, and IsInit stays false during that step so IsVisibleChanged skips its work. Each
 * later show resets the form, shows a two-second loading tip and starts QR scanning when no image
 * exists yet. Loaded registers for login events on the EventBus and Unloaded removes that
 * registration. Register and forgot-password requests hand off to MainWindow through
 * ShowMainWindow.
 */
using log4net;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login.Events;
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Com.Zenvelin.UserControls;
using EventCore;

namespace Com.Zenvelin.Login
{
	/// <summary>
	/// OpenResourceQrCodeWindow.xaml 的交互逻辑
	/// </summary>
	public partial class OpenResourceQrCodeWindow : Window
	{
		private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType);
		private double initBaseWidth;
		private double initBaseHeight;
		private MainViewModel viewModel;

		/// <summary>
		/// The cast result is cached on first read, and later DataContext changes are ignored; if
		/// DataContext is not a MainViewModel, the cast gives null and every read tries again.
		/// </summary>
		private MainViewModel ViewModel
		{
			get
			{
				if (viewModel == null)
				{
					viewModel = (this.DataContext as MainViewModel)!;
				}

				return viewModel;
			}
		}

		private LoginViewModel loginView;
		/// <summary>
		/// Cached from ViewModel on first read, so it needs the DataContext set by SetDataContext.
		/// </summary>
		public LoginViewModel LoginView
		{
			get
			{
				if (loginView == null)
				{
					loginView = ViewModel.LoginViewModel;
				}

				return loginView;
			}
		}

		//报窗口的句柄
		private int handle;

		/// <summary>
		/// Setting this also tries to make the window with this handle the owner; a value of 0
		/// changes only the field.
		/// </summary>
		public int Handle
		{
			get => handle;
			set
			{
				handle = value;
				SetOwner(this, handle);
			}
		}

		private int pHandle;

		/// <summary>
		/// A second window handle, brought to the foreground after Handle when this window
		/// deactivates.
		/// </summary>
		public int Phandle
		{
			get => pHandle;
			set => pHandle = value;
		}

		/// <summary>
		/// False while Init primes the window, so that hidden show does not reset the form or start
		/// QR scanning.
		/// </summary>
		public bool IsInit { get; set; }

		private DateTime codeClickTime = DateTime.Now;

		/// <summary>
		/// SetDataContext must run after InitializeComponent so that a DataContext set in XAML is
		/// kept, and the base size is read before UpdateSize scales it.
		/// </summary>
		public OpenResourceQrCodeWindow()
		{
			InitializeComponent();
			SetDataContext();
			initBaseWidth = Width;
			initBaseHeight = Height;
			Loaded += OpenResourceQrCodeWindow_Loaded;
			Unloaded += OpenResourceQrCodeWindow_Unloaded;
			IsVisibleChanged += OpenResourceQrCodeWindow_IsVisibleChanged;
		}

		/// <summary>
		/// 重新设置窗口大小及比例
		/// </summary>
		public void UpdateSize()
		{
			//获取当前最大的可显示空间
			var maxWindowInScreen = ScreenUtil.GetMaxWindowInScreen(this);
			//计算得到缩放倍数
			float scale = Math.Min(
					(float)Math.Round(maxWindowInScreen.Width / ScreenUtil.BaseSize.Width, 4),
					(float)Math.Round(maxWindowInScreen.Height / ScreenUtil.BaseSize.Height, 4)
				);
			//根据缩放比例计算当前窗口大小
			Width = scale * initBaseWidth;
			// Scale is the smaller of the two ratios, so both sides fit. For example, with
			// 1600x1000 available and a 1920x1080 base, the ratios are 0.8333 and 0.9259, so both
			// sides are multiplied by 0.8333.
			Height = scale * initBaseHeight;
		}

		/// <summary>
		/// 初始化资源客户端码登录窗口
		/// </summary>
		public void Init()
		{
			// With ShowActivated false, Show builds the native window and raises Loaded without
			// taking focus, and Hide follows at once. IsInit is set to true only afterwards, so
			// the visibility change caused here is ignored.
			IsInit = false;
			ShowActivated = false;
			Show();
			Hide();
			ShowActivated = true;
			IsInit = true;
		}

		private void OpenResourceLoginWindow_Deactivated(object sender, EventArgs e)
		{
			// Order matters: Phandle is raised second, so it ends up in front.
			NativeMethods.SetForegroundWindow((IntPtr)Handle);
			NativeMethods.SetForegroundWindow((IntPtr)Phandle);
		}

		private void HideEventHandler(object sender, EventArgs e)
		{
			NativeMethods.SetForegroundWindow((IntPtr)Handle);
		}

		#region UI处理

		private void BtnRegister_Click(object sender, RoutedEventArgs e)
		{
			// ShowMainWindow finishes later on the dispatcher, so CurControl is set before
			// MainWindow appears.
			ShowMainWindow();
			ViewModel.CurControl = (int)SwitchControlType.Register;
		}

		private void OpenResourceQrCodeWindow_Loaded(object sender, RoutedEventArgs e)
		{
			InitEvent();
			WindowUtil.HideOnAltTab(((HwndSource)PresentationSource.FromVisual(this))!.Handle);
			// Loaded runs on the first Show, so this moves the window once, down and right by half
			// its own size.
			Top += ActualHeight / 2;
			Left += ActualWidth / 2;
		}

		private void OpenResourceQrCodeWindow_Unloaded(object sender, RoutedEventArgs e)
		{
			UnInitEvent();
		}

		private void OpenResourceQrCodeWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!IsInit)
			{
				return;
			}

			if (e.NewValue.Equals(true))
			{
				ShowQrCodeWindow();
				//打开的时候需要显示用户加载中
				ShowUserLoadingTip();
				password.Password = "";
				LoginView.IsEnableViewbox = true;

				if (ViewModel.LoginViewModel.QrImage == null)
				{
					// Writing false before true makes the assignment a change from false to true
					// even when ScaningQrCode was already true.
					ViewModel.LoginViewModel.NeedManualRefresh = false;
					ViewModel.LoginViewModel.ScaningQrCode = false;
					ViewModel.LoginViewModel.ScaningQrCode = true;
				}
			}
			else
			{
				// Hiding clears the user's mode choice, so the next show displays the loading tip
				// again.
				ViewModel.IsUserClickChageMode = false;
			}
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			// The Handle window is brought forward before this window hides.
			NativeMethods.SetForegroundWindow((IntPtr)Handle);
			Hide();
		}

		private void BtnForgetPwd_Click(object sender, RoutedEventArgs e)
		{
			ShowMainWindow();
			ViewModel.CurControl = (int)SwitchControlType.ForgetPssword;
			// Carries the phone typed here into the password-reset view.
			ViewModel.PasswordView.Phone = LoginView.Phone;
		}

		#region 二维码登录切换

		private void CbtnImageChecked(object sender, RoutedEventArgs e)
		{
			// Guards against Checked firing while the XAML is still loading; the user flag set
			// here suppresses the loading tip until the window is hidden.
			if (IsLoaded)
			{
				ViewModel.IsUserClickChageMode = true;
				img_icon.Text = cbtnImage.IsChecked == true
					? SR.GetString("icon_qrcode")
					: SR.GetString("icon_login_pc");
			}
		}

		private void ShowUserLoadingTip()
		{
			try
			{
				// The tip is skipped once the user has switched mode by hand.
				if (!ViewModel.IsUserClickChageMode)
				{
					//设定用户加载动图加载中
					ViewModel.LoginViewModel.IsShowUserLoadingTip = true;

					//在用户图标加载过程，如果用户切换不显示加载。2秒后关闭显示用户加载，使得能正常显示用户登录页面
					Task.Run((() =>
					{
						// The sleep runs on a pool thread, and the flag is cleared back on the UI
						// thread through Dispatcher.Invoke.
						Thread.Sleep(TimeSpan.FromSeconds(2));
						this.Dispatcher.Invoke((() => { ViewModel.LoginViewModel.IsShowUserLoadingTip = false; }));
					}));
				}
			}
			catch (Exception e)
			{
				log.Error(e.StackTrace);
			}
		}

		#endregion

		#endregion
		private void InitEvent()
		{
			// Paired with UnInitEvent in Unloaded, so the bus drops its reference to this window.
			EventBus.GetInstance().Register<LoginEventData>(LoginEventHandler);
		}

		private void UnInitEvent()
		{
			EventBus.GetInstance().UnRegister<LoginEventData>(LoginEventHandler);
		}

		/// <summary>
		/// 展示主窗口
		/// </summary>
		private void ShowMainWindow()
		{
			PipeInterfaces.Instances().SendWhiteCloseResource(false, 0, false, 0, 0, 1920, 1080, false);

			// Waits 300 ms after the pipe message, then adjusts windows on the UI thread.
			Task.Delay(300).ContinueWith(t =>
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					foreach (Window window in Application.Current.Windows)
					{
						if (window is not MainWindow)
						{
							continue;
						}

						window.Show();
						window.WindowState = WindowState.Normal;
						window.Opacity = 1;
						// The size follows the screen scale; for example, a ScreenScale of 1.5
						// gives 1308 x 834, centred using App.ScreenWidth and App.ScreenHeight.
						window.Width = 872 * App.ScreenScale;
						window.Height = 556 * App.ScreenScale;
						window.Left = (App.ScreenWidth - window.Width) / 2;
						window.Top = (App.ScreenHeight - window.Height) / 2;
						window.Activate();
					}
				}), null);
			});
		}

		/// <summary>
		/// 设置windows的主要拥有窗口
		/// </summary>
		/// <param name="window">窗口</param>
		/// <param name="handle">句柄</param>
		private void SetOwner(Window window, int handle)
		{
			if (window == null)
			{
				return;
			}

			IntPtr tempHandle = (IntPtr)handle;
			// A zero handle is ignored, so the window keeps its current owner.
			if (tempHandle != IntPtr.Zero)
			{
				WindowUtil.SetOwnerHandle(window, tempHandle);
				// WindowUtil.SetOwnerHandle can leave Owner null, and that case is only logged.
				if (window.Owner == null)
				{
					log.Info($"OpenResourceWindow SetOwner is Failed");
					return;
				}

				log.Info($"OpenResourceWindow SetOwner is Succus and CurOwner Handle is {handle}");
			}
		}

		private void LoginEventHandler(Object sender, IEventData eventData)
		{
			if (eventData is not LoginEventData data)
			{
				return;
			}

			// A login event with a non-empty token takes the form out of typed-input mode.
			if (!data.Token.IsEmpty())
			{
				ViewModel.LoginViewModel.IsInput = false;
			}
		}

		private void SetDataContext()
		{
			// A DataContext already set in XAML takes priority.
			if (DataContext != null)
			{
				return;
			}

			// If several MainWindows exist, the last one found supplies the DataContext.
			foreach (var item in Application.Current.Windows)
			{
				if (item is not MainWindow main)
				{
					continue;
				}

				DataContext = main.DataContext;
			}
		}

		/// <summary>
		/// 展示资源客户端码登录窗口
		/// </summary>
		public void ShowQrCodeWindow()
		{
			// Unchecking the toggle selects the non-QR state of the mode switch.
			cbtnImage.IsChecked = false;
		}

		private void OpenResourceLoginWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Does the same Alt+Tab hiding as OpenResourceQrCodeWindow_Loaded, and also makes the
			// window opaque and re-applies the owner from Handle.
			WindowUtil.HideOnAltTab(((HwndSource)PresentationSource.FromVisual(this))!.Handle);
			this.Opacity = 1;
			LoginView.IsEnableViewbox = true;
			LoginView.IsOpenResourceCodeSelect = true;
			SetOwner(this, Handle);
		}

		private void InitLocation()
		{
			Top += ActualHeight / 2;
			Left += ActualWidth / 2;
		}

		private void BtnLogin_Click(object sender, RoutedEventArgs e)
		{
			LoginView.BeginLogin();
		}

		private void BtnCode_Click(object sender, RoutedEventArgs e)
		{
			LoginView.GetCode();
		}

		private void TxtPhone_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Space)
			{
				// Space is swallowed at key-down. If text is selected, the selection is deleted
				// first, so Space acts like Delete and never inserts a blank.
				if (txtPhone.TryFindChild("PART_EditableTextBox", out TextBox? editableTextBox) &&
				    editableTextBox.SelectedText.Length > 0)
				{
					editableTextBox.SelectedText = string.Empty;
				}

				e.Handled = true;
			}
		}

		private void TxtPhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			LoginView.IsInput = true;
			txtPhone.SelectedIndex = -1;
			// Typing marks manual input, clears the dropdown choice and rejects any character that
			// RegularUtil.IsNumber refuses.
			e.Handled = !RegularUtil.IsNumber(e.Text);
		}

		private void TxtPhone_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Choosing a saved phone from the list leaves input mode and clears the password, so
			// an old password is not reused.
			if (txtPhone.SelectedIndex != -1)
			{
				LoginView.IsInput = false;
				password.Password = "";
			}
		}

		private void TxtLoginPhone_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Space)
			{
				if (txtLoginPhone.TryFindChild("PART_EditableTextBox", out TextBox editableTextBox) &&
				    editableTextBox.SelectedText.Length > 0)
				{
					editableTextBox.SelectedText = string.Empty;
				}

				e.Handled = true;
			}
		}

		private void TxtLoginPhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			LoginView.IsInput = true;
			txtLoginPhone.SelectedIndex = -1;
			e.Handled = !RegularUtil.IsNumber(e.Text);
		}

		private void TxtLoginPhone_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (txtLoginPhone.SelectedIndex != -1)
			{
				LoginView.IsInput = false;
			}
		}

		private void TxtCodeChanged(object sender, TextChangedEventArgs e)
		{
			if (IsLoaded)
			{
				// The IsLoaded guard skips changes made while the XAML initialises.
				LoginView.Code = txtCode.Text;
			}
		}

		private void BtnCodeLogin_Click(object sender, RoutedEventArgs e)
		{
			LoginView.BeginCodeLogin();
		}

		/// <summary>
		/// 密码输入访控
		/// </summary>
		private void PasswordLoaded(object sender, RoutedEventArgs e)
		{
			//密码框创建完成后才会加载明文框，延时刷新
			DispatcherHelper.DoEvents();
			//下面代码访问不可见控件会报错，需要在控件渲染后访问
			var passwordBox = password.Template.FindName("PART_PasswordShower", password) as TextBox;
			//注册明暗文框切换事件
			if (passwordBox != null)
			{
				// The visible-text box is toggled by the template; keyboard focus follows
				// whichever box is showing.
				passwordBox.IsVisibleChanged += (s, te) =>
				{
					PwdFocusTextBox(Equals(te.NewValue, true));
				};
			}
		}

		private void Pwbox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (e.OriginalSource is Button || e.OriginalSource is ToggleButton)
			{
				return;
			}
		}

		private void Password_PasswordChanged(object sender, RoutedEventArgs e)
		{
			LoginView.ErrorMsg = string.Empty;
			LoginView.Password = password.Password;
			// Keeps the attached property in step with the PasswordBox, whose Password cannot be
			// bound directly.
			ControlAttachProperty.SetPasswordText(password, password.Password);
		}

		private void txtLoginPhone_LostFocus(object sender, RoutedEventArgs e)
		{
			// The tip appears on leaving the field only when the view model rejects the phone
			// number, and GotFocus hides it again.
			if (!LoginView.IsPhone)
			{
				phoneTips.Visibility = Visibility.Visible;
			}
		}

		private void txtLoginPhone_GotFocus(object sender, RoutedEventArgs e)
		{
			phoneTips.Visibility = Visibility.Hidden;
		}

		private void PwdFocusTextBox(bool foucusText)
		{
			// BeginInvoke defers the focus change until the current visibility change has been
			// processed; the caret goes to the end of the password text.
			Thread.Sleep(1);
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (foucusText)
				{
					if (password.Template.FindName("PART_PasswordShower", password) is not TextBox
					    passwordBox)
					{
						return;
					}

					passwordBox.Focus();
					passwordBox.SelectionStart = password.Password.Length;
				}
				else
				{
					password.SelectToEnd();
				}
			}), null);
		} 
	}
}
