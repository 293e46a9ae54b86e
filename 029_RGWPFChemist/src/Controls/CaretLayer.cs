/*
 * Draws the edit line's caret or its selection highlight on a separate element. In Input mode a
 * DispatcherTimer flips a visibility flag every 550 ms and repaints, so the caret line blinks. In
 * Selected mode the layer fills the rectangle the line reports as its selected region. Other modes
 * draw nothing. SetBinding sizes the layer to follow another element.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using RG.WPF.Chemist.Enums;
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Toolkit.Utils;

namespace RG.WPF.Chemist.Controls
{
    /// <summary>
    ///     CaretLayer 层
    /// </summary>
    public class CaretLayer : FrameworkElement
    {
        /// <summary>
        /// One pen, created on first use and shared by every instance.
        /// </summary>
        private static Pen _pen;
        private CaretMode _caretMode;
        private readonly IEditLine _line;
        private bool _isShow;
        private readonly System.Windows.Threading.DispatcherTimer _refreshTimer;

        private static Pen Pen => _pen ?? (_pen = new Pen(ResUtil.BrandMainBrush, 1));

        private static Brush Brush => ResUtil.BrandMainBackBrush;

        public CaretMode CaretMode
        {
            get => _caretMode;
            set
            {
                // Setting Input restarts the blink even when the mode is already Input, so the
                // caret shows at once and the 550 ms count starts over. Other modes act only when
                // the mode changes; they stop the timer and repaint.
                if (value == CaretMode.Input)
                {
                    _caretMode = CaretMode.Input;
                    _refreshTimer.Stop();
                    _isShow = true;
                    InvalidateVisual();
                    _refreshTimer.Start();
                }
                else if (value != _caretMode)
                {
                    _caretMode = value;
                    _refreshTimer.Stop();
                    InvalidateVisual();
                }
            }
        }

        public CaretLayer(IEditLine line)
        {
            _refreshTimer = new System.Windows.Threading.DispatcherTimer();
            _refreshTimer.Interval = new TimeSpan(0, 0, 0, 0, 550);
            _refreshTimer.Tick += (s, e) =>
            {
                _isShow = !_isShow;
                InvalidateVisual();
            };
            _line = line;
        }

        public void SetBinding(FrameworkElement element)
        {
            // Width and Height track the element's ActualWidth and ActualHeight, so the layer
            // covers the same area.
            SetBinding(WidthProperty, new Binding {Source = element, Path = new PropertyPath("ActualWidth")});
            SetBinding(HeightProperty, new Binding {Source = element, Path = new PropertyPath("ActualHeight")});
        }

        protected override void OnRender(DrawingContext dcx)
        {
            base.OnRender(dcx);
            switch (CaretMode)
            {
                case CaretMode.Input:
                    if (_isShow) dcx.DrawLine(Pen, _line.CaretTop, _line.CaretBottom);
                    break;
                case CaretMode.Selected:
                    // A NaN on any edge of the region skips drawing.
                    if (!double.IsNaN(_line.SelectedRegionLeft) &&
                        !double.IsNaN(_line.SelectedRegionRight) &&
                        !double.IsNaN(_line.SelectedRegionTop) &&
                        !double.IsNaN(_line.SelectedRegionBottom))
                    {
                        var selectedRegionRect = new Rect(
                            new Point(_line.SelectedRegionLeft, _line.SelectedRegionTop),
                            new Point(_line.SelectedRegionRight, _line.SelectedRegionBottom)
                        );
                        dcx.DrawRectangle(
                            Brush,
                            null,
                            selectedRegionRect
                        );
                    }

                    break;
            }
        }
    }
}
