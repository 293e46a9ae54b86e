using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Internal.Ink;
using Com.Zenvelin.Utils;
using EventCore;
using RG.WPF.Chemist.Controls;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Utils;
using RG.WPF.Toolkit.Base;
using RG.WPF.Toolkit.Controls.Helper;

namespace RG.WPF.Chemist
{
    /// <summary>
    /// 化学方程式编辑窗口：键盘编辑(BoxWord)、手写识别、公式库匹配，插入时回调 InsertAction
    /// </summary>
    public partial class ChemistWindow : Window, IShareToolBar, IUnTurbo
    {
        /// <summary>
        /// 公式库和识别库所在的目录(相对程序目录)
        /// </summary>
        private const string LibFolder = @"..\libs\zenvelin\Chemist";
        private const string FormulaLibName = "FormulaLibs.xml";
        private const int MaxCandidates = 10;

        private static ChemistWindow _instance;
        private static readonly List<FormulaItem> Formulas = new List<FormulaItem>();

        private Canvas _canvas;
        private string _editId;
        private bool _isRealClose;
        private InkLine _curLine;
        private EraserTool _eraser;
        private InkPenStatus _penStatus;
        private ShareToolMode _toolMode = ShareToolMode.Pen;
        private readonly DispatcherTimer _recognizeTimer;

        /// <summary>
        /// The shared window, created on first use and again after CloseWin.
        /// </summary>
        public static ChemistWindow Instance => _instance ?? (_instance = new ChemistWindow());

        /// <summary>
        /// 插入回调：公式id、公式、是否修改、父窗体
        /// </summary>
        public Action<string, RWord, bool, Window> InsertAction { get; set; }

