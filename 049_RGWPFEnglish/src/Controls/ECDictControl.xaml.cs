using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using RG.WPF.English.BLL;
using RG.WPF.English.Model;
using RG.WPF.Toolkit.Controls;

namespace RG.WPF.English.Controls
{
    /// <summary>
    /// 英汉词典：输入单词查 DbAddress 指向的 ecdict.db，预览词卡，“生成”后由宿主把词卡放到白板或 PPT
    /// </summary>
    public partial class ECDictControl : UserControl
    {
        public enum ECDictMode
        {
            /// <summary>
            /// 查词，还没有卡片
            /// </summary>
            Query,
            /// <summary>
            /// 修改已插入的卡片
            /// </summary>
            Modify,
            /// <summary>
            /// 卡片显示释义和词组/近义词页签
            /// </summary>
            Chinese,
            /// <summary>
            /// 只显示词卡（单词、音标、释义）
            /// </summary>
            OnlyCard,
            /// <summary>
            /// 由词典窗口生成到白板的卡片
            /// </summary>
            文档展示,
            /// <summary>
            /// 点了“生成”
            /// </summary>
            Generate,
            /// <summary>
            /// 修改已有卡片时点了“生成”
            /// </summary>
            ModifyGenerate,
            /// <summary>
            /// 修改后保存
            /// </summary>
            Edit,
        }

        public static readonly RoutedEvent GenerateClickEvent =
            EventManager.RegisterRoutedEvent("GenerateClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ECDictControl));

        public static readonly RoutedEvent CancelClickEvent =
            EventManager.RegisterRoutedEvent("CancelClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ECDictControl));

        private string id = Guid.NewGuid().ToString();
        private string dbAddress;

        public ECDictControl()
        {
            InitializeComponent();
            foreach (char c in "QWERTYUIOPASDFGHJKLZXCVBNM")
            {
                AddKey((Key)Enum.Parse(typeof(Key), c.ToString()), char.ToLower(c).ToString());
            }
            AddKey(Key.Space, "空格");
            AddKey(Key.Back, "←");
            txtSearch.TextChanged += (s, e) => Search();
            btnGenerate.Click += (s, e) =>
            {
                Mode = Mode == ECDictMode.Modify || Mode == ECDictMode.ModifyGenerate ? ECDictMode.ModifyGenerate : ECDictMode.Generate;
                RaiseEvent(new RoutedEventArgs(GenerateClickEvent, this));
            };
            btnCancel.Click += (s, e) => RaiseEvent(new RoutedEventArgs(CancelClickEvent, this));
            // 在白板的词典窗口里，取消即关闭窗口
            CancelClick += (s, e) =>
            {
                if (IsInECDictWindow)
                {
                    Window.GetWindow(this)?.Close();
                }
            };
        }

        /// <summary>
        /// english 为已插入卡片保存的 SaveECDictInfo JSON（isJson），否则为要查的单词
        /// </summary>
        public ECDictControl(string english, bool isJson) : this()
        {
            if (isJson && !string.IsNullOrEmpty(english))
            {
                var info = JsonConvert.DeserializeObject<SaveECDictInfo>(english);
                if (!string.IsNullOrEmpty(info.Id))
                {
                    id = info.Id;
                }
                // DbAddress 还没设，这里不查库，显示保存的词条
                txtSearch.Text = info.ECDict?.Word ?? "";
                wordPreview.SetInfo(info);
                ShowResult(info.ECDict != null);
            }
            else
            {
                txtSearch.Text = english ?? "";
            }
        }

        public ECDictMode Mode { get; set; } = ECDictMode.Query;

        /// <summary>
        /// 词典库文件（ecdict.db）；设了之后若还没有词条就查一次输入框的词
        /// </summary>
        public string DbAddress
        {
            get { return dbAddress; }
            set
            {
                dbAddress = value;
                if (GetWordInfo() == null)
                {
                    Search();
                }
            }
        }

        public bool IsInECDictWindow { get; set; }

        public event RoutedEventHandler GenerateClick
        {
            add { AddHandler(GenerateClickEvent, value); }
            remove { RemoveHandler(GenerateClickEvent, value); }
        }

        public event RoutedEventHandler CancelClick
        {
            add { AddHandler(CancelClickEvent, value); }
            remove { RemoveHandler(CancelClickEvent, value); }
        }

        public ECDict GetWordInfo()
        {
            return wordPreview.DataContext as ECDict;
        }

        public SaveECDictInfo GetInfo()
        {
            var info = wordPreview.GetInfo();
            info.Id = id;
            info.Mode = Mode;
            return info;
        }

        /// <summary>
        /// 宿主改了缩放后重新排版
        /// </summary>
        public void RefreshViewSize()
        {
            InvalidateMeasure();
            UpdateLayout();
        }

        public void FocusText()
        {
            txtSearch.Focus();
            txtSearch.CaretIndex = txtSearch.Text.Length;
        }

        /// <summary>
        /// 清空输入，接着查下一个词（下一张卡片用新的 Id）
        /// </summary>
        public void ClearSearch()
        {
            id = Guid.NewGuid().ToString();
            txtSearch.Text = "";
        }

        private void AddKey(Key key, string content)
        {
            SoftKeyboard.Children.Add(new KeypadButton { Key = key, Content = content, MinWidth = 52, Height = 48, Margin = new Thickness(3), Focusable = false });
        }

        private async void Search()
        {
            if (string.IsNullOrEmpty(DbAddress))
            {
                return;
            }
            var word = txtSearch.Text.Trim();
            ECDict ecdict = word.Length == 0 ? null : await new BLLECDict("data source=" + DbAddress + ";version=3;").FindWord(word);
            // 查询期间又改了输入，以最后一次为准
            if (word != txtSearch.Text.Trim())
            {
                return;
            }
            wordPreview.SetECDictData(ecdict, ECDictMode.Chinese);
            ShowResult(ecdict != null);
        }

        private void ShowResult(bool found)
        {
            wordPreview.Visibility = found ? Visibility.Visible : Visibility.Collapsed;
            txtNotFound.Visibility = !found && txtSearch.Text.Trim().Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            btnGenerate.IsEnabled = found;
        }
    }
}
