using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Com.Zenvelin.Constant;
using Newtonsoft.Json;
using RG.WPF.English.BLL;
using RG.WPF.English.Model;

namespace RG.WPF.English.Controls
{
    /// <summary>
    /// 英语词卡：单词、音标、释义，及词组/近义词两个页签（OnlyCard 模式只显示词卡）。
    /// 白板的 WordCard 与 PPT 插件截图用的 WordControlWindow 都用它
    /// </summary>
    public partial class WordControl : UserControl
    {
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(ECDictControl.ECDictMode), typeof(WordControl),
            new FrameworkPropertyMetadata(ECDictControl.ECDictMode.Chinese, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnModeChanged));

        /// <summary>
        /// 用户切换了页签，参数为是否本机的操作
        /// </summary>
        public event Action<bool> TabChangedEvent;

        /// <summary>
        /// 内容变了之后卡片应有的大小（按当前缩放）
        /// </summary>
        public event Action<Size> ECDictSizeChangedEvent;

        /// <summary>
        /// 当前缩放：显示大小 / 排版大小（root 宽 600）
        /// </summary>
        private double zoom = 1;
        private bool isSetting;

        public string Id { get; set; } = Guid.NewGuid().ToString();

        public Matrix ScaleMatrix { get; set; }

        public ECDictControl.ECDictMode Mode
        {
            get { return (ECDictControl.ECDictMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public WordControl()
        {
            InitializeComponent();
            UpdateView();
            tabs.SelectionChanged += Tabs_SelectionChanged;
            btnMode.Click += (s, e) => Mode = Mode == ECDictControl.ECDictMode.OnlyCard ? ECDictControl.ECDictMode.Chinese : ECDictControl.ECDictMode.OnlyCard;
            // 首次加载按卡片给的大小定缩放，再次加载（换页回来）保持原缩放
            Loaded += (s, e) =>
            {
                KeepZoom();
                RefreshSize();
            };
        }

        /// <summary>
        /// data 为保存的 SaveECDictInfo JSON（isJson），否则为一个单词，到词典里查
        /// </summary>
        public WordControl(string data, bool isJson) : this()
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            if (isJson)
            {
                SetInfo(JsonConvert.DeserializeObject<SaveECDictInfo>(data));
            }
            else
            {
                LoadWord(data);
            }
        }

        private async void LoadWord(string word)
        {
            var ecdict = await new BLLECDict("data source=" + Constants.ECDictDbFile + ";version=3;").FindWord(word);
            SetECDictData(ecdict ?? new ECDict { Word = word }, Mode);
        }

        public void SetECDictData(ECDict ecdict, ECDictControl.ECDictMode mode)
        {
            KeepZoom();
            DataContext = ecdict;
            Mode = mode;
            DeferRefreshSize();
        }

        /// <summary>
        /// isLocal：信息是否出自本机；显示都一样，切页签不算用户操作，不触发 TabChangedEvent
        /// </summary>
        public void SetInfo(SaveECDictInfo info, bool isLocal = true)
        {
            if (info == null)
            {
                return;
            }
            KeepZoom();
            if (!string.IsNullOrEmpty(info.Id))
            {
                Id = info.Id;
            }
            DataContext = info.ECDict;
            Mode = info.Mode;
            isSetting = true;
            tabs.SelectedIndex = info.TabSelectedIndex;
            isSetting = false;
            DeferRefreshSize();
        }

        public SaveECDictInfo GetInfo()
        {
            return new SaveECDictInfo { Id = Id, Mode = Mode, TabSelectedIndex = tabs.SelectedIndex, ECDict = DataContext as ECDict };
        }

        /// <summary>
        /// 卡片改为 rect 大小时的缩放比
        /// </summary>
        public double GetScal(Rect rect)
        {
            return ActualWidth > 0 ? rect.Width / ActualWidth : 1;
        }

        /// <summary>
        /// 控件铺满卡片的格子，大小随卡片变（NaN 大小只是定位），这里不用再动
        /// </summary>
        public void MoveTo(Rect newRect, int index = 0)
        {
        }

        /// <summary>
        /// 卡片拉伸结束：记下新的缩放，并让卡片贴合内容
        /// </summary>
        public void UpdateZoomScale()
        {
            KeepZoom();
            RefreshSize();
        }

        private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (WordControl)d;
            control.KeepZoom();
            control.UpdateView();
            control.DeferRefreshSize();
        }

        private void UpdateView()
        {
            bool onlyCard = Mode == ECDictControl.ECDictMode.OnlyCard;
            tabs.Visibility = onlyCard ? Visibility.Collapsed : Visibility.Visible;
            btnMode.Content = onlyCard ? "详情" : "收起";
        }

        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isSetting || e.OriginalSource != tabs)
            {
                return;
            }
            KeepZoom();
            TabChangedEvent?.Invoke(true);
            DeferRefreshSize();
        }

        /// <summary>
        /// 内容改变前，按当前显示大小记下缩放
        /// </summary>
        private void KeepZoom()
        {
            if (ActualWidth > 0 && root.ActualWidth > 0 && root.ActualHeight > 0)
            {
                zoom = Math.Min(ActualWidth / root.ActualWidth, ActualHeight / root.ActualHeight);
            }
        }

        private void DeferRefreshSize()
        {
            // 等新内容排版后再量
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(RefreshSize));
        }

        private void RefreshSize()
        {
            if (root.ActualHeight > 0)
            {
                ECDictSizeChangedEvent?.Invoke(new Size(root.ActualWidth * zoom, root.ActualHeight * zoom));
            }
        }
    }
}
