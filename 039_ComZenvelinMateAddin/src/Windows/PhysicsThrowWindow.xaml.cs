/*
 * Hosts a flat-throw physics control in a window with the same slide-and-fade entry and fade-out
 * exits as the line tool window. The constructor builds the control from the given data, picks
 * either the insert button or the save and cancel buttons, stores the callbacks and sizes the
 * window through ScreenUtil. Close and cancel end by calling CancelAction and closing the window.
 * Insert ends by taking a JSON snapshot from the control and passing it, with its "Path" entry, to
 * InsertAction. Insert and cancel first call HideVtChart on the control.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.Base;
using RG.WPF.Physics.Controls;
using RG.WPF.Chinese.Controls;
using System.Windows.Shapes;
using Newtonsoft.Json;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// PhysicsThrowWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PhysicsThrowWindow : Window, IClassToolWindow
    {
        public Action CancelAction;

        public Action<string, string> InsertAction;

        private FlatThrowControl throwTool;

        private Storyboard closeStory;

        private Storyboard insertStory;

        
        private float baseHeight = 645;
        private float ratio;
        public PhysicsThrowWindow(string data = "", bool isJson = true, float ratio = 0.42f, float baseHeight = 0,
            Action cancelAction = null, Action<string, string> insertAction = null)
        {
            InitializeComponent();
            this.throwTool = new FlatThrowControl(data, 0, false);
            this.content.Content = this.throwTool;

            // Empty data keeps the insert button; null or non-empty data shows save and cancel,
            // since null?.Length is null and not 0.
            if (data?.Length != 0)
            {
                this.btnInsert.Visibility = Visibility.Collapsed;
                this.btnSave.Visibility = Visibility.Visible;
                this.btnCancel.Visibility = Visibility.Visible;
            }
            
            this.UpdateLayout();

            this.ratio = ratio;
            this.baseHeight = baseHeight;
            this.CancelAction = cancelAction;
            this.InsertAction = insertAction;

            InitStory();

            // The size comes from ScreenUtil here, not from fixed numbers in Show.
            ScreenUtil.UpdateWindowSize(this);
        }

        public void Show()
        {
            this.Opacity = 0;
            base.Show();
            // Moves the window 85 units down after showing; the animation then starts 20 above
            // that point and ends on it.
            Top += 85;
            var top = this.Top;
            this.Top -= 20;
            Storyboard _storyboard = new Storyboard();
            DoubleAnimation windowTopMove = new DoubleAnimation(top - 20, top, new Duration(TimeSpan.FromSeconds(0.2)));
            DoubleAnimation windowOpacity = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.2)));
            _storyboard.Children.Add(windowTopMove);
            _storyboard.Children.Add(windowOpacity);
            Storyboard.SetTarget(windowTopMove, this);
            Storyboard.SetTarget(windowOpacity, this);
            Storyboard.SetTargetProperty(windowTopMove, new PropertyPath(Window.TopProperty));
            Storyboard.SetTargetProperty(windowOpacity, new PropertyPath(Window.OpacityProperty));
            _storyboard.Completed += (s, a) =>
            {
                this.button_close.Visibility = Visibility.Visible;
            };
            _storyboard.Begin(this, true);
        }

        public void Cancel()
        {
            this.CancelAction?.Invoke();
        }

        private void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            closeStory.Begin(this, true);
        }

        private void BtnInsertClick(object sender, RoutedEventArgs e)
        {
            // Called with nulls only to hide the chart before the window fades; the close button
            // path does not do this.
            window_MouseDown(null, null);
            insertStory.Begin(this, true);
        }

        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            window_MouseDown(null, null);
            closeStory.Begin(this, true);
        }

        private void InitStory()
        {
            closeStory = new Storyboard();
            DoubleAnimation windowOpacity = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.15)));
            closeStory.Children.Add(windowOpacity);
            Storyboard.SetTarget(windowOpacity, this);
            Storyboard.SetTargetProperty(windowOpacity, new PropertyPath(Window.OpacityProperty));
            closeStory.Completed += (s, a) =>
            {
                this.CancelAction?.Invoke();
                this.Close();
            };

            insertStory = new Storyboard();
            // Shares the fade animation with closeStory, so insert also fades out over 0.15
            // seconds.
            insertStory.Children.Add(windowOpacity);
            insertStory.Completed += (s, a) =>
            {
                var json = this.throwTool.CreateElementScreenshot();

                // Read as a plain dictionary: a missing "Path" key makes the lookup throw, and a
                // non-string value is passed on as null.
                var jobj = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                this.InsertAction?.Invoke(json, jobj["Path"] as string);
                this.Close();
            };
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonDown(e);
                // DragMove throws when the left button is not down; such errors are logged instead
                // of passed up.
                DragMove();
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("PhysicsThrowWindow Window_MouseLeftButtonDown Error: " + ex?.ToString());
            }
        }

        private void window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Null-conditional, so it does nothing while the control is absent.
            this.throwTool?.HideVtChart();
        }
    }
}
