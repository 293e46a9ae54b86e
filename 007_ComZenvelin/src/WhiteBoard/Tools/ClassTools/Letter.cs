/*
 * Hosts a LetterControl inside a viewbox as a whiteboard class tool, with the viewbox size bound
 * two-way to ViewboxWidth and ViewboxHeight so that size changes on either side reach the other.
 * Text changes from the control go to CloudAsync at once in Handwriting mode, and otherwise one
 * second after the last change through a DispatcherTimer. Letter_Loaded sizes and places the tool
 * once. It uses the saved rect if one was given, and otherwise a 520-wide control centred on the
 * insert point. MoveTo, the control's size-change handler and the edit-mode hook keep the control
 * width, the viewbox and the selection frame in step. Only the constructor that takes a point
 * builds _classtool and the visual tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Utils;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Letter.Controls;
using RG.WPF.Letter.Model;
using static RG.WPF.Toolkit.Controls.LetterTextBox;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
	/// <summary>
	/// Letter.xaml 的交互逻辑
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public partial class Letter : ClassToolBase, IAtom
	{
		/// <summary>
		/// Overrides the default viewbox size for Letter only, so other ClassToolBase types keep
		/// their own defaults.
		/// </summary>
		static Letter()
		{
			ClassToolBase.ViewboxWidthProperty.OverrideMetadata(typeof(Letter), new PropertyMetadata(520.0));
			ClassToolBase.ViewboxHeightProperty.OverrideMetadata(typeof(Letter), new PropertyMetadata(268.0));
		}

		public override bool Resizable { get; set; } = true;

		/// <summary>
		/// Converts the control's widest item plus 8 into outer units by the ratio of this tool's
		/// height to the control's height. For example, a widest item of 100 in a 268-high control
		/// shown 134 high gives (100 + 8) * 0.5 = 54.
		/// </summary>
		public double TextboxMinWidth
		{
			get
			{
				double letterScaleY = ActualHeight / _classtool.ActualHeight;
				double minWidth = _classtool.GetActualMaxWidthItem() + (2 * 4);
				return minWidth * letterScaleY;
			}
		}

        /// <summary>
        /// Sets only the shape type, data context, owner and page parameter; letter and isJson are
        /// not used here, and no LetterControl is created.
        /// </summary>
        public Letter(string letter, WhiteBoardCanvas owner, PageParameter parameter, bool isJson = false)
		{
			SecondType = ShapeType.sixiansange;
			this.DataContext = this;
			this.Owner = owner;
			this.PagePara = parameter;
		}
		private bool _isInitOk;
        private string _letter;
        LetterControl _classtool;
		/// <summary>
		/// Debounce timer for text changes outside Handwriting mode; Dispose stops and nulls it,
		/// and the text-change handler recreates it when needed.
		/// </summary>
		DispatcherTimer _timer;
		/// <summary>
		/// The control's first size change only clears this flag, so the initial layout never
		/// writes back into the viewbox size.
		/// </summary>
		private bool _isFirstTimeChange = true;
		/// <summary>
		/// Replaced by the constructor's rect argument; Letter_Loaded treats default(Rect) as "no
		/// saved placement" and lays the tool out as a fresh insert.
		/// </summary>
		private Rect _showRect = Rect.Empty;
		public RG.WPF.Letter.Model.SaveLetterInfo LetterData { get; set; }

        public Letter(string letter, WhiteBoardCanvas owner, PageParameter parameter, Point point, bool isJson = false, Rect rect = default(Rect)) : this(letter, owner, parameter, isJson)
        {
			this.InitializeComponent();
			_showRect = rect;
			if (parameter != null)
			{
				// Maps the screen point to page coordinates through the inverse page matrix;
				// without a parameter, Location keeps its default.
				this.Location = parameter.MatrixInvert.Transform(point);
			}
			

			Dirty = true;
			this.Update();
            this.StylusDown += Letter_StylusDown;
			this.PreviewMouseDoubleClick += Letter_PreviewMouseDoubleClick;
			this.Loaded += Letter_Loaded;
			_classtool = new LetterControl(letter, isJson);
			_classtool.Mode = LetterMode.Stop;
			_classtool.SizeChanged += Classtool_ItemsChanged;
			_classtool.LetterTextChangedEvent += Classtool_LetterTextChangedEvent;
            ClassToolControl = _classtool;
			viewbox.Child = _classtool;
			// Two-way, so a width the viewbox receives from layout or MoveTo is written back to
			// ViewboxWidth, and the reverse.
			viewbox.SetBinding(FrameworkElement.WidthProperty, new Binding
			{
				Source = this,
				Path = new PropertyPath("ViewboxWidth"),
				Mode = BindingMode.TwoWay
			});
			viewbox.SetBinding(FrameworkElement.HeightProperty, new Binding
			{
				Source = this,
				Path = new PropertyPath("ViewboxHeight"),
				Mode = BindingMode.TwoWay
			});
			_timer = new DispatcherTimer();
			_timer.Interval = TimeSpan.FromSeconds(1);
			_timer.Tick += Timer_Tick;
		}


		/// <summary>
		/// Compares by serialized JSON text, so distinct objects with the same content are equal; a
		/// null on either side gives false, even when both are null.
		/// </summary>
		public static bool Equal(SaveLetterInfo data1, SaveLetterInfo data2)
		{
			if (data1 == null || data2 == null)
			{
				return false;
			}

			var letter1 = JsonConvert.SerializeObject(data1);
			var letter2 = JsonConvert.SerializeObject(data2);
			return letter1 == letter2;
		}

		/// <summary>
		/// Null data is ignored; isJson has no effect.
		/// </summary>
		public void SetText(SaveLetterInfo data, bool isJson = false)
		{
			if (data == null)
			{
				return;
			}

			this._classtool.SetText(data);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			Init(this._letter);
		}

		public SaveLetterInfo GetLetterJsonData()
		{
			return _classtool.GetLetterJsonData(null);
		}

		private void Init(string letter)
		{
		}

		/// <summary>
		/// Mirrors the control's new size into the viewbox using the current outer-to-inner ratio.
		/// It acts only when the control height minus 268 is a multiple of 260 or 284: 268, 528 and
		/// 552 pass, 300 does not. A width change takes priority, and a height change is handled
		/// only when the width did not change.
		/// </summary>
		private void Classtool_ItemsChanged(object sender, SizeChangedEventArgs e)
		{
			double widthDelta = Math.Abs((e.PreviousSize.Width - e.NewSize.Width));
			bool isValid = (_classtool.ActualHeight - 268) % 260 == 0 || (_classtool.ActualHeight - 268) % 284 == 0;
			if (isValid && !_isFirstTimeChange)
			{
				if (e.WidthChanged)
				{
					// For example, a tool 134 high over a control 268 high gives 0.5, so a new
					// control width of 600 becomes ViewboxWidth 300; the 0.001 tolerance skips
					// writes that would not change the value.
					double scaleY = this.ActualHeight / _classtool.ActualHeight;
					double tb = e.NewSize.Width * scaleY;
					if (!(double.IsNaN(scaleY) || double.IsInfinity(scaleY)) && (Math.Abs(this.ViewboxWidth - tb) > 0.001 || double.IsNaN(this.ViewboxWidth) || double.IsInfinity(this.ViewboxWidth)))
					{
						this.ViewboxWidth = e.NewSize.Width * scaleY;
						if (IsSelected)
						{
							this.Owner.RefleshSeletion(false);
						}
					}
				}
				else if (e.HeightChanged)
				{
					double scaleX = this.ActualWidth / _classtool.ActualWidth;
					if (!(double.IsNaN(scaleX) || double.IsInfinity(scaleX)))
					{
						this.ViewboxHeight = e.NewSize.Height * scaleX;
						if (IsSelected)
						{
							this.Owner.RefleshSeletion(false);
						}
					}
				}

			}
			this._isFirstTimeChange = false;
		}

        /// <summary>
        /// Marks double clicks handled in the preview phase so they stop here.
        /// </summary>
        private void Letter_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// In Penwriting mode, stylus-down is marked handled so later handlers along the route skip
		/// it.
		/// </summary>
		private void Letter_StylusDown(object sender, StylusDownEventArgs e)
		{
			if (this.ClassToolEditMode == ClassToolEditMode.Penwriting)
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Runs once per burst of changes, because it stops the timer after syncing.
		/// </summary>
		private void Timer_Tick(object sender, EventArgs e)
		{
			CloudAsync(_classtool, true, false, true);
			this._timer.Stop();
		}

        /// <summary>
        /// Ignored until loaded. Handwriting syncs on each change, while other modes restart the
        /// timer, so typing syncs only one second after the last change.
        /// </summary>
        private void Classtool_LetterTextChangedEvent()
        {
            if (this.IsLoaded)
            {
                if (ClassToolEditMode == ClassToolEditMode.Handwriting)
                {
                    CloudAsync(_classtool, true, false, true);
                }
                else
                {
                    if (_timer == null)
                    {
                        _timer = new DispatcherTimer();
                        _timer.Interval = TimeSpan.FromSeconds(1);
                        _timer.Tick += Timer_Tick;
                    }
                    this._timer.Stop();
                    this._timer.Start();
                }
            }
        }

        /// <summary>
        /// _isInitOk makes the layout run only on the first load, while the selection refresh and
        /// the clearing of IsCloudAsync run on every load. A cloud-sourced saved rect is used as
        /// is, and a local one is mapped through the inverse page matrix and transform.
        /// </summary>
        private void Letter_Loaded(object sender, RoutedEventArgs e)
		{
			if (!this._isInitOk)
			{
				this._isInitOk = true;
				Rect rect = new Rect(Location, new Size(this.ActualWidth, ActualHeight));
				if (_showRect != default(Rect))
				{
					rect = _showRect;
					Location = IsCloudAsync ? _showRect.Location : PagePara.MatrixInvert.Transform(_showRect.Location);
				}
				else
				{
					// With no saved rect, the control starts 520 wide with a minimum width 8 less,
					// 512.
					_classtool.Width = 520;
					_classtool.SetMinWidth(_classtool.Width - 8);
				}

				rect = IsCloudAsync ? _showRect : PagePara.Transform.Inverse.TransformBounds(rect);
				if (IsCloudAsync)
				{
					double scaleY = ActualHeight / _classtool.ActualHeight;
					// Grows the control by the gap between the target width and the current
					// viewbox width, then scales by the height ratio. For example, 520 + 600 - 520
					// = 600, and with a ratio of 0.5 ViewboxWidth becomes 300.
					double width = _classtool.ActualWidth + rect.Width - ViewboxWidth;
					_classtool.Width = width;
					ViewboxWidth = width * scaleY;
				}
				else
				{
					ViewboxWidth = rect.Width;
				}
				ViewboxHeight = rect.Height;


				if (_showRect == default(Rect))
				{
					// For a fresh insert, the location moves by half the difference between the
					// target rect and the viewbox size on each axis.
					var des = new Vector((rect.Width - viewbox.Width) / 2, (rect.Height - viewbox.Height) / 2);
					Location = Location + des;
				}
				this.InvalidateVisual();
				CloudAsync(_classtool, true, false, false);
			}
			Owner.RefleshSeletion(true);
			IsCloudAsync = false;
		}

		protected override string GetId()
		{
			return _classtool.Id;
		}

		protected override object GetInfo()
		{
			return _classtool?.GetLetterJsonData(null);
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
		/// dimensions are within 0.1; any other tool type gives false.
		/// </summary>
		protected override bool Compare(ClassToolBase classTool)
		{
			if ((classTool.Location - this.Location).Length >= 1)
			{
				return false;
			}

			Letter letter = classTool as Letter;
			if(letter == null)
			{
				return false;
			}
			return Math.Abs(letter.ViewboxWidth - this.ViewboxWidth) < 0.1 && Math.Abs(letter.ViewboxHeight - this.ViewboxHeight) < 0.1;
		}

		/// <summary>
		/// Applies only when info differs from the cached _info. Remote updates (isLocal false) set
		/// the text without calling CloudAsync.
		/// </summary>
		public override void UpdateData(object info,bool isLocal=true, bool isRedoUndo=false)
		{
			if (info != null && !info.Equals(_info))
			{
				this._classtool.SetText(info as SaveLetterInfo);
				if (isLocal)
				{
					CloudAsync(_classtool, true, false, false);
				}
			}
		}

		/// <summary>
		/// On deselect, leaves edit mode, clears the owner's pen and keyboard flags, and returns
		/// focus from the text to the canvas.
		/// </summary>
		protected override void OnIsSelectedChanged(bool isSelected)
		{
			base.OnIsSelectedChanged(isSelected);
			if (!isSelected)
			{
				this.ClassToolEditMode = Enums.ClassToolEditMode.Default;
				Owner.IsPenWriting = false;
				Owner.IsKeyboardInput = false;
				this._classtool.ReleaseTextFocuse();
				this.Owner.Focus();
			}
		}

		public override Rect Bound
		{
			get
			{
				return new Rect(Location.X, Location.Y, this.ViewboxWidth, this.ViewboxHeight);
			}
		}
		/// <summary>
		/// The clone gets its own LetterControl from the point constructor, then copies state. The
		/// current text snapshot is stored as LetterData on both tools and applied to the clone.
		/// </summary>
		public override IBaseAtom Clone()
		{
			var letter = new Letter("", Owner, PagePara, this.Location);
			letter.AtomAttr = this.AtomAttr.Clone();
			letter.ViewboxHeight = this.ViewboxHeight;
			letter.ViewboxWidth = this.ViewboxWidth;
			letter.ClassToolControl = this.ClassToolControl;
			letter.Rotate = this.Rotate;
			letter.Location = this.Location;
			letter.PagePara = this.PagePara;
			letter.EditType = this.EditType;
			letter.Info = _classtool?.GetLetterJsonData(null);
			letter.Shape = this.Shape;
			if (_classtool != null)
			{
				letter.LetterData = _classtool.GetLetterJsonData(null);
				this.LetterData = letter.LetterData;
				letter.SetText(letter.LetterData);
			}
			return letter;
		}

		/// <summary>
		/// No effect for an empty rect or in Preview mode. An active pen or keyboard entry is
		/// stopped first, and scale is taken against the old ViewboxWidth before any resize.
		/// </summary>
		public override void MoveTo(Rect newRect, int index = 0)
		{
			if (newRect == Rect.Empty || _classtool.Mode == LetterMode.Preview)
			{
				return;
			}
			if (this.Owner.IsPenWriting || this.Owner.IsKeyboardInput)
			{
				this.Owner.IsPenWriting = false;
				this.Owner.IsKeyboardInput = false;
				this._classtool.Mode = LetterMode.Stop;
			}
			var delta = (newRect.Location - Location);
			var point = Location;

			var scale = newRect.Size.Width / ViewboxWidth;
			Location = newRect.Location;
			bool widthChanged = (Math.Abs(newRect.Size.Width - Bound.Size.Width) > 0.1);
			bool heightChanged = (Math.Abs(newRect.Size.Height - Bound.Size.Height) > 0.1);
			// Index 999, a zero dimension, or a size within 0.1 of the current bounds falls
			// through to a plain move with scale 1 and index 5.
			if ((heightChanged || widthChanged) && index != 999 && newRect.Height != 0 && newRect.Width != 0)
			{
				if(index == 6)
				{
					double scaleY = this.ActualHeight / _classtool.ActualHeight;
					if (double.IsNaN(scaleY) || double.IsInfinity(scaleY))
					{
						return;
					}
					// Index 6 resizes by width only. For example, a new width of 300 at a ratio of
					// 0.5 sets the control to 600 wide with a minimum of 592, and the height then
					// follows through the size-change handler.
					this._classtool.Width = (newRect.Width / scaleY);
					this._classtool.SetMinWidth(this._classtool.Width - 8);
					ViewboxWidth = newRect.Width; 
				}
				else
				{
					ViewboxHeight = newRect.Height;
					ViewboxWidth = newRect.Width;
				}
			}
			else
			{
				scale = 1;
				index = 5;
			}
			this.Translate(delta, scale, point, Location, index, 0);
		}

		public override MenuType MenuType
		{
			get
			{
				return MenuType.CanKeyInput | ClassToolBase.BasicMenuType;
			}
		}




		/// <summary>
		/// Returns early when _classtool is null, as on an instance built by the short constructor.
		/// KeyboardInput and Handwriting both map to Letter mode. Penwriting maps to HandWriting
		/// and focuses this tool, and Default stops the control and clears keyboard focus.
		/// </summary>
		protected override void ClassToolEditMode_ChangeBefore(ClassToolEditMode field, ClassToolEditMode value)
		{
			if (_classtool == null)
			{
				return;
			}

			switch (value)
			{
				case ClassToolEditMode.Default:
					_classtool.Mode = LetterMode.Stop;
					_classtool.ReleaseTextFocuse();
					Keyboard.Focus(null);
					break;
				case ClassToolEditMode.KeyboardInput:
					_classtool.Mode = LetterMode.Letter;
					break;
				case ClassToolEditMode.Handwriting:
					_classtool.Mode = LetterMode.Letter;
					break;
				case ClassToolEditMode.Penwriting:
					_classtool.Mode = LetterMode.HandWriting;
					this.Focus();
					break;
				default:
					break;
			}
		}
		
		public override void Dispose()
		{
			_classtool?.Dispose();
			_timer?.Stop();
			_timer = null;
		}
    }
}
