/*
 * A WPF ItemsControl holds a multi-line letter as a stack of LetterTextBox items, one per line,
 * and lets the user either type or write on an InkCanvas overlay whose strokes become text. Each
 * collected stroke is classified as a tap (moves the caret), a nearly straight, mostly vertical
 * stroke (queued as a space), or handwriting. Handwriting points are accumulated and, after a
 * quiet period on a timer, sent to a recognition service on a background task, and the first
 * candidate is inserted after a shrink-and-fade animation toward the caret. Line boxes raise
 * MultiInput events for Enter, Backspace and arrow keys, which the control turns into inserting,
 * merging and moving between lines, and it sizes itself from line widths and a fixed 260-unit line
 * height. Content is saved as JSON (line texts, widths, Id) with a PNG snapshot, and can be
 * rebuilt from that JSON or from newline-separated text.
 */
using Newtonsoft.Json;
using RG.WPF.Letter.Model;
using RG.WPF.Toolkit.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Com.Zenvelin.AiApi;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using log4net;
using Path = System.Windows.Shapes.Path;

namespace RG.WPF.Letter.Controls
{
    public class LetterControl : ItemsControl, IBaseAtom, IDisposable
    {
        /// <summary>
        /// Per-type log4net logger used for caught exceptions; debug traces in this class go
        /// through LogUtil.Log instead.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Snapshot of Text taken whenever Mode switches to HandWriting or View.
        /// </summary>
        string oldText = string.Empty;
        public double ZoomScale { get; set; } = 1.0;
        private Point pressPoint;
        /// <summary>
        /// Template part named "inkCanvas"; when the template lacks it, no stroke handlers are
        /// hooked and mode changes skip its visibility updates.
        /// </summary>
        private System.Windows.Controls.InkCanvas inkCanvas;

        /// <summary>
        /// Points of all strokes waiting for recognition, stored as integer-truncated Points with a
        /// (-1, 0) marker after each stroke. An empty list means the next stroke starts a new word,
        /// and only then do the tap and space checks run.
        /// </summary>
        private ArrayList regconizePointList;
        /// <summary>
        /// Created lazily by Recognize on the first stroke and reused; each new stroke stops and
        /// restarts it so recognition fires only after a pause in writing.
        /// </summary>
        private System.Timers.Timer regconizeTimer;
        private DateTime clickTime;
        /// <summary>
        /// Set on stylus or mouse-button up and cleared on stylus down.
        /// </summary>
        private bool isStylusUp;

        /// <summary>
        /// Cancelled and replaced on each collected stroke, so a recognition request started before
        /// the latest stroke throws away its result.
        /// </summary>
        CancellationTokenSource tokenSource;

        /// <summary>
        /// Saved state: filled from JSON by the string constructor and rewritten by GenLetterInfo,
        /// so the same object carries the PNG path, line texts, widths and Id between saves.
        /// </summary>
        SaveLetterInfo info = new SaveLetterInfo();

        Path animationPath;

        TranslateTransform animationPathTranslateTransform;

        ScaleTransform animationPathScaleTransform;
        private int mouseUpCount = 1;
  
        /// <summary>
        /// Union of the geometries of all strokes in the current word; a clone of it is animated
        /// toward the caret, and ResetHandWriting clears it.
        /// </summary>
        PathGeometry handWrittingGeometry;

        private int doubleClickTimestamp;

        /// <summary>
        /// Line that most recently lost focus while in HandWriting mode; NativeRecognize focuses it
        /// and inserts the recognised text there.
        /// </summary>
        private LetterTextBox handWritingLetter;

        /// <summary>
        /// Line chosen from the Y of the last tap or space stroke; VisualMouseClick focuses it and
        /// places its caret at ClickPoint.
        /// </summary>
        public LetterTextBox ClickLetter;

        /// <summary>
        /// Mode in effect before the latest Mode change. AttachHandlers uses it to decide whether
        /// new lines copy widths, and Backspace uses it to decide whether a merged line is removed.
        /// </summary>
        public LetterTextBox.LetterMode LastLetterMode;

        /// <summary>
        /// Set to 0 by every mode change that has at least one line; after HandWriting, Backspace
        /// removes the merged line only while this is below Items.Count.
        /// </summary>
        public int LastCount;

        /// <summary>
        /// Drives ScaleX and ScaleY of the fly-in from 1 to 0; built once on first use and reused
        /// for every recognition.
        /// </summary>
        private DoubleAnimation animation0;

        /// <summary>
        /// Fades the animation path from opacity 1 to 0 in step with animation0; built once and
        /// reused.
        /// </summary>
        private DoubleAnimation animation1;

        /// <summary>
        /// Length in seconds of both the scale and the fade animation.
        /// </summary>
        private const double PathAnimationDuration = 0.3;

        /// <summary>
        /// The constructor sets this to a command that calls Cancel, which raises the bubbling
        /// CancelClick routed event.
        /// </summary>
        public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register(
            "CancelCommand",
            typeof (ICommand),
            typeof (LetterControl),
            new PropertyMetadata(null));

        /// <summary>
        /// The constructor sets this to a command that calls Insert, which raises the bubbling
        /// InsertClick routed event.
        /// </summary>
        public static readonly DependencyProperty InsertCommandProperty = DependencyProperty.Register(
            "InsertCommand",
            typeof (ICommand),
            typeof (LetterControl),
            new PropertyMetadata(null));

