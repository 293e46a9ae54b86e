/*
 * Runs a pen settings panel for the whiteboard canvas held in DataContext. Color buttons, pen type
 * buttons, a size slider and a one-stroke toggle write into that canvas and redraw a preview path.
 * The color, pen type and size handlers are attached in the Loaded handler after the first
 * selection is applied, so that first sync neither saves nor switches tools. For the local user,
 * size and color are saved per user and pen type and reloaded on a type change; for another user
 * only the preview follows. ShareToolBar_UpdatePen limits the controls to the active toolbar, and
 * BtnZhiDing_Click reopens the panel in a separate PenSettingWindow.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.Controls.Helper;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Internal.Ink;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MsgCore;
using EventCore;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// PenSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class PenSettingControl : UserControl
    {
        /// <summary>
        /// This flag is true only while ShareToolBar_UpdatePen restores the plain pen state. While
        /// it is set, UpdatePenTypeByMySelf does not force the canvas into pen mode.
        /// </summary>
        private bool isSwitchShareToolBar = false;
        public PenSettingControl()
        {
            InitializeComponent();
            Loaded += PenSettingControl_Loaded;



        }
        /// <summary>
        /// 因为此控件作为列表子项显示，所以此属性一定存在，指向显示的资源
        /// </summary>
        public WhiteBoardCanvas OwnerCanvas => (DataContext as WhiteBoardCanvas);
        /// <summary>
        /// 用于订阅主窗体事件获取activetool
        /// </summary>
        public WhiteBoardControl OwnerControl => (ControlsTool.FindVisualChild<WhiteBoardControl>(Window.GetWindow(OwnerCanvas), false));
        /// <summary>
        /// Supplies the user whose id, or -1 when there is none, keys the saved pen settings in
        /// UpdatePenTypeByMySelf.
        /// </summary>
        public UserLeftPanel UserHead => OwnerControl?.userHead;
        /// <summary>
        /// 根据ShareToolBar更新画笔菜单的显示
        /// </summary>
        /// <param name="shareToolBar">展开的工具条</param>
        public void ShareToolBar_UpdatePen(IShareToolBar shareToolBar)
        {
            Console.WriteLine("ShareToolBar_UpdatePen");
            if (null == shareToolBar || null == shareToolBar.PenStatus)//没有找到，则切换到按钮上面的
            {//如 箭头 橡皮等工具
                // The flag stays set across the loop below. Any UpdatePenType call that changes
                // the selection fires PenTypeChecked, and the flag keeps that call from also
                // switching the canvas into pen mode.
                isSwitchShareToolBar = true;
                this.penSize.IsEnabled = true;
                this.WrapColor.Opacity = 1;
                this.WrapColor.IsEnabled = true;
                UpdateCheckerColor(OwnerCanvas.PenColor.ToString());
                foreach (var x in this.StkPenType.Children.OfType<RadioButton>())
                {//恢复笔的状态
                    x.IsEnabled = true;
                    // Only the button whose tag parses to the canvas-wide current pen type is
                    // selected again. Tags that do not parse are skipped.
                    if (Enum.TryParse<PenType>(x.Tag?.ToString() ?? "", out PenType pt) && pt == InkConstants.PenType)
                    {
                        UpdatePenType(((int)pt).ToString());
                    }
                }
                this.oneStrokePanel.IsEnabled = true;
                isSwitchShareToolBar = false;
            }
            else //切换为同补充协议有笔属性的工具（如老师批注）
            {
                // Each control follows the matching capability flag of the toolbar's pen status.
                // When color is locked, the color buttons are also dimmed to 0.3 opacity.
                this.penSize.IsEnabled = shareToolBar.PenStatus.CanAdjustPenSize;
                if (shareToolBar.PenStatus.CanAdjustPenColor)
                {
                    this.WrapColor.Opacity = 1;
                    this.WrapColor.IsEnabled = true;
                }
                else
                {
                    this.WrapColor.IsEnabled = false;
                    this.WrapColor.Opacity = 0.3;
                }
                foreach (var x in this.StkPenType.Children.OfType<RadioButton>())
                {
                    if (Enum.TryParse<PenType>(x.Tag?.ToString() ?? "", out PenType pt))
                    {
                        // Within this branch, the toolbar's current pen is enabled and selected.
                        // Other types stay usable only when SupportPenType lists them.
                        if (shareToolBar.PenStatus.CurPen.PenType == pt)
                        {
                            x.IsEnabled = true;
                            UpdatePenType(((int)pt).ToString());
                        }
                        else
                        {
                            x.IsEnabled = shareToolBar.PenStatus.SupportPenType.Contains(pt);
                        }
                    }
                }
                oneStrokePanel.IsEnabled = false;
            }
            // This runs after either branch, so PenSize and PenColor are re-announced on the
            // canvas for the new tool.
            OwnerCanvas.SetPropretyChanged(OwnerCanvas, "PenSize");
            OwnerCanvas.SetPropretyChanged(OwnerCanvas, "PenColor");
        }

        /// <summary>
        /// Acts only inside the detached PenSettingWindow. Before closing, it swaps the close
        /// button back for BtnZhiDing.
        /// </summary>
        private void ClosePenPopup(object sender, RoutedEventArgs e)
        {
            Window mainWindow = Window.GetWindow(this);
            if (mainWindow is PenSettingWindow)
            {
                BtnZhiDing.Visibility = Visibility.Visible;
                BtnClose.Visibility = Visibility.Collapsed;
                mainWindow.Close();
            }
        }
        private void RadioButton_PenColorChecked(object sender, RoutedEventArgs e)
        {
            // The color is parsed from the string form of the clicked button's background. Each
            // color button therefore needs a solid color brush as its Background. The button named
            // rbtnWhite draws the preview in #DBDBDB instead.
            OwnerCanvas.PenColor = (Color)ColorConverter.ConvertFromString((e.Source as Control).Background.ToString());
            pathPenType.Stroke = (sender as RadioButton).Name != "rbtnWhite" ? new SolidColorBrush(OwnerCanvas.PenColor) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DBDBDB"));
            this.pathPenType.Fill = this.pathPenType.Stroke;
            UpdateCheckerColor(OwnerCanvas.PenColor.ToString());
            // While a saved configuration is being applied, this flag suppresses saving, so the
            // restore does not write the settings back.
            if (!OwnerCanvas.IsGettingPenSizeAndColor)
            {
                OwnerCanvas.SavePenKindMode();
            }
        }


        /// <summary>
        /// Matches by string, e.g. a red brush and a red Color both print "#FFFF0000". The handler
        /// is detached around the check, so syncing the UI neither changes the canvas color nor
        /// saves. If no button matches, nothing changes.
        /// </summary>
        private void UpdateCheckerColor(string color)
        {
            foreach (var x in this.WrapColor.Children.OfType<RadioButton>())
            {
                if(x.Background.ToString() == color)
                {
                    x.Checked -= RadioButton_PenColorChecked;
                    x.IsChecked = true;
                    x.Checked += RadioButton_PenColorChecked;
                    return;
                }
            }
        }
        /// <summary>
        /// Selects the button whose Tag string equals the numeric pen type, with "1" as the
        /// default. Unlike UpdateCheckerColor, the Checked handler stays attached, so after Loaded
        /// a changed selection also runs PenTypeChecked.
        /// </summary>
        private void UpdatePenType(string tag = "1")
        {
            foreach (var x in this.StkPenType.Children.OfType<RadioButton>())
            {
                if((x.Tag.ToString() ?? "") == tag)
                {
                    x.IsChecked = true;
                    return;
                }
            }
        }
        private void UpdatePathGeometry()
        {
            UpdatePathGeometry(InkConstants.PenType);
        }
        private void UpdatePathGeometry(PenType penType)
        {//已知普通笔类型的宽度，笔段为1时高度为14
            // The highlighter preview is 192.02 wide, and its height grows by 2 per size step,
            // e.g. size 3 gives 10 + 2 * 4 = 18. Opacity is set through a queued dispatcher call,
            // so it takes effect after this method returns.
            if (penType == PenType.HighlighterPen)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    pathPenStyle.Opacity = InkConstants.Opacity;
                }));

                pathPenType.Data = TryFindResource("icon_yingguangpen_style") as PathGeometry;
                pathPenStyle.Width = 192.02;
                pathPenStyle.Height = 10 + 2 * (penSize.Value + 1);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    pathPenStyle.Opacity = 1d;
                }));
                // Other pens look up a geometry resource by the rounded size, e.g. size 3 reads
                // icon_otherpen_style_3 and sizes the preview 179 by 20. A missing resource leaves
                // Data null. For size 1, the formula's 175 by 16 is replaced with 177 by 18.
                string resourceKey= $"icon_otherpen_style_{Convert.ToInt32(penSize.Value)}";
                pathPenType.Data = TryFindResource(resourceKey) as PathGeometry;
                pathPenStyle.Width = 173 + 2 * penSize.Value;
                pathPenStyle.Height = 14 + 2 * penSize.Value;
                if (penSize.Value == 1)//这个笔的bug,设置此值可以使笔预览更准确
                {
                    pathPenStyle.Width = 177;
                    pathPenStyle.Height = 18;
                }
            }
        }
        /// <summary>
        /// Handles a pen type chosen for the local user. The canvas type is set first. Only when
        /// the type actually changes are the saved size and color loaded, using the key SavePenMode
        /// plus id, underscore and tag; for example, user 42 with tag 2 reads SavePenMode + "42_2".
        /// </summary>
        private void UpdatePenTypeByMySelf(int tag, PenType penType)
        {
            PenType oldPenType = InkConstants.PenType;
            OwnerCanvas.SetPenType(tag);
            //恢复之前的字体颜色、笔大小、颜色
            if (oldPenType != (PenType)tag)
            {
                var id = (UserHead.DataContext as UserModel)?.Id.ToString() ?? "";
                var config = "";
                if (string.IsNullOrEmpty(id))
                {
                    id = "-1";
                }
                config = DataLayer.Instance.GetConfig($"{Constants.SavePenMode}{id}_{tag}");
                // The flag is held while the config is applied, so the size and color change
                // handlers skip SavePenKindMode.
                OwnerCanvas.IsGettingPenSizeAndColor = true;
                OwnerCanvas.SetPenSizeAndColorWithConfig(config);
                //恢复颜色和UI
                UpdateCheckerColor(OwnerCanvas.PenColor.ToString());
                this.pathPenType.Stroke = OwnerCanvas.PenColor != Colors.White ? new SolidColorBrush(OwnerCanvas.PenColor) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DBDBDB"));
                this.pathPenType.Fill = this.pathPenType.Stroke;
                OwnerCanvas.IsGettingPenSizeAndColor = false;
            }

            // Switches to pen mode only when another tool is active, the canvas is loaded and the
            // call does not come from ShareToolBar_UpdatePen.
            if (!OwnerCanvas.IsPen && OwnerCanvas.IsLoaded && !isSwitchShareToolBar)
            {
                SetToPenMode(OwnerCanvas);
            }
            UpdatePathGeometry();
            // Choosing the highlighter also raises a one-stroke event on the event bus. It does so
            // only when a non-empty user is stored under UserInfo.
            if (penType == PenType.HighlighterPen)
            {
                var self = GlobalConfig.GetParams("UserInfo") as UserModel;
                if (self == null || self.IsEmpty())
                {
                    return;
                }
                //奇把笔的埋点
                ModuleEventData data = new ModuleEventData((long)MsgTypeDef.ClientMsgType_ShowOneStroke, "oneStroke");
                EventBus.GetInstance().AsycTriggerId(data);
            }
        }

        /// <summary>
        /// For another user's canvas, only the color selection and the preview are refreshed;
        /// nothing is loaded or saved and no tool is switched.
        /// </summary>
        private void UpdatePenTypeByOther(PenType penType)
        {
            UpdateCheckerColor(OwnerCanvas.PenColor.ToString());
            this.pathPenType.Stroke = OwnerCanvas.PenColor != Colors.White ? new SolidColorBrush(OwnerCanvas.PenColor) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DBDBDB"));
            this.pathPenType.Fill = this.pathPenType.Stroke;
            UpdatePathGeometry(penType);
        }


        private void PenTypeChecked(object sender, RoutedEventArgs e)
        {
            // The tag of the button that raised Checked is cast straight to PenType. Each pen type
            // button's Tag must therefore hold the enum's numeric value.
            var tag = int.Parse((e.OriginalSource as FrameworkElement).Tag?.ToString() ?? "");
            var penType = (PenType)tag;//换为强类型
            // TellBoard and the highlighter hide the one-stroke panel, and the color area's
            // margins change with it.
            if (penType != PenType.TellBoard && penType != PenType.HighlighterPen)
            {
                this.oneStrokePanel.Visibility = Visibility.Visible;
                this.WrapColor.Margin = new Thickness(8, 15, 8, 3);
            }
            else
            {
                this.oneStrokePanel.Visibility = Visibility.Collapsed;
                this.WrapColor.Margin = new Thickness(8, 27, 8, 43);
            }
            if (OwnerCanvas.IsMySelf)//myself
            {
                UpdatePenTypeByMySelf(tag, penType);
            }
            else//one other
            {
                UpdatePenTypeByOther(penType);
            }
        }

        /// <summary>
        /// Prefers clicking the pen button through the owning WhiteBoardControl. Without one, it
        /// sets the active tool on the canvas directly. Either way, the canvas selection is cleared
        /// afterwards.
        /// </summary>
        private void SetToPenMode(WhiteBoardCanvas data)
        {
            if (OwnerControl != null)
            {
                OwnerControl.SetToolsClick(OwnerControl.btnPen, null);
            }
            else
            {
                data.SetActiveTool(Tools.InkType.pen.ToString());
            }
            data?.CleanSelect();
        }

        /// <summary>
        /// Redraws the preview, then switches to pen mode only when the panel is visible and
        /// another tool is active. Saving is skipped while a configuration is being applied.
        /// </summary>
        private void PenSizeChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdatePathGeometry();
            if (!OwnerCanvas.IsPen && OwnerCanvas.IsLoaded && IsVisible)
            {
                SetToPenMode(OwnerCanvas);
            }
            if (!OwnerCanvas.IsGettingPenSizeAndColor)
            {
                OwnerCanvas.SavePenKindMode();
            }
        }

        /// <summary>
        /// Opens a separate PenSettingWindow at the screen position of the popup that hosts this
        /// control. It returns at once inside such a window and uses the application main window
        /// when no window is found. The control must sit inside a Popup for the position lookup.
        /// </summary>
        private void BtnZhiDing_Click(object sender, RoutedEventArgs e)
        {
            Window mainWindow = Window.GetWindow(this);
            if (mainWindow is PenSettingWindow)
            {
                LogUtil.Log.Info("PenSettingControl主窗体是PenSettingWindow，置顶按钮不应该被点击。");
                return;
            }
            if (null == mainWindow)
            {
                mainWindow = Application.Current.MainWindow;
                LogUtil.Log.Info("PenSettingControl未找到主窗体，设置Application.Current.MainWindow为主窗体");
            }
            var control = TreeHelper.TryFindParent<Popup>(this).Child;
            // The popup child's window rectangle is multiplied by the scaling factor, and the left
            // edge is shifted by 2.5 scaled units. For example, a left of 400 at scaling 1.25
            // gives 500 - 3.125 = 496.875.
            NativeMethods.GetWindowRect(((PresentationSource.FromVisual(control) as System.Windows.Interop.HwndSource).Handle), out LRect rect);
            var scaling = DpiUtil.GetScalingFactor(mainWindow);
            PenSettingWindow setWindow = new PenSettingWindow(OwnerCanvas)
            {
                Owner = mainWindow,
                DataContext = this.DataContext,
                WindowStartupLocation = WindowStartupLocation.Manual,
                Left = rect.Left * scaling.X - 2.5 * scaling.X,
                Top = rect.Top * scaling.Y
            };
            LogUtil.Log.Info($"PenSettingWindow StartupLocation Left：{ setWindow.Left}：Top： {setWindow.Top} ,  scaling ：{scaling}  DpiUtil.ScalSize.Width ：{DpiUtil.ScalSize.Width}    OwnerWindow :\u3000{mainWindow?.GetType().FullName}\u3000  ");
            // Before Show, the new copy is tagged as the pen tool and synced to the canvas's
            // active target, so it opens with the same limits. Its mouse-down events go to the
            // canvas's toolbar handler.
            ShareToolBarHelper.SetShareToolName(setWindow.penSettingControl, ShareToolName.Pen);
            setWindow.penSettingControl.ShareToolBar_UpdatePen(OwnerCanvas.CurActiveTarget);
            setWindow.PreviewMouseDown += OwnerCanvas.ShareToolBarWindow_PreviewMouseDown;
            setWindow.Show();
        }

        /// <summary>
        /// Pressing the slider while another tool is active selects the current pen type again,
        /// switches to pen mode and saves.
        /// </summary>
        private void PenSize_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!OwnerCanvas.IsPen && OwnerCanvas.IsLoaded)
            {
                UpdatePenType(((int)InkConstants.PenType).ToString());
                SetToPenMode(OwnerCanvas);
                OwnerCanvas.SavePenKindMode();
            }
        }

        /// <summary>
        /// Re-syncs color, pen type and preview from the canvas. The preview uses #DBDBDB when the
        /// color string is "#FFFFFFFF", the form Colors.White prints as.
        /// </summary>
        public void ReLoadPenMode()
        {
            UpdateCheckerColor(OwnerCanvas.PenColor.ToString());
            UpdatePenType(((int)InkConstants.PenType).ToString());
            UpdatePathGeometry();
            this.pathPenType.Stroke = OwnerCanvas.PenColor.ToString() != "#FFFFFFFF" ? new SolidColorBrush(OwnerCanvas.PenColor) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DBDBDB"));
            this.pathPenType.Fill = this.pathPenType.Stroke;
        }
        /// <summary>
        /// The selection is synced before the Checked and ValueChanged handlers are attached, so
        /// the first state triggers no save or tool switch. The first pen type is the canvas-wide
        /// one for the local user or when the active target has no pen status; otherwise it is that
        /// target's current pen. Errors are only logged.
        /// </summary>
        private void PenSettingControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Color color = OwnerCanvas.PenColor;                
                UpdateCheckerColor(color.ToString());
                int tag = (OwnerCanvas.IsMySelf || OwnerCanvas.CurActiveTarget.PenStatus == null) ? (int)InkConstants.PenType : (int)OwnerCanvas.CurActiveTarget.PenStatus.CurPen.PenType;
                UpdatePenType(tag.ToString());
                OwnerCanvas.ChangeTurboStylusType((int)InkConstants.PenType);
                foreach (var x in this.WrapColor.Children.OfType<RadioButton>())
                {
                    x.Checked += RadioButton_PenColorChecked;
                    // Click fires even on an already checked color, which raises no Checked event.
                    // A click therefore still selects the current pen type and enters pen mode
                    // when another tool is active.
                    x.Click += (sss, eee) =>
                    {
                        if (!OwnerCanvas.IsPen && OwnerCanvas.IsLoaded)
                        {
                            UpdatePenType(((int)InkConstants.PenType).ToString());
                            if (!OwnerCanvas.IsPen && OwnerCanvas.IsLoaded)
                            {
                                SetToPenMode(OwnerCanvas);
                            }
                        }
                    };
                }
                foreach (var x in this.StkPenType.Children.OfType<RadioButton>())
                {
                    x.Checked += PenTypeChecked;
                }
                this.penSize.ValueChanged += PenSizeChanged;//Loaded中绑定，切换ShareToolBar时penSizeChanged就会执行一次
                UpdatePathGeometry();
                this.pathPenType.Stroke = OwnerCanvas.PenColor.ToString() != "#FFFFFFFF" ? new SolidColorBrush(OwnerCanvas.PenColor) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DBDBDB"));
                this.pathPenType.Fill = this.pathPenType.Stroke;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("PenSettingControl Loaded", ex);
            }
        }

        /// <summary>
        /// Sends DotPagePointClickOneStroke with 1 or 0 from the global one-stroke flag. It then
        /// raises a toggle event only when a non-empty user is stored under UserInfo.
        /// </summary>
        private void OneStroke_Checked(object sender, RoutedEventArgs e)
        {
            GernerMethod.SendDotModel(DotOperaType.DotPagePointClickOneStroke, GlobalNotifyProperty.IsEnableOneStroke ? 1 : 0);

            var self = GlobalConfig.GetParams("UserInfo") as UserModel;
            if (self == null || self.IsEmpty())
            {
                return;
            }
            var data = new ModuleEventData((long)MsgTypeDef.ClientMsgType_ClickOneStrokeOnOff, "Checked");
            EventBus.GetInstance().AsycTriggerId(data);
        }
    }
}
