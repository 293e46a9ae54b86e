/*
 * A ScrollViewer that scrolls vertically by half of each wheel delta and by one-finger touch
 * drags. TouchDown records the start point and offsets, TouchMove scrolls relative to them while
 * _mIsTouch is set, and TouchUp clears the flag.
 */
using Com.Zenvelin.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RG.WPF.Poetry.Controls
{
    public class ScrollViewerEx : ScrollViewer
    {
        Thumb thumb = null;
        private double _mPointY;
        private double _mOffsetY;
        private double _mPointX;
        private double _mOffsetX;
        private bool _mIsTouch = false;

        public ScrollViewerEx()
        : base()
        {
            PreviewMouseWheel += PageListScrollViewer_PreviewMouseWheel;
            TouchDown += PageListScrollViewer_TouchDown;
            TouchMove += PageListScrollViewer_TouchMove;
            TouchUp += PageListScrollViewer_TouchUp;
            // May find no Thumb here; TouchDown retries the lookup while it is still null.
            thumb = ControlsTool.FindVisualChild<Thumb>(this, false);
        }

        protected virtual void PageListScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scroll = sender as ScrollViewer;
            if (scroll == null)
                return;
            // Integer division halves the delta, so 120 scrolls 60 pixels and 121 also scrolls 60;
            // the result is clamped to 0..ScrollableHeight. The event is marked handled only when
            // the offset actually changes, so at an edge the wheel passes on to outer elements.
            double offset = Math.Abs(e.Delta / 2);
            double ScrollToV = e.Delta > 0 ? Math.Max(-0, scroll.VerticalOffset - offset) : Math.Min(scroll.ScrollableHeight, scroll.VerticalOffset + offset);
            if (ScrollToV != scroll.VerticalOffset)
            {
                scroll.ScrollToVerticalOffset(ScrollToV);
                e.Handled = true;
            }
        }

        protected virtual void PageListScrollViewer_TouchDown(object sender, TouchEventArgs e)
        {
            if (thumb == null)
            {
                thumb = ControlsTool.FindVisualChild<Thumb>(this, false);
            }
            // A touch on the scrollbar thumb is left to the thumb and starts no drag.
            if (thumb != null && thumb.IsStylusOver)
            {
                return;
            }
            _mIsTouch = true;
            _mOffsetY = this.VerticalOffset;
            _mOffsetX = this.HorizontalOffset;
            var touch = e.GetTouchPoint(this);
            _mPointY = touch.Position.Y;
            _mPointX = touch.Position.X;
        }

        protected virtual void PageListScrollViewer_TouchMove(object sender, TouchEventArgs e)
        {
            var touch = e.GetTouchPoint(this);
            var offsetY = Math.Abs(touch.Position.Y - _mPointY);
            var offsetX = Math.Abs(touch.Position.X - _mPointX);
            if (_mIsTouch)
            {
                // Scrolls only for mostly vertical drags: more than 10 pixels vertically and under
                // 40 horizontally. The offset follows the finger, so dragging down 50 pixels
                // lowers it by 50 from its start value.
                if (offsetY > 10 && offsetX < 40)
                {
                    offsetY = touch.Position.Y - _mPointY;
                    this.ScrollToVerticalOffset(_mOffsetY - offsetY);
                }
            }
        }

        protected virtual void PageListScrollViewer_TouchUp(object sender, TouchEventArgs e)
        {
            _mIsTouch = false;
        }
    }
}
