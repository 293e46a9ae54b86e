/*
 * Holds the logout button, which forwards to the MainViewModel taken from DataContext, and a grid
 * whose mouse presses post an event on the shared event bus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.MsgCore;
using EventCore;

namespace Com.Zenvelin.Login.UserControls
{
    /// <summary>
    /// LogoutControl.xaml 的交互逻辑
    /// </summary>
    public partial class LogoutControl : UserControl
    {
        public LogoutControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null whenever DataContext is not a MainViewModel.
        /// </summary>
        public MainViewModel ViewModel => DataContext as MainViewModel;

        private void BtnLogoutClick(object sender, RoutedEventArgs e)
        {
            // The window is restored to normal state before the view model logs out.
            Window.GetWindow(this).WindowState = WindowState.Normal;
            this.ViewModel.Logout();
        }

        private void mainGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Every mouse press on the grid raises event id 12 asynchronously on the bus
            // singleton.
            var moduleEventData = new ModuleEventData(12L, "调用事件");
            EventBus.GetInstance().AsycTriggerId(moduleEventData);
        }
    }
}
