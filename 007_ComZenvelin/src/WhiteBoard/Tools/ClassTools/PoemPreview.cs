/*
 * Shows a poem preview as a whiteboard class tool by placing a PoemPreviewControl inside viewBox
 * and passing the control's button, keyword and audio events on to the owning canvas. One
 * constructor sizes the preview from the canvas or the screen work area; the other takes an
 * explicit size and sets IsCloud. Title, poet, keyword and audio play-type actions are recorded as
 * PoetryUndoRedo entries in a private undo list, and Undo and Redo replay them through
 * OperateUndoRedo while _isUndoRedo stops them being recorded again. The change button replaces
 * the preview with a poetry card as one batch undo step on the canvas, and the exit button removes
 * the preview. The ClassToolBase overrides supply the id, a serialized Poetry, the size,
 * comparison and cloning.
 */
using RG.WPF.Poetry.Controls;
using RG.WPF.Poetry.Controls.Enum;
using RG.WPF.Poetry.Controls.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Com.Zenvelin.Utils;
using System.Diagnostics;
using System.Windows.Media;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Internal.Utils;
using RG.WPF.Toolkit.Controls;
using Line = System.Windows.Shapes.Line;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Path = System.IO.Path;
using Rect = System.Windows.Rect;
using Button = System.Windows.Controls.Button;
using Newtonsoft.Json;
using log4net;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.MateFiles.Shapes;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// 古诗预览 的摘要说明
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class PoemPreview : ClassToolBase
    {
        /// <summary>
        /// 日志工具
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 点击"古诗标题"按钮事件
        /// </summary>
        /// <param name="poemPreview"></param>
        public delegate void PoemPreviewTitleButtonClickHandler(PoemPreview poemPreview);

        /// <summary>
        /// 点击"古诗标题"按钮事件
        /// </summary>
        public event PoemPreviewTitleButtonClickHandler OnTitleButton;

        /// <summary>
        /// 点击"诗人简介"按钮事件
        /// </summary>
        /// <param name="poemPreview"></param>
        public delegate void PoemPreviewPoetButtonClickHandler(PoemPreview poemPreview);

        /// <summary>
        /// 点击"诗人简介"按钮事件
        /// </summary>
        public event PoemPreviewPoetButtonClickHandler OnPoetButton;

        /// <summary>
        /// 点击 "换一换" 按钮
        /// </summary>
        /// <param name="poemPreview"></param>
        public delegate void PoemPreviewCardButtonClickHandler(PoemPreview poemPreview);

        /// <summary>
        /// 点击 "返回" 按钮
        /// </summary>
        /// <param name="poemPreview"></param>
        public delegate void PoemPreviewExitButtonClickHandler(PoemPreview poemPreview);
        /// <summary>
        /// 修改AudioPlayer播放类型
        /// </summary>
        public delegate void ChangeAudioPlayerPlayType(AudioPlayerItem item);

        /// <summary>
        /// 标识当前场景（默认普通场景—PPT场景才能右键插入诗词）
        /// </summary>
        private TARGETSCENE _targetScene;

        /// <summary>
        /// 初始化是否完毕标记
        /// </summary>
        private bool _isInitOk;

        /// <summary>
        /// 是否在进行撤销重做
        /// </summary>
        private bool _isUndoRedo;

        /// <summary>
        /// When this holds a non-default rectangle, the first load uses it as the bounds and the
        /// source of Location instead of the current Location and size.
        /// </summary>
        private Rect _showRect;

        /// <summary>
        /// When the canvas's preview has a card here, the change button adds that card back instead
        /// of building a new one through ShowPoetryCard.
        /// </summary>
        public PoetryCard PoetryCard { get; set; }

        /// <summary>
        /// Play-type changes from this player are recorded for undo; replay reads SelectedIndex and
        /// calls SetPlayType, and GetInfo reads the playback positions from it.
        /// </summary>
        public AudioPlayer AudioPlayer { get; set; }

        /// <summary>
        /// Supplies the author and poem text for GetInfo and Clone; both constructors stop early
        /// when it is null, leaving the preview without size, handlers or child.
        /// </summary>
        public PoetryCardControl PoetryCardControl { get; set; }

        public PoemPreviewControl PoemPreviewControl { get; set; }

        /// <summary>
        /// Undo stack holding at most 20 entries, newest last. Target is a string tag
        /// ("titleExpand", "poetExpand", "cardChange"), an int audio index, or a keyword TextBlock.
        /// </summary>
        private List<PoetryUndoRedo> _undoList = new List<PoetryUndoRedo>();

        /// <summary>
        /// Entries move here from the undo list with Status inverted, and the list is cleared
        /// whenever a new action is recorded.
        /// </summary>
        private List<PoetryUndoRedo> _redoList = new List<PoetryUndoRedo>();

        /// <summary>
        /// Page offsets taken from the page's inverse matrix or passed in; GetInfo stores them as
        /// LoactionX and LoactionY.
        /// </summary>
        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        /// <summary>
        /// 标记是否又"古诗标题"点击事件产生的
        /// </summary>
        public bool TitleClick { get; set; }

        /// <summary>
        /// 标记是否又"诗人简介"点击事件产生的
        /// </summary>
        public bool PoetClick { get; set; }

        /// <summary>
        /// 标记O是否又点击事件产生的
        /// </summary>
        public bool OClick { get; set; }

        /// <summary>
        /// 标记I是否又点击事件产生的
        /// </summary>
        public bool IClick { get; set; }

        /// <summary>
        /// 记录展示诗词卡片是否为PPT模式同步过来的
        /// </summary>
        public bool IsCloud { get; set; }

        /// <summary>
        /// 绘制时同步遍历图元
        /// </summary>
        public List<IAtom> UnionAtoms1 { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public PoemPreview()
        {
            // Both constructors chain here, so every instance, clones included, carries the
            // poetrypreview shape type.
            SecondType = ShapeType.poetrypreview;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="poetryCardControl"></param>
        /// <param name="audioPlayer"></param>
        /// <param name="owner"></param>
        /// <param name="para"></param>
        /// <param name="titleClick"></param>
        /// <param name="poetClick"></param>
        /// <param name="iclick"></param>
        /// <param name="oclick"></param>
        public PoemPreview(PoetryCardControl poetryCardControl, AudioPlayer audioPlayer, WhiteBoardCanvas owner, PageParameter para,
            bool titleClick = false, bool poetClick = false, bool oclick = true, bool iclick = false)
            : this()
        {
            // The component is initialized before the null check, so viewBox exists even when the
            // constructor returns early.
            InitializeComponent();
            if (poetryCardControl == null) return;
            PoetryCardControl = poetryCardControl;
            // Location and the offsets come from the translation part of the page's inverse
            // matrix.
            Location = new Point(para.MatrixInvert.OffsetX, para.MatrixInvert.OffsetY);
            OffsetX = para.MatrixInvert.OffsetX;
            OffsetY = para.MatrixInvert.OffsetY;

            #region(查找场景)

            // When the scene field equals PLAINSCREEN the preview takes the canvas's current size;
            // any other value makes it take the screen work area.
            if (_targetScene == TARGETSCENE.PLAINSCREEN)
            {
                Width = owner.ActualWidth;
                Height = owner.ActualHeight;
            }
            else
            {
                Rect g = SystemParameters.WorkArea;
                Width = g.Width;
                Height = g.Height;
            }
            #endregion
            viewBox.Width = Width;
            viewBox.Height = Height;
            Owner = owner;
            PagePara = para;

            #region(初始化和事件绑定)
            // The flags and a new control are set only when no control exists yet; the handlers
            // below are attached in either case.
            if (PoemPreviewControl == null)
            {
                TitleClick = titleClick;
                PoetClick = poetClick;
                OClick = oclick;
                IClick = iclick;
                PoemPreviewControl = new PoemPreviewControl(poetryCardControl, titleClick, poetClick, oclick, iclick);
            }
            PoemPreviewControl.ExitButtonClick += OnPreviewButtonClick;
            // The control's scene is set to PLAINSCREEN whatever value _targetScene held above.
            PoemPreviewControl.Scene = TARGETSCENE.PLAINSCREEN;
            PoemPreviewControl.CardChangeButtonClick += OnCardChangeButtonClick;
            PoemPreviewControl.TitleButtonClick += OnTitleButtonClick;
            PoemPreviewControl.PoetButtonClick += OnPoetButtonClick;
            PoemPreviewControl.KeyWordClickedEvent += OnKeyWordClicked; ;
            PoemPreviewControl.WhiteBoardScale = owner.SlideScal;
            // GetId falls back on ClassToolControl when PoemPreviewControl is null.
            ClassToolControl = PoemPreviewControl;
            #endregion

            #region(控件)

            if (audioPlayer != null)
            {
                AudioPlayer = audioPlayer;
                AudioPlayer.ClearBinding();
                // Each play-type change from the player now reaches OnPlayTypeChanged, which
                // records an undo entry.
                AudioPlayer.OnPlayTypeChangedEvent += OnPlayTypeChanged;
            }
            PoemPreviewControl.Width = viewBox.Width;
            PoemPreviewControl.Height = viewBox.Height;
            viewBox.Child = PoemPreviewControl;
            // After load, the first ScrollViewerEx under this element gets a PreviewMouseDown
            // handler. It stores the left-button press point, relative to the canvas, in
            // PPTModePoemPreviewDownPoint. Because preview events tunnel, the point is taken
            // before the scroll viewer itself handles the press.
            PoemPreviewControl.Loaded += new RoutedEventHandler((_, __) =>
            {
                List<ScrollViewerEx> list = ControlsTool.GetChildObjects<ScrollViewerEx>(this);
                if (list != null && list.Count > 0)
                {
                    list.First().PreviewMouseDown += new MouseButtonEventHandler(((s, e) =>
                    {
                        if (Owner != null && e.ChangedButton == MouseButton.Left)
                        {
                            Owner.PPTModePoemPreviewDownPoint = e.GetPosition(Owner);
                        }
                    }));
                }
            });

            #endregion

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="poetryCardControl"></param>
        /// <param name="titleClick"></param>
        /// <param name="poetClick"></param>
        /// <param name="oClick"></param>
        /// <param name="iClick"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        public PoemPreview(PoetryCardControl poetryCardControl, double width, double height,
            bool titleClick = false, bool poetClick = false,
            bool oClick = true, bool iClick = false, double offsetX = 0, double offsetY = 0)
            : this()
        {
            // IsCloud makes PoemPreviewControl_Loaded size the preview from the canvas and its
            // SlideScal rather than from the bounds.
            IsCloud = true;
            InitializeComponent();
            OffsetX = offsetX;
            OffsetY = offsetY;
            if (poetryCardControl == null) return;
            PoetryCardControl = poetryCardControl;
            // With the default offsets the preview is placed at (0, 0).
            Location = new Point(OffsetX, OffsetY);
            Width = width;
            Height = height;

            viewBox.Width = Width;
            viewBox.Height = Height;

            #region(初始化和事件绑定)
            if (PoemPreviewControl == null)
            {
                TitleClick = titleClick;
                PoetClick = poetClick;
                OClick = oClick;
                IClick = iClick;
                PoemPreviewControl = new PoemPreviewControl(poetryCardControl, titleClick, poetClick, oClick, iClick);
            }
            // Unlike the other constructor, this one attaches no keyword or audio handlers, so
            // those actions are not recorded for previews built here.
            PoemPreviewControl.Scene = TARGETSCENE.PLAINSCREEN;
            PoemPreviewControl.ExitButtonClick += OnPreviewButtonClick;
            PoemPreviewControl.CardChangeButtonClick += OnCardChangeButtonClick;
            PoemPreviewControl.TitleButtonClick += OnTitleButtonClick;
            PoemPreviewControl.PoetButtonClick += OnPoetButtonClick;
            ClassToolControl = PoemPreviewControl;
            #endregion
            //小白板缩放尺寸
            PoemPreviewControl.Width = viewBox.Width;
            PoemPreviewControl.Height = viewBox.Height;
            viewBox.Child = PoemPreviewControl;
        }

        #region(方法)

        /// <summary>
        /// 撤销
        /// </summary>
        public void Undo()
        {
            // An empty history makes Undo a no-op.
            if (_undoList.Count == 0)
            {
                return;
            }

            // The newest entry is replayed. It is passed by ref because an audio entry gets the
            // current index written back into Target, so the later redo returns to it.
            // PushRedoList then inverts Status.
            PoetryUndoRedo curState = _undoList[_undoList.Count - 1];
            _undoList.Remove(curState);
            OperateUndoRedo(ref curState);
            PushRedoList(curState);

        }

        /// <summary>
        /// 重做
        /// </summary>

        public void Redo()
        {

            if (_redoList.Count == 0)
            {
                return;
            }
            // This mirrors Undo. The entry is replayed, Status is inverted back, and it returns to
            // the undo list with isNew false so the remaining redo entries are kept.
            PoetryUndoRedo curState = _redoList[_redoList.Count - 1];
            _redoList.Remove(curState);
            OperateUndoRedo(ref curState);
            curState.Status = !curState.Status;
            PushUndoList(curState, false);
        }

        /// <summary>
        /// 音频改变播放状态
        /// </summary>
        /// <param name="index"></param>
        public void OnPlayTypeChanged(int index)
        {
            // Nothing is recorded during replay or when the canvas has no preview. Inside this
            // branch the last UpdateAtom argument is always true.
            if (!_isUndoRedo && _owner.PoemPreview!=null)
            {
                PushUndoList(new PoetryUndoRedo
                {
                    Target = index,
                }, true);

                _owner.UpdateAtom(_owner.PoemPreview, ActionType.update, null, false, !_isUndoRedo);

            }
        }

        /// <summary>
        /// 点击关键词触发事件
        /// </summary>
        /// <param name="keyWordTextBlock"></param>
        private void OnKeyWordClicked(TextBlock keyWordTextBlock)
        {
            // The clicked TextBlock itself is stored as Target, and replay passes it to
            // KeyClickOrTouch.
            if (!_isUndoRedo)
            {
                PushUndoList(new PoetryUndoRedo()
                {
                    Target = keyWordTextBlock,
                }, true);
                _owner.UpdateAtom(_owner.PoemPreview, ActionType.update, null, false, !_isUndoRedo);
            }
        }

        /// <summary>
        /// 点击换一换按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCardChangeButtonClick(object sender, RoutedEventArgs e)
        {
            // The preview deletion and the card addition are gathered into one batch, so a single
            // canvas undo reverses the whole swap.
            UndoRedoList undoRedoList = new UndoRedoList
            {
                EActionType = ActionType.batch
            };
            // 删除当前诗词卡片及关联图元(线)
            if (_owner.PoemPreview != null)
            {
                undoRedoList.Add(_owner.CreateUndoObject(_owner.PoemPreview, ActionType.delete, false));
            }
            // Line shapes whose ParentId equals this preview's Id are gathered first and deleted
            // in a second loop, which keeps the deletion out of the enumeration of CurPage.Atoms.
            // These deletions are not added to the batch, but the list is passed on to the card.
            List<IAtom> parentIdAtoms = new List<IAtom>();
            foreach (var item in _owner.CurPage.Atoms)
            {
                var line = item.Shape as LineShape;
                if (line != null && line.ParentId == Id)
                {
                    parentIdAtoms.Add(item);
                }
            }
            foreach (IAtom atom in parentIdAtoms)
            {
                _owner.OperaAtom(atom, ActionType.delete);
            }
            // 关闭音频窗口
            AudioPlayerWindow.Instance.PlayerHiden();
            MorePoetryWindow.Instance.Close();
            // 创建新卡片
            var p = _owner.GetRandomLocation(396, 414);
            // An existing card is added back and its add is recorded; otherwise ShowPoetryCard
            // builds a card and returns the undo object for the batch.
            if (_owner.PoemPreview?.PoetryCard != null)
            {
                _owner.UpdateAtom(_owner.PoemPreview.PoetryCard, ActionType.add, null, false, false);
                undoRedoList.Add(_owner.CreateUndoObject(_owner.PoemPreview.PoetryCard, ActionType.add, false));
                _owner.PoemPreview.PoetryCard.PoetryCardShown(parentIdAtoms);
            }
            else
            {
                undoRedoList.Add(_owner.ShowPoetryCard(_owner.PoemPreview, p, parentIdAtoms));
            }

            //继续绘制旧卡片画出的线
            if (UnionAtoms1 != null)
            {
                foreach (var item in UnionAtoms1)
                {
                    _owner.AddIAtom(item, false);
                }
            }
            //确认卡片选中且出于可编辑状态
            if (!Owner.IsPen)
            {
                _owner.SelectAtom = _owner.PoemPreview.PoetryCard;
            }

            _owner.CloudUpdate(_owner.PoemPreview.PoetryCard);
            // An empty batch is not pushed, so the canvas's history gains no blank step.
            if (undoRedoList.Count > 0)
            {
                _owner.PushNewUro2UndoList(undoRedoList);
            }
            if (_owner.PoemPreview != null)
            {
                // The preview is removed from the canvas only after the card is shown and the
                // batch is pushed.
                _owner.UpdateAtom(_owner.PoemPreview, ActionType.delete, null, false, false);
            }
        }

        /// <summary>
        /// 点击古诗标题按钮事件
        /// </summary>
        /// <param name="poemPreviewControl"></param>
        private void OnTitleButtonClick(PoemPreviewControl poemPreviewControl)
        {
            // The stored control is replaced by the one that raised the event. During replay the
            // recording step is skipped and UpdateAtom gets false as its last argument.
            PoemPreviewControl = poemPreviewControl;
            if (!_isUndoRedo)
            {
                PushUndoList(new PoetryUndoRedo()
                {
                    Target = "titleExpand",
                    Status = poemPreviewControl.TitleFlag
                }, true);
            }
            _owner.UpdateAtom(_owner.PoemPreview, ActionType.update, null, false, !_isUndoRedo);
        }

        /// <summary>
        /// 点击诗人简介按钮事件
        /// </summary>
        /// <param name="poemPreviewControl"></param>
        private void OnPoetButtonClick(PoemPreviewControl poemPreviewControl)
        {
            // Same pattern as the title handler, with the "poetExpand" tag and PoetFlag.
            PoemPreviewControl = poemPreviewControl;
            if (!_isUndoRedo)
            {
                PushUndoList(new PoetryUndoRedo()
                {
                    Target = "poetExpand",
                    Status = poemPreviewControl.PoetFlag
                }, true);
            }
            _owner.UpdateAtom(_owner.PoemPreview, ActionType.update, null, false, !_isUndoRedo);
        }

        /// <summary>
        /// 加载完成函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PoemPreviewControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _log.Debug("诗词预览预加载函数");
                // _isInitOk makes the sizing below run only on the first load, even if Loaded
                // fires again.
                if (_isInitOk == false)
                {
                    _isInitOk = true;
                    // Before layout ActualWidth and ActualHeight are 0, so the set Width and
                    // Height are used instead.
                    var bounds = new Rect(Location, new Size(ActualWidth == 0 ? Width : ActualWidth, ActualHeight == 0 ? Height : ActualHeight));
                    if (_showRect != default(Rect))
                    {
                        bounds = _showRect;
                        // With IsCloudAsync the stored rectangle's location is used as it is;
                        // otherwise it is mapped through the page's inverse matrix.
                        Location = IsCloudAsync ? _showRect.Location : PagePara.MatrixInvert.Transform(_showRect.Location);
                    }

                    // The bounds are mapped through the inverse of the page transform before Width
                    // and Height are taken from them.
                    bounds = PagePara.Transform.Inverse.TransformBounds(bounds);
                    if (IsCloud)
                    {
                        //获取小白板的尺寸
                        Width = Owner.ActualWidth / _owner.SlideScal;
                        // In the cloud case the size is the canvas size divided by the slide
                        // scale; for example a canvas 960 wide at SlideScal 0.5 gives a Width of
                        // 1920.
                        Height = Owner.ActualHeight / _owner.SlideScal;
                        // In both branches the control keeps a fixed 1920×1080 layout size, while
                        // viewBox takes the preview's Width and Height.
                        PoemPreviewControl.Width = 1920;
                        PoemPreviewControl.Height = 1080;
                    }
                    else
                    {
                        Width = bounds.Width;
                        Height = bounds.Height;
                        PoemPreviewControl.Width = 1920;
                        PoemPreviewControl.Height = 1080;
                    }
                    viewBox.Width = Width;
                    viewBox.Height = Height;
                    InvalidateVisual();
                    Owner?.RefleshSeletion(true);
                    Owner?.SetPropretyChanged(Owner, "poetry");
                    CloudAsync(PoemPreviewControl, true, false, false);
                    // IsCloudAsync is reset after the cloud sync, so a later stored location is
                    // mapped through the matrix.
                    IsCloudAsync = false;
                }
            }
            catch
            {
                // Any exception is logged at debug level without its details, and the finally
                // block still makes the preview visible.
                _log.Debug("诗词预览预加载出错");
            }
            finally
            {
                Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Replays one entry according to its Target. _isUndoRedo is set for the whole call so the
        /// handlers that fire during replay skip recording.
        /// </summary>
        private void OperateUndoRedo(ref PoetryUndoRedo operate)
        {
            _isUndoRedo = true;
            if (operate.Target.ToString() == "titleExpand")
            {
                PoemPreviewControl.TitleFlag = operate.Status;
                PoemPreviewControl.TitleExpand_Click(null, null);
            }
            else if (operate.Target.ToString() == "poetExpand")
            {
                PoemPreviewControl.PoetFlag = operate.Status;
                PoemPreviewControl.PoetExpandLabel_Click(null, null);
            }
            else if (operate.Target.ToString() == "cardChange")
            {
                PoemPreviewControl.Cardchange_Click(null, null);
            }
            else if (operate.Target is int)
            {
                // Swap step: the entry's index is applied and the player's current index takes its
                // place. For example, an entry holding 1 while the player is at 3 sets play type
                // 1, and the entry now holds 3 for the opposite move.
                int index = (int)operate.Target;
                operate.Target = AudioPlayer.SelectedIndex;
                AudioPlayer.SetPlayType(index);
            }
            else
            {
                // Any Target that is not a tag or an int is treated as a keyword and passed to
                // KeyClickOrTouch.
                PoemPreviewControl.KeyClickOrTouch(operate.Target);
            }
            _isUndoRedo = false;
        }

        private void PushUndoList(PoetryUndoRedo undo, bool isNew = true)
        {
            _undoList.Add(undo);
            // Adding a 21st entry drops the oldest at index 0, so only the last 20 actions can be
            // undone.
            if (_undoList.Count > 20)
            {
                _undoList.RemoveAt(0);
            }
            // A new user action clears the redo list; entries moved from redo pass false to keep
            // it.
            if (isNew)
            {
                _redoList.Clear();
            }
        }

        private void PushRedoList(PoetryUndoRedo redo)
        {
            // Status is inverted on every move into the redo list, and Redo inverts it back.
            redo.Status = !redo.Status;
            _redoList.Add(redo);
            if (_redoList.Count > 20)
            {
                _redoList.RemoveAt(0);
            }
        }

        /// <summary>
        /// This acts on the canvas's current preview: it clears the popup, deletes the preview with
        /// the last argument true, drops its audio player, disposes it, then refreshes the
        /// selection and flushes. The audio window is hidden even when the canvas has no preview.
        /// </summary>
        private void OnPreviewButtonClick(object sender, RoutedEventArgs e)
        {
            if (_owner.PoemPreview != null)
            {
                _owner.PoemPreview.PoemPreviewControl.CheckedPopup = null;
                _owner.UpdateAtom(_owner.PoemPreview, ActionType.delete, null, false, true);
                _owner.PoemPreview.AudioPlayer = null;
                _owner.PoemPreview.Dispose();
                _owner.RefleshSeletion(true);
                _owner.Flush();
            }
            AudioPlayerWindow.Instance.PlayerHiden();
        }

        protected override string GetId()
        {
            // Prefers PoemPreviewControl and falls back on ClassToolControl cast to the control
            // type; it returns null when neither is available.
            return (PoemPreviewControl ?? ClassToolControl as PoemPreviewControl)?.Id;
        }

        protected override object GetInfo()
        {
            // Without a card control an empty Poetry is returned. Playback positions are filled in
            // only when both the player and its media player exist.
            Poetry poetry = new Poetry();
            if (PoetryCardControl != null)
            {
                poetry.Id = new Guid().GetHashCode();
                poetry.Author = PoetryCardControl.Author;
                poetry.Info = PoetryCardControl.Poetry;
                poetry.TitleFlag = PoemPreviewControl.TitleFlag;
                poetry.PoetFlag = PoemPreviewControl.PoetFlag;
                poetry.OFlag = PoemPreviewControl.OCheck;
                poetry.IFlag = PoemPreviewControl.ICheck;
                poetry.LoactionX = OffsetX;
                poetry.LoactionY = OffsetY;
                if (AudioPlayer != null)
                {
                    if (AudioPlayer.PoetryMediaPlayer != null)
                    {
                        poetry.LastContentPosition = AudioPlayer.PoetryMediaPlayer.CurrentSeconds;
                        poetry.LastBgmPosition = AudioPlayer.PoetryMediaPlayer.BGMSeconds;
                    }
                }
            }
            return poetry;
        }

        protected override double GetRealHeight()
        {
            // The size comes from the set Width and Height, not from the laid-out ActualWidth and
            // ActualHeight.
            return Height;
        }

        protected override double GetRealWidth()
        {
            return Width;
        }

        protected override bool Compare(ClassToolBase classTool)
        {
            // Two tools match only when their locations are less than 1 unit apart and the other
            // is a PoemPreview whose size is within 0.1 on each side. For example, (10, 10)
            // against (10.5, 10.5) is about 0.71 apart, so the sizes decide.
            if ((classTool.Location - Location).Length >= 1)
            {
                return false;
            }
            else
            {
                PoemPreview p = classTool as PoemPreview;
                return p != null && (Math.Abs(p.Width - Width) < 0.1 && Math.Abs(p.Height - Height) < 0.1);
            }
        }

        protected override void SetOwner(bool inSet = true)
        {
            if (inSet)
            {
                // The more-poetry window is owned by the window that contains the canvas, which
                // keeps it above that window and minimizes it with that window.
                MorePoetryWindow.Instance.Owner = _owner?.TryFindParent<Window>();
            }
        }

        /// <summary>
        /// The bounds use the set Width and Height at the current Location.
        /// </summary>
        public override Rect Bound => new Rect(Location.X, Location.Y, Width, Height);

        public override IBaseAtom Clone()
        {
            // Returns null when there is no card control. The copy shares _shape, ClassToolControl
            // and the same undo and redo list objects, so history changes in one show in the
            // other. Its Poetry carries only Id, Author and Info, without the flags.
            if (PoetryCardControl != null)
            {
                Poetry poetry = new Poetry
                {
                    Id = new Guid().GetHashCode(),
                    Author = PoetryCardControl.Author,
                    Info = PoetryCardControl.Poetry
                };
                return new PoemPreview
                {
                    AtomAttr = AtomAttr.Clone(),
                    _shape = _shape,
                    Location = Location,
                    ClassToolControl = ClassToolControl,
                    _info = poetry,
                    _undoList = _undoList,
                    _redoList = _redoList
                };
            }
            return null;
        }

        public override int HitShape(Point point)
        {
            // Every point returns -1.
            return -1;
        }
        #endregion
    }
}
