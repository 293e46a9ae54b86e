/*
 * A single shared window lists more poems by one author or theme from a local SQLite file, shows
 * one poem in full when its card is clicked, and inserts that poem into another window. FromAuthor
 * and FromTheme reset the list view and run their query on a worker task, which filters out the
 * excluded title and hands the list back to the UI thread through SetPoetryList. A quick click on
 * a card switches to a detail view built from TextBlocks and saves the scroll position so that
 * Back can restore it. The overridden Hide resets the view and fades the window out, and the
 * Closing handler cancels the close so the instance survives. The insert button first tries
 * SearchWindow and then a whiteboard canvas found by type name, and hides the window afterwards.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;
using Com.Zenvelin.Constant;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.Utils;

namespace RG.WPF.Poetry.Controls
{
    /// <summary>
    /// MorePoetryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MorePoetryWindow : Window
    {
        #region 成员变量
        /// <summary>
        /// 用单例实现类对象的唯一性
        /// </summary>
        private static MorePoetryWindow instance = null;

        /// <summary>
        /// 锁住指令
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// The logger is named after the declaring type and records how the insert target was found
        /// and any insert failures.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Vertical offset of the shared scroll viewer in list view, saved when a card opens the
        /// detail view and restored by BackMouseLeftButtonDown.
        /// </summary>
        private double scrollview_offset;
        #endregion

        #region 属性
        /// <summary>
        /// 诗词窗口
        /// </summary>
        public static MorePoetryWindow Instance
        {
            get
            {
                // The lock keeps two threads from each creating a window, but the getter then
                // touches a UI element, so it still has to be called on the UI thread.
                lock (lockObj)
                {
                    // Window_Closed sets instance back to null, so the next access after a real
                    // close builds a new window.
                    if (instance == null)
                    {
                        instance = new MorePoetryWindow();
                    }
                }
                // Every access forces the shared scroll viewer visible, even when the instance
                // already existed.
                instance.scrollviewver_all.Visibility = Visibility.Visible;
                return instance;
            }
        }

        /// <summary>
        /// 诗词窗口
        /// </summary>
        public static MorePoetryWindow Lazy
        {
            // Returns the existing instance without creating one, so callers get null before the
            // first Instance access or after the window has closed.
            get => instance;
        }

        /// <summary>
        /// 中间诗词搜索窗口
        /// </summary>
        public Window SearchWindow { get; set; }

        /// <summary>
        /// 窗口是否处于关闭状态
        /// </summary>
        public bool IsHide { set; get; } = true;

        /// <summary>
        /// A 10 ms opacity fade from 1 to 0 that the overridden Hide starts and Show stops.
        /// </summary>
        private Storyboard close_storyboard;

        /// <summary>
        /// Time of the last mouse-down on the list, which Itemscontrol_all_MouseUp uses to tell a
        /// click from a drag.
        /// </summary>
        private DateTime clickTime = DateTime.Now;

        /// <summary>
        /// 当前选中的第一首诗词
        /// </summary>
        private PoetryInfo selectPoetry;

        /// <summary>
        /// TextBlocks for the title, the dynasty and author line, and each content line of the
        /// selected poem, rebuilt on every card click and used as the detail view's ItemsSource.
        /// </summary>
        private List<TextBlock> poetry_Line = new List<TextBlock>();

        private List<PoetryCardControl> poetry_card_list_content = new List<PoetryCardControl>();

        private BLLPoetryInfo bLLPoetryInfo;

        private BLLPoetryAuthor bLLPoetryAuthor;

        #endregion



        /// <summary>
        /// 构造函数
        /// </summary>
        private MorePoetryWindow()
        {
            InitializeComponent();
            // poetry.db in Constants.LocalFolder is preferred, and the install directory is used
            // only when that file is missing and the directory is set; otherwise the local path is
            // kept even if the file does not exist.
            var sqlite = System.IO.Path.Combine(Constants.LocalFolder, "poetry.db");
            if (!System.IO.File.Exists(sqlite) &&
                !String.IsNullOrEmpty(Constants.InstallMateLuncherDirectory))
            {
                sqlite = System.IO.Path.Combine(Constants.InstallMateLuncherDirectory, "poetry.db");
            }
            // Both data-access objects share this connection string, so author and poem lookups
            // read the same file.
            string connectionString = "Data Source=" + sqlite + ";Version=3";
            bLLPoetryAuthor = new BLLPoetryAuthor(connectionString);
            bLLPoetryInfo = new BLLPoetryInfo(connectionString);
            close_storyboard = new Storyboard();
            DoubleAnimation doubleChange = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(10));
            Storyboard.SetTarget(doubleChange, this);
            Storyboard.SetTargetProperty(doubleChange, new PropertyPath(Window.OpacityProperty));
            close_storyboard.Children.Add(doubleChange);
            // Completion calls base.Hide rather than the overridden Hide, because the override
            // starts this storyboard again and would loop.
            close_storyboard.Completed += (s, e) => { base.Hide(); };
            // Pressing the left button anywhere on the window that is not otherwise handled drags
            // the window.
            MouseLeftButtonDown += (s, e) =>
            {
                this.DragMove();
            };
            // A display change recomputes the window size from the new screen width.
            DpiUtil.DisplaySettingsChanged += DpiUtil_DisplaySettingsChanged;
            // The window starts out hidden, so callers must go through Show.
            base.Hide();
        }


        /// <summary>
        /// 显示作者的更多诗词
        /// </summary>
        /// <param name="author">作者</param>
        public void FromAuthor(string author, string exclude = "", string title = "")
        {
            // Switches back to list view and scrolls to the top before the new results arrive.
            dockpanel_poetry_count.Visibility = Visibility.Visible;
            dockpanel_back.Visibility = Visibility.Collapsed;
            itemscontrol_all.Visibility = Visibility.Visible;
            itemscontrol_poetry.Visibility = Visibility.Collapsed;
            scrollviewver_all.ScrollToVerticalOffset(0);
            // A null or empty title falls back to a generated label containing the author.
            if (title == null || title.Count() == 0)
            {
                this.label_title.Content = "更多“" + author + "”的古诗文";
            }
            else
            {
                this.label_title.Content = title;
            }
            // The query runs off the UI thread, and QuestFromAuthor marshals its result back
            // through the dispatcher.
            Task.Run(() => { QuestFromAuthor(author, exclude); });
        }

        public void FromTheme(string theme, string exclude = "", string title = "")
        {
            // The theme must have at least two comma-separated parts, for example "A,B": the label
            // uses A and B but only A is queried. With one part the method returns without
            // changing anything.
            var themes = theme.Split(',');
            if (themes.Length < 2)
            {
                return;
            }
            dockpanel_poetry_count.Visibility = Visibility.Visible;
            dockpanel_back.Visibility = Visibility.Collapsed;
            itemscontrol_all.Visibility = Visibility.Visible;
            itemscontrol_poetry.Visibility = Visibility.Collapsed;
            scrollviewver_all.ScrollToVerticalOffset(0);
            if (title == null || title.Count() == 0)
            {
                this.label_title.Content = "更多描写“" + themes[0] + "”" + themes[1] + "的古诗文";
            }
            else
            {
                this.label_title.Content = title;
            }
            Task.Run(() => { QuestFromTheme(themes[0], exclude); });
        }

        /// <summary>
        /// 通过作者查询更多诗词
        /// </summary>
        /// <param name="author">作者</param>
        /// <param name="exclude">需要过滤的诗词</param>
        public void QuestFromAuthor(string author, string exclude)
        {
            var poetry_list = bLLPoetryInfo.FindList<string>("Author", author);
            // The loop runs backwards so that RemoveAt does not shift elements that have not been
            // checked yet. An empty exclude exits on the first pass and removes nothing. For
            // titles [X, Y, X] with exclude X, the result is [Y].
            for (int i = poetry_list.Count - 1; i >= 0; i--)
            {
                if (exclude == "")
                {
                    break;
                }
                if (poetry_list[i].Title == exclude)
                {
                    poetry_list.RemoveAt(i);
                }
            }
            // The controls belong to the UI thread and this method runs on a worker task, so the
            // update is queued on the dispatcher.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                SetPoetryList(poetry_list);
            }));
        }

        /// <summary>
        /// 通过作者查询是否存在该作者的其他诗歌
        /// </summary>
        /// <param name="author">作者</param>
        /// <param name="exclude">需要过滤的诗词</param>
        public bool ExistQuestFromAuthor(string author, string exclude)
        {
            // Applies the same title filter as QuestFromAuthor but runs synchronously on the
            // caller's thread and only reports whether any poem remains.
            var poetry_list = bLLPoetryInfo.FindList<string>("Author", author);
            for (int i = poetry_list.Count - 1; i >= 0; i--)
            {
                if (exclude == "")
                {
                    break;
                }
                if (poetry_list[i].Title == exclude)
                {
                    poetry_list.RemoveAt(i);
                }
            }
            return poetry_list.Count > 0;
        }


        /// <summary>
        /// 通过描写作用的实体名查询更多诗词
        /// </summary>
        /// <param name="theme">关联实体</param>
        /// <param name="exclude">需要过滤的诗词</param>
        public void QuestFromTheme(string theme, string exclude)
        {
            // The list comes from FindWorksByTheme, and its entries are filtered by exact title
            // just as in the author query.
            var poetry_list = bLLPoetryInfo.FindWorksByTheme("%", theme);
            for (int i = poetry_list.Count - 1; i >= 0; i--)
            {
                if (exclude == "")
                {
                    break;
                }
                if (poetry_list[i].Title == exclude)
                {
                    poetry_list.RemoveAt(i);
                }
            }
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                SetPoetryList(poetry_list);
            }));
        }

        /// <summary>
        /// 通过描写作用的实体名查询是否存在该类型的其他诗词
        /// </summary>
        /// <param name="theme">关联实体</param>
        /// <param name="exclude">需要过滤的诗词</param>
        public bool ExistQuestFromTheme(string theme, string exclude)
        {
            // Applies the same filter as QuestFromTheme, synchronously, and returns true when at
            // least one poem is left.
            var poetry_list = bLLPoetryInfo.FindWorksByTheme("%", theme);
            for (int i = poetry_list.Count - 1; i >= 0; i--)
            {
                if (exclude == "")
                {
                    break;
                }
                if (poetry_list[i].Title == exclude)
                {
                    poetry_list.RemoveAt(i);
                }
            }
            return poetry_list.Count > 0;
        }
        #region 列表设置
        /// <summary>
        /// 设置更多诗词
        /// </summary>
        /// <param name="poetry_list">诗词列表</param>
        public void SetPoetryList(List<PoetryInfo> poetry_list)
        {
            // A plain List raises no change notifications, so the source is detached before the
            // list is refilled and then reassigned, which makes the ItemsControl rebuild.
            itemscontrol_all.ItemsSource = null;
            poetry_card_list_content.Clear();
            poetry_card_list_content.AddRange(PoetryCardControl.GeneralMorePoetryControlList(poetry_list, ""));
            foreach (var item in poetry_card_list_content)
            {
                // Cards in the list are made non-checkable.
                item.SetCardCheckable(false);
            }
            itemscontrol_all.ItemsSource = poetry_card_list_content;
            // The count shows the number of poems after filtering, for example 12 poems gives
            // "12首".
            label_poetry_count.Text = Convert.ToString(poetry_list.Count) + "首";
        }
        #endregion


        #region 窗体基础方法
        /// <summary>
        /// 窗体核心方法
        /// </summary>
        public new void Show()
        {
            // Stopping the storyboard cancels a fade that is still running, so it cannot hide the
            // window just shown, and also clears the animated opacity.
            close_storyboard.Stop();
            UpdateSize();
            // The window is centred on the screen size from DpiUtil, for example (1920 - 980) / 2
            // = 470 for Left, and is shifted by the owner's position when there is one.
            this.Top = DpiUtil.ActualWindowSize.Height / 2f - this.Height / 2;
            this.Left = DpiUtil.ActualWindowSize.Width / 2f - this.Width / 2;
            if (this.Owner != null)
            {
                this.Top += this.Owner.Top;
                this.Left += this.Owner.Left;
            }

            IsHide = false;
            base.Show();
            Activate();
        }

        /// <summary>
        /// 窗体核心方法
        /// </summary>
        public new void Hide()
        {
            // The view is reset to the list at the top before the fade, so the next Show starts
            // clean.
            IsHide = true;
            itemscontrol_all.ItemsSource = null;
            this.dockpanel_poetry_count.Visibility = Visibility.Visible;
            this.dockpanel_back.Visibility = Visibility.Collapsed;
            itemscontrol_all.Visibility = Visibility.Visible;
            itemscontrol_poetry.Visibility = Visibility.Collapsed;
            scrollviewver_all.ScrollToVerticalOffset(0);
            close_storyboard.Begin();
            if (this.Owner != null)
            {
                this.Owner.Activate();
            }
            // Clearing SearchWindow makes the next insert fall back to the whiteboard lookup
            // unless a caller sets it again.
            SearchWindow = null;
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        public new void Close()
        {
            base.Close();
        }
        #endregion

        #region event
        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            // Calls the overridden Hide so that the view is reset and the window fades out.
            this.Hide();
        }

        private void BackMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.dockpanel_poetry_count.Visibility = Visibility.Visible;
            this.dockpanel_back.Visibility = Visibility.Collapsed;
            itemscontrol_all.Visibility = Visibility.Visible;
            itemscontrol_poetry.Visibility = Visibility.Collapsed;
            // Returns to the scroll position saved when the card was opened, because both views
            // share one scroll viewer.
            scrollviewver_all.ScrollToVerticalOffset(scrollview_offset);
        }

        private void Itemscontrol_MouseDown(object sender, MouseButtonEventArgs e)
        {
            clickTime = System.DateTime.Now;
        }

        private void Itemscontrol_all_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TimeSpan timeSpan = System.DateTime.Now - clickTime;
            PoetryCardControl card = (e.OriginalSource as FrameworkElement).Tag as PoetryCardControl;
            // Only a mouse-up within 200 ms of the mouse-down on an element whose Tag holds a card
            // counts as a click: 150 ms opens the poem, 300 ms is ignored.
            if (card == null || timeSpan.TotalMilliseconds > 200)
            {
                return;
            }
            card.ChangeCheckState();
            this.dockpanel_poetry_count.Visibility = Visibility.Collapsed;
            this.dockpanel_back.Visibility = Visibility.Visible;
            itemscontrol_all.Visibility = Visibility.Collapsed;
            itemscontrol_poetry.Visibility = Visibility.Visible;
            PoetryInfo poetry = card.Poetry;
            this.selectPoetry = poetry;
            this.itemscontrol_poetry.ItemsSource = null;
            poetry_Line.Clear();
            // Thickness is a struct, so each assignment to Margin copies it, and changing the
            // shared variable later does not affect blocks already built.
            Thickness margin = new Thickness();
            TextBlock title_textblock = new TextBlock()
            {
                Text = poetry.Title,
                FontSize = 48,
                LineHeight = 72,
                FontWeight = FontWeights.Bold,
                FontFamily = this.FindResource("text_font") as FontFamily
            };
            margin.Top = 0;
            margin.Bottom = 6;
            title_textblock.Margin = margin;
            title_textblock.HorizontalAlignment = HorizontalAlignment.Center;
            poetry_Line.Add(title_textblock);
            TextBlock subtitle_textblock = new TextBlock()
            {
                Text = poetry.Dynasty + "·" + poetry.Author,
                FontSize = 24,
                LineHeight = 36,
                HorizontalAlignment = HorizontalAlignment.Center,
                FontFamily = this.FindResource("text_font") as FontFamily
            };
            margin.Top = 6;
            margin.Bottom = 12;
            subtitle_textblock.Margin = margin;
            poetry_Line.Add(subtitle_textblock);
            // Each line of the content separated by '\n' becomes its own wrapping TextBlock with
            // every '@' removed.
            string[] contens = poetry.Content.Split('\n');
            for (int i = 0; i < contens.Length; i++)
            {
                TextBlock content_textblock = new TextBlock()
                {
                    Text = contens[i].Replace("@", ""),
                    FontSize = 36,
                    FontFamily = this.FindResource("text_font") as FontFamily,
                    LineHeight = 54,
                    TextWrapping = TextWrapping.Wrap,
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                margin.Top = 0;
                margin.Bottom = 12;
                content_textblock.Margin = margin;
                poetry_Line.Add(content_textblock);
            }
            this.itemscontrol_poetry.ItemsSource = this.poetry_Line;
            // The list offset is saved before scrolling to the top, so Back can return to the
            // clicked card's position.
            scrollview_offset = this.scrollviewver_all.VerticalOffset;
            this.scrollviewver_all.ScrollToVerticalOffset(0);
        }

        private void DpiUtil_DisplaySettingsChanged(object sender, EventArgs e)
        {
            UpdateSize();
        }

        private void UpdateSize()
        {
            DpiUtil.UpdateActualWindowSize();
            // The scale is the screen width over 1920: a 2560-pixel-wide screen gives about 1.333
            // and a window of about 1307 × 888.
            var dpi = DpiUtil.ActualWindowSize.Width / 1920d;
            this.Width = 980 * dpi;
            this.Height = 666 * dpi;
        }

        #endregion

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close keeps the single instance alive. The window is hidden directly,
            // without the fade or the view reset done by the overridden Hide.
            e.Cancel = true;
            IsHide = true;
            base.Hide();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // 将单例置空
            instance = null;
        }

        private void Button_insert_Click(object sender, RoutedEventArgs e)
        {
            string errString = string.Empty;
            // A search window set by the caller gets first choice. DynamicInsertPoetry is bound at
            // run time, so a missing method raises RuntimeBinderException, which is logged.
            if (SearchWindow != null)
            {
                log.Info("SearchWindow  有");
                try
                {
                    dynamic searchWindow = SearchWindow;
                    searchWindow.DynamicInsertPoetry(selectPoetry, new PoetryCardControl
                    {
                        Poetry = selectPoetry
                    }.GetAuthorbyPoetry(selectPoetry));
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException ex)
                {
                    errString = "找不到插入函数" + ex.Message;
                }
                catch (Exception ex)
                {
                    errString = ex.Message;
                }
            }
            else
            {
                // Without a search window, the target is the owner, or else the first open window
                // whose type name contains one of the three strings.
                Window topWindow = Owner;
                if (topWindow == null)
                {
                    foreach (Window window in Application.Current.Windows)
                    {
                        var windowFullName = window.GetType().FullName;
                        if (windowFullName.Contains("ShowWindow") ||
                            windowFullName.Contains("WhiteBoardWindow") ||
                            windowFullName.Contains("AppInteraction.Windows"))
                        {
                            topWindow = window;
                            log.Error("MorePoetryWindow owner is NULL , 找到白板窗体为 " + windowFullName);
                            break;
                        }
                    }
                }
                if (topWindow == null)
                {
                    errString = "找不到对应窗体";
                }
                else
                {
                    // The first Canvas child whose type name contains WhiteBoardCanvas receives
                    // the poem through a run-time-bound ShowPoetrys call.
                    var canvasChild = from x in ControlsTool.GetChildObjects<Canvas>(topWindow)
                                      where x.GetType().FullName.Contains("WhiteBoardCanvas")
                                      select x;
                    if (!canvasChild.Any())
                    {
                        errString = "找不到白板 + Owner is ";
                        errString += topWindow.GetType().FullName;
                    }
                    else
                    {
                        var inkCanvas = canvasChild.First();
                        if (inkCanvas != null)
                        {
                            //执行
                            try
                            {
                                List<PoetryCardControl> list = new List<PoetryCardControl>();
                                PoetryCardControl poetryCardControl = new PoetryCardControl()
                                {
                                    Poetry = selectPoetry,
                                };
                                // The author is set on the card explicitly before the card is
                                // passed on in a one-item list.
                                poetryCardControl.Author = poetryCardControl.GetAuthorbyPoetry(selectPoetry);
                                list.Add(poetryCardControl);
                                dynamic dynamicInkCanvas = inkCanvas;
                                dynamicInkCanvas.ShowPoetrys(list);
                            }
                            catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException ex)
                            {
                                errString = "找不到插入函数" + ex.Message;
                            }
                            catch (Exception ex)
                            {
                                errString = ex.Message;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
            // Errors are only logged, and the window hides in every path except the early return.
            if (!String.IsNullOrEmpty(errString))
            {
                log.Error(errString);
            }
            Hide();
        }
    }
}