        public ICommand CancelCommand
        {
            get { return (ICommand) GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public ICommand InsertCommand
        {
            get { return (ICommand) GetValue(InsertCommandProperty); }
            set { SetValue(InsertCommandProperty, value); }
        }

        /// <summary>
        /// Collapsed while GenLetterInfo renders the PNG snapshot and set back to Visible in its
        /// finally block.
        /// </summary>
        public static readonly DependencyProperty EffectVisibilityProperty = DependencyProperty.Register(
            "EffectVisibility", typeof (Visibility), typeof (LetterControl),
            new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// True only while Mode is TextEdit (set in OnModeChanged), and forced to false when the
        /// control unloads.
        /// </summary>
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
           "IsPopupOpen", typeof(Boolean), typeof(LetterControl),
           new PropertyMetadata(false));

        public Visibility EffectVisibility
        {
            get { return (Visibility) GetValue(EffectVisibilityProperty); }
            set { SetValue(EffectVisibilityProperty, value); }
        }

        public Boolean IsPopupOpen
        {
            get { return (Boolean)GetValue(IsPopupOpenProperty); }
            set { SetValue(IsPopupOpenProperty, value); }
        }


        /// <summary>
        /// Keys the default style on this type so the theme's style and template for LetterControl
        /// are applied.
        /// </summary>
        static LetterControl()
        {
        
            DefaultStyleKeyProperty.OverrideMetadata(typeof (LetterControl),
                new FrameworkPropertyMetadata(typeof (LetterControl)));
        }

        private Border border;


        /// <summary>
        /// InkCanvas coordinate of the last tap (the stroke's final point) or space stroke (its
        /// middle point).
        /// </summary>
        public Point ClickPoint { get; set; }

        private IInputElement hitElement;
        private bool doubleClick;
        /// <summary>
        /// Each line is followed by "\n", so lines "ab" and "c" give "ab\nc\n", with a trailing
        /// newline. The foreach cast requires every item to be a LetterTextBox.
        /// </summary>
        public string Text
        {
            get
            {
                string str = "";
                foreach (LetterTextBox tb in Items)
                {
                    str += tb.Text + "\n";
                }
                return str;
            }
        }

        /// <summary>
        /// Runs the parameterless constructor first, which adds one empty line, then replaces that
        /// line. With json true, letters must be a serialized SaveLetterInfo; otherwise it is plain
        /// text split on '\n'. Exceptions are logged, and the control keeps whatever lines exist at
        /// that point.
        /// </summary>
        public LetterControl(string letters, bool json = true) : this()
        {
            try
            {
                // Null or empty input keeps the single empty default line.
                if (string.IsNullOrEmpty(letters)) return;
                List<string> list;
                if (json)
                {
                    info = JsonConvert.DeserializeObject<SaveLetterInfo>(letters);
                    Id = info.Id;
                    // A payload with no letters keeps the single empty default line, although Id
                    // has already been taken from it.
                    if (info == null || info.Letters == null || info.Letters.Count == 0) return;
                    list = info.Letters;
                }
                else
                {
                    // Plain text is split on '\n' only, so "ab\nc\n" from Text yields "ab", "c"
                    // and a trailing empty line: three lines.
                    list = letters.Split('\n').ToList();
                }

                Items.Clear();
                foreach (var item in list)
                {
                    LetterTextBox nextLetter = new LetterTextBox {Text = item};
                    // Saved widths are restored only when the saved minimum is at least 296, the
                    // floor GetMaxWidthItem falls back to. On the plain-text path, info is still
                    // the field's initial object.
                    if (info.LastMinWidth >= 296)
                    {
                        nextLetter.LastMinWidth = info.LastMinWidth;
                        nextLetter.Width = info.Width;
                    } 

                    // The template is applied before RefreshTextLength, so the box is templated
                    // before it joins Items.
                    nextLetter.ApplyTemplate();
                    nextLetter.RefreshTextLength();
                    Items.Add(nextLetter);

                    // IndexOf returns the first equal string. The caret-at-end and deferred focus
                    // step therefore runs for the last line only when its text does not also
                    // appear earlier, such as an earlier empty line before a final empty one.
                    // Focus is posted at Background priority, so it runs after the current
                    // dispatcher work.
                    if (list.IndexOf(item) == list.Count - 1)
                    {
                        nextLetter.SelectionStart = nextLetter.Text.Length;
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Keyboard.Focus(nextLetter);
                        }),DispatcherPriority.Background);
                    }
                }
            }
            catch(Exception e)
            {
                log.Error(e);
            }
        }

        /// <summary>
        /// Starts with one empty, templated line and a fresh GUID Id. The 4×4 pen colour is parsed
        /// from the application resource "Brushes.Brand.Main.Pressed", so Application.Current must
        /// hold that key and its ToString must be a colour string.
        /// </summary>
        public LetterControl()
        {
            Loaded += LetterControl_Loaded;
            Unloaded += LetterControl_Unloaded;
            InsertCommand = new Toolkit.Actions.SimpleCommand(null, (x) => { Insert(); });
            CancelCommand = new Toolkit.Actions.SimpleCommand(null, (x) => { Cancel(); });
            LetterTextBox letterTextBox = new LetterTextBox();
            letterTextBox.ApplyTemplate();
            Items.Add(letterTextBox);
            Id = Guid.NewGuid().ToString();
            DefaultDrawingAttributes = new DrawingAttributes
            {
                Width = 4,
                Height = 4,
                Color = (Color) ColorConverter.ConvertFromString(
                    System.Windows.Application.Current.Resources["Brushes.Brand.Main.Pressed"].ToString())
            };
        }

