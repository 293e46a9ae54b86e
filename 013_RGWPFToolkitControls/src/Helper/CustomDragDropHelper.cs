/*
 * Shows a drag preview for a UI element during a WPF drag-and-drop operation. StartDrag wraps the
 * element in a DataObject and picks an effect from the modifier keys with GetDragDropEffects. It
 * then opens a borderless, click-through overlay window that holds a translucent VisualBrush copy
 * of the element, and blocks in DragDrop.DoDragDrop. While the drag runs, the QueryContinueDrag
 * callback keeps moving the overlay to the cursor through UpdateWindowLocation, using the DPI
 * factor measured in the constructor and the PointClickInTheHost offset. When DoDragDrop returns,
 * the overlay is closed, the handlers are detached, mouse capture is released and the helper
 * accepts a new drag.
 */
using System;
using System.Linq;
using System.Windows;
using Point = System.Windows.Point;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace RG.WPF.Toolkit.Controls.Helper
{
    public class CustomDragDropHelper : DependencyObject
    {
        #region ...Fields and Properties...

        /// <summary>
        /// Ratio of the screen's horizontal DPI to 96, set once in the constructor; it converts the
        /// physical cursor pixels from GetCursorPos into WPF device-independent units.
        /// </summary>
        private float dpiScale = 1;
        private DragDropEffects _effects;
        private DragDropEffects _resultEffects = DragDropEffects.None;
        /// <summary>
        /// Defaults to Copy and Move only, so GetDragDropEffects never picks Link until
        /// AllowedEffects is changed.
        /// </summary>
        protected DragDropEffects _allowedEffects = DragDropEffects.Copy | DragDropEffects.Move;
        private IDataObject _data;

        private UIElement _dragSource;

        private bool _isDragging = false;
        public bool IsDragging
        {
            get
            {
                return _isDragging;
            }
            set
            {
                _isDragging = value;
            }
        }


        /// <summary>
        /// Overlay window showing the drag preview; it is non-null only between
        /// CreateDragDropWindow and sb_Completed.
        /// </summary>
        private Window _dragdropWindow;
        private Window owner_;
        bool btouch = false;
        /// <summary>
        /// Cleared while StartDrag runs, so a nested StartDrag call made during the DoDragDrop loop
        /// only clears the overlay and returns.
        /// </summary>
        private bool _canDrag = true;
        /// <summary>
        /// Offset of the grab point, subtracted from the cursor position so the preview keeps that
        /// point under the pointer; it is subtracted before the DPI division, so it is taken in the
        /// same pixel units as the cursor.
        /// </summary>
        Point _pointClickInTheHost = new Point();
        public Point PointClickInTheHost
        {
            get { return _pointClickInTheHost; }
            set { _pointClickInTheHost = value; }
        }
        /// <summary>
        /// Three-state flag: sb_Completed turns a set value into false and leaves null as null.
        /// </summary>
        private bool? _IsVirtualDrop = null;
        public bool? IsVirtualDrop
        {
            get { return _IsVirtualDrop; }
            set { _IsVirtualDrop = value; }
        }

        public DragDropEffects AllowedEffects
        {
            get
            {
                return _allowedEffects;
            }
            set
            {
                _allowedEffects = value;
            }
        }
        protected bool _mouseLeftScope = false;
        protected bool AllowsLink => 0 != (this.AllowedEffects & DragDropEffects.Link);
        protected bool AllowsMove => 0 != (this.AllowedEffects & DragDropEffects.Move);
        protected bool AllowsCopy => 0 != (this.AllowedEffects & DragDropEffects.Copy);
        #endregion

        #region ...Constructors...
        System.Windows.Media.Color colorBackTransparent;
        public CustomDragDropHelper(UIElement source, Window owner, bool touch = false)
        {
            btouch = touch;
            _dragSource = source;
            colorBackTransparent = new Color();
            colorBackTransparent.A = 1;
            // A Graphics for the desktop handle (IntPtr.Zero) reports the system DPI; for example,
            // at 144 DPI dpiScale becomes 1.5.
            using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                dpiScale = gfx.DpiX / 96;
            }
            owner_ = owner;
        }

        #endregion

        #region ...Methods...

        #region IsOutOfBounds

        /// <summary>
        /// Picks one effect from the keys held right now: Ctrl+Shift gives Link, Ctrl gives Copy,
        /// otherwise Move, each only if allowed. A rejected choice falls through, so with the
        /// default Copy|Move, Ctrl+Shift yields Copy; with nothing allowed the result is None.
        /// </summary>
        private DragDropEffects GetDragDropEffects()
        {
            DragDropEffects result = DragDropEffects.None;

            bool ctrl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            bool shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            if (ctrl && shift && AllowsLink)
            {
                result |= DragDropEffects.Link;
            }
            else if (ctrl && AllowsCopy)
            {
                result |= DragDropEffects.Copy;
            }
            else if (AllowsMove)
            {
                result |= DragDropEffects.Move;
            }

            return result;
        }

        #region Overridables

        protected void DestroyDragDropWindow()
        {
            if (this._dragdropWindow != null)
            {
                // Closing goes through sb_Completed so the IsVirtualDrop reset also happens
                // whenever a window existed.
                sb_Completed(null, null);
            }
        }

        private void sb_Completed(object sender, EventArgs e)
        {
            if (_dragdropWindow != null)
            {
                _dragdropWindow.Close();
                _dragdropWindow = null;
            }
            this._IsVirtualDrop = _IsVirtualDrop.HasValue ? (bool?)false : null;
        }

        protected bool CreateDragDropWindow(Visual dragElement)
        {
            CreateDragWindow(dragElement);
            UpdateWindowLocation();
            return true;
        }
        /// <summary>
        /// 穿透其他窗口的鼠标消息
        /// </summary>
        /// <param name="dragElement"></param>
        private void CreateDragWindow(Visual dragElement)
        {
            _dragdropWindow = new Window();
            _dragdropWindow.WindowStyle = System.Windows.WindowStyle.None;
            _dragdropWindow.AllowsTransparency = true;
            _dragdropWindow.AllowDrop = false;
            _dragdropWindow.Background = null;
            _dragdropWindow.IsHitTestVisible = false;
            _dragdropWindow.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            _dragdropWindow.Owner = owner_;
            _dragdropWindow.ShowInTaskbar = false;
            // Hands activation back to the owner when the overlay closes, so focus returns to the
            // window the drag came from.
            _dragdropWindow.Closing += (sender, e) =>
              {
                  if (_dragdropWindow.Owner != null)
                  {
                      _dragdropWindow.Owner.Activate();
                  }
              };
            // The extended style can only be changed once a native handle exists, which is why it
            // is applied in SourceInitialized rather than right after the window is constructed.
            _dragdropWindow.SourceInitialized += (sender, args) =>
            {
                WindowInteropHelper wih = new WindowInteropHelper(_dragdropWindow);
                IntPtr hwnd = wih.Handle;
                int exStyle = PeHostWin32.GetWindowLong(hwnd, PeHostWin32.GWL_EXSTYLE);
                PeHostWin32.SetWindowLong(hwnd, PeHostWin32.GWL_EXSTYLE, exStyle | PeHostWin32.WS_EX_LAYERED | PeHostWin32.WS_EX_TRANSPARENT);
            };

            Grid sp = new Grid();
            Rectangle el = new Rectangle();
            // dragElement must be a FrameworkElement or the cast throws; its current ActualWidth
            // and ActualHeight fix the preview size, while the VisualBrush paints the live
            // element, so later changes to it show in the preview.
            el.Width = ((FrameworkElement)dragElement).ActualWidth;
            el.Height = ((FrameworkElement)dragElement).ActualHeight;
            VisualBrush vb = new VisualBrush(dragElement);
            vb.Stretch = Stretch.Uniform;
            el.Fill = vb;
            sp.Children.Add(el);
            _dragdropWindow.Content = sp;

            el.Opacity = 0.65;
        }

        protected void UpdateWindowLocation()
        {
            if (_dragdropWindow != null)
            {
                PeHostWin32.POINT p;
                // 定位鼠标在窗体内部的hit Postion偏移量.
                if (!PeHostWin32.GetCursorPos(out p))
                {
                    // If the cursor position can't be read, the window stays where it was.
                    return;
                }
                // Example: cursor at (600, 300) pixels, click offset (30, 20) and dpiScale 1.5
                // give Left 380 and Top about 186.67.
                _dragdropWindow.Left = (p.X - _pointClickInTheHost.X) / dpiScale;
                _dragdropWindow.Top = (p.Y - _pointClickInTheHost.Y) / dpiScale;
            }
        }
        #endregion
        #region Virtuals

        /// <summary>
        /// Customization step 2. It's called back after DoDragDrop method returns.
        /// </summary>
        /// <param name="ret"></param>
        protected void DragFinished(DragDropEffects ret)
        {
            // If the drag source ignores or hides the mouse it's possible that the drag is completed
            // without the mouse button having been released. In this scenario the drag source's
            // call to Mouse.Capture(nullptr); doesn't clear this capture as we would expect.
            Mouse.Capture(null);
            // When reached from StartDrag, IsDragging is already false and the overlay already
            // closed, so only the capture release takes effect there.
            if (IsDragging)
            {
                DestroyDragDropWindow();
            }
            IsDragging = false;
        }
        #endregion

        #endregion
        public void StartDrag()
        {
            if (!_canDrag)
            {
                sb_Completed(null, null);
                return;
            }
            _canDrag = false;

            // makes sure that DestroyDragDropWindow is called just in case there's a left
            // over window from the start (drag and drop prohibited for instance).
            sb_Completed(null, null);

            _data = null;
            UIElement _fe = null;
            _fe = _dragSource;
            // The DataObject stores the source under the format name "System.Windows.UIElement",
            // the full name of the UIElement type, so drop targets must ask for that format.
            _data = new DataObject(typeof(UIElement).ToString(), _fe);
            if (_fe == null)
                return;


            if (_fe != null)
                DragData.Data = _fe;
            else
            {
                IsDragging = false;
                return;
            }

            _effects = GetDragDropEffects();
            // Query Continue Drag Drop Event
            DragDrop.AddPreviewQueryContinueDragHandler(_dragSource, onQueryContinueDrag);
            // Both handlers are attached only for this drag and removed once DoDragDrop returns,
            // so repeated drags don't stack them.
            DragDrop.AddGiveFeedbackHandler(_dragSource, onGiveFeedback);
            {
                IsDragging = true;
                if (!CreateDragDropWindow(_fe))
                {
                    IsDragging = false;
                    return;
                }
                // The overlay is shown before DoDragDrop because that call does not return until
                // the drop completes or is cancelled.
                _dragdropWindow.Show();

                try
                {
                    // DoDragDrop runs its own message loop; onQueryContinueDrag and onGiveFeedback
                    // are raised on the source from within it.
                    _resultEffects = DragDrop.DoDragDrop(_dragSource, _data, _effects);
                }
                catch (Exception e)
                {
                    _resultEffects = DragDropEffects.None;
                }
                finally
                {
                    _resultEffects = DragDropEffects.None;
                }
            }

            // DestroyDragDropWindow does nothing if the overlay is already gone.
            DestroyDragDropWindow();
            DragDrop.RemovePreviewQueryContinueDragHandler(_dragSource, onQueryContinueDrag);
            DragDrop.RemoveGiveFeedbackHandler(_dragSource, onGiveFeedback);

            IsDragging = false;
            DragFinished(_resultEffects);
            // StartDrag is re-enabled only after all cleanup above has run.
            _canDrag = true;
        }

        void onGiveFeedback(object sender, GiveFeedbackEventArgs args)
        {
            // Turning off default cursors and marking the event handled keeps WPF from applying
            // its drag cursors, so the cursor stays as it was.
            args.UseDefaultCursors = false;
            args.Handled = true;
        }

        void onQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // QueryContinueDrag fires repeatedly during the drag, which makes it the pump that
            // keeps the preview following the cursor.
            UpdateWindowLocation();
        }
        #endregion
    }
}
