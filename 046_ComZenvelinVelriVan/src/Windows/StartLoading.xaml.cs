using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login;
using Com.Zenvelin.Mate.Windows;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.VelriVan.EventCenter;
using Com.Zenvelin.VelriVan.MessageCenter;
using Com.Zenvelin.VelriVan.TaskCenter;
using Com.Zenvelin.Utils;
using EventCore;
using log4net;
using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;

namespace Com.Zenvelin.VelriVan.Windows
{
	public class StartLoading : Window, IUIContent, IDisposable, INotifyPropertyChanged, IComponentConnector
	{
		public Queue<string[]> StartUpArgs = new Queue<string[]>();

		public bool IsInitEnd;

		private ShowWindows mate = null;

		private MainWindow mainWindow = null;

		private bool isInit;

		private ILog log;

		private string loadingText;

		private object lockObj = new object();

		private Com.Zenvelin.Constant.StartAppType windowType = Com.Zenvelin.Constant.StartAppType.Main;

		private DateTime time = DateTime.Now;

		private ResourceWindow winOpen = null;

		private System.Timers.Timer timer;

		private System.Timers.Timer unRegisterTimer;

		internal Border tipMsg;

		internal TextBlock txtLoadingText;

		internal TextBlock txtInfo;

		private bool _contentLoaded;

		public ShowWindows Mate
		{
			get
			{
				if (mate == null)
				{
					mate = (GlobalConfig.GetParams("MateWindow", null) as ShowWindows);
				}
				return mate;
			}
			private set
			{
				mate = value;
			}
		}

		public MainWindow MainWindow
		{
			get
			{
				if (mainWindow == null)
				{
					mainWindow = null;
					mainWindow = new MainWindow();
					mainWindow.Closed += Window_Closed;
					mainWindow.Owner = this;
					Com.Zenvelin.VelriVan.DataCenter.GlobalProperty.Instance.MainWindow = mainWindow;
				}
				return mainWindow;
			}
			private set
			{
				mainWindow = value;
				Com.Zenvelin.VelriVan.DataCenter.GlobalProperty.Instance.MainWindow = mainWindow;
			}
		}

		public bool IsInit => isInit;

		public Com.Zenvelin.Constant.StartAppType WindowType
		{
			get
			{
				return windowType;
			}
			set
			{
				windowType = value;
				GlobalConfig.SetParams("Args", windowType);
			}
		}

		public string LoadingText
		{
			get
			{
				return loadingText;
			}
			set
			{
				loadingText = value;
				if (this.PropertyChanged != null)
				{
					this.PropertyChanged(this, new PropertyChangedEventArgs("LoadingText"));
				}
			}
		}

		public string Copyright => $"Copyright ©️ 2011-{DateTime.Now.Year} All Right Reserved.";

		public event PropertyChangedEventHandler PropertyChanged;

