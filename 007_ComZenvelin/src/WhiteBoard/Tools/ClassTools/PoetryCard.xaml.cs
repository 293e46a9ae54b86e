/*
 * Wraps a poetry card as a whiteboard class tool: the card's PoetrySmallCardControl sits inside a
 * XAML viewbox whose size is the tool's ViewboxWidth/ViewboxHeight, 444 by 364 unless changed. The
 * full constructors set the owner, page parameters and audio player, then call Init, which builds
 * the hosted control, binds the viewbox size and hooks its size, load and expand events. On the
 * first Loaded event the card converts its screen-space rectangle to page units, sizes the viewbox
 * and, for a locally created card, syncs through CloudAsync. Later, MoveTo separates resizes from
 * plain moves, and GetInfo, UpdateData and Compare read, apply and match the saved poetry state.
 */
using Newtonsoft.Json;
using RG.WPF.Poetry.Controls;
using Com.Zenvelin.SQLite.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.WhiteBoard.Utils;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// 古诗群控件
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class PoetryCard : ClassToolBase
    {
        /// <summary>
        /// Signature of ExpandButtonClick; the card passes itself, so one handler can serve many
        /// cards and still know which one asked to expand.
        /// </summary>
        public delegate void PoetryCardExpandClickHandler(PoetryCard poetryCard);

        /// <summary>
        /// 展开按钮点击时事件
        /// </summary>
        public PoetryCardExpandClickHandler ExpandButtonClick;

        /// <summary>
        /// 小板书音频
        /// </summary>
        private AudioPlayer _audioPlayer;

        /// <summary>
        /// 预览时音频
        /// </summary>
        private PoemPreview _poemPreview;

        /// <summary>
        /// 诗词卡控件
        /// </summary>
        private PoetryCardControl _poetryInfo;

        /// <summary>
        /// 存储选中原子,供控制器多选中使用
        /// </summary>
        private List<IAtom> _unionAtoms;

        /// <summary>
        /// 是否已经初始化
        /// </summary>
        private bool _isInitOk;

        /// <summary>
        /// 设置保存数据时需要重新展示的矩形框
        /// </summary>
        private Rect _showRect;

        /// <summary>
        /// 古诗词数据
        /// </summary>
        private PoetryInfo _poetry;

        /// <summary>
        /// 构造函数
        /// </summary>
        static PoetryCard()
        {
            // Gives this type a default viewbox of 444 by 364, so Bound and the real width and
            // height report that size until the card is resized.
            ViewboxWidthProperty.OverrideMetadata(typeof(PoetryCard), new PropertyMetadata(444.0));
            ViewboxHeightProperty.OverrideMetadata(typeof(PoetryCard), new PropertyMetadata(364.0));
        }

        /// <summary>
        /// 初始化构造函数
        /// </summary>
        /// <param name="poetryInfo"></param>
        public PoetryCard(PoetryCardControl poetryInfo)
        {
            // Every other constructor chains here, so each card has its shape type, poetry data
            // and control reference set before any other setup runs.
            SecondType = ShapeType.poetrycard;
            _poetry = poetryInfo.Poetry;
            PoetryInfo = poetryInfo;
        }

        /// <summary>
        /// 初始化构造函数
        /// </summary>
        public PoetryCard(PoetryCardControl poetryInfo, WhiteBoardCanvas owner)
            : this(poetryInfo)
        {
            Owner = owner;
        }

        /// <summary>
        /// 初始化构造函数
        /// </summary>
        public PoetryCard(PoetryCardControl poetry, WhiteBoardCanvas owner, PageParameter parameter, Point point,
            AudioPlayer audioPlayer, PoemPreview poemPreview, List<IAtom> unionAtom, bool isJson = false, Rect showRect = default(Rect))
            : this(poetry, owner)
        {
            // InitializeComponent must come before Init, because Init binds and fills the viewbox
            // element that the XAML creates.
            InitializeComponent();
            _showRect = showRect;
            Owner = owner;
            UnionAtoms1 = unionAtom;
            PagePara = parameter;
            Dirty = true;
            AudioPlayer = audioPlayer;
            // The point arrives in screen space, and MatrixInvert maps it back to page space. With
            // no page parameter, Location keeps the value it already had.
            if (parameter != null)
                Location = parameter.MatrixInvert.Transform(point);

            PoemPreview = poemPreview;
            Init(poetry.Poetry, isJson);
        }

        /// <summary>
        /// Builds a card with no owner or position, which starts hidden; Poetry_Loaded makes it
        /// visible once it has been laid out.
        /// </summary>
        public PoetryCard(PoetryCardControl poetry, AudioPlayer audioPlayer, PoemPreview poemPreview, bool isJson = false, Rect showRect = default(Rect))
            : this(poetry)
        {
            InitializeComponent();
            _showRect = showRect;
            Dirty = true;
            AudioPlayer = audioPlayer;
            PoemPreview = poemPreview;
            Init(poetry.Poetry, isJson);
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 小板书音频属性
        /// </summary>
        public AudioPlayer AudioPlayer { get => _audioPlayer; set => _audioPlayer = value; }

        /// <summary>
        /// 预览时音频属性
        /// </summary>
        public PoemPreview PoemPreview { get => _poemPreview; set => _poemPreview = value; }

        /// <summary>
        /// 诗词卡控件属性
        /// </summary>
        public PoetryCardControl PoetryInfo
        {
            get => _poetryInfo;
            set
            {
                _poetryInfo = value;
            }
        }

        /// <summary>
        /// 存储选中原子,供控制器多选中使用
        /// </summary>
        public List<IAtom> UnionAtoms1 { get => _unionAtoms; set => _unionAtoms = value; }

        public PoetrySmallCardControl PoetrySmallCardControl { get; set; }

        /// <summary>
        /// 初始化诗词大板书
        /// </summary>
        /// <param name="poetryInfo"></param>
        /// <param name="isJson"></param>
        private void Init(PoetryInfo poetryInfo, bool isJson = false)
        {
            // Init needs AudioPlayer already assigned, because it reads its PoetryMediaPlayer;
            // both full constructors set AudioPlayer before they call Init.
            PoetrySmallCardControl = new PoetrySmallCardControl(poetryInfo, AudioPlayer.PoetryMediaPlayer);
            ClassToolControl = PoetrySmallCardControl;

            PoetrySmallCardControl.BorderThickness = new Thickness(2);

            // Two-way bindings keep the viewbox size and the ViewboxWidth/ViewboxHeight properties
            // in step, so the size set on the viewbox in Poetry_Loaded, Poetry_SizeChanged and
            // MoveTo is the size Bound and the real width and height report.
            viewbox.SetBinding(FrameworkElement.WidthProperty,
                new Binding("ViewboxWidth") { Source = this, Mode = BindingMode.TwoWay });
            viewbox.SetBinding(FrameworkElement.HeightProperty,
                new Binding("ViewboxHeight") { Source = this, Mode = BindingMode.TwoWay });

            // The handlers are attached before the control becomes the viewbox child, so they are
            // in place for the control's first Loaded and SizeChanged events.
            PoetrySmallCardControl.SizeChanged += Poetry_SizeChanged;
            PoetrySmallCardControl.Loaded += Poetry_Loaded;
            viewbox.Child = PoetrySmallCardControl;

            // 展开
            PoetrySmallCardControl.ExpandButtonClick += OnExpandButtonClick;
        }

        /// <summary>
        /// 展开诗词卡时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExpandButtonClick(object sender, RoutedEventArgs e)
        {
            // Forwards the control's expand click to the card's subscriber, passing this card
            // rather than the inner control.
            ExpandButtonClick(this);
        }

        /// <summary>
        /// 播放时清空选中状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Poetry_SpeechClick(object sender, RoutedEventArgs e)
        {
            // Clears whatever else is selected on the owner; if this card is the selection, it
            // stays selected.
            if (Owner.SelectAtom != this)
                Owner.CleanSelect();
        }

        /// <summary>
        /// 控件加载后，处理缩放比例、初始偏移坐标偏差的问题
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Poetry_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // _isInitOk limits placement to the first Loaded event; later loads only reach the
                // finally block.
                if (!_isInitOk)
                {
                    _isInitOk = true;
                    // The default rectangle is the current Location with the rendered size.
                    var rect = new Rect(Location, new Size(ActualWidth, ActualHeight));
                    // A non-default _showRect, passed in when saved data is shown again, replaces
                    // both the position and the size.
                    if (_showRect != default(Rect))
                    {
                        rect = _showRect;
                        // When IsCloudAsync is set, _showRect is taken as page coordinates;
                        // otherwise its location is treated as screen space and mapped back with
                        // MatrixInvert.
                        Location = IsCloudAsync ? _showRect.Location : PagePara.MatrixInvert.Transform(_showRect.Location);
                    }

                    // The inverse page transform turns the screen rectangle into page units; for
                    // example, at zoom 2 a rectangle 888 wide becomes a viewbox 444 wide.
                    rect = IsCloudAsync ? _showRect : PagePara.Transform.Inverse.TransformBounds(rect);
                    viewbox.Width = rect.Width;
                    viewbox.Height = rect.Height;
                    InvalidateVisual();
                    // Redraws the owner's selection and reports a "poetry" property change on the
                    // owner after the size is set.
                    Owner?.RefleshSeletion();
                    Owner?.SetPropretyChanged(Owner, "poetry");

                    // 恢复保存数据时不需要再执行该方法
                    if (!IsCloudAsync)
                    {
                        // Only a card placed locally is pushed through CloudAsync. The flag is
                        // then cleared, so it affects only this first load.
                        CloudAsync(PoetrySmallCardControl);
                    }
                    IsCloudAsync = false;
                }
            }
            finally
            {
                // Runs even if placement throws, so a card created hidden by the short constructor
                // still becomes visible.
                Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// 控件大小变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Poetry_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ActualHeight == 0 || ActualWidth == 0)
            {
                // While the card has no size yet, the viewbox takes the inner control's size
                // divided by the render scale M11; for example, a control 888 wide at scale 2
                // gives a viewbox 444 wide.
                viewbox.Width = PoetrySmallCardControl.ActualWidth / RenderTransform.Value.M11;
                viewbox.Height = PoetrySmallCardControl.ActualHeight / RenderTransform.Value.M11;
            }

            // scaleRatio is the card height over the inner control height, and the new inner width
            // times that ratio keeps the proportions. For example, with a card 364 high, a control
            // 182 high and a new width of 222, the viewbox becomes 444 wide. The ratio is used
            // only if it passes CheckDoubleValueIsLegal and is not zero.
            var scaleRatio = ActualHeight / PoetrySmallCardControl.ActualHeight;
            if (UtilTools.CheckDoubleValueIsLegal(scaleRatio) && scaleRatio != 0)
            {
                viewbox.Width = e.NewSize.Width * scaleRatio;
            }

            // Selection is redrawn only for a loaded, selected card.
            if (this.IsLoaded && this.IsSelected)
            {
                Owner.RefleshSeletion();
            }
        }

        /// <summary>
        /// 全屏模式下使诗词卡不可见
        /// </summary>
        public void PoetryCardHiden()
        {
            // Switches the hosted control to its hidden mode while full screen is shown.
            PoetrySmallCardControl.SetHidenMode();
        }

        /// <summary>
        /// 退出全屏恢复诗词
        /// </summary>
        /// <param name="writingAtom"></param>
        public void PoetryCardShown(List<IAtom> writingAtom = null)
        {
            // Replaces the stored union atoms; the default argument sets them to null.
            UnionAtoms1 = writingAtom;
            PoetrySmallCardControl.SetShownMode();
        }
        /// <summary>
        /// 古诗词卡ID
        /// </summary>
        /// <returns></returns>
        protected override string GetId()
        {
            // The id comes from the hosted control, so it exists only on cards where Init has run.
            return PoetrySmallCardControl.Id;
        }

        /// <summary>
        /// 古诗词卡数据
        /// </summary>
        /// <returns></returns>

        protected override object GetInfo()
        {
            // Builds a new Poetry record for saving, with the author and the poetry from
            // PoetryInfo. When a media player exists, it also records the content and
            // background-music playback positions. With no hosted control, a record with none of
            // these fields set is returned.
            var poetry = new Com.Zenvelin.SQLite.Model.Poetry();
            if (PoetrySmallCardControl != null)
            {
                poetry.Id = new Guid().GetHashCode();
                poetry.Author = PoetryInfo.Author;
                poetry.Info = PoetryInfo.Poetry;
                if (_audioPlayer != null && _audioPlayer.PoetryMediaPlayer != null)
                {
                    poetry.LastContentPosition = _audioPlayer.PoetryMediaPlayer.CurrentSeconds;
                    poetry.LastBgmPosition = _audioPlayer.PoetryMediaPlayer.BGMSeconds;
                }


            }
            return poetry;
        }

        /// <summary>
        /// 古诗词卡的宽度
        /// </summary>
        /// <returns></returns>

        protected override double GetRealWidth()
        {
            // The card's real width and height are the viewbox properties themselves; the getters
            // read them and the setters write them.
            return ViewboxWidth;
        }

        /// <summary>
        /// 古诗词卡的宽度
        /// </summary>
        /// <returns></returns>

        protected override void SetRealWidth(double value)
        {
            ViewboxWidth = value;
        }

        /// <summary>
        /// 古诗词卡的高度
        /// </summary>
        /// <returns></returns>
        protected override double GetRealHeight()
        {
            return ViewboxHeight;
        }

        /// <summary>
        /// 古诗词卡的高度
        /// </summary>
        /// <returns></returns>
        protected override void SetRealHeight(double value)
        {
            ViewboxHeight = value;
        }

        /// <summary>
        /// 额外的数据的对比
        /// </summary>
        /// <param name="classTool"></param>
        /// <returns></returns>
        protected override bool Compare(ClassToolBase classTool)
        {
            // support 3846：灌数据 会重叠
            if ((classTool.Location - Location).Length >= 1)
            {
                // Cards whose locations are one unit or more apart never match; for example,
                // (10,10) and (10.5,10.5) are 0.71 apart and pass, while (10,10) and (11,10) do
                // not.
                return false;
            }
            // Past the location check, a match also needs another PoetryCard whose viewbox sides
            // each differ by less than 0.1.
            var poetry = classTool as PoetryCard;
            return poetry != null &&
                   Math.Abs(poetry.ViewboxWidth - this.ViewboxWidth) < 0.1 &&
                   Math.Abs(poetry.ViewboxHeight - this.ViewboxHeight) < 0.1;
        }

        /// <summary>
        /// 请显示更新数据
        /// </summary>
        /// <param name="info"></param>
        /// <param name="isLocal"></param>
        /// <param name="isRedoUndo"></param>
        public override void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {
            // Null input, or input equal to the stored _info, is ignored. New input is shown on
            // the hosted control, and only local changes are also sent through CloudAsync.
            if (info != null && !info.Equals(_info))
            {
                PoetrySmallCardControl.SetInfo(info);
                if (isLocal)
                {
                    CloudAsync(PoetrySmallCardControl);
                }
            }
        }

        /// <summary>
        /// 包围区域
        /// </summary>
        public override Rect Bound
        {
            get
            {
                // Bound is in page units, built from Location and the viewbox size; Rotate plays
                // no part in it.
                return new Rect(Location.X, Location.Y, ViewboxWidth, ViewboxHeight);
            }
        }

        /// <summary>
        /// clone
        /// </summary>
        /// <returns></returns>
        public override IBaseAtom Clone()
        {
            // The copy comes from the two-argument constructor, which calls neither
            // InitializeComponent nor Init, so its PoetrySmallCardControl stays null. It is given
            // this card's ClassToolControl and PoetryInfo, and its Info is taken from this card's
            // GetInfo.
            return new PoetryCard(PoetryInfo, _owner)
            {
                AtomAttr = this.AtomAttr.Clone(),
                ViewboxWidth = this.ViewboxWidth,
                ViewboxHeight = this.ViewboxHeight,
                RealWidth = this.RealWidth,
                RealHeight = this.RealHeight,
                Rotate = this.Rotate,
                Location = this.Location,
                PagePara = this.PagePara,
                EditType = this.EditType,
                Info = PoetrySmallCardControl?.GetInfo(),
                ClassToolControl = this.ClassToolControl,
                Shape = this.Shape
            };
        }

        /// <summary>
        /// 移动
        /// </summary>
        public override void MoveTo(Rect newRect, int index = 0)
        {
            // Moves are ignored until the card is loaded, and for an empty target.
            if (!IsLoaded || newRect == Rect.Empty)
            {
                return;
            }
            // support 5121:控件：框选诗词卡后无法放大缩小
            if ((newRect.Width < 10 || newRect.Height < 10) && !IsMultiSelected)
            {
                // A target with a side under 10 is rejected when this card is not part of a
                // multi-selection.
                return;
            }
            // In a multi-selection, a target that small keeps the current size, so the card still
            // moves with the group.
            if (newRect.Width < 10 || newRect.Height < 10)
            {
                newRect.Width = Bound.Width;
                newRect.Height = Bound.Height;
            }
            // Index 5 is the value this method passes on for a plain move; any other index clears
            // Owner.IsHanziEditing.
            if (index != 5)
            {
                Owner.IsHanziEditing = false;
            }

            // The offset, the old location and the ratio are taken before Location changes; the
            // ratio is new width over current width, for example 666 / 444 = 1.5.
            var delta = newRect.Location - Location;
            var originLocation = Location;
            var ratio = newRect.Size.Width / Bound.Width;
            Location = newRect.Location;

            // 缩小时会弹出泊淞框，使用宽、高进行判断兼容高不变，宽低于10%时等同于整体移动的情况
            bool isWidthChange = Math.Abs(newRect.Size.Width - Bound.Size.Width) > 0.1;
            bool isHeightChange = Math.Abs(newRect.Size.Height - Bound.Size.Height) > 0.1;

            // 只有诗词卡大小产生变化才设置窗口大小；支持大小改变，但是宽或高改变为0
            if ((isWidthChange || isHeightChange) && newRect.Height != 0 && newRect.Width != 0)
            {
                // A real resize with no zero side sets the viewbox size; in every other case the
                // call goes on as a move, with index 5 and ratio 1.
                viewbox.Height = newRect.Height;
                viewbox.Width = newRect.Width;
            }
            else
            {
                // 只是移动了诗词卡
                index = 5;
                ratio = 1;
            }

            Translate(delta, ratio, originLocation, Location, index);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            // Disposes only the hosted PoetrySmallCardControl.
            PoetrySmallCardControl.Dispose();
        }
    }
}
