/*
 * Hosts the poem browser. main_content shows either a PoetryTypeControl for browsing or a
 * SearchResultControl, both opened on the same poetry.db path, and the search box switches between
 * them. Both children report their selected cards through OnSelectItemChange, which stores the
 * list and enables the action buttons. The check-all box and CheckAllChange pass select-all in
 * both directions. The preview and insert buttons raise this control's own events for the host,
 * and closing clears the search, resets the browser and bubbles CloseWindow up the element tree.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.SQLite.Model;
using RG.WPF.Poetry.Controls.Enum;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using RG.WPF.Toolkit.Controls;

namespace RG.WPF.Poetry.Controls
{
    /// <summary>
    /// PoetryControl.xaml 的交互逻辑
    /// </summary>
    public partial class PoetryControl : UserControl
    {
        #region 字段
        PoetryTypeControl poetry_type_control;
        SearchResultControl search_result_control;
        private PoetryCardControl _selected_item;
        private List<PoetryCardControl> _selected_items;
        private TARGETSCENE _scene;
        #endregion
        #region 属性
        /// <summary>
        /// CloseWindow is a bubbling routed event, so a window or other ancestor can handle it
        /// without a direct reference to this control.
        /// </summary>
        public static readonly RoutedEvent CloseWindowEvent = EventManager.RegisterRoutedEvent("CloseWindow", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PoetryControl));//路由事件注册
        public event RoutedEventHandler CloseWindow//路由事件添加
        {
            add { this.AddHandler(CloseWindowEvent, value); }
            remove { this.RemoveHandler(CloseWindowEvent, value); }
        }

        /// <summary>
        /// Returns the first selected card whenever there is a selection, overwriting any value set
        /// earlier. With an empty selection it returns whatever was last stored, which is null
        /// until something is set or selected.
        /// </summary>
        public PoetryCardControl Select_Item
        {
            get
            {
                if (Select_Items.Count > 0)
                {
                    _selected_item = Select_Items[0];
                }
                return _selected_item;
            }
            set => _selected_item = value;
        }



        public PoetryTypeControl PoetryTypeCtrl
        {
            get
            {
                return poetry_type_control;
            }
            set
            {
                poetry_type_control = value;
            }
        }
        #endregion

        public List<PoetryCardControl> Select_Items
        {
            get
            {
                // Created on first read so callers always get a list, though it is replaced by the
                // child's list whenever the selection changes.
                if (_selected_items == null) _selected_items = new List<PoetryCardControl>();

                return _selected_items;
            }
            set => _selected_items = value;
        }

        public TARGETSCENE TargetScene
        {
            get => _scene;
            set
            {
                _scene = value;
                // In the PPT_EDIT scene only the plain insert button is shown; every other scene
                // shows the preview and insert-into-PPT buttons instead.
                if (value == TARGETSCENE.PPT_EDIT)
                {
                    button_preview.Visibility = Visibility.Collapsed;
                    button_insert_into_ppt.Visibility = Visibility.Collapsed;
                    button_insert.Visibility = Visibility.Visible;
                }
                else
                {
                    button_preview.Visibility = Visibility.Visible;
                    button_insert_into_ppt.Visibility = Visibility.Visible;
                    button_insert.Visibility = Visibility.Collapsed;
                }
            }
        }

        #region 构造函数
        public PoetryControl()
        {
            InitializeComponent();
            // Binding expressions in the XAML resolve against this control's own properties.
            this.DataContext = this;
            poetry_type_control = new PoetryTypeControl(getDbName());
            search_result_control = new SearchResultControl(this, getDbName());
            // Resets Handled on title presses so later handlers on the route still see them.
            panel_title.MouseLeftButtonDown += new MouseButtonEventHandler((object o, MouseButtonEventArgs e) => { e.Handled = false; });
            main_content.Content = poetry_type_control;
            //打开窗口时立即加载第一面板的内容
            poetry_type_control.SelectItemChange += new PoetryTypeControl.SelectItemChangeHandler(OnSelectItemChange);
            poetry_type_control.CheckAll += new PoetryTypeControl.CheckAllHandler(SetCheckAll);
            poetry_type_control.AllCheckVisible += new PoetryTypeControl.AllCheckVisibleHandler(SetAllCheckVisible);
            poetry_type_control.InsertButtonEnable += new PoetryTypeControl.InsertButtonEnableHandler(SetInsertButtonEnable);
            poetry_type_control.InsertButtonClick += Poetry_type_control_InsertButtonClick;
            // Select-all from this control fans out to both children, whichever one is currently
            // displayed.
            CheckAllChange += new CheckAllChangeHandler(poetry_type_control.OnSelectAllChange);
            search_result_control.SelectItemChange += new SearchResultControl.SelectItemChangeHandler(OnSelectItemChange);
            CheckAllChange += new CheckAllChangeHandler(search_result_control.OnSelectAllChange);
            search_result_control.CheckAll += new SearchResultControl.CheckAllHandler(SetCheckAll);
            search_result_control.AllCheckVisible += new SearchResultControl.AllCheckVisibleHandler(SetAllCheckVisible);
            ClipToBounds = true;

            // The toolkit buttons call back through InvokeAction with null event args, so the
            // click handlers, and the events they raise, must accept a null RoutedEventArgs.
            button_close.InvokeAction += new Action(() => { this.button_close_Click(button_close, null); });
            button_search.InvokeAction += new Action(() => { this.button_search_Click(button_search, null); });
            button_clear.InvokeAction += new Action(() => { this.button_clear_Click(button_clear, null); });
            button_preview.InvokeAction += new Action(() => { this.button_preview_Click(button_preview, null); });
            button_insert_into_ppt.InvokeAction += new Action(() => { this.button_insert_into_ppt_Click(button_insert_into_ppt, null); });
            button_insert.InvokeAction += new Action(() => { this.button_insert_Click(button_insert, null); });
        }

        private void Poetry_type_control_InsertButtonClick(object sender, EventArgs e)
        {
            // Constants.IsPPT picks which host event to raise. Both are invoked without a null
            // check, so the host must subscribe before the browser's insert button is used; the
            // browser's selection is cleared afterwards.
            if (Constants.IsPPT)
            {
                InsertToPPTButtonClick.Invoke(sender, null);
            }
            else
            {
                InsertButtonClick.Invoke(sender, null);
            }
            poetry_type_control.ClearSelectedItems();
        }
        #endregion

        #region 函数
        /// <summary>
        /// Uses the same lookup as PoetryCardControl.GetAuthorbyPoetry: the local folder first,
        /// then the install directory only when the local file is missing and that directory is
        /// set.
        /// </summary>
        public static string getDbName()
        {
            string dbfile = Path.Combine(Constants.LocalFolder, "poetry.db");

            if (!File.Exists(dbfile) && !string.IsNullOrEmpty(Constants.InstallMateLuncherDirectory))
            {
                dbfile = Path.Combine(Constants.InstallMateLuncherDirectory, "poetry.db");
            }

            return dbfile;

        }

        /// <summary>
        /// Both getters read through Select_Item, so they refer to the first selected card, or to
        /// the last stored card when none is selected.
        /// </summary>
        public PoetryInfo getPoetryInfo()
        {
            return Select_Item.Poetry;
        }

        public PoetryAuthor getPoetryAuthor()
        {
            return Select_Item.Author;
        }
        public void InvokeCheckAll(bool isCheck)
        {
            CheckAllChange?.Invoke(isCheck);
        }

        /// <summary>
        /// Both search methods first swap the results control into view and then hand it the
        /// keyword; they differ only in which SearchResultControl method they call.
        /// </summary>
        public void doSearchWithTimer(string keyword)
        {
            main_content.Content = search_result_control;
            search_result_control.DoSearchWithTimer(keyword);
        }

        public void doSearchWithoutTimer(string keyword)
        {
            main_content.Content = search_result_control;
            search_result_control.DoSearchWithoutTimer(keyword);
        }
        #endregion
        #region 事件
        public event RoutedEventHandler PrviewButtonClick;
        public event RoutedEventHandler InsertToPPTButtonClick;
        public event RoutedEventHandler InsertButtonClick;
        public event CheckAllChangeHandler CheckAllChange;
        public delegate void CheckAllChangeHandler(bool isCkeck);
        #endregion
        #region 基础操作
        private void button_close_Click(object sender, RoutedEventArgs e)
        {

            // Clearing the text fires TextBox_TextChanged, which resets the search results and
            // shows the browser again before the close event goes out.
            textbox_keyword.Text = "";
            poetry_type_control.Reset();
            //实例化路由事件
            RoutedEventArgs args = new RoutedEventArgs(PoetryControl.CloseWindowEvent, this);
            //调用自身的RaiseEvent方法,把自己实例出来的对象传进去
            this.RaiseEvent(args);
        }
        private void button_clear_Click(object sender, RoutedEventArgs e)
        {
            textbox_keyword.Text = "";
        }

        private void button_search_Click(object sender, RoutedEventArgs e)
        {
            string searchKeyword = textbox_keyword.Text;
            // An empty box is ignored here; clearing the text is handled by TextBox_TextChanged
            // instead.
            if (searchKeyword.Length == 0)
            {
                return;
            }
            doSearchWithoutTimer(searchKeyword);
        }

        /// <summary>
        /// Every edit drives the view. An empty box resets the search results and restores the
        /// browser and its check-all state; any other text shows the clear button and starts the
        /// timed search.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchKeyword = textbox_keyword.Text;
            if (searchKeyword.Length == 0)
            {
                search_result_control.Reset();

                main_content.Content = poetry_type_control;
                button_clear.Visibility = Visibility.Collapsed;
                poetry_type_control.SetCheckAllVisible();
            }
            else
            {
                button_clear.Visibility = Visibility.Visible;
                doSearchWithTimer(searchKeyword);
            }
        }
        #endregion
        #region 总控件事件
        private void button_preview_Click(object sender, RoutedEventArgs e)
        {
            PrviewButtonClick?.Invoke(sender, e);
        }

        private void button_insert_into_ppt_Click(object sender, RoutedEventArgs e)
        {
            // Each selected poem is passed to the media manager before the insert event is raised,
            // so the host receives the event only after every item has been checked.
            foreach (var item in Select_Items) {
                MediaFileMananger.Instance.CheckToDownloadResource(item.Poetry);//检测资源 1
            }
            InsertToPPTButtonClick?.Invoke(sender, e);
            poetry_type_control.ClearSelectedItems();
        }

        private void OnSelectItemChange(List<PoetryCardControl> poetryCards)
        {
            // The buttons are enabled exactly when the reported list has at least one card.
            if (poetryCards.Count == 0)
            {
                button_preview.IsEnabled = false;
                button_insert_into_ppt.IsEnabled = false;
                button_insert.IsEnabled = false;
            }
            else
            {
                button_preview.IsEnabled = true;
                button_insert_into_ppt.IsEnabled = true;
                button_insert.IsEnabled = true;
            }
            // Keeps the child's list reference, so later changes the child makes to that list show
            // up in Select_Items.
            Select_Items = poetryCards;
        }



        /// <summary>
        /// IsChecked is written only when it differs, so a child's report does not raise a second
        /// Checked or Unchecked on a box that already matches.
        /// </summary>
        private void SetCheckAll(bool isCheck)
        {
            if (isCheck)
                if (all_check.IsChecked != true)
                    all_check.IsChecked = true;
            if (!isCheck)
                if (all_check.IsChecked != false)
                    all_check.IsChecked = false;
        }

        private void SetInsertButtonEnable(bool isEnable)
        {
            button_preview.IsEnabled = isEnable;
            button_insert_into_ppt.IsEnabled = isEnable;
            button_insert.IsEnabled = isEnable;
        }
        private void SetAllCheckVisible(bool isVisible)
        {
        }



        private void button_insert_Click(object sender, RoutedEventArgs e)
        {
            
            // Raised without a null check and regardless of Constants.IsPPT; the browser's
            // selection is cleared afterwards.
            InsertButtonClick.Invoke(sender, e);

            poetry_type_control.ClearSelectedItems();
        }

        private void textbox_keyword_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the untimed search, the same as the search button, and an empty box is
            // ignored.
            if (e.Key == Key.Return)
            {
                string searchKeyword = textbox_keyword.Text;
                if (searchKeyword.Length == 0)
                {
                    return;
                }
                doSearchWithoutTimer(searchKeyword);
            }
        }

        private void all_check_Checked(object sender, RoutedEventArgs e)
        {
            // Broadcasts select-all only when the browser is not already fully selected, which
            // stops the echo after a child reported all cards checked through SetCheckAll.
            // Example: with 5 of 5 cards selected this returns; with 3 of 5 it raises
            // CheckAllChange(true). The counts always come from the browser, even while search
            // results are shown.
            if (poetry_type_control.Select_Cards.Count == poetry_type_control.Content_Cards.Count)
            {
                return;
            }
            CheckAllChange?.Invoke(true);
        }

        private void all_check_Unchecked(object sender, RoutedEventArgs e)
        {
            // Broadcasts deselect-all only while every card is still selected, so unchecking the
            // box when all cards are checked clears them all. Example: if the browser reports 4 of
            // 5 selected, this returns and the other four stay checked.
            if (poetry_type_control.Select_Cards.Count != poetry_type_control.Content_Cards.Count)
            {
                return;
            }
            CheckAllChange?.Invoke(false);
        }
        #endregion
    }
}
