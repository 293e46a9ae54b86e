/*
 * Window that lists the schools the bound user has joined, shows their count in the title and lets
 * the user leave a school. Each school's toggle button moves a shared exit popup onto itself;
 * choosing exit shows a confirmation and, on OK, sends an "ExitSchool" request over the named
 * pipe. The outcome arrives later through the static ShowExitResult, which falls back to the most
 * recently constructed window, kept in _instance under _lock, as owner. Mouse, wheel and popup
 * handlers keep the toggle states in step with the popup and let the window be dragged from empty
 * areas.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.VelriVan.Windows
{
    /// <summary>
    /// JoinedSchoolWindow.xaml 的交互逻辑
    /// </summary>
    public partial class JoinedSchoolWindow : Window
    {
        /// <summary>
        /// Guards writes to _instance in the constructor and OnClosed; ShowExitResult reads it
        /// without the lock.
        /// </summary>
        private static readonly object _lock = new object();
        private static JoinedSchoolWindow _instance;

        private UserModel _user;

        public JoinedSchoolWindow()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            // Sets the title to a count of 0 before any DataContext is bound, since _user is still
            // null.
            OnSchoolCollectionChanged(null, null);
            lock (_lock)
            {
                _instance = this;
            }
        }

        /// <summary>
        /// On OK the request is only sent; success or failure comes back later through
        /// ShowExitResult. Cancelling sends nothing.
        /// </summary>
        public static void ShowExitDialog(Window owner, SchoolModel school)
        {
            if (MateMessageBox.Show(new MsgInfo
            {
                FirstMsg = "确定退出学校吗?",
                SecMsg = "退出后您在\"" + school.SchoolName + "\"具备的权限将同时取消",
                IsShowDialog = true,
                OkContent = "确定退出",
                Owner = owner,
                CancleContent = "取消"
            }) == MessageBoxResult.OK)
            {
                LogUtil.Log.Debug("用户确认取消退出学校");
                PipeInterfaces.Instances().SendEditUserInfo("ExitSchool", school.Id, "", null);
                return;
            }
            LogUtil.Log.Debug("用户手动取消了退出学校");
        }

        /// <summary>
        /// Dispatcher.Invoke runs the UI work on the application's UI thread, so callers on other
        /// threads can use it. A null school is logged and ignored. Success shows a tip over the
        /// parent window. Failure shows the super-admin message with the mask visible, and hides
        /// the mask once the modal box closes.
        /// </summary>
        public static void ShowExitResult(bool isSuccessed, SchoolModel school, Window owner = null)
        {
            if (school == null)
            {
                LogUtil.Log.Debug("ShowExitResult school is null");
                return;
            }
            Window parent = owner ?? _instance;
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (isSuccessed)
                {
                    TipWindow.Show("已退出" + school.SchoolName, parent, 3, true, 0, 0);
                    return;
                }
                if (_instance != null)
                {
                    _instance.bdrMask.Visibility = Visibility.Visible;
                }

                MateMessageBox.Show(new MsgInfo
                {
                    FirstMsg = "退出失败",
                    SecMsg = "您是" + school.SchoolName + "的超级管理员，不可以直接退出学校。\r\n\r\n如需退出，请至MOC云管平台\r\n转移超级管理员权限后再试。\r\n平台网址：https://admin-console.example",
                    OkContent = "知道了",
                    Owner = parent,
                    Width = (double)430f,
                    Height = (double)343f,
                    SecLineHeight = (double)21f,
                    BtnType = MessageBoxButton.OK
                });
                if (_instance != null)
                {
                    _instance.bdrMask.Visibility = Visibility.Hidden;
                }
            });
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old user's Schools to the new one, so
        /// title updates follow the current user only.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UserModel oldVal = e.OldValue as UserModel;
            if (oldVal != null && oldVal.Schools != null)
            {
                oldVal.Schools.CollectionChanged -= OnSchoolCollectionChanged;
            }
            UserModel newVal = e.NewValue as UserModel;
            if (newVal != null)
            {
                _user = newVal;
                OnSchoolCollectionChanged(null, null);
                if (newVal.Schools != null)
                {
                    newVal.Schools.CollectionChanged += OnSchoolCollectionChanged;
                }
            }
        }

        private void OnSchoolCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A null user or HasJoinedSchool false gives 0; otherwise Schools.Count, so three
            // schools give the title 已加入的学校（3）.
            int schoolCount = this._user == null ? 0 : this._user.HasJoinedSchool ? this._user.Schools.Count : 0;
            this.Title = string.Format("已加入的学校（{0}）",schoolCount);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowUtil.HideOnAltTab(this);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Lets a left-button press anywhere not handled by a child drag the borderless window.
            DragMove();
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // Stylus presses are left to the normal handling.
            if (IsStylusOver)
            {
                return;
            }
            // A press on the bare ScrollViewer area is marked handled and starts a drag instead of
            // reaching the scroller.
            if (e.OriginalSource is ScrollViewer)
            {
                e.Handled = true;
                DragMove();
            }
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            // Scrolling would leave the popup detached from its button, so it is closed and its
            // toggle unchecked first.
            if (exitPopup.IsOpen)
            {
                ToggleButton btn = exitPopup.PlacementTarget as ToggleButton;
                if (btn != null)
                {
                    btn.IsChecked = false;
                }
                exitPopup.IsOpen = false;
            }
            scroller.Focus();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            lock (_lock)
            {
                // Cleared only if no newer window has replaced this one.
                if (_instance == this)
                {
                    _instance = null;
                }
            }
        }

        private void BtnSchoolMore_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton btn = sender as ToggleButton;
            if (btn != null)
            {
                // A second click on the same button closes the popup; clicking another school's
                // button moves the popup to it.
                if (exitPopup.PlacementTarget == btn)
                {
                    exitPopup.IsOpen = false;
                    exitPopup.PlacementTarget = null;
                    btn.IsChecked = false;
                }
                else
                {
                    exitPopup.PlacementTarget = btn;
                    exitPopup.IsOpen = true;
                }
            }
        }

        private void BtnExitSchool_Click(object sender, RoutedEventArgs e)
        {
            // The school comes from the DataContext of the button the popup is attached to.
            ButtonBase btn = exitPopup.PlacementTarget as ButtonBase;
            if (btn != null)
            {
                SchoolModel school = btn.DataContext as SchoolModel;
                if (school != null)
                {
                    // The mask stays visible while the modal confirmation is open and is hidden
                    // once it returns.
                    bdrMask.Visibility = Visibility.Visible;
                    ShowExitDialog(this, school);
                    bdrMask.Visibility = Visibility.Hidden;
                }
            }
            // Closed whether or not a school was found.
            exitPopup.IsOpen = false;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ExitPopup_Closed(object sender, EventArgs e)
        {
            ToggleButton btn = exitPopup.PlacementTarget as ToggleButton;
            if (btn != null)
            {
                Point p = Mouse.GetPosition(btn);
                // The toggle is unchecked only when the mouse is outside the button's bounds; for
                // example, a point at (-5, 10) counts as outside. When the mouse is over the
                // button, the unchecking is left to BtnSchoolMore_Click.
                if (p.X < 0 || p.Y < 0 || p.X > btn.RenderSize.Width || p.Y > btn.RenderSize.Height)
                {
                    btn.IsChecked = false;
                    exitPopup.PlacementTarget = null;
                }
            }
        }
    }
}