        public ChemistWindow()
        {
            InitializeComponent();
            boxWord.Scroller = svWord;
            pnlFormulas.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnFormulaClick));
            // Recognition waits for a short pause after the last stroke.
            _recognizeTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(600) };
            _recognizeTimer.Tick += (s, e) =>
            {
                _recognizeTimer.Stop();
                Recognize();
            };

            Activated += (s, e) => NotifyTurbo(ChangeType.Active);
            Deactivated += (s, e) => NotifyTurbo(ChangeType.DeActive);
            PreviewMouseUp += (s, e) => NotifyTurbo(ChangeType.ClickUp);
            LocationChanged += (s, e) => NotifyTurbo(ChangeType.TraceChange);
            SizeChanged += (s, e) => NotifyTurbo(ChangeType.SizeChange);
            IsVisibleChanged += OnIsVisibleChanged;
        }

        #region 静态入口

        /// <summary>
        /// 显示窗口。isEdit 时编辑 word(插入时保留它的 Id)，否则从空白开始；canvas 为空时保留上次的画布
        /// </summary>
        public static void ShowWin(Window owner, bool isEdit, RWord word, Canvas canvas)
        {
            var win = Instance;
            if (canvas != null)
            {
                win._canvas = canvas;
            }
            if (owner != null && owner != win && win.Owner != owner)
            {
                win.Owner = owner;
            }
            win._editId = isEdit ? word?.Id : null;
            win.ClearInk();
            win.ShowFormulas(null);
            if (isEdit && word != null)
            {
                win.boxWord.RefreshWord(word);
            }
            else
            {
                win.boxWord.Reset();
            }
            win.Show();
            win.Activate();
        }

        /// <summary>
        /// 关闭并释放窗口(平时关闭只是隐藏)
        /// </summary>
        public static void CloseWin()
        {
            if (_instance == null)
            {
                return;
            }
            _instance._isRealClose = true;
            _instance.Close();
        }

        /// <summary>
        /// 加载化学式库：程序目录下有库文件时用它(同时初始化手写识别)，否则用内置的库。只加载一次
        /// </summary>
        public static void InitFormulaLibs()
        {
            if (Formulas.Any())
            {
                return;
            }
            var path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LibFolder, FormulaLibName));
            var doc = new XmlDocument();
            try
            {
                if (File.Exists(path))
                {
                    doc.Load(path);
                }
                else
                {
                    using (var stream = typeof(ChemistWindow).Assembly.GetManifestResourceStream("RG.WPF.Chemist.Resources." + FormulaLibName))
                    {
                        doc.Load(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
                return;
            }

            // The id is the formula's position in the library, which the recognizer reports back.
            var id = 0;
            foreach (XmlNode node in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                try
                {
                    Formulas.Add(new FormulaItem(id, node));
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error($"化学式 {id} 加载失败 {ex.Message}");
                }
                id++;
            }

            if (File.Exists(path))
            {
                try
                {
                    AiUtil.InitFormulaXml(path, string.Empty, Path.GetDirectoryName(path));
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error(ex);
                }
            }
        }

        #endregion

        #region 公式匹配

        /// <summary>
        /// Shows the library formulas that hold every character of the text (spaces aside) at
        /// least as often, those sharing the most element runs first, then the shortest.
        /// </summary>
        public void InputMatch(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                ShowFormulas(null);
                return;
            }
            var chars = text.ArrangeText();
            var elements = text.SplitEmpty().ContactTexts().GetSingleElements().ToList();
            var items = Formulas
                .Where(f => chars.All(c => f.ArrangeChars.TryGetValue(c.Key, out var count) && count >= c.Value))
                .OrderByDescending(f => elements.Count(f.SingleElements.Contains))
                .ThenBy(f => f.ArrangeChars.Values.Sum())
                .Take(MaxCandidates);
            ShowFormulas(items);
        }

        private void ShowFormulas(IEnumerable<FormulaItem> items)
        {
            pnlFormulas.Children.Clear();
            if (items != null)
            {
                foreach (var item in items)
                {
                    pnlFormulas.Children.Add(item.Load());
                }
                // Building a formula's document takes over the shared factory, so it is handed back
                // to the editor.
                ChemistFactory.Owner = boxWord;
            }
            bdFormulas.Visibility = pnlFormulas.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A picked formula is inserted at once, under the edited formula's id when editing.
        /// </summary>
        private void OnFormulaClick(object sender, RoutedEventArgs e)
        {
            if (!((e.OriginalSource as FrameworkElement)?.Tag is FormulaItem item))
            {
                return;
            }
            var word = item.Word.CloneWithoutId();
            word.Id = _editId ?? Guid.NewGuid().ToString();
            Insert(word, true);
        }

        #endregion

        #region 手写

        private EraserTool Eraser => _eraser ?? (_eraser = new EraserTool());

        private void InkPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            _recognizeTimer.Stop();
            var point = e.GetPosition(inkPanel);
            inkPanel.CaptureMouse();
            if (_toolMode == ShareToolMode.Eraser)
            {
                if (e.StylusDevice != null)
                {
                    Eraser.SetCurDevice(e.StylusDevice);
                }
                Eraser.MouseDown(point);
                return;
            }
            _curLine = new InkLine { StylusPoints = new StylusPointCollection { new StylusPoint(point.X, point.Y) } };
            inkPanel.Children.Add(_curLine);
        }

        private void InkPanel_MouseMove(object sender, MouseEventArgs e)
        {
            var point = e.GetPosition(inkPanel);
            if (_toolMode == ShareToolMode.Eraser)
            {
                _eraser?.MouseMove(point);
                return;
            }
            if (_curLine == null)
            {
                return;
            }
            _curLine.StylusPoints.Add(new StylusPoint(point.X, point.Y));
            // The stroke caches its geometry, so it is dropped to be rebuilt with the new point.
            _curLine.Geometry = null;
            _curLine.InvalidateVisual();
        }

        private void InkPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            inkPanel.ReleaseMouseCapture();
            if (_toolMode == ShareToolMode.Eraser)
            {
                _eraser?.MouseUp(e.GetPosition(inkPanel));
            }
            _curLine = null;
            _recognizeTimer.Start();
        }

        /// <summary>
        /// Hands all strokes to the recognizer, each point tagged with its stroke's index, and
        /// shows the formulas whose ids come back. Without the recognizer nothing is shown.
        /// </summary>
        private void Recognize()
        {
            var lines = inkPanel.Children.OfType<InkLine>().ToList();
            var points = new List<Point_In>();
            for (var i = 0; i < lines.Count; i++)
            {
                points.AddRange(lines[i].StylusPoints.Select(p => new Point_In { x = (float)p.X, y = (float)p.Y, index = i }));
            }
            if (points.Count == 0)
            {
                ShowFormulas(null);
                return;
            }
            var results = new int[MaxCandidates];
            var count = 0;
            try
            {
                count = Math.Min(AiUtil.ChemicalRecognize(results, points.ToArray(), points.Count), MaxCandidates);
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
            }
            ShowFormulas(results.Take(count).Select(id => Formulas.FirstOrDefault(f => f.Id == id)).Where(f => f != null));
        }

        private void ClearInk()
        {
            _recognizeTimer.Stop();
            _curLine = null;
            foreach (var line in inkPanel.Children.OfType<InkLine>().ToList())
            {
                inkPanel.Children.Remove(line);
            }
        }

        private void SetToolMode(ShareToolMode mode)
        {
            if (_toolMode == mode)
            {
                return;
            }
            _toolMode = mode;
            if (mode == ShareToolMode.Eraser)
            {
                Eraser.Start(inkPanel);
            }
            else
            {
                _eraser?.Stop();
            }
            btnEraser.Visibility = mode == ShareToolMode.Eraser ? Visibility.Collapsed : Visibility.Visible;
            ToolModeChanged?.Invoke(this, mode);
        }

        private void BtnEraser_Click(object sender, RoutedEventArgs e)
        {
            SetToolMode(ShareToolMode.Eraser);
        }

        private void BtnPen_Click(object sender, RoutedEventArgs e)
        {
            SetToolMode(ShareToolMode.Pen);
        }

        private void BtnClearInk_Click(object sender, RoutedEventArgs e)
        {
            ClearInk();
            ShowFormulas(null);
        }

        #endregion

        #region 编辑

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            boxWord.AddThing((sender as FrameworkElement)?.Tag);
        }

        private void BtnColor_Click(object sender, RoutedEventArgs e)
        {
            boxWord.ChangeColor(((Button)sender).Background);
        }

        private void BtnBackspace_Click(object sender, RoutedEventArgs e)
        {
            boxWord.Backspace();
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            boxWord.Reset();
            ShowFormulas(null);
        }

        private void BtnInsert_Click(object sender, RoutedEventArgs e)
        {
            var modified = boxWord.InsertFormula();
            Insert(boxWord.Word.Clone(), modified);
        }

        /// <summary>
        /// The callback is read before it runs, because it may clear itself.
        /// </summary>
        private void Insert(RWord word, bool modified)
        {
            var action = InsertAction;
            action?.Invoke(word.Id, word, modified, Owner);
            Hide();
        }

        #endregion

        #region 窗口状态

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                SetToolMode(ShareToolMode.Pen);
            }
            NotifyTurbo((bool)e.NewValue ? ChangeType.Visable : ChangeType.Hidden);
        }

        private void NotifyTurbo(ChangeType type)
        {
            EventBus.Instance.TriggerAction(new UnturboWinChangeEventData(this, type));
        }

        /// <summary>
        /// Closing only hides the window, unless CloseWin asked for a real close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!_isRealClose)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _recognizeTimer.Stop();
            _eraser?.Stop();
            // The formula buttons are cached by the shared library, so they are released for the
            // next window.
            pnlFormulas.Children.Clear();
            InsertAction = null;
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// 手写区(屏幕坐标)
        /// </summary>
        public Rect TurboRegion
        {
            get
            {
                if (!IsVisible || PresentationSource.FromVisual(inkPanel) == null)
                {
                    return Rect.Empty;
                }
                return new Rect(inkPanel.PointToScreen(new Point()), inkPanel.PointToScreen(new Point(inkPanel.ActualWidth, inkPanel.ActualHeight)));
            }
        }

        /// <summary>
        /// 窗口在画布上挡住的区域(画布坐标)
        /// </summary>
        public List<Rect> UnTurboRegions
        {
            get
            {
                var rects = new List<Rect>();
                if (_canvas == null || !IsVisible || PresentationSource.FromVisual(_canvas) == null)
                {
                    return rects;
                }
                var min = _canvas.PointFromScreen(PointToScreen(new Point()));
                var max = _canvas.PointFromScreen(PointToScreen(new Point(ActualWidth, ActualHeight)));
                rects.Add(new Rect(min, max));
                return rects;
            }
        }

        #endregion

        #region IShareToolBar

        public bool IsActived { get; set; }

        /// <summary>
        /// 手写区的笔：不能调粗细和颜色
        /// </summary>
        public InkPenStatus PenStatus => _penStatus ?? (_penStatus = new InkPenStatus(false, false, InkLine.DrawingAttributes, PenType.Normal));

        public List<ShareToolName> ShareToolNames { get; } = new List<ShareToolName> { ShareToolName.Pen };

        public ShareToolMode ToolMode => _toolMode;

        public event EventHandler<ShareToolMode> ToolModeChanged;

        public void Active()
        {
            boxWord.Active();
        }

        public void Deactive()
        {
            boxWord.Deactive();
        }

        public void ShareToolInvoke(ShareToolName name)
        {
            if (name == ShareToolName.Pen)
            {
                SetToolMode(ShareToolMode.Pen);
            }
        }

        #endregion
    }
}
