using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// 滚动选择器：显示当前项及其上下两项，滚轮或上下拖动切换，首尾循环
    /// </summary>
    public class RollSelector : ContentControl
    {
        /// <summary>
        /// Pixels of vertical drag that move the selection by one item.
        /// </summary>
        private const double StepHeight = 40;

        private readonly TextBlock[] texts = new TextBlock[3];
        private List<string> items = new List<string>();
        private double dragStartY;
        private bool isDragging;

        public delegate void SyncCurrentIndex(int index);

        /// <summary>
        /// Raised after every change of CurrentIndex with the new index.
        /// </summary>
        public event SyncCurrentIndex SyncCurrentIndexEvent;

        public static readonly DependencyProperty CurrentIndexProperty =
            DependencyProperty.Register("CurrentIndex", typeof(int), typeof(RollSelector), new PropertyMetadata(0, OnCurrentIndexChanged));

        public int CurrentIndex
        {
            get { return (int)GetValue(CurrentIndexProperty); }
            set { SetValue(CurrentIndexProperty, value); }
        }

        public List<string> Items
        {
            get { return items; }
            set
            {
                items = value ?? new List<string>();
                UpdateTexts();
            }
        }

        public RollSelector()
        {
            var panel = new StackPanel();
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i] = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, Opacity = i == 1 ? 1 : 0.4 };
                panel.Children.Add(texts[i]);
            }
            Content = panel;
            FontSize = 40;
            Background = System.Windows.Media.Brushes.Transparent;
        }

        private static void OnCurrentIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = (RollSelector)d;
            selector.UpdateTexts();
            selector.SyncCurrentIndexEvent?.Invoke((int)e.NewValue);
        }

        /// <summary>
        /// Moves the selection by delta items, wrapping past either end.
        /// </summary>
        private void Roll(int delta)
        {
            if (items.Count == 0)
                return;
            CurrentIndex = ((CurrentIndex + delta) % items.Count + items.Count) % items.Count;
        }

        private void UpdateTexts()
        {
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i].Text = items.Count == 0 ? "" : items[((CurrentIndex + i - 1) % items.Count + items.Count) % items.Count];
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            Roll(e.Delta > 0 ? -1 : 1);
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            dragStartY = e.GetPosition(this).Y;
            isDragging = CaptureMouse();
        }

        /// <summary>
        /// Dragging down shows earlier items, dragging up later ones.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!isDragging)
                return;
            double y = e.GetPosition(this).Y;
            int steps = (int)((dragStartY - y) / StepHeight);
            if (steps != 0)
            {
                Roll(steps);
                dragStartY -= steps * StepHeight;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            isDragging = false;
            ReleaseMouseCapture();
        }
    }
}