		public StartLoading()
		{
			try
			{
				InitializeComponent();
				Loaded += UiControl_Loaded;
				log = LogManager.GetLogger(GetType().Name);
				LoginAppTask.GetLoginTaskInt().Init();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public bool StartWindow(Com.Zenvelin.Constant.StartAppType type)
		{
			bool result = true;
			if (!base.CheckAccess())
			{
				Dispatcher.Invoke((Action)delegate
				{
					StartWindow(type);
				});
				return result;
			}
			WindowType = type;
			if (base.IsLoaded)
			{
				try
				{
					log.Info($"StartLoading GetStartType {type}");
					switch (type)
					{
					case Com.Zenvelin.Constant.StartAppType.Main:
					case Com.Zenvelin.Constant.StartAppType.Second:
						StartMainWindow();
						break;
					case Com.Zenvelin.Constant.StartAppType.Mate:
					case Com.Zenvelin.Constant.StartAppType.PPTMate:
					case Com.Zenvelin.Constant.StartAppType.FullScreen:
						StartMateWindow();
						break;
					case Com.Zenvelin.Constant.StartAppType.Resource:
					case Com.Zenvelin.Constant.StartAppType.OpenResource:
						StartOneByMainWindow();
						break;
					case Com.Zenvelin.Constant.StartAppType.PPTStartUp:
						log.Debug($"PPT启动主程序");
						break;
					case Com.Zenvelin.Constant.StartAppType.OpenDocumentPlay:
						OpenDocument();
						break;
					default:
						result = false;
						Show();
						break;
					}
					SizeHide();
				}
				catch (Exception ex)
				{
					log.Error("StartWindow", ex);
				}
			}
			else
			{
				Show();
			}
			return result;
		}

		public void Init()
		{
			if (!isInit)
			{
				isInit = true;
				InitModeules();
				InitEvent();
				StartTask();
				PipeInterfaces.Instances().SendModulesIsLoad(isLoad: true);
				IsInitEnd = true;
			}
		}

		public void UnInit()
		{
			if (isInit)
			{
				isInit = false;
				UnInitEvent();
				ToolModules.UnInstances();
				TaskManager.UnInstances();
				IsInitEnd = false;
			}
			else
			{
				WaitingBox.CloseMsg(false);
			}
		}

		public void UiControl_Loaded(object sender, RoutedEventArgs e)
		{
			DataContext = this;
			int pointCount = 0;
			timer = BasicUtil.SetTimers(delegate
			{
				pointCount = (pointCount + 1) % 8;
				LoadingText = "".PadLeft(pointCount, '·');
			}, 1000L);
			HwndSource hwndSource = PresentationSource.FromVisual(this) as HwndSource;
			hwndSource.AddHook(WndProc);
			WindowUtil.HideOnAltTab(hwndSource.Handle);
			BasicUtil.SetThreads(LoadingThread);
			time = DateTime.Now;
			ScreenUtil.UpdateWindowSize(this);
		}

		private void LoadingThread()
		{
			Init();
			StartWindow(WindowType);
			GlobalConfig.SetParams("StartLoading", this);
		}

		public void UiControl_Unloaded(object sender, RoutedEventArgs e)
		{
			log.Debug("StartLoading:UiControl_Unloaded");
			UnInit();
		}

		public void Dispose()
		{
			UnInit();
		}

		private bool IsMateInVisable(IntPtr mateHandle)
		{
			bool result = false;
			if (BasicUtil.CheckWindowExists(mateHandle) != true)
			{
				log.Debug("白板窗口不存在...");
				return false;
			}
			NativeMethods.GetWindowRect(mateHandle, out var lpRect);
			if (lpRect.Right > 0)
			{
				result = true;
			}
			return result;
		}

		private void StartMateWindow()
		{
			PipeInterfaces.Instances().SendNotifyIconVisible(isVisible: true);
			if (!Com.Zenvelin.VelriVan.DataCenter.GlobalProperty.Instance.UserInfo.IsEmpty())
			{
				log.Info("token不为空，应该是登录之后打开过白板又双击了桌面快捷方式");
				if (Mate != null && Mate.IsVisible)
				{
					log.Debug("显示白板流程 1");
					ActivateMateWindow();
					return;
				}
				if (mainWindow != null)
				{
					log.Info("登陆后有主窗体，但是没开过白板，又通过快捷方式进入白板，隐藏主窗体");
					mainWindow.Visibility = Visibility.Hidden;
				}
			}
			if (Mate != null && Mate.WindowState == WindowState.Minimized)
			{
				log.Debug("显示白板流程 2");
			}
			ActivateMateWindow();
			log.Info("打开白板");
		}

		private void ActivateMateWindow()
		{
			if (Mate == null || !Mate.IsActive)
			{
				Activate();
			}
			ToolModules.Instances().MateModule.ShowMateWindow();
			if (Mate == null)
			{
				log.Error("ActivateMateWindow Mate is Null ");
				return;
			}
			Mate.WindowState = WindowState.Maximized;
			Mate.Activate();
		}

		private void LoginEventHandler(object sender, IEventData eventData)
		{
			LoginEventData loginEventData = eventData as LoginEventData;
			if (loginEventData != null && !loginEventData.UserInfo.IsEmpty())
			{
				StartWindow(Com.Zenvelin.Constant.StartAppType.Main);
				EventBus.GetInstance().UnRegister<LoginEventData>(LoginEventHandler);
			}
		}

		private void StartMainWindow()
		{
			PipeInterfaces.Instances().SendNotifyIconVisible(isVisible: true);
			if (Com.Zenvelin.VelriVan.DataCenter.GlobalProperty.Instance.UserInfo.IsEmpty())
			{
				log.Info($"GlobalProperty.Instance.UserInfo.IsEmpty 应该要打开登陆窗体");
				EventBus.GetInstance().Register<LoginEventData>(LoginEventHandler);
				LoginAppTask.GetLoginTaskInt().GetLoginInfo();
				PipeInterfaces.Instances().SendIsPPTOpenLoginWindow(isPPT: false);
				if (unRegisterTimer == null)
				{
					unRegisterTimer = BasicUtil.SetTimers(delegate
					{
						EventBus.GetInstance().UnRegister<LoginEventData>(LoginEventHandler);
					}, 5000L, autoReset: false);
				}
				unRegisterTimer.Stop();
				unRegisterTimer.Start();
			}
			else if (Mate != null && Mate.ActualHeight > 0.0 && Mate.IsLoaded && Mate.Visibility == Visibility.Visible)
			{
				if (Mate.WindowState == WindowState.Minimized)
				{
					Mate.WindowState = WindowState.Normal;
				}
				ToolModules.Instances().MateModule.ShowMateWindow();
				Activate();
				Mate.Activate();
				log.Info($"找到Mate窗体了 激活Mate窗体");
			}
			else
			{
				if (MainWindow.WindowState == WindowState.Minimized)
				{
					MainWindow.WindowState = WindowState.Normal;
				}
				MainWindow.Show();
				MainWindow.Activate();
				log.Info($"打开MainWindow了 {MainWindow.IsLoaded} {MainWindow.WindowState} {MainWindow.Top},{MainWindow.Left} {MainWindow.IsVisible} {MainWindow.Opacity}");
			}
		}

		private void StartOneByMainWindow()
		{
			if (mate == null || !mate.IsVisible)
			{
				StartMainWindow();
			}
		}

		private void SizeHide()
		{
			if (timer != null)
			{
				timer.Stop();
				timer = null;
			}
			TimeSpan timeSpan = DateTime.Now - time;
			if (timeSpan.TotalMilliseconds < 3000.0)
			{
				Task.Delay(TimeSpan.FromMilliseconds(3000.0 - timeSpan.TotalMilliseconds)).ContinueWith(delegate
				{
					SizeHide();
				});
			}
			else if (!base.CheckAccess())
			{
				Dispatcher.Invoke(SizeHide);
			}
			else
			{
				base.Width = 1.0;
				base.Height = 1.0;
				base.Top = 30000.0;
				Hide();
			}
		}

		private void OpenDocument()
		{
			if (StartUpArgs == null || StartUpArgs.Count <= 0)
			{
				LogUtil.Log.Debug("桌面启动文档，无参数列表");
				return;
			}
			while (true)
			{
				if (StartUpArgs.Count > 0)
				{
					string[] args = StartUpArgs.Dequeue();
					if (args.Length != 0)
					{
						string arg = string.Join(", ", args);
						if (args.Length >= 2)
						{
							Com.Zenvelin.Constant.StartAppType startType;
							if (Enum.TryParse(args[0], out startType) && startType == Com.Zenvelin.Constant.StartAppType.OpenDocumentPlay)
							{
								string filePath = args[1];
								if (File.Exists(filePath))
								{
									LogUtil.Log.Debug("桌面启动文档，进行放映：" + filePath);
									EventBus.GetInstance().AsycTriggerId(new EventCore.EventData<string>(305L, filePath));
								}
								else
								{
									LogUtil.Log.Debug("桌面启动文档，路径不正确：" + filePath);
								}
							}
						}
						else
						{
							LogUtil.Log.Debug("桌面启动文档，参数传值错误: " + arg);
						}
						continue;
					}
					LogUtil.Log.Debug("桌面启动文档，无参数");
					continue;
				}
				break;
			}
		}

		private void StartTask()
		{
			PipeMsgTask pipeMsgTask = new PipeMsgTask();
			TaskManager.Instances().AddTask(pipeMsgTask);
			pipeMsgTask.Init();
			ModuleMsgTask.Instances().Init();
			TaskManager.Instances().AddTask(ModuleMsgTask.Instances());
		}

		private void InitModeules()
		{
			Environment.CurrentDirectory = Constants.LocalFolder;
			Com.Zenvelin.VelriVan.ToolModules.Instances();
		}

		private void InitEvent()
		{
			EventBus.GetInstance().Register(Com.Zenvelin.MsgCore.ModuleMsgType.MateClose, MateCloseHandler);
			EventBus.GetInstance().Register(27L, MainWindowHandler);
			EventBus.GetInstance().Register(Com.Zenvelin.MsgCore.ModuleMsgType.SetToken, SetTokenHandler);
			EventBus.GetInstance().Register(Com.Zenvelin.MsgCore.ModuleMsgType.OpenResource, SetOpenResourceHandler);
		}

		private void UnInitEvent()
		{
			EventBus.GetInstance().UnRegister(Com.Zenvelin.MsgCore.ModuleMsgType.MateClose, MateCloseHandler);
			EventBus.GetInstance().UnRegister(27L, MainWindowHandler);
			EventBus.GetInstance().UnRegister(Com.Zenvelin.MsgCore.ModuleMsgType.SetToken, SetTokenHandler);
			EventBus.GetInstance().UnRegister(Com.Zenvelin.MsgCore.ModuleMsgType.OpenResource, SetOpenResourceHandler);
		}

		private void MateCloseHandler(object sender, IEventData eventData)
		{
			Com.Zenvelin.MsgCore.ModuleEventData moduleEventData = eventData as Com.Zenvelin.MsgCore.ModuleEventData;
			if (moduleEventData != null && !string.IsNullOrEmpty(moduleEventData.EventParams) && moduleEventData.EventParams == "close")
			{
				Com.Zenvelin.VelriVan.DataCenter.GlobalProperty.Instance.LastSelectModule = string.Empty;
				if (GlobalConfig.GetParams("ToolModules", null) is ToolModules toolModules)
				{
					{
						foreach (Com.Zenvelin.Plugin.IContentModule contentModule in toolModules.ContentModules)
						{
							if (contentModule.DisplayName.Equals("我的资源"))
							{
								contentModule.IsSelect = false;
								log.Debug("我的资源 清空选择...");
							}
							if (contentModule.DisplayName.Equals("资源库"))
							{
								contentModule.IsSelect = false;
								log.Debug("资源库 清空选择...");
							}
						}
						return;
					}
				}
			}
		}

		private void MainWindowHandler(object sender, IEventData eventData)
		{
			if (GlobalConfig.IsScreen == false)
			{
				StartMainWindow();
			}
		}

		private void InitLog()
		{
			string configFile = Constants.LocalFolder + "\\config\\log4net.config";
			Environment.CurrentDirectory = Constants.LocalFolder;
			LogUtil.UpdateLogFolder(configFile, Constants.BaseFolder, "VelriVan", depthStack: true, delLog: true);
			LogUtil.Log.Info("---------------Application_Startup:[V " + Constants.ProductVersion + "]----------------");
			LogUtil.Log.Debug("------------- Application_Startup:[V " + Constants.ProductVersion + "]----------------");
			LogUtil.Log.Error("----------------Application_Startup:[V " + Constants.ProductVersion + "]----------------");
		}

		public void InitEnvironment()
		{
			NativeMethods.SetAlignment(enable: false);
			ScreenUtil.BaseSize = new System.Drawing.Size(1920, 1080);
			AppContext.TryGetSwitch("Switch.System.Windows.DoNotScaleForDpiChanges", out bool doNotScaleForDpiChanges);
			ScreenUtil.DoNotScaleForDpiChanges = doNotScaleForDpiChanges;
			JsonSerializerSettings setting = new JsonSerializerSettings();
			JsonConvert.DefaultSettings = (() => {
				setting.DateFormatHandling = DateFormatHandling.MicrosoftDateFormat;
				setting.DateFormatString = "yyyy-MM-dd HH:mm:ss";
				setting.NullValueHandling = NullValueHandling.Ignore;
				setting.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
				return setting;
			});
			InitLog();
			Directory.SetCurrentDirectory(Constants.LocalFolder);
		}

		private void SetTokenHandler(object sender, IEventData eventData)
		{
			if (winOpen != null && winOpen.SelectIndex != -1)
			{
				lock (winOpen)
				{
					winOpen.mudulesView.SelectedIndex = winOpen.SelectIndex;
					winOpen.SelectIndex = -1;
				}
			}
			PipeInterfaces.Instances().SendCloseResourceLoginWindow();
		}

		private void SetOpenResourceHandler(object sender, IEventData eventData)
		{
			try
			{
				log.Debug("SetOpenResourceHandler:");
				Com.Zenvelin.MsgCore.ModuleEventData moduleEventData = eventData as Com.Zenvelin.MsgCore.ModuleEventData;
				if (moduleEventData == null)
				{
					return;
				}
				Com.Zenvelin.Cloud.Event.ParentHandleModel parentHandleModel = JsonConvert.DeserializeObject<Com.Zenvelin.Cloud.Event.ParentHandleModel>(moduleEventData.EventParams);
				if (parentHandleModel == null)
				{
					log.Debug($"SetOpenResourceHandler: handeleModel is NULL");
					return;
				}
				string lastSelectModule;
				if ((parentHandleModel?.Type).HasValue)
				{
					switch ((parentHandleModel?.Type).GetValueOrDefault())
					{
					case 0:
						if (parentHandleModel.IsLoginOpen)
						{
							System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
							stopwatch.Restart();
							Task.Run(delegate
							{
								while (true)
								{
									Thread.Sleep(50);
									if (stopwatch.ElapsedMilliseconds > 3000)
									{
										stopwatch.Stop();
										return;
									}
									IntPtr resourceWindow = NativeMethods.FindWindow(null, "Resource");
									if (Mate != null && !Mate.IsVisible && resourceWindow != IntPtr.Zero)
									{
										log.Debug("白板不显示了，但是我的资源窗口还存在，将它关闭");
										if (winOpen != null)
										{
											break;
										}
									}
								}
								base.Dispatcher.Invoke((Action)delegate
								{
									lock (winOpen)
									{
										log.Debug("关闭我的资源窗口");
										winOpen.Close();
									}
								});
							});
						}
						if (parentHandleModel.IsPPT && parentHandleModel.IsLoginOpen)
						{
							log.Debug("登录打开我的资源，并且是ppt里的白板，则不打开了");
						}
						else
						{
							NativeMethods.SetForegroundWindow(parentHandleModel.Handle);
							if (winOpen != null)
							{
								lock (winOpen)
								{
									winOpen.Close();
								}
							}
							winOpen = GetWinOpenResourceWindowWithModel(parentHandleModel);
							winOpen.Show();
							winOpen.Activate();
							if (GlobalConfig.IsScreen == false && MainWindow != null)
							{
								base.Dispatcher.Invoke((Action)delegate
								{
									winOpen.MainSelectIndex = MainWindow.mudulesView.SelectedIndex;
								});
							}
						}
						break;
					case 1:
					case 3:
						if (winOpen != null)
						{
							lock (winOpen)
							{
								if (parentHandleModel.IsPPT)
								{
									winOpen.IsPPT = false;
								}
								winOpen.Close();
								break;
							}
						}
						break;
					case 2:
						if (winOpen != null)
						{
							lock (winOpen)
							{
								winOpen.Close();
							}
						}
						lastSelectModule = Com.Zenvelin.VelriVan.DataCenter.GlobalProperty.Instance.LastSelectModule;
						Com.Zenvelin.VelriVan.DataCenter.GlobalProperty.Instance.LastSelectModule = "我的资源";
						winOpen = GetWinOpenResourceWindowWithModel(parentHandleModel, "我的资源");
						winOpen.Show();
						winOpen.Hide();
						Com.Zenvelin.VelriVan.DataCenter.GlobalProperty.Instance.LastSelectModule = lastSelectModule;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				log.Error("SetOpenResourceHandler: " + ex.ToString());
			}
		}

		private ResourceWindow GetWinOpenResourceWindowWithModel(Com.Zenvelin.Cloud.Event.ParentHandleModel model, string lastSelectModule = "")
		{
			if (winOpen != null)
			{
				winOpen.Close(force: true);
				winOpen = null;
			}
			if (!string.IsNullOrEmpty(lastSelectModule))
			{
				Com.Zenvelin.VelriVan.DataCenter.GlobalProperty.Instance.LastSelectModule = lastSelectModule;
			}
			winOpen = new ResourceWindow(model.Handle, model.IsPPT, model, MainWindow)
			{
				Left = (double)model.Point.X - 7.0 * (double)ScreenUtil.ScalSize.Height,
				Top = (double)model.Point.Y - 685.0 * (double)ScreenUtil.ScalSize.Height,
				WindowStartupLocation = WindowStartupLocation.Manual,
				IsPPT = model.IsPPT
			};
			winOpen.Closed += delegate(object sender, EventArgs e)
			{
				if (sender == winOpen)
				{
					winOpen = null;
				}
			};
			return winOpen;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if ((Mate != null && Mate.IsVisible) || (mainWindow != null && mainWindow.IsVisible))
			{
				e.Cancel = true;
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			if (mate != null)
			{
				mate.SetClose(true);
				mate = null;
			}
			if (mainWindow != null)
			{
				mainWindow.Close();
				mainWindow = null;
			}
			Dispose();
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			log.Info(string.Format("Window_Closed:{0} = 【{1},{2}】", sender, mainWindow, mate));
			if (object.Equals(sender, mainWindow))
			{
				MainWindow = null;
				mate = null;
			}
			else if (object.Equals(sender, mate))
			{
				Mate = null;
			}
			if ((mate == null || !mate.IsLoaded) && (mainWindow == null || !mainWindow.IsLoaded) && Com.Zenvelin.VelriVan.DataCenter.GlobalProperty.Instance.UserInfo.IsNone)
			{
				try
				{
					Close();
				}
				catch (Exception ex)
				{
					LogUtil.Log.Error(ex);
				}
			}
			log.Info(string.Format("Window_Closed  2:{0} = 【{1},{2}】", sender, mainWindow, mate));
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == 1034)
			{
				StartWindow((Com.Zenvelin.Constant.StartAppType)(int)(long)wParam);
			}
			return IntPtr.Zero;
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri("/VelriVan;component/windows/startloading.xaml", UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				tipMsg = (Border)target;
				break;
			case 2:
				txtLoadingText = (TextBlock)target;
				break;
			case 3:
				txtInfo = (TextBlock)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
