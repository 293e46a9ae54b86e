/*
 * Lets the user browse poetry cards read from a SQLite file in one of four modes (学段, 诗人, 题材, 意象),
 * chosen by the four top toggle buttons. Each mode handler fills poetry_them_part_dict, binds its
 * keys to the combobox and builds toggle buttons for the chosen key's subtypes. Checking a subtype
 * or theme button runs a database query on a thread-pool Task, and the result is handed back
 * through Dispatcher.BeginInvoke to SetPoetryList, SetAuthorList or SetAutherPoetryList, which
 * rebuild the bound card lists. dict_selected_index_recode remembers, per mode and per
 * mode-type-subtype combination, which buttons and which card indices were checked, so returning
 * to a combination restores them. Checked cards collect in poetry_select_card_list and are
 * reported to the host through events, and the active mode is saved per user in GlobalConfig and
 * restored on Loaded.
 */
namespace RG.WPF.Poetry.Controls
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using Com.Zenvelin.Constant;
  using Com.Zenvelin.DataModel;
  using Com.Zenvelin.SQLite.Bll;
  using Com.Zenvelin.SQLite.Model;
  using RG.WPF.Toolkit.Controls;
  using RG.WPF.Toolkit.Controls.Helper;
  using RG.WPF.Toolkit.Model;

  public partial class PoetryTypeControl
  {
    /// <summary>
    /// Last non-author card passed to ChangeSelectItem; the author branch only toggles its check
    /// state and never replaces it.
    /// </summary>
    private PoetryCardControl selected_item;

    /// <summary>
    /// All four query objects share one connection string built in the constructor, and the Quest
    /// methods call them from thread-pool tasks.
    /// </summary>
    private BLLPoetryAuthor bLLPoetryAuthor;
    private BLLPoetryInfo bLLPoetryInfo;
    private BLLPoetryGradeWorksRange bLLPoetryGradeWorksRange;
    private BLLPoetryImage bLLPoetryImage;

    // 古诗文切换状态
    private Model.PoetryType poetryType;

    // 记录折叠面板选中项
    private List<int> list_selected_type_subtype_index;
    /// <summary>
    /// 单选按钮列表 - 分类项
    /// </summary>
    private readonly List<StylusPlugInToggleButton> radiobutton_subtype_list = new List<StylusPlugInToggleButton>();

    /// <summary>
    /// 单选按钮列表 - 学段项
    /// </summary>
    private readonly List<StylusPlugInToggleButton> radiobutton_grade_list = new List<StylusPlugInToggleButton>();
    /// <summary>
    /// 单选按钮列表 - 题材项
    /// </summary>
    private readonly List<StylusPlugInToggleButton> radiobutton_theme_list = new List<StylusPlugInToggleButton>();

    /// <summary>
    /// 折叠面板内容
    /// </summary>
    private readonly Dictionary<string, List<string>> poetry_them_part_dict = new Dictionary<string, List<string>>();

    /// <summary>
    /// Cards bound to itemscontrol_all, holding either author cards or poetry cards; the setters
    /// reuse this instance through Clear and AddRange unless Content_Cards replaces it.
    /// </summary>
    private List<PoetryCardControl> poetry_card_list_content = new List<PoetryCardControl>();
    /// <summary>
    /// Poetry cards of the opened author, bound to itemscontrol_author_detail.
    /// </summary>
    private List<PoetryCardControl> poetry_card_list_author_poetry = new List<PoetryCardControl>();

    /// <summary>
    /// 选中古诗文列表
    /// </summary>
    private List<PoetryCardControl> poetry_select_card_list = new List<PoetryCardControl>();

    /// <summary>
    /// 记录题材所选学段
    /// </summary>
    private string select_theme = string.Empty;

    /// <summary>
    /// 题材学段
    /// </summary>
    private string select_theme_grade = string.Empty;

    /// <summary>
    /// 记录当前类型
    /// </summary>
    private string selectedPage = "学段";
    /// <summary>
    /// Concatenated with selectedPage (and an author name) to form the keys of
    /// dict_selected_index_recode, e.g. "学段" + "小学" + "一年级".
    /// </summary>
    private string selectedType = string.Empty;
    private string selectedSubtype = string.Empty;

    /// <summary>
    /// Card indices checked under the current combination; it is the same list object stored in
    /// dict_selected_index_recode, so edits here update the record directly. On the 诗人 page, slot 0
    /// holds the index of the opened author card, or -1 when no author is open.
    /// </summary>
    List<int> list_current_page_selected_index;
    /// <summary>
    /// Holds two kinds of entries: under the bare page name, the combobox index followed by one
    /// subtype button index per type; under page+type+subtype (plus an author name), the indices of
    /// checked cards.
    /// </summary>
    private Dictionary<string, List<int>> dict_selected_index_recode = new Dictionary<string, List<int>>();

    /// <summary>
    /// Set on mouse down so that mouse up can tell a short click (within 200 ms) from a press held
    /// longer.
    /// </summary>
    private DateTime clickTime = DateTime.Now;

    public delegate void SelectItemChangeHandler(List<PoetryCardControl> poetry_cards);

    public delegate void CheckAllHandler(bool isCheck);

    public delegate void AllCheckVisibleHandler(bool isVisible);

    public delegate void InsertButtonEnableHandler(bool isEnable);

    /// <summary>
    /// Raised at the end of OnSelectCardChange with the live selection list itself, so handlers see
    /// later changes to it.
    /// </summary>
    public event SelectItemChangeHandler SelectItemChange;

    /// <summary>
    /// Raised true when the number of selected cards equals the number of content cards, false when
    /// the selection is reset or drops below that count.
    /// </summary>
    public event CheckAllHandler CheckAll;

    /// <summary>
    /// Receives false on the author list and its back buttons, and true on the other modes and when
    /// an author's works are opened.
    /// </summary>
    public event AllCheckVisibleHandler AllCheckVisible;

    public event InsertButtonEnableHandler InsertButtonEnable;

    /// <summary>
    /// Raised by a double click while the double-clicked card is the only entry in Select_Cards;
    /// the list is emptied as soon as the handlers return.
    /// </summary>
    public event EventHandler InsertButtonClick;

    /// <summary>
    /// Returns the live list; assigning replaces the instance that OnSelectCardChange and the list
    /// setters modify afterwards.
    /// </summary>
    public List<PoetryCardControl> Select_Cards
    {
      get
      {
        return this.poetry_select_card_list;
      }
      set
      {
        this.poetry_select_card_list = value;
      }
    }

    public List<PoetryCardControl> Content_Cards
    {
      get
      {
        return this.poetry_card_list_content;
      }
      set
      {
        this.poetry_card_list_content = value;
      }
    }

    /// <summary>
    /// dbName is placed into "Data Source=" + dbName + ";Version=3", and each query object gets
    /// that string.
    /// </summary>
    public PoetryTypeControl(string dbName)
    {
      this.InitializeComponent();

      string strConnection = "Data Source=" + dbName + ";Version=3";
      this.bLLPoetryAuthor = new BLLPoetryAuthor(strConnection);
      this.bLLPoetryInfo = new BLLPoetryInfo(strConnection);
      this.bLLPoetryGradeWorksRange = new BLLPoetryGradeWorksRange(strConnection);
      this.bLLPoetryImage = new BLLPoetryImage(strConnection);

      // Marking MouseDown handled stops the press from bubbling to the elements that contain this
      // control.
      this.MouseDown += (s, e) =>
      {
        e.Handled = true;
      };
    }

    /// <summary>
    /// Shows select-all only when the first content card is not an author card; an empty list or an
    /// author list raises nothing, so the previous visibility stays.
    /// </summary>
    public void SetCheckAllVisible()
    {
      if (this.poetry_card_list_content.Count > 0
                && this.poetry_card_list_content[0].Card_Type != Enum.CARDTYPE.AUTHOR)
      {
        this.AllCheckVisible?.Invoke(true);
      }
    }

    /// <summary>
    /// Saves the mode under "PoetryType" + user id, the same key UserControl_Loaded reads; nothing
    /// is saved without a non-empty user.
    /// </summary>
    public void SetParams()
    {
      UserModel userinfo = GlobalConfig.GetParams("UserInfo") as UserModel;
      if (userinfo != null)
      {
        if (!userinfo.IsEmpty())
        {
          GlobalConfig.SetParams("PoetryType" + userinfo.Id.ToString(), this.poetryType);
        }
      }
    }

    /// <summary>
    /// Unchecking first makes the following check raise Checked even when 学段 was already on, so
    /// RadioButton_Grade_Checked runs again and reloads the page.
    /// </summary>
    public void Reset()
    {
      this.radiobutton_grade.IsChecked = false;
      this.radiobutton_grade.IsChecked = true;
    }

    /// <summary>
    /// Runs on the UI thread via QuestAuthorList; works_count_list is index-aligned with
    /// author_list. An empty result shows gridEmpty and hides the author back button.
    /// </summary>
    public void SetAuthorList(List<PoetryAuthor> author_list, List<int> works_count_list)
    {
      if (author_list == null || author_list.Count == 0)
      {
        this.gridContent.Visibility = Visibility.Collapsed;
        this.gridEmpty.Visibility = Visibility.Visible;
        this.button_author_empty_name.Visibility = Visibility.Hidden;
      }
      else
      {
        this.gridEmpty.Visibility = Visibility.Collapsed;
        this.gridContent.Visibility = Visibility.Visible;
      }
      // The same List instance is refilled, and it raises no change notifications, so ItemsSource
      // is cleared and reassigned to make the control read the new contents.
      this.itemscontrol_all.ItemsSource = null;
      this.poetry_card_list_content.Clear();
      this.poetry_select_card_list.Clear();
      this.poetry_card_list_content.AddRange(PoetryCardControl.GeneralAuthorControlList(author_list, works_count_list));

      this.itemscontrol_all.ItemsSource = this.poetry_card_list_content;
      this.InsertButtonEnable?.Invoke(false);

      // Slot 0 holds the author opened earlier under this key, or -1; a stored index reopens that
      // author. The list must have a slot 0, which Radiobutton_subtype_Checked provides by seeding
      // new 诗人 keys with -1.
      if (this.list_current_page_selected_index[0] != -1)
      {
        this.ChangeSelectItem(this.poetry_card_list_content[this.list_current_page_selected_index[0]]);
      }
    }

    /// <summary>
    /// Rebuilds the content cards from poetry_list, wires each card's CheckChange to
    /// OnSelectCardChange, then re-checks the indices remembered for the current combination.
    /// </summary>
    public void SetPoetryList(List<PoetryInfo> poetry_list)
    {
      if (poetry_list == null || poetry_list.Count == 0)
      {
        this.gridContent.Visibility = Visibility.Collapsed;
        this.gridEmpty.Visibility = Visibility.Visible;
        this.button_author_empty_name.Visibility = Visibility.Hidden;
      }
      else
      {
        this.gridEmpty.Visibility = Visibility.Collapsed;
        this.gridContent.Visibility = Visibility.Visible;
      }

      this.itemscontrol_all.ItemsSource = null;
      this.poetry_card_list_content.Clear();
      this.poetry_select_card_list.Clear();
      // The selection was just emptied, so the host's select-all box is cleared to match.
      this.CheckAll?.Invoke(false);

      foreach (PoetryCardControl control in PoetryCardControl.GeneralPoetryControlList(poetry_list))
      {
        control.CheckChange += this.OnSelectCardChange;
        this.poetry_card_list_content.Add(control);
      }

      this.itemscontrol_all.ItemsSource = this.poetry_card_list_content;
      this.InsertButtonEnable?.Invoke(false);

      // Indices outside the new list are skipped; e.g. a stored 7 is ignored when only 5 cards
      // came back.
      foreach (var it in this.list_current_page_selected_index)
      {
        if (it >= 0 && it < this.poetry_card_list_content.Count)
        {
          this.poetry_card_list_content[it].SetCardCheck(true);
        }
      }
    }

    /// <summary>
    /// Same flow as SetPoetryList for the opened author's works, but bound to
    /// itemscontrol_author_detail; the back button stays visible on an empty result so the user can
    /// return, and CheckAll is not raised.
    /// </summary>
    public void SetAutherPoetryList(List<PoetryInfo> poetry_list)
    {
      if (poetry_list == null || poetry_list.Count == 0)
      {
        this.gridContent.Visibility = Visibility.Collapsed;
        this.gridEmpty.Visibility = Visibility.Visible;
      }
      else
      {
        this.gridEmpty.Visibility = Visibility.Collapsed;
        this.gridContent.Visibility = Visibility.Visible;
      }

      this.itemscontrol_author_detail.ItemsSource = null;
      this.poetry_card_list_author_poetry.Clear();
      this.poetry_select_card_list.Clear();

      foreach (PoetryCardControl control in PoetryCardControl.GeneralPoetryControlList(poetry_list))
      {
        control.CheckChange += this.OnSelectCardChange;
        this.poetry_card_list_author_poetry.Add(control);
      }

      this.itemscontrol_author_detail.ItemsSource = this.poetry_card_list_author_poetry;
      this.InsertButtonEnable?.Invoke(false);

      // Here list_current_page_selected_index is the author-keyed list that ChangeSelectItem
      // swapped in.
      foreach (var it in this.list_current_page_selected_index)
      {
        if (it >= 0 && it < this.poetry_card_list_author_poetry.Count)
        {
          this.poetry_card_list_author_poetry[it].SetCardCheck(true);
        }
      }
    }

    /// <summary>
    /// An author card switches the view to that author's works; any other card becomes
    /// selected_item, has its check state toggled and gets its Author filled in if missing.
    /// </summary>
    public void ChangeSelectItem(PoetryCardControl Selected_item_new)
    {
      if (Selected_item_new.Card_Type == Enum.CARDTYPE.AUTHOR)
      {
        this.AllCheckVisible?.Invoke(true);
        Selected_item_new.ChangeCheckState();
        this.selected_item?.ChangeCheckState();

        this.grid_all.Visibility = Visibility.Collapsed;

        this.row_all.Height = GridLength.Auto;

        this.grid_author.Visibility = Visibility.Visible;
        this.row_author.Height = new GridLength(1, GridUnitType.Star);

        var author_name = Selected_item_new.Author.Name;
        this.button_author_empty_name.Visibility = Visibility.Visible;
        // E.g. an author with 12 works yields the name followed by "（ 12首 ）".
        this.button_author_name.Content = author_name + "（ " + Convert.ToString(Selected_item_new.Works_Count) + "首 ）";

        // Written before the swap below, so the author's position lands in the subtype-keyed list
        // that SetAuthorList reads when the user comes back.
        this.list_current_page_selected_index[0] = this.poetry_card_list_content.IndexOf(Selected_item_new);

        // The author key extends the subtype key with the author name, so checked works are
        // remembered per author.
        var item_key = this.selectedPage + this.selectedType + this.selectedSubtype + author_name;
        if (!this.dict_selected_index_recode.ContainsKey(item_key))
        {
          this.list_current_page_selected_index = new List<int>();
          this.dict_selected_index_recode.Add(item_key, this.list_current_page_selected_index);
        }
        else
        {
          this.list_current_page_selected_index = this.dict_selected_index_recode[item_key];
        }

        // The query runs on the caller's thread; only the list rebuild is queued on the
        // dispatcher.
        this.QuestPoetryListByAuthor(author_name);

        return;
      }

      this.selected_item = Selected_item_new;
      this.selected_item?.ChangeCheckState();

      if (this.selected_item.Author == null)
      {
        // Looks up the author whose Name equals the poem's Author text.
        this.selected_item.Author = this.bLLPoetryAuthor.Find<string>("Name", this.selected_item.Poetry.Author);
      }
    }

    /// <summary>
    /// Runs on a thread-pool task. The works text is split on commas, duplicates and empty pieces
    /// are dropped, and each remaining id is looked up by WorkId with one query per id; ids with no
    /// match are skipped.
    /// </summary>
    public void QuestGradePoetryList(string type, string subtype)
    {
      var ids = this.bLLPoetryGradeWorksRange.getWorks(type, subtype)
          .Split(new char[] { ',' });
      var workIds = ids.Distinct().ToArray();
      var poetry_list = new List<PoetryInfo>();
      foreach (var it in workIds)
      {
        if (it.Length == 0)
        {
          continue;
        }

        var info = this.bLLPoetryInfo.Find<string>("WorkId", it);
        if (info != null)
        {
          poetry_list.Add(info);
        }
      }

      // Card controls must be built on the UI thread, so the list is passed to SetPoetryList
      // through the dispatcher.
      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        this.SetPoetryList(poetry_list);
      }));
    }

    /// <summary>
    /// Some dynasty labels are merged with alternate spellings: "汉" also loads "两汉", "五代十国" loads
    /// "五代", and "魏晋" loads "晋". Works counts are then queried once per author, in the same order
    /// as author_list.
    /// </summary>
    public void QuestAuthorList(string dynasty)
    {
      var author_list = this.bLLPoetryAuthor.FindList<string>("Dynasty", dynasty);
      if (dynasty == "汉")
      {
        author_list.AddRange(this.bLLPoetryAuthor.FindList<string>("Dynasty", "两汉"));
      }

      if (dynasty == "五代十国")
      {
        author_list.AddRange(this.bLLPoetryAuthor.FindList<string>("Dynasty", "五代"));
      }

      if (dynasty == "魏晋")
      {
        author_list.AddRange(this.bLLPoetryAuthor.FindList<string>("Dynasty", "晋"));
      }

      var works_count_list = new List<int>();

      foreach (var it in author_list)
      {
        works_count_list.Add(this.bLLPoetryInfo.FindWorksCountByName(it.Name));
      }

      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        this.SetAuthorList(author_list, works_count_list);
      }));
    }

    /// <summary>
    /// type is the grade label from the theme page (e.g. "全部") and subtype the theme; each result
    /// is tagged "题材" before display.
    /// </summary>
    public void QuestThemPoetryList(string type, string subtype)
    {
      var poetry_list = this.bLLPoetryInfo.FindWorksByGradeTheme(type, subtype);
      foreach (PoetryInfo poetry in poetry_list)
      {
        poetry.Tag = "题材";
      }

      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        this.SetPoetryList(poetry_list);
      }));
    }

    /// <summary>
    /// Cleans the id list the same way as the grade query but fetches all works in one call; e.g.
    /// "3,,5,3" splits to "3","","5","3", Distinct keeps "3","","5", and the filter and join give
    /// "3,5".
    /// </summary>
    public void QuestImagePoetryList(string type, string subtype)
    {
      // 去重
      var ids = this.bLLPoetryImage.FindWorksByCatogery(type, subtype)
          .Split(new char[] { ',' });
      var workIds_dis = ids.Distinct().ToArray();
      var workIds = new List<string>();

      foreach (var it in workIds_dis)
      {
        if (it.Length == 0)
        {
          continue;
        }

        workIds.Add(it);
      }

      var workinds_join = string.Join(",", workIds.Select(a => a));

      var poetry_list = this.bLLPoetryInfo.FindByWorkIds(workinds_join);
      foreach (PoetryInfo poetry in poetry_list)
      {
        // Each result is tagged "意象" before display.
        poetry.Tag = "意象";
      }
      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        this.SetPoetryList(poetry_list);
      }));
    }

    /// <summary>
    /// Loads every work whose Author column equals name, then rebuilds the author works list on the
    /// UI thread.
    /// </summary>
    public void QuestPoetryListByAuthor(string name)
    {
      var poetry_list = this.bLLPoetryInfo.FindList<string>("Author", name);
      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        this.SetAutherPoetryList(poetry_list);
      }));
    }

    /// <summary>
    /// Unchecks each currently selected card through SetCardCheck(false), working from a snapshot
    /// of the selection.
    /// </summary>
    public void ClearSelectedItems()
    {
      var list = new List<PoetryCardControl>();
      list.AddRange(this.poetry_select_card_list); // 拷贝一份防止修改时遍历被修改的集合
      foreach (PoetryCardControl card in list)
      {
        card.SetCardCheck(false);
      }
      list.Clear();
    }

    /// <summary>
    /// Re-checks the mode saved for the logged-in user; setting IsChecked raises that mode's
    /// Checked handler, which builds the page.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      UserModel userinfo = GlobalConfig.GetParams("UserInfo") as UserModel;
      if (userinfo != null)
      {
        if (!userinfo.IsEmpty())
        {
          var savedType = GlobalConfig.GetParams("PoetryType" + userinfo.Id.ToString());
          if (savedType != null)
          {
            // The stored value is the boxed PoetryType written by SetParams, which this cast
            // unboxes.
            switch ((Model.PoetryType)savedType)
            {
              case Model.PoetryType.学段:

                this.radiobutton_grade.IsChecked = true;
                break;
              case Model.PoetryType.诗人:
                this.radiobutton_author.IsChecked = true;
                break;
              case Model.PoetryType.题材:
                this.radiobutton_theme.IsChecked = true;
                break;
              case Model.PoetryType.意象:
                this.radiobutton_image.IsChecked = true;
                break;
              // Any other value falls back to 学段.
              default:
                this.radiobutton_grade.IsChecked = true;
                break;
            }

            return;
          }
        }
      }

      // Without a saved mode, 学段 is checked only when no mode is already on, so a mode chosen
      // before loading is kept.
      if (this.radiobutton_grade.IsChecked == false
          && this.radiobutton_author.IsChecked == false
          && this.radiobutton_theme.IsChecked == false
          && this.radiobutton_image.IsChecked == false)
      {
        this.radiobutton_grade.IsChecked = true;
      }
    }

    #region 数据生成

    /// <summary>
    /// 初始化折叠面板字典 - 学段
    /// </summary>
    private void GenerationlPoetryThemeDictGrade()
    {
      // Each key becomes a combobox item and needs at least one subtype, because
      // Combobox_type_SelectionChanged checks a button by its stored index.
      this.poetry_them_part_dict.Clear();

      this.poetry_them_part_dict.Add("小学",
          new List<string>() { "一年级", "二年级", "三年级", "四年级", "五年级", "六年级" });
      this.poetry_them_part_dict.Add("初中",
          new List<string>() { "七年级上", "七年级下", "八年级上", "八年级下", "九年级上", "九年级下" });
      this.poetry_them_part_dict.Add("高中",
          new List<string>() { "必修上", "必修下", "选修上", "选修中", "选修下" });
      this.poetry_them_part_dict.Add("其他", new List<string>() { "" });
    }

    /// <summary>
    /// 初始化折叠面板字典 - 诗人
    /// </summary>
    private void GenerationPoetryThemeDictAuthor()
    {
      // Only one key, so the 诗人 page hides the combobox and its slot list has two entries.
      this.poetry_them_part_dict.Clear();

      this.poetry_them_part_dict.Add("朝代",
          new List<string>()
          {
                        "周", "先秦", "汉", "三国", "魏晋", "南北朝",
                        "唐", "五代十国", "宋", "元", "明", "清", "近代", "现代"
          });
    }

    /// <summary>
    /// 初始化折叠面板字典 - 意象
    /// </summary>
    private void GenerationPoetryDictImage()
    {
      // Five groups of image subtypes for the 意象 page.
      this.poetry_them_part_dict.Clear();

      this.poetry_them_part_dict.Add("动植物",
          new List<string>()
          {
                        "花", "草", "鸟", "马", "鱼"
          });

      this.poetry_them_part_dict.Add("景色",
          new List<string>() { "月", "山", "水", "雨", "风", "雪" });

      this.poetry_them_part_dict.Add("季节",
          new List<string>() { "春", "秋" });

      this.poetry_them_part_dict.Add("节日",
          new List<string>() { "七夕节", "中秋节", "寒食节", "清明节", "重阳节" });

      this.poetry_them_part_dict.Add("人物",
          new List<string>() { "女子", "男子", "儿童", "友人", "农民" });
    }

    /// <summary>
    /// 构建选择内容界面
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Combobox_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Rebuilds the subtype buttons for the chosen type and checks the one remembered for it,
      // which starts the data load. Clearing ItemsSource in the mode handlers leaves SelectedItem
      // null, and that pass returns early.
      if (this.combobox_type.SelectedItem == null)
      {
        return;
      }

      this.radiobutton_subtype_list.Clear();
      var cur = this.combobox_type.SelectedItem.ToString();
      // Slot 0 keeps the combobox index so the page reopens on the same type.
      this.list_selected_type_subtype_index[0] = this.combobox_type.SelectedIndex;
      this.selectedType = cur;
      foreach (var s in this.poetry_them_part_dict[cur])
      {
        StylusPlugInToggleButton t = new StylusPlugInToggleButton
        {
          Content = s,
        };
        t.Checked += this.Radiobutton_subtype_Checked;
        t.Click += this.Radiobutton_Click;
        t.Style = this.FindResource("radiobutton_subtype_style") as Style;
        this.radiobutton_subtype_list.Add(t);
      }

      // Slot k+1 stores the subtype of type k; e.g. type index 2 reads slot 3. Checking it raises
      // Radiobutton_subtype_Checked.
      this.radiobutton_subtype_list[this.list_selected_type_subtype_index[this.combobox_type.SelectedIndex + 1]].IsChecked = true;

      // The subtype list is the same instance refilled, so the binding is cleared and set again to
      // refresh.
      this.itemscontrol_subtype.ItemsSource = null;
      this.itemscontrol_subtype.ItemsSource = this.radiobutton_subtype_list;
    }

    /// <summary>
    /// Parameters default to null so the method can also be called directly. Unchecking the other
    /// three mode buttons keeps only one mode on.
    /// </summary>
    private void RadioButton_Grade_Checked(object sender = null, RoutedEventArgs e = null)
    {
      this.selectedPage = "学段";
      this.poetryType = Model.PoetryType.学段;
      this.SetParams();

      this.AllCheckVisible?.Invoke(true);
      this.radiobutton_author.IsChecked = false;
      this.radiobutton_theme.IsChecked = false;
      this.radiobutton_image.IsChecked = false;

      this.grid_theme_content.Visibility = Visibility.Collapsed;
      this.grid_all_content.Visibility = Visibility.Visible;

      this.grid_all.Visibility = Visibility.Visible;
      this.row_all.Height = new GridLength(1, GridUnitType.Star);
      this.grid_author.Visibility = Visibility.Collapsed;
      this.row_author.Height = GridLength.Auto;

      this.scrollviewver_all.ScrollToVerticalOffset(0);

      this.GenerationlPoetryThemeDictGrade();

      // First visit builds the slot list: combobox index, then one subtype index per key; with
      // four keys it starts as [0,0,0,0,0].
      if (!this.dict_selected_index_recode.ContainsKey(this.selectedPage))
      {
        this.list_selected_type_subtype_index = new List<int>();
        this.dict_selected_index_recode.Add(this.selectedPage, this.list_selected_type_subtype_index);

        this.list_selected_type_subtype_index.Add(0);
        this.list_selected_type_subtype_index.AddRange(from key in this.poetry_them_part_dict.Keys select 0);
      }
      else
      {
        this.list_selected_type_subtype_index = this.dict_selected_index_recode[this.selectedPage];
      }

      this.combobox_type.Visibility = Visibility.Visible;

      this.combobox_type.ItemsSource = null;
      // Reassigning ItemsSource drops the old selection, so setting SelectedIndex raises
      // SelectionChanged and loads the remembered type.
      this.combobox_type.ItemsSource = this.poetry_them_part_dict.Keys;
      this.combobox_type.SelectedIndex = this.list_selected_type_subtype_index[0];

      this.itemscontrol_subtype.HorizontalAlignment = HorizontalAlignment.Left;
    }

    /// <summary>
    /// Same flow as the 学段 page, but the select-all is hidden and the combobox is collapsed after
    /// its selection is set, since the single 朝代 key needs no choice; the dynasty buttons are
    /// centered.
    /// </summary>
    private void RadioButton_Author_Checked(object sender, RoutedEventArgs e)
    {
      this.selectedPage = "诗人";
      this.poetryType = Model.PoetryType.诗人;
      this.SetParams();

      this.gridEmpty.Visibility = Visibility.Collapsed;
      this.gridContent.Visibility = Visibility.Visible;
      this.AllCheckVisible?.Invoke(false);

      this.radiobutton_grade.IsChecked = false;
      this.radiobutton_theme.IsChecked = false;
      this.radiobutton_image.IsChecked = false;

      this.grid_theme_content.Visibility = Visibility.Collapsed;
      this.grid_all_content.Visibility = Visibility.Visible;

      this.scrollviewver_all.ScrollToVerticalOffset(0);

      this.GenerationPoetryThemeDictAuthor();

      if (!this.dict_selected_index_recode.ContainsKey(this.selectedPage))
      {
        this.list_selected_type_subtype_index = new List<int>();
        this.dict_selected_index_recode.Add(this.selectedPage, this.list_selected_type_subtype_index);

        this.list_selected_type_subtype_index.Add(0);
        this.list_selected_type_subtype_index.AddRange(from key in this.poetry_them_part_dict.Keys select 0);
      }
      else
      {
        this.list_selected_type_subtype_index = this.dict_selected_index_recode[this.selectedPage];
      }

      this.combobox_type.ItemsSource = null;
      this.combobox_type.ItemsSource = this.poetry_them_part_dict.Keys;
      this.combobox_type.SelectedIndex = this.list_selected_type_subtype_index[0];

      this.combobox_type.Visibility = Visibility.Collapsed;

      this.itemscontrol_subtype.HorizontalAlignment = HorizontalAlignment.Center;
    }

    /// <summary>
    /// The theme page keeps two fixed slots, [grade button index, theme button index], instead of
    /// one slot per dictionary key.
    /// </summary>
    private void RadioButton_Theme_Checked(object sender, RoutedEventArgs e)
    {
      this.selectedPage = "题材";
      
      // The slot list must exist before the grade buttons are checked below, because
      // Radiobutton_grade_Checked writes slot 0.
      if (!this.dict_selected_index_recode.ContainsKey(this.selectedPage))
      {
        this.list_selected_type_subtype_index = new List<int>();
        this.dict_selected_index_recode.Add(this.selectedPage, this.list_selected_type_subtype_index);

        this.list_selected_type_subtype_index.Add(0);
        this.list_selected_type_subtype_index.Add(0);
      }
      else
      {
        this.list_selected_type_subtype_index = this.dict_selected_index_recode[this.selectedPage];
      }

      this.poetryType = Model.PoetryType.题材;
      this.SetParams();

      this.AllCheckVisible?.Invoke(true);
      this.radiobutton_grade.IsChecked = false;
      this.radiobutton_author.IsChecked = false;
      this.radiobutton_image.IsChecked = false;
      this.grid_theme_content.Visibility = Visibility.Visible;
      this.grid_all_content.Visibility = Visibility.Collapsed;

      this.scrollviewver_all.ScrollToVerticalOffset(0);

      // Grade buttons are built only on the first visit; later visits reuse them.
      if (this.radiobutton_grade_list.Count == 0)
      {
        var grade_list = new List<string>();
        grade_list.Add("全部");
        grade_list.Add("小学");
        grade_list.Add("初中");
        grade_list.Add("高中");

        foreach (var s in grade_list)
        {
          StylusPlugInToggleButton t = new StylusPlugInToggleButton
          {
            Content = s,
          };
          t.Checked += this.Radiobutton_grade_Checked;
          t.Click += this.Radiobutton_Click;
          t.Style = this.FindResource("radiobutton_grade_theme_style") as Style;
          this.radiobutton_grade_list.Add(t);
        }

        //默认为全部
        this.radiobutton_grade_list[0].IsChecked = true;

        this.itemscontrol_grade.ItemsSource = null;
        this.itemscontrol_grade.ItemsSource = this.radiobutton_grade_list;
      }
      else
      {
        // Clearing select_theme makes Radiobutton_grade_Checked fall back to the theme index
        // stored in slot 1. Toggling the stored grade button off and on raises Checked again.
        this.select_theme = string.Empty;
        this.radiobutton_grade_list[this.list_selected_type_subtype_index[0]].IsChecked = false;
        this.radiobutton_grade_list[this.list_selected_type_subtype_index[0]].IsChecked = true;
      }
    }

    /// <summary>
    /// Same flow as the 学段 page, using the image dictionary.
    /// </summary>
    private void RadioButton_Image_Checked(object sender, RoutedEventArgs e)
    {
      this.selectedPage = "意象";
      this.poetryType = Model.PoetryType.意象;
      this.SetParams();

      this.AllCheckVisible?.Invoke(true);
      this.radiobutton_grade.IsChecked = false;
      this.radiobutton_author.IsChecked = false;
      this.radiobutton_theme.IsChecked = false;

      this.grid_theme_content.Visibility = Visibility.Collapsed;
      this.grid_all_content.Visibility = Visibility.Visible;

      this.grid_all.Visibility = Visibility.Visible;
      this.row_all.Height = new GridLength(1, GridUnitType.Star);
      this.grid_author.Visibility = Visibility.Collapsed;
      this.row_author.Height = GridLength.Auto;

      this.scrollviewver_all.ScrollToVerticalOffset(0);

      this.GenerationPoetryDictImage();

      if (!this.dict_selected_index_recode.ContainsKey(this.selectedPage))
      {
        this.list_selected_type_subtype_index = new List<int>();
        this.dict_selected_index_recode.Add(this.selectedPage, this.list_selected_type_subtype_index);

        this.list_selected_type_subtype_index.Add(0);
        this.list_selected_type_subtype_index.AddRange(from key in this.poetry_them_part_dict.Keys select 0);
      }
      else
      {
        this.list_selected_type_subtype_index = this.dict_selected_index_recode[this.selectedPage];
      }

      this.combobox_type.Visibility = Visibility.Visible;

      this.combobox_type.ItemsSource = null;
      this.combobox_type.ItemsSource = this.poetry_them_part_dict.Keys;
      this.combobox_type.SelectedIndex = this.list_selected_type_subtype_index[0];

      this.itemscontrol_subtype.HorizontalAlignment = HorizontalAlignment.Left;
    }

    /// <summary>
    /// Keeps the theme page's grade buttons mutually exclusive, records the grade as both
    /// select_theme_grade and selectedType, then checks a theme button so the theme query runs for
    /// the new grade.
    /// </summary>
    private void Radiobutton_grade_Checked(object sender, RoutedEventArgs e)
    {
      this.select_theme_grade = (sender as StylusPlugInToggleButton).Content.ToString();
      this.list_selected_type_subtype_index[0] = this.radiobutton_grade_list.IndexOf(sender as StylusPlugInToggleButton);
      this.selectedType = this.select_theme_grade;
      foreach (var s in this.radiobutton_grade_list)
      {
        if ((sender as StylusPlugInToggleButton) != s)
        {
          s.IsChecked = false;
        }
      }

      //添加信息
      var theme_list = new List<string>() {"送别怀人","咏史怀古","边塞征战","羁旅思乡","咏物言志","山水田园","爱情闺怨"};
      // Theme buttons are built once; checking the first one raises Radiobutton_theme_Checked.
      if (this.radiobutton_theme_list.Count == 0)
      {
        foreach (var s in theme_list)
        {
          StylusPlugInToggleButton t = new StylusPlugInToggleButton
          {
            Content = s,
          };
          t.Checked += this.Radiobutton_theme_Checked;
          t.Click += this.Radiobutton_Click;
          t.Style = this.FindResource("radiobutton_grade_theme_style") as Style;
          this.radiobutton_theme_list.Add(t);
        }

        //默认第一个选中
        this.radiobutton_theme_list[0].IsChecked = true;

        this.itemscontrol_theme.ItemsSource = null;
        this.itemscontrol_theme.ItemsSource = this.radiobutton_theme_list;
      }
      else
      {
        var is_checked = false;
        // If a theme is still selected, its button is toggled so the query reruns with the new
        // grade; e.g. switching 小学 to 初中 with "山水田园" selected re-checks index 5.
        for (var index = 0; index < theme_list.Count; ++index)
        {
          if (theme_list[index].Equals(this.select_theme))
          {
            is_checked = true;
            this.radiobutton_theme_list[index].IsChecked = false;
            this.radiobutton_theme_list[index].IsChecked = true;
            break;
          }
        }

        if (!is_checked)
        {
          this.radiobutton_theme_list[this.list_selected_type_subtype_index[1]].IsChecked = false;
          this.radiobutton_theme_list[this.list_selected_type_subtype_index[1]].IsChecked = true;
        }
      }
    }

    /// <summary>
    /// Keeps subtype buttons exclusive, remembers the choice, resolves the checked-card list for
    /// page+type+subtype, and starts the query that matches the active mode on a thread-pool task.
    /// </summary>
    private void Radiobutton_subtype_Checked(object sender, RoutedEventArgs e)
    {
      foreach (var s in this.radiobutton_subtype_list)
      {
        if ((sender as StylusPlugInToggleButton) != s)
        {
          s.IsChecked = false;
        }
      }

      // Stored at slot SelectedIndex+1, matching the read in Combobox_type_SelectionChanged.
      this.list_selected_type_subtype_index[this.combobox_type.SelectedIndex + 1] = this.radiobutton_subtype_list.IndexOf(sender as StylusPlugInToggleButton);

      this.grid_all.Visibility = Visibility.Visible;
      this.row_all.Height = new GridLength(1, GridUnitType.Star);
      this.grid_author.Visibility = Visibility.Collapsed;
      this.row_author.Height = GridLength.Auto;

      this.scrollviewver_all.ScrollToVerticalOffset(0);
      this.itemscontrol_all.ItemsSource = null;

      // type and subtype are read here on the UI thread and captured by the tasks below.
      var type = this.combobox_type.SelectedItem.ToString();
      var subtype = (sender as StylusPlugInToggleButton).Content.ToString();
      this.selectedSubtype = subtype;

      var record_key = this.selectedPage + this.selectedType + this.selectedSubtype;

      if (!this.dict_selected_index_recode.ContainsKey(record_key))
      {
        this.list_current_page_selected_index = new List<int>();
        this.dict_selected_index_recode.Add(record_key, this.list_current_page_selected_index);
        // New 诗人 keys get slot 0 = -1, meaning no author opened, which SetAuthorList reads.
        if (this.radiobutton_author.IsChecked == true)
        {
          this.list_current_page_selected_index.Add(-1);
        }
      }
      else
      {
        this.list_current_page_selected_index = this.dict_selected_index_recode[record_key];
      }

      // The 题材 page has its own buttons and handler, so only the other three modes are dispatched
      // here.
      if (this.radiobutton_grade.IsChecked == true)
      {
        System.Threading.Tasks.Task.Run(() =>
        {
          this.QuestGradePoetryList(type, subtype);
        });
      }
      else if (this.radiobutton_author.IsChecked == true)
      {
        System.Threading.Tasks.Task.Run(() =>
        {
          this.QuestAuthorList(subtype);
        });
      }
      else if (this.radiobutton_image.IsChecked == true)
      {
        System.Threading.Tasks.Task.Run(() =>
        {
          this.QuestImagePoetryList(type, subtype);
        });
      }
    }

    /// <summary>
    /// Keeps theme buttons exclusive, records the theme, resolves the checked-card list for 题材 +
    /// grade + theme, stores the button index in slot 1, and runs the theme query on a thread-pool
    /// task.
    /// </summary>
    private void Radiobutton_theme_Checked(object sender, RoutedEventArgs e)
    {
      foreach (var s in this.radiobutton_theme_list)
      {
        if ((sender as StylusPlugInToggleButton) != s)
        {
          s.IsChecked = false;
        }
      }

      this.grid_all.Visibility = Visibility.Visible;
      this.row_all.Height = new GridLength(1, GridUnitType.Star);
      this.grid_author.Visibility = Visibility.Collapsed;
      this.row_author.Height = GridLength.Auto;

      this.scrollviewver_all.ScrollToVerticalOffset(0);
      this.itemscontrol_all.ItemsSource = null;
      this.select_theme = (sender as StylusPlugInToggleButton).Content.ToString();
      this.selectedSubtype = this.select_theme;
      var record_key = this.selectedPage + this.selectedType + this.selectedSubtype;
      if (!this.dict_selected_index_recode.ContainsKey(record_key))
      {
        this.list_current_page_selected_index = new List<int>();
        this.dict_selected_index_recode.Add(record_key, this.list_current_page_selected_index);
      }
      else
      {
        this.list_current_page_selected_index = this.dict_selected_index_recode[record_key];
      }

      this.list_selected_type_subtype_index[1] = this.radiobutton_theme_list.IndexOf(sender as StylusPlugInToggleButton);

      System.Threading.Tasks.Task.Run(() =>
      {
        this.QuestThemPoetryList(this.select_theme_grade, this.select_theme);
      });
    }
    /// <summary>
    /// 点击返回
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_author_name_Click(object sender, RoutedEventArgs e)
    {
      this.AllCheckVisible?.Invoke(false);
      this.grid_all.Visibility = Visibility.Visible;
      this.row_all.Height = new GridLength(1, GridUnitType.Star);
      this.grid_author.Visibility = Visibility.Collapsed;
      this.row_author.Height = GridLength.Auto;
      this.poetry_card_list_author_poetry.Clear();
      // This is the author-keyed list stored in the record, so clearing it forgets that author's
      // checked works.
      this.list_current_page_selected_index.Clear();
      // Switches back to the subtype list, created by Radiobutton_subtype_Checked; slot 0 = -1
      // keeps SetAuthorList from reopening the author.
      this.list_current_page_selected_index = this.dict_selected_index_recode[this.selectedPage + this.selectedType + this.selectedSubtype];
      this.list_current_page_selected_index[0] = -1;
    }

    /// <summary>
    /// Same as the named back button, but also leaves the empty view that SetAutherPoetryList shows
    /// when the author has no works.
    /// </summary>
    private void Button_author_name_empty_Click(object sender, RoutedEventArgs e)
    {
      this.AllCheckVisible?.Invoke(false);
      this.gridContent.Visibility = Visibility.Visible;

      this.grid_all.Visibility = Visibility.Visible;
      this.row_all.Height = new GridLength(1, GridUnitType.Star);
      this.button_author_empty_name.Visibility = Visibility.Hidden;
      this.gridEmpty.Visibility = Visibility.Collapsed;
      this.grid_author.Visibility = Visibility.Collapsed;
      this.row_author.Height = GridLength.Auto;
      this.poetry_card_list_author_poetry.Clear();
      this.list_current_page_selected_index.Clear();
      this.list_current_page_selected_index = this.dict_selected_index_recode[this.selectedPage + this.selectedType + this.selectedSubtype];
      this.list_current_page_selected_index[0] = -1;
    }

    /// <summary>
    /// 全选改变
    /// </summary>
    /// <param name="isCheck"></param>
    public void OnSelectAllChange(bool isCheck)
    {
      foreach (var it in this.poetry_card_list_content)
      {
        it.SetCardCheck(isCheck);
      }
    }

    /// <summary>
    /// 选中古诗文改变
    /// </summary>
    /// <param name="card"></param>
    /// <param name="isCheck"></param>
    public void OnSelectCardChange(PoetryCardControl card, bool isCheck)
    {
      var index = this.poetry_card_list_content.IndexOf(card);
      if (this.radiobutton_author.IsChecked == true)
      {
        index = this.poetry_card_list_author_poetry.IndexOf(card);
      }

      // A check of an unselected card selects it, adds it to the selection and remembers its
      // index; checking a card already selected changes nothing except the event raised at the
      // end.
      if (isCheck && (!(this.poetry_select_card_list.Contains(card))))
      {
        this.ChangeSelectItem(card);
        this.poetry_select_card_list.Add(card);
        if (this.poetry_card_list_content.Count == this.poetry_select_card_list.Count)
        {
          this.CheckAll?.Invoke(true);
        }

        if (index != -1)
        {
          if (!this.list_current_page_selected_index.Contains(index))
          {
            this.list_current_page_selected_index.Add(index);
          }
        }
      }

      if (isCheck == false && this.poetry_select_card_list.Contains(card))
      {
        this.poetry_select_card_list.Remove(card);
        if (this.poetry_card_list_content.Count != this.poetry_select_card_list.Count)
        {
          this.CheckAll?.Invoke(false);
        }

        if (index != -1)
        {
          // List<int>.Remove removes the first matching value, not the element at that position.
          if (this.list_current_page_selected_index.Contains(index))
          {
            this.list_current_page_selected_index.Remove(index);
          }
        }
      }
      // Raised on every call, even when neither branch changed the selection.
      this.SelectItemChange?.Invoke(this.poetry_select_card_list);
    }


    private void Itemscontrol_MouseDown(object sender, MouseButtonEventArgs e)
    {
      this.clickTime = DateTime.Now;
    }

    /// <summary>
    /// The card is read from the Tag of the element under the pointer. With more than ten cards
    /// already selected, a notification is shown and the card is unchecked.
    /// </summary>
    private void Itemscontrol_MouseUp(object sender, MouseButtonEventArgs e)
    {
      var card = (e.OriginalSource as FrameworkElement).Tag as PoetryCardControl;

      if (this.poetry_select_card_list?.Count >10)
      {
        var infoMsg = new NotificationContent
        {
          Title = "",
          Message = "一次最多选择10首古诗文插入"
        };
        NotificationManager.Show(infoMsg, "portryNotifyArea");
        card?.SetCardCheck(false);
        return;
      }

      var time = DateTime.Now - this.clickTime;
      // A press longer than 200 ms, e.g. 350 ms, or one that ends off a card, does not count as a
      // click.
      if (time.TotalMilliseconds > 200 || card == null)
      {
        return;
      }
      this.ChangeSelectItem(card);
    }

    /// <summary>
    /// Double-clicking a poem inserts it alone: the selection is cleared, set to this card for the
    /// InsertButtonClick handlers, then emptied again. Author cards are ignored.
    /// </summary>
    private void Itemscontrol_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      var card = (e.OriginalSource as FrameworkElement).Tag as PoetryCardControl;
      if (card == null || card.Card_Type == Enum.CARDTYPE.AUTHOR)
      {
        return;
      }
      this.ClearSelectedItems();
      this.poetry_select_card_list.Add(card);

      // 检查下载哪段音频
      MediaFileMananger.Instance.CheckToDownloadResource(card.Poetry);

      this.InsertButtonClick?.Invoke(sender, e);

      this.poetry_select_card_list.Clear();
    }

    /// <summary>
    /// 防止在切换选中状态时取消选中
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Radiobutton_Click(object sender, RoutedEventArgs e)
    {
      // Click fires after the toggle, so true means the button was just checked and nothing more
      // is needed. Otherwise the click unchecked the selected button, and re-checking it raises
      // Checked again, so the page reloads.
      if ((sender as StylusPlugInToggleButton).IsChecked == true)
      {
        e.Handled = true;
        return;
      }
      (sender as StylusPlugInToggleButton).IsChecked = true;
    }

    #endregion 数据生成
  }
}
