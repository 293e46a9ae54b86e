/*
 * Simulates a horizontal throw in WPF. The height picked in the H combo box fixes the fall time T
 * (5 m gives 1 s, up to 125 m giving 5 s, with g = 10), and the speed picked in the V combo box
 * fixes the range V0·T. From these the control draws the parabola, ten strobe positions and their
 * projections on the axes. Pressing play runs a short glide storyboard and then the main
 * FlatThrowAnimation, whose clock drives the slider, the visible strobe balls and the revealed
 * part of the curve through OnClockChanged; dragging the slider seeks that clock instead. The play
 * button's text is the playback state that every handler checks, while undo and redo lists record
 * height, speed and play actions, and ApplyInfo, CreateInfo and CreateElementScreenshot restore
 * and save the state as JSON.
 */
using InteractiveDataDisplay.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using RG.WPF.Physics.Controls.Model;
using RG.WPF.Toolkit.Controls;
using Newtonsoft.Json;
using System.ComponentModel;

namespace RG.WPF.Physics.Controls
{
    public partial class FlatThrowControl : UserControl,INotifyPropertyChanged
    {
        /// <summary>
        /// Raised after each entry that PushUndoList adds, so a host can refresh its undo controls.
        /// </summary>
        public RoutedEventHandler UnDoItemAppendEvent;
        /// <summary>
        /// Gravitational acceleration in m/s²; the formulas below write g/2 directly as 5, as in y
        /// = 5·t².
        /// </summary>
        private const double g = 10;
        /// <summary>
        /// Pixel size of each clickable strobe button; StrobeButton_Click also uses it to tell
        /// smaller BallPainter dots apart from full-size balls.
        /// </summary>
        private double ballDiameter = 24;
        /// <summary>
        /// Diameter of the projection dots drawn along the top and left edges.
        /// </summary>
        private double flashBallDiameter = 6;
        /// <summary>
        /// Grid step for the current height, set by ComboboxH_SelectionChanged; half of it pads
        /// AxisXRange, e.g. H = 20 gives tick 2 and a range of 30 + 1 = 31.
        /// </summary>
        private double tick;
        /// <summary>
        /// Reused by CreateInfo, which overwrites its fields on each call.
        /// </summary>
        private SavePhysicsFlatThrowInfo info;
        /// <summary>
        /// A 1 ms opacity animation whose Completed handler runs the deferred setup in InitStory.
        /// </summary>
        private Storyboard beginStory;
        /// <summary>
        /// Main flight animation taken from the FlatThrowAnimation resource; it stays null until
        /// SetAminationParas runs, so code that pauses, seeks or resumes it relies on PrepareData
        /// having run first.
        /// </summary>
        private Storyboard storyboard;
        /// <summary>
        /// Glide animation from the GlideStoryBoard resource, played before each flight.
        /// </summary>
        private Storyboard glideStory;
        /// <summary>
        /// Ten strobe balls at equal time steps t = i/9·T, index 0 at the launch point;
        /// flashButtons holds the button wrapping each ball, in the same order.
        /// </summary>
        private List<FlashBallControl> flashBalls;
        private List<StylusPlugInButton> flashButtons;
        /// <summary>
        /// Projection dots on the top edge (xBalls) and the left edge (yBalls); nine entries each,
        /// entry i − 1 belonging to strobe ball i, because ball 0 gets no projection.
        /// </summary>
        private List<BallPainter> xBalls;
        private List<BallPainter> yBalls;
        /// <summary>
        /// Dashed lines from each strobe ball to the left edge (horizontalLines) and to the top
        /// edge (vertailLines), indexed like xBalls and yBalls.
        /// </summary>
        private List<Line> horizontalLines;
        private List<Line> vertailLines;
        /// <summary>
        /// Undo and redo stacks, newest entry last, each capped at 20 entries.
        /// </summary>
        private List<FlatUndoRedo> undoList;
        private List<FlatUndoRedo> redoList;       
        /// <summary>
        /// True while strobe display is on; ShowBallsAndLines draws nothing while it is false.
        /// </summary>
        private bool isFlashed = true;
        /// <summary>
        /// True while the projection dots of that axis are enlarged and its dashed lines may be
        /// shown.
        /// </summary>
        private bool isAxisBallsBulgedX=false;
        private bool isAxisBallsBulgedY=false;
        /// <summary>
        /// False while the control itself changes the V selection (setup, height change,
        /// undo/redo), so ComboboxV_SelectionChanged records no undo entry for that change.
        /// </summary>
        private bool isInitiative = false;
        /// <summary>
        /// Whether the chart was last left in its detail view; FlashBall_MouseUp reapplies it on
        /// every ball click.
        /// </summary>
        private bool isDetail = false;
        /// <summary>
        /// Re-entrancy guard shared by OnClockChanged and Slider_ValueChanged: the clock moves the
        /// slider and the slider seeks the clock, so without it each would keep triggering the
        /// other.
        /// </summary>
        private bool isAnimationValueChange = false;
        /// <summary>
        /// True while the deferred setup applies a saved JSON state, so the selection changes it
        /// causes record no undo entries.
        /// </summary>
        private bool isRestoreInfo = false;
        /// <summary>
        /// Set when the signed-in user has no stored flag yet; the info popup then opens once,
        /// after the first finished flight with strobe display on.
        /// </summary>
        private bool isShowMore = false;
        /// <summary>
        /// While true, OnClockChanged no longer updates the slider, the balls or the curve.
        /// </summary>
        private bool isAnimationPause = false;
        /// <summary>
        /// Fades the info popup's opacity over 2 s and closes the popup when the fade completes.
        /// </summary>
        private Storyboard infoStoryboard = null;

        /// <summary>
        /// True during Undo and Redo, so the handlers they trigger push no new entries.
        /// </summary>
        public bool IsUndoRedo { get; set; }
        /// <summary>
        /// While true, PushUndoList and PushRedoList do nothing; the constructors set it after
        /// starting the deferred setup, and that setup resets it to false when it completes, so it
        /// only covers the restore.
        /// </summary>
        public bool IsCloned = false;
        /// <summary>
        /// Allowed heights in metres, each mapped to the three launch speeds offered for it;
        /// InitComboboxH lists the keys and InitComboboxV lists the speeds of the selected key,
        /// e.g. 20 gives 5, 10 and 15.
        /// </summary>
        private Dictionary<int, int[]> hAndVDictionary = new Dictionary<int, int[]> 
        {
            { 5,new int[3]{ 3, 5, 7 } },
            { 20,new int[3]{ 5,10, 15 } },
            { 45,new int[3]{ 7, 15, 20 } },
            { 80,new int[3]{ 10, 20, 30 } },
            { 125,new int[3]{ 15, 25, 35 } }
        };

        #region binding properties     
        /// <summary>
        /// Pixel position of the last clicked strobe ball, where the highlight lines set in
        /// FlashBall_MouseUp end.
        /// </summary>
        private double flashPositionX = 0;
        private double flashPositionY = 0;
        public double FlashPositionX
        {
            get
            {
                return this.flashPositionX;
            }
            set
            {
                this.flashPositionX = value;
                this.OnPropertyChanged("FlashPositionX");
            }
        }

        public double FlashPositionY
        {
            get
            {
                return this.flashPositionY;
            }
            set
            {
                this.flashPositionY = value;
                this.OnPropertyChanged("FlashPositionY");
            }
        }

        /// <summary>
        /// Length of the glide before launch; ComboboxV_SelectionChanged recomputes it and
        /// PlayStory copies it into glideStory.
        /// </summary>
        private Duration glideDuration = TimeSpan.FromSeconds(2);
        public Duration GlideDuration
        {
            get
            {
                return this.glideDuration;
            }
            set
            {
                this.glideDuration = value;
                this.OnPropertyChanged("GlideDuration");
            }
        }

        /// <summary>
        /// Flight time T as a Duration, set whenever the height changes.
        /// </summary>
        private Duration duration;
        public Duration Duration
        {
            get
            {
                return this.duration;
            }
            set
            {
                this.duration = value;
                this.OnPropertyChanged("Duration");
            }
        }

        /// <summary>
        /// Pixel end points of the ball animation, computed in SetAminationParas from the range and
        /// the height.
        /// </summary>
        private double yBallAnimationTo;
        public double YBallAnimationTo
        {
            get
            {
                return this.yBallAnimationTo;
            }
            set
            {
                this.yBallAnimationTo = value;
                this.OnPropertyChanged("YBallAnimationTo");
            }
        }

