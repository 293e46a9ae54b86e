/*
 * Drives the login application's main window, its system-tray icon with the popup menu, and the
 * choice of whether the window is shown, hidden or minimized. The constructor builds the tray icon
 * and subscribes to event-bus and system events. Window_Loaded then centers the window,
 * initializes the view model and starts the login check. HasLasLogin tries an automatic login with
 * a stored refresh token; when that is started, AgainLoginEnd later calls MiniMized, and otherwise
 * CheckLogin calls MiniMized directly. LoginEventHandler hides or shows the window as the token
 * appears or is cleared. Closing is cancelled unless the exit button has set isExit.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Com.Zenvelin.Login.Events;
using log4net;
using Microsoft.Win32;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Login.UserControls;
using Com.Zenvelin.Login.Utils;
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.Login.Windows;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.Utils;
using static Com.Zenvelin.Utils.LogUtil;
using Com.Zenvelin.Web.Model;
using EventCore;
using System.Threading.Tasks;
using Zenvelin.LogUpLoad;
using System.Windows.Threading;
using Com.Zenvelin.Login.DataModel;
using System.Threading;
using System.Linq;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

// 警告，修改控件模板修改此文件的XAML时不能删除!!!
namespace Com.Zenvelin.Login
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow
	{
		/// <summary>
		/// Tray icon created by InitNotifyIcon. The field is disposed and reassigned when display
		/// settings change, so anyone holding the earlier instance is left with a disposed icon.
		/// </summary>
		public NotifyIcon NotifyIconSet;
		/// <summary>
		/// Defaults to NormalApp. StartWindow compares incoming start types against this value.
		/// </summary>
		private StartAppType windowType = StartAppType.NormalApp;
		/// <summary>
		/// Non-null only while EditUserClick's modal dialog is open.
		/// </summary>
		UserSetWindow userSet;
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// 退出
		/// </summary>
		private bool isExit;
		/// <summary>
		/// Base window size at scale 1; every sizing step multiplies it by App.ScreenScale. For
		/// example, a scale of 1.5 gives 1308 x 834.
		/// </summary>
		private const double windowWidth = 872;
		private const double windowHeight = 556;

		/// <summary>
		/// 启动类型
		/// </summary>
		public StartAppType WindowType
		{
			get { return windowType; }
			set
			{
				// Logs every assignment, including those made by StartWindow.
				log.Info("MainWindow WindowType:" + value);
				windowType = value;
			}
		}
		
		/// <summary>
		/// Read-once flag: returns the global value and clears it. If GlobalConfig.IsPPTStart is
		/// true, the first read returns true and later reads return false until it is set again.
		/// </summary>
		public bool IsPPTStart
		{
			get
			{
				var isPPTStart = GlobalConfig.IsPPTStart;
				if (GlobalConfig.IsPPTStart)
				{
					GlobalConfig.IsPPTStart = false;
				}
				return isPPTStart;
			}			
		}

		public bool WaitForHide { get; set; }

		public MainWindow()
		{
			// InitializeComponent must run first because InitNotifyIcon sets popupGrid.Width. The
			// icon must also exist before the bus handlers registered by InitEvent can set its
			// visibility.
			InitializeComponent();
			InitNotifyIcon();
			InitEvent();
			// A display change rescales the window and rebuilds the tray icon; see
			// SystemEvents_DisplaySettingsChanged.
			ScreenUtil.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
			IsVisibleChanged += MainWindow_IsVisibleChanged;
			SystemEvents.SessionEnding += SystemEvents_SessionEnding;
			SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
		}

		public void ShowWindow()
		{
			log.Debug("LoginMain StartType: " + WindowType);
			// With WaitForHide set, the window is shown fully transparent, kept off the taskbar
			// and not activated. It is then hidden at once, so Show realizes it without the user
			// seeing it.
			if (WaitForHide)
			{
				Opacity = 0;
			}
			// Both QR code windows are initialized before the first Show.
			viewModel.WhiteBoardQrCodeWindow.Init();
			viewModel.OpenResourceQrCodeWindow.Init();
			if (WindowType == StartAppType.ScreenApp)
			{
				viewModel.DetectWhiteboard();
			}
			// Size is recomputed from the current scale on every call.
			Width = windowWidth * App.ScreenScale;
			Height = windowHeight * App.ScreenScale;
			if (WaitForHide)
			{
				ShowInTaskbar = false;
				ShowActivated = false;
			}
			Show();
			// WaitForHide is one-shot: it is reset here after the hide. An ongoing device login
			// also keeps the window hidden.
			if (WaitForHide || viewModel.LoginViewModel.InDeviceLogining)
			{
				ShowInTaskbar = false;
				log.Debug($"LoginMain Hided, InDeviceLogining:{viewModel.LoginViewModel.InDeviceLogining}");
				Hide();
				Opacity = 1;
                WaitForHide = false;
			}
		}

		public void StartWindow(StartAppType newWindowType)
		{
			// Repeating the current start type does nothing.
			if (WindowType == newWindowType)
			{
				return;
			}

			// Leaving ScreenApp clears auto start and re-raises IsShowQrCode so bindings
			// re-evaluate whether the QR code shows.
			if (WindowType == StartAppType.ScreenApp)
			{
				//切换到抬头，二维码取消主窗口的限制
				GlobalProperty.Instance.IsAutoStart = false;
				GlobalProperty.Instance.RaisePropertyChanged(viewModel, "IsShowQrCode");
			}
			//由暂时状态切换到非暂时状态，则触发切换样式
			if (newWindowType != StartAppType.NormalApp)
			{
				WindowType = newWindowType;//样式切换成功.
				log.Debug("第二个进程进来后，WindowType变更：" + newWindowType);
			}
			//展台
			if (newWindowType == StartAppType.ScreenApp)
			{
				GlobalProperty.Instance.IsAutoStart = true;
				viewModel.DetectWhiteboard();//必须保证当前进程是展台
				Hide();
			}
			else if ((int)newWindowType == -1 && !viewModel.LoginViewModel.InDeviceLogining)
			{
				Show();
				WindowState = WindowState.Normal;
				ShowInTaskbar = true;
				Activate();
			}
		}

		/// <summary>
		/// Shows, restores and centers the window on App.ScreenWidth/Height. For example, on 1920 x
		/// 1080 at scale 1: Left = (1920 - 872) / 2 = 524 and Top = (1080 - 556) / 2 = 262. When
		/// curControl is given, the page switches to it afterwards.
		/// </summary>
		public void ShowCenter(int? curControl = null)
		{
			Show();
			WindowState = WindowState.Normal;
			Opacity = 1d;
			Width = windowWidth * App.ScreenScale;
			Height = windowHeight * App.ScreenScale;
			Left = (App.ScreenWidth - Width) / 2;
			Top = (App.ScreenHeight - Height) / 2;
			Activate();
			if (curControl.HasValue)
			{
				viewModel.CurControl = curControl.Value;
			}
		}

		private void InitLoginState()
		{
			try
			{
				// IsScreen has three states. Null hides the tray icon and skips the login check.
				// True suppresses showing the window and drops the token before the check. False
				// goes straight to the check.
				if (GlobalConfig.IsScreen == null)
				{
					NotifyIconSet.Visible = false;
				}
				else
				{
					if (GlobalConfig.IsScreen == true)
					{
						viewModel.NeedToShowWindow = false;
						viewModel.TokenModel = null;
					}

					// Reading IsPPTStart here consumes the global flag.
					CheckLogin(WindowType, IsPPTStart);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

        private void InitEvent()
        {
            // The same method groups are passed to UnRegister in UnInitEvent, which OnClosed
            // calls.
            EventBus.GetInstance().Register<LoginEventData>(LoginEventHandler);
            EventBus.GetInstance().Register<ShowNotifyIconEventData>(SetNotifyIconHandler);
        }

        private void UnInitEvent()
        {
            EventBus.GetInstance().UnRegister<LoginEventData>(LoginEventHandler);
            EventBus.GetInstance().UnRegister<ShowNotifyIconEventData>(SetNotifyIconHandler);
        }

		/// <summary>
		/// 初始化托盘
		/// </summary>
		private void InitNotifyIcon()
		{
			var trayTitle = "课堂小助";
			// Popup width differs by mode (234 or 186). MainPopup_Opened resizes the popup again
			// each time it opens.
			popupGrid.Width = GlobalConfig.IsScreen == true ? 234 : 186; 
			TaskBarUtil.RefreshNotification();
			// The icon starts hidden. MiniMized, LoginEventHandler, MainWindow_IsVisibleChanged
			// and ShowNotifyIconEventData make it visible. The icon image is taken from the
			// running executable.
			NotifyIconSet = new NotifyIcon
			{
				BalloonTipTitle = trayTitle,
				BalloonTipText = trayTitle,
				Text = trayTitle,
				Visible = false,
				Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath)
			};
            NotifyIconSet.DoubleClick += (sender, e) =>
			{
            };

            // MouseDown is used, so both buttons are handled on press and NotifyIcon_Click tells
            // them apart.
            NotifyIconSet.MouseDown += NotifyIcon_Click;
		}

		private void NotifyIcon_Click(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The scale is re-read because the display may have changed since the last click.
			App.InitScale();

			// Activating the window and flashing a zero-size helper window brings the application
			// to the foreground before any popup opens.
			Activate();
			ActiveThisWindow();
			// Logged in: left button runs StartVelriVan, other buttons open the menu, and user
			// info is refreshed either way.
			if (viewModel.IsLogin)
			{
				if (e.Button == System.Windows.Forms.MouseButtons.Left)
				{
					UtilsTools.StartVelriVan("", true);
				}
				else
				{
					mainPopup.IsOpen = true;
				}
                LoginTask.Instance().RefreshUserInfo();
			}
			else
			{
				// Logged out in screen mode: any button marks the QR code as opened by the user
				// and opens the menu.
				if (GlobalConfig.IsScreen == true)
				{
					viewModel.IsUserOpenQrCode = true;
					if (viewModel.IsShowQrCode)
					{
						// Setting Topmost to true and back to false raises the QR popup above
						// other windows without leaving it permanently topmost.
						qrCodePopup.Topmost = true;
						qrCodePopup.Topmost = false;
						qrCodePopup.UpdateSizeAndLocation();
					}
					mainPopup.IsOpen = true;
				}
				else
				{
					// Logged out outside screen mode: right button opens the menu, other buttons
					// run StartVelriVan.
					if (e.Button == System.Windows.Forms.MouseButtons.Right)
					{
						mainPopup.IsOpen = true;
					}
					else
					{
						UtilsTools.StartVelriVan("", true);
					}
				}
			}
		}

		private void ActiveThisWindow()
		{
			try
			{
				// Borderless, transparent 0 x 0 window that is shown and closed immediately. Any
				// failure is only logged with its stack trace.
				Window v_frmPopActive = new Window
				{
					AllowsTransparency = true,
					WindowStyle = WindowStyle.None,
					Height = 0,
					Width = 0
				};
				v_frmPopActive.Show();
				v_frmPopActive.Close();
			}
			catch (Exception ex)
			{
				log.Error(ex.StackTrace);
			}
		}

		private bool RefleshViewModel()
		{
			// Confirmation is asked only while registration is in progress past its first step.
			// Any answer other than OK returns false, and the caller then keeps the window as it
			// is.
			if (viewModel.IsRegister && !viewModel.RegViewModel.IsFirst)
			{
				var result = MateMessageBox.Show(new MsgInfo
				{
					FirstMsg = SR.GetString("确认退出?"),
					BtnType = (MessageBoxButton)6,
					OkContent = SR.GetString("Exit"),
					BIcon = MessageBoxImage.Asterisk,
					SecMsg = SR.GetString("尚未完成注册，确认退出？")
				});
				if (result != MessageBoxResult.OK)
				{
					return false;
				}
			}

			// Each confirmed close clears the typed password from the view model.
			viewModel.LoginViewModel.Password = "";

			return true;
		}

		/// <summary>
		/// 检查更新
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UpdateVersionClick(object sender, RoutedEventArgs e)
		{
			// The origin is stored before both the local call and the pipe call, and the same
			// origin is passed over the pipe.
			Constants.StartUpdateWindowStartLocation = UpdateWindowStartLocation.MainWindow;
			VersionCheckTask.Instance().ShowNotyWindow(true);
			PipeInterfaces.Instances().ShowUpdateWindow(null,UpdateWindowStartLocation.MainWindow);
			mainPopup.IsOpen = false;
		}

		#region 拖动
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // DragMove is only called while the left button is down, since WPF rejects it
            // otherwise.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
            base.OnMouseLeftButtonDown(e);
            // Moves keyboard focus to foucusBtn so a click on an empty area takes focus away from
            // input fields.
            foucusBtn.Focus();
        }
		/// <summary>
		/// 最小化按钮触发
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CommandBinding_MinimizeExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// 关闭按钮触发
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CommandBinding_CloseExecuted(object sender, ExecutedRoutedEventArgs e)
		{
            // The close button usually hides the window rather than closing it. Only outside
            // screen mode and when logged out does it call Close, and OnClosing still cancels that
            // unless isExit is set.
            GernerMethod.SendDotModel(DotOperaType.MAINCLOSE, viewModel.CurControl);
			if (RefleshViewModel())
			{
				Hide();
				if (GlobalConfig.IsScreen == true)
				{
					// In screen mode the QR code is allowed again once no whiteboard is visible.
					if (!GlobalProperty.Instance.IsWhiteboardsVisible)
					{
						viewModel.CanShowQrCode = true;
					}
				}
				else
				{
					if (!viewModel.IsLogin)
					{
						Close();
						NotifyIconSet.Visible = false;
					}
				}
			}
		}
		#endregion

		#region 其他事件控制
		private void MainGridPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Activates the window on any mouse press inside the main grid, before child controls
			// handle the press.
			Activate();
		}

		private void BtnHelpClick(object sender, RoutedEventArgs e)
		{
            // Records the action, closes the menu, then opens the help URL.
            GernerMethod.SendDotModel(DotOperaType.MAIN_ONLINE_HELP);
			mainPopup.IsOpen = false;
            Com.Zenvelin.Utils.NetWorkUtil.OpenUrlAndSetForeground(Constants.HelpUrl, false);
		}

        /// <summary>
        /// 客服按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCsClick(object sender, RoutedEventArgs e)
        {
            // PopupButtonClick leaves the menu open for btnCs, so the code appears inside it.
            // MainPopup_Closed resets IsShowCsCode.
            csCodePopup.Topmost = true;
            viewModel.IsShowCsCode = true;
        }

		/// <summary>
		/// 关于
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnAboutClick(object sender, RoutedEventArgs e)
		{
            GernerMethod.SendDotModel(DotOperaType.MAIN_ABOUT);
            Constants.AboutWindowStartLocation = Constant.AboutWindowStartLocation.MainWindow;
			// The pipe call passes Constants.StartUpdateWindowStartLocation, i.e. whatever update
			// location was last stored, not the about location set above.
			VersionCheckTask.Instance().ShowAboutWindow(0);
			PipeInterfaces.Instances().ShowUpdateWindow(null, Constants.StartUpdateWindowStartLocation, 0);
			mainPopup.IsOpen = false;
		}

		/// <summary>
		/// 编辑
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void EditUserClick(object sender, RoutedEventArgs e)
		{
			// The dialog is modal. The field is nulled when it returns, so each click builds a new
			// UserSetWindow.
			if (userSet == null)
			{
				userSet = new UserSetWindow();
				userSet.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}
			userSet.ShowDialog();
			userSet = null;
        }

        /// <summary>
        /// 更多设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSetting_Click(object sender, RoutedEventArgs e)
        {
            GernerMethod.SendDotModel(DotOperaType.MAIN_SETTING);
            mainPopup.IsOpen = false;
            // Reuses a window registered under "SetWindow" in GlobalConfig if there is one;
            // otherwise a new SettingsWindow is created. Either way it is restored from minimized
            // and activated.
            var config = GlobalConfig.GetParams("SetWindow") as Window;
            if (config == null)
            {
                config = new SettingsWindow();
            }
            config.WindowState = WindowState.Normal;
			config.Show();
            config.Activate();
        }

        /// <summary>
        /// 退出按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            mainPopup.IsOpen = false;
            log.Info("IsScreen:" + GlobalConfig.IsScreen);
            GernerMethod.SendDotModel(DotOperaType.MAIN_EXIT, "tray");
			// isExit must be set before the windows below are closed, so that OnClosing lets this
			// window close and schedules process exit.
			isExit = true;
            viewModel.IsUserCloseQrCode = true;
            // The tray icon is hidden before shutdown, and the pipe peer is told about the exit
            // before every open window, this one included, is closed.
            NotifyIconSet.Visible = false;
            Hide();
            PipeInterfaces.Instances().SendExitWindowClose();
            foreach (Window item in Application.Current.Windows)
            {
                item.Close();
            }
		}
		#endregion

		#region 注销登录
		private void BtnLogout_Click(object sender, RoutedEventArgs e)
		{
			mainPopup.IsOpen = false;
			log.Info($"注销 IsScreen:{GlobalConfig.IsScreen}");
			// Screen mode logs out but keeps running, with the window allowed to show again. With
			// IsScreen false, logout acts exactly like the exit button. When IsScreen is null,
			// only the menu closes.
			if (GlobalConfig.IsScreen == true)
			{
				viewModel.NeedToShowWindow = true;
                viewModel.Logout();
			}
            if (GlobalConfig.IsScreen == false)
            {
                BtnExit_Click(sender, e);
            }
		}

		#endregion

		/// <summary>
		/// 处理弹出页面的按钮
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PopupButtonClick(object sender, RoutedEventArgs e)
		{
            // Button clicks inside the menu bubble up here and close it, except for the btnCs
            // button.
            var button = e.OriginalSource as FrameworkElement;
            if (button != null && button.Name == "btnCs")
            {
                return;
            }
			mainPopup.IsOpen = false;
		}

		private void UpdateMainPopupLocation()
		{
			DependencyObject popupRootObj;
			// Places the menu just above the tray icon. The icon rectangle is in pixels and is
			// divided by the process DPI factor. For example, Left 1800, Width 24, Top 1040 at
			// factor 1.25 gives HorizontalOffset (1800 - 12) / 1.25 = 1430.4, and VerticalOffset
			// 832 minus the popup's height.
			if (ControlsExtension.TryFindPopupRoot(popupGrid, out popupRootObj))
			{
				FrameworkElement popupRoot = popupRootObj as FrameworkElement;
				System.Drawing.Rectangle rect = NotifyIconHelper.GetIconRect(NotifyIconSet);
				float left = (rect.Left - rect.Width / 2) / ScreenUtil.GetCurProcessDpi();
				float top = rect.Top / ScreenUtil.GetCurProcessDpi();
				mainPopup.HorizontalOffset = left;
				mainPopup.VerticalOffset = top - popupRoot.ActualHeight;
			}
			else
			{
				Com.Zenvelin.Utils.LogUtil.Log.Error("没找到PopupRoot 控件!!!");
			}
		}

		/// <summary>
		/// Also called with null arguments from LoginEventHandler to refresh the menu layout and
		/// storage info.
		/// </summary>
		private void MainPopup_Opened(object sender, EventArgs e)
		{
			Activate();
			// Logged in and in screen mode: fixed width of 234 scaled, automatic height.
			// Otherwise: automatic width, with height 202 in screen mode or 172 outside it.
			if (viewModel.IsLogin && GlobalConfig.IsScreen == true)
			{
				popupGrid.Width = 234;
				popupGrid.Height = Double.NaN;
				mainPopup.Height = Double.NaN;
				mainPopup.Width = 234 * App.ScreenScale;
				btnVersion.Margin = new Thickness(10, 0, 12, 0);
			}
			else
			{
				popupGrid.Width = Double.NaN;
				popupGrid.Height = GlobalConfig.IsScreen == true ? 202 : 172;
				mainPopup.Width = Double.NaN;
				mainPopup.Height = GlobalConfig.IsScreen == true ? 202 : 172;
				btnVersion.Margin = new Thickness(10, 0, 12, 0);
			}

			if (GlobalConfig.IsScreen == false)
			{
				btnLogout.Content = "退出";
			}

			// Repositioning is delayed 100 ms and then marshalled to the UI thread, so the popup
			// has been laid out and popupRoot.ActualHeight is usable.
			Task.Run(() =>
			{
				Thread.Sleep(100);
				Dispatcher.Invoke(UpdateMainPopupLocation);
			});
            
			if (viewModel.IsLogin && !viewModel.Global.CurUser.IsEmpty())
			{
				log.Debug("登录后获取云空间大小");
				// The continuation runs off the UI thread.
				Com.Zenvelin.Login.WebInteraction.WebInterfaces.Main.GetStorageInfo().ContinueWith(task =>
				{
					// Installs the UI dispatcher as that thread's context, so Post queues the
					// update onto the UI thread.
					SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
					SynchronizationContext.Current.Post((object pl) =>
					{
						try
						{
							// task.Result rethrows a failed request. The catch below logs it, and
							// the user record stays unchanged.
							var result = task.Result;
							if (result.Success)
							{
								var viewMode = viewModel.Global.CurUser;
								viewMode.StorageInfo = result.Content;
								// CurUser is assigned back so its setter runs, and the updated
								// record is then sent over the pipe.
								viewModel.Global.CurUser = viewMode;
								PipeInterfaces.Instances().SendUserInfo(viewModel.Global.CurUser.StrMsg());
							}
						}
						catch (Exception ex)
						{
							log.Error("SetCouldSizeEnd" + ex.Message);
						}
					},
					null);

				});
			}
		}
		
		private void MainPopup_Closed(object sender, EventArgs e)
        {
            viewModel.IsShowCsCode = false;
        }

        private void SetNotifyIconHandler(object sender, IEventData eventData)
        {
            // Events of other types are ignored.
            var data = eventData as ShowNotifyIconEventData;
            if (data == null)
            {
                return;
            }

            NotifyIconSet.Visible = data.IsVisible;
        }

        /// <summary>
        /// 登入后初始化页面
        /// </summary>
        public void CheckLogin(StartAppType windowType = StartAppType.HiddenWindow, bool isPPTstart = false)
		{
			// When an automatic login was started, MiniMized runs later from AgainLoginEnd. When
			// none was started, or HasLasLogin throws, MiniMized runs here.
			try
			{
				if (HasLasLogin(windowType, isPPTstart))
				{
					return;
				}
			}
			catch
			{
			}

			MiniMized();
		}

		private bool HasLasLogin(StartAppType windowType = StartAppType.HiddenWindow, bool isPPTstart = false)
		{
			// Returns true only if a token refresh task was started. With no stored users, or a
			// first entry that is not a UserInfo, it returns false.
			var befores = LoginTask.Instance().GetOldUserInfo();
			if (befores.Count < 1)
			{
				return false;
			}

			befores.Sort();
			if (befores.First() is UserInfo last)
			{
				// The phone field is pre-filled even when no token is stored.
				viewModel.LoginViewModel.Phone = last.Phone;
				if (!string.IsNullOrWhiteSpace(last.Token))
				{
					// The refresh token is kept in the global TokenModel before the refresh
					// starts.
					GlobalProperty.Instance.TokenModel = new AccessToken { RefreshToken = last.Token };
					Task<AccessToken> task = LoginTask.Instance().AsyncRefleshToken(last.Token, (int)windowType, isPPTstart);
					// The token is blanked in the stored record after it has been passed to
					// AsyncRefleshToken, which keeps its own string. The blanked record is then
					// handed to UpdateUserinfo via BasicUtil.SetThreads.
					last.Token = "";
					BasicUtil.SetThreads(LoginTask.Instance().UpdateUserinfo, last);
					if (task != null)
					{
						task.ContinueWith(AgainLoginEnd);
						return true;
					}
					log.Error($"自动登录获取token失败，失败原因：{viewModel.ErrorMsg}");
				}
			}

			return false;
		}

		/// <summary>
		/// Continuation of the token refresh, reached through ContinueWith.
		/// </summary>
		private void AgainLoginEnd(Task<AccessToken> task)
		{
			if (!task.IsCompleted)
			{
				return;
			}

			// A null token means the automatic login failed. The token is cleared and IsLogin is
			// re-raised so bindings show the logged-out state.
			if (task.Result != null)
			{
				log.Info("自动登录获取token成功");
			}
			else
			{
				viewModel.TokenModel.Token = null;
				viewModel.RaisePropertyChanged(viewModel, "IsLogin");
			}
			MiniMized();
		}
		private void MiniMized()
		{
			log.Debug("MiniMized");

            // Can be called from non-UI threads. When the application is already gone it returns;
            // otherwise it re-enters itself on the UI thread.
            if (Application.Current == null)
			{
				return;
			}
			if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
			{
				Dispatcher.Invoke(MiniMized);
				return;
			}

			// Outside screen mode, LOGIN is also remembered in RegisterMemory before becoming the
			// current page.
			if (GlobalConfig.IsScreen == true)
			{
				viewModel.CurControl = (int)Constants.PageControlType.LOGIN;
			}
			else
			{
				viewModel.RegisterMemory = (int)Constants.PageControlType.LOGIN;
				viewModel.CurControl = viewModel.RegisterMemory;
			}

			// A logged-in user gets the LOGOUT page and a minimized window.
			if (viewModel.IsLogin)
			{
				viewModel.CurControl = (int)Constants.PageControlType.LOGOUT;
				WindowState = WindowState.Minimized;
			}

			// Screen mode always hides the window and shows the tray icon. Otherwise the icon is
			// shown only when CanShowQrCode is true.
			if (GlobalConfig.IsScreen == true)
			{
				log.Debug("MiniMized：隐藏主窗口");
				Hide();
                NotifyIconSet.Visible = true;
				viewModel.DetectWhiteboard();
			}
            else
            {
				if (viewModel.CanShowQrCode)
                {
					log.Debug("MiniMized：托盘图标显示");
                    NotifyIconSet.Visible = true;
                }
            }
		}
		
		private void MainWindow_StateChanged(object sender, EventArgs e)
		{
			// Restoring to normal while hidden shows the window again. Subscribed in
			// Window_Loaded, so earlier state changes are not handled here.
			if (WindowState == WindowState.Normal && Visibility != Visibility.Visible)
			{
				Show();
			}
			// The window leaves the taskbar only when it is minimized and logged in; every other
			// combination keeps it there. Topmost is cleared on each change.
			ShowInTaskbar = (!(WindowState == WindowState.Minimized) || !(viewModel.IsLogin));
			Topmost = false;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				log.Info($"ScreenUtil.MaxWindowInWorkArea:{ScreenUtil.MaxWindowInWorkArea}");
				// Centers the window in the work area.
				Top = (ScreenUtil.MaxWindowInWorkArea.Height - Height) / 2;
				Left = (ScreenUtil.MaxWindowInWorkArea.Width - Width) / 2;
				StateChanged += MainWindow_StateChanged;
				// viewModel.Init must run before InitLoginState, because the login check reads and
				// writes view-model state.
				viewModel.Init(this);

				// ScreenApp and NormalApp starts begin minimized and off the taskbar.
				if (WindowType == StartAppType.ScreenApp || WindowType == StartAppType.NormalApp)
				{
					WindowState = WindowState.Minimized;
					ShowInTaskbar = false;
				}


				InitLoginState();
			}
			catch (Exception ex)
			{
				// Any failure during loading is logged and not rethrown.
				log.Error("Window_Loaded", ex);
			}
		}

		private void LoginEventHandler(object sender, IEventData eventData)
		{
			var data = eventData as LoginEventData;
			if (data == null)
			{
				return;
			}			

			GlobalProperty.Instance.RaisePropertyChanged(GlobalProperty.Instance, "IsShowMainPopupUser");

			// An empty token means there is no logged-in user. Otherwise the branch below handles
			// a successful login.
			if (data.Token.IsEmpty())
			{
				log.Debug($"NeedToShowWindow:{viewModel.NeedToShowWindow} IsShowQrCode:{viewModel.IsShowQrCode} IsShowWhiteBoardLoginWindow:{viewModel.IsShowWhiteBoardLoginWindow} Visible: {Visibility} Opacity: {Opacity} InLogining:{viewModel.LoginViewModel.InDeviceLogining}");
				IntPtr atmTopHand = IntPtr.Zero;
				// In screen mode, looks for a top-level window with the given title. It counts as
				// visible only if it is visible and not minimized.
				if (Equals(GlobalConfig.IsScreen, true))
				{
					atmTopHand = NativeMethods.FindWindow(null, "展台");
				}

				bool atmVisible = false;
				if (atmTopHand != IntPtr.Zero)
				{
					LRect rect;
					NativeMethods.GetWindowRect(atmTopHand, out rect);
					var isVisible = NativeMethods.IsWindowVisible((int)atmTopHand);
					bool isIconic = NativeMethods.IsIconic(atmTopHand);
					log.Debug($"Altimeter Visable:{isVisible}" + $",Altimeter Miniszied: {isIconic}");
					if (isVisible && !isIconic)
					{
						atmVisible = true;
					}
				}

				// NeedToShowWindow is one-shot. When InitLoginState or other code has set it
				// false, the next empty-token event only resets it to true and shows nothing.
				if (!viewModel.NeedToShowWindow)
				{
					viewModel.NeedToShowWindow = true;
				}
				else if (!viewModel.IsShowWhiteBoardLoginWindow && !viewModel.IsShowResourceLoginWindow && (Visibility != Visibility.Visible || Opacity != 1))
				{
					if (atmVisible)
					{
						log.Debug("存在展台，不显示登录窗口");
					}
					else if (Constants.IsScreenLogoutMode)
					{
						viewModel.RaiseIsShowQrCodeProperty();
					}
					else if (!viewModel.LoginViewModel.InDeviceLogining)
					{
						// Restores full opacity and size, centers the window in the work area, and
						// disables the QR code while the window is showing.
						Application.Current.Dispatcher.Invoke(() =>
						{
							Opacity = 1;
							Width = windowWidth * App.ScreenScale;
							Height = windowHeight * App.ScreenScale;
							Left = (ScreenUtil.MaxWindowInWorkArea.Width - Width) / 2;
							Top = (ScreenUtil.MaxWindowInWorkArea.Height - Height) / 2;
							Show();
							WindowState = WindowState.Normal;
							viewModel.CanShowQrCode = false;
						});
					}
				}
			}
			else
			{
				// On login the window goes to the tray.
				NotifyIconSet.Visible = true;
                Hide();
				ShowInTaskbar = false;
                // A stored password scoring below 2 triggers the warning once; clearing it stops
                // the warning from repeating.
                if (!string.IsNullOrEmpty(LoginTask.Instance().LoginUser.Pwd) && UtilsTools.PasswordStrength(LoginTask.Instance().LoginUser.Pwd) < 2)
				{
					TipWindow.Show(SR.GetString("Login.WeekPwd"));
					LoginTask.Instance().LoginUser.Pwd = "";
                }
				// Both network message processors are cleared after each successful login.
				Zenvelin.AppInteraction.Interaction.Net.NetMsgProcesser.InstanceFile.ClearAllData();
				Zenvelin.AppInteraction.Interaction.Net.NetMsgProcesser.InstanceControl.ClearAllData();
			}

			// Refreshes the menu layout and storage info for the new login state.
			MainPopup_Opened(null, null);
		}

        protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// Unregisters the bus handlers, releases the view model and disposes the tray icon.
			UnInitEvent();
			viewModel.UnInit();
			NotifyIconSet?.Dispose();
			log.Info("MainWindow OnClosed");
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Every close is cancelled except after the exit button. In that case the close
			// proceeds and Environment.Exit(4) is scheduled through BasicUtil.SetTimers with 3000.
			e.Cancel = true;
			if (isExit)
			{
				e.Cancel = false;
				BasicUtil.SetTimers(() => { Environment.Exit(4); }, 3000);	
			}
		}

		private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
		{
			// Recomputes scale and size and repositions the QR popup.
			App.InitScale();
			Width = windowWidth * App.ScreenScale;
			Height = windowHeight * App.ScreenScale;
			qrCodePopup.UpdateSizeAndLocation();
			// The old icon is disposed and a new hidden one is built, so the earlier visibility is
			// restored on it.
			bool visible = NotifyIconSet.Visible;
			NotifyIconSet.Dispose();
			InitNotifyIcon();
			NotifyIconSet.Visible = visible;
		}

		private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
		{
			switch (e.Reason)
			{
				case SessionEndReasons.Logoff:
					log.Info("用户正在注销。操作系统继续运行，但启动此应用程式的用户正在注销。");
					break;
				case SessionEndReasons.SystemShutdown:
					log.Info("操作系统正在关闭。");
					break;
				default:
					log.Info("其他状态：" + e.Reason);
					break;
			}

			// After logging the reason, backs up the system log and then blocks the handler for
			// 2000 ms.
			LogUpLoadTask.Main.BackSystemLog();
			Thread.Sleep(2000);
		}

		private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
		{
			log.Info("操作系统唤醒了：" + e.Mode);
			// Only Resume triggers a user info query; other power modes are only logged.
			if (e.Mode == PowerModes.Resume)
			{
				MOCServiceTask.Instance().QueryUserInfoByMOCService();
			}
		}

		private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			log.Debug("MainWindow_IsVisibleChanged " + e.NewValue?.ToString());
			// Becoming visible always shows the tray icon.
			if (Equals(e.NewValue, true))
			{
				NotifyIconSet.Visible = true;

				// On the LOGOUT page a logged-in user keeps the window hidden, while a logged-out
				// user is moved to the LOGIN page.
				if (viewModel.CurControl == (int)Constants.PageControlType.LOGOUT)
				{
					if (viewModel.IsLogin)
					{
						Hide();
					}
					else
					{
						viewModel.CurControl = (int)Constants.PageControlType.LOGIN;
					}
				}

				viewModel.LoginViewModel.IsEnableViewbox = true;
			}
		}

		private void BtnFeedback_Click(object sender, RoutedEventArgs e)
		{
            GernerMethod.SendDotModel(DotOperaType.EXIT_POPUP);
			// Records the action, then starts an upload of the system operation log with argument
			// 1.
			LogUpLoadTask.Main.StartUploadLog((int)LogType.SYSTEM_OPERATE_LOG, 1);
		}
    }
}
