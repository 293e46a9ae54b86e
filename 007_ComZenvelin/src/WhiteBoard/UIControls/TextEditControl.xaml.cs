/*
 * Wraps an inner textBox and textGrid. Each property reads from them, and only code in the same
 * assembly can write to them. Paste and SelectAll act on the box and then give it focus again.
 * Becoming visible after the box has loaded, and the box's Loaded event, both move focus into the
 * box. Mouse and stylus presses on the text block are marked handled, so they stop there.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Com.Zenvelin.WhiteBoard.UIControls
{
    /// <summary>
    /// TextEditControl.xaml 的交互逻辑
    /// </summary>
    public partial class TextEditControl : UserControl
    {
        #region 属性

        /// <summary>
        /// 文本
        /// </summary>
        public string Text
        {
            internal set
            {
                this.textBox.Text = value;
            }
            get
            {
                return this.textBox.Text;
            }
        }

        /// <summary>
        /// 文本装饰器
        /// </summary>
        public TextDecorationCollection TextDecorations
        {
            internal set { this.textBox.TextDecorations = value; }
            get { return this.textBox.TextDecorations; }
        }

        /// <summary>
        /// 对齐方式
        /// </summary>

        public TextAlignment TextAlignment
        {
            internal set { this.textBox.TextAlignment = value; }
            get { return this.textBox.TextAlignment; }
        }
        public int SelectionStart
        {
            internal set { this.textBox.SelectionStart = value; }
            get { return this.textBox.SelectionStart; }
        }

        /// <summary>
        /// 内边距
        /// </summary>
        public Thickness TextMargin
        {
            internal set { this.textGrid.Margin = value; }
            get { return this.textGrid.Margin; }
        }

        /// <summary>
        /// 文本宽度
        /// </summary>
        public double TextWidth
        {
            // The box is kept 4 units wider than the requested width, and the getter takes those 4
            // back off: setting 100 gives Width 104 and, after layout, a read of 100. The getter
            // uses ActualWidth, so it returns -4 before the first layout.
            internal set { this.textBox.Width = value + 4; }
            get { return this.textBox.ActualWidth - 4; }
        }

        #endregion

        #region 创造函数

        public TextEditControl()
        {
            InitializeComponent();
        }

        #endregion

        #region 外部方法

        /// <summary>
        /// 粘贴
        /// </summary>
        internal void Paste()
        {
            textBox.Paste();
            // Blocks the calling thread for one millisecond before focus is restored.
            System.Threading.Thread.Sleep(1);
            textBox.Focus();
        }

        /// <summary>
        /// 全选
        /// </summary>
        internal void SelectAll()
        {
            textBox.SelectAll();
            System.Threading.Thread.Sleep(1);
            textBox.Focus();
        }

        /// <summary>
        /// 设置焦点
        /// </summary>

        internal new void Focus()
        {
            // The new modifier hides UIElement.Focus. Calls made through a TextEditControl
            // reference focus the inner box and return nothing, while calls through a base-type
            // reference still run the inherited Focus.
            this.textBox.Focus();
        }

        /// <summary>
        ///清空文字
        /// </summary>
        internal void Clear()
        {
            textBox.Clear();
        }

        #endregion




        #region 文本事件处理
        private void TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is a boxed bool, so Equals compares it by value. Focus is set only once the
            // box has loaded, and TextBox_Loaded covers the earlier case.
            if (Equals(e.NewValue, true) && textBox.IsLoaded)
            {
                textBox.Focus();
            }
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from routing on to parent elements.
            e.Handled = true;
        }
        private void TextBlock_StylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
        }
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {

        }
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // this.Focus resolves to the hiding Focus above, so focus goes straight into the inner
            // box.
            this.Focus();
        }
        #endregion
    }

}