        private double xBallAnimationTo;
        public double XBallAnimationTo
        {
            get
            {
                return this.xBallAnimationTo;
            }
            set
            {
                this.xBallAnimationTo = value;
                this.OnPropertyChanged("XBallAnimationTo");
            }
        }

        /// <summary>
        /// Horizontal range V0·T in metres, e.g. 5 m/s over 2 s gives 10.
        /// </summary>
        private double terminalPoint;
        public double TerminalPoint
        {
            get
            {
                return this.terminalPoint;
            }
            set
            {
                this.terminalPoint = value;
                this.OnPropertyChanged("TerminalPoint");
            }
        }

        /// <summary>
        /// Vertical axis span in metres, set equal to H by a height change.
        /// </summary>
        private double axisYRange= 20;
        public double AxisYRange
        {
            get
            {
                return this.axisYRange;
            }
            set
            {
                this.axisYRange = value;
                this.OnPropertyChanged("AxisYRange");
            }
        }

        /// <summary>
        /// Launch height in metres, parsed from the H combo box.
        /// </summary>
        private double h;
        public double H
        {
            get
            {
                return this.h;
            }
            set
            {
                this.h = value;
                this.OnPropertyChanged("H");
            }
        }

        /// <summary>
        /// Horizontal axis span in metres, including half a tick of padding.
        /// </summary>
        private double axisXRange = 30;
        public double AxisXRange
        {
            get
            {
                return this.axisXRange;
            }
            set
            {
                this.axisXRange = value;
                this.OnPropertyChanged("AxisXRange");
            }
        }

        /// <summary>
        /// Launch speed in m/s, taken from the V combo box.
        /// </summary>
        private double v0;
        public double V0
        {
            get
            {
                return this.v0;
            }
            set
            {
                this.v0 = value;
                this.OnPropertyChanged("V0");
            }
        }

        /// <summary>
        /// Fall time in whole seconds for the selected height, T = √(2H/g).
        /// </summary>
        private int t = 2;
        public int T
        {
            get
            {
                return this.t;
            }
            set
            {
                this.t = value;
                this.OnPropertyChanged("T");
            }
        }
        #endregion

        /// <summary>
        /// Raised by the property setters above through OnPropertyChanged.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #region constructor
        /// <summary>
        /// Only this constructor makes the control its own DataContext; with nothing to restore,
        /// the deferred setup later selects the third speed.
        /// </summary>
        public FlatThrowControl()
        {
            this.InitializeComponent();
            this.DataContext = this;
            this.InitStory();
        }

        /// <summary>
        /// Restores from a JSON string once the deferred setup runs; cornerRadius rounds only the
        /// bottom corners, and the outer border keeps 16 at the top.
        /// </summary>
        public FlatThrowControl(string data, double cornerRadius = 16, bool isClone = false)
        {
            this.InitializeComponent();
            this._border.CornerRadius = new CornerRadius(16, 16, cornerRadius, cornerRadius);
            this._groundBorder.CornerRadius = new CornerRadius(0, 0, cornerRadius, cornerRadius);
            this.InitStory(data);
            this.ApplyTemplate();
            this.IsCloned = isClone;   
        }

