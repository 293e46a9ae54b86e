/*
 * A resizable, selectable bridge element placed on a Canvas, with a label box and a lower caption
 * that can switch sides. Pressing one of the named edge grids captures the mouse, and each move
 * compares the pointer with the last stored point to resize from that edge, keeping the opposite
 * edge fixed when a minimum size is reached. Selection starts on and is cleared by any mouse-up
 * that reaches the window, so the control's own handlers mark their mouse events handled to keep
 * it.
 */
using RG.WPF.Chemist.Utils;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RG.WPF.Chemist.Controls.BridgeControl
{
    /// <summary>
    /// BridgeUI.xaml 的交互逻辑
    /// 桥的组件
    /// </summary>
    public partial class BridgeUI : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Last pointer position in the parent's coordinates during a drag; the zero point means no
        /// position has been recorded yet.
        /// </summary>
        private Point curPoint = new Point();
        /// <summary>
        /// True from a press on an edge grid until its release.
        /// </summary>
        private bool isDownBd = false;

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (s, e) => { };

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="h">高</param>
        /// <param name="w">宽</param>
        /// <param name="leftTop">左上角的位置</param>
        public BridgeUI(double h = 94, double w = 302, Point leftTop = new Point())
        {
            InitializeComponent();
            // Makes the control its own binding source, so markup bindings can reach IsSelect.
            this.DataContext = this;

            this.Height = h;
            this.Width = w;
            Canvas.SetLeft(this, leftTop.X);
            Canvas.SetTop(this, leftTop.Y);

            // The window can only be found once the control is in the visual tree, so the hook
            // waits for Loaded.
            this.Loaded += BridgeUI_Loaded;
        }

        private void BridgeUI_Loaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            if(window != null)
            {
                window.MouseUp += new MouseButtonEventHandler((sss, eee) =>
                {
                    // Mouse-ups marked handled inside the control do not reach this handler, so
                    // only releases elsewhere clear the selection.
                    this.IsSelect = false;
                });
            }
        }

        /// <summary>
        /// 是否被选中
        /// true选中
        /// false取消选中
        /// 默认选中
        /// </summary>
        public bool IsSelect
        {
            get
            {
                return isSelect;
            }
            set
            {
                // Hands the backing field by reference, the new value and the property name to
                // ElementUtil.Update.
                ElementUtil.Update(this, ref isSelect, value, "IsSelect");
            }
        }
        /// <summary>
        /// Starts true, so a newly created bridge is selected.
        /// </summary>
        private bool isSelect = true;

        // 鼠标拖动改变大小和位置
        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            Grid g = sender as Grid;
            if (g != null && isDownBd && e.LeftButton == MouseButtonState.Pressed)
            {
                Point tempPoint = e.GetPosition(this.Parent as FrameworkElement);

                // The first move after a press only records the point, so the next move has a
                // delta to apply.
                if (curPoint == new Point())
                {
                    curPoint = tempPoint;
                    return;
                }

                // Storing the new point right away makes each move apply only its own step.
                Vector v = tempPoint - curPoint;
                curPoint = tempPoint;

                switch (g.Name)
                {
                    case "bdTop":
                        this.Height -= v.Y;
                        double top = Canvas.GetTop(this);

                        // Below the minimum, the height is clamped and the top moves only by the
                        // height actually given up. Example: height 100, minimum 94, drag down 20
                        // gives 80, so the top moves by 80 + 20 - 94 = 6 and the bottom edge stays
                        // where it was.
                        if (this.Height < this.MinHeight)
                        {
                            Canvas.SetTop(this, top + (this.Height + v.Y - this.MinHeight));
                            this.Height = this.MinHeight;
                        }
                        else
                        {
                            // Dragging up gives a negative delta, which grows the height and moves
                            // the top up by the same amount, keeping the bottom fixed.
                            Canvas.SetTop(this, top + v.Y);
                        }
                        break;
                    case "bdLeft":
                        this.Width -= v.X;
                        double left = Canvas.GetLeft(this);
                        // Same clamping as the top edge, keeping the right edge fixed.
                        if (this.Width < this.MinWidth)
                        {
                            Canvas.SetLeft(this, left + (this.Width + v.X - this.MinWidth));
                            this.Width = this.MinWidth;
                        }
                        else
                        {
                            Canvas.SetLeft(this, left + v.X);
                        }
                        break;
                    case "bdRight":
                        // Only the width changes, so the left position stays put.
                        this.Width += v.X;
                        if (this.Width < this.MinWidth)
                        {
                            this.Width = this.MinWidth;
                        }
                        break;
                    // This grid takes part in capture but does not resize.
                    case "bdCenter":
                        break;
                }
            }
        }

        // 结束鼠标拖动
        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Resets the zero-point marker so the next drag records a fresh first point.
            curPoint = new Point();
            isDownBd = false;
            (sender as FrameworkElement).ReleaseMouseCapture();
            // Marking it handled keeps the window's mouse-up handler from clearing the selection.
            e.Handled = true;
        }

        // 开始鼠标拖动
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps moves and the release going to this grid even when the pointer leaves
            // it.
            isDownBd = true;
            (sender as FrameworkElement).CaptureMouse();
            e.Handled = true;
        }

        // 设置选中
        private void Select_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsSelect)
            {
                // Focus goes to the label box so typing edits the bridge text right after
                // selecting. Selecting first makes the box visible, since a hidden box takes no
                // focus.
                this.IsSelect = true;
                this.txt.Focus();
            }
            // Stops the press from bubbling further.
            e.Handled = true;
        }

        private void Select_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Marking it handled keeps the window's mouse-up handler from clearing the selection.
            e.Handled = true;
        }

        // 点击切换下方文字的位置
        private void BdCenter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hidden rather than Collapsed keeps the space of both captions reserved in layout.
            if (this.tbLeftDown.Visibility == Visibility.Visible)
            {
                this.tbRightDown.Visibility = Visibility.Visible;
                this.tbLeftDown.Visibility = Visibility.Hidden;
            }
            else
            {
                this.tbRightDown.Visibility = Visibility.Hidden;
                this.tbLeftDown.Visibility = Visibility.Visible;
            }
        }
    }
}
