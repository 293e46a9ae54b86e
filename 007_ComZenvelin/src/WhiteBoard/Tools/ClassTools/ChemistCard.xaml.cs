  /*
   * Hosts a chemistry formula document inside grdChemist and scales it through a viewbox so the
   * formula fills the card's rectangle on the whiteboard. Cards come from an RWord through the
   * constructor, the JSON factory or Clone, or from the static ChemistWindow callback. That
   * callback either updates the card on the current page with the same Id, recording an undo
   * entry, or adds a new card to the first whiteboard canvas it finds. _inputRect, when not empty,
   * fixes the viewbox size directly; otherwise size is derived from Location, RealWidth,
   * RealHeight and the page transform. UpdateDocument must run before UpdateUI, because the sizing
   * and colouring steps read Document.
   */
  using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Features;
using Com.Zenvelin.MateFiles.Pages;
using System.Windows.Controls;
using Com.Zenvelin.Extensions;
using RG.WPF.Chemist;
using RG.WPF.Chemist.Controls;
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Utils;
using Newtonsoft.Json;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.MateFiles;
using Com.Zenvelin.WhiteBoard.UndoRedo;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// ChemistCard.xaml 的交互逻辑
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class ChemistCard : ClassToolBase, ICloneFeature
    {
        public IBoxDocument _document;
        private FrameworkElement _element;
        /// <summary>
        /// Rect.Empty means no explicit placement rectangle, so sizing falls back to the derived
        /// path in AdjustSize.
        /// </summary>
        private Rect _inputRect = Rect.Empty;

        public IBoxDocument Document
        {
            get { return _document; }
            set
            {
                // The grid's content is swapped only when a different document reference is
                // assigned, so RefreshWord on the same document leaves the visual tree untouched.
                if (_document != value)
                {
                    _document = value;
                    _element = _document as FrameworkElement;
                    grdChemist.Children.Clear();
                    grdChemist.Children.Add(_element);
                }
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ChemistCard()
        {
            InitializeComponent();
            SecondType = ShapeType.chemist;
        }

        /// <summary>
        /// The document is built before ClassToolControl is read, so _element already holds the
        /// formula control when it is assigned.
        /// </summary>
        public ChemistCard(RWord rword) : this()
        {
            UpdateDocument(rword);
            ClassToolControl = _element;
            Loaded += ChemistCard_Loaded;
        }

        /// <summary>
        /// Skips InitializeComponent, so grdChemist and viewbox stay null on this instance;
        /// GetRealWidth and GetRealHeight then fall back to Width and Height.
        /// </summary>
        public ChemistCard(bool isClone)
        {
            SecondType = ShapeType.chemist;
        }

        private void ChemistCard_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first so the layout below runs only on the first Loaded event.
            Loaded -= ChemistCard_Loaded;
            UpdateUI(true, false);
            // Data is pushed only for locally created cards; the flag is then cleared so later
            // updates count as local.
            UpdateData(_element, !IsCloudAsync, false);
            IsCloudAsync = false;
            // After the first layout, _inputRect is cleared so later AdjustSize calls derive size
            // from Location and the real size instead.
            _inputRect = Rect.Empty;
            if (Owner != null && Owner.SelectAtom == this)
            {
                Owner.RefleshSeletion(true);
            }
        }

        /// <summary>
        /// 初始化化学公式控件
        /// </summary>
        /// <param name="rect">区域</param>
        public static ChemistCard GetChemistCardByRWordJson(string json, Rect rect)
        {
            // Empty JSON or a failed deserialize yields null rather than a card.
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            RWord rWord = JsonConvert.DeserializeObject<RWord>(json, new JsonRWordConverter());
            if (rWord == null)
            {
                return null;
            }
            var chemistCard = new ChemistCard(rWord);
            chemistCard.Location = rect.Location;
            chemistCard.RealWidth = rect.Width;
            chemistCard.RealHeight = rect.Height;
            chemistCard._inputRect = rect;
            if (chemistCard.viewbox != null)
            {
                // Example: a 200 by 100 rect with margins of 10 on every side gives a 180 by 80
                // viewbox.
                chemistCard.viewbox.Width = rect.Width - chemistCard.viewbox.Margin.Left - chemistCard.viewbox.Margin.Right;
                chemistCard.viewbox.Height = rect.Height - chemistCard.viewbox.Margin.Top - chemistCard.viewbox.Margin.Bottom;
            }
            return chemistCard;
        }

        public static void ShowWin(WhiteBoardCanvas owner)
        {
            // Opens the editor with no existing info, so it creates a new formula, and registers
            // OnChemistInserted to receive the result.
            ChemistWindow.ShowWin(Window.GetWindow(owner), false, null, owner);
            owner.CurActiveTarget = ChemistWindow.Instance;
            ChemistWindow.Instance.InsertAction = OnChemistInserted;
        }

        private static void OnChemistInserted(string id, RWord rword, bool isModified, Window ownerWindow)
        {
            // An unmodified result returns early and leaves InsertAction registered.
            if (!isModified)
            {
                return;
            }
            // Canvases are matched by type name, and only the first match is used.
            var whiteboardCanvases = ownerWindow.GetChildObjects<Canvas>().Where(x => x.GetType().FullName.Contains("WhiteBoardCanvas"));
            if (whiteboardCanvases.Any())
            {
                WhiteBoardCanvas whiteBoardCanvas = whiteboardCanvases.First() as WhiteBoardCanvas;
                whiteBoardCanvas.CleanSelect();
                var atoms = whiteBoardCanvas.CurPage.Atoms.Where(a => a.Id == id);
                if (atoms.Any())
                {
                    ChemistCard chemistCard = atoms.First() as ChemistCard;
                    if (chemistCard != null)
                    {
                        // The undo object is created before the card changes and its after-state
                        // is set by Clone at the end, so one undo step spans the whole update.
                        UndoRedoObject uro = whiteBoardCanvas.CreateUndoObject(chemistCard, ActionType.update);
                        whiteBoardCanvas.PushNewUro2UndoList(uro);
                        chemistCard.IsCloudAsync = false;
                        chemistCard._inputRect = Rect.Empty;

                        chemistCard.UpdateDocument(rword);
                        chemistCard.UpdateUI(false, false);
                        chemistCard.Select();
                        chemistCard.UpdateData(chemistCard._element, true, false);
                        uro.OUndoRedoData.OAfterObject = chemistCard.Clone();
                    }
                    // On the update path InsertAction stays registered, unlike the add path below.
                    return;
                }
                else
                {
                    // A new card takes the editor's id so a later edit finds it by Id on the
                    // current page.
                    rword.Id = id;
                    var card = new ChemistCard(rword);
                    card.IsCloudAsync = false;
                    card.Owner = whiteBoardCanvas;
                    card._inputRect = Rect.Empty;
                    whiteBoardCanvas.AddChemist(card);
                    card.Select();
                }
            }
            else
            {
                LogUtil.Log.Info("OnChemistInserted WhiteBoardCanvas Is Zero");
            }
            ChemistWindow.Instance.InsertAction = null;
        }

        public void ExcuteUndoRedo(IAtom undoAtom)
        {
            ChemistCard undoCard = undoAtom as ChemistCard;
            if (undoCard != null)
            {
                // The document is restored from the other card's stored info, then bounds are
                // restored through MoveTo with index 9 and the result is synced.
                UpdateDocument(undoCard._info as RWord);
                UpdateUI(false, false);
                MoveTo(undoCard.Bound, 9);
                UpdateData(_element, true, false);
            }
        }

        /// <summary>
        /// 编辑化学公式
        /// </summary>
        public void Edit()
        {
            // Opens the editor in edit mode, pre-filled with the current document's save info.
            ChemistWindow.ShowWin(Window.GetWindow(Owner), true, ChemistUtil.GetSaveInfo(_document), null);
            Owner.CurActiveTarget = ChemistWindow.Instance;
            ChemistWindow.Instance.InsertAction = OnChemistInserted;
        }

        /// <summary>
        /// 更新化学公式控件
        /// </summary>
        public void UpdateDocument(RWord rword)
        {
            // The first call creates the document and the Document setter places it in the grid;
            // later calls refresh the same document in place.
            if (Document == null)
            {
                Document = new BoxDocument(rword, null);
            }
            else
            {
                Document.RefreshWord(rword);
            }
            _element = _document as FrameworkElement;
        }

        /// <summary>
        /// 更新文本控件
        /// </summary>
        public void UpdateUI(bool isInit = false, bool needReset = true)
        {
            // Centring runs only at first layout, for a card that is not cloud-synced and has no
            // explicit rect.
            if (isInit && !IsCloudAsync && _inputRect == Rect.Empty)
            {
                SetCenter();
            }
            // The brushes chosen depend only on Owner.IsDeepColorMode.
            ChangeColor(Owner.BgColor, needReset);

            AdjustSize();
            this.InvalidateVisual();
        }

        /// <summary>
        /// 调整
        /// </summary>
        private void AdjustSize()
        {
            if (_inputRect != Rect.Empty)
            {
                viewbox.Width = _inputRect.Width - viewbox.Margin.Left - viewbox.Margin.Right;
                viewbox.Height = _inputRect.Height - viewbox.Margin.Top - viewbox.Margin.Bottom;
            }
            else
            {
                // The card's rectangle is mapped into untransformed page space before its height
                // is compared with the document's natural height.
                var inputRect = new Rect(Location, new Size(RealWidth, RealHeight));
                inputRect = PagePara.Transform.Inverse.TransformBounds(inputRect);
                var controlRect = new Rect(Location,
                    new Size(Document.Size.Width + viewbox.Margin.Left + viewbox.Margin.Right, Document.Size.Height + viewbox.Margin.Top + viewbox.Margin.Bottom));
                // Scales the natural size to the input height while keeping its aspect ratio, e.g.
                // a 100 by 50 document with zero margins and an input height of 100 gives r = 2
                // and a 200 by 100 control.
                double r = inputRect.Height / controlRect.Height;
                controlRect = new Rect(controlRect.Location, new Size(controlRect.Width * r, inputRect.Height));
                controlRect = PagePara.Transform.TransformBounds(controlRect);
                viewbox.Width = controlRect.Width;
                viewbox.Height = controlRect.Height;
            }
        }

        /// <summary>
        /// 插入
        /// </summary>
        private void SetCenter()
        {
            // Example: with a real size of 1000 by 500 and an owner 800 wide, width becomes 688
            // and height 344, keeping the 0.5 ratio.
            double r = RealHeight / RealWidth;
            double width = RealWidth, height = RealHeight;
            if (RealWidth > Owner.ActualWidth)
            {
                width = Owner.ActualWidth - 112;
                height = r * width;
            }
            // The random point is in screen space and is converted to page coordinates through
            // MatrixInvert before becoming Location.
            var point = Owner.GetRandomLocation(width, height, 0.05f);
            point = PagePara.MatrixInvert.Transform(point);
            Location = point;
            var inputRect = new Rect(Location, new Size(width, height));
            inputRect = PagePara.Transform.Inverse.TransformBounds(inputRect);
            viewbox.Width = inputRect.Width;
            viewbox.Height = inputRect.Height;
        }

        /// <summary>
        /// 选中
        /// </summary>
        private void Select()
        {
            Owner.SelectAtom = this;
            Owner.RefleshSeletion(true);
        }

        private void ChangeColor(Color color, bool needReset = true)
        {
            if (Owner.IsDeepColorMode)
            {
                // In deep colour mode black and white are passed in the opposite order to light
                // mode.
                _document.ChangeColor(Brushes.Black, Brushes.White, needReset);
            }
            else
            {
                _document.ChangeColor(Brushes.White, Brushes.Black, needReset);
            }
        }

        protected override string GetId()
        {
            return _document.Id;
        }

        protected override object GetInfo()
        {
            return _document == null ? null : ChemistUtil.GetSaveInfo(_document);
        }

        /// <summary>
        /// Order of precedence: the viewbox width plus margins once set (WPF leaves it NaN until
        /// then), then ActualWidth, then an explicit Width, then the stored value.
        /// </summary>
        protected override double GetRealWidth()
        {
            if (viewbox != null && !double.IsNaN(viewbox.Width))
            {
                return viewbox.Width + viewbox.Margin.Left + viewbox.Margin.Right;
            }
            if (this.ActualWidth != 0)
            {
                return this.ActualWidth;
            }
            if (this.Width != 0 && !double.IsNaN(this.Width))
            {
                return this.Width;
            }
            return _realWidth;
        }

        protected override double GetRealHeight()
        {
            if (viewbox != null && !double.IsNaN(viewbox.Height))
            {
                return viewbox.Height + viewbox.Margin.Top + viewbox.Margin.Bottom;
            }
            if (this.ActualHeight != 0)
            {
                return this.ActualHeight;
            }
            if (this.Height != 0 && !double.IsNaN(this.Height))
            {
                return this.Height;
            }
            return _realHeight;
        }

        /// <summary>
        /// Two cards compare equal when their Info serializes to identical JSON.
        /// </summary>
        protected override bool Compare(ClassToolBase classTool)
        {
            var jsono = JsonConvert.SerializeObject(classTool.Info);
            var jsona = JsonConvert.SerializeObject(Info);
            return jsono == jsona;
        }

        public override void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {
            // Syncs only local changes to a BoxDocument, and never when the owner is in PPT or
            // document mode.
            if (info != null && isLocal && info is BoxDocument && !Owner.IsPPT && !Owner.IsDocument)
            {
                CloudAsync(info as BoxDocument, true, false, false);
            }
        }


        public override Rect Bound
        {
            get
            {
                return new Rect(Location, new Size(RealWidth, RealHeight));
            }
        }

        public override IBaseAtom Clone()
        {
            // Uses the constructor without InitializeComponent, so the copy carries data only: the
            // same Id, geometry and save info.
            var newCard = new ChemistCard(true)
            {
                Id = Id,
                Location = Location,
                PagePara = PagePara,
                RealWidth = RealWidth,
                RealHeight = RealHeight,
                Info = ChemistUtil.GetSaveInfo(_document),
                Width = RealWidth,
                Height = RealHeight
            };
            return newCard;
        }

        public override void MoveTo(Rect newRect, int index = 0)
        {
            // The card is left unchanged until it is loaded and whenever the rectangle is empty.
            if (!IsLoaded || newRect == Rect.Empty)
            {
                return;
            }
            Point newLocation = newRect.Location;
            // An infinite coordinate keeps the current location, so the vector below becomes zero.
            if (double.IsInfinity(newRect.Location.X) || double.IsInfinity(newRect.Location.Y))
            {
                newLocation = Location;
            }
            Vector vector = newLocation - Location;
            // The scale ratio is taken against the current bounds before Location changes, e.g.
            // 200 wide to 300 wide gives 1.5.
            var difR = newRect.Size.Width / Bound.Width;
            var transformOrigin = newRect.Center();
            var oldLocation = Location;
            Location = newLocation;
            bool isWidthChanged = Math.Abs(newRect.Size.Width - Bound.Size.Width) > 0.1;
            bool isHeigthChanged = Math.Abs(newRect.Size.Height - Bound.Size.Height) > 0.1;
            // The viewbox is resized only for changes over 0.1 and non-zero target sizes;
            // otherwise the translation runs with a scale of 1.
            if ((isWidthChanged || isHeigthChanged) && newRect.Height != 0 && newRect.Width != 0)
            {
                viewbox.Height = newRect.Height - viewbox.Margin.Top - viewbox.Margin.Bottom;
                viewbox.Width = newRect.Width - viewbox.Margin.Left - viewbox.Margin.Right;
            }
            else
            {
                difR = 1d;
            }
            Translate(vector, difR, oldLocation, transformOrigin, index, 0d);
        }

        public override MenuType MenuType =>MenuType.ShapomProperty | MenuType.ShapomEdit | MenuType.ChemistEdit | CloneMenuType;

        public override bool ChangeColor(Color color)
        {
            // A snapshot of the word taken before recolouring lets the method report whether
            // recolouring changed anything.
            var oldRWord = Document.Word.Clone();
            ChangeColor(color, true);
            return !RWordUtil.IsEqual(oldRWord, Document.Word);
        }

        public DotOperaType? DotType => DotOperaType.Chemist;

        public IAtom Clone(IAtom srcAtom, Point location)
        {
            // The copy gets a new GUID shared by its word and the card, so it never matches the
            // source's Id.
            string id = Guid.NewGuid().ToString();
            RWord rword = _document.Word.CloneWithoutId();
            rword.Id = id;
            return new ChemistCard(rword)
            {
                Id = id,
                Location = location,
                SecondType = ShapeType.chemist,
                PagePara = PagePara,
                RealWidth = RealWidth,
                RealHeight = RealHeight,
                Owner = Owner,
                _inputRect = new Rect(location, new Size(RealWidth, RealHeight)),
            };
        }
    }
}
