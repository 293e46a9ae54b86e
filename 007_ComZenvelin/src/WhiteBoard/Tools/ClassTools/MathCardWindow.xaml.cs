/*
 * Wraps a MathCardControl in a viewbox as a whiteboard class tool that carries a formula's code,
 * file id and name. Init builds the control, binds the viewbox two-way to ViewboxWidth and
 * ViewboxHeight, and hooks the control's size, load and expand events. When the control loads, the
 * card is placed from a saved rect or from its current bounds and pushed through CloudAsync.
 * Afterwards, the viewbox width follows the control's width scaled by the height ratio, and MoveTo
 * either resizes or only translates. The expand button opens the shared MathInsertWindow on the
 * same formula, and GetInfo caches a MathInfo snapshot in _info on first use.
 */
using Com.Zenvelin.Plugin;
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Utils;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Math.Controls;
using RG.WPF.Math.Controls.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// MathCardWindow.xaml 的交互逻辑
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class MathCardWindow : ClassToolBase
    {
        /// <summary>
        /// Overrides the default viewbox size for MathCardWindow only, leaving other class tools
        /// unchanged.
        /// </summary>
        static MathCardWindow()
        {
            ClassToolBase.ViewboxWidthProperty.OverrideMetadata(typeof(MathCardWindow), new PropertyMetadata(444.0));
            ClassToolBase.ViewboxHeightProperty.OverrideMetadata(typeof(MathCardWindow), new PropertyMetadata(364.0));
        }

        /// <summary>
        /// Clears the canvas selection and reuses the single MathInsertWindow instance, setting its
        /// owner to this card's window only if it has none yet. It then loads this card's FileID,
        /// Code, Name1 and Id with the fixed "1055" argument and shows the window modelessly.
        /// </summary>
        public void OnExpandButtonClick(object sender,RoutedEventArgs e)
        {
            Owner.CleanSelect();
            MathInsertWindow mathInsertWindow = MathInsertWindow.Instance;
            mathInsertWindow.ShowInTaskbar = false;
            if (mathInsertWindow.Owner == null)
            {
                Window window = Window.GetWindow(this);
                if (window != null)
                {
                    mathInsertWindow.Owner = window;
                }
            }
            mathInsertWindow.UpdatePage(FileID, Code, Name1, "1055", Id);
            mathInsertWindow.Show();
        }
        public delegate void MathCardExpandClickHandler(MathCardWindow mathCard);
        public MathCardExpandClickHandler ExpandButtonClick;
        private int _fileID;

        public int FileID
        {
            get { return _fileID; }
            set { _fileID = value; }
        }

        private string _code;

        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }

        private string _name;
        public string Name1
        {
            get { return _name; }
            set { _name = value; }
        }
        private Rect _showRect;
        public RG.WPF.Math.Controls.MathCardControl _mathCardControl;
        /// <summary>
        /// When needInitializeComponent is false, as in Clone, no MathCardControl is built.
        /// _mathCardControl then stays null: GetId gives null, Dispose does nothing and UpdateData
        /// would throw. The card starts Hidden and becomes visible only in Math_Loaded.
        /// </summary>
        public MathCardWindow(string code, int fileID, string name, WhiteBoardCanvas owner=null, bool isJson = false, Rect showRect = default(Rect), bool needInitializeComponent = true)
        {
            if (needInitializeComponent)
            {
                this.InitializeComponent();
            }
            this.Code = code;
            this.FileID = fileID;
            this.Name1 = name;
            this.SecondType = Com.Zenvelin.MateFiles.Shapes.ShapeType.mathCard;
            this._showRect = showRect;
            Dirty = true;
            
            if (needInitializeComponent)
            {
                Init(code, fileID, name, isJson);
            }
            this.Visibility = Visibility.Hidden;
            Owner = owner;

        }
        private bool _isInitOk;

        /// <summary>
        /// 设置插入公式的位置和内容
        /// </summary>
        /// <param name="code">code</param>
        /// <param name="fileID">内存中的fileId</param>
        /// <param name="name">公式名称</param>
        public MathCardWindow(string code, int fileID, string name, WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter, Point point, System.Collections.Generic.List<Com.Zenvelin.MateFiles.Pages.IAtom> unionAtom, bool isJson = false,Rect showRect = default(Rect)) : this(code, fileID, name, owner, isJson, showRect, true)
        {
            UnionAtoms = unionAtom;
            PagePara = parameter;
            if (parameter != null)
            {
                Location = parameter.MatrixInvert.Transform(point);
            }
        }


        /// <summary>
        /// Clears the selection only when another atom is selected, so clicking this card while it
        /// is selected leaves it selected.
        /// </summary>
        private void Math_SpeechClick(object sender, RoutedEventArgs e)
        {
            if (this.Owner.SelectAtom != this)
            {
                this.Owner.CleanSelect();
            }
        }

        /// <summary>
        /// Hooked to the control's Loaded event and run once by _isInitOk. The finally block makes
        /// the card visible even if placement throws.
        /// </summary>
        private void Math_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!this._isInitOk)
                {
                    this._isInitOk = true;
                    Rect showRect = new Rect(Location, new Size(ActualWidth, ActualHeight));
                    if (this._showRect != default(Rect))
                    {
                        showRect = this._showRect;
                        // A cloud-sourced saved rect is already in page coordinates, so only a
                        // local one goes through the inverse matrix and transform.
                        this.Location = IsCloudAsync ? this._showRect.Location : this.PagePara.MatrixInvert.Transform(this._showRect.Location);
                    }
                    showRect = IsCloudAsync ? _showRect : PagePara.Transform.Inverse.TransformBounds(showRect);
                    // Setting the viewbox directly also updates ViewboxWidth and ViewboxHeight
                    // through the two-way bindings made in Init.
                    this.viewbox.Width = showRect.Width;
                    this.viewbox.Height = showRect.Height;
                    this.InvalidateVisual();
                    Owner?.RefleshSeletion(true);
                    Owner?.SetPropretyChanged(this.Owner, "math");
                    CloudAsync(_mathCardControl, true, false, false);
                    IsCloudAsync = false;
                }

            }
            finally
            {
                this.Visibility = Visibility.Visible;
            }
        }
        // 控制公式左右键时的拉伸
        private void Math_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double scaleY = this.ActualHeight / (this._mathCardControl.ActualHeight);
            if (UtilTools.CheckDoubleValueIsLegal(scaleY)&& scaleY != 0)
            {
                //按照比例来
                this.viewbox.Width = e.NewSize.Width * scaleY;
            }

            // The selection frame is refreshed only for a loaded, selected card.
            if (this.IsLoaded && this.IsSelected)
            {
                this.Owner.RefleshSeletion(true);
            }

        }

        /// <summary>
        /// GetCode starts without being awaited, so the control is built from the constructor's
        /// code, and Code may be replaced later when the request returns.
        /// </summary>
        private void Init(string code, int fileID, string name, bool isJson=false)
        {
            GetCode();
            this._mathCardControl = new MathCardControl(code, fileID, name);
            ClassToolControl = this._mathCardControl;
            viewbox.Child = this._mathCardControl;
            this.viewbox.SetBinding(Viewbox.WidthProperty, new Binding("ViewboxWidth") { Source = this, Mode = BindingMode.TwoWay });
            this.viewbox.SetBinding(Viewbox.HeightProperty, new Binding("ViewboxHeight") { Source = this, Mode = BindingMode.TwoWay });
            this._mathCardControl.SizeChanged += Math_SizeChanged;
            this._mathCardControl.Loaded += Math_Loaded;
            this._mathCardControl.ExpandButtonClick += OnExpandButtonClick;
        }


        /// <summary>
        /// Awaits the web request, then assigns a non-null result to Code inside Task.Run.
        /// </summary>
        private async void GetCode() {
            string result = await global::RG.WPF.Math.Controls.Tool.NetPadWebInterfaces.Main.GetCode();
            // GetCode returns null when the request fails; the code is then left unset.
            await System.Threading.Tasks.Task.Run(delegate
            {
                if (result == null)
                {
                    return;
                }
                this.Code = result.ToString();
            });
        }

        protected override string GetId()
        {
            return this._mathCardControl?.Id;
        }


        /// <summary>
        /// Builds the snapshot on first call and keeps it in _info, so later moves, resizes or code
        /// changes do not show up in what this returns.
        /// </summary>
        protected override object GetInfo()
        {
            return _info ??
                (_info = new MathInfo() {
                    Id = this.Id,
                    Code = this.Code,
                    Name = this.Name1,
                    FileID = this.FileID,
                    LocationX = this.Location.X,
                    LocationY = this.Location.Y,
                    Width = this.RealWidth,
                    Height = this.RealHeight
                });
        }

        protected override double GetRealWidth()
        {
            return ViewboxWidth;
        }

        protected override void SetRealWidth(double value)
        {
            ViewboxWidth = value;
        }

        protected override double GetRealHeight()
        {
            return ViewboxHeight;
        }

        protected override void SetRealHeight(double value)
        {
            ViewboxHeight = value;
        }

        /// <summary>
        /// Counts as the same placement when the locations are under 1 unit apart and both viewbox
        /// dimensions are within 0.1; other tool types give false.
        /// </summary>
        protected override bool Compare(ClassToolBase classTool)
        {
            if ((classTool.Location - this.Location).Length >= 1)
            {
                return false;
            }

            MathCardWindow mathCardWindow = classTool as MathCardWindow;
            if (mathCardWindow == null)
            {
                return false;
            }
            return Math.Abs(mathCardWindow.ViewboxWidth - this.ViewboxWidth) < 0.1 && Math.Abs(mathCardWindow.ViewboxHeight - this.ViewboxHeight) < 0.1;
        }

        /// <summary>
        /// Runs when info differs from _info. The control is then reset from this card's own Code
        /// and FileID, so info's contents serve only as that check. Only local calls push the
        /// change through CloudAsync.
        /// </summary>
        public override void UpdateData(object info,bool isLocal=true, bool isRedoUndo = false)
        {
            
            if (info != null&& !info.Equals(_info))
            {
                SaveMathInfo oldInfo = new SaveMathInfo(Code,FileID);
                this._mathCardControl.SetInfo(oldInfo);
                if (isLocal)
                {
                    CloudAsync(_mathCardControl, true, false, false);
                }
            } 
        }

        protected override void OnIsSelectedChanged(bool isSelected)
        {
            base.OnIsSelectedChanged(isSelected);
        }

        public override Rect Bound
        {
            get
            {
                return new Rect(Location.X, Location.Y, this.ViewboxWidth, this.ViewboxHeight);
            }
        }

        /// <summary>
        /// Extends the bound by 2 units on every side.
        /// </summary>
        public override Thickness MarginBound
        {
            get
            {
                return new Thickness(-2.0);
            }
        }

        public override IBaseAtom Clone()
        {
            // Built with needInitializeComponent false, so the clone shares the source's
            // ClassToolControl reference and takes its Info from the source control.
            var mathCardWindow = new MathCardWindow(Code, FileID, Name1,_owner,false, default(Rect), false);
            mathCardWindow.AtomAttr = this.AtomAttr.Clone();
            mathCardWindow.ViewboxWidth = this.ViewboxWidth;
            mathCardWindow.ViewboxHeight = this.ViewboxHeight;
            mathCardWindow.Rotate = this.Rotate;
            mathCardWindow.Location = this.Location;
            mathCardWindow.PagePara = this.PagePara;
            mathCardWindow.EditType = this.EditType;
            mathCardWindow.Info = this._mathCardControl?.GetInfo();
            mathCardWindow.ClassToolControl = this.ClassToolControl;
            mathCardWindow.Shape = this.Shape;
            return mathCardWindow;
        }


        /// <summary>
        /// Ignored until loaded. A rect under 10 in either dimension is rejected for a single
        /// selection. In a multi-selection it keeps the current size and only moves.
        /// </summary>
        public override void MoveTo(Rect newRect, int index = 0)
        {
            if (!this.IsLoaded || newRect == Rect.Empty)
            {
                return;
            }
            if (newRect.Width < 10 || newRect.Height < 10)
            {
                if (!this.IsMultiSelected)
                {
                    return;
                }
            }
            if (newRect.Width < 10 || newRect.Height < 10)
            {
                // For example, a multi-selected card given 5 by 200 keeps its own size, so the
                // size checks below fail and it only translates.
                newRect.Width = Bound.Width;
                newRect.Height = Bound.Height;
            }
            // Any index other than 5 ends Hanzi editing on the owner.
            if (index != 5)
            {
                this.Owner.IsHanziEditing = false;
            }
            var delta = (newRect.Location - Location);
            var point = Location;

            // Scale is taken against the bound before resizing; a size within 0.1 of the current
            // one falls through to a plain move with scale 1 and index 5.
            var scale = newRect.Size.Width / this.Bound.Width;
            this.Location = newRect.Location;
            bool c = Math.Abs(newRect.Size.Width - Bound.Size.Width) > 0.1;
            bool c2 = Math.Abs(newRect.Size.Height - Bound.Size.Height) > 0.1;
            if ((c2 || c) && newRect.Height != 0 && newRect.Width != 0)
            {
                viewbox.Height = newRect.Height;
                viewbox.Width = newRect.Width;
            }
            else
            {
                index = 5;
                scale = 1;
            }
            this.Translate(delta, scale, point, Location, index, 0);
        }

        public override MenuType MenuType
        {
            get
            {
                return MenuType.CanOpen | ClassToolBase.BasicMenuType;
            }
        }

        /// <summary>
        /// Does nothing when no control was built.
        /// </summary>
        public override void Dispose()
        {
            this._mathCardControl?.Dispose();
        }
    }
}
