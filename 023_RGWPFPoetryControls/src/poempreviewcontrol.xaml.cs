/*
 * Shows one poem card: title, author, the original text with annotated keywords underlined, an
 * optional translation column, and expandable title and poet sections whose buttons open wiki
 * links or related-poem lists. After Loaded, a fade-in runs InitResouce, which builds those
 * buttons and calls RefreshPoem to split the text into rows fitted to the panel widths and place
 * them by margin. Each checkbox change resizes the panels and calls RefreshPoem again. Clicking a
 * keyword opens one shared popup with its annotation, tracked through CheckedPopup,
 * CheckedTextBlock and ClickCurrentStatus. CreateElementScreenshot saves a PNG and returns the
 * card state as JSON.
 */
using Com.Zenvelin;
using Com.Zenvelin.Utils;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Poetry.Controls.Model;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.Controls.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Clipboard = System.Windows.Clipboard;
using DataObject = System.Windows.DataObject;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;

namespace RG.WPF.Poetry.Controls
{
    /// <summary>
    /// PoemPreviewControl.xaml 的交互逻辑
    /// </summary>
    public partial class PoemPreviewControl : UserControl
    {
        /// <summary>
        /// Shared by every instance because it is static. UpdateSize sets it to the window size
        /// divided by 1920x1080, and only Popup_LabelSizeChanged reads it, using X to scale the
        /// popup font. A 2560x1440 window gives (1.333, 1.333), so the 36 px annotation text
        /// becomes 48.
        /// </summary>
        static private Point scaling = new Point(1, 1);
        /// <summary>
        /// Handed to the related-poems window in Button_MoreAboutTheme and Button_MoreAboutPoet
        /// just before that window is shown; this class does not read it otherwise.
        /// </summary>
        public Window SearchWindow;

        #region 供父界面使用的属性
        [DllImport("user32.dll")]
        public static extern int SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// The popup currently open for a keyword, or null. KeyClickOrTouch sets it together with
        /// CheckedTextBlock and the closing paths clear both; KeyClickOrTouch and
        /// ScrollViewer_ScrollChanged close it whenever CheckedTextBlock is non-null.
        /// </summary>
        public Popup CheckedPopup;
        /// <summary>
        /// The keyword TextBlock whose popup is open. Its parent Grid holds the keyword and its
        /// underline Line, which take the brand brush while selected and go back to black when the
        /// selection is cleared.
        /// </summary>
        public TextBlock CheckedTextBlock;

        /// <summary>
        /// True while the title section is expanded. TitleExpand_Click flips it, InitResouce reads
        /// it to decide whether freshly built title buttons start visible, and
        /// CreateElementScreenshot copies it into the saved state.
        /// </summary>
        public bool TitleFlag
        {
            get
            {
                return titleFlag;
            }

            set
            {
                titleFlag = value;
            }
        }

        /// <summary>
        /// True while the poet section is expanded; PoetExpandLabel_Click flips it, and InitResouce
        /// and CreateElementScreenshot read it the same way as TitleFlag.
        /// </summary>
        public bool PoetFlag
        {
            get
            {
                return poetFlag;
            }

            set
            {
                poetFlag = value;
            }
        }

        /// <summary>
        /// Looked up in application resources on first use and cached. If the key is not found the
        /// field stays null, so the lookup is repeated on every read. Popup_Opened applies this
        /// style when the popup is placed above the keyword.
        /// </summary>
        private Style PopupBottomStyle
        {
            get
            {
                return popupBottomStyle ?? (popupBottomStyle = Application.Current.TryFindResource("RG.ContentControl.PopupContent.Bottom.Big") as Style);
            }
        }

        /// <summary>
        /// Same lazy lookup as PopupBottomStyle; Popup_Opened applies it when the popup is placed
        /// below the keyword.
        /// </summary>
        private Style PopupTopStyle
        {
            get
            {
                return popupTopStyle ?? (popupTopStyle = Application.Current.TryFindResource("RG.ContentControl.PopupContent.Top.Big") as Style);
            }
        }

        /// <summary>
        /// Stored and returned only; nothing else in this class reads it.
        /// </summary>
        public Color BgColor
        {
            get
            {
                return bgColor;
            }

            set
            {
                bgColor = value;
            }
        }

        /// <summary>
        /// Mirrors the original-text checkbox. It starts true and the four checkbox handlers
        /// rewrite it; RefreshPoem receives OCheck &amp;&amp; ICheck to choose the side-by-side
        /// layout, and in single-column mode OCheck decides whether the loop counts original lines
        /// or translation lines.
        /// </summary>
        public bool OCheck
        {
            get
            {
                return oCheck;
            }

            set
            {
                oCheck = value;
            }
        }

        /// <summary>
        /// Mirrors the translation checkbox (interpretationCheck); it starts false and is set by
        /// the same four checkbox handlers as OCheck.
        /// </summary>
        public bool ICheck
        {
            get
            {
                return iCheck;
            }

            set
            {
                iCheck = value;
            }
        }

        /// <summary>
        /// Each read returns a new random GUID, so two reads never match, and assigned values are
        /// discarded. The id saved with a screenshot lives in info.Id instead.
        /// </summary>
        public string Id
        {
            get
            {
                return Guid.NewGuid().ToString();
            }

            set
            {
            }
        }

        /// <summary>
        /// Holds a ClickStatus value as an int. A keyword press sets Self and a press on the popup
        /// sets Popup, which makes Canvas_MouseLeftButtonDown keep the popup open for that one
        /// press before it resets the value to Out.
        /// </summary>
        public int ClickCurrentStatus;

        /// <summary>
        /// Raised by Button_Click after the popup has been closed.
        /// </summary>
        public event RoutedEventHandler ExitButtonClick;
        /// <summary>
        /// Raised by Cardchange_Click before the media download check runs.
        /// </summary>
        public event RoutedEventHandler CardChangeButtonClick;
        /// <summary>
        /// Raised with null event args after InitResouce finishes, on every completion of the
        /// fade-in.
        /// </summary>
        public event RoutedEventHandler InitCompleted;
        /// <summary>
        /// 题目题材分享记录
        /// </summary>
        public event PoemPreviewControlTitleButtonClickHandler TitleButtonClick;
        /// <summary>
        /// 作者分享记录
        /// </summary>
        public event PoemPreviewControlPoetButtonClickHandler PoetButtonClick;
        /// <summary>
        /// 关键字解释
        /// </summary>
        public event KeyWordClicked KeyWordClickedEvent;
        #endregion


        #region Variable
        private ILog log;
        private bool titleFlag;
        private bool poetFlag;
        private double poemHeight;
        private double descriptionHeight;
        private Style popupBottomStyle;
        private Style popupTopStyle;
        /// <summary>
        /// Maps each keyword found in the displayed text to its annotation text. IsKey fills it and
        /// keeps the first meaning seen for a keyword, KeyClickOrTouch reads it, and RefreshPoem
        /// clears it before rebuilding the rows.
        /// </summary>
        Dictionary<string, string> keysDict = new Dictionary<string, string>();
        /// <summary>
        /// Card state serialised by CreateElementScreenshot. SetInfo replaces it, and a null left
        /// by SetInfo is swapped for a new instance before saving.
        /// </summary>
        SavePoetryInfo info = new SavePoetryInfo();
        /// <summary>
        /// Used whenever one column, or neither, is shown; both background images are loaded in
        /// InitResouce.
        /// </summary>
        ImageBrush bCanvas = new ImageBrush(); // A背景
        /// <summary>
        /// Used only while the original and the translation are shown side by side.
        /// </summary>
        ImageBrush bsCanvas = new ImageBrush(); // AI背景
        /// <summary>
        /// Header heights saved just before clearing both checkboxes collapses those sections; they
        /// are written back when either checkbox is checked again, and they are 0 until the first
        /// save.
        /// </summary>
        double titleBorderHeight;
        double poemBorderHeight;
        double poetGridHeight;
        double statckPanelContentHeight;
        double titleGridHeight;
        bool iCheck = false; // 原文
        /// <summary>
        /// Set once StatckGridPoem_SizeChanged has applied the constructor's initial checkbox
        /// states. Until then InitResouce and Canvas_SizeChanged always redraw in single-column
        /// form on the single background.
        /// </summary>
        bool firstOCheck = false; // 翻译
        /// <summary>
        /// Stamped with the current time each time ClosePotryPopupWindow closes an open popup;
        /// before that it holds the construction time.
        /// </summary>
        public DateTime ClosePopUpTime = DateTime.Now;
        private bool oCheck = true;
        /// <summary>
        /// One-shot guards for the automatic expansion requested through titleClick and poetClick;
        /// StackPanelTitleDescription_SizeChanged and StackPanelPoetDescription_SizeChanged use
        /// them.
        /// </summary>
        private bool firstClickTitle = false;
        private bool secondTitle = false;
        private bool firstClickPoet = false;
        private bool secondPoet = false;
        /// <summary>
        /// Constructor options. titleClick and poetClick ask for the title and poet sections to
        /// open automatically once; oClick and iClick are the initial original and translation
        /// checkbox states, applied in StatckGridPoem_SizeChanged.
        /// </summary>
        private bool titleClick = false;
        private bool poetClick = false;
        private bool oClick = true;
        private bool iClick = false;
        /// <summary>
        /// Fade-in storyboard, created anew by every InitStory call.
        /// </summary>
        private Storyboard beginStory;
        private Color bgColor;
        List<List<Border>> om = new List<List<Border>>();
        /// <summary>
        /// Rows of the original text: one inner list per source line, each holding one Border per
        /// display row. RefreshPoem appends to it, lays it out and then clears it, so it is empty
        /// between calls.
        /// </summary>
        List<List<Border>> sm = new List<List<Border>>();
        /// <summary>
        /// The card whose Poetry and Author supply all displayed text; only the full constructor
        /// assigns it.
        /// </summary>
        private PoetryCardControl poetryCardControl;
        private bool pptPreview;
        /// <summary>
        /// Title-area buttons in display order: the fixed title wiki button first, then one button
        /// per theme and per image. SplitAboutButton distributes them over the two button rows.
        /// </summary>
        List<UIElement> titleUIElements = new List<UIElement>();
        /// <summary>
        /// Set by the host; InitResouce shows the change-poem button only when this is PlayerPrev.
        /// </summary>
        private Enum.TARGETSCENE _scene;
        /// <summary>
        /// Stored and returned only; nothing else in this class reads it.
        /// </summary>
        private double whiteBoardScale = 1;
        #endregion

        /// <summary>
        /// Outside the PlayerPrev scene, true makes the exit-preview button visible.
        /// </summary>
        public bool PptPreview { get { return pptPreview; } set { pptPreview = value; } }

        /// <summary>
        /// 场景，是直接打开资源展示，播放器中展示
        /// </summary>
        public Enum.TARGETSCENE Scene
        {
            get
            {
                return _scene;
            }

            set
            {
                _scene = value;
            }
        }

        /// <summary>
        /// 白板缩放比例,播放、分享、删除按钮随白板缩放，缩放中心为底部用于缩放的按钮
        /// </summary>
        public double WhiteBoardScale
        {
            get
            {
                return whiteBoardScale;
            }

            set
            {
                whiteBoardScale = value;
            }
        }

        #region Method

        /// <summary>
        /// Returns the state object last saved or set, typed as object.
        /// </summary>
        public object GetInfo()
        {
            return info;
        }

