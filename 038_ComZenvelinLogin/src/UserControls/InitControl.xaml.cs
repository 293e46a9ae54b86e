/*
 * Shows a one-time choice between two modes when GlobalConfig.IsScreen has no value yet. Checking
 * a radio button records its Tag and enables OK. OK then stores the choice in IsScreen, sends a
 * config sync through the named pipe and asks the hosting MainWindow to check login. It finally
 * shows a tip for the chosen mode and, for the "1" choice, creates a shortcut.
 */
using log4net;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.Utils;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Login.UserControls
{
    /// <summary>
    /// InitControl.xaml 的交互逻辑
    /// </summary>
    public partial class InitControl : UserControl
    {

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Tag of the most recently checked radio button; until one is checked it stays an empty
        /// string, which BtnOK_Click maps to false.
        /// </summary>
        private object tag = "";

        public InitControl()
        {
            InitializeComponent();
            Loaded += InitControl_Loaded;
        }


        private void ChoiceCheck(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb != null)
            {
                tag = rb.Tag;
                // This is the only place in this class that enables OK, so confirming follows a
                // recorded choice.
                btnOK.IsEnabled = true;
            }
        }

        private void ChoiceMouseDown(object sender, MouseButtonEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            // A mouse press selects the button directly instead of waiting for a full click.
            if (rb != null) rb.IsChecked = true;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Tag "1" gives true and any other tag gives false, so after this IsScreen always has
            // a value.
            GlobalConfig.IsScreen = Equals(tag, "1");
            NamedPipe.PipeInterfaces.Instances().SendSyncConfigMsg();
            var parent = (Window.GetWindow(this) as MainWindow);
            parent.CheckLogin(StartAppType.None, false);
            if (GlobalConfig.IsScreen == false)
            {
                TipWindow.Show(SR.GetString("Login.Choice.PC"), this,
                    showtime: 3);
            }
            else
            {
                TipWindow.Show(SR.GetString("Login.Choice.Screen"), this,
                    showtime: 3);
                // Only the screen choice creates a shortcut.
                UtilsTools.CreateShortcut(true);

            }

        }

        private void InitControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The panel is shown only while IsScreen is unset; once a choice is saved, later
                // loads leave it at its XAML visibility.
                if (!GlobalConfig.IsScreen.HasValue)
                {
                    choice.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so it does not escape the Loaded handler.
                log.Error(nameof(InitControl_Loaded), ex);
            }
        }
    }
}
