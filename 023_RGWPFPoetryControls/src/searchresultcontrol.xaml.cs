/*
 * Shows the results of a poetry keyword search in four card lists (authors, titles, themes,
 * imagery), backed by a SQLite database, and tracks which poem cards the user has checked. A
 * search starts from DoSearchWithTimer, which waits 1200 ms after the last call, or from
 * DoSearchWithoutTimer; both lead to OnSearching, which runs the four database queries on a
 * background task and marshals each result list back to the UI thread through the Set*List
 * methods. Four completion flags decide in SearchCompleted when the loading box closes; each is
 * set when its list comes back empty or when its items control reaches a nonzero height. Clicking
 * an author card switches to a detail view of that author's works. Checking poem cards fills a
 * shared selection list that is reported through the SelectItemChange and CheckAll events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.SQLite.Model;
using RG.WPF.Poetry.Controls.Enum;
using Timer = System.Timers.Timer;

namespace RG.WPF.Poetry.Controls
{
    /// <summary> 搜索结果列表页 用户控件 </summary>
    public partial class SearchResultControl : UserControl
    {
        #region 成员变量

        /// <summary> 选择的卡片 </summary>
        private PoetryCardControl selected_item;

        /// <summary> 作者数据表管理操作类 </summary>
        private BLLPoetryAuthor bLLPoetryAuthor;

        /// <summary> 诗词数据表管理操作类 </summary>
        private BLLPoetryInfo bLLPoetryInfo;

        /// <summary> ScrollView 滚动高度 </summary>
        private double scrollview_offset;

        /// <summary> 拥有者 </summary>
        private FrameworkElement owner;

        /// <summary> 作者搜索结果标志 </summary>
        private bool searchAuthorComplete = false;

        /// <summary> 标题搜索结果标志 </summary>
        private bool searchPoetryComplete = false;

        /// <summary> 主题搜索结果标志 </summary>
        private bool searchThemeComplete = false;

        /// <summary> 意向搜索结果标志 </summary>
        private bool searchImageComplete = false;

        #endregion 成员变量

        #region 属性

        /// <summary> 作者卡片列表（作者搜索） </summary>
        private List<PoetryCardControl> poetry_card_list_author = new List<PoetryCardControl>();

        /// <summary> 选择的诗词卡片列表 </summary>
        public List<PoetryCardControl> Select_Cards
        {
            // Returns and replaces the live selection list itself; OnSelectCardChange and the
            // Set*List methods keep editing whatever list this field holds, so a list assigned
            // here becomes the one they change.
            get { return poetry_select_card_list; }
            set { poetry_select_card_list = value; }
        }

        /// <summary> 主题卡片列表 </summary>
        public List<PoetryCardControl> Theme_Cards
        {
            // Exposes the theme result list by reference; the theme items control was bound in the
            // constructor, so a list assigned here is shown only once SetThemeList assigns
            // ItemsSource again.
            get { return poetry_card_list_theme; }
            set { poetry_card_list_theme = value; }
        }

        /// <summary> 诗词卡片列表 </summary>
        public List<PoetryCardControl> Poetry_Cards
        {
            // Same by-reference access for the title-search list that itemscontrol_poetry is bound
            // to.
            get { return poetry_card_list_poetry; }
            set { poetry_card_list_poetry = value; }
        }

        /// <summary> 诗词卡片列表（标题搜索） </summary>
        private List<PoetryCardControl> poetry_card_list_poetry = new List<PoetryCardControl>();

        /// <summary> 诗词卡片列表（主题搜索） </summary>
        private List<PoetryCardControl> poetry_card_list_theme = new List<PoetryCardControl>();

        /// <summary> 诗词卡片列表（意向搜索） </summary>
        private List<PoetryCardControl> poetry_card_list_image = new List<PoetryCardControl>();

        /// <summary> 选择的卡片队列 </summary>
        private List<PoetryCardControl> poetry_select_card_list = new List<PoetryCardControl>();

        /// <summary> 诗词卡片列表（展开作者诗词） </summary>
        private List<PoetryCardControl> poetry_card_list_author_poetry = new List<PoetryCardControl>();

        /// <summary> 搜索关键词 </summary>
        private string keyword = "";

        /// <summary> 搜索定时器 </summary>
        private Timer search_timer = new Timer();

        /// <summary> 点击时间 </summary>
        private DateTime clickTime = DateTime.Now;

        /// <summary> 选择项变更事件 </summary>
        public event SelectItemChangeHandler SelectItemChange;

        /// <summary> 点击选择项结束事件 </summary>
        public event CheckAllHandler CheckAll;

        /// <summary> 选择框可见性变更事件 </summary>
        public event AllCheckVisibleHandler AllCheckVisible;

        #endregion 属性

        #region 委托

        /// <summary> 点击卡片结束事件 </summary>
        /// <param name="poetry_cards">诗词卡片列表</param>
        public delegate void SelectItemChangeHandler(List<PoetryCardControl> poetry_cards);

        /// <summary> 点击卡片结束事件 </summary>
        /// <param name="isCheck">勾选状态</param>
        public delegate void CheckAllHandler(bool isCheck);

        /// <summary> 选择框可见性变更事件 </summary>
        /// <param name="isVisible">是否可见</param>
        public delegate void AllCheckVisibleHandler(bool isVisible);

        #endregion 委托

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="owner">拥有者</param>
        /// <param name="dbName">数据库文件</param>
        public SearchResultControl(FrameworkElement owner, string dbName)
        {
            InitializeComponent();

            // The owner is the element the loading box is shown over in OnSearching.
            this.owner = owner;

            //初始化定时器
            search_timer.Interval = 1200;
            // With AutoReset false the timer fires once per Start, so each DoSearchWithTimer call
            // leads to at most one search.
            search_timer.AutoReset = false;
            // Elapsed runs on a thread-pool thread, so OnSearching, which changes controls, is
            // marshalled to the UI thread with a blocking Dispatcher.Invoke.
            search_timer.Elapsed += delegate(object s, ElapsedEventArgs e)
            {
                this.Dispatcher.Invoke(delegate
                {
                    OnSearching();
                });
            };

            // Both data-access objects share one SQLite connection string built from the database
            // file path; for example, dbName "poetry.db" gives "Data Source=poetry.db;Version=3".
            string ConnectionString = "Data Source=" + dbName + ";Version=3";
            bLLPoetryAuthor = new BLLPoetryAuthor(ConnectionString);
            bLLPoetryInfo = new BLLPoetryInfo(ConnectionString);

            //绑定数据源
            itemscontrol_author.ItemsSource = poetry_card_list_author;
            // The lists are bound by reference; later Set*List calls edit them in place and
            // reassign ItemsSource, since a plain List raises no change notifications.
            itemscontrol_poetry.ItemsSource = poetry_card_list_poetry;
            itemscontrol_theme.ItemsSource = poetry_card_list_theme;
            itemscontrol_image.ItemsSource = poetry_card_list_image;

            //牵制单击TAB页穿透
            this.MouseDown += delegate(object s, MouseButtonEventArgs e)
                                    {
                                        // Marking every mouse-down as handled stops the event from
                                        // bubbling to the tab pages behind this control.
                                        e.Handled = true;
                                    };
        }

        #endregion 构造函数

        #region 成员方法

        /// <summary>
        /// 设置作者卡片列表
        /// </summary>
        /// <param name="author_list">作者列表（诗词列表序号对应）</param>
        /// <param name="works_count_list">作者作品数量列表（诗词列表序号对应）</param>
        /// <param name="keyword">关键词</param>
        public void SetAuthorList(List<PoetryAuthor> author_list,List<int> works_count_list, string keyword = "")
        {
            // A null or empty result counts as a finished author search at once, because no cards
            // will be laid out to raise Itemscontrol_author_SizeChanged.
            if (author_list == null || author_list.Count == 0)
            {
                searchAuthorComplete = true;
                SearchCompleted();
                // ItemsSource is set to null after SearchCompleted, and the backing list is
                // cleared.
                itemscontrol_author.ItemsSource = null;
                poetry_card_list_author.Clear();
                label_author.Visibility = Visibility.Hidden;
                return;
            }
            // With results, the flag stays false until Itemscontrol_author_SizeChanged sees the
            // control take a nonzero height after layout.
            searchAuthorComplete = false;
            label_author.Visibility = Visibility.Visible;
            poetry_card_list_author.Clear();
            // Author cards are not subscribed to CheckChange, so they never enter the selection
            // list; clicks on them reach ChangeSelectItem through Itemscontrol_MouseUp.
            poetry_card_list_author.AddRange(PoetryCardControl.GeneralAuthorControlList(author_list, works_count_list, keyword));
            itemscontrol_author.ItemsSource = poetry_card_list_author;
        }

        /// <summary>
        /// 设置诗词卡片列表
        /// </summary>
        /// <param name="poetry_list">诗词列表</param>
        /// <param name="keyword">关键词</param>
        public void SetPoetryList(List<PoetryInfo> poetry_list, string keyword = "")
        {
            // Same empty-result rule as SetAuthorList, here for the title-search flag.
            if (poetry_list == null || poetry_list.Count == 0)
            {
                searchPoetryComplete = true;
                SearchCompleted();
                itemscontrol_poetry.ItemsSource = null;
                poetry_card_list_poetry.Clear();
                label_poetry.Visibility = Visibility.Hidden;
                return;
            }
            searchPoetryComplete = false;
            label_poetry.Visibility = Visibility.Visible;

            // Cards about to be discarded are first dropped from the selection list, so it keeps
            // no cards that are no longer shown.
            foreach (PoetryCardControl p in poetry_card_list_poetry)
            {
                if (poetry_select_card_list.Contains(p)) 
                {
                    poetry_select_card_list.Remove(p);
                }
            }

            poetry_card_list_poetry.Clear();
            // Each new card reports its check changes to OnSelectCardChange, which maintains the
            // selection list and the select-all state.
            foreach (PoetryCardControl strCtr in PoetryCardControl.GeneralPoetryControlList(poetry_list, keyword))
            {
                strCtr.CheckChange += OnSelectCardChange;
                poetry_card_list_poetry.Add(strCtr);
            }
            itemscontrol_poetry.ItemsSource = poetry_card_list_poetry;
        }

        /// <summary>
        /// 设置主题卡片列表
        /// </summary>
        /// <param name="poetry_list">诗词列表</param>
        /// <param name="keyword">关键词</param>
        public void SetThemeList(List<PoetryInfo> poetry_list, string keyword = "")
        {
            // Mirrors SetPoetryList for the theme list, its label and its flag.
            if (poetry_list == null || poetry_list.Count == 0)
            {
                searchThemeComplete = true;
                SearchCompleted();
                itemscontrol_theme.ItemsSource = null;
                poetry_card_list_theme.Clear();
                label_theme.Visibility = Visibility.Hidden;
                return;
            }
            searchThemeComplete = false;
            label_theme.Visibility = Visibility.Visible;

            foreach (PoetryCardControl p in poetry_card_list_theme)
            {
                if (poetry_select_card_list.Contains(p))
                {
                    poetry_select_card_list.Remove(p);
                }
            }

            poetry_card_list_theme.Clear();
            foreach (PoetryCardControl strCtr in PoetryCardControl.GeneralPoetryControlList(poetry_list, keyword))
            {
                strCtr.CheckChange += OnSelectCardChange;
                poetry_card_list_theme.Add(strCtr);
            }
            itemscontrol_theme.ItemsSource = poetry_card_list_theme;
        }

        /// <summary>
        /// 设置图片卡片列表
        /// </summary>
        /// <param name="poetry_list">诗词列表</param>
        /// <param name="keyword">关键词</param>
        public void SetImageList(List<PoetryInfo> poetry_list, string keyword = "")
        {
            // Mirrors SetPoetryList for the imagery list, its label and its flag.
            if (poetry_list == null || poetry_list.Count == 0)
            {
                searchImageComplete = true;
                SearchCompleted();
                itemscontrol_image.ItemsSource = null;
                poetry_card_list_image.Clear();
                label_image.Visibility = Visibility.Hidden;
                return;
            }
            searchImageComplete = false;
            label_image.Visibility = Visibility.Visible;

            foreach (PoetryCardControl p in poetry_card_list_image)
            {
                if (poetry_select_card_list.Contains(p))
                {
                    poetry_select_card_list.Remove(p);
                }
            }

            poetry_card_list_image.Clear();
            foreach (PoetryCardControl strCtr in PoetryCardControl.GeneralPoetryControlList(poetry_list, keyword))
            {
                strCtr.CheckChange += OnSelectCardChange;
                poetry_card_list_image.Add(strCtr);
            }
            itemscontrol_image.ItemsSource = poetry_card_list_image;
        }

        /// <summary>
        /// 设置作者详细（作品列表）列表
        /// </summary>
        /// <param name="poetry_list">诗词列表</param>
        public void SetAutherPoetryList(List<PoetryInfo> poetry_list)
        {
            // ItemsSource is detached before the list is rebuilt and attached afterwards, so the
            // control re-reads the new cards; these cards are built with an empty keyword and set
            // no completion flag.
            itemscontrol_author_detail.ItemsSource = null;
            poetry_card_list_author_poetry.Clear();
            poetry_card_list_author_poetry.AddRange(PoetryCardControl.GeneralPoetryControlList(poetry_list, ""));

            foreach (PoetryCardControl strCtr in poetry_card_list_author_poetry)
            {
                // Works cards join the selection through OnSelectCardChange, but they are not
                // counted in its totalCount and are not touched by OnSelectAllChange.
                strCtr.CheckChange += OnSelectCardChange;
            }
            itemscontrol_author_detail.ItemsSource = poetry_card_list_author_poetry;
        }

        /// <summary>
        /// 切换选择状态
        /// </summary>
        /// <param name="selected_item_new">选择的项</param>
        public void ChangeSelectItem(PoetryCardControl selected_item_new)
        {
            // Author cards open the detail view instead of toggling selection. The current
            // selection is cleared, the scroll position is saved for AuthorBackButtonClick, and
            // the heading shows the name plus the works count; an author with 12 works shows
            // "name（ 12首 ）".
            if (selected_item_new.Card_Type == CARDTYPE.AUTHOR)
            {
                ClearSelectItem();
                selected_item_new.ChangeCheckState();

                grid_search_result_all.Visibility = Visibility.Hidden;
                grid_search_result_author.Visibility = Visibility.Visible;
                dockpanel_back_button.Visibility = Visibility.Visible;
                scrollview_offset = scrollview.VerticalOffset;
                string author_name = selected_item_new.Author.Name;
                textblock_author_name.Text = author_name;
                textblock_author_name.Text += "（ " + Convert.ToString(selected_item_new.Works_Count) + "首 ）";
                // The works query runs here on the calling thread, and its cards are applied later
                // through the dispatcher.
                QuestPoetryListByAuthor(author_name);

                return;
            }

            // Clicking the poem card that is already selected only forgets it; that card is not
            // toggled back here.
            if (selected_item_new == selected_item)
            {
                selected_item = null;
                return;
            }
            // Switching to another card toggles the old card's check state before the new card is
            // stored as selected_item.
            if (selected_item != null)
            {
                selected_item.ChangeCheckState();
            }
            selected_item = selected_item_new;
            // The author record is loaded lazily on first selection, by matching the poem's Author
            // text against the Name column.
            if (selected_item.Author == null)
            {
                selected_item.Author = bLLPoetryAuthor.Find("Name", selected_item.Poetry.Author);
            }
            
        }

        /// <summary>
        /// 清除选择状态
        /// </summary>
        public void ClearSelectItem()
        {
            // Unchecks the single clicked card, then every card in the selection list, and then
            // empties the author works list.
            if (selected_item != null)
            {
                selected_item.ChangeCheckState();
            }
            selected_item = null;

            // A copy is iterated so the loop is unaffected if unchecking a card removes it from
            // poetry_select_card_list through OnSelectCardChange.
            List<PoetryCardControl> poetrys = new List<PoetryCardControl>();
            poetrys.AddRange(poetry_select_card_list);
            poetrys.ForEach(p => { p.SetCardCheck(false); });

            poetry_card_list_author_poetry.Clear();
        }

        /// <summary>
        /// 搜索作者卡片列表
        /// </summary>
        /// <param name="keyword">关键词</param>
        public void QuestAuthorList(string keyword)
        {
            // A null or empty keyword returns early without queuing SetAuthorList, so the author
            // flag stays false as OnSearching set it.
            if (keyword == null || keyword.Length == 0)
            {
                return;
            }

            // Runs on the search task's thread: one keyword query returns the authors, then one
            // works-count query per author builds a second list with matching indexes.
            List<PoetryAuthor> author_list = bLLPoetryAuthor.FindListByKeyword(keyword);
            List<int> works_count_list = new List<int>();
            foreach (PoetryAuthor author in author_list)
            {
                works_count_list.Add(bLLPoetryInfo.FindWorksCountByName(author.Name));
            }
            // BeginInvoke queues the UI update without waiting, so the remaining queries go on
            // while it is pending.
            this.Dispatcher.BeginInvoke(new Action(delegate() { SetAuthorList(author_list, works_count_list, keyword); }));
        }

        /// <summary>
        /// 搜索诗词卡片列表
        /// </summary>
        /// <param name="keyword">关键词</param>
        public void QuestPoetryList(string keyword)
        {
            if (keyword == null || keyword.Length == 0)
            {
                return;
            }

            // Only the title query passes the keyword on to card generation; the theme and imagery
            // queries below call their Set methods with the default empty keyword.
            List<PoetryInfo> poetry_list = bLLPoetryInfo.SearchTitleByKeyword(keyword);
            this.Dispatcher.BeginInvoke(new Action(delegate() { SetPoetryList(poetry_list, keyword); }));
        }

        /// <summary>
        /// 搜索主题卡片列表
        /// </summary>
        /// <param name="keyword">关键词</param>
        public void QuestThemePoetryList(string keyword)
        {
            if (keyword == null || keyword.Length == 0)
            {
                return;
            }

            List<PoetryInfo> poetry_list = bLLPoetryInfo.SearchThemeByKeyword(keyword);
            this.Dispatcher.BeginInvoke(new Action(delegate() { SetThemeList(poetry_list); }));
        }

        /// <summary>
        /// 搜索图片（意向）卡片列表
        /// </summary>
        /// <param name="keyword">关键词</param>
        public void QuestImagePoetryList(string keyword)
        {
            if (keyword == null || keyword.Length == 0)
            {
                return;
            }

            List<PoetryInfo> poetry_list = bLLPoetryInfo.SearchImageByKeyword(keyword);
            this.Dispatcher.BeginInvoke(new Action(delegate() { SetImageList(poetry_list); }));
        }

        /// <summary>
        /// 搜索诗词卡片列表（按作者）
        /// </summary>
        /// <param name="name">作者名</param>
        public void QuestPoetryListByAuthor(string name)
        {
            if (name==null || name.Length == 0)
            {
                return;
            }

            // Finds the poems whose Author column equals the given name.
            List<PoetryInfo> poetry_list = bLLPoetryInfo.FindList<string>("Author", name);
            this.Dispatcher.BeginInvoke(new Action(delegate() { SetAutherPoetryList(poetry_list); }));
        }

        /// <summary>
        /// 定时器搜索方式
        /// </summary>
        /// <param name="word">关键词</param>
        public void DoSearchWithTimer(string word)
        {
            // Debounces input: each call restarts the 1200 ms countdown. Typing "a", "ab" and
            // "abc" within a second of each other runs one search, using whatever keyword holds
            // when the timer fires.
            keyword = word;

            gridEmpty.Visibility = Visibility.Hidden;

            if (search_timer.Enabled)
            {
                search_timer.Stop();
            }
            search_timer.Start();
        }

        /// <summary>
        /// 实时搜索方式
        /// </summary>
        /// <param name="word">关键词</param>
        public void DoSearchWithoutTimer(string word)
        {
            // Cancels any pending timed search and searches at once; OnSearching touches controls,
            // so this must be called on the UI thread.
            keyword = word;

            gridEmpty.Visibility = Visibility.Hidden;

            if (search_timer.Enabled)
            {
                search_timer.Stop();
            }
            OnSearching();
        }

        /// <summary>
        /// 搜索结果返回事件
        /// </summary>
        public void SearchCompleted()
        {
            // The loading box closes only after all four categories have reported, either through
            // an empty result or through their items control reaching a nonzero height.
            if (searchAuthorComplete && searchPoetryComplete && searchThemeComplete && searchImageComplete)
            {
                WaitingBox.CloseMsg(true);
            }
        }

        #endregion 成员方法

        #region 事件处理

        /// <summary>
        /// 搜索中...
        /// </summary>
        /// <param name="sender">触发方</param>
        /// <param name="e">访问参数</param>
        public void OnSearching(object sender = null, ElapsedEventArgs e = null)
        {
            // Returns the control to the top of the all-results view and detaches all four lists
            // before new results arrive.
            ClearSelectItem();

            grid_search_result_all.Visibility = Visibility.Visible;
            grid_search_result_author.Visibility = Visibility.Hidden;

            dockpanel_back_button.Visibility = Visibility.Hidden;
            scrollview.ScrollToVerticalOffset(0);

            itemscontrol_author.ItemsSource = null;
            itemscontrol_poetry.ItemsSource = null;
            itemscontrol_theme.ItemsSource = null;
            itemscontrol_image.ItemsSource = null;

            // WaitingBox is shown only when the keyword is non-empty and all CJK ideographs in
            // U+4E00–U+9FA5; "李白" shows it, "li" or "李b" does not. The box is closed only by
            // SearchCompleted, so no box opens for mixed keywords.
            if (Regex.IsMatch(keyword, @"^[\u4E00-\u9FA5]+$"))
            {
                //加载中
                WaitingBox.Show(owner, "加载中...", null);
            }

            // The flags are reset and the four queries run in sequence on a thread-pool thread;
            // each reads the keyword field when it runs, not when OnSearching was called.
            Task searchTask = Task.Run(delegate()
            {
                searchAuthorComplete = false;
                searchPoetryComplete = false;
                searchThemeComplete = false;
                searchImageComplete = false;
                QuestAuthorList(keyword);
                QuestPoetryList(keyword);
                QuestThemePoetryList(keyword);
                QuestImagePoetryList(keyword);
            });

            // The empty check runs after the query task has finished and after the result lists
            // it queued on the dispatcher have been applied.
            searchTask.ContinueWith(t =>
            {
                // Invoke makes the continuation wait until the empty check has run on the UI
                // thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The select-all visibility is refreshed first. The results area is then
                    // replaced by the empty-state grid only when all four lists are empty.
                    SetAllCheckVisible();

                    //搜索结果为空
                    if (poetry_card_list_author.Count == 0 && poetry_card_list_poetry.Count == 0 && poetry_card_list_theme.Count == 0 && poetry_card_list_image.Count == 0)
                    {
                        scrollview.Visibility = Visibility.Hidden;
                        gridEmpty.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        gridEmpty.Visibility = Visibility.Hidden;
                        scrollview.Visibility = Visibility.Visible;
                    }
                }), System.Windows.Threading.DispatcherPriority.Normal);
            });
        }

        /// <summary>
        /// 重置数据
        /// </summary>
        public void Reset()
        {
            // Stopping the timer first keeps a timed search that has not yet fired from refilling
            // the lists after the reset.
            search_timer.Stop();
            ClearSelectItem();

            // Passing null sends each Set method down its empty path: the label is hidden, the
            // flag is set to true and SearchCompleted is called, so the fourth call can close an
            // open loading box.
            SetAuthorList(null, null, "");
            poetry_card_list_author.Clear();
            SetPoetryList(null);
            poetry_card_list_poetry.Clear();
            SetThemeList(null);
            poetry_card_list_theme.Clear();
            SetImageList(null);
            poetry_card_list_image.Clear();

            gridEmpty.Visibility = Visibility.Hidden;
            scrollview.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 设置 Visibility
        /// </summary>
        private void SetAllCheckVisible()
        {
            // The select-all box is shown when the title or theme list has cards; cards in the
            // imagery list alone do not make it visible.
            if (poetry_card_list_poetry.Count == 0 && poetry_card_list_theme.Count==0)
            {
                if (AllCheckVisible != null)
                {
                    AllCheckVisible(false);
                }
            }
            else
            {
                if (AllCheckVisible != null)
                {
                    AllCheckVisible(true);
                }
            }
        }


        /// <summary>
        /// 加载完成
        /// </summary>
        /// <param name="sender">触发方</param>
        /// <param name="e">访问参数</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts in the all-results view, with the back button hidden and the list scrolled to
            // the top.
            grid_search_result_all.Visibility = Visibility.Visible;
            grid_search_result_author.Visibility = Visibility.Hidden;

            dockpanel_back_button.Visibility = Visibility.Hidden;
            scrollview.ScrollToVerticalOffset(0);
        }

        /// <summary>
        /// 作者详细-返回按钮单击
        /// </summary>
        /// <param name="sender">触发方</param>
        /// <param name="e">访问参数</param>
        private void AuthorBackButtonClick(object sender, MouseButtonEventArgs e)
        {
            // Leaves the author detail view and restores the scroll offset that ChangeSelectItem
            // saved when the author card was opened.
            ClearSelectItem();

            grid_search_result_author.Visibility = Visibility.Hidden;
            grid_search_result_all.Visibility = Visibility.Visible;
            dockpanel_back_button.Visibility = Visibility.Hidden;
            scrollview.ScrollToVerticalOffset(scrollview_offset);
            poetry_card_list_author_poetry.Clear();
        }

        /// <summary>
        /// 单击事件 - Down
        /// </summary>
        /// <param name="sender">触发方</param>
        /// <param name="e">访问参数</param>
        private void Itemscontrol_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The press time is kept so MouseUp can tell a click from a long press.
            clickTime = DateTime.Now;
        }

        /// <summary>
        /// 单击事件 - Up
        /// </summary>
        /// <param name="sender">触发方</param>
        /// <param name="e">访问参数</param>
        private void Itemscontrol_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TimeSpan ts = DateTime.Now - clickTime;
            // A press longer than 200 ms, such as a 350 ms press while dragging, is not treated as
            // a card click.
            if (ts.TotalMilliseconds > 200)
            {
                return;
            }

            // Only elements whose Tag holds a PoetryCardControl count as cards; marking the event
            // handled keeps the click from reaching outer elements.
            if ((e.OriginalSource as FrameworkElement).Tag is PoetryCardControl p)
            {
                ChangeSelectItem(p);
                e.Handled = true;
            }
        }

        /// <summary>
        /// 作者搜索卡片父子版面大小变更事件
        /// </summary>
        /// <param name="sender">触发方</param>
        /// <param name="e">访问参数</param>
        private void Itemscontrol_author_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A nonzero height means the author cards have been laid out, which marks the author
            // search as finished; SearchCompleted is checked on every size change.
            if (e.NewSize.Height != 0)
            {
                searchAuthorComplete = true;
            }
            SearchCompleted();
        }

        /// <summary>
        /// 标题搜索卡片父子版面大小变更事件
        /// </summary>
        /// <param name="sender">触发方</param>
        /// <param name="e">访问参数</param>
        private void Itemscontrol_poetry_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Same layout-based completion rule, for the title-search flag.
            if (e.NewSize.Height != 0)
            {
                searchPoetryComplete = true;
            }
            SearchCompleted();
        }

        /// <summary>
        /// 主题搜索卡片父子版面大小变更事件
        /// </summary>
        /// <param name="sender">触发方</param>
        /// <param name="e">访问参数</param>
        private void Itemscontrol_theme_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Same layout-based completion rule, for the theme-search flag.
            if (e.NewSize.Height != 0)
            {
                searchThemeComplete = true;
            }
            SearchCompleted();
        }

        /// <summary>
        /// Sets the imagery flag once its cards have a nonzero height, then checks whether all four
        /// searches are done.
        /// </summary>
        private void Itemscontrol_image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Height != 0)
            {
                searchImageComplete = true;
            }
            SearchCompleted();
        }

        #endregion 事件处理

        /// <summary>
        /// 同步选择框全选勾选属性值
        /// </summary>
        /// <param name="isCheck">勾选属性值</param>
        public void OnSelectAllChange(bool isCheck)
        {
            // Applies the select-all state to every card in the three result lists; the author
            // works list is left unchanged.
            foreach (var card in poetry_card_list_poetry)
            {
                card.SetCardCheck(isCheck);
            }

            foreach (var card in poetry_card_list_theme)
            {
                card.SetCardCheck(isCheck);
            }

            foreach (var card in poetry_card_list_image)
            {
                card.SetCardCheck(isCheck);
            }
        }

        /// <summary>
        /// 同步卡片的诗词卡片列表
        /// </summary>
        /// <param name="card">卡片</param>
        /// <param name="isCheck">勾选属性值</param>
        public void OnSelectCardChange(PoetryCardControl card, bool isCheck)
        {
            // The totalCount covers the three result lists. For example, 3 title cards, 2 theme
            // cards and 0 imagery cards give 5. Checking the fifth distinct card fires
            // CheckAll(true), and unchecking any one of the five then leaves 4 and fires
            // CheckAll(false).
            int totalCount = poetry_card_list_poetry.Count + poetry_card_list_theme.Count + poetry_card_list_image.Count;
            // A card already in the list is not added again; a newly checked card also becomes
            // selected_item through ChangeSelectItem.
            if (isCheck && !poetry_select_card_list.Contains(card))
            {
                poetry_select_card_list.Add(card);
                ChangeSelectItem(card);
                if (totalCount == poetry_select_card_list.Count)
                {
                    CheckAll?.Invoke(true);
                }
            }

            if (!isCheck && poetry_select_card_list.Contains(card))
            {
                poetry_select_card_list.Remove(card);
                if (totalCount != poetry_select_card_list.Count)
                {
                    CheckAll?.Invoke(false);
                }
            }

            // After every check change, subscribers receive the control's own selection list, not
            // a copy.
            SelectItemChange?.Invoke(poetry_select_card_list);
        }
    }
}