        /// <summary>
        /// Anything that is not a SavePoetryInfo, null included, leaves info null;
        /// CreateElementScreenshot then starts from a new instance.
        /// </summary>
        public void SetInfo(object info)
        {
            this.info = info as SavePoetryInfo;
        }

        /// <summary>
        /// 默认构造函数
        ///</summary>
        public PoemPreviewControl()
        {
            // Sets no card. The load path reads poetryCardControl, which only the other
            // constructor assigns.
            InitializeComponent();
        }

        /// <summary>
        /// 完整参数构造函数
        ///</summary>
        public PoemPreviewControl(PoetryCardControl poetryCardControl, bool titleClick = false, bool poetClick = false, bool oClick = true, bool iClick = false)
        {
            // The card is stored before InitializeComponent, so a checkbox handler raised while
            // the XAML loads, which calls RefreshPoem, can already read the poem.
            this.poetryCardControl = poetryCardControl;
            InitializeComponent();
            this.titleClick = titleClick;
            this.poetClick = poetClick;
            this.oClick = oClick;
            this.iClick = iClick;
            // Every instance subscribes, and each event rewrites the shared static scaling.
            DpiUtil.DisplaySettingsChanged += DpiUtil_DisplaySettingsChanged;
        }

        #region InitStory 初始化动画,回掉InitResouce
        /// <summary>
        /// Fades the control's Opacity from 0 to 1 over 100 ms and does the real setup in
        /// Completed, by which time layout has given canvas the ActualWidth and ActualHeight that
        /// InitResouce uses for every size. Each Loaded builds a new storyboard, so setup reruns
        /// every time the control is loaded.
        /// </summary>
        private void InitStory()
        {
            beginStory = new Storyboard();

            DoubleAnimation opacityAnimation = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(100));
            Storyboard.SetTarget(opacityAnimation, this);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(OpacityProperty));
            beginStory.Children.Add(opacityAnimation);
            beginStory.Completed += delegate (object s, EventArgs e)
            {
                InitResouce();
                InitCompleted?.Invoke(this, null);
                // Blocks the UI thread for 50 ms after the InitCompleted handlers have run.
                System.Threading.Thread.Sleep(50);
            };
            beginStory.Begin();
        }
        #endregion

        #region InitResouce 初始化资源
        /// <summary>
        /// Rebuilds everything that depends on the card and the canvas size: title and poet
        /// buttons, labels, the positions of the checkboxes and buttons and, before the initial
        /// checkbox states are applied, the poem rows. Button visibility follows TitleFlag and
        /// PoetFlag as they stand at that moment.
        /// </summary>
        private void InitResouce()
        {
            ResourceDictionary fontdictionary = new ResourceDictionary();
            fontdictionary.Source = new Uri("pack://application:,,,/RG.WPF.Poetry.Controls;component/Styles/Themes/Font.xaml");

            bCanvas.ImageSource = new BitmapImage(new Uri("pack://application:,,,/RG.WPF.Poetry.Controls;component/Images/background.png")); ; // A背景
            bsCanvas.ImageSource = new BitmapImage(new Uri("pack://application:,,,/RG.WPF.Poetry.Controls;component/Images/background_s.png")); // AI背景

            // Content width is 87.4% of the canvas, 1678 on a 1920-wide canvas; the scroll area is
            // the canvas height less 260, so 820 on a 1080-high canvas.
            stackPanel.Width = canvas.ActualWidth * 0.874; // stackPanel内容宽度 1680
            scrollViewer.Height = canvas.ActualHeight - 260;

            // While the title section is open, any size change of the second button row resizes
            // the title border to the description panel's height plus 10.
            stackPanelTitleButtonTwo.SizeChanged += delegate (object s, SizeChangedEventArgs e)
            {
                if (TitleFlag)
                {
                    titleBorder.Height = stackPanelTitleDescription.ActualHeight + 10; // 动态改变title部分高度
                }
            };

            ResourceDictionary rd;
            rd = new ResourceDictionary() { Source = new Uri("pack://application:,,,/RG.WPF.Poetry.Controls;component/Styles/ButtonStyle.xaml") };

            // The button list and both button panels are emptied so a later run does not keep
            // buttons from an earlier one.
            titleUIElements.Clear();
            stackPanelPoetButton.Children.Clear();
            stackPanelTitleButton.Children.Clear();

            /*
             * 自动生成题材和意象百科按钮
             */
            StylusPlugInButton titleBaikeButton = new StylusPlugInButton() { Content = "  古诗文百科  ", FontSize = 14, Style = (Style)rd["radiusButton"] };
            titleUIElements.Add(titleBaikeButton);
            titleBaikeButton.SizeChanged += TitleBaikeButton_SizeChanged;

            // The theme string is normalised in place on the card, full-width commas becoming
            // ASCII, so one Split handles both; a theme of A，B yields the entries A and B.
            poetryCardControl.Poetry.Theme = poetryCardControl.Poetry.Theme.Replace('，', ',');
            List<string> subs = new List<string>();
            subs.AddRange(poetryCardControl.Poetry.Theme.Split(new char[] { ',' }));
            foreach (string s in subs)
            {
                // A button is created only for non-empty entries for which the related-poems
                // window reports results; consecutive commas give empty entries, which are
                // skipped.
                if (IsExist_MoreAboutTheme(s) && !String.IsNullOrEmpty(s))
                {
                    // Tag carries name,kind, which Button_MoreAboutTheme passes on unchanged.
                    // InvokeAction runs the same handler with the button itself as sender, so the
                    // Tag lookup still works on that path.
                    StylusPlugInButton aboutButton = new StylusPlugInButton() { Content = "  更多\"" + s + "\"题材的古诗文  ", Tag = s + ",题材", FontSize = 14, Style = (Style)rd["radiusButton"] };
                    aboutButton.Click += new RoutedEventHandler(Button_MoreAboutTheme);
                    aboutButton.InvokeAction = () => Button_MoreAboutTheme(aboutButton, null);
                    if (!TitleFlag)
                    {
                        aboutButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        aboutButton.Visibility = Visibility.Visible;
                    }
                    titleUIElements.Add(aboutButton);
                }
            }

            // Image entries go through the same normalisation and filter as themes and share
            // Button_MoreAboutTheme; only the kind in the Tag and the label text differ.
            poetryCardControl.Poetry.Image = poetryCardControl.Poetry.Image.Replace('，', ',');
            subs = new List<string>();
            subs.AddRange(poetryCardControl.Poetry.Image.Split(new char[] { ',' }));
            foreach (string s in subs)
            {
                if (IsExist_MoreAboutTheme(s) && !String.IsNullOrEmpty(s))
                {
                    StylusPlugInButton aboutButton = new StylusPlugInButton() { Content = "  更多\"" + s + "\"意象的古诗文  ", Tag = s + ",意象", FontSize = 14, Style = (Style)rd["radiusButton"] };
                    aboutButton.Click += new RoutedEventHandler(Button_MoreAboutTheme);
                    aboutButton.InvokeAction = () => Button_MoreAboutTheme(aboutButton, null);
                    if (!TitleFlag)
                    {
                        aboutButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        aboutButton.Visibility = Visibility.Visible;
                    }
                    titleUIElements.Add(aboutButton);
                }
            }

            textTitleDescription.Text = poetryCardControl.Poetry.Introduce;
            // Any size change of the first button row reruns SplitAboutButton.
            stackPanelTitleButton.SizeChanged += TitleBaikeButton_SizeChanged;
            /*
             * 自动生成作者百科按钮
             */
            StylusPlugInButton poetBaikeButton = new StylusPlugInButton() { Content = "  诗人百科  ", FontSize = 14, Style = (Style)rd["radiusButton"] };
            // A missing Author falls back to the name 佚名, which is then used for both name labels,
            // the related-poems button text and its Tag.
            string authorN = (poetryCardControl.Author != null ? poetryCardControl.Author.Name : "佚名");
            StylusPlugInButton aboutPoetButton = new StylusPlugInButton() { Content = "  更多\"" + authorN + "\"的古诗文  ", FontSize = 14, Tag = (authorN), Style = (Style)rd["radiusButton"] };
            aboutPoetButton.Click += new RoutedEventHandler(Button_MoreAboutPoet);
            aboutPoetButton.InvokeAction = () => Button_MoreAboutPoet(aboutPoetButton, null);
            textPoetDescription.Text = (poetryCardControl.Author != null ? poetryCardControl.Author.Introduce : "");
            dynastyLabel.Content = (poetryCardControl.Author != null ? poetryCardControl.Author.Dynasty : poetryCardControl.Poetry.Dynasty); ;
            dynastyLabelDefault.Content = (poetryCardControl.Author != null ? poetryCardControl.Author.Dynasty : poetryCardControl.Poetry.Dynasty); ;

            // A missing author and the name 佚名 are treated alike: the expand control is hidden and
            // the default name label and dot are shown instead.
            if (poetryCardControl.Author == null || poetryCardControl.Author.Name == "佚名")
            {
                poetExpandLabel.Visibility = Visibility.Hidden;
                poetDefault.Visibility = Visibility.Visible;
                pointDefault.Visibility = Visibility.Visible;
            }
            else
            {
                poetDefault.Visibility = Visibility.Hidden;
                dynastyLabel.Visibility = Visibility.Visible;
                point.Visibility = Visibility.Visible;
                poetExpandLabel.Visibility = Visibility.Visible;
                poetImage.Visibility = Visibility.Visible;
                // Removing before adding keeps exactly one subscription even though InitResouce
                // runs on every load.
                poetExpandLabel.Click -= PoetExpandLabel_Click;
                poetExpandLabel.Click += PoetExpandLabel_Click;
                poetExpandLabel.InvokeAction = () => PoetExpandLabel_Click(null, null);
            }

            poemNameLabel.Text = poetryCardControl.Poetry.Title;
            poetNameLabel.Content = authorN;
            poetNameLabelDefault.Content = authorN;

            // Full content width for the original; the checkbox handlers narrow these later for
            // side-by-side mode.
            statckPanelContentCanvas.Width = canvas.ActualWidth * 0.874;
            statckPanelPoem.Width = canvas.ActualWidth * 0.874;
            statckGridPoem.Width = canvas.ActualWidth * 0.874;
            // Draws the poem only before the initial checkbox states are applied; afterwards the
            // checkbox handlers and Canvas_SizeChanged redraw it. With the defaults OCheck true
            // and ICheck false this draws the original alone.
            if (!firstOCheck)
            {
                canvas.Background = bCanvas;
                RefreshPoem(poetryCardControl.Poetry.Content, poetryCardControl.Poetry.Annotation, poetryCardControl.Poetry.Translation, OCheck && ICheck);
            }
            // poemHeight and descriptionHeight hold whatever the last RefreshPoem computed.
            statckPanelPoem.Height = poemHeight;
            statckPanelDescription.Height = descriptionHeight;

            // Poet buttons start visible only if the poet section is already expanded.
            if (!PoetFlag)
            {
                poetBaikeButton.Visibility = Visibility.Collapsed;
                aboutPoetButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                poetBaikeButton.Visibility = Visibility.Visible;
                aboutPoetButton.Visibility = Visibility.Visible;
            }
            if (!TitleFlag)
            {
                titleBaikeButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                titleBaikeButton.Visibility = Visibility.Visible;
            }
            stackPanelPoetButton.Children.Add(poetBaikeButton);
            // The related-poems button joins the panel only when the window has results for this
            // author; the wiki button is always added.
            if (Exist_MoreAboutPoet(authorN))
            {
                stackPanelPoetButton.Children.Add(aboutPoetButton);
            }

            // Positions scale with the canvas: on 1920x1080 the scroll area starts at x 121, the
            // two checkboxes at x 835 and 974 with y 980, and the change-poem button at (1850,
            // 960).
            scrollViewer.Margin = new Thickness(canvas.ActualWidth * 0.063, 0, 0, 0); // stackPanel left
            originCheck.Margin = new Thickness(canvas.ActualWidth * 0.4351, canvas.ActualHeight - 100, 0, 0); // 原文 left:835(计算) top:1055
            interpretationCheck.Margin = new Thickness(canvas.ActualWidth * 0.5075, canvas.ActualHeight - 100, 0, 0); // 翻译 left:975 top:1055
            cardchange.Margin = new Thickness(canvas.ActualWidth - 70, canvas.ActualHeight - 120, 0, 0); // 换一首 left:1790 top:1035
            originCheck.Visibility = Visibility.Visible;
            interpretationCheck.Visibility = Visibility.Visible;
            titleImage.Visibility = Visibility.Visible;
            point.Visibility = Visibility.Visible;
            // The change-poem button appears only in the PlayerPrev scene, where the exit button
            // is always hidden; in other scenes the exit button shows only with PptPreview.
            if (Scene == Enum.TARGETSCENE.PlayerPrev)
            {
                cardchange.Visibility = Visibility.Visible; // 换一首按钮
                exitPreviewBtn.Visibility = Visibility.Collapsed; // 退出预览按钮
            }
            else
            {
                cardchange.Visibility = Visibility.Collapsed;
                if (!PptPreview)
                    exitPreviewBtn.Visibility = Visibility.Collapsed;
                else
                    exitPreviewBtn.Visibility = Visibility.Visible;
            }
            // Each InvokeAction calls the same handler as Click but with a null sender and null
            // args; Button_Click passes those nulls on to ExitButtonClick.
            titleBaikeButton.Click += (s_, e_) => Button_AboutPoem(s_, e_);
            titleBaikeButton.InvokeAction = () => Button_AboutPoem(null, null);
            poetBaikeButton.Click += (s_, e_) => Button_AboutPoet(s_, e_);
            poetBaikeButton.InvokeAction = () => Button_AboutPoet(null, null);
            exitPreviewBtn.InvokeAction = () => Button_Click(null, null);
            cardchange.InvokeAction = () => Cardchange_Click(null, null);
            titleExpand.InvokeAction = () => TitleExpand_Click(null, null);
        }
        #endregion

        //加载完成事件
        private void PoemPreviewControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Every Loaded starts the fade-in, whose completion runs InitResouce.
            InitStory();
        }

        #region SplitAboutButton 按钮换行 
        /// <summary>
        /// Lays the title buttons over two rows: each button adds its width plus a 12 px gap to a
        /// running total, and once the total passes the description panel's width that button and
        /// every later one go to the second row. Collapsed buttons report ActualWidth 0, so a split
        /// made while they are hidden puts all of them on the first row; the SizeChanged hooks
        /// rerun the split when sizes change.
        /// </summary>
        private void SplitAboutButton()
        {
            double buttonLength = 0;
            List<UIElement> uIElements = new List<UIElement>();
            foreach (UIElement button in titleUIElements)
            {
                uIElements.Add(button);
            }
            // Both rows are emptied first because an element can have only one parent; adding a
            // button still held by the other row would throw.
            stackPanelTitleButton.Children.Clear();
            stackPanelTitleButtonTwo.Children.Clear();

            for (int i = 0; i < uIElements.Count; i++)
            {
                buttonLength += ((StylusPlugInButton)uIElements[i]).ActualWidth;
                buttonLength = buttonLength + 12;


                // Example: a 600-wide panel and buttons 200, 250 and 180 wide give running totals
                // 212, 474 and 666, so the first two stay on row one and the third goes to row
                // two. Totals only grow, so once a button overflows all later ones do too.
                if (buttonLength > stackPanelTitleDescription.ActualWidth)
                {
                    stackPanelTitleButtonTwo.Children.Add((StylusPlugInButton)uIElements[i]);
                }
                else
                {
                    stackPanelTitleButton.Children.Add((StylusPlugInButton)uIElements[i]);
                }
            }
            // The second row is made visible here but this method never hides it again.
            if (stackPanelTitleButtonTwo.Children.Count != 0)
            {
                stackPanelTitleButtonTwo.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #region DeleteBreak 剔除回车
        /// <summary>
        /// Removes carriage returns only; line feeds stay for the caller to split on.
        /// </summary>
        private string DeleteBreak(string s)
        {
            s = s.Replace("\r", "");
            return s;
        }

        #endregion

        #region RefreshPoem 刷新显示的字
        // 拆分字符串至多行
        private void RefreshPoem(string poem, string keys, string means, bool allCheck)
        {
            // Rebuilds both text grids. poem and means use @ between stanzas and line feeds inside
            // them; keys holds one annotation per line in the form keyword：meaning. The original
            // is set at 56 px in rows of 82, the translation at 44 px in rows of 66. With allCheck
            // the two are laid out stanza by stanza so each pair starts at the same height;
            // otherwise each column is stacked on its own. Any exception is logged and the grids
            // keep whatever had been added.
            try
            {
                // Fetched on every call; this is the logger the catch below writes to.
                log = LogManager.GetLogger(GetType().Name);

                // Loads the poem font from the Font.xaml resource dictionary; IsKey and
                // KeyClickOrTouch load the same key separately.
                FontFamily fontFamily = new ResourceDictionary()
                {
                    Source = new Uri("pack://application:,,,/RG.WPF.Poetry.Controls;component/Styles/Themes/Font.xaml")
                }["text_font"] as FontFamily;
                // Clearing the map here means KeyClickOrTouch can look up only keywords found in
                // this rendering.
                keysDict.Clear();
                statckGridPoem.Children.Clear();
                statckGridDescription.Children.Clear();

                // 显示原文
                string[] lines = poem.Split(new char[] { '@' });
                // Strips the line feed that follows each @ so a stanza does not begin with an
                // empty line.
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].StartsWith("\n"))
                        lines[i] = lines[i].Substring(1, lines[i].Length - 1);
                    // TrimStart with an empty array strips leading whitespace, so in indent layout
                    // every stanza starts with exactly four spaces and in other layouts with none.
                    if (poetryCardControl.Poetry.Layout == "indent")
                        lines[i] = "    " + lines[i].TrimStart(new char[] { });
                    else
                        lines[i] = lines[i].TrimStart(new char[] { });
                }
                // The last @ piece is always removed, then an empty string is inserted between the
                // remaining pieces as a stanza separator. For A@B@C@ the pieces A, B, C and the
                // empty tail become A, empty, B, empty, C. Text without any @ loses its only piece
                // and draws nothing.
                ArrayList arr = new ArrayList(lines);
                arr.RemoveAt(arr.Count - 1);
                for (int i = 0, count = arr.Count; i < count - 1; i++)
                    arr.Insert(2 * (i + 1) - 1, "");
                lines = (string[])arr.ToArray(typeof(string));


                // Each stanza is split on line feeds, so every element of lines is now one source
                // line and the empty separators remain as elements of their own; the stanza
                // counting below relies on this one-to-one match with sm.
                ArrayList arrLines = new ArrayList();
                foreach (string line in lines)
                {
                    foreach (string splitline in line.Split('\n'))
                    {
                        arrLines.Add(splitline);
                    }
                }
                lines = (string[])arrLines.ToArray(typeof(string));
                for (int i = 0; i < lines.Length; ++i)
                {
                    string item = lines[i];
                    item = DeleteBreak(item);
                    // 判断原文每行是否为空并剔除回车
                    string[] itemArray = item.Split('\n');

                    // Characters per row from the panel width at 56 px: a full-width panel of 1678
                    // gives (int)(1678 × 0.93 / 56) = 27, the side-by-side panel of 710 gives 11.
                    int length = (int)((statckPanelPoem.Width * 0.93) / 56);
                    foreach (string ii in itemArray)
                    {
                        List<Border> list = new List<Border>();

                        // 单句中换行
                        if (ii.Length > length)
                        {
                            // 如果显示译文,需要原文和译文分段对照
                            if (this.originCheck == null || (this.originCheck.IsChecked == true))
                            {
                                // Long lines are cut only while the original checkbox is checked
                                // or not yet created; otherwise the line contributes an empty row
                                // list. Without indent a 30-character line at 27 per row becomes
                                // pieces of 27 and 3.
                                string[] lengths = new string[ii.Length / length + 1];

                                for (int j = 0; j < lengths.Length; ++j)
                                {
                                    if (ii.Length - j * length >= length)
                                    {
                                        // With indent the first piece takes two extra characters
                                        // and later pieces start two further on, so the pieces
                                        // stay contiguous: at 11 per row a 30-character indented
                                        // line splits into characters 0–12, 13–23 and 24–29.
                                        if (poetryCardControl.Poetry.Layout == "indent")
                                        {
                                            if (j == 0) // 第一行缩进
                                            {
                                                if (length + 2 < ii.Length)
                                                    lengths[j] = ii.Substring(j * length, length + 2);
                                                else
                                                    lengths[j] = ii.Substring(j * length, ii.Length);
                                            }
                                            else if (ii.Length - j * length - 2 < length)  // 2 2 5 7  7L=22
                                                lengths[j] = ii.Substring(j * length + 2, ii.Length - (j * length + 2));
                                            else
                                                lengths[j] = ii.Substring(j * length + 2, length);

                                        }
                                        else
                                        {
                                            lengths[j] = ii.Substring(j * length, length);
                                        }
                                    }
                                    else
                                    {
                                        if (poetryCardControl.Poetry.Layout == "indent")
                                        {
                                            if (ii.Length - j * length - 2 >= 0)
                                                lengths[j] = ii.Substring(j * length + 2, ii.Length - j * length - 2);
                                            else
                                                lengths[j] = "";
                                        }
                                        else
                                        {
                                            lengths[j] = item.Substring(j * length, item.Length - j * length);
                                        }
                                    }
                                }

                                // Each piece becomes its own Border row, with keywords split out
                                // by IsKey against the annotation lines.
                                foreach (string ll in lengths)
                                {
                                    Border letter2 = IsKey(ll, keys.Split(new char[] { '\n' })); // 关键字直接复用
                                    list.Add(letter2);
                                }
                            }
                        }
                        else
                        {
                            // A line that fits becomes a single row; an empty separator line
                            // becomes an empty Border.
                            Border letter2 = IsKey(ii, keys.Split(new char[] { '\n' })); // 关键字直接复用
                            list.Add(letter2);
                        }
                        // Exactly one list is added per source line, even when it is empty, which
                        // keeps sm aligned with poemLines.
                        sm.Add(list);
                    }

                    // 原文整行作为一行
                    List<Border> listq = new List<Border>();
                    item = item.Replace("\n", "");
                    if (poetryCardControl.Poetry.Layout == "indent")
                        item = item + "  ";
                    // 单句中换行
                    if (item.Length > length)
                    {
                        // 如果显示译文,需要原文和译文分段对照
                        if (this.originCheck == null || (this.originCheck.IsChecked == true))
                        {
                            string[] lengths = new string[item.Length / length + 1];

                            for (int j = 0; j < item.Length / length + 1; ++j)
                            {
                                if (item.Length - j * length >= length)
                                {
                                    if (poetryCardControl.Poetry.Layout == "indent")
                                    {
                                        if (j == 0) // 第一行缩进
                                        {
                                            if (length + 2 < item.Length)
                                                lengths[j] = item.Substring(j * length, length + 2);
                                            else
                                                lengths[j] = item.Substring(j * length, item.Length);
                                        }
                                        else if (item.Length - j * length - 2 < length)  // 2 2 5 7  7L=22
                                            lengths[j] = item.Substring(j * length + 2, item.Length - (j * length + 2));
                                        else
                                            lengths[j] = item.Substring(j * length + 2, length);

                                    }
                                    else
                                    {
                                        lengths[j] = item.Substring(j * length, length);
                                    }
                                }
                                else
                                    lengths[j] = item.Substring(j * length, item.Length - j * length);
                            }

                            foreach (string ii in lengths)
                            {
                                Border letter2 = IsKey(ii, keys.Split(new char[] { '\n' })); // 关键字直接复用
                                listq.Add(letter2);
                            }
                        }
                    }
                    else
                    {
                        Border letter2 = IsKey(item, keys.Split(new char[] { '\n' })); // 关键字直接复用
                        listq.Add(letter2);
                    }
                    om.Add(listq);


                }
                // sm is the row source for both layouts below; lines is reused for the
                // translation, so the original line list is kept as poemLines for stanza counting.
                List<List<Border>> qtmp = sm; // 改变所有诗文显示间距
                string[] poemLines = lines;


                // 显示译文
                lines = means.Split(new char[] { '@' });
                // Translation rows: one list of 44 px TextBlocks per translation line; the
                // translation gets no keyword handling.
                List<List<TextBlock>> tl = new List<List<TextBlock>>();
                double translationRows = 0.0;
                // The translation gets the same stanza preparation as the original, except that
                // leading whitespace is trimmed only in indent layout and line feeds are later
                // removed rather than split on, so each stanza stays one line.
                for (int i = 0; i < lines.Length; ++i)
                {
                    if (lines[i].StartsWith("\n"))
                        lines[i] = lines[i].Substring(1, lines[i].Length - 1);
                    if (poetryCardControl.Poetry.Layout == "indent")
                        lines[i] = "    " + lines[i].TrimStart(new char[] { });
                }
                // Same rule as for the original: the last @ piece is dropped and empty separators
                // go between the rest.
                arr = new ArrayList(lines);
                arr.RemoveAt(arr.Count - 1);
                for (int i = 0, count = arr.Count; i < count - 1; i++)
                    arr.Insert(2 * (i + 1) - 1, "");
                lines = (string[])arr.ToArray(typeof(string));


                for (int i = 0; i < lines.Length; ++i)
                {
                    string item = lines[i];
                    item = DeleteBreak(item);
                    item = item.Replace("\n", "");

                    // Characters per translation row at 44 px: the side-by-side panel of 893 gives
                    // (int)(893 × 0.91 / 44) = 18, the full-width 1678 gives 34.
                    int length = (int)((statckPanelDescription.Width * 0.91) / 44);

                    List<TextBlock> list = new List<TextBlock>();
                    if (item.Length > length)
                    {
                        // 如果显示译文,需要原文和译文分段对照
                        if (this.interpretationCheck == null || (this.interpretationCheck.IsChecked == true))
                        {
                            // Long translation lines are cut only while the translation checkbox
                            // is checked or not yet created; otherwise the line adds an empty
                            // list.
                            string[] lengths;
                            // The piece count is rounded up without an empty trailing piece: 40
                            // characters at 18 per row make pieces of 18, 18 and 4, while 36
                            // characters make two pieces of 18.
                            if (item.Length % length != 0)
                                lengths = new string[item.Length / length + 1];
                            else
                                lengths = new string[item.Length / length];

                            for (int j = 0; j < lengths.Length; ++j)
                            {
                                if (item.Length - j * length >= length)
                                {
                                    if (poetryCardControl.Poetry.Layout == "indent")
                                    {
                                        if (j == 0) // 第一行缩进
                                        {
                                            if (length + 2 < item.Length)
                                                lengths[j] = item.Substring(j * length, length + 2);
                                            else
                                                lengths[j] = item.Substring(j * length, item.Length);
                                        }
                                        else if (item.Length - (j * length + 2) < length)  // 2 2 5 7  7L=22
                                            lengths[j] = item.Substring(j * length + 2, item.Length - (j * length + 2));
                                        else
                                            lengths[j] = item.Substring(j * length + 2, length);

                                    }
                                    else
                                    {
                                        lengths[j] = item.Substring(j * length, length);
                                    }
                                }
                                else
                                {
                                    if (poetryCardControl.Poetry.Layout == "indent")
                                    {
                                        if (j * length + 2 < item.Length)
                                            lengths[j] = item.Substring(j * length + 2, item.Length - (j * length + 2));
                                    }
                                    else
                                    {
                                        lengths[j] = item.Substring(j * length, item.Length - j * length);
                                    }
                                }

                            }

                            foreach (string ll in lengths)
                            {
                                // Each piece becomes a left-aligned 44 px TextBlock in the poem
                                // font.
                                TextBlock letter2 = new TextBlock()
                                {
                                    Text = ll,
                                    FontSize = 44,
                                    FontFamily = fontFamily,
                                    TextAlignment = TextAlignment.Left
                                };
                                list.Add(letter2);
                            }
                        }
                    }
                    else
                    {
                        TextBlock letter2 = new TextBlock()
                        {
                            Text = item,
                            FontSize = 44,
                            FontFamily = fontFamily,
                            TextAlignment = TextAlignment.Left
                        };
                        list.Add(letter2);
                    }

                    tl.Add(list);
                }
                // poemRows and translationRows are running row counts for the original and translation columns in
                // single-column mode. A full-width-space row counts as only a fraction of a row.
                double poemRows = 0;
                // topFlag is the shared top edge of the next stanza pair in side-by-side mode.
                double topFlag = 0;
                // Stanza lengths of the original: each run of non-separator lines is counted, and
                // each separator (empty or |) is recorded as a segment of 1. Lines A, B, empty, C
                // give 2, 1, 1, so entries alternate between stanza and separator and index into
                // sm through prefix sums.
                ArrayList arrDangQ = new ArrayList();
                int intT = 0;
                foreach (string str in poemLines)
                {
                    if (str != "" && str != "|")
                    {
                        intT++;
                    }
                    else
                    {
                        arrDangQ.Add(intT);
                        arrDangQ.Add(1);
                        intT = 0;
                    }
                }
                // The count after the last separator is always added, even when it is 0.
                arrDangQ.Add(intT);
                // The same segment list for the translation, built from its prepared lines.
                ArrayList arrDangY = new ArrayList();
                intT = 0;
                foreach (string str in lines)
                {
                    if (str != "" && str != "|")
                    {
                        intT++;
                    }
                    else
                    {
                        arrDangY.Add(intT);
                        arrDangY.Add(1);
                        intT = 0;
                    }
                }
                arrDangY.Add(intT);
                // Side-by-side mode walks stanza segments; single-column mode walks original lines
                // when OCheck is set and translation lines otherwise, so the other column is drawn
                // only up to that count.
                for (int j = 0; j < (allCheck ? arrDangQ.Count : (OCheck ? sm.Count : tl.Count)); ++j)
                {
                    if (allCheck)
                    {
                        qtmp = sm;

                        double androidqlength = 0.0;
                        double androidylength = 0.0;
                        double DangQYLength = 0.0;
                        double DangYYLength = 0.0;

                        // Stops at the first segment one side lacks, so trailing stanzas without a
                        // partner are not drawn.
                        if (j >= arrDangQ.Count || j >= arrDangY.Count)
                        {
                            break;
                        }

                        for (int K = 0; K < j; K++)
                        {
                            androidqlength += (int)arrDangQ[K];
                        }
                        for (int K = 0; K < j; K++)
                        {
                            androidylength += (int)arrDangY[K];
                        }
                        // Block heights for this segment: 82 per original row and 66 per
                        // translation row.
                        for (int K = (int)androidqlength; K < (androidqlength + (int)arrDangQ[j]); K++)
                        {
                            DangQYLength += qtmp[K].Count * 82;
                        }
                        for (int K = (int)androidylength; K < (androidylength + (int)arrDangY[j]); K++)
                        {
                            DangYYLength += tl[K].Count * 66;
                        }

                        double DangQFlag = 0;
                        double DangYFlag = 0;
                        // The taller block decides how far topFlag moves, so the next stanza pair
                        // starts level on both sides. Both branches place rows alike: top is
                        // topFlag plus the block's running offset plus 82 or 66 per row, with the
                        // original 80 px in from its grid's left edge.
                        if (DangQYLength > DangYYLength)
                        {
                            for (int k = (int)androidqlength; k < (androidqlength + (int)arrDangQ[j]); k++)
                            {
                                for (int i = 0; i < qtmp[k].Count; ++i)
                                {
                                    Border letter3 = qtmp[k][i];
                                    // Here the full-width-space test changes only poemRows; the
                                    // row's position still uses a whole 82 px step.
                                    if ((letter3.Child as TextBlock).Inlines.Count == 0 && (letter3.Child as TextBlock).Text == "　")
                                    {
                                        letter3.Margin = new Thickness(80, topFlag + DangQFlag + i * 82, 0, 0);
                                        poemRows += 0.285;
                                    }
                                    else
                                    {
                                        letter3.Margin = new Thickness(80, topFlag + DangQFlag + i * 82, 0, 0);
                                        poemRows += 1;
                                    }
                                    statckGridPoem.Children.Add(letter3);
                                }
                                // DangQFlag moves by whole rows so the next line of the same
                                // stanza starts below this one.
                                DangQFlag += qtmp[k].Count * 82;
                            }

                            for (int k = (int)androidylength; k < (androidylength + (int)arrDangY[j]); k++)
                            {
                                for (int i = 0; i < tl[k].Count; ++i)
                                {
                                    TextBlock lettery2 = tl[k][i];
                                    if (lettery2.Inlines.Count == 0 && lettery2.Text == "　")
                                    {
                                        lettery2.Margin = new Thickness(0, topFlag + DangYFlag + i * 66, 0, 0);
                                        translationRows += 0.3365;
                                    }
                                    else
                                    {
                                        lettery2.Margin = new Thickness(0, topFlag + DangYFlag + i * 66, 0, 0);
                                        translationRows += 1;
                                    }

                                    statckGridDescription.Children.Add(lettery2);
                                }
                                DangYFlag += 66 * tl[k].Count;
                            }

                            // topFlag advances by 82 less 30 per original row of the stanza: two
                            // one-row lines move it by 104 while their rows span 164.
                            for (int k = (int)androidqlength; k < (androidqlength + (int)arrDangQ[j]); k++)
                            {
                                topFlag += qtmp[k].Count * 82 - 30;
                            }
                        }
                        else
                        {
                            for (int k = (int)androidqlength; k < (androidqlength + (int)arrDangQ[j]); k++)
                            {
                                for (int i = 0; i < qtmp[k].Count; ++i)
                                {
                                    Border letter3 = qtmp[k][i];
                                    if ((letter3.Child as TextBlock).Inlines.Count == 0 && (letter3.Child as TextBlock).Text == "　")
                                    {
                                        letter3.Margin = new Thickness(80, topFlag + DangQFlag + i * 82, 0, 0);
                                        poemRows += 0.285;
                                    }
                                    else
                                    {
                                        letter3.Margin = new Thickness(80, topFlag + DangQFlag + i * 82, 0, 0);
                                        poemRows += 1;
                                    }
                                    statckGridPoem.Children.Add(letter3);
                                }
                                // This advances by 82 per original row. The translation block is
                                // the taller one here and it drives topFlag.
                                DangQFlag += qtmp[k].Count * 82;
                            }

                            for (int k = (int)androidylength; k < (androidylength + (int)arrDangY[j]); k++)
                            {

                                for (int i = 0; i < tl[k].Count; ++i)
                                {
                                    TextBlock lettery2 = tl[k][i];
                                    if (lettery2.Inlines.Count == 0 && lettery2.Text == "　")
                                    {
                                        lettery2.Margin = new Thickness(0, topFlag + DangYFlag + i * 66, 0, 0);
                                        translationRows += 0.3365;
                                    }
                                    else
                                    {
                                        lettery2.Margin = new Thickness(0, topFlag + DangYFlag + i * 66, 0, 0);
                                        translationRows += 1;
                                    }

                                    statckGridDescription.Children.Add(lettery2);
                                }
                                DangYFlag += 66 * tl[k].Count;
                            }
                            // Here the translation block is the taller, so topFlag advances by 66
                            // less 20 per translation row: one line of three rows moves it by 178.
                            for (int k = (int)androidylength; k < (androidylength + (int)arrDangY[j]); k++)
                            {
                                topFlag += tl[k].Count * 66 - 20;
                            }
                        }

                        // Both columns share one height in this mode, the running topFlag.
                        poemHeight = topFlag;
                        descriptionHeight = topFlag;
                    }
                    else
                    {
                        qtmp = sm;

                        // Single-column mode: each column keeps its own running row count, so line
                        // j of the original and of the translation are placed independently.
                        if (j < qtmp.Count)
                        {
                            foreach (Border letter3 in qtmp[j]) // 原句居中
                            {
                                // Measuring with unlimited space gives the row's natural width,
                                // which the centring below needs.
                                letter3.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                                Size s = letter3.DesiredSize;

                                if (poetryCardControl.Poetry.Layout == "indent")
                                {
                                    // A full-width-space row moves the next row down by only 0.285
                                    // × 82, about 23 px, instead of 82.
                                    if ((letter3.Child as TextBlock).Inlines.Count == 0 && (letter3.Child as TextBlock).Text == "　")
                                    {
                                        letter3.Margin = new Thickness(80, poemRows * 82, 0, 0);
                                        poemRows += 0.285;
                                    }
                                    else
                                    {
                                        letter3.Margin = new Thickness(80, poemRows * 82, 0, 0);
                                        poemRows += 1;
                                    }
                                }
                                else
                                {
                                    if ((letter3.Child as TextBlock).Inlines.Count == 0 && (letter3.Child as TextBlock).Text == "　")
                                    {
                                        // Non-indented rows are centred in the content width: on a
                                        // 1920 canvas a 560-wide row gets a left margin of (1678 −
                                        // 560) / 2 = 559; indented rows start at 80.
                                        letter3.Margin = new Thickness((canvas.ActualWidth * 0.874 - s.Width) / 2, poemRows * 82, 0, 0);
                                        poemRows += 0.285;
                                    }
                                    else
                                    {
                                        letter3.Margin = new Thickness((canvas.ActualWidth * 0.874 - s.Width) / 2, poemRows * 82, 0, 0);
                                        poemRows += 1;
                                    }
                                }
                                statckGridPoem.Children.Add(letter3);
                            }
                        }

                        if (j < tl.Count)
                        {

                            // Translation rows start at 80 and stack at translationRows × 66.
                            foreach (TextBlock letter3 in tl[j])
                            {
                                if (letter3.Inlines.Count == 0 && letter3.Text == "　")
                                {
                                    letter3.Margin = new Thickness(80, translationRows * 66, 0, 0);
                                    translationRows += 0.3635;
                                }
                                else
                                {
                                    letter3.Margin = new Thickness(80, translationRows * 66, 0, 0);
                                    translationRows += 1;
                                }

                                statckGridDescription.Children.Add(letter3);
                            }
                        }

                        // Column heights follow the row counts, so a fractional count gives a
                        // fractional height.
                        poemHeight = poemRows * 82;
                        descriptionHeight = translationRows * 66;
                    }
                }

                // The outer content canvas takes the taller column plus 10.
                statckPanelContentCanvas.Height = (poemHeight > descriptionHeight ? poemHeight : descriptionHeight) + 10;
                // Emptying the row lists leaves them ready for the next call, which appends to
                // them.
                sm.Clear();
                om.Clear();

            }
            catch (Exception ee)
            {
                // Errors are only logged; nothing is rethrown and the content canvas height is not
                // updated.
                log.Error("RefreshPoem error:", ee);
            }
        }

        #endregion

        #region IsKey    判断是否为关键字    添加标题和原文部分
        /// <summary>
        /// Builds one 56 px display row for the text p, with annotated keywords split out as
        /// clickable, underlined pieces. The first annotation line whose keyword occurs anywhere in
        /// p wins; text before the match stays plain and the remainder is searched again
        /// recursively. If no keyword occurs, p becomes the row's plain text. Example: p 床前明月光 with
        /// the line 明月：moon gives plain 床前, clickable 明月, then 光 from the recursive call, and
        /// keysDict maps 明月 to moon.
        /// </summary>
        private Border IsKey(string p, string[] keyList) // 添加一个item,原句的每一个单元
        {
            FontFamily fontFamily = new ResourceDictionary()
            {
                Source = new Uri("pack://application:,,,/RG.WPF.Poetry.Controls;component/Styles/Themes/Font.xaml")
            }["text_font"] as FontFamily;

            TextBlock letter = new TextBlock()
            {
                Text = "",
                FontSize = 56,
                Margin = new Thickness(0, 0, 0, 0),
                FontFamily = fontFamily
            };
            Border label = new Border()
            {
                BorderThickness = new Thickness(0, 0, 0, 0),
                Child = letter
            };


            // Empty text, separator lines included, comes back as an empty row that still takes a
            // place in the layout.
            if (string.IsNullOrEmpty(p))
                return label;

            int k = 0;
            foreach (string s in keyList)
            {
                // Split on the full-width colon: the first part is the keyword and the rest is the
                // meaning. Further full-width colons vanish from the meaning because the later
                // parts are joined without them.
                string[] ss = s.Split(new char[] { '：' });

                string key = "";
                // Only characters in the range U+4E00–U+9FA5 are kept, so spaces or punctuation
                // around the keyword in the annotation line do not prevent a match.
                string value = Regex.Replace(ss[0], @"[^\u4e00-\u9fa5]+", ""); // 如果原文中包含关键字冒号，需要匹配关键字，排除非中文（冒号）
                for (int i = 0; i < ss.Length; i++)
                {
                    if (i != 0)
                    {
                        key += ss[i];
                    }
                }
                int index = p.IndexOf(value);
                // Lines whose keyword part keeps no such characters, blank lines among them, are
                // skipped but still counted, so they never block the plain-text fallback.
                if (string.IsNullOrEmpty(value))
                {
                    k++;
                    continue;
                }
                if (p.IndexOf(value) != -1)
                {
                    // The text before the keyword gets its own Border with a 2 px bottom edge and
                    // is not searched for other keywords. The map keeps the first meaning seen for
                    // a keyword.
                    TextBlock head = new TextBlock()
                    {
                        Text = p.Substring(0, index),
                        FontSize = 56,
                        Margin = new Thickness(0, 0, 0, 0),
                        FontFamily = fontFamily
                    };
                    Border labelhead = new Border()
                    {
                        BorderThickness = new Thickness(0, 0, 0, 2),
                        Child = head
                    };
                    // 添加字典关键字映射
                    if (!keysDict.ContainsKey(value))
                        keysDict.Add(value, key);


                    // The keyword itself, whose text later serves as the key into keysDict.
                    StylusPlugInTextBlock subhead = new StylusPlugInTextBlock()
                    {
                        Text = p.Substring(index, value.Length),
                        FontSize = 56,
                        FontFamily = fontFamily,
                    };
                    // Mouse presses go through Button_KeysMouseLeftButtonDown and leave
                    // ClickCurrentStatus at Self; InvokeAction opens the popup the same way but
                    // then sets Out, so the next canvas press closes it.
                    subhead.MouseLeftButtonDown += new MouseButtonEventHandler(Button_KeysMouseLeftButtonDown);
                    subhead.InvokeAction = () => { KeyClickOrTouch(subhead); ClickCurrentStatus = (int)(ClickStatus.Out); };
                    // 寻找下一种关键字
                    Grid newLabelGrid = new Grid();
                    // Black 2 px underline 60 px down, spanning the keyword's character count
                    // times 56 less 3 at each end: a two-character keyword gets a line from 3 to
                    // 109.
                    Line newLine = new Line
                    {
                        X1 = 3,
                        X2 = (subhead.Text.Length) * 56 - 3,
                        Y1 = 60,
                        Y2 = 60,
                        StrokeThickness = 2,
                        Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"))
                    };
                    newLabelGrid.Children.Add(subhead);
                    newLabelGrid.Children.Add(newLine);
                    Border newLabel = new Border()
                    {
                        Child = newLabelGrid
                    };
                    // The rest of p after the keyword goes through this same method and becomes
                    // the third inline, so several keywords on one row are all split out as long
                    // as each lies after the previous match.
                    Border tail = IsKey(p.Substring(index + value.Length), keyList);
                    letter.Margin = new Thickness(0, 0, 0, 0);
                    letter.Inlines.Add(labelhead);
                    letter.Inlines.Add(newLabel);
                    letter.Inlines.Add(tail);
                    // Leaving the loop early keeps k below keyList.Length, which skips the
                    // plain-text fallback.
                    break;
                }
                else
                {
                    k++;
                }
            }
            // Every line was skipped or missed: the row shows p as plain text with a 2 px bottom
            // edge.
            if (k == keyList.Length)
            {
                letter.Text = p;
                k = 0;
                label.BorderThickness = new Thickness(0, 0, 0, 2);
            }

            return label;
        }
        #endregion

        #region Button_Click里设置按钮响应事件    

        /// <summary>
        /// Closes the popup, then raises ExitButtonClick with the given sender and args, which are
        /// null when reached through InvokeAction.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ClosePotryPopupWindow();
            ExitButtonClick(sender, e);
        }

        /// <summary>
        /// Opens the poem's Wiki value through Process.Start, which hands it to the shell;
        /// Button_AboutPoet does the same with the author's Wiki.
        /// </summary>
        private void Button_AboutPoem(object sender, RoutedEventArgs e)
        {
            ClosePotryPopupWindow();
            System.Diagnostics.Process.Start(poetryCardControl.Poetry.Wiki);
        }


        private void Button_AboutPoet(object sender, RoutedEventArgs e)
        {
            ClosePotryPopupWindow();
            System.Diagnostics.Process.Start(poetryCardControl.Author.Wiki);
        }

        /// <summary>
        /// Reuses the single related-poems window: it is closed, loaded from the clicked button's
        /// Tag (name,kind for themes and images) together with the current title, given
        /// SearchWindow and shown again. Only the sender's Tag is read, so the sender has to be the
        /// button.
        /// </summary>
        private void Button_MoreAboutTheme(object sender, RoutedEventArgs e)
        {
            ClosePotryPopupWindow();
            MorePoetryWindow morePoetryWindow = MorePoetryWindow.Instance;
            morePoetryWindow.Close();
            morePoetryWindow.FromTheme((sender as Button).Tag.ToString(), this.poetryCardControl.Poetry.Title, "");
            morePoetryWindow.SearchWindow = SearchWindow;
            morePoetryWindow.Show();
        }
        /// <summary>
        /// Decides in InitResouce whether a theme or image button is created at all.
        /// </summary>
        private bool IsExist_MoreAboutTheme(string about)
        {
            return MorePoetryWindow.Instance.ExistQuestFromTheme(about, this.poetryCardControl.Poetry.Title);
        }

        /// <summary>
        /// Same sequence as Button_MoreAboutTheme, with the author name taken from the Tag.
        /// </summary>
        private void Button_MoreAboutPoet(object sender, RoutedEventArgs e)
        {
            ClosePotryPopupWindow();
            MorePoetryWindow morePoetryWindow = MorePoetryWindow.Instance;
            morePoetryWindow.Close();
            morePoetryWindow.FromAuthor((sender as Button).Tag.ToString(), this.poetryCardControl.Poetry.Title, "");
            morePoetryWindow.SearchWindow = SearchWindow;
            morePoetryWindow.Show();
        }
        private bool Exist_MoreAboutPoet(string about)
        {
            return MorePoetryWindow.Instance.ExistQuestFromAuthor(about, poetryCardControl.Poetry.Title);
        }

        // 显示译文关键字
        private void Button_KeysMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            KeyClickOrTouch(sender);
        }
        #endregion

        #region 备注Popup信息
        /// <summary>
        /// Opens the annotation popup for a keyword. sender has to be a keyword TextBlock built by
        /// IsKey, whose parent Grid holds it and its underline. Any previous selection is closed
        /// and recoloured black first, the meaning is looked up in keysDict by the keyword text,
        /// and the new keyword and underline take the brand brush. ContentPopup is the one popup
        /// shared by all keywords.
        /// </summary>
        public void KeyClickOrTouch(object sender)
        {
            FontFamily fontFamily = new ResourceDictionary()
            {
                Source = new Uri("pack://application:,,,/RG.WPF.Poetry.Controls;component/Styles/Themes/Font.xaml")
            }["text_font"] as FontFamily;
            if (CheckedTextBlock != null)
            {
                CheckedPopup.IsOpen = false;
                CheckedPopup = null;
                foreach (UIElement element in (CheckedTextBlock.Parent as Grid).Children)
                {
                    TextBlock textBlock = element as TextBlock;
                    if (textBlock != null)
                        textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
                    Line line = element as Line;
                    if (line != null)
                        line.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
                }
                CheckedTextBlock = null;
            }
            // The lookup uses the clicked text, which is the key IsKey stored for it. The meaning
            // is shown at 36 px, wrapped at 720.
            TextBlock spannedText = new TextBlock()
            {
                Text = keysDict[(sender as TextBlock).Text],
                FontFamily = fontFamily,
                FontSize = 36,
                MaxWidth = 720,
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"))
            };
            Label spannedLabel = new Label()
            {
                Content = spannedText,
            };
            // Annotation lines come from splitting on line feeds, so CRLF text leaves one trailing
            // carriage return, which is dropped here.
            if (spannedText.Text.EndsWith("\r"))
                spannedText.Text = spannedText.Text.Substring(0, spannedText.Text.Length - 1);
            ContentPopup.Child = spannedLabel;
            // The first size change of the text applies the shared scaling and reopens the popup.
            spannedText.SizeChanged += Popup_LabelSizeChanged;
            foreach (UIElement element in (((TextBlock)sender).Parent as Grid).Children)
            {
                TextBlock textBlock = element as TextBlock;
                if (textBlock != null)
                    textBlock.Foreground = (TryFindResource("Brushes.Brand.Main") as Brush);
                Line line = element as Line;
                if (line != null)
                    line.Stroke = (TryFindResource("Brushes.Brand.Main") as Brush);
            }
            ContentPopup.PlacementTarget = (TextBlock)sender;
            // Self tells Canvas_MouseLeftButtonDown not to close this popup on the press that
            // opened it.
            ClickCurrentStatus = (int)ClickStatus.Self;
            CheckedPopup = ContentPopup;
            CheckedTextBlock = ((TextBlock)sender);
            CheckedTextBlock.FontSize = CheckedTextBlock.FontSize;
            // Layout is run before IsOpen so the popup already has its size when Popup_Opened
            // measures its window.
            ContentPopup.UpdateLayout();
            ContentPopup.Child.UpdateLayout();
            ContentPopup.IsOpen = true;
        }

        /// <summary>
        /// Runs once per popup text, unsubscribing itself first. It multiplies the font size by
        /// scaling.X, then closes and reopens the popup at CheckedTextBlock so Popup_Opened
        /// positions it for the new size.
        /// </summary>
        private void Popup_LabelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            (sender as TextBlock).SizeChanged -= Popup_LabelSizeChanged;
            (sender as TextBlock).FontSize = (sender as TextBlock).FontSize * scaling.X;
            CheckedPopup.IsOpen = false;
            CheckedPopup.PlacementTarget = CheckedTextBlock;
            CheckedPopup.IsOpen = true;
        }

        /// <summary>
        /// Marks that the press landed on the popup, so Canvas_MouseLeftButtonDown keeps it open;
        /// Popup_TouchDown does the same for touch.
        /// </summary>
        private void Popup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ClickCurrentStatus = (int)ClickStatus.Popup;
        }
        /// <summary>
        /// Positions the popup every time it opens: it reads the popup window's screen rectangle,
        /// centres it horizontally over the selected keyword and chooses above or below by
        /// comparing screen tops.
        /// </summary>
        private void Popup_Opened(object sender, EventArgs e)
        {
            Popup popup = sender as Popup;
            if (popup != null && CheckedTextBlock != null)
            {
                LRect lprect;
                Com.Zenvelin.Utils.NativeMethods.GetWindowRect(((PresentationSource.FromVisual(popup.Child)) as System.Windows.Interop.HwndSource).Handle, out lprect);

                #region Populp居中
                Point CheckStart = CheckedTextBlock.PointToScreen(new Point(0, 0));
                Point CheckEnd = CheckedTextBlock.PointToScreen(new Point(CheckedTextBlock.ActualWidth, CheckedTextBlock.ActualHeight));
                double CheckWidth = CheckEnd.X - CheckStart.X;
                int PopupWidth = lprect.Right - lprect.Left;

                // Centring is computed in screen pixels and converted back to keyword coordinates
                // for HorizontalOffset. A keyword at x 1000 and 112 wide with a 400-wide popup
                // gives 1000 − 200 + 56 = 856. PopupWidth is an int, so half of an odd width
                // rounds down.
                double x = (CheckStart.X - PopupWidth / 2 + CheckWidth / 2);
                Point tPoint = CheckedTextBlock.PointFromScreen(new Point(x, 0));
                Console.WriteLine($"!!!!!!!checkStart {CheckStart} ,checkEnd {CheckEnd} ,checkWidth {CheckWidth} , popupWidth {PopupWidth} ,x {x}  , p {tPoint} , ");

                popup.HorizontalOffset = tPoint.X;
                #endregion

                ControlsHelper.SetShowAdor(popup.Child, false);

                #region 弹框自动定位
                //y轴判断
                if (CheckStart.Y > lprect.Top)
                {
                    // When the popup window's top is above the keyword's top it stays above with a
                    // 5 px gap and the Bottom style; otherwise it goes below with a 5 px gap and
                    // the Top style.
                    popup.VerticalOffset = -5;
                    popup.Placement = PlacementMode.Top;
                    (popup.Child as Label).Style = PopupBottomStyle;
                }
                else
                {
                    popup.VerticalOffset = 5;
                    popup.Placement = PlacementMode.Bottom;
                    (popup.Child as Label).Style = PopupTopStyle;
                }
                #endregion
            }
        }

        private void Popup_TouchDown(object sender, TouchEventArgs e)
        {
            ClickCurrentStatus = (int)ClickStatus.Popup;
        }
        #endregion

        #region 原文译文

        /// <summary>
        /// Translation turned on. With the original also on, the columns go side by side on the
        /// second background: on a 1920 canvas the original is 710 wide and the translation 893
        /// wide starting at 797. With the original off, the translation takes the full 1678 width
        /// and the header heights saved when both were off are restored.
        /// </summary>
        private void Interpretation_Checked(object sender, RoutedEventArgs e)
        {
            ClosePotryPopupWindow();
            if (this.originCheck != null)
            {
                if (this.originCheck.IsChecked == true)
                {
                    statckPanelContentCanvas.Width = canvas.ActualWidth * 0.874;
                    canvas.Background = bsCanvas;

                    statckPanelDescription.Margin = new Thickness(canvas.ActualWidth * 0.83 / 2, 0, 0, 0);
                    statckPanelDescription.Width = canvas.ActualWidth * 0.93 / 2;
                    statckGridDescription.Width = canvas.ActualWidth * 0.93 / 2;

                    statckPanelPoem.Width = canvas.ActualWidth * 0.74 / 2;
                    statckGridPoem.Width = canvas.ActualWidth * 0.74 / 2;

                    ICheck = true;
                    OCheck = true;
                }
                else
                {
                    statckPanelContentCanvas.Width = canvas.ActualWidth * 0.874;
                    canvas.Background = bCanvas;


                    statckPanelDescription.Width = canvas.ActualWidth * 0.874;
                    statckPanelDescription.Margin = new Thickness(0, 0, 0, 0);
                    statckGridDescription.Width = canvas.ActualWidth * 0.874;

                    statckPanelPoem.Width = 0;
                    statckGridPoem.Width = 0;

                    titleBorder.Height = titleBorderHeight;
                    poemBorder.Height = poemBorderHeight;
                    poetGrid.Height = poetGridHeight;
                    statckPanelContent.Height = statckPanelContentHeight;
                    titleGrid.Height = titleGridHeight;
                    titleExpand.Visibility = Visibility.Visible;
                    noCheckedTitle.Visibility = Visibility.Collapsed;

                    ICheck = true;
                    OCheck = false;
                }
                // All four checkbox handlers end the same way: redraw with the new flags, then
                // give both columns the taller of the two heights.
                RefreshPoem(poetryCardControl.Poetry.Content, poetryCardControl.Poetry.Annotation, poetryCardControl.Poetry.Translation, ICheck && OCheck);
                if (descriptionHeight > poemHeight)
                {
                    statckPanelDescription.Height = descriptionHeight;
                    statckPanelPoem.Height = descriptionHeight;
                }
                else
                {
                    statckPanelDescription.Height = poemHeight;
                    statckPanelPoem.Height = poemHeight;
                }
            }
        }

        /// <summary>
        /// Translation turned off. With the original on, the original takes the full width; with
        /// both off, the header sections' current heights are saved and zeroed, the title grid
        /// takes the canvas height less 300, and the title is shown on its own.
        /// </summary>
        private void Interpretation_Unchecked(object sender, RoutedEventArgs e)
        {
            ClosePotryPopupWindow();
            statckPanelDescription.Width = 0;
            statckGridDescription.Width = 0;
            if (this.originCheck != null)
            {
                if (this.originCheck.IsChecked == true)
                {
                    statckPanelContentCanvas.Width = canvas.ActualWidth * 0.874;
                    canvas.Background = bCanvas;

                    statckPanelPoem.Width = canvas.ActualWidth * 0.874;
                    statckPanelPoem.Margin = new Thickness(0, 0, 0, 0);
                    statckGridPoem.Width = canvas.ActualWidth * 0.874;

                    statckPanelDescription.Width = 0;
                    statckGridDescription.Width = 0;

                    ICheck = false;
                    OCheck = true;
                }
                else
                {
                    titleBorderHeight = titleBorder.Height;
                    titleBorder.Height = 0;
                    canvas.Background = bCanvas;


                    poemBorderHeight = poemBorder.Height;
                    poemBorder.Height = 0;
                    poetGridHeight = poetGrid.Height;
                    poetGrid.Height = 0;
                    statckPanelContentHeight = statckPanelContent.Height;
                    statckPanelContent.Height = 0;
                    titleGridHeight = titleGrid.Height;
                    // On a 1080-high canvas the title grid becomes 780 high.
                    titleGrid.Height = canvas.ActualHeight - 300;
                    titleExpand.Visibility = Visibility.Collapsed; // 当没有勾选原文时候，疑文的Expand失效

                    noCheckedTitle.Text = poemNameLabel.Text;
                    noCheckedTitle.Visibility = Visibility.Visible;

                    ICheck = false;
                    OCheck = false;
                }
                RefreshPoem(poetryCardControl.Poetry.Content, poetryCardControl.Poetry.Annotation, poetryCardControl.Poetry.Translation, ICheck && OCheck);
                if (descriptionHeight > poemHeight)
                {
                    statckPanelDescription.Height = descriptionHeight;
                    statckPanelPoem.Height = descriptionHeight;
                }
                else
                {
                    statckPanelDescription.Height = poemHeight;
                    statckPanelPoem.Height = poemHeight;
                }
            }
        }

        /// <summary>
        /// Original turned on: the counterpart of Interpretation_Checked, with the original alone
        /// taking the full width when the translation is off.
        /// </summary>
        private void Origin_Checked(object sender, RoutedEventArgs e)
        {
            ClosePotryPopupWindow();
            if (this.interpretationCheck != null)
            {
                if (this.interpretationCheck.IsChecked == true)
                {
                    statckPanelContentCanvas.Width = canvas.ActualWidth * 0.874;
                    canvas.Background = bsCanvas;

                    statckPanelDescription.Margin = new Thickness(canvas.ActualWidth * 0.83 / 2, 0, 0, 0);
                    statckPanelDescription.Width = canvas.ActualWidth * 0.93 / 2;
                    statckGridDescription.Width = canvas.ActualWidth * 0.93 / 2;

                    statckPanelPoem.Width = canvas.ActualWidth * 0.74 / 2;
                    statckGridPoem.Width = canvas.ActualWidth * 0.74 / 2;

                    ICheck = true;
                    OCheck = true;
                }
                else
                {
                    statckPanelContentCanvas.Width = canvas.ActualWidth * 0.874;
                    canvas.Background = bCanvas;

                    statckPanelPoem.Width = canvas.ActualWidth * 0.874;
                    statckGridPoem.Width = canvas.ActualWidth * 0.874;

                    statckPanelDescription.Width = 0;
                    statckGridDescription.Width = 0;

                    titleBorder.Height = titleBorderHeight;
                    poemBorder.Height = poemBorderHeight;
                    poetGrid.Height = poetGridHeight;
                    statckPanelContent.Height = statckPanelContentHeight;
                    titleGrid.Height = titleGridHeight;
                    titleExpand.Visibility = Visibility.Visible;
                    noCheckedTitle.Visibility = Visibility.Collapsed;

                    ICheck = false;
                    OCheck = true;
                }
                RefreshPoem(poetryCardControl.Poetry.Content, poetryCardControl.Poetry.Annotation, poetryCardControl.Poetry.Translation, ICheck && OCheck);
                if (descriptionHeight > poemHeight)
                {
                    statckPanelDescription.Height = descriptionHeight;
                    statckPanelPoem.Height = descriptionHeight;
                }
                else
                {
                    statckPanelDescription.Height = poemHeight;
                    statckPanelPoem.Height = poemHeight;
                }
            }
        }

        /// <summary>
        /// Original turned off: the counterpart of Interpretation_Unchecked, with the translation
        /// alone taking the full width when it is on.
        /// </summary>
        private void Origin_Unchecked(object sender, RoutedEventArgs e)
        {
            ClosePotryPopupWindow();
            statckPanelPoem.Width = 0;
            statckGridPoem.Width = 0;
            if (this.interpretationCheck != null)
            {
                if (this.interpretationCheck.IsChecked == true)
                {
                    statckPanelContentCanvas.Width = canvas.ActualWidth * 0.874;
                    canvas.Background = bCanvas;

                    statckPanelDescription.Width = canvas.ActualWidth * 0.874;
                    statckPanelDescription.Margin = new Thickness(0, 0, 0, 0);
                    statckGridDescription.Width = canvas.ActualWidth * 0.874;

                    statckPanelPoem.Width = 0;
                    statckGridPoem.Width = 0;

                    ICheck = true;
                    OCheck = false;
                }
                else
                {
                    canvas.Background = bCanvas;
                    titleBorderHeight = titleBorder.Height;
                    titleBorder.Height = 0;
                    poemBorderHeight = poemBorder.Height;
                    poemBorder.Height = 0;
                    poetGridHeight = poetGrid.Height;
                    poetGrid.Height = 0;
                    statckPanelContentHeight = statckPanelContent.Height;
                    statckPanelContent.Height = 0;
                    titleGridHeight = titleGrid.Height;
                    titleGrid.Height = canvas.ActualHeight - 300;
                    titleExpand.Visibility = Visibility.Collapsed; // 当没有勾选原文时候，疑文的Expand失效

                    noCheckedTitle.Text = poetryCardControl.Poetry.Title;
                    noCheckedTitle.Visibility = Visibility.Visible;

                    ICheck = false;
                    OCheck = false;
                }
                RefreshPoem(poetryCardControl.Poetry.Content, poetryCardControl.Poetry.Annotation, poetryCardControl.Poetry.Translation, ICheck && OCheck);
                if (descriptionHeight > poemHeight)
                {
                    statckPanelDescription.Height = descriptionHeight;
                    statckPanelPoem.Height = descriptionHeight;
                }
                else
                {
                    statckPanelDescription.Height = poemHeight;
                    statckPanelPoem.Height = poemHeight;
                }
            }
        }

        #endregion

        // 遍历可视树元素用于取消Popup框(只遍历与_Popup同一类型的元素)
        public static List<T> FindChildControls<T>(UIElement parent) where T : UIElement
        {
            // Collects every descendant of type T reachable through ContentControl.Content,
            // Decorator.Child, ItemsControl.Items and Panel.Children, depth first and in child
            // order. A null parent, or content that is not a UIElement, adds nothing. It follows
            // these content properties rather than the visual tree, so parts created by templates
            // are not visited.
            List<T> kids = new List<T>();

            if (parent == null) //final
            {
                return kids;
            }

            if (parent is ContentControl)
            {
                if ((parent as ContentControl).Content is T)
                {
                    kids.Add((parent as ContentControl).Content as T);
                }
                kids.AddRange(FindChildControls<T>((parent as ContentControl).Content as UIElement));
            }
            if (parent is Decorator)
            {
                if ((parent as Decorator).Child is T)
                {
                    kids.Add((parent as Decorator).Child as T);
                }
                kids.AddRange(FindChildControls<T>((parent as Decorator).Child));
            }
            if (parent is ItemsControl) //final
            {
                foreach (object entry in (parent as ItemsControl).Items)
                {
                    if (entry is T)
                    {
                        kids.Add(entry as T);
                    }
                    if (entry is UIElement)
                    {
                        kids.AddRange(FindChildControls<T>(entry as UIElement));
                    }
                }
            }
            if (parent is Panel)
            {
                foreach (UIElement entry in (parent as Panel).Children)
                {
                    if (entry is T)
                    {
                        kids.Add(entry as T);
                    }
                    kids.AddRange(FindChildControls<T>(entry));
                }
            }

            return kids;
        }

        // 遍历可视树
        private void ErgodicUIElement(UIElement e)
        {
            List<UIElement> childElement = FindChildControls<UIElement>(e);
            if (childElement.Count != 0)
            {
                foreach (UIElement element in childElement)
                {
                    if (element is TextBlock)
                    {
                        if ((element as TextBlock).ToolTip != null)
                            (element as TextBlock).ToolTip = null;
                    }
                }
                //从前向后找到根节点
                foreach (UIElement element in childElement)
                {
                    ErgodicUIElement(element);
                }
            }
        }
        // 遍历视图结束
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press on the canvas closes the popup unless the keyword or popup handler has just
            // claimed that press, and then clears the claim, so the next unrelated press does
            // close it.
            if (ClickCurrentStatus != (int)ClickStatus.Self && ClickCurrentStatus != (int)ClickStatus.Popup)
            {
                ClosePotryPopupWindow();
            }
            ClickCurrentStatus = (int)ClickStatus.Out;
        }

        #region 产生截图和返回文件json--传回页面状态
        /// <summary>
        /// Closes the popup, raises CardChangeButtonClick, then asks the media manager to check the
        /// card's current Poetry.
        /// </summary>
        public void Cardchange_Click(object sender, RoutedEventArgs e)
        {
            ClosePotryPopupWindow();
            // Poetry is read only after the handlers return, so whatever they leave on the card is
            // what gets checked.
            CardChangeButtonClick(sender, e);
            MediaFileMananger.Instance.CheckToDownloadResource(poetryCardControl.Poetry); // 替换一首后，下载新的媒体文件
        }

        /// <summary>
        /// Closes any open keyword popup, stamps ClosePopUpTime, and recolours the selected keyword
        /// and its underline black; with nothing open or selected it does nothing.
        /// </summary>
        public void ClosePotryPopupWindow()
        {
            if (CheckedPopup != null)
            {
                CheckedPopup.IsOpen = false;
                CheckedPopup = null;
                ClosePopUpTime = DateTime.Now;
            }
            if (CheckedTextBlock != null)
            {
                foreach (UIElement element in (CheckedTextBlock.Parent as Grid).Children)
                {
                    TextBlock textBlock = element as TextBlock;
                    if (textBlock != null)
                    {
                        textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
                        CheckedTextBlock = textBlock;
                    }
                    Line line = element as Line;
                    if (line != null)
                        line.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
                }
                CheckedTextBlock = null;
            }
        }
        /// <summary>
        /// Hides the related-poems window and logs any exception instead of passing it on.
        /// </summary>
        public void CloseMorePoetryWindow()
        {
            try
            {
                MorePoetryWindow.Instance?.Hide();
            }
            catch (Exception e)
            {
                log.Error(e.StackTrace);
            }
        }
        // 图形化Element并且转为base64格式返回
        public string CreateElementScreenshot(bool isNew = true, double contentSeconds = 0, double bgmSeconds = 0)
        {
            // Renders the control as it stands to a PNG at 96 dpi under BaseFolder\mirror, named
            // by a new GUID, and returns info as JSON with that GUID as Id, the file path, the
            // card's poem and author, the expand and checkbox flags and the two playback
            // positions. The popup is closed first so no keyword stays highlighted in the image.
            ClosePotryPopupWindow();
            // Render to image:
            var Width = (int)(RenderSize.Width);
            var Height = (int)(RenderSize.Height);
            var dpiX = 96d;
            var dpiY = 96d;
            var pixelFormat = PixelFormats.Default;
            // 布局更新
            var renderTargetBitmap = new RenderTargetBitmap(Width, Height, dpiX, dpiY, pixelFormat);
            // Measure and Arrange at the current RenderSize run layout before rendering; the
            // bitmap size is RenderSize truncated to whole pixels, so a width of 1919.6 gives
            // 1919.
            Measure(RenderSize);
            Arrange(new Rect(RenderSize));

            renderTargetBitmap.Render(this);
            PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
            pngBitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));



            //本地保存png文件
            string dirName = System.IO.Path.Combine(Com.Zenvelin.Constant.Constants.BaseFolder, "mirror");

            // The folder is created on first use.
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }

            if (info == null)
            {
                info = new SavePoetryInfo();
            }
            info.isNew = isNew;
            Guid guid = Guid.NewGuid();
            // OpenOrCreate on a fresh GUID name produces a new file; fs.Name gives the full path
            // stored in info.
            using (FileStream fs = File.Open(System.IO.Path.Combine(dirName, guid + ".png"), FileMode.OpenOrCreate))
            {
                pngBitmapEncoder.Save(fs);
                info.Path = fs.Name; // 201706231600 截图文件对应诗词信息json调整
            }
            // 增加实体类模型
            info.poetryInfo = new PoetryInfo()
            {
                poetryAuthor = poetryCardControl.Author,
                poetryInfo = poetryCardControl.Poetry,
            };
            info.Id = guid.ToString();
            info.TitleFlag = this.TitleFlag;
            info.PoetFlag = this.PoetFlag;
            info.OCheck = this.OCheck;
            info.ICheck = this.ICheck;
            // contentSeconds and bgmSeconds are stored unchanged as the last content and
            // background-music positions.
            info.LastBgmPosition = bgmSeconds;
            info.LastContentPosition = contentSeconds;
            return JsonConvert.SerializeObject(info);
        }

        #endregion

        #region 展开题目百科

        //展开
        public void PoetExpandLabel_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the poet section: expanding sets the border to the description height plus
            // 10 and shows the Button children, collapsing sets height 0 and hides them. The arrow
            // icon and PoetFlag flip, and PoetButtonClick is raised either way.
            if (!PoetFlag)
            {
                poemBorder.BorderThickness = new Thickness(1);
                poemBorder.Height = stackPanelPoetDescription.ActualHeight + 10;
                foreach (UIElement button in stackPanelPoetButton.Children)
                {
                    if (button is System.Windows.Controls.Button)
                    {
                        button.Visibility = Visibility.Visible;
                    }
                }
                poetImage.Source = new BitmapImage(new Uri("pack://application:,,,/RG.WPF.Poetry.Controls;component/Resources/Images/icon_up_block.png"));
                PoetFlag = true;
            }
            else    //收起
            {
                poemBorder.BorderThickness = new Thickness(0);
                poemBorder.Height = 0;
                foreach (UIElement button in stackPanelPoetButton.Children)
                {
                    if (button is System.Windows.Controls.Button)
                    {
                        button.Visibility = Visibility.Collapsed;
                    }
                }
                poetImage.Source = new BitmapImage(new Uri("pack://application:,,,/RG.WPF.Poetry.Controls;component/Resources/Images/icon_down_block.png"));
                PoetFlag = false;
            }
            PoetButtonClick?.Invoke(this);
        }

        //展开
        public void TitleExpand_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the title section in the same way as PoetExpandLabel_Click, and on expand
            // first redistributes the title buttons over the two rows. TitleButtonClick is raised
            // either way.
            if (!TitleFlag)
            {
                titleBorder.BorderThickness = new Thickness(1);
                titleBorder.Height = stackPanelTitleDescription.ActualHeight + 10;
                titleImage.Source = new BitmapImage(new Uri("pack://application:,,,/RG.WPF.Poetry.Controls;component/Resources/Images/icon_up_block.png"));
                TitleFlag = true;

                // TitleFlag is already true here, so the second row's SizeChanged handler resizes
                // the title border as buttons appear in it.
                SplitAboutButton();

                foreach (UIElement button in stackPanelTitleButton.Children)
                {
                    if (button is System.Windows.Controls.Button)
                    {
                        button.Visibility = Visibility.Visible;
                    }
                }
                foreach (UIElement button in stackPanelTitleButtonTwo.Children)
                {
                    if (button is System.Windows.Controls.Button)
                    {
                        button.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                titleBorder.BorderThickness = new Thickness(0);
                titleBorder.Height = 0;
                titleImage.Source = new BitmapImage(new Uri("pack://application:,,,/RG.WPF.Poetry.Controls;component/Resources/Images/icon_down_block.png"));
                TitleFlag = false;
                foreach (UIElement button in stackPanelTitleButton.Children)
                {
                    if (button is System.Windows.Controls.Button)
                    {
                        button.Visibility = Visibility.Collapsed;
                    }
                }
                foreach (UIElement button in stackPanelTitleButtonTwo.Children)
                {
                    if (button is System.Windows.Controls.Button)
                    {
                        button.Visibility = Visibility.Collapsed;
                    }
                }
            }
            TitleButtonClick?.Invoke(this);
        }

        #endregion

        #endregion

        #region 滑动事件
        /// <summary>
        /// A touch pan that reaches the end of the scroll range closes the popup; the event is not
        /// marked handled.
        /// </summary>
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            ClosePotryPopupWindow();
        }
        /// <summary>
        /// Any scroll closes the popup, deselects the keyword and resets ClickCurrentStatus to Out.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (CheckedTextBlock != null)
            {
                CheckedPopup.IsOpen = false;
                CheckedPopup = null;
                foreach (UIElement element in (CheckedTextBlock.Parent as Grid).Children)
                {
                    TextBlock textBlock = element as TextBlock;
                    if (textBlock != null)
                    {
                        textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
                    }
                    Line line = element as Line;
                    if (line != null)
                        line.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
                }
                CheckedTextBlock = null;
                ClickCurrentStatus = (int)ClickStatus.Out;
            }
        }
        #endregion

        #region Touch相关
        /// <summary>
        /// Touches on the canvas background itself stop routing here; touches that start on a child
        /// element carry on.
        /// </summary>
        private void Canvas_TouchDown_1(object sender, TouchEventArgs e)
        {
            if (e.OriginalSource is Canvas)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Opens the title section once when the constructor asked for it. A first size report of
        /// exactly 144 is skipped and sets secondTitle, so expansion happens on the next report;
        /// any other height triggers it at once. firstClickTitle keeps it from repeating.
        /// </summary>
        private void StackPanelTitleDescription_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (stackPanelTitleDescription.ActualHeight != 144 || secondTitle)
            {
                if (TitleFlag == false && firstClickTitle == false && titleClick == true)
                {
                    TitleExpand_Click(null, null);
                    firstClickTitle = true;
                    return;
                }
            }
            else
            {
                secondTitle = true;
            }
        }

        /// <summary>
        /// Same one-time automatic expansion for the poet section, driven by poetClick.
        /// </summary>
        private void StackPanelPoetDescription_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (stackPanelPoetDescription.ActualHeight != 144 || secondPoet)
            {
                if (PoetFlag == false && firstClickPoet == false && poetClick == true)
                {
                    PoetExpandLabel_Click(null, null);
                    firstClickPoet = true;
                    return;
                }
            }
            else
            {
                secondPoet = true;
            }
        }
        #endregion

        /// <summary>
        /// Re-splits the title buttons whenever a button or the first row changes size, which is
        /// when their real widths become known.
        /// </summary>
        private void TitleBaikeButton_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SplitAboutButton();
        }

        /// <summary>
        /// On the first size change of the original grid, applies oClick and iClick to the
        /// checkboxes once. Each change of IsChecked raises the matching handler, which redraws the
        /// poem; firstOCheck then stops InitResouce from redrawing and limits Canvas_SizeChanged to
        /// layouts other than side by side. The second background is set here when both end up
        /// checked.
        /// </summary>
        private void StatckGridPoem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (firstOCheck == false)
            {

                if (oClick == true)
                {
                    this.originCheck.IsChecked = true;
                }
                else
                {
                    this.originCheck.IsChecked = false;
                }
                if (iClick == true)
                    this.interpretationCheck.IsChecked = true;
                else
                    this.interpretationCheck.IsChecked = false;

                if (this.originCheck.IsChecked == true && this.interpretationCheck.IsChecked == true)
                {
                    canvas.Background = bsCanvas;
                }

                firstOCheck = true;
            }
        }

        /// <summary>
        /// Rescales from DpiUtil's window size whenever display settings change.
        /// </summary>
        private void DpiUtil_DisplaySettingsChanged(object sender, EventArgs e)
        {
            UpdateSize(DpiUtil.ActualWindowSize.Width, DpiUtil.ActualWindowSize.Height);
        }

        /// <summary>
        /// Sets the shared scaling to the ratio of the given size to 1920x1080; the default
        /// arguments reset it to 1.
        /// </summary>
        public void UpdateSize(double parentWidth = 1920, double parentHeight = 1080)
        {
            scaling = new Point(parentWidth / 1920, parentHeight / 1080);
        }

        /// <summary>
        /// Fixes the canvas at 1920x1080; a resulting height change then triggers
        /// Canvas_SizeChanged.
        /// </summary>
        public void UpdateCanvasSize()
        {
            canvas.Width = 1920;
            canvas.Height = 1080;
        }

        /// <summary>
        /// Relays out on canvas height changes only; width-only changes are ignored. The original's
        /// panels are reset to the full content width before the redraw, so RefreshPoem cuts the
        /// original for that width.
        /// </summary>
        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                stackPanel.Width = canvas.ActualWidth * 0.874; // stackPanel内容宽度 
                scrollViewer.Height = canvas.ActualHeight - 260;

                statckPanelContentCanvas.Width = canvas.ActualWidth * 0.874;
                statckPanelPoem.Width = canvas.ActualWidth * 0.874;
                statckGridPoem.Width = canvas.ActualWidth * 0.874;

                // Once the initial states are applied, the side-by-side layout is not redrawn here
                // and keeps its background.
                if (!firstOCheck || !OCheck || !ICheck)
                {
                    canvas.Background = bCanvas;
                    RefreshPoem(poetryCardControl.Poetry.Content, poetryCardControl.Poetry.Annotation, poetryCardControl.Poetry.Translation, OCheck && ICheck);
                }
                statckPanelPoem.Height = poemHeight;
                statckPanelDescription.Height = descriptionHeight;
                scrollViewer.Margin = new Thickness(canvas.ActualWidth * 0.063, 0, 0, 0); // stackPanel left
                originCheck.Margin = new Thickness(canvas.ActualWidth * 0.4351, canvas.ActualHeight - 100, 0, 0); // 原文 left:835(计算) top:1055
                interpretationCheck.Margin = new Thickness(canvas.ActualWidth * 0.5075, canvas.ActualHeight - 100, 0, 0); // 翻译 left:975 top:1055
                cardchange.Margin = new Thickness(canvas.ActualWidth - 70, canvas.ActualHeight - 120, 0, 0); // 换一首 left:1790 top:1035      
            }
        }

        /// <summary>
        /// Values stored in ClickCurrentStatus: Self after a keyword press, Popup after a press on
        /// the popup, Out otherwise.
        /// </summary>
        public enum ClickStatus : int
        {
            Self = 0,
            Popup = 1,
            Out = 2,
        }

        public delegate void KeyWordClicked(TextBlock keyWordTextBlock);
        /// <summary>
        /// The poet and title handlers receive the control whose section was toggled.
        /// </summary>
        public delegate void PoemPreviewControlPoetButtonClickHandler(PoemPreviewControl poemPreviewControl);
        public delegate void PoemPreviewControlTitleButtonClickHandler(PoemPreviewControl poemPreviewControl);
    }
}
