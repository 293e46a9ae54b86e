/*
 * A window that lists the schools a user has joined and lets them leave one. Its DataContext is
 * expected to be a UserModel. The title shows the joined-school count and is refreshed whenever
 * that user's Schools collection changes. A per-row toggle opens one shared exit popup; its exit
 * button asks for confirmation and sends an ExitSchool request through the pipe. ShowExitResult
 * shows the outcome of such a request. The latest window is kept in a static field so the static
 * methods can reach it, and the field is cleared when that window closes.
 */
using Com.Zenvelin.DataModel;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Com.Zenvelin.Language.Lang;
using Com.Zenvelin.Component.TipWindows;
using static Com.Zenvelin.Utils.LogUtil;

namespace Com.Zenvelin.VelriVan.Windows {
    /// <summary>
    /// 已加入的学校
    /// </summary>
    public partial class JoinedSchoolWindow : Window {
        /// <summary>
        /// The latest constructed window, guarded by _lock; ShowExitResult uses it as the default
        /// owner and to show its mask.
        /// </summary>
        static JoinedSchoolWindow _instance;
        static readonly object _lock = new object();
        static readonly double WindowWidth = 650;
        static readonly double WindowHeight = 436;
        private UserModel _user;

        public JoinedSchoolWindow() {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            // Sets the title to a count of 0 before any DataContext exists, because _user is still
            // null.
            OnSchoolCollectionChanged(null, null);
            lock (_lock) {
                _instance = this;
            }
        }

        public static void ShowExitDialog(Window owner, SchoolModel school) {
            MsgInfo info = new MsgInfo {
                FirstMsg = "确定退出学校吗?",
                SecMsg = "退出后您在\"" + school.SchoolName + "\"具备的权限将同时取消",
                IsShowDialog = true,
                OkContent = "确定退出",
                Owner = owner,
                CancleContent = "取消"
            };

            // Blocks on the confirmation box; only OK sends the ExitSchool edit with the school id
            // and an empty value.
            if (MateMessageBox.Show(info) == MessageBoxResult.OK) {
                LogUtil.Log.Debug("用户确认取消退出学校");
                PipeInterfaces.Instances().SendEditUserInfo("ExitSchool", school.Id, "");
            } else {
                LogUtil.Log.Debug("用户手动取消了退出学校");
            }
        }

        public static void ShowExitResult(bool isSuccessed, SchoolModel school, Window owner = null) {
            if (school == null) {
                LogUtil.Log.Debug("ShowExitResult school is null");
                return;
            }

            // The owner falls back to the latest window and is null when none is open.
            // Dispatcher.Invoke lets this method be called from any thread.
            Window parent = owner ?? _instance;
            Application.Current.Dispatcher.Invoke(() => {

                if (isSuccessed) {
                    TipWindow.Show("已退出" + school.SchoolName, parent);
                } else {
                    // On failure the mask is shown while the modal message is open and hidden
                    // after it returns.
                    if (_instance != null) {
                        _instance.bdrMask.Visibility = Visibility.Visible;
                    }

                    MsgInfo info = new MsgInfo {
                        FirstMsg = "退出失败",
                        SecMsg = "您是" + school.SchoolName + "的超级管理员，不可以直接退出学校。\r\n\r\n如需退出，请至MOC云管平台\r\n转移超级管理员权限后再试。\r\n平台网址：https://moc.example",
                        OkContent = "知道了",
                        Owner = parent,
                        Width = 430,
                        Height = 343,
                        SecLineHeight = 21,
                        BtnType = MessageBoxButton.OK
                    };
                    MateMessageBox.Show(info);
                    if (_instance != null) {
                        _instance.bdrMask.Visibility = Visibility.Hidden;
                    }
                }
            });
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Unsubscribes from the previous user's collection so a replaced user no longer
            // updates the title.
            if (e.OldValue is UserModel old && old.Schools != null) {
                old.Schools.CollectionChanged -= OnSchoolCollectionChanged;
            }

            // A new value that is not a UserModel leaves _user as it was, with no new
            // subscription.
            if (e.NewValue is UserModel user) {
                _user = user;
                OnSchoolCollectionChanged(null, null);
                if (user.Schools != null) {
                    user.Schools.CollectionChanged += OnSchoolCollectionChanged;
                }
            }
        }

        void OnSchoolCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            // Shows 0 when there is no user or HasJoinedSchool is false; otherwise it shows the
            // Schools count, e.g. three schools give 已加入的学校（3）.
            int count = _user == null ? 0 : (_user.HasJoinedSchool ? _user.Schools.Count : 0);
            Title = string.Format("已加入的学校（{0}）", count);
        }

        void OnLoaded(object sender, RoutedEventArgs e) {
            WindowUtil.HideOnAltTab(this);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonDown(e);
            // Left presses that reach the window drag it.
            DragMove();
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseLeftButtonDown(e);

            if (this.IsStylusOver) {
                //这个标记可以确定触发事件的设备是笔
                return;
            }

            // A press on the bare ScrollViewer background drags the window and is marked handled,
            // so the scroller does not process it.
            if (e.OriginalSource is ScrollViewer) {
                e.Handled = true;
                DragMove();
            }
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e) {
            base.OnPreviewMouseWheel(e);
            // Any wheel movement closes an open exit popup and unchecks its toggle, then gives
            // focus to the scroller.
            if (exitPopup.IsOpen) {
                if (exitPopup.PlacementTarget is ToggleButton btn) {
                    btn.IsChecked = false;
                }

                exitPopup.IsOpen = false;
            }

            scroller.Focus();
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            lock (_lock) {
                // Clears the static only while it still points to this window, so closing an older
                // window leaves a newer one registered.
                if (_instance == this) {
                    _instance = null;
                }
            }
        }

        private void BtnSchoolMore_Click(object sender, RoutedEventArgs e) {
            if (sender is ToggleButton btn) {
                // A second click on the same toggle closes the popup and clears its target; a
                // toggle on another row moves the popup there.
                if (exitPopup.PlacementTarget == btn) {
                    exitPopup.IsOpen = false;
                    exitPopup.PlacementTarget = null;
                    btn.IsChecked = false;
                } else {
                    exitPopup.PlacementTarget = btn;
                    exitPopup.IsOpen = true;
                }
            }
        }

        private void BtnExitSchool_Click(object sender, RoutedEventArgs e) {
            if (exitPopup.PlacementTarget is ButtonBase btn) {
                if (btn.DataContext is SchoolModel school) {
                    // The mask stays visible while the modal confirmation is open and is hidden
                    // after it returns.
                    bdrMask.Visibility = Visibility.Visible;
                    ShowExitDialog(this, school);
                    bdrMask.Visibility = Visibility.Hidden;
                }
            }

            // Closes the popup whether or not a school was found.
            exitPopup.IsOpen = false;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void ExitPopup_Closed(object sender, EventArgs e) {
            if (exitPopup.PlacementTarget is ToggleButton toggle) {

                Point p = Mouse.GetPosition(toggle);
                // The toggle is reset only when the pointer is outside it, e.g. p = (-3, 10) is
                // left of the button. A pointer over the toggle leaves it to BtnSchoolMore_Click
                // for the same click.
                if (p.X < 0 || p.Y < 0 || (p.X > toggle.RenderSize.Width || p.Y > toggle.RenderSize.Height)) {
                    toggle.IsChecked = false;
                    exitPopup.PlacementTarget = null;
                }
            }
        }
    }
}
