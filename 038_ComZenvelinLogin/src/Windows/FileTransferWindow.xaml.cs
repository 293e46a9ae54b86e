using Com.Zenvelin.Login.ViewModels;
using System.ComponentModel;
using System.Windows;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// 新版文件传输的进度窗口，DataContext为FileTransferViewModel
    /// </summary>
    public partial class FileTransferWindow : Window
    {
        public FileTransferWindow()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is FileTransferViewModel vm)
                {
                    vm.PropertyChanged += ViewModel_PropertyChanged;
                }
            };
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FileTransferViewModel.IsCompleted) && ((FileTransferViewModel)sender).IsCompleted)
            {
                Dispatcher.BeginInvoke(new System.Action(() => txtCompleted.Visibility = Visibility.Visible));
            }
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
