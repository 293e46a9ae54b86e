/*
 * Shows a WPF window with ShowDialog while keeping the application's other windows usable. The
 * Loaded handler turns every loaded window back on through the Win32 EnableWindow call.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Com.Zenvelin.DocumentsShow.Utils
{
    public static class ShowDialogNoDisableParentHelper
    {
        [DllImport("user32.dll", EntryPoint = "EnableWindow")]
        private static extern int EnableWindow(IntPtr handle, bool enable);
        public static void ShowDialogNoDisableParent(this Window window)
        {
            // Removing before adding keeps a single subscription even if this is called twice on
            // the same window.
            window.Loaded -= Window_Loaded;
            window.Loaded += Window_Loaded;
            window.ShowDialog();
        }

        private static void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var dlgWindow = sender as Window;
            foreach (Window item in Application.Current.Windows)
            {
                if (item.IsLoaded)
                    EnableWindow(new WindowInteropHelper(item).Handle, true);
            }
            // The handler detaches itself, so it runs for one load only.
            dlgWindow.Loaded -= Window_Loaded;
        }
    }
}
