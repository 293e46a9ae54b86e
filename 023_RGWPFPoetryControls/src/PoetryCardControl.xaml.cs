/*
 * Renders one selectable card for either a poet or a poem. The constructor that is used sets
 * Card_Type, fills the Title list with one TextBlock per character and the Subtitle list with
 * short strings, and binds both lists as item sources of two item controls. A quick left click
 * toggles the card's checkbox, and the Checked and Unchecked handlers restyle the borders and
 * raise CheckChange so a container can track the selection. The static General* methods build
 * whole lists of cards from query results. GetAuthorbyPoetry reads an author record from a SQLite
 * file found in the local folder or the install directory.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.SQLite.Model;
using RG.WPF.Poetry.Controls.Enum;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RG.WPF.Poetry.Controls
{
    /// <summary>
    /// interaction logic for PoetryCardControl.xaml
    /// </summary>
    public partial class PoetryCardControl : UserControl
    {
        #region 字段
        /// <summary>
        /// Time of the last left-button press; MouseLeftButtonUp measures the press length against
        /// it to decide whether the release counts as a click.
        /// </summary>
        private DateTime clickTime = DateTime.Now;
        /// <summary>
        /// When false, clicks on the card do not toggle the checkbox. The author constructor and
        /// SetCardCheckable clear it, while poem cards keep the default true even when their
        /// checkbox is hidden.
        /// </summary>
        private bool checkable = true;
        private CARDTYPE _card_type;
        private bool _is_card_selected = false;
        private PoetryAuthor _author;
        private int _works_count = 0;
        private PoetryInfo _poetry;
        /// <summary>
        /// Title and Subtitle are the item sources wired in every constructor. A plain List sends
        /// no change notifications, so entries added after the card is shown, or a list swapped in
        /// through the setters, will not reach the item controls.
        /// </summary>
        private List<TextBlock> _title = new List<TextBlock>();
        private List<string> _subtitle = new List<string>();
        #endregion
        #region 属性

        public CARDTYPE Card_Type
        {
            get => _card_type;
            set => _card_type = value;
        }

        public bool Is_Card_Selected
        {
            get => _is_card_selected;
            set => _is_card_selected = value;
        }

        public PoetryAuthor Author
        {
            get => _author;
            set => _author = value;
        }

        public int Works_Count
        {
            get => _works_count;
            set => _works_count = value;
        }

        public PoetryInfo Poetry
        {
            get
            {
                return _poetry;
            }
            set
            {
                // Filters the annotation only when a new, non-null poem with an annotation is
                // assigned, so reassigning the same object skips the work. Each annotation line is
                // keyed by the text before the first full-width colon, or the whole line when
                // there is none. Splitting Content by that key yields more than two pieces when
                // the key occurs at least twice, and such lines are dropped. Example: a key found
                // twice in Content gives three pieces, so the line is removed; found once gives
                // two pieces, so it stays.
                if (value != null && value.Annotation != null && _poetry != value)    //处理作者生平、作品分析重复问题
                {
                    string[] arrAnnotation = value.Annotation.Split('\n');
                    List<string> listAnnotation = arrAnnotation.ToList();
                    foreach (string tmpan in arrAnnotation)
                    {
                        string title = tmpan.Split('：')[0];
                        int count = value.Content.Split(new string[] { title }, StringSplitOptions.None).Count();
                        if (count > 2)
                        {
                            // Remove drops the first line with equal text, so identical lines are
                            // removed one per matching pass.
                            listAnnotation.Remove(tmpan);
                        }
                    }
                    // The kept lines are joined back with newlines into the same PoetryInfo
                    // object, so the caller's instance is changed, not a copy.
                    value.Annotation = "";
                    foreach (string tmpan in listAnnotation)
                    {
                        value.Annotation += tmpan;
                        if (tmpan != listAnnotation.LastOrDefault())
                        {
                            value.Annotation += "\n";
                        }
                    }
                }
                _poetry = value;
            }
        }

        public List<TextBlock> Title
        {
            get => _title;
            set => _title = value;
        }

        public List<string> Subtitle
        {
            get => _subtitle;
            set => _subtitle = value;
        }
        #endregion
        #region 构造函数
        /// <summary>
        /// Leaves the card with empty title and subtitle lists and a default Card_Type; nothing
        /// here fills the lists.
        /// </summary>
        public PoetryCardControl()
        {

            InitializeComponent();
            itemscontrol_poetry_title.ItemsSource = Title;
            itemscontrol_poetry_subtitle.ItemsSource = Subtitle;
            Author = null;
            Poetry = null;
        }
        /// <summary>
        /// 作者卡片用的构造函数，不可勾选，checkbox隐藏
        /// </summary>
        /// <param name="author"></param>
        /// <param name="works_count"></param>
        /// <param name="keyword"></param>
        public PoetryCardControl(PoetryAuthor author, int works_count,string keyword = "")
        {
            InitializeComponent();
            itemscontrol_poetry_title.ItemsSource = Title;
            itemscontrol_poetry_subtitle.ItemsSource = Subtitle;
            Author = author;
            Works_Count = works_count;
            Card_Type = CARDTYPE.AUTHOR;
            // Author cards cannot be selected: the checkbox is hidden and checkable is cleared so
            // MouseLeftButtonUp never toggles it.
            card_check.Visibility = Visibility.Hidden;
            checkable = false;
            this.Poetry = null;
            string name = author.Name;
            // Each character of the name becomes its own TextBlock tagged with this card, so a
            // handler that receives a character block can reach its card through Tag.
            for (int i = 0; i < name.Length; i++)
            {
                char character = name[i];
                TextBlock textBlock = new TextBlock()
                {
                    Text = Convert.ToString(character),
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(77, 82, 75)),
                    Tag = this,
                    FontSize = 20,
                    FontWeight = FontWeights.Bold
                };

                Title.Add(textBlock);

            }
            // Only the first occurrence of the keyword is recolored: IndexOf gives its start, and
            // the next keyword.Length blocks get the highlight brush. Example: a three-character
            // name with a two-character keyword found at index 1 recolors blocks 1 and 2.
            if (keyword != null && keyword.Length != 0 && author.Name.IndexOf(keyword) != -1)
            {
                for (int i = 0; i < keyword.Length; i++)
                {
                    Title[author.Name.IndexOf(keyword) + i].Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(86, 164, 61));
                }
            }

            // Subtitle holds the works count followed by a unit word, each shown as a separate
            // item.
            Subtitle.Add(Convert.ToString(works_count));
            Subtitle.Add("首");

            // Any Gender value other than the exact string compared here gets the female
            // background resource. SetResourceReference keeps following the resource if it is
            // replaced.
            label_background.SetResourceReference(BackgroundProperty, author.Gender == "男" ? "img_male_poet_background" : "img_female_poet_background");
            // Poets with zero works get a collapsed card, so it takes no space in whatever list
            // holds it.
            if (works_count == 0) {
                Visibility = Visibility.Collapsed; //有作者无诗词时，隐藏显示
            }
        }
        public PoetryCardControl(PoetryInfo poetry, string keyword = "", Visibility checkVisiblity = Visibility.Visible)
        {
            InitializeComponent();
            itemscontrol_poetry_title.ItemsSource = Title;
            itemscontrol_poetry_subtitle.ItemsSource = Subtitle;
            // Goes through the Poetry setter, so duplicate annotation lines are filtered before
            // the card keeps the poem.
            Poetry = poetry;
            Card_Type = CARDTYPE.POETRY;
            Author = null;
            // checkVisiblity only changes how the checkbox looks. checkable stays true, so a quick
            // click still toggles a hidden checkbox and raises CheckChange.
            card_check.Visibility = checkVisiblity;
            string title = poetry.Title;
            for (int i = 0; i < title.Length; i++)
            {
                char character = title[i];
                TextBlock textBlock = new TextBlock()
                {
                    Text = Convert.ToString(character),
                    Margin = new Thickness(5, -2, 0, 0),
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(77, 82, 75)),
                    Tag = this,
                    FontSize = 18,
                    FontWeight = FontWeights.Bold
                };
                // ASCII and full-width parentheses and book-title marks are turned 90 degrees with
                // a LayoutTransform, which also rotates the space layout reserves for them, unlike
                // a RenderTransform.
                if (character == '(' || character == ')' || character == '（' || character == '）' || character == '《' || character == '》')
                {
                    TransformGroup transformGroup = new TransformGroup();
                    RotateTransform rotateTransform = new RotateTransform()
                    {
                        Angle = 90
                    };
                    transformGroup.Children.Add(rotateTransform);
                    textBlock.LayoutTransform = transformGroup;

                }

                Title.Add(textBlock);

            }

            // Applies the same first-occurrence highlighting as for author names, here to the poem
            // title.
            if (keyword != null && keyword.Length != 0 && poetry.Title.IndexOf(keyword) != -1)
            {
                for (int i = 0; i < keyword.Length; i++)
                {
                    Title[poetry.Title.IndexOf(keyword) + i].Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(86, 164, 61));
                }
            }
            // Subtitle gets the dynasty one character per item, then a separator and the author's
            // characters when the author text is not blank after trimming. The parameterless Split
            // of the one-character string returns it as a single-element array.
            Subtitle.AddRange(poetry.Dynasty.ToList().ConvertAll(c => Convert.ToString(c)));
            if (!string.IsNullOrEmpty(poetry.Author.Trim()))
            {
                Subtitle.AddRange("·".Split());
                Subtitle.AddRange(poetry.Author.ToList().ConvertAll(c => Convert.ToString(c)));
            }
            label_background.SetResourceReference(BackgroundProperty, "img_common_background");
        }

        public static List<PoetryCardControl> GeneralAuthorControlList(List<PoetryAuthor> author_list, List<int> works_count_list, string keyword = "")
        {
            // The two lists are paired by index, so a length mismatch returns null instead of an
            // empty list; callers must check for null.
            if (author_list.Count != works_count_list.Count)
            {
                return null;
            }
            List<PoetryCardControl> res = new List<PoetryCardControl>();
            int i = 0;
            foreach (var author in author_list)
            {
                res.Add(new PoetryCardControl(author, works_count_list[i++], keyword));
            }
            return res;
        }

        /// <summary>
        /// Builds poem cards with a visible checkbox. GeneralMorePoetryControlList differs only in
        /// hiding it, and clicks on those cards still toggle selection.
        /// </summary>
        public static List<PoetryCardControl> GeneralPoetryControlList(List<PoetryInfo> poetry_list, string keyword = "")
        {
            List<PoetryCardControl> res = new List<PoetryCardControl>();
            foreach (var poetry in poetry_list)
            {
                res.Add(new PoetryCardControl(poetry,keyword,Visibility.Visible));
            }
            return res;
        }
        public static List<PoetryCardControl> GeneralMorePoetryControlList(List<PoetryInfo> poetry_list, string keyword = "")
        {
            List<PoetryCardControl> res = new List<PoetryCardControl>();
            foreach (var poetry in poetry_list)
            {
                res.Add(new PoetryCardControl(poetry, keyword, Visibility.Hidden));
            }
            return res;
        }
        #endregion
        #region 函数
        public void ChangeCheckState()
        {
        }
        /// <summary>
        /// Setting IsChecked raises Checked or Unchecked only when the value changes, and that
        /// handler restyles the card and raises CheckChange.
        /// </summary>
        public void SetCardCheck(bool isCkeck)
        {
            card_check.IsChecked = isCkeck;
        }
        public void SetCardCheckable(bool checkable)
        {
            this.checkable = checkable;
            // Making the card uncheckable also clears its check, which raises CheckChange(false)
            // when it was checked, so listeners drop it from their selection.
            if (!checkable)
            {
                card_check.Visibility = Visibility.Collapsed;
                SetCardCheck(false);
            }
            else
            {
                card_check.Visibility = Visibility.Visible;
            }
        }
        public PoetryAuthor GetAuthorbyPoetry(PoetryInfo poetryInfo)
        {
            // Prefers poetry.db in the local folder and falls back to the install directory only
            // when the local file is missing and that directory is set. Otherwise the local path
            // is used even if no file is there.
            string dbfile = System.IO.Path.Combine(Constants.LocalFolder, "poetry.db");
            if (!File.Exists(dbfile) && !string.IsNullOrEmpty(Constants.InstallMateLuncherDirectory))
            {
                dbfile = System.IO.Path.Combine(Constants.InstallMateLuncherDirectory, "poetry.db");
            }
            BLLPoetryAuthor bll_author = new BLLPoetryAuthor("Data Source=" + dbfile + ";Version=3");
            // The poem's author text is passed as the value to match for the Name field.
            return bll_author.Find("Name", poetryInfo.Author);
        }
        #endregion
        #region 事件
        /// <summary>
        /// Raised with the card and its new state from Card_Checked and Card_Unchecked, so it fires
        /// both for clicks and for programmatic changes through SetCardCheck and SetCardCheckable.
        /// </summary>
        public event CheckChangeHandler CheckChange;
        public delegate void CheckChangeHandler(PoetryCardControl card,bool isCkeck);
        #endregion


        #region 系统自动生成

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            clickTime = DateTime.Now;
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TimeSpan span = DateTime.Now - clickTime;
            // Only a press released within 200 ms counts as a click; a longer press leaves the
            // check unchanged.
            if (checkable && span.TotalMilliseconds <= 200)
            {
                if (card_check.IsChecked == true)
                {
                    // Setting IsChecked raises the routed event once, and the handler below
                    // raises CheckChange.
                    card_check.IsChecked = false;
                }
                else
                {
                    card_check.IsChecked = true;
                }
            }
        }

        private void Card_Checked(object sender, RoutedEventArgs e)
        {
            // In the checked state the outer border gets the highlight brush and the inner border
            // turns fully transparent; Card_Unchecked reverses both.
            boder_background.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(86, 164, 61));
            label_background.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
            // Reassigning the value it already has raises no further Checked event, so this line
            // does not recurse.
            card_check.IsChecked = true;
            CheckChange?.Invoke(this, true);
            // Marking the routed event handled stops it from bubbling on to parent elements.
            e.Handled = true;
        }

        private void Card_Unchecked(object sender, RoutedEventArgs e)
        {
            boder_background.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
            label_background.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 219, 219, 219));
            card_check.IsChecked = false;
            CheckChange?.Invoke(this, false);
            e.Handled = true;
        }
        #endregion
    }
}