        /// <summary>
        /// Restores from an already deserialized info object once the deferred setup runs.
        /// </summary>
        public FlatThrowControl(SavePhysicsFlatThrowInfo info,bool isClone = false)
        {
            this.InitializeComponent();
            this.InitStory("",info);
            this.IsCloned = isClone;
        }
        #endregion

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged == null)
            {
                return;
            }
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Moves leftPlotter left by plotLeft's width and sets its top margin to 48 minus plotTop's
        /// height, keeping its right and bottom margins, whenever the axis size changes.
        /// </summary>
        private void PlotAxisSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.leftPlotter.Margin = new Thickness(0 - this.plotLeft.ActualWidth, 48 - this.plotTop.ActualHeight, this.leftPlotter.Margin.Right, this.leftPlotter.Margin.Bottom);
        }

        #region initial
        /// <summary>
        /// Builds the popup fade and starts beginStory, whose Completed handler does the real
        /// setup; that handler runs only as the storyboard's clock advances, so Init and ApplyInfo
        /// run after the constructor has returned, not inside it.
        /// </summary>
        private void InitStory(string data="",SavePhysicsFlatThrowInfo info = null)
        {
            this.infoStoryboard = new Storyboard();
            DoubleAnimation opacityAn = new DoubleAnimation();       
            opacityAn.Duration = TimeSpan.FromSeconds(2);
            Storyboard.SetTarget(opacityAn, this.popup_info);
            Storyboard.SetTargetProperty(opacityAn, new PropertyPath(UIElement.OpacityProperty));
            this.infoStoryboard.Children.Add(opacityAn);
            this.infoStoryboard.Completed += (s, e) => { this.popup_info.IsOpen = false; };

            this.beginStory = new Storyboard();
            DoubleAnimation beginAn = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(1)));
            this.beginStory.Children.Add(beginAn);
            Storyboard.SetTarget(beginAn, this);
            Storyboard.SetTargetProperty(beginAn, new PropertyPath(UIElement.OpacityProperty));
            this.beginStory.Completed += (s, e) => 
            {
                // Marks a JSON restore, so the selection handlers triggered below record no undo
                // entries.
                if(data != "")
                {
                    this.isRestoreInfo = true;
                }        
                // Init must come first: ApplyInfo needs the lists, the glide storyboard and the H
                // items that Init creates.
                this.Init();
                if (info != null)
                {
                    ApplyInfo(info);
                }
                if(data != "")
                {
                    this.ApplyInfo(data);
                }                            
                // The slider handler is attached only after the restore, so the slider values set
                // while restoring do not seek the storyboard.
                this._slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(Slider_ValueChanged);
                this.isInitiative = false;
                // With nothing to restore, the third speed is selected while isInitiative is
                // false, so the change is not undoable.
                if(data == "" && info == null)
                {
                     this.comboboxV.SelectedIndex = 2;
                }               
                this.isInitiative = true;
                this.isRestoreInfo = false;
                // From here on, undo entries are recorded even for a control created as a clone.
                this.IsCloned = false;
            };
            this.beginStory.Begin();
        }

        private void Init()
        {
            // Every list starts empty; DrawFlashBall fills them when a flight is first generated.
            this.flashBalls = new List<FlashBallControl>();
            this.xBalls = new List<BallPainter>();
            this.yBalls = new List<BallPainter>();
            this.horizontalLines = new List<Line>();
            this.vertailLines = new List<Line>();
            this.flashButtons = new List<StylusPlugInButton>();
            this.undoList = new List<FlatUndoRedo>();
            this.redoList = new List<FlatUndoRedo>();
            this.glideStory = new Storyboard();
            this.glideStory = this.Resources["GlideStoryBoard"] as Storyboard;
            // Once the glide finishes, GlideStory_Completed starts the main flight.
            this.glideStory.Completed += new EventHandler(GlideStory_Completed);
            this.InitComboboxH();

            // Each button's InvokeAction runs the same handler as a click on it.
            this._playButton.InvokeAction = () => { this.PlayButton_Click(this._playButton, null); };
            this._strobeButton.InvokeAction = () => { this.StrobeButton_Click(this._strobeButton, null); };
            this._horizontalAxisButton.InvokeAction = () => { this.HorizontalAxisButton_Click(null, null); };
            this._verticalAxisButton.InvokeAction = () => { this.VerticalAxisButton_Click(null, null); };

            // The info popup is offered only to a signed-in, non-empty user for whom the key
            // "physicsFlatThrow1" plus their Id has never been stored; OnClockChanged stores it
            // after showing the popup.
            object user = GlobalConfig.GetParams("UserInfo", null);
            if (user != null)
            {
                UserModel userModel = user as UserModel;
                if(userModel != null && !userModel.IsEmpty())
                {
                    object isCheck = GlobalConfig.GetParams("physicsFlatThrow1" + userModel.Id.ToString(), null);
                    if (isCheck == null)
                    {
                        this.isShowMore = true;
                    }                
                }
            }
        }

        /// <summary>
        /// Clears and refills the speed list for the current H, then selects index 0, which fires
        /// ComboboxV_SelectionChanged and resets the animation; a height that is not a key leaves
        /// the list empty.
        /// </summary>
        private void InitComboboxV()
        {
            var items = this.comboboxV.Items;
            items.Clear();
            foreach (KeyValuePair<int, int[]> h in this.hAndVDictionary)
            {
                if (this.H.Equals(h.Key))
                {
                    foreach (int v in h.Value)
                    {
                        ComboBoxItem item_v = new ComboBoxItem
                        {
                            Content = v
                        };
                        items.Add(item_v);
                    }
                }
            }
            this.comboboxV.SelectedIndex = 0;
        }

        /// <summary>
        /// Adds one item per dictionary key, in the order 5, 20, 45, 80, 125; Tag starts at 20 and
        /// is later set to H.
        /// </summary>
        private void InitComboboxH()
        {
            var items = this.comboboxH.Items;
            foreach (KeyValuePair<int, int[]> h in this.hAndVDictionary)
            {
                ComboBoxItem item_h = new ComboBoxItem
                {
                    Content = h.Key
                };
                items.Add(item_h);
            }
            this.comboboxH.Tag = 20;
        }

        /// <summary>
        /// Applies a new height: records an undo entry, derives T, tick and the axis ranges,
        /// returns any enlarged projections to normal size, then refills the speed list, which
        /// rebuilds the animation through the V handler.
        /// </summary>
        private void ComboboxH_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.VtChart_LostFocus(null, null);
            // RemovedItems is empty on the very first selection, so that choice is not undoable;
            // the stored slider progress lets undo come back to the same point of the flight.
            if (!this.IsUndoRedo && e.RemovedItems.Count > 0 && !this.isRestoreInfo)
            {
                this.PushUndoList(new FlatUndoRedo { Target = "H", IndexH = this.comboboxH.Items.IndexOf(e.RemovedItems[0]), Value = this._slider.Value });
            }
            int h;
            // A failed parse leaves h at 0, which matches no case below, so T, tick and AxisXRange
            // keep their previous values.
            int.TryParse((this.comboboxH.SelectedItem as ComboBoxItem).Content.ToString(), out h);
            this.H = h;
            // Each case sets T = √(2H/g): 5 gives 1, 20 gives 2, 45 gives 3, 80 gives 4 and 125
            // gives 5; AxisXRange is a fixed span plus half a tick, e.g. 45 gives 65 + 2.5 = 67.5.
            switch (this.H.ToString())
            {
                case "5":
                    this.T = 1;
                    this.tick = 1;
                    this.AxisXRange = 7 + tick / 2f;
                    break;
                case "20":
                    this.T = 2;
                    this.tick = 2;
                    this.AxisXRange = 30 + tick / 2f;
                    break;
                case "45":
                    this.T = 3;
                    this.tick = 5;
                    this.AxisXRange = 65 + tick / 2f;
                    break;
                case "80":
                    this.T = 4;
                    this.tick = g;
                    this.AxisXRange = 120 + tick / 2f;
                    break;
                case "125":
                    this.T = 5;
                    this.tick = g;
                    this.AxisXRange = 180 + tick / 2f;
                    break;
            }
            this.Duration = TimeSpan.FromSeconds((double)this.T);
            this.AxisYRange = this.H;
            // The axis label shows H, except at 125, where it is left empty.
            this.textblock_axis_y_range.Text = (string.Equals(this.H.ToString(), "125") ? "" : (this.H.ToString()));
            this.comboboxH.Tag = this.H;
            this._timeText.Text = T.ToString();
            this._vtChart.MaxTime = this.T;
            // The axis buttons toggle, so calling them while enlarged returns the projections to
            // normal size before they are rebuilt.
            if (this.isAxisBallsBulgedY)
            {
                this.VerticalAxisButton_Click(null, null);
            }
            if (this.isAxisBallsBulgedX)
            {
                this.HorizontalAxisButton_Click(null, null);
            }
            // isInitiative is false while the speed list is refilled, so the forced speed change
            // is not recorded as its own undo entry.
            this.isInitiative = false;
            this.InitComboboxV();
            this.isInitiative = true;
        }

        /// <summary>
        /// Applies a new speed: stops any flight, recomputes the range, the plot size and the glide
        /// time, clears everything drawn, and returns the play button to its initial state, so the
        /// next press rebuilds the flight.
        /// </summary>
        private void ComboboxV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.VtChart_LostFocus(null, null);
            this.storyboard?.Stop();
            ComboBoxItem item = this.comboboxV.SelectedItem as ComboBoxItem;
            // The Clear in InitComboboxV raises this handler with nothing selected, which ends
            // here.
            if (item == null)
            {
                return;
            }
            this.V0 = int.Parse(item.Content.ToString());
            this.comboboxV.Tag = this.V0;
            // Range in metres, e.g. V0 = 10 with T = 2 gives 20.
            this.TerminalPoint = this.V0 * this.T;
            this.leftPlotter.PlotHeight = this.AxisYRange;
            this.leftPlotter.PlotWidth = this.AxisXRange;
            this._curveCanvas.Children.Clear();
            this.ClearBallCanvas();
            this.HideBall();
            // The curve canvas shrinks to 5 px tall and zero wide, hiding the curve until
            // ShowCurve grows it again.
            this._curveCanvas.Height = 5;
            this._curveCanvas.Width = 0;
            this._vtChart.MaxTime = this.T;
            if (this.isAxisBallsBulgedY)
            {
                this.VerticalAxisButton_Click(null, null);
            }
            if (this.isAxisBallsBulgedX)
            {
                this.HorizontalAxisButton_Click(null, null);
            }
            // Glide time in seconds is 0.105 · AxisYRange / V0, e.g. H = 20 with V0 = 5 gives 0.42
            // s, so a faster throw glides faster.
            this.GlideDuration = TimeSpan.FromSeconds(0.105 * this.AxisYRange / this.V0);
            // "生成并播放" (generate and play) is the state in which PlayButton_Click rebuilds the
            // data; the handlers compare the button text against these exact strings.
            this.SetPlayButtonContent("\uE608", "生成并播放");
            // Only user-driven changes are recorded; isInitiative is false while the control
            // changes the selection itself.
            if (!this.IsUndoRedo && this.isInitiative && e.RemovedItems.Count > 0 && !this.isRestoreInfo)
            {
                this.PushUndoList(new FlatUndoRedo { Target = "V", IndexV = this.comboboxV.Items.IndexOf(e.RemovedItems[0]), Value = this._slider.Value });
            }
            // Rewinds the slider; while the button is in its initial state, Slider_ValueChanged
            // does not seek.
            this.ChangeSliderValue(0);
        }
        #endregion

        #region animation
        /// <summary>
        /// Handles the main storyboard's CurrentTimeInvalidated: copies the clock's progress (0 to
        /// 1) into the slider, the strobe balls and the curve, and at the end switches the play
        /// button to "重新播放" (replay).
        /// </summary>
        private void OnClockChanged(object sender, EventArgs e)
        {
            // Skips the ticks that Slider_ValueChanged causes by seeking, so the slider being
            // moved is not written back.
            if (this.isAnimationValueChange)
            {
                return;
            }
            this.isAnimationValueChange = true;
            double progress = this.storyboard.GetCurrentProgress();
            // At exactly 1, everything is shown in its final state and isAnimationPause is set, so
            // the block below does not repeat the update.
            if (progress == 1)
            {
                this.ChangeSliderValue(progress);
                this.SetPlayButtonContent("\uE608", "重新播放");
                // Full grid height reveals the whole curve.
                this._curveCanvas.Height = this._grid.ActualHeight;
                this.ShowBallsAndLines(progress);
                this.ShowCurve(progress);
                this.isAnimationPause = true;
                // After the first finished strobe flight for this user, stores the flag (now
                // false) under the per-user key so Init will not set isShowMore again, then opens
                // the popup beside the fifth strobe ball and fades it out.
                if(this.isShowMore && this.isFlashed)
                {
                    this.isShowMore = false;
                    UserModel userModel = GlobalConfig.GetParams("UserInfo", null) as UserModel;
                    if(userModel != null && !userModel.IsEmpty())
                    {
                        GlobalConfig.SetParams("physicsFlatThrow1" + userModel.Id.ToString(), this.isShowMore);
                    }                   
                    // Indexing flashBalls[4] relies on the ten balls built by DrawFlashBall.
                    this.popup_info.PlacementTarget = this.flashBalls[4];
                    this.popup_info.IsOpen = true;
                    this.infoStoryboard.Begin();
                }
            }
            if (!this.isAnimationPause)
            {
                this.ChangeSliderValue(progress);
                this.ShowBallsAndLines(progress);
                this.ShowCurve(progress);
            }
            this.isAnimationValueChange = false;
        }

        private void ChangeSliderValue(double progress)
        {
            this._slider.Value = progress;
        }

        /// <summary>
        /// Moves the ball through _tt and grows _curveCanvas to the ball's position to reveal the
        /// curve drawn so far; e.g. H = 20, V0 = 5 and progress 0.5 give t = 1 s, x = 5/31 of the
        /// grid width and y = 5/20 of its height.
        /// </summary>
        private void ShowCurve(double progress)
        {
            double currentTime = progress * this.T;
            double x = this.V0 * currentTime / this.AxisXRange * this._grid.ActualWidth;
            double y = 5 * currentTime * currentTime / this.AxisYRange * this._grid.ActualHeight;
            this._tt.X = x;
            this._tt.Y = y;
            // Below the bottom of the grid, the canvas is clamped to the grid size plus the 5 px
            // offset at which the path is drawn.
            if (this._grid.ActualHeight - y < 0)
            {
                this._curveCanvas.Height = this._grid.ActualHeight + 5;
                this._curveCanvas.Width = this._grid.ActualWidth;
                return;
            }
            this._curveCanvas.Height = y + 5;
            this._curveCanvas.Width = x;
        }

        /// <summary>
        /// Shows strobe button i for every i ≤ floor(progress·9) and hides the rest, together with
        /// each shown ball's projection dots and, for an enlarged axis, its dashed lines; e.g.
        /// progress 0.5 gives k = 4, so buttons 0–4 and projections 0–3 are visible.
        /// </summary>
        private void ShowBallsAndLines(double progress)
        {
            if (!this.isFlashed)
            {
                return;
            }
            // storyboard is assigned only in SetAminationParas, after DrawFlashBall has filled the
            // lists indexed below.
            if(this.storyboard == null)
            {
                return;
            }
            double k = Math.Floor(progress * 9);
            int i = 0;
            for (; i <= k; i++)
            {
                this.flashButtons[i].Visibility = Visibility.Visible;
                if (i != 0)
                {
                    this.xBalls[i - 1].Visibility = Visibility.Visible;
                    this.yBalls[i - 1].Visibility = Visibility.Visible;
                    if (this.isAxisBallsBulgedX)
                    {
                        this.vertailLines[i - 1].Visibility = Visibility.Visible;
                    }
                    if (this.isAxisBallsBulgedY)
                    {
                        this.horizontalLines[i - 1].Visibility = Visibility.Visible;
                    }
                }
            }
            // Continues from k + 1 to hide the balls the flight has not yet reached.
            for (; i < 10; i++)
            {
                this.flashButtons[i].Visibility = Visibility.Hidden;
                if (i != 0)
                {
                    this.xBalls[i - 1].Visibility = Visibility.Hidden;
                    this.yBalls[i - 1].Visibility = Visibility.Hidden;
                    if (this.isAxisBallsBulgedX)
                    {
                        this.vertailLines[i - 1].Visibility = Visibility.Hidden;
                    }
                    if (this.isAxisBallsBulgedY)
                    {
                        this.horizontalLines[i - 1].Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the top-edge projections: the first call enlarges the xBalls dots and shows
        /// vertical dashed lines for the balls already passed, and the next call hides the lines
        /// and shrinks the dots back; it does nothing before a flight is drawn or while strobe
        /// display is off.
        /// </summary>
        private void HorizontalAxisButton_Click(object sender, RoutedEventArgs e)
        {
            this.VtChart_LostFocus(null, null);
            if(this.vertailLines.Count == 0)
            {
                return;
            }
            if (!this.isFlashed)
            {
                return;
            }
            // A Tag on the first line marks the lines as already added to _lineCanvas; lines newly
            // built by DrawFlashBall have no Tag, so they are added once per rebuild.
            if (this.vertailLines[0].Tag == null)
            {
                foreach(Line line in this.vertailLines)
                {
                    this._lineCanvas.Children.Add(line);
                }
                this.vertailLines[0].Tag = "isAdded";
            }
            if (!this.isAxisBallsBulgedX)
            {
                foreach (var ball in this.xBalls)
                {
                    ball.BulgeBall(ball);
                }
                this.isAxisBallsBulgedX = true;
                // Redraws for the current progress, so lines appear only for balls the flight has
                // already reached.
                this.ShowBallsAndLines(this._slider.Value);
                return;
            }
            foreach (var line in this.vertailLines)
            {
                line.Visibility = Visibility.Hidden;
            }
            foreach (var ball in this.xBalls)
            {
                ball.RecoverBall(ball);
            }
            this.isAxisBallsBulgedX = false;
        }

        /// <summary>
        /// Same toggle for the left edge, using yBalls and horizontalLines; it runs whether or not
        /// strobe display is on.
        /// </summary>
        private void VerticalAxisButton_Click(object sender, RoutedEventArgs e)
        {
            this.VtChart_LostFocus(null, null);
            if (this.horizontalLines.Count == 0)
            {
                return;
            }
            if (this.horizontalLines[0].Tag == null)
            {
                foreach (var line in this.horizontalLines)
                {
                    this._lineCanvas.Children.Add(line);
                }
                this.horizontalLines[0].Tag = "isAdded";
            }
            if (!this.isAxisBallsBulgedY)
            {
                foreach (var ball in this.yBalls)
                {
                    ball.BulgeBall(ball);
                }
                this.isAxisBallsBulgedY = true;
                this.ShowBallsAndLines(this._slider.Value);
                return;
            }
            foreach (var line in this.horizontalLines)
            {
                line.Visibility = Visibility.Hidden;
            }
            foreach (var ball in this.yBalls)
            {
                ball.RecoverBall(ball);
            }
            this.isAxisBallsBulgedY = false;
        }

        /// <summary>
        /// Passes the FlashBallControl inside the clicked button to FlashBall_MouseUp; it is wired
        /// to Click, TouchUp and InvokeAction.
        /// </summary>
        private void FlashButton_Click(object sender, RoutedEventArgs e)
        {
            Button flashButton = sender as Button;
            if(flashButton == null)
            {
                return;
            }
            this.FlashBall_MouseUp(flashButton.Content, null);
        }

        /// <summary>
        /// Toggles strobe display. Turning it off hides the strobe buttons, projections, dashed
        /// lines and any BallPainter in _curveCanvas smaller than a strobe ball; turning it on lets
        /// ShowBallsAndLines redraw them for the slider position. Only the icon tag changes, and
        /// the text stays "频闪" (strobe).
        /// </summary>
        private void StrobeButton_Click(object sender, RoutedEventArgs e)
        {
            this.VtChart_LostFocus(null, null);
            if (this.isFlashed)
            {
                this.HideFlashBallFromCanvas();
                this.xBalls.ForEach(b => { b.Visibility = Visibility.Hidden; });
                this.yBalls.ForEach(b => { b.Visibility = Visibility.Hidden; });
                if (this.vertailLines != null && this.horizontalLines != null)
                {
                    foreach (var line in vertailLines)
                    {
                        line.Visibility = Visibility.Hidden;
                    }
                    foreach (var line in horizontalLines)
                    {
                        line.Visibility = Visibility.Hidden;
                    }
                }
                foreach (var child in this._curveCanvas.Children)
                {
                    BallPainter ball = child as BallPainter;
                    if(ball != null)
                    {
                        if(ball.Diameter < this.ballDiameter)
                        {
                            ball.Visibility = Visibility.Hidden;
                        }
                    }
                }
                this.isFlashed = false;
                this.SetStrobeButtonContent("\uE6E2", "频闪");
                return;
            }
            this.isFlashed = true;
            this.ShowBallsAndLines(this._slider.Value);
            this.SetStrobeButtonContent("\uE6EF", "频闪");
        }

        private void SetStrobeButtonContent(string iconfont, string content)
        {
            this._strobeButton.Tag = iconfont;
            this._strobeButton.Content = content;
        }

        /// <summary>
        /// Seeks when the user moves the slider, whose value is progress from 0 to 1, e.g. 0.25
        /// with T = 4 seeks to 1 s. Nothing happens before the first generate; afterwards the
        /// storyboard is restarted, sought and, depending on the state, paused.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = sender as Slider;
            if(slider == null)
            {
                return;
            }
            if (this.isAnimationValueChange)
            {
                return;
            }
            // Set here so OnClockChanged ignores the ticks caused by Begin and Seek.
            this.isAnimationValueChange = true;
            TimeSpan _dur = TimeSpan.FromSeconds(slider.Value * this.T);
            // The condition skips the reseek when the clock already stands at the slider's time.
            if (!string.Equals(this._playButton.Content.ToString(), "生成并播放") && this.storyboard.GetCurrentTime() != _dur)
            {
                this.VtChart_LostFocus(null, null);
                this.isAnimationPause = false;
                this.storyboard.Begin();
                this.storyboard.Seek(_dur);
                // "播放" (play) on the button means the flight is paused, so it stays paused at the
                // new time.
                if (string.Equals(this._playButton.Content.ToString(), "播放"))
                {
                    this.storyboard.Pause();
                    this.isAnimationPause = true;
                }
                else if (string.Equals(this._playButton.Content.ToString(), "重新播放"))
                {
                    // After the end, with "重新播放" (replay) shown, moving the slider back turns the
                    // state into a paused "播放".
                    this.SetPlayButtonContent("\uE608", "播放");
                    this.storyboard.Pause();
                    this.isAnimationPause = true;
                }
                else if (this._playButton.Content.ToString().Contains("暂停") && Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    // While the flight is playing ("暂停", pause, on the button), a drag with the
                    // left button held pauses it and Slider_DragCompleted resumes it; without the
                    // button held, the flight keeps running from the new time.
                    this.storyboard.Pause();
                    this.isAnimationPause = true;
                }
                this.ShowCurve(this._slider.Value);
                this.ShowBallsAndLines(this._slider.Value);
                // Reaching the end by sliding puts the button into its replay state.
                if (slider.Value == 1)
                {
                    this.SetPlayButtonContent("\uE608", "重新播放");
                }
            }
            this.isAnimationValueChange = false;
        }

        /// <summary>
        /// Resumes a flight that a drag paused, if the button still reads "暂停" (pause).
        /// </summary>
        private void Slider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (this._playButton.Content.ToString().Contains("暂停"))
            {
                this.isAnimationPause = false;
                this.storyboard.Resume();
            }
        }

        /// <summary>
        /// The button text selects the action: generate, pause, replay, or otherwise resume from a
        /// pause.
        /// </summary>
        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            string playButtonContent = this._playButton.Content.ToString();
            //generate and play
            if (playButtonContent.Contains("生成并播放"))
            {
                // Generating is undoable; the entry records the current H and V indices.
                if (!this.IsUndoRedo)
                {
                    this.PushUndoList(new FlatUndoRedo { Target = "play", IndexH = this.comboboxH.SelectedIndex, IndexV = this.comboboxV.SelectedIndex });
                }
                this.SetPlayButtonContent("\uE6DA", "暂停");
                // PrepareData must run first, because the glide's completion starts storyboard,
                // which SetAminationParas assigns.
                this.PrepareData();
                this.PlayStory();
                return;
            }

            //pause
            if (playButtonContent.Contains("暂停"))
            {
                this.isAnimationPause = true;
                this.storyboard.Pause();
                this.SetPlayButtonContent("\uE608", "播放");
                return;
            }

            //restart
            if (playButtonContent.Contains("重新播放"))
            {
                // Replay: stops the flight, hides every strobe element, collapses the curve and
                // runs the glide and the flight again.
                this.isAnimationPause = true;
                this.storyboard.Stop();
                this.flashButtons.ForEach(b => { b.Visibility = Visibility.Hidden;  });
                this.xBalls.ForEach(b => { b.Visibility = Visibility.Hidden; });
                this.yBalls.ForEach(b => { b.Visibility = Visibility.Hidden; });
                this.vertailLines.ForEach(l => { l.Visibility = Visibility.Hidden; });
                this.horizontalLines.ForEach(l => { l.Visibility = Visibility.Hidden; });
                this._curveCanvas.Height = 5;
                this._curveCanvas.Width = 0;
                this.PlayStory();
                this.SetPlayButtonContent("\uE6DA", "暂停");

                this.ChangeSliderValue(0);
                // The buttons are hidden again because setting the slider can run
                // Slider_ValueChanged, whose ShowBallsAndLines(0) shows the first strobe button
                // during the glide.
                this.flashButtons.ForEach(b => { b.Visibility = Visibility.Hidden;  });
                return;
            }

            //resume
            this.SetPlayButtonContent("\uE6DA", "暂停");
            // Any other text, namely "播放", resumes a paused flight.
            this.isAnimationPause = false;
            this.storyboard.Resume();
        }

        /// <summary>
        /// Rebuilds the whole flight for the current H and V. The canvases are emptied before new
        /// elements are added, and SetAminationParas comes last, because ShowBallsAndLines treats a
        /// non-null storyboard as proof that the lists are filled.
        /// </summary>
        private void PrepareData()
        {
            this.ClearBallCanvas();
            this.DrawCurve();
            this.DrawFlashBall();
            this.AddBallsToCanvas(this.xBalls);
            this.AddBallsToCanvas(this.yBalls);
            this.AddFlashBallToCanvas();
            this.SetAminationParas();
        }

        /// <summary>
        /// _ball is the ball moved by the main animation; _origialBall is the one shown before
        /// launch and during the glide.
        /// </summary>
        private void HideBall()
        {
            this._ball.Visibility = Visibility.Hidden;
            this._origialBall.Visibility = Visibility.Visible;
        }

        private void ShowBall()
        {
            this._ball.Visibility = Visibility.Visible;
            this._origialBall.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Starts the glide with the current GlideDuration; OnClockChanged is detached from the
        /// main storyboard first, so the glide phase does not touch the slider or the balls.
        /// </summary>
        private void PlayStory()
        {  
            this.storyboard.CurrentTimeInvalidated -= OnClockChanged;
            this.HideBall();
            this.glideStory.Children[0].Duration = this.GlideDuration;
            this.glideStory.Begin();
            this.isAnimationPause = false;
        }

        /// <summary>
        /// Reattaches OnClockChanged, removing it first so it is never attached twice, and launches
        /// the main flight.
        /// </summary>
        private void GlideStory_Completed(object sender, EventArgs e)
        {
            this.glideStory.Stop();
            this.ShowBall();
            this.storyboard.CurrentTimeInvalidated -= OnClockChanged;
            this.storyboard.CurrentTimeInvalidated += OnClockChanged;
            this.isAnimationPause = false;
            this.storyboard.Begin();
        }

        /// <summary>
        /// Tag holds the icon glyph, and Content holds the text that the state checks compare.
        /// </summary>
        private void SetPlayButtonContent(string iconfont, string text)
        {
            this._playButton.Tag = iconfont;
            this._playButton.Content = text;
        }
        #endregion

        #region draw curve
        /// <summary>
        /// Draws the full trajectory as a 4 px path set 5 px down; ShowCurve reveals it step by
        /// step by resizing _curveCanvas.
        /// </summary>
        private void DrawCurve()
        {
            this._curveCanvas.Children.Clear();
            List<Point> points = this.GetPoints();
            System.Windows.Shapes.Path path = new System.Windows.Shapes.Path
            {
                Data = this.GetPathGeometry(points),
                Stroke =
                new SolidColorBrush((Color)
                ColorConverter.ConvertFromString("#AE4033")),                               
            };
            Canvas.SetTop(path, 5);
            path.StrokeThickness = 4;
            this._curveCanvas.Children.Add(path);
        }

        /// <summary>
        /// Samples y = 5·x²/V0², with x the horizontal distance in metres, and scales both by
        /// pixels per metre of _strobeCanvas. The step depends on height: below 10 it is 0.02 m,
        /// below 30 it is 0.15, below 130 it is 0.5, otherwise 0.1; e.g. H = 20 with V0 = 5 steps x
        /// from 0 to about 9.9, giving about 67 points before the end point.
        /// </summary>
        private List<Point> GetPoints()
        {
            List<Point> points = new List<Point>();
            List<double> x_list = new List<double>();
            List<double> y_list = new List<double>();
            double value_x = 0;
            double pathWidth = this._strobeCanvas.ActualWidth / this.AxisXRange;
            double pathHeight = this._strobeCanvas.ActualHeight / this.AxisYRange;
            double iterator = 0.1;
            if (this.H < g)
            {
                iterator = 0.02;
            }
            else if(this.H < 30)
            {
                iterator = 0.15;
            }
            else if(this.H < 130)
            {
                iterator = 0.5;
            }
            while (value_x < this.V0 * this.T)
            {
                x_list.Add(value_x * pathWidth);
                y_list.Add((5 * Math.Pow(value_x, 2) / Math.Pow(this.V0, 2)) * pathHeight);
                value_x += iterator;
            }
            for (int i = 0; i < x_list.Count; i++)
            {
                points.Add(new Point(x_list[i], y_list[i]));
            }
            // The end point (V0·T, H) is appended exactly; for the listed heights 5·(V0·T)²/V0² =
            // 5T² = H, so it lies on the parabola.
            points.Add(new Point(this.V0 * this.T * pathWidth, this.H * pathHeight));
            return points;
        }

        /// <summary>
        /// Joins the points into one open polyline figure; with an empty list the start point falls
        /// back to (0, 0).
        /// </summary>
        private PathGeometry GetPathGeometry(List<Point> points)
        {
            PolyLineSegment polyLineSegment = new PolyLineSegment();
            foreach (Point point in points)
            {
                polyLineSegment.Points.Add(point);
            }
            PathFigure pathFigure = new PathFigure
            {
                StartPoint = polyLineSegment.Points.FirstOrDefault()
            };
            pathFigure.Segments.Add(polyLineSegment);
            return new PathGeometry(new List<PathFigure>() { pathFigure });
        }

        /// <summary>
        /// YBallAnimationTo reduces to 5T² metres in pixels, e.g. H = 20 gives T = 2 and 20 m, the
        /// full canvas height while AxisYRange equals H; the storyboard's first child is made to
        /// last T seconds.
        /// </summary>
        private void SetAminationParas()
        {
            double pathWidth = this._strobeCanvas.ActualWidth / this.AxisXRange;
            double pathHeight = this._strobeCanvas.ActualHeight / this.AxisYRange;
            this.XBallAnimationTo = this.V0 * this.T * pathWidth;
            this.YBallAnimationTo = 5 * Math.Pow(this.V0 * this.T, 2) / Math.Pow(this.V0, 2) * pathHeight;
            this.storyboard = this.Resources["FlatThrowAnimation"] as Storyboard;
            this.storyboard.Children[0].Duration = TimeSpan.FromSeconds((double)this.T);
            // Removing before adding keeps exactly one subscription across repeated plays.
            this.storyboard.CurrentTimeInvalidated -= OnClockChanged;
            this.storyboard.CurrentTimeInvalidated += OnClockChanged;
        }
        #endregion

        #region point & path
        /// <summary>
        /// Builds ten strobe positions at t = i/9·T in grid pixels; e.g. H = 45 (T = 3) with V0 =
        /// 15 and AxisXRange 67.5 puts ball 9 at x = 45/67.5 of the width and y = 45/45 of the
        /// height. Each ball sits in a hidden button centred on its point, and balls 1–9 also get
        /// projection dots and dashed lines.
        /// </summary>
        private void DrawFlashBall()
        {
            flashButtons.Clear();
            flashBalls.Clear();
            horizontalLines.Clear();
            vertailLines.Clear();
            xBalls.Clear();
            yBalls.Clear();
            for (int i = 0; i < 10; i++)
            {
                double time = Convert.ToDouble(i) / 9 * this.T;
                double x = time * this.V0 / this.AxisXRange * this._grid.ActualWidth;
                double y = 5 * time * time / this.AxisYRange * this._grid.ActualHeight;

                FlashBallControl flashBall;
                Point flashPoint = new Point(x, y);
                // The last ball, at the landing point, is transparent but can still be clicked.
                if (i != 9)
                {
                    flashBall = new FlashBallControl
                    {
                        Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E48479"))
                    };
                }
                else
                {
                    flashBall = new FlashBallControl
                    {
                        Background = Brushes.Transparent,
                        BorderBrush = Brushes.Transparent
                    };
                }
                flashBall.Point = flashPoint;
                StylusPlugInButton flashButton = new StylusPlugInButton()
                {
                    Template = this.FindResource("button_nothing_template_flat") as ControlTemplate,
                    Background = Brushes.Transparent,
                    Content = flashBall,
                    Height = this.ballDiameter,
                    Width = this.ballDiameter,
                    Visibility = Visibility.Hidden
                };
                // The button is centred on the point, shifted 1 px further left.
                Canvas.SetLeft(flashButton, flashPoint.X - 1 - this.ballDiameter / 2);
                Canvas.SetTop(flashButton, flashPoint.Y - this.ballDiameter / 2);
                flashButton.Click += FlashButton_Click;
                flashButton.InvokeAction = () => { this.FlashButton_Click(flashButton, null); };
                flashButton.TouchUp += new EventHandler<TouchEventArgs>(FlashButton_Click);
                // "NotAdded" on ball 0 tells AddFlashBallToCanvas that the buttons still need to
                // be added.
                flashBall.Tag = "NotAdded";
                // Converts the pixel position back to metres using the _strobeCanvas size, rounded
                // to one decimal; FlashBall_MouseUp displays these values.
                flashBall.HorizontalDistance = Math.Round(flashPoint.X / this._strobeCanvas.ActualWidth * this.AxisXRange, 1);
                flashBall.VerticalDistance = Math.Round(flashPoint.Y / this._strobeCanvas.ActualHeight * this.AxisYRange, 1);
                // Pressing the ball itself also opens the readout.
                flashBall.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(this.FlashBall_MouseUp));
                this.flashButtons.Add(flashButton);
                this.flashBalls.Add(flashBall);
                if (i != 0)
                {
                    // yBalls sit at x = −1 on the left edge at the ball's height, and xBalls at y
                    // = −1 on the top edge above the ball's x.
                    this.yBalls.Add(new BallPainter(new Point(-1, y), this.flashBallDiameter) { Visibility = Visibility.Hidden });
                    this.xBalls.Add(new BallPainter(new Point(x, -1), this.flashBallDiameter) { Visibility = Visibility.Hidden });
                    Line vertailLine = new Line
                    {
                        X1 = x,
                        Y1 = 0,
                        X2 = x,
                        Y2 = y,
                        Stroke = this.TryFindResource("Brushes.Text.Normal") as Brush,
                        StrokeDashArray = new DoubleCollection() { 3,3 },                     
                        Visibility = Visibility.Hidden
                    };
                    Line horizontalLine = new Line
                    {
                        X1 = 0,
                        Y1 = y,
                        X2 = x,
                        Y2 = y,
                        Stroke = this.TryFindResource("Brushes.Text.Normal") as Brush,
                        StrokeDashArray = new DoubleCollection() { 3, 3 },                 
                        Visibility = Visibility.Hidden
                    };
                    this.horizontalLines.Add(horizontalLine);
                    this.vertailLines.Add(vertailLine);
                }
            }
        }

        /// <summary>
        /// Opens the readout for one strobe ball: highlight lines from the ball to both axes, two
        /// distance labels, and the VtChart placed at the ball with its speed and time. It also
        /// runs from FlashButton_Click with a null event, and it assumes ten balls and nine lines
        /// per axis.
        /// </summary>
        private void FlashBall_MouseUp(object sender, MouseButtonEventArgs e)
        {
            FlashBallControl flashBall = sender as FlashBallControl;
            if(flashBall == null)
            {
                return;
            }
            // index stays 0 if the ball is not in the list.
            int index = 0;
            for (int i = 0; i < 10; i++)
            {
                if(this.flashBalls[i] == flashBall)
                {
                    index = i;
                }
                // Resets projection-line start points that an earlier click extended.
                if (i < 9)
                {
                    this.horizontalLines[i].X1 = 0;
                    this.vertailLines[i].Y1 = 0;
                }
            }
            this.FlashPositionX = flashBall.Point.X;
            this.FlashPositionY = flashBall.Point.Y;
            this._verticallLine.X1 = this.FlashPositionX;
            this._verticallLine.X2 = this.FlashPositionX;
            this._verticallLine.Y2 = this.FlashPositionY;
            this._horizontalLine.Y1 = this.FlashPositionY;
            this._horizontalLine.X2 = this.FlashPositionX;
            this._horizontalLine.Y2 = this.FlashPositionY;
            this.SetVisibility(Visibility.Visible);
            // Recovers the fall time from the depth, t = √(2d/g), e.g. 20 m gives 2 s; the
            // horizontal distance shown is t·V0.
            double time = Math.Sqrt(2 * flashBall.VerticalDistance / g);
            this._vtChart.SetPlacement(flashBall.Point);
            this._vtChart.VelocityX = this.V0;
            this._vtChart.Time = time;
            this._vtChart.IsDetail = this.isDetail;
            // _yLabel receives the horizontal distance and _xLabel the vertical one, as assigned
            // here.
            this._yLabel.Content = (Math.Round(time * this.V0, 1).ToString() + "m");
            this._xLabel.Content = (flashBall.VerticalDistance.ToString() + "m");
            // The label borders widen from 95 to 105 when the distance exceeds 100 m.
            if(flashBall.HorizontalDistance > 100)
            {
                this._yBorder.Width = 105;
            }
            else
            {
                this._yBorder.Width = 95;
            }
            if (flashBall.VerticalDistance > 100)
            {
                this._xBorder.Width = 105;
            }
            else
            {
                this._xBorder.Width = 95;
            }
            // A ball left of x 209.5 or above y 124.9 puts the labels outside the plot (left at
            // −40, top at −35), and the highlight line, plus the matching projection line when
            // shown, is extended to reach them.
            bool nearTopLeft = this.FlashPositionX < 209.5 || this.FlashPositionY < 124.9;        
            if (nearTopLeft)
            {
                this._horizontalLine.X1 = -40;
                if(this.horizontalLines[0].Visibility == Visibility.Visible && index != 0)
                {
                    this.horizontalLines[index - 1].X1 = -40;
                }
                Canvas.SetLeft(this._xBorder, -40);
            }
            else
            {
                Canvas.SetLeft(this._xBorder, 105);
                this._horizontalLine.X1 = 0;
            }
            // The vertical-distance label is centred on the ball's height, 50 px lower; the
            // horizontal-distance label is centred on the ball's x, 92 px to the right.
            double xLabelTop = this.FlashPositionY - this._xBorder.ActualHeight / 2 + 50;
            Canvas.SetTop(this._xBorder, xLabelTop);
            Canvas.SetLeft(this._yBorder, this.flashPositionX - this._yBorder.ActualWidth / 2 + 92);
            if (nearTopLeft)
            {
                Canvas.SetTop(this._yBorder, -35);
                this._verticallLine.Y1 = -30;
                if (this.vertailLines[0].Visibility == Visibility.Visible && index != 0)
                {
                    this.vertailLines[index - 1].Y1 = -30;
                }
            }
            else
            {
                Canvas.SetTop(this._yBorder, 65);
                this._verticallLine.Y1 = 0;
            }
            // Keeps isDetail in step with the chart's detail toggle, so the next click opens the
            // chart in the same mode.
            this._vtChart.IsDetailVisibilityChange += (s, e1) => { 
                this.isDetail = this._vtChart.GetIsDetail();
            };
            if (this.isDetail)
            {
                this._vtChart.SetVisibity(Visibility.Visible);
            }
            else
            {
                this._vtChart.SetVisibity(Visibility.Hidden);
            }          
        }

        /// <summary>
        /// Hides the readout; most user actions call this first, so a stale readout does not stay
        /// on screen.
        /// </summary>
        private void VtChart_LostFocus(object sender, RoutedEventArgs e)
        {
            this.SetVisibility(Visibility.Hidden);
        }

        /// <summary>
        /// Any press that does not come from a VtChart closes the readout.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is VtChart))
            {
                this.VtChart_LostFocus(null, null);
            }
        }

        private void UserControl_TouchDown(object sender, TouchEventArgs e)
        {
            if (!(sender is VtChart))
            {
                this.VtChart_LostFocus(null, null);
            }
        }

        /// <summary>
        /// Applies one visibility to all readout parts. When showing, a highlight line stays hidden
        /// while the matching projection lines are visible; when hiding, projection-line starts
        /// extended by FlashBall_MouseUp return to the axis.
        /// </summary>
        private void SetVisibility(Visibility visibility)
        {
            this._horizontalLine.Visibility = visibility;
            this._verticallLine.Visibility = visibility;
            this._vtChart.Visibility = visibility;
            this._yBorder.Visibility = visibility;
            this._xBorder.Visibility = visibility;
            if(visibility == Visibility.Visible)
            {
                if(this.horizontalLines.Count > 0 && this.horizontalLines[0].Visibility == Visibility.Visible)
                {
                    this._horizontalLine.Visibility = Visibility.Hidden;
                }
                if (this.vertailLines.Count > 0 && this.vertailLines[0].Visibility == Visibility.Visible)
                {
                    this._verticallLine.Visibility = Visibility.Hidden;
                }
            }
            if(visibility == Visibility.Hidden)
            {
                for(int i = 0; i < 9; i++)
                {
                    if (this.vertailLines.Count > 0 && this.vertailLines[0].Visibility == Visibility.Visible)
                    {
                        this.vertailLines[i].Y1 = 0;
                    }
                    if (this.horizontalLines.Count > 0 && this.horizontalLines[0].Visibility == Visibility.Visible)
                    {
                        this.horizontalLines[i].X1 = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the ten buttons to _strobeCanvas once per build and retags ball 0, so a second call
        /// adds nothing.
        /// </summary>
        private void AddFlashBallToCanvas()
        {
            if(this.flashBalls == null || this.flashBalls.Count == 0)
            {
                return;
            }
            if (this.flashBalls[0].Tag.ToString() == "NotAdded")
            {
                foreach (var flashBall in this.flashButtons)
                {
                    this._strobeCanvas.Children.Add(flashBall);
                    this.flashBalls[0].Tag = "IsAdded";
                }            
            }        
        }

        private void AddBallsToCanvas(List<BallPainter> balls)
        {
            foreach (var ball in balls)
            {
                this._pointCanvas.Children.Add(ball);
            }
        }

        /// <summary>
        /// Hides every strobe button on _strobeCanvas but leaves it on the canvas.
        /// </summary>
        private void HideFlashBallFromCanvas()
        {
            if(this._strobeCanvas.Children == null)
            {
                return;
            }
            for (int i = this._strobeCanvas.Children.Count - 1; i >= 0; i--)
            {
                StylusPlugInButton flashButton = this._strobeCanvas.Children[i] as StylusPlugInButton;
                if(flashButton != null)
                {
                    flashButton.Visibility = Visibility.Hidden;
                }            
            }
        }

        /// <summary>
        /// Empties all four drawing canvases; the lists keep their elements until DrawFlashBall
        /// clears them.
        /// </summary>
        private void ClearBallCanvas()
        {
            this._strobeCanvas.Children.Clear();
            this._curveCanvas.Children.Clear();
            this._lineCanvas.Children.Clear();
            this._pointCanvas.Children.Clear();
        }
        #endregion
        /// <summary>
        /// Clicking the popup closes it before the fade ends.
        /// </summary>
        private void Popup_Info_MouseDown(object sender, RoutedEventArgs e)
        {
            this.popup_info.IsOpen = false;
        }
        #region info
        /// <summary>
        /// Ignores a null or empty string; otherwise deserializes the JSON into
        /// SavePhysicsFlatThrowInfo and applies it.
        /// </summary>
        public void ApplyInfo(string data)
        {
            if(data == null || data.Count() == 0)
            {
                return;
            }
            SavePhysicsFlatThrowInfo info = JsonConvert.DeserializeObject<SavePhysicsFlatThrowInfo>(data);
            this.ApplyInfo(info);
        }
        
        /// <summary>
        /// Sets the H index first, which fires the height handler and refills the speeds, then the
        /// V index, the strobe state and the play button. If the saved flight had been generated,
        /// it is rebuilt and paused at the saved progress, e.g. 0.5 with T = 4 seeks to 2 s.
        /// </summary>
        public void ApplyInfo(SavePhysicsFlatThrowInfo info)
        {          
            this.comboboxH.SelectedIndex = info.ComboboxIndexH;
            this.comboboxV.SelectedIndex = info.ComboboxIndexV;
            this.isFlashed = info.IsFlashed;
            this.SetStrobeButtonContent(this.isFlashed? "\uE6EF" : "\uE6E2", "频闪");
            string content = info.PlayStatus;           
            this.SetPlayButtonContent(info.PlayButtonTag, content);
            TimeSpan _dur = TimeSpan.FromSeconds(info.AnimationProgress * this.T);
            if (content != "生成并播放")
            {
                this.PrepareData();
                this.ShowBall();
                this.storyboard.Begin();
                this.storyboard.Seek(_dur);
                this.storyboard.Pause();
                this.isAnimationPause = true;
                this.ShowCurve(info.AnimationProgress);
                this.ShowBallsAndLines(info.AnimationProgress);             
                this.ChangeSliderValue(info.AnimationProgress);
            }
        }

        /// <summary>
        /// Runs on the dispatcher so other threads can call it; each call assigns a new Guid, which
        /// names the screenshot file.
        /// </summary>
        public SavePhysicsFlatThrowInfo CreateInfo()
        {
            this.Dispatcher.Invoke(() =>
            {
                if(this.info == null)
                {
                    this.info = new SavePhysicsFlatThrowInfo();
                }
                Guid guid = Guid.NewGuid();
                this.info.ComboboxIndexH = this.comboboxH.SelectedIndex;
                this.info.ComboboxIndexV = this.comboboxV.SelectedIndex;
                this.info.IsFlashed = this.isFlashed;
                this.info.PlayStatus = this._playButton.Content.ToString();
                this.info.PlayButtonTag = this._playButton.Tag.ToString();
                this.info.AnimationProgress = this._slider.Value;
                this.info.Id = guid.ToString();

            });
            return this.info;
        }

        /// <summary>
        /// Pauses a running flight, renders the control at its RenderSize and 96 dpi to a PNG named
        /// after the new info Id under Constants.BaseFolder/mirror, stores the file path in the
        /// info and returns the info as JSON, the form ApplyInfo(string) accepts.
        /// </summary>
        public string CreateElementScreenshot()
        {
            if (this._playButton.Content.ToString() == "暂停")
            {
                this.isAnimationPause = true;
                this.storyboard.Pause();
                this.SetPlayButtonContent("\uE608", "播放");
                this.UpdateLayout();
            }
            Size size = this.RenderSize;
            var width = (int)size.Width;
            var height = (int)size.Height;
            var dpiX = 96d;
            var dpiY = 96d;
            var pixelFormat = PixelFormats.Default;
            RenderTargetBitmap rtb = new RenderTargetBitmap(width, height, dpiX, dpiY, pixelFormat);
            // Measures and arranges the control at its current size before rendering.
            this.Measure(this.RenderSize);
            this.Arrange(new Rect(this.RenderSize));
            rtb.Render(this);
            PngBitmapEncoder pngImg = new PngBitmapEncoder();
            pngImg.Frames.Add(BitmapFrame.Create(rtb));
            var tempDir = System.IO.Path.Combine(Constants.BaseFolder, "mirror");
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }
            this.info = this.CreateInfo();
            using (FileStream fs = File.Open(System.IO.Path.Combine(tempDir, this.info.Id + ".png"), FileMode.OpenOrCreate))
            {
                pngImg.Save(fs);
                this.info.Path = fs.Name;
            }
            return JsonConvert.SerializeObject(this.info);
        }
        #endregion
        #region undo redo
        /// <summary>
        /// Pops the newest entry and applies it; OperateUndoRedo swaps the current state into it,
        /// so the same entry moves to the redo list and replays in the opposite direction.
        /// </summary>
        public void Undo()
        {
            if (this.undoList.Count == 0)
            {
                return;
            }
            this.IsUndoRedo = true;
            FlatUndoRedo undo = this.undoList.Last();
            this.undoList.Remove(undo);
            this.OperateUndoRedo(ref undo);
            this.PushRedoList(undo);
            this.IsUndoRedo = false;
        }

        public void Redo()
        {
            if (this.redoList.Count == 0)
            {
                return;
            }
            this.IsUndoRedo = true;
            FlatUndoRedo redo = this.redoList.Last();
            this.redoList.Remove(redo);
            this.OperateUndoRedo(ref redo);
            // isNew is false, so the remaining redo entries survive.
            this.PushUndoList(redo, false);
            this.IsUndoRedo = false;
        }

        /// <summary>
        /// Exchanges the current state with the entry's. E.g. a height change from index 1 at
        /// progress 0.4 to index 2 is stored as IndexH 1 with Value 0.4; undo restores index 1
        /// paused at 0.4 and leaves IndexH 2 with the then-current slider value, for redo.
        /// </summary>
        private void OperateUndoRedo(ref FlatUndoRedo action)
        {
            if (action == null)
            {
                return;
            }
            this.isInitiative = false;
            int index;
            double oldValue = action.Value;
            action.Value = this._slider.Value;
            // Selecting the index fires the combo box handlers, which rebuild the axes and reset
            // the flight before PrepareData and RevertAnimation restore the progress.
            if (string.Equals(action.Target, "H"))
            {
                index = this.comboboxH.SelectedIndex;
                this.comboboxH.SelectedIndex = action.IndexH;
                action.IndexH = index;
                this.PrepareData();
                this.RevertAnimation(oldValue);
                this.ShowBall();
            }
            else if (string.Equals(action.Target, "V"))
            {
                // Same exchange for a speed change.
                index = this.comboboxV.SelectedIndex;
                this.comboboxV.SelectedIndex = action.IndexV;
                action.IndexV = index;
                this.PrepareData();
                this.RevertAnimation(oldValue);
                this.ShowBall();
            }
            else if(oldValue == -1)
            {
                // Any other entry whose stored value is −1 returns to the state before generation:
                // slider at 0, canvases empty and the play button showing "生成并播放".
                action.Value = this._slider.Value;
                this.ChangeSliderValue(0);
                this.ClearBallCanvas();
                this.HideBall();
                this.SetPlayButtonContent("\uE608", "生成并播放");
            }
            else
            {
                // Any other entry rebuilds the flight and pauses it at the stored progress.
                this.PrepareData();
                this.RevertAnimation(oldValue);
                this.ShowBall();
            }           
            this.isInitiative = true;
        }

        /// <summary>
        /// Shows the flight paused at the given progress: curve, button set to "播放", storyboard
        /// begun, sought and paused, and the slider moved to match.
        /// </summary>
        private void RevertAnimation(double progress)
        {
            this.ShowCurve(progress);
            this.SetPlayButtonContent("\uE608", "播放");
            TimeSpan _dur = TimeSpan.FromSeconds(progress * this.T);
            this.storyboard.Begin();
            this.storyboard.Seek(_dur);
            this.storyboard.Pause();
            this.ChangeSliderValue(progress);
            this.isAnimationPause = true;
        }

        /// <summary>
        /// Ignored while IsCloned is set; drops the oldest entry past 20, raises
        /// UnDoItemAppendEvent, and clears the redo list when a new user action is recorded.
        /// </summary>
        public void PushUndoList(FlatUndoRedo undo, bool isNew = true)
        {
            if (this.IsCloned)
            {
                return;
            }
            this.undoList.Add(undo);
            if (this.undoList.Count > 20)
            {
                this.undoList.RemoveAt(0);
            }
            this.UnDoItemAppendEvent?.Invoke(this, new RoutedEventArgs());
            if (isNew)
            {
                this.redoList.Clear();
            }
        }

        /// <summary>
        /// Ignored while IsCloned is set; drops the oldest entry past 20.
        /// </summary>
        public void PushRedoList(FlatUndoRedo redo)
        {
            if (this.IsCloned)
            {
                return;
            }
            this.redoList.Add(redo);
            if (this.redoList.Count > 20)
            {
                this.redoList.RemoveAt(0);
            }
        }
        #endregion

        /// <summary>
        /// Public way for a host to close the readout.
        /// </summary>
        public void HideVtChart()
        {
            this.VtChart_LostFocus(null,null);
        }
    }
}
