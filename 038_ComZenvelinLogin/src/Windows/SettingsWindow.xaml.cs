/*
 * Backs a settings dialog whose controls bind to the window itself as DataContext, with each bool
 * property raising PropertyChanged. The constructor seeds those properties from GlobalConfig and
 * registers the window under the "SetWindow" parameter, which OnClosed clears again. Once loaded,
 * it reads which file extensions are currently associated and stores that starting state in each
 * checkbox's Tag. On save, GetModifyOpenWays compares the checkboxes with their Tags and
 * SetDefaultOpenWay applies the differences. If the mode, QR-code or auto-update settings changed,
 * the new values are written back, other components are notified and the application restarts
 * after a short delay.
 */
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.Utils;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// SettingsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Initialised to an empty delegate so the setters can raise the event without a null
        /// check, even when nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        /// <summary>
        /// Both default to true, but the constructor overwrites them from GlobalConfig before the
        /// window is shown.
        /// </summary>
        bool isAutoUpdate = true;
        bool isJoinExperience = true;
        bool isScreenChecked;
        bool isPCChecked;
        bool isMirrorEdit;
        bool isAutoShowQrCode;

        public bool IsScreenChecked
        {
            get { return isScreenChecked; }
            set
            {
                // Every assignment, including the one the constructor makes, passes 1 for checked
                // or 0 for unchecked to SendDotModel before the value is stored.
                GernerMethod.SendDotModel(Com.Zenvelin.DotOperaType.CutConnectClick, value ? 1 : 0);
                isScreenChecked = value;
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsScreenChecked"));
            }
        }
        public bool IsPCChecked
        {
            get { return isPCChecked; }
            set
            {
                isPCChecked = value;
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsPCChecked"));
            }
        }
        public bool IsMirrorEdit
        {
            get
            {
                // Reading the property recomputes it. An "RCCType" parameter of "BASE" sets the
                // tip text and yields false, and any other value yields true, so whatever the
                // setter stored is replaced on each read.
                var RCCType = GlobalConfig.GetParams("RCCType", "");
                if ("BASE".Equals(RCCType))
                {
                    txtModifyTip.Text = "当前正在编辑Windows镜像，无需修改，完成编辑后将自动识别";
                    isMirrorEdit = false;
                }
                else
                {
                    isMirrorEdit = true;
                }
                return isMirrorEdit;
            }
            set { isMirrorEdit = value; 
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsMirrorEdit")); }
        }
        public bool IsAutoShowQrCode
        {
            get { return isAutoShowQrCode; }
            set
            {
                isAutoShowQrCode = value;
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsAutoShowQrCode"));
            }
        }

        public bool IsAutoUpdate
        {
            get { return isAutoUpdate; }
            set
            {
                isAutoUpdate = value;
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsAutoUpdate"));
            }
        }

        public bool IsJoinExperience
        {
            get { return isJoinExperience; }
            set
            {
                isJoinExperience = value;
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsJoinExperience"));
            }
        }

        public SettingsWindow()
        {
            InitializeComponent();
            // Scales the XAML size by App.ScreenScale; with a scale of 1.5, a 400 by 300 window
            // becomes 600 by 450.
            this.Width *= App.ScreenScale;
            this.Height *= App.ScreenScale;
            // IsScreen is nullable here, and .Value throws if it holds no value; the PC option
            // starts as the opposite of the screen option.
            IsScreenChecked = GlobalConfig.IsScreen.Value;
            IsPCChecked = !IsScreenChecked;

            IsAutoShowQrCode = GlobalConfig.IsAutoShowQrCode;
            IsAutoUpdate = GlobalConfig.IsAutoUpdate;
            IsJoinExperience = GlobalConfig.IsJoinExperience;
            this.DataContext = this;
            // Lets other code reach the open settings window through GlobalConfig; OnClosed
            // removes the entry.
            GlobalConfig.SetParams("SetWindow", this);
            // Constants.EnvirType is used directly as the combo index, so the order of the combo
            // items must match its values.
            evnCombox.SelectedIndex = Constants.EnvirType;
            this.Loaded += SettingsWindow_Loaded;
        }

        /// <summary>
        /// For each checkbox in staExtension, derives an extension from its name (chkPpt gives
        /// .ppt), skips names missing from Constants.ExtensionProgIds, and asks BasicUtil whether
        /// that extension's ProgId is currently the default. The answer sets both IsChecked and
        /// Tag, and Tag is the baseline that GetModifyOpenWays compares against.
        /// </summary>
        private void AdjustCheckBoxState()
        {
            foreach(UIElement child in this.staExtension.Children)
            {
                var chk = child as CheckBox;
                if (chk != null)
                {
                    // Replace removes every "chk" in the name; a name of just "chk" leaves an
                    // empty string and is skipped.
                    var ext = chk.Name.Replace("chk","");
                    if(!string.IsNullOrEmpty(ext))
                    {
                        ext = "."+ext.ToLower();
                        if(!Constants.ExtensionProgIds.ContainsKey(ext))
                        {
                            LogUtil.Log.Info("支持后缀列表里，无该后缀：" + ext);
                            continue;
                        }
                        bool bChecked = BasicUtil.CheckIsDefaultExe(ext, Constants.ExtensionProgIds[ext]);
                        chk.IsChecked = bChecked;
                        chk.Tag = bChecked;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a map from extension to wanted association, holding only the entries that need
        /// changing. It uses the same name-to-extension rule as AdjustCheckBoxState and pairs each
        /// extension with its current IsChecked and its Tag baseline.
        /// </summary>
        private Dictionary<string,bool> GetModifyOpenWays()
        {
            List<Tuple<string, bool, bool>> allModifyOpenWays = new List<Tuple<string, bool, bool>>();
            foreach (UIElement child in this.staExtension.Children)
            {
                var chk = child as CheckBox;
                if (chk != null)
                {
                    var ext = chk.Name.Replace("chk", "");
                    if(!string.IsNullOrEmpty(ext))
                    {
                        ext = "." + ext.ToLower();
                        if(!Constants.ExtensionProgIds.ContainsKey(ext))
                        {
                            LogUtil.Log.Info("支持后缀列表里，无该后缀：" + ext);
                            continue;
                        }
                        // Convert.ToBoolean turns a null Tag into false, so a missing baseline
                        // counts as not associated.
                        var oldValue = Convert.ToBoolean(chk.Tag);
                        allModifyOpenWays.Add(new Tuple<string, bool, bool>(ext, chk.IsChecked == true, oldValue));
                    }
                }
            }
            Dictionary<string, bool> realModifyOpenWays = new Dictionary<string, bool>();
            foreach(var pair in allModifyOpenWays)
            {
                // In screen mode, only boxes that differ from their baseline are returned, with
                // their new state: .ppt unticked at load and ticked now gives .ppt mapped to true.
                if(this.IsScreenChecked)
                {
                    if(pair.Item2!=pair.Item3)
                    {
                        if(pair.Item2)
                        {
                            realModifyOpenWays.Add(pair.Item1, true);
                        }
                        else
                        {
                            realModifyOpenWays.Add(pair.Item1, false);
                        }
                    }
                }
                else
                {
                    if(pair.Item3) //办公电脑模式下 原来可能被设置了关联，则需要取消关联
                    {
                        realModifyOpenWays.Add(pair.Item1, false);
                    }
                }
            }
            return realModifyOpenWays;
        }

        private void SettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once the visual tree exists, so the checkboxes can be read and stamped with
            // their baseline.
            AdjustCheckBoxState();
            var RCCType = GlobalConfig.GetParams("RCCType", "");
            if ("BASE".Equals(RCCType))
            {
                txtModifyTip.Text = "当前正在编辑Windows镜像，无需修改，完成编辑后将自动识别";
                IsMirrorEdit = true;
            }
        }

        private void CommandBinding_MinimizeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void CommandBinding_CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Applies association changes first, then always saves IsJoinExperience. The other three
        /// settings take the notify-and-restart path only when at least one differs from
        /// GlobalConfig; otherwise the window just closes.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var modifyOpenWays = GetModifyOpenWays();
            if(modifyOpenWays.Count>0)
            {
                this.SetDefaultOpenWay(modifyOpenWays);
            }
            GlobalConfig.IsJoinExperience = IsJoinExperience;
            if (!(GlobalConfig.IsAutoShowQrCode == IsAutoShowQrCode && GlobalConfig.IsScreen == IsScreenChecked && GlobalConfig.IsAutoUpdate == IsAutoUpdate))
            {
                // Compared before the assignments below, which would make the two values equal and
                // skip the shortcut.
                if (GlobalConfig.IsScreen != IsScreenChecked)
                {
                    //创建放映或办公的快捷方式到开始菜单
                    UtilsTools.CreateShortcut(IsScreenChecked);
                }

                GlobalConfig.IsAutoShowQrCode = IsAutoShowQrCode;
                GlobalConfig.IsScreen = IsScreenChecked;
                GlobalConfig.IsAutoUpdate = IsAutoUpdate;


                //放映和办公模式切换
                foreach (Window win in Application.Current.Windows)
                {
                    // Hides the tray icon of the first MainWindow found before the restart.
                    if (win is MainWindow) { ((MainWindow)win).NotifyIconSet.Visible = false; break; }
                }
                UtilsTools.LunchMateAddin();
                PipeInterfaces.Instances().SendSyncConfigMsg();
                TipWindow.Show(SR.GetString("Login.Choice.Save"), this, 2, true);
                // Hidden rather than closed so the tip keeps a live owner; the close and restart
                // follow two seconds later.
                this.Hide();
                Task.Delay(2000).ContinueWith(t =>
                {
                    // The continuation runs on a pool thread, so closing the window and restarting
                    // are marshalled back to the UI thread.
                    Dispatcher.Invoke(() =>
                    {
                        this.Close();
                        UtilsTools.Restart(IsScreenChecked);
                    });
                });
            }
            else
            {
                this.Close();
            }
            // Runs after either branch above; -1 means nothing is selected and is ignored. The new
            // index is saved as "IsTest" and takes effect only if the user agrees to exit.
            if (evnCombox.SelectedIndex != -1 && Constants.EnvirType != evnCombox.SelectedIndex)
            {
                Constants.UpdateConfig("IsTest", evnCombox.SelectedIndex.ToString());
                if (MateMessageBox.Show("是否重启？", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Environment.Exit(1);
                }
            }
        }

        /// <summary>
        /// For each entry, true registers the extension's ProgId as the default and false removes
        /// the association; keys not found in ExtensionProgIds are logged and skipped. The shell is
        /// then notified once. "IsSetDefaultOpenWay" is saved as 0 in PC mode, with a notice to the
        /// user, or as 1 in screen mode, and then synced over the pipe.
        /// </summary>
        private void SetDefaultOpenWay(Dictionary<string,bool> modifyOpenWays)
        {
            string exeProgram;
            if(modifyOpenWays.Count>0)
            {
                foreach (var pair in modifyOpenWays)
                {
                    if (Constants.ExtensionProgIds.TryGetValue(pair.Key, out exeProgram))
                    {
                        if (pair.Value)
                        {
                            UtilsTools.SetDefaultExe(pair.Key, exeProgram, false);
                        } 
                        else
                        {
                            BasicUtil.DeleteFileExtsExtensionRegistry(pair.Key, exeProgram, false);
                        }
                    }
                    else
                    {
                        LogUtil.Log.Error($"ExtensionProgIds 列表里无 {pair.Key}");
                    }
                }
                BasicUtil.NotifyChangeExeIconStyle();
                if(!IsScreenChecked)
                {
                    GlobalConfig.UpdateConfig("IsSetDefaultOpenWay", "0");
                    PipeInterfaces.Instances().SendSyncConfigMsg();
                    MateMessageBox.Show(new MsgInfo()
                    {
                        FirstMsg = "提示",
                        SecMsg="当前设备已更改为办公电脑，文档放映文件关联已解除，可选择其他方式来打开文档",
                        OkContent = "我知道了",
                        BtnType = MessageBoxButton.OK,
                        Owner = this
                    });
                }
                else
                {
                    GlobalConfig.UpdateConfig("IsSetDefaultOpenWay", "1");
                    PipeInterfaces.Instances().SendSyncConfigMsg();
                } 
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Clears the entry set in the constructor so it no longer points at a closed window.
            GlobalConfig.SetParams("SetWindow", null);
        }

        public void Show()
        {
            // Restores a minimized window to Normal before showing it, so showing it again brings
            // it back into view.
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;

            base.Show();
        }

        private void ShowPrivacyLink_Click(object sender, RoutedEventArgs e)
        {
            // Opened with no path, so the viewer loads its default file, modal over this window.
            ShowRtbWindow window = new ShowRtbWindow()
            {
                Owner = this
            };
            window.ShowDialog();
        }

        private void Extension_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking a label toggles its matching checkbox: a TextBlock named lblPpt targets
            // chkPpt, matched case-insensitively. The sender must be a TextBlock whose name starts
            // with lbl.
            var chkname = (sender as TextBlock).Name;
            var suggestName = "chk" + chkname.Substring("lbl".Length, chkname.Length - "lbl".Length);
            foreach (UIElement child in this.staExtension.Children)
            {
                var chk = child as CheckBox;
                if (chk != null)
                {
                    if (chk.Name.ToLower() == suggestName.ToLower())
                    {
                        // An indeterminate (null) box becomes checked; otherwise the state flips.
                        chk.IsChecked = chk.IsChecked == null ? true : !chk.IsChecked.GetValueOrDefault();
                    }
                }
            }
        }
    }
}
