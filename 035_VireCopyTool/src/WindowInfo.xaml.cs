/*
 * Runs a small notice window. The constructor loads the XAML layout, scales the window to the
 * primary screen through UtilTools.UpdateWindowSize, and logs that the window appeared. SoftName
 * must be set before the window loads, because Window_Loaded copies it into txtSoftName once. Both
 * buttons log which one was pressed and close the window, and moving the mouse with the left
 * button held drags it.
 */
using System.Windows;
using System.Windows.Input;
using Com.Zenvelin.Tasks;

namespace VireCopyTool
{
    /// <summary>
    /// windowinfo.xaml 的交互逻辑
    /// </summary>
    public partial class WindowInfo : Window
    {
        public string SoftName { get; set; }

        public WindowInfo()
        {
            InitializeComponent();

            // Scaling runs after InitializeComponent, so the Width and Height from the XAML are
            // the values that get multiplied.
            UtilTools.UpdateWindowSize(this, 1);
            RGLog.AddInfo("弹出提示界面");
        }


        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            RGLog.AddInfo("我知道了");
            Close();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove throws InvalidOperationException unless the left button is down, which
                // is why the button state is checked first.
                DragMove();
            }
            base.OnMouseMove(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtSoftName.Text = SoftName;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            RGLog.AddInfo("直接关闭");
            Close();
        }
    }
}