        /// <summary>
        /// Template parts are looked up each time a template is applied; Init also resets the point
        /// list, click time and token source.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Init();
        }

        /// <summary>
        /// Stroke and pointer handlers are attached only when the ink canvas part exists.
        /// </summary>
        private void Init()
        {
            clickTime = DateTime.Now;
            regconizePointList = new ArrayList();
            tokenSource = new CancellationTokenSource();
            border = GetTemplateChild("Border") as Border;
            inkCanvas = GetTemplateChild("inkCanvas") as System.Windows.Controls.InkCanvas;
            if (inkCanvas != null)
            {
                inkCanvas.PreviewStylusDown += InkCanvas_PreviewStylusDown;
                inkCanvas.PreviewStylusUp += InkCanvas_PreviewStylusUp;
                inkCanvas.PreviewMouseLeftButtonDown += InkCanvas_PreviewMouseLeftButtonDown;
                inkCanvas.PreviewMouseLeftButtonUp += InkCanvas_PreviewMouseLeftButtonUp;
                inkCanvas.StrokeCollected += InkCanvas_StrokeCollected;
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
        }

        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDoubleClick(e);
        }

        private void LetterControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Stylus up ends the capture taken on stylus down.
        /// </summary>
        private void InkCanvas_PreviewStylusUp(object sender, StylusEventArgs e)
        {
            isStylusUp = true;
            inkCanvas.ReleaseMouseCapture();
        }

        /// <summary>
        /// Capturing the mouse keeps the promoted mouse events on the canvas even if the pen leaves
        /// its bounds during a stroke.
        /// </summary>
        private void InkCanvas_PreviewStylusDown(object sender, StylusDownEventArgs e)
        {
            isStylusUp = false;
            inkCanvas.CaptureMouse();
        }

        private void InkCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void InkCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LogUtil.Log.Debug("InkCanvas_PreviewMouseLeftButtonUp");
            isStylusUp = true;
        }

        /// <summary>
        /// True after the current stroke is classified as a space. The timer callback then types a
        /// space instead of recognising, and VisualMouseClick clears the flag.
        /// </summary>
        public bool IsSpace { get; private set; }
        /// <summary>
        /// Entry point for each finished ink stroke. It restarts the quiet-period timer, cancels
        /// any pending recognition, and, for the first stroke of a word, checks for a tap or a
        /// space. Every stroke that is not a tap then adds its points and geometry and restarts
        /// recognition.
        /// </summary>
        private void InkCanvas_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            // Cleared on every stroke, so a space stroke followed by more writing before the timer
            // fires is recognised as handwriting together with the rest.
            IsSpace = false;
            Console.WriteLine($"             InkCanvas_StrokeCollected:{IsSpace}   {Environment.TickCount}");
            // Environment.TickCount counts milliseconds. While doubleClick is set, a stroke within
            // 500 ms of doubleClickTimestamp is dropped once and the flag cleared; any later
            // stroke just clears it.
            if (Math.Abs((Environment.TickCount - doubleClickTimestamp))> 500)
            {
                doubleClick = false;
            }
            else if(doubleClick)
            {
                doubleClick = false;
                return;
            }
            LogUtil.Log.Debug("InkCanvas_StrokeCollected");
            // Stopping the timer and resetting it to 600 ms restarts the wait on each new stroke;
            // a space stroke below raises the wait to 800.
            regconizeTimer?.Stop();
            if (regconizeTimer != null)
            {
                regconizeTimer.Interval = 600;
            }

            // A token from a CancellationTokenSource always reports CanBeCanceled, so each stroke
            // reaching here cancels the last source and creates a new one. A request already
            // running sees the cancellation at its next check and drops its result.
            if (tokenSource.Token.CanBeCanceled)
            {
                tokenSource.Cancel(true);
                tokenSource.Dispose();
                tokenSource = new CancellationTokenSource();
            }

            var points = e.Stroke.StylusPoints;
            var geometry = e.Stroke.GetGeometry();
            // Tap and space checks apply only to the first stroke of a word; later strokes go
            // straight to accumulation.
            if (regconizePointList.Count == 0)
            {
                //点击识别 或 当前笔画是否空格的判断
                var x_max = points.Max(s => s.X);
                var x_min = points.Min(s => s.X);
                var y_max = points.Max(s => s.Y);
                var y_min = points.Min(s => s.Y);
                var width = x_max - x_min;
                var height = y_max - y_min;
                // A bounding box of at most 5 units in both directions counts as a tap; for
                // example, points spanning 3 by 4 units form a tap.
                int clickRange = 5;
                if (width <= clickRange && height <= clickRange)
                {
                    var clickPoint = new Point(points.LastOrDefault().X, points.LastOrDefault().Y);
                    ClickPoint = clickPoint;
                    LogUtil.Log.Debug($"识别为点击，InkCanvas坐标: X:{clickPoint.X}   Y:{clickPoint.Y}");
                    var letter = Items[0] as LetterTextBox;
                    // A tap acts only inside the text column, from X 48 up to 48 plus the first
                    // line's ActualWidth. Outside it, the method returns without recording points.
                    int leftMargin = 48;
                    if (clickPoint.X >= leftMargin && letter!=null && clickPoint.X < leftMargin + letter.ActualWidth)
                    {
                        int InkCanvasHeight = 260;
                        int lineCount = (int) (clickPoint.Y / InkCanvasHeight);
                        if ((clickPoint.Y % InkCanvasHeight) > 0) lineCount++;
                        if (Items.Count < lineCount)
                        {
                            ClickLetter = Items[Items.Count - 1] as LetterTextBox;
                        }
                        else
                        {
                            ClickLetter = Items[lineCount - 1] as LetterTextBox;
                        }

                        Point p = ClickLetter.GetCaretLocation();
                        if (clickPoint.X >= p.X - 40 && clickPoint.X <= p.X && clickPoint.Y-InkCanvasHeight* (lineCount-1) >= 32 && clickPoint.Y - InkCanvasHeight * (lineCount - 1) <= 64)
                        {
                            ClickLetter.Focus();
                            ClickLetter.ClickBack();
                            ResetHandWriting();
                        }
                        else
                        {
                            VisualMouseClick();
                        }
                    }
                    return;
                }

                // A stroke whose summed segment length exceeds 60 units may be a space.
                double baseWidthHeightRatio = 60;
                double dis = 0;
                for (int i = 0; i < points.Count - 1; i++)
                {
                    var preP = new Point(points[i].X, points[i].Y);
                    var nextP = new Point(points[i + 1].X, points[i + 1].Y);
                    dis += (preP-nextP).Length;
                }
                if (dis > baseWidthHeightRatio)
                {
                    var start = new Point(points[0].X, points[0].Y);
                    var end = new Point(points[points.Count - 1].X, points[points.Count - 1].Y);
                    var trueDis = (start - end).Length;
                    var zigzagRatio = Math.Abs(start.X - end.X);
                    // Path length under 1.2 times the straight start-to-end distance means the
                    // stroke is nearly straight, and horizontal travel under half that distance
                    // means it is mostly vertical. For example, start (100,100), end (102,180),
                    // path 85: 85/80 ≈ 1.06 and 2/80 = 0.025, so it is a space. A loop ending at
                    // its start divides by zero, giving infinity, so it never qualifies.
                    if (dis / trueDis < 1.2 && (zigzagRatio/trueDis)<0.5)
                    {
                        // A space waits 800 ms instead of 600 before the timer acts.
                        if (regconizeTimer != null)
                        {
                            regconizeTimer.Interval = 800;
                        }

                        IsSpace = true;
                        // The target line comes from the stroke's middle point, computed as for
                        // taps. A middle Y of exactly 0 gives lineCount 0, which selects the first
                        // line.
                        var middleP = new Point(points[points.Count/2].X, points[points.Count / 2].Y);
                        int InkCanvasHeight = 260;
                        int lineCount = (int)(middleP.Y / InkCanvasHeight);
                        if ((middleP.Y % InkCanvasHeight) > 0) lineCount++;
                        if (Items.Count < lineCount)
                        {
                            ClickLetter = Items[Items.Count - 1] as LetterTextBox;
                        }
                        else if (lineCount == 0)
                        {
                            ClickLetter = Items[0] as LetterTextBox;
                        }
                        else
                        {
                            ClickLetter = Items[lineCount - 1] as LetterTextBox;
                        }

                        ClickPoint = middleP;
                    }
                    Console.WriteLine($"             InkCanvas_StrokeCollected CheckSpace:{IsSpace}");
                }
            }

            // Each non-tap stroke adds its points, truncated to int, plus a (-1, 0) stroke marker
            // that reaches the service in the point string. Its geometry is unioned into the
            // word's outline for the fly-in animation.
            foreach (var p in points)
            {
                regconizePointList.Add(new Point((int)p.X, (int)p.Y));
            }
            regconizePointList.Add(new Point(-1, 0));
            HandWrittingGeometry = Geometry.Combine(HandWrittingGeometry, geometry, GeometryCombineMode.Union, null);
            Recognize();
        }
        /// <summary>
        /// Restarts the quiet-period timer. Because the timer is stopped right before the Enabled
        /// check, each call falls through to Start and waits the full interval again.
        /// </summary>
        private void Recognize()
        {
            Console.WriteLine("             Recognize");
            regconizeTimer?.Stop();
            if ((regconizeTimer != null) && regconizeTimer.Enabled)
            {
                return;
            }
            if (regconizeTimer == null)
            {
                // The first call builds a one-shot timer with a 600 ms interval. Its callback uses
                // Dispatcher.Invoke so the UI work runs on the control's thread, then stops the
                // timer. Later strokes reuse the timer, with the interval set by StrokeCollected.
                regconizeTimer = BasicUtil.SetTimers(() =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // A space stroke types a space at ClickPoint; anything else sends the
                        // accumulated points for recognition.
                        if (IsSpace)
                        {
                            VisualMouseClick(true);
                        }
                        else
                        {
                            NativeRecognize();
                        }
                    }));
                    regconizeTimer.Stop();
                }, 600, true);
            }
            regconizeTimer.Start();
        }

        /// <summary>
        /// Shrinks a copy of the word's outline toward the caret of the line showing a caret,
        /// fading it out, then runs actionAnimationEnd. If the AnimationPath part is missing, there
        /// are no lines, or no caret is visible, nothing runs, including the callback.
        /// </summary>
        private void PathAnimation(Action actionAnimationEnd)
        {
            if (AnimationPath != null && Items.Count>0)
            {
                var letter = GetFocusedLetterTextBox();
                if (letter == null) return;
                AnimationPath.Data = HandWrittingGeometry.Clone();
                AnimationPath.Opacity = 1.0;

                var p = letter.GetCaretLocation();
                var o = letter.TranslatePoint(p, this);
                // The scale centre is the caret position in this control's coordinates, shifted
                // down to the middle of the line box, so scaling from 1 to 0 collapses the ink
                // onto the caret.
                AnimationPathScaleTransform.CenterX = o.X;
                AnimationPathScaleTransform.CenterY = o.Y + letter.ActualHeight / 2;

                // FillBehavior.Stop returns the animated values to their base values when
                // finished. For that reason the end handler sets the scale back to 1, and
                // animation1's handler sets opacity to 0 so the path stays hidden.
                if (animation0 == null)
                {
                    animation0 = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(PathAnimationDuration)));
                    animation0.FillBehavior = FillBehavior.Stop;
                }

                // The handler removes itself after running, so a later run of the shared
                // animation0 does not call an earlier callback.
                EventHandler eventHandler = null;
                eventHandler = (d, e) =>
                {
                    AnimationPathScaleTransform.ScaleX = 1.0;
                    AnimationPathScaleTransform.ScaleY = 1.0;
                    actionAnimationEnd?.Invoke();
                    animation0.Completed -= eventHandler;
                };
                animation0.Completed += eventHandler;

                if (animation1 == null)
                {
                    animation1 = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(PathAnimationDuration)));
                    animation1.Completed += (sender1, e1) =>
                    {
                        AnimationPath.Opacity = 0;
                    };
                    animation1.FillBehavior = FillBehavior.Stop;
                }

                // SnapshotAndReplace replaces any running fly-in and starts from the current
                // animated value.
                AnimationPathScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animation0, HandoffBehavior.SnapshotAndReplace);
                AnimationPathScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animation0, HandoffBehavior.SnapshotAndReplace);
                AnimationPath.BeginAnimation(UIElement.OpacityProperty, animation1, HandoffBehavior.SnapshotAndReplace);
            }
        }

        /// <summary>
        /// Clears the word's outline, the canvas strokes and the pending points, ending the word so
        /// the next stroke is checked again for a tap or space. Dispatcher.Invoke lets background
        /// tasks call it.
        /// </summary>
        private void ResetHandWriting(bool showTip = false)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                HandWrittingGeometry?.Clear();
                inkCanvas.Strokes.Clear();
                regconizePointList.Clear();
            }));
        }

        /// <summary>
        /// Sends the pending points for recognition and inserts the first candidate into
        /// handWritingLetter after the fly-in.
        /// </summary>
        private void NativeRecognize()
        {
            var token = tokenSource.Token;

            // Points become "x,y," pairs including the marker: (10,20), (11,22) and the marker
            // give "10,20,11,22,-1,0,". The string is built before Task.Run, so strokes added
            // later do not change this request.
            string pointsText = "";
            for (int i = 0; i < regconizePointList.Count; i++)
            {
                pointsText += ((Point)regconizePointList[i]).X.ToString();
                pointsText += ",";
                pointsText += ((Point)regconizePointList[i]).Y.ToString();
                pointsText += ",";
            }
            // The token is checked before and after the blocking AIHttpHelper.Recognize call with
            // language "en". If a stroke arrives meanwhile, the result is discarded and the new
            // strokes stay pending for the next request. Passing the token to Task.Run also skips
            // the task when it is cancelled before starting.
            Task.Run(() =>
            {
                try
                {
                    token.ThrowIfCancellationRequested();
                    var result = AIHttpHelper.Recognize(pointsText, "en");
                    token.ThrowIfCancellationRequested();
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            if (result != null)
                            {
                                // Codes 0 and -1 are both accepted as success. Any other code, an
                                // empty candidate list or a null result only returns focus to
                                // handWritingLetter.
                                if (result.Code == 0 || result.Code == -1)
                                {
                                    if (result.Cands != null && result.Cands.Count > 0)
                                    {
                                        // PathAnimation works on a clone of the outline, so the
                                        // reset in finally, which runs before the animation ends,
                                        // does not disturb it.
                                        PathAnimation(() =>
                                            {
                                                handWritingLetter.Focus();
                                                handWritingLetter.HandWriting_TextInput(result.Cands[0]);
                                            });
                                    }
                                    else
                                        handWritingLetter.Focus();
                                }
                                else
                                {
                                    handWritingLetter.Focus();
                                }
                            }
                            else
                                handWritingLetter.Focus();
                        }
                        catch (Exception ex)
                        {
                            log.Error("NativeRecognize", ex);
                        }
                        finally
                        {
                            // The ink and points are cleared after every handled result, including
                            // when the UI step throws.
                            ResetHandWriting();
                        }
                    }));

                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception)
                {
                    // A failed request clears the ink, so the user starts the word again; a
                    // cancellation leaves it for the newer request.
                    ResetHandWriting();
                }
            }, token);
        }

        /// <summary>
        /// Focuses ClickLetter and moves its caret to ClickPoint, passing canvas coordinates to
        /// SetCaretIndexByLocation unchanged. For a space stroke it also types one space there. The
        /// ink is cleared whether or not this throws, and a null ClickLetter skips the caret steps.
        /// </summary>
        private void VisualMouseClick(bool isSpace=false)
        {
            try {
                ClickLetter?.Focus();
                ClickLetter?.SetCaretIndexByLocation(ClickPoint);
                if (isSpace) {
                    ClickLetter?.HandWriting_TextInput(" ");
                }
                IsSpace = false;
            }
            catch (Exception e) {
                log.Error(e.StackTrace);
            }
            finally {
                ResetHandWriting();
            }
        }

        private void RecognizeSpace()
        {
            Task.Delay(50).ContinueWith(t =>
            {
                this.Dispatcher.Invoke(new Action(() => 
                {
                    ClickLetter?.Focus();
                    ClickLetter?.HandWriting_TextInput(" ");
                }));
            });
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }

        /// <summary>
        /// Builds a LetterTextBox container for any item that is not already one.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new LetterTextBox();
        }

        /// <summary>
        /// LetterTextBox items are their own containers, so the boxes added to Items are the
        /// elements shown.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is LetterTextBox;
        }

        /// <summary>
        /// Every container gets its event handlers, and the control height is recomputed, as soon
        /// as it is prepared.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            AttachHandlers((LetterTextBox) element);
        }

        #region Event Handlers



        /// <summary>
        /// Hooks the line's events and copies the current Mode and LastLetterMode into it.
        /// </summary>
        private void AttachHandlers(LetterTextBox element)
        {
            element.MultiInput += Element_MultiInput;
            element.GotFocus += Element_GotFocus;
            element.LostFocus += Element_LostFocus;
            // After HandWriting, the new line copies LastMinWidth and MinWidth from the first
            // line, or from the second when the new line is the first, and the first line's margin
            // is set to zero.
            if (LastLetterMode == LetterTextBox.LetterMode.HandWriting)
            {
                var letter = Items[0] as LetterTextBox;
                letter.Margin = new Thickness(0);
                if (element.Equals(letter) && Items.Count>1)
                {
                    letter = Items[1] as LetterTextBox;
                }
                element.LastMinWidth = letter.LastMinWidth;
                element.MinWidth = letter.MinWidth;
            }
            element.LastLetterMode = LastLetterMode;
            element.Mode = Mode;
            element.TextBoxSizeChangedEvent += Element_TextBoxSizeChangedEvent;
            // Height is 260 per line plus vertical margins plus 8; three lines with zero margins
            // give 780 + 8 = 788.
            double height = 0;
            foreach (LetterTextBox item in Items)
            {
                height += 260 + item.Margin.Top + item.Margin.Bottom;
            }
            Height = height + 2 + 6;
        }

        /// <summary>
        /// Remembers the line that loses focus in HandWriting mode as the target for recognised
        /// text.
        /// </summary>
        private void Element_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Mode == LetterTextBox.LetterMode.HandWriting)
            {
                var letter = sender as LetterTextBox;
                handWritingLetter = letter;
            }
        }

        /// <summary>
        /// In HandWriting mode only the focused line shows its caret, which is what
        /// GetFocusedLetterTextBox looks for to find the animation target.
        /// </summary>
        private void Element_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Mode == LetterTextBox.LetterMode.HandWriting)
            {
                var letter = sender as LetterTextBox;
                int index = Items.IndexOf(letter);
                letter.SetCaretVisibility(true);
                for (int i = 0; i < Items.Count; i++)
                {
                    var item = Items[i] as LetterTextBox;
                    if (item != null && i != index)
                    {
                        item.SetCaretVisibility(false);
                    }
                }
            }
        }

        /// <summary>
        /// Width follows the shared line width plus 8, and every line gets that width as MinWidth
        /// so all lines stay equally wide. A widest line of 350 gives a Width of 358; short lines
        /// still give at least 296 + 8.
        /// </summary>
        private void Element_TextBoxSizeChangedEvent(SizeChangedEventArgs e)
        {
            var maxItemWidth = GetMaxWidthItem();
            Width = maxItemWidth + 2 + 6;
            foreach (LetterTextBox letter in Items)
            {
                letter.MinWidth = maxItemWidth;
            }
        }

        /// <summary>
        /// Turns key events raised by a line box into edits of the line list or focus moves between
        /// lines.
        /// </summary>
        private void Element_MultiInput(object sender, RoutedEventArgs e)
        {
            LetterTextBox nextLetter;
            var letter = sender as LetterTextBox;
            var eventInfo = e as LetterTextBox.MultiInputMessages;
            int index = Items.IndexOf(letter);
            switch (eventInfo.EventMode)
            {
                case LetterTextBox.LetterTextBoxEvent.EnterKeyDown:
                    nextLetter = new LetterTextBox();
                    nextLetter.ApplyTemplate();
                    // With the caret inside the text, the line is split: "hello" with the caret at
                    // 2 keeps "he" and inserts "llo" below. At position 0, an empty line is
                    // inserted above; at the end, one is inserted below. An empty line has its
                    // caret at 0, so it gets a new line above.
                    if (letter.SelectionStart != 0 && letter.SelectionStart < letter.Text.Length)
                    {
                        string text = letter.Text;
                        int count = letter.SelectionStart;
                        letter.Text = text.Substring(0, count);
                        nextLetter.Text = text.Substring(count, text.Length - count);
                        Items.Insert(index + 1, nextLetter);
                    }
                    else if (letter.SelectionStart == 0)
                    {
                        Items.Insert(index, nextLetter);
                    }
                    else if (letter.SelectionStart == letter.Text.Length)
                    {
                        Items.Insert(index + 1, nextLetter);
                    }

                    // The new box is not loaded yet, so focusing it and raising
                    // LetterTextChangedEvent wait for its Loaded event, and the handler then
                    // removes itself.
                    RoutedEventHandler eventHandler = null;
                    eventHandler = (d, x) =>
                    {
                        nextLetter.Focus();
                        LetterTextChangedEvent?.Invoke();
                        nextLetter.Loaded -= eventHandler;
                    };
                    nextLetter.Loaded += eventHandler;
                    break;
                // Up moves to the previous line with the caret at its end; the first line does
                // nothing.
                case LetterTextBox.LetterTextBoxEvent.UpKeyDown:
                    if (index > 0)
                    {
                        nextLetter = Items[index - 1] as LetterTextBox;
                        nextLetter.Focus();
                        nextLetter.SelectionStart = nextLetter.Text.Length;
                    }
                    break;
                // Down moves to the next line with the caret at its start; the last line does
                // nothing.
                case LetterTextBox.LetterTextBoxEvent.DownKeyDown:
                    if (index < Items.Count - 1)
                    {
                        nextLetter = Items[index + 1] as LetterTextBox;
                        nextLetter.Focus();
                        nextLetter.SelectionStart = 0;
                    }
                    break;
                // Backspace on any line but the first appends its text to the previous line and
                // puts the caret at the join: "ab" followed by "cd" becomes "abcd" with the caret
                // at 2.
                case LetterTextBox.LetterTextBoxEvent.BackKeyDown:
                    if (Items.Count > 1 && index != 0)
                    {
                        nextLetter = Items[index - 1] as LetterTextBox;
                        var endIndex = nextLetter.Text.Length;
                        nextLetter.Text += letter.Text;
                        // The merged line is removed unless the last mode was HandWriting and
                        // LastCount has reached Items.Count. Mode changes reset LastCount to 0.
                        if (LastLetterMode != LetterTextBox.LetterMode.HandWriting || LastCount < Items.Count)
                        {
                            Items.Remove(letter);
                        }
                        nextLetter.Focus();
                        nextLetter.SelectionStart = endIndex;
                        nextLetter.CirculationRefreshViewSize();
                    }
                    break;
                // Left and Right move to the adjacent line and keep the caret column, clamped to
                // its length: column 7 moving into "abc" lands at 3.
                case LetterTextBox.LetterTextBoxEvent.LeftKeyDown:
                    if (index > 0)
                    {
                        nextLetter = Items[index - 1] as LetterTextBox;
                        nextLetter.Focus();
                        nextLetter.SelectionStart = letter.SelectionStart > nextLetter.Text.Length
                            ? nextLetter.Text.Length
                            : letter.SelectionStart;
                    }
                    break;
                case LetterTextBox.LetterTextBoxEvent.RightKeyDown:
                    if (index < Items.Count - 1)
                    {
                        nextLetter = Items[index + 1] as LetterTextBox;
                        nextLetter.Focus();
                        nextLetter.SelectionStart = letter.SelectionStart > nextLetter.Text.Length
                            ? nextLetter.Text.Length
                            : letter.SelectionStart;
                    }
                    break;
                // Forwards every line text change to LetterTextChangedEvent listeners.
                case LetterTextBox.LetterTextBoxEvent.TextChanged:
                    LetterTextChangedEvent?.Invoke();
                    break;
            }
        }

        /// <summary>
        /// Runs when a container leaves the control: MultiInput is unhooked and Height recomputed
        /// from the lines in Items at that moment.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            RemoveHandlers((LetterTextBox) element);
        }

        private void RemoveHandlers(LetterTextBox element)
        {
            element.MultiInput -= Element_MultiInput;
            double height = 0;
            foreach (LetterTextBox item in Items)
            {
                height += 260 + item.Margin.Top + item.Margin.Bottom;
            }
            Height = height + 2 + 6;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        #endregion

        #region Outer Event

        /// <summary>
        /// Raises the bubbling InsertClick routed event from this control.
        /// </summary>
        private void Insert()
        {
            RaiseEvent(new RoutedEventArgs(InsertClickEvent, this));
        }

        private void Cancel()
        {
            RaiseEvent(new RoutedEventArgs(CancelClickEvent, this));
        }

        /// <summary>
        /// Same result as GenLetterInfo: writes the PNG and returns the JSON.
        /// </summary>
        public string CreateElementScreenshot()
        {
            return GenLetterInfo();
        }

        /// <summary>
        /// Renders the control at 96 DPI using the rounded-up RenderSize, so 300.2 by 510.6 becomes
        /// 301 by 511 pixels, after measuring and arranging at that size. The PNG is saved as Id +
        /// ".png" in a "mirror" folder under Constants.BaseFolder. The method then fills info and
        /// returns it as JSON; after a logged failure, the JSON holds whatever had been set.
        /// </summary>
        public string GenLetterInfo()
        {
            try
            {
                // Effects are hidden for the render; finally shows them again whether or not
                // saving succeeds.
                EffectVisibility = Visibility.Collapsed;
                RenderTargetBitmap bmp = new RenderTargetBitmap((int) Math.Ceiling(this.RenderSize.Width),
                    (int) Math.Ceiling(this.RenderSize.Height), 96, 96,
                    PixelFormats.Default);
                this.Measure(new Size(Math.Ceiling(this.RenderSize.Width), Math.Ceiling(this.RenderSize.Height)));
                this.Arrange(new Rect(new Size(Math.Ceiling(this.RenderSize.Width), Math.Ceiling(this.RenderSize.Height))));
                bmp.Render(this);
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));

                if (info == null)
                    info = new SaveLetterInfo();

                var mirrorDir = System.IO.Path.Combine(Constants.BaseFolder, "mirror");
                if (!Directory.Exists(mirrorDir))
                {
                    Directory.CreateDirectory(mirrorDir);
                }
                // The path stored in info is the full name of the written file.
                using (var fs = File.Open(System.IO.Path.Combine(mirrorDir, Id + ".png"), FileMode.OpenOrCreate))
                {
                    encoder.Save(fs);
                    info.Path = fs.Name;
                }

                info.Letters.Clear();
                // The saved LastMinWidth is always 296, which passes the string constructor's 296
                // check, so reloading also restores Width.
                double lastMinWidth = 296.0;
                foreach (var item in Items)
                {
                    info.Letters.Add((item as LetterTextBox).Text);
                }
                info.Id = Id;
                info.LastMinWidth = lastMinWidth;
                info.Width = this.Width;
            }
            catch (Exception e)
            {
                log.Error(e);
            }
            finally
            {
                EffectVisibility = Visibility.Visible;
            }

            // Serialization happens outside the try block, so its own exceptions reach the caller.
            return JsonConvert.SerializeObject(info);
        }

        /// <summary>
        /// Fills the given SaveLetterInfo, or a new one, with line texts, the first line's
        /// LastMinWidth, Width and Id, and empties Paths; no PNG is written. Dispatcher.Invoke lets
        /// callers on any thread use it, and at least one line must exist.
        /// </summary>
        public SaveLetterInfo GetLetterJsonData(SaveLetterInfo info=null)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if(info == null)
                    info = new SaveLetterInfo();
                info.Letters.Clear();
                foreach (var item in Items)
                {
                    info.Letters.Add((item as LetterTextBox).Text);
                }
                info.Paths.Clear();
                double lastMinWidth = (Items[0] as LetterTextBox).LastMinWidth;
                info.LastMinWidth = lastMinWidth;
                info.Width = this.Width;
                info.Id = Id;
            }));
            return info;
        }

        /// <summary>
        /// Replaces every line with an OverType-mode box built from info, keeping LastMinWidth but
        /// not Width, and takes the saved Id.
        /// </summary>
        public void SetText(SaveLetterInfo info)
        {
            // A null info or empty Letters leaves the current lines and Id unchanged.
            if (info == null || info.Letters == null || info.Letters.Count == 0) return;
            Items.Clear();
            Id = info.Id;
            bool hasLetters = false;
            foreach (var item in info.Letters)
            {
                if(!string.IsNullOrEmpty(item))
                    hasLetters = true;
                LetterTextBox nextLetter = new LetterTextBox { Text = item };
                nextLetter.Mode = LetterTextBox.LetterMode.OverType;
                nextLetter.LastMinWidth = info.LastMinWidth;
             
                nextLetter.ApplyTemplate();
                nextLetter.RefreshTextLength();
                Items.Add(nextLetter);
            }
            if (!hasLetters)
            {
                foreach (var item in info.Paths)
                {
                    var path = new Path();
                    path.Stroke = StrokeBrush;
                    path.Fill = StrokeBrush;
                    path.Data = item;
                }
            }
        }

        private void GenElementBitmap()
        {
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render)
            {
                Interval = TimeSpan.FromSeconds(1.5)
            };
            timer.Tick += (sender, args) =>
            {
                timer.Stop();
                // Render to bitmap
                RenderTargetBitmap bmp = new RenderTargetBitmap((int) this.RenderSize.Width,
                    (int) this.RenderSize.Height, 96, 96,
                    PixelFormats.Default);
                this.Measure(this.RenderSize);
                this.Arrange(new Rect(this.RenderSize));
                bmp.Render(this);
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));
                var mirrorDir = System.IO.Path.Combine(Constants.LocalFolder, "mirror");
                if (!Directory.Exists(mirrorDir))
                {
                    Directory.CreateDirectory(mirrorDir);
                }
                using (var fs = File.Open(System.IO.Path.Combine(mirrorDir, Id + ".png"), FileMode.OpenOrCreate))
                {
                    encoder.Save(fs);
                    info.Path = fs.Name;
                }
            };
        }

        /// <summary>
        /// Returns the width all lines should share. Each line's RealityWidth plus 4 of padding is
        /// compared, with 296 as the floor. The start value is the first line's larger of width + 4
        /// and its LastMinWidth. A later line replaces it only when its own width + 4 reaches the
        /// current maximum, and then its LastMinWidth can raise it. First line text 200 with
        /// LastMinWidth 320 gives 320; adding a line with text 330 gives 334.
        /// </summary>
        public double GetMaxWidthItem()
        {
            int sourceMinWidth = 296;
            if (Items.Count == 0) return sourceMinWidth;
          
            var maxLetter = Items[0] as LetterTextBox;
            double maxWidth = maxLetter.RealityWidth() + 4;
            if (maxWidth < maxLetter.LastMinWidth) maxWidth = maxLetter.LastMinWidth;
            for (int i = 0; i < Items.Count; i++)
            {
                LetterTextBox item = Items[i] as LetterTextBox;
                double itemWidth = item.RealityWidth() + 4;
                if (itemWidth >= maxWidth)
                {
                    maxLetter = item;
                    if (item.LastMinWidth > itemWidth) itemWidth = item.LastMinWidth;
                    maxWidth = itemWidth;
                }
            }

            if (maxWidth < sourceMinWidth) return sourceMinWidth;
            return maxWidth;
        }

        /// <summary>
        /// Same scan using only RealityWidth plus 4, ignoring LastMinWidth, with the same 296
        /// floor; for example, lines of 100 and 250 give 296.
        /// </summary>
        public double GetActualMaxWidthItem()
        {
            int sourceMinWidth = 296;
            if (Items.Count == 0) return sourceMinWidth;

            double maxWidth = (Items[0] as LetterTextBox).RealityWidth() + 4;
            for (int i = 0; i < Items.Count; i++)
            {
                LetterTextBox item = Items[i] as LetterTextBox;
                double itemWidth = item.RealityWidth() + 4;
                if (itemWidth >= maxWidth)
                {
                    maxWidth = itemWidth;
                }
            }

            if (maxWidth < sourceMinWidth) return sourceMinWidth;
            return maxWidth;
        }

        #endregion

        /// <summary>
        /// 输入时组件滚动到光标位置
        /// </summary>
        public void FocusText()
        {
            // Focuses the last line and puts the caret after its final character with an empty
            // selection.
            if (Items.Count > 0)
            {
                var box = Items[Items.Count - 1] as LetterTextBox;
                if (box != null)
                {
                    box.Focus();
                    box.Select(box.Text.Length, 0);
                }
            }
        }

        //滚动条Drag到其他对象，记录清除当前textbox的焦点
        public void ReleaseTextFocuse()
        {
            // Moves keyboard focus from whichever TextBox holds it, not only this control's lines,
            // to the next focusable element; exceptions are logged.
            try
            {
                TextBox ctrl = Keyboard.FocusedElement as TextBox;
                if (ctrl != null) ctrl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            catch (Exception e)
            {
                log.Error(e.StackTrace);
            }
        }

        /// <summary>
        /// Sets LastMinWidth, MinWidth and a fixed Width on every line. Later size-change handling
        /// keeps the width at least LastMinWidth through GetMaxWidthItem.
        /// </summary>
        public void SetMinWidth(double width)
        {
            foreach (LetterTextBox item in this.Items)
            {
                item.LastMinWidth = width;
                item.MinWidth = width;
                item.Width = width;
            }
        }

        /// <summary>
        /// A line with a visible caret counts as focused; the first such line is returned, or null
        /// when none shows a caret.
        /// </summary>
        public LetterTextBox GetFocusedLetterTextBox()
        {
            foreach (LetterTextBox item in Items)
            {
                if (item.Caret != null && item.Caret.IsVisible)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// CLR wrapper over the bubbling InsertClickEvent, which Insert and InsertCommand raise.
        /// </summary>
        public event RoutedEventHandler InsertClick
        {
            add { this.AddHandler(InsertClickEvent, value); }
            remove { this.RemoveHandler(InsertClickEvent, value); }
        }

        public event RoutedEventHandler CancelClick
        {
            add { this.AddHandler(CancelClickEvent, value); }
            remove { this.RemoveHandler(CancelClickEvent, value); }
        }

        public delegate void LetterChideSizeChangedHandler(Size e);

        public delegate void LetterTextChangedHandler();

        /// <summary>
        /// Raised when a line's text changes and after Enter's new line has loaded and taken focus.
        /// </summary>
        public event LetterTextChangedHandler LetterTextChangedEvent;

        private void LetterControl_Loaded(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closing the popup on unload keeps IsPopupOpen from staying true after the control leaves
        /// the tree.
        /// </summary>
        private void LetterControl_Unloaded(object sender, EventArgs e)
        {
            this.IsPopupOpen = false;
        }

        #region 接口实现，大部分不用管

        /// <summary>
        /// Names the PNG snapshot file and is stored in the JSON. It is a new GUID by default and
        /// is replaced when loading from JSON or SetText.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Bubbling, so ancestors can attach handlers with AddHandler for InsertClickEvent.
        /// </summary>
        public static readonly RoutedEvent InsertClickEvent = EventManager.RegisterRoutedEvent("InsertClick",
            RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(LetterControl));
        //添加路由事件“CancelLick”  
        public static readonly RoutedEvent CancelClickEvent = EventManager.RegisterRoutedEvent("CancelClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(LetterControl));

        public Point _location;
        private bool disposed;

        /// <summary>
        /// Position assigned by the host, independent of WPF layout; Bound and HitShape are
        /// computed from it.
        /// </summary>
        public Point Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
            }
        }

        /// <summary>
        /// Location combined with the rendered ActualWidth and ActualHeight.
        /// </summary>
        public Rect Bound
        {
            get
            {
                return new Rect(Location.X, Location.Y, ActualWidth, ActualHeight);
            }
        }

        public Thickness MarginBound
        {
            get
            {
                return new Thickness(0);
            }
        }

        public bool IsSelected
        {
            get;
            set;
        }

        public bool Dirty
        {
            get;
            set;
        }

        public Matrix ScaleMatrix
        {
            get;
            set;
        }

        /// <summary>
        /// The control can be resized and keeps its aspect ratio; the next two properties report
        /// that it cannot be rotated or point-transformed.
        /// </summary>
        public bool Resizable
        {
            get
            {
                return true;
            }
        }

        public bool KeepScale
        {
            get
            {
                return true;
            }
        }

        public bool CanRotate
        {
            get
            {
                return false;
            }
        }

        public bool CanTransPoint
        {
            get
            {
                return false;
            }
        }

        public double Rotate
        {
            get;
            set;
        }

        /// <summary>
        /// Copies only the line texts into a new control, which gets its own new GUID Id; mode,
        /// widths and ink are not copied.
        /// </summary>
        public IBaseAtom Clone()
        {
            LetterControl control = new LetterControl();
            control.Items.Clear();
            foreach (LetterTextBox item in Items)
            {
                control.Items.Add(new LetterTextBox { Text = item.Text });
            }
            return control;
        }

        /// <summary>
        /// Returns 1 when the point lies within Bound, edges included, and -1 otherwise. With
        /// Location (10,10) and size 100 by 50, (110,60) hits and (111,60) misses.
        /// </summary>
        public int HitShape(Point point)
        {
            if (Location.X <= point.X && point.X <= Location.X + ActualWidth && Location.Y <= point.Y && point.Y <= Location.Y + ActualHeight)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        public void MoveTo(Rect newRect, int index = 0)
        {
        }

        #endregion

        #region 编辑模式

        // Register a dependency property with the specified property name,
        // property type, owner type, and property metadata.
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
                "Mode",
                typeof(LetterTextBox.LetterMode),
                typeof(LetterControl),
                new PropertyMetadata(default(LetterTextBox.LetterMode), OnModeChanged)
            );

        public LetterTextBox.LetterMode Mode
        {
            get { return (LetterTextBox.LetterMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        /// <summary>
        /// Pushes the new mode to every line and records the old mode as LastLetterMode on the
        /// control and on each line, resetting LastCount. IsPopupOpen follows TextEdit. TextEdit
        /// and OverType hide the ink canvas, and OverType also moves focus off a focused
        /// LetterTextBox and clears keyboard focus. HandWriting shows the canvas, View hides it,
        /// and both focus the last line with the caret at the end.
        /// </summary>
        private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var letter = d as LetterControl;
            if (letter == null) return;
            var oldMode = (LetterTextBox.LetterMode)e.OldValue;
            var newMode = (LetterTextBox.LetterMode)e.NewValue;
            foreach (LetterTextBox item in letter.Items)
            {
                item.Mode = letter.Mode;
                // These assignments sit inside the loop, so with no lines LastLetterMode and
                // LastCount keep their previous values.
                letter.LastLetterMode = oldMode;
                item.LastLetterMode = oldMode;
                letter.LastCount = 0;
            }

            letter.IsPopupOpen = letter.Mode.Equals(LetterTextBox.LetterMode.TextEdit);

            switch (oldMode)
            {
                case LetterTextBox.LetterMode.HandWriting:
                    break;
                case LetterTextBox.LetterMode.OverType:
                    break;
                default:
                    break;
            }

            switch (newMode)
            {
                case LetterTextBox.LetterMode.TextEdit:
                    if (letter.inkCanvas != null)
                    {
                        letter.inkCanvas.Visibility = Visibility.Collapsed;
                    }
                    break;
                case LetterTextBox.LetterMode.OverType:
                    if (letter.inkCanvas != null)
                    {
                        letter.inkCanvas.Visibility = Visibility.Collapsed;
                    }
                    // Keyboard.FocusedElement may be a line of another LetterControl; if it is,
                    // that line loses focus too.
                    var ltb = Keyboard.FocusedElement as LetterTextBox;
                    if (ltb != null)
                    {
                        ltb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        Keyboard.Focus(null);
                    }
                    break;
                case LetterTextBox.LetterMode.HandWriting:
                case LetterTextBox.LetterMode.View:
                    if (letter.inkCanvas != null)
                    {
                        letter.inkCanvas.Visibility = (newMode==LetterTextBox.LetterMode.View ? Visibility.Collapsed: Visibility.Visible);
                    }
                    // HandWriting and View need at least one line; the last line becomes the
                    // focused element within this control's focus scope.
                    var nextLetter = letter.Items[letter.Items.Count - 1] as LetterTextBox;
                    letter.oldText = letter.Text;
                    FocusManager.SetFocusedElement(letter, nextLetter);
                    nextLetter.CaretIndex = nextLetter.Text.Length;
                    nextLetter.Focus();
                    break;
            }
        }
        #endregion

        #region 笔记属性

        // Register a dependency property with the specified property name,
        // property type, owner type, and property metadata.
        public static readonly DependencyProperty StrokeBrushProperty = DependencyProperty.Register(
                "StrokeBrush",
                typeof(Brush),
                typeof(LetterControl),
                new PropertyMetadata(Brushes.Black)
            );

        public Brush StrokeBrush
        {
            get { return (Brush)GetValue(StrokeBrushProperty); }
            set { SetValue(StrokeBrushProperty, value); }
        }

        // Register a dependency property with the specified property name,
        // property type, owner type, and property metadata.
        public static readonly DependencyProperty DefaultDrawingAttributesProperty = DependencyProperty.Register(
                "DefaultDrawingAttributes",
                typeof(DrawingAttributes),
                typeof(LetterControl),
                new PropertyMetadata(null)
            );

        /// <summary>
        /// Pen settings for ink strokes; the constructor sets a 4 by 4 pen in the brand colour.
        /// </summary>
        public DrawingAttributes DefaultDrawingAttributes
        {
            get { return (DrawingAttributes)GetValue(DefaultDrawingAttributesProperty); }
            set { SetValue(DefaultDrawingAttributesProperty, value); }
        }

        #endregion

        /// <summary>
        /// Template part fetched on first access and cached. It stays null while the template lacks
        /// it or has not been applied, in which case PathAnimation does nothing, and it is looked
        /// up again on each access while null.
        /// </summary>
        public Path AnimationPath
        {
            get
            {
                if (animationPath == null)
                {
                    animationPath = GetTemplateChild("AnimationPath") as Path;
                }
                return animationPath;
            }
        }

        /// <summary>
        /// Template part looked up the same way as AnimationPath; PathAnimation centres and
        /// animates its scale.
        /// </summary>
        public ScaleTransform AnimationPathScaleTransform
        {
            get
            {
                if (animationPathScaleTransform == null)
                {
                    animationPathScaleTransform = GetTemplateChild("AnimationPathScaleTransform") as ScaleTransform;
                }
                return animationPathScaleTransform;
            }
        }

        /// <summary>
        /// Created on first read, so the getter never returns null; StrokeCollected replaces it
        /// with each Geometry.Combine union.
        /// </summary>
        public PathGeometry HandWrittingGeometry
        {
            get
            {
                if (handWrittingGeometry == null)
                {
                    handWrittingGeometry = new PathGeometry();
                }
                return handWrittingGeometry;
            }
            set { handWrittingGeometry = value; }
        }

        #region 销毁释放等相关
        ~LetterControl()
        {
            Dispose(false);
        }

        /// <summary>
        /// Standard dispose pattern: an explicit Dispose marks the object disposed and stops the
        /// finalizer from running.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                }
            }
            this.disposed = true;
        }
        #endregion
    }
}
