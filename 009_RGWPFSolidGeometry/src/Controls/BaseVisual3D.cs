/*
 * Turns mouse and stylus input on a 3D shape into press, drag, offset, release and hover
 * callbacks, and forwards brush and geometry property changes to abstract hooks. A press calls
 * DownAction, then asks DownFunc whether to capture the device. A true answer sets _actionMove,
 * and while that holds, moves feed DragAction and OffsetAction until a release calls UpAction. The
 * mouse and stylus paths share pressPoint and _actionMove, so the mouse handlers step aside while
 * a stylus is over the element. A second stylus device arriving during a stylus drag cancels the
 * drag and notifies the viewport's BaseGeometryViewModel.
 */
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Utils;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    public abstract class BaseVisual3D : UIElement3D
    {
        public static readonly DependencyProperty MainBrushProperty = DependencyPropertyEx.Register<Brush, BaseVisual3D>("MainBrush", Brushes.Black, OnBrushChanged);
        public static readonly DependencyProperty NameProperty = DependencyPropertyEx.Register<string, BaseVisual3D>("Name", string.Empty);
        /// <summary>
        /// Last pointer position in window coordinates. Each drag move replaces it, so OffsetAction
        /// gets the step since the previous move, not the distance from the press.
        /// </summary>
        protected Point pressPoint;
        /// <summary>
        /// True from a press that DownFunc accepted until the matching release or a cancellation;
        /// it gates the drag callbacks and the release handlers.
        /// </summary>
        private bool _actionMove;
        /// <summary>
        /// Model that derived shapes fill with mesh and material; CircleVisual3D shows it by
        /// assigning it to Visual3DModel.
        /// </summary>
        protected readonly GeometryModel3D MainBands = new GeometryModel3D();
        public abstract void BrushChanged();
        public abstract void GeometryChanged();
        public virtual Brush MainBrush
        {
            get => (Brush)GetValue(MainBrushProperty);
            set => SetValue(MainBrushProperty, value);
        }
        public string Name
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }
        /// <summary>
        /// MoveAction gets true on every move over the element and false on leave. DragAction gets
        /// the viewport position for stylus moves but null for mouse moves, so handlers must accept
        /// both.
        /// </summary>
        public Action<object, bool> MoveAction { get; set; }
        /// <summary>
        /// A true result starts a drag and captures the device; false or a missing DownFunc leaves
        /// the press uncaptured.
        /// </summary>
        public Func<object, bool> DownFunc { get; set; }
        public Action<object, Point?> DownAction { get; set; }
        public Action<object> UpAction { get; set; }
        public Action<object, Vector> OffsetAction { get; set; }
        public Action<object, Point?> DragAction { get; set; }
        /// <summary>
        /// When true, the mouse leaving does not send MoveAction false, so a hover state is kept.
        /// </summary>
        public bool PitchOn { get; set; }
        public Brush DefaultFill { get; set; } = Brushes.Transparent;
        public int TempIndex { get; set; } = -1;
        public BaseVisual3D()
        {
            // DefaultFill is already Transparent here because property initializers run first.
            // MainBrush is registered with OnBrushChanged, so this assignment can reach a derived
            // BrushChanged before that class's constructor body has run.
            MainBrush = DefaultFill;
            MouseLeave += Visual3D_MouseLeave;
            PreviewMouseUp += Visual3D_PreviewMouseUp;
            PreviewMouseDown += Visual3D_PreviewMouseDown;
            PreviewMouseMove += Visual3D_PreviewMouseMove;
            PreviewStylusDown += Visual3D_PreviewStylusDown;
            PreviewStylusUp += Visual3D_PreviewStylusUp;
            PreviewStylusMove += Visual3D_PreviewStylusMove;
            // Disables the press-and-hold gesture so that a held stylus is reported as an ordinary
            // press.
            SetValue(Stylus.IsPressAndHoldEnabledProperty, false);
        }
        /// <summary>
        /// Id of the device from the latest stylus press on this element, or -1 until the first
        /// one. A different id during a drag marks a second touch.
        /// </summary>
        int touchId = -1;

        private void Visual3D_PreviewStylusUp(object sender, StylusEventArgs e)
        {
            if (_actionMove)
            {
                ((UIElement3D)e.Source).ReleaseStylusCapture();
                UpAction?.Invoke(this);
                _actionMove = false;
            }
        }

        protected override void OnLostStylusCapture(StylusEventArgs e)
        {
            Console.WriteLine("BaseVisual3D - OnLostStylusCapture");
            // Runs the stylus release path when capture is lost while the first stylus button is
            // not up and no stylus press has been recorded, so UpAction fires and _actionMove is
            // cleared.
            if ((e.StylusDevice.StylusButtons[0].StylusButtonState != StylusButtonState.Up) && touchId == -1)
            {
                Visual3D_PreviewStylusUp(this, e);
            }

            base.OnLostStylusCapture(e);
        }

        private void Visual3D_PreviewStylusMove(object sender, StylusEventArgs e)
        {
            // Another device is moving while a stylus press is recorded. The view model's
            // OnCaptured is raised, the viewport is set to GeometryMode.Default, and capture is
            // released, ending the drag.
            if (touchId != -1 && touchId != e.StylusDevice.Id)
            {
                var viewport = Visual3DHelper.GetViewport3D(this);
                if (viewport != null)
                {
                    var geoMetry = viewport.DataContext as Model.BaseGeometryViewModel;
                    if (geoMetry != null)
                    {
                        geoMetry.OnCaptured?.Invoke();
                        geoMetry.ViewPort3D.SetMode(GeometryMode.Default, true);
                    }
                }
                ((UIElement3D)e.Source).ReleaseStylusCapture();
                _actionMove = false;
                return;
            }

            // Hover is reported on every move, whether or not a drag is running.
            MoveAction?.Invoke(this, true);
            if (_actionMove)
            {
                if (DragAction != null)
                {
                    // Stylus drags pass the position relative to the Viewport3D.
                    var currentPoint2 = e.StylusDevice.GetPosition(Visual3DHelper.GetViewport3D(this));
                    DragAction(this, currentPoint2);
                }
                if (OffsetAction != null)
                {
                    var window = Window.GetWindow(this);
                    var currentPoint = e.GetPosition(window);
                    var offset = currentPoint - pressPoint;
                    pressPoint = currentPoint;
                    // Moves whose summed absolute X and Y change is under one unit are dropped,
                    // and pressPoint has already moved. For example, a move from (100,100) to
                    // (100.4,100.3) sums to 0.7, so it is lost rather than carried into the next
                    // step, and the event is left unhandled.
                    if (Math.Abs(offset.X) + Math.Abs(offset.Y) < 1)
                    {
                        return;
                    }

                    OffsetAction(this, offset);
                }
                e.Handled = true;
            }
        }

        private void Visual3D_PreviewStylusDown(object sender, StylusDownEventArgs e)
        {
            var window = Window.GetWindow(this);
            // Set before the cancel check, so even a cancelled press moves the offset origin.
            pressPoint = e.GetPosition(window);

            // A press from a second device during a stylus drag cancels the drag instead of
            // starting a new one; touchId keeps the first device's id.
            if (_actionMove && touchId != -1 && touchId != e.StylusDevice.Id)
            {
                var viewport = Visual3DHelper.GetViewport3D(this);
                if (viewport != null)
                {
                    var geoMetry = viewport.DataContext as Model.BaseGeometryViewModel;
                    if (geoMetry != null)
                    {
                        geoMetry.OnCaptured?.Invoke();
                    }
                }
                ((UIElement3D)e.Source).ReleaseStylusCapture();
                _actionMove = false;
                return;
            }
            touchId = e.StylusDevice.Id;
            var currentPoint = e.StylusDevice.GetPosition(Visual3DHelper.GetViewport3D(this));
            DownAction?.Invoke(this, currentPoint);
            // Comparing with true treats a missing DownFunc as a refusal.
            if (DownFunc?.Invoke(sender) == true)
            {
                ((UIElement3D)e.Source).CaptureStylus();
                _actionMove = true;
                e.Handled = true;
            }
        }



        private void Visual3D_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // WPF promotes stylus input to mouse events; returning while a stylus is over the
            // element keeps one gesture from being handled twice.
            if (IsStylusOver)
            {
                return;
            }
            if (_actionMove)
            {
                ((UIElement3D)e.Source).ReleaseMouseCapture();
                UpAction?.Invoke(this);
                _actionMove = false;
            }
        }

        private void Visual3D_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only left-button presses start interaction.
            if (IsStylusOver || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            var window = Window.GetWindow(this);
            pressPoint = e.LeftButton == MouseButtonState.Pressed ? Mouse.GetPosition(window) : default;
            DownAction?.Invoke(this, null);
            if (DownFunc?.Invoke(sender) == true)
            {
                ((UIElement3D)e.Source).CaptureMouse();
                e.Handled = true;
                _actionMove = true;
            }
        }

        private void Visual3D_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (IsStylusOver)
            {
                return;
            }
            MoveAction?.Invoke(this, true);
            if (_actionMove && e.LeftButton == MouseButtonState.Pressed)
            {
                // Mouse drags carry no position, so DragAction gets null.
                DragAction?.Invoke(this, null);
                if (OffsetAction != null)
                {
                    var currentPoint = Mouse.GetPosition(Window.GetWindow(this));
                    var offset = currentPoint - pressPoint;
                    pressPoint = currentPoint;
                    if (Math.Abs(offset.X) + Math.Abs(offset.Y) < 1)
                    {
                        return;
                    }

                    OffsetAction(this, offset);
                }
                e.Handled = true;
            }
        }

        private void Visual3D_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!PitchOn)
            {
                MoveAction?.Invoke(this, false);
            }
        }

        /// <summary>
        /// Static change callbacks that forward to the instance's abstract hooks. CircleVisual3D
        /// passes OnGeometryDataChanged when it registers its geometry properties.
        /// </summary>
        protected static void OnBrushChanged(BaseVisual3D visual, DependencyPropertyChangedEventArgs e)
        {
            visual.BrushChanged();
        }
        protected static void OnGeometryDataChanged(BaseVisual3D visual, DependencyPropertyChangedEventArgs e)
        {
            visual.GeometryChanged();
        }
    }
}
