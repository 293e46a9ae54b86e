/*
 * Hosts a formula search control in a single shared, draggable window and passes the user's chosen
 * formula to whoever subscribed before it opened. The search control's buttons come back here:
 * insert copies the selection into CheckedResourceId, NowCode and CheckedName and raises an event,
 * while preview hands the selection to MathPreviewWindow. Closing is turned into hiding plus a
 * short opacity fade, so the same instance is reused across openings. Subscribers and callbacks
 * are one-shot: each close or insert path wipes them through ClearAllEvent. Window state changes
 * are announced on the EventBus as UnturboWinChangeEventData.
 */
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Utils;
using EventCore;
using RG.WPF.Math.Controls;
using RG.WPF.Math.Controls.Enum;
using RG.WPF.Toolkit.Base;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
	/// <summary>
	/// MathWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MathWindow : Window, IUnTurbo
	{
		private static MathWindow instance = null;
		private static readonly object lockObj = new object();

		/// <summary>
		/// Creates the window lazily under lockObj, so two threads asking at once get one instance.
		/// </summary>
		public static MathWindow Instance
		{
			get
			{
				lock (lockObj)
				{
					if (instance == null)
					{
						instance = new MathWindow();
					}
				}
				return instance;
			}
		}

		/// <summary>
		/// Returns the current instance without creating one, so the result is null before the
		/// first Instance call or after Window_Closed.
		/// </summary>
		public static MathWindow GetWindow()
		{
			return instance;
		}

		public WhiteBoardCanvas MyOwner;
		public int CheckedResourceId { get; set; }
		public string NowCode { get; set; }
		public string CheckedName { get; set; }

		public event RoutedEventHandler OnInsertClick;

		public event RoutedEventHandler OnInsertPPTClick;

		private System.Windows.Media.Animation.Storyboard close_storyboard;

		public Action CancelAction { get; set; }

		public Action<string, string> InsertAction
		{
			get; set;
		}
		public void SetTargetScene(TARGETSCENE scene)
		{
			this.mathSearchControl.TargetScene = scene;
		}
		public IntPtr ParentHandel = IntPtr.Zero;
		public MathWindow()
		{
			InitializeComponent();
			// 窗体可移动
			this.MouseLeftButtonDown += (s, e) => { this.DragMove(); };
			mathSearchControl.CloseWindow += (s, e) => { this.Close(); };
			mathSearchControl.PrviewButtonClick += OnPreviewButtonClick;
			mathSearchControl.InsertButtonClick += OnInsertButtonClick;
			mathSearchControl.InsertPPTButtonClick += OnInsertPPTButtonClick;
			//窗体关闭时动画
			close_storyboard = new System.Windows.Media.Animation.Storyboard();
			System.Windows.Media.Animation.DoubleAnimation animation = new System.Windows.Media.Animation.DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(10));
			System.Windows.Media.Animation.Storyboard.SetTarget(animation, this);
			System.Windows.Media.Animation.Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));
			close_storyboard.Children.Add(animation);
			// The fade runs from Window_Closing after IsShow is set false, so Close here runs only
			// if Show has set IsShow back to true by the time the fade ends.
			close_storyboard.Completed += (s, e) =>
			{
				this.Owner?.Activate();
				//关闭数学窗体
				if (IsShow)
				{
					Close();
				}
			};
			Activated += MathWindow_Activated;
			Deactivated += MathWindow_Deactivated;
			IsVisibleChanged += MathWindow_IsVisibleChanged;				
			PreviewMouseUp += MathWindow_PreviewMouseUp;
		}

		#region 关闭
		/// <summary>
		/// CancelAction runs before ClearAllEvent nulls it; swapping the two calls would drop the
		/// cancel callback.
		/// </summary>
		private void CloseLabel_MouseLeftButtonDown(object sender, RoutedEventArgs e)
		{
			this.Close();
			CancelAction?.Invoke();

			ClearAllEvent();
		}
		private void CloseLabel_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
		{
			this.Close();
			CancelAction?.Invoke();
			ClearAllEvent();
		}

		#endregion
		#region 子窗口状态改变

		private void MathWindow_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			EventBus.Instance.TriggerAction(new UnturboWinChangeEventData() { ChangeObj = this, WinChangeType = ChangeType.ClickUp });
		}

		/// <summary>
		/// Publishes Visable or Hidden from the new IsVisible value, so a Hide from Window_Closing
		/// also reaches EventBus listeners.
		/// </summary>
		private void MathWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				EventBus.Instance.TriggerAction(new UnturboWinChangeEventData() { ChangeObj = this, WinChangeType = ChangeType.Visable });
			}
			else
			{
				EventBus.Instance.TriggerAction(new UnturboWinChangeEventData() { ChangeObj = this, WinChangeType = ChangeType.Hidden });
			}
		}

		private void MathWindow_Deactivated(object sender, EventArgs e)
		{
			EventBus.Instance.TriggerAction(new UnturboWinChangeEventData() { ChangeObj = this, WinChangeType = ChangeType.DeActive });
		}

		private void MathWindow_Activated(object sender, EventArgs e)
		{
			EventBus.Instance.TriggerAction(new UnturboWinChangeEventData() { ChangeObj = this, WinChangeType = ChangeType.Active });
		}
		#endregion

		/// <summary>
		/// 关闭
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Cancels the real close and hides instead, keeping the singleton alive for reuse.
			this.IsShow = false;

			close_storyboard.Begin();
			WaitingBox.CloseMsg(false);
			Window ow = this.Owner;
			if (ow != null)
			{
				if (mathSearchControl.TargetScene == TARGETSCENE.WHITEBOARD)
				{
					ow.Activate();
				}
			}
			
			this.Hide();//执行动画
			e.Cancel = true;
		}

		/// <summary>
		/// 窗体关闭
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Closed(object sender, EventArgs e)
		{
			// Resets the singleton so the next Instance call builds a fresh window.
			instance = null;
		}

		private void OnPreviewButtonClick(object sender, RoutedEventArgs e)
		{
			MathPreviewWindow mathPreviewWindow = MathPreviewWindow.Instance;
			mathPreviewWindow.Topmost = false;
			//点击预览时获取当前选中的公式id和code
			CheckedResourceId = mathSearchControl.checkedResourceId;
			NowCode = mathSearchControl.nowCode;
			// With nothing currently selected, the preview falls back to the control's LastCode.
			if (string.IsNullOrEmpty(NowCode))
			{
				NowCode = mathSearchControl.LastCode;
			}
			CheckedName = mathSearchControl.checkedResourceName;
			mathPreviewWindow.TargetScene = mathSearchControl.TargetScene;
			// The preview window is shared, so its old handlers are cleared before this window's
			// are attached; otherwise each preview would add another subscriber.
			mathPreviewWindow.ClearAllEvent();
			mathPreviewWindow.OnInsertClick += OnPreviewInsert;
			// Both preview insert buttons go to OnPreviewInsert, which raises OnInsertClick, not
			// OnInsertPPTClick.
			mathPreviewWindow.OnInsertPPTClick += OnPreviewInsert;
			mathPreviewWindow.Show();
			// The id and name are passed after Show.
			mathPreviewWindow.SetIdAndName(CheckedResourceId, mathSearchControl.checkedResourceName);
			if (mathSearchControl.TargetScene == TARGETSCENE.PPT)
			{
				// Only the PPT scene passes the insert and cancel callbacks on, before this
				// window's Close and later ClearAllEvent null them here.
				mathPreviewWindow.InsertAction = InsertAction;
				mathPreviewWindow.CancelAction = CancelAction;
				// Topmost is set true, then false, around the owner assignment.
				mathPreviewWindow.Topmost = true;
				WindowUtil.SetOwnerHandle(mathPreviewWindow, ParentHandel);
				mathPreviewWindow.Owner =this.Owner;//黑屏状态时挡住其他程序
				mathPreviewWindow.Topmost = false;
			}
			else
			{
				mathPreviewWindow.Topmost = true;
				WindowUtil.SetOwnerHandle(mathPreviewWindow, ParentHandel);
				mathPreviewWindow.Owner = this.Owner;//黑屏状态时挡住其他程序
				mathPreviewWindow.Topmost = false;
				mathPreviewWindow.Owner = this.Owner;//黑屏状态时挡住其他程序
			}
			this.Close();
		}

		/// <summary>
		/// 插入事件
		/// </summary>
		private void OnInsertButtonClick(object sender, RoutedEventArgs e)
		{
			//点击插入时获取当前选中的公式id和code
			CheckedResourceId = mathSearchControl.checkedResourceId;
			NowCode = mathSearchControl.nowCode;
			CheckedName = mathSearchControl.checkedResourceName;
			// The event is raised while the selection properties are freshly set and before Close,
			// so handlers can read them; ClearAllEvent then unsubscribes everyone.
			OnInsertClick?.Invoke(this, e);
			this.Close();
			ClearAllEvent();
		}
		private void OnInsertPPTButtonClick(object sender, RoutedEventArgs e)
		{
			//点击插入时获取当前选中的公式id和code
			CheckedResourceId = mathSearchControl.checkedResourceId;
			NowCode = mathSearchControl.nowCode;
			CheckedName = mathSearchControl.checkedResourceName;
			OnInsertPPTClick?.Invoke(this, e);
			this.Close();
			ClearAllEvent();
		}

		/// <summary>
		/// 预览插入事件
		/// </summary>
		private void OnPreviewInsert(object sender, RoutedEventArgs e)
		{
			// Closes first, then raises the ordinary insert event on behalf of the preview window.
			this.Close();
			OnInsertClick?.Invoke(this, e);
			ClearAllEvent();
		}

		/// <summary>
		/// Nulls every subscriber and callback, so callers must attach them again before each
		/// opening.
		/// </summary>
		public void ClearAllEvent()
		{
			OnInsertClick = null;
			OnInsertPPTClick = null;
			CancelAction = null;
			InsertAction = null;
		}

		public bool IsShow
		{
			get => isShow;
			set => isShow = value;
		}

		/// <summary>
		/// Reports no turbo region, and assignments are ignored.
		/// </summary>
		public Rect TurboRegion
		{
			get
			{
				return Rect.Empty;
			}
			set
			{

			}
		}
		public System.Collections.Generic.List<Rect> UnTurboRegions
		{
			get
			{
				// Corners in MyOwner's coordinate space, mapped through the screen; needs MyOwner
				// set.
				var min = MyOwner.PointFromScreen(this.PointToScreen(new Point()));
				var max = MyOwner.PointFromScreen(this.PointToScreen(new Point(this.ActualWidth, this.ActualHeight)));
				// A single rectangle covering the whole window; assignments are ignored.
				return new System.Collections.Generic.List<Rect>() { new Rect(min, max) };
			}
			set
			{

			}
		}
		private bool isShow = false;
		/// <summary>
		/// Hides Window.Show with a new method, so a call through a Window-typed reference skips
		/// setting IsShow, stopping the fade and resizing.
		/// </summary>
		public void Show()
		{
			this.IsShow = true;
			// Stops any fade still running from a previous close before the window appears again.
			this.close_storyboard.Stop();
			updateSize();
			base.Show();
			this.Activate();
		}
		/// <summary>
		/// Recomputed on each Show, so a display change is picked up the next time the window
		/// opens.
		/// </summary>
		public void updateSize()
		{
			//适配dpi
			DpiUtil.UpdateActualWindowSize();
            double width = DpiUtil.ActualWindowSize.Width;
            // Scales from a 1920-pixel-wide design; on a 1280-wide screen scale is about 0.667,
            // giving about 689 by 471.
            double scale = width / 1920;
			base.Width = 1034.0 * scale;
			base.Height = 706.0 * scale;
		}
		private void DpiUtil_DisplaySettingsChanged(object sender, EventArgs e)
		{
			updateSize();
		}
		/// <summary>
		/// Stores the native owner handle that OnPreviewButtonClick passes to
		/// WindowUtil.SetOwnerHandle for the preview window.
		/// </summary>
		public void setOwner(IntPtr presentationHandle)
		{
			this.ParentHandel = presentationHandle;
		}
		private void Windows_Loaded(object sender, RoutedEventArgs e)
		{
			this.Dispatcher.Invoke(() =>
			{
				// Gives the search control a reference back to this window once it has loaded.
				mathSearchControl.ParentWindow = this;
			});
		}

		private void btnClose_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.Close();
			CancelAction?.Invoke();
			ClearAllEvent();
		}

	}
}
