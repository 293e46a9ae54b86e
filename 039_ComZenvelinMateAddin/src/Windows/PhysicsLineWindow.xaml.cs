/*
 * Hosts a physics line drawing control in a window that slides and fades in, then either hands the
 * result to the caller or cancels. The constructor builds the control from the given data and
 * stores the callbacks; Show sizes and animates the window. The close and cancel buttons run a
 * fade-out that calls CancelAction before closing. Insert runs a fade-out that takes a JSON
 * snapshot from the control and passes it, with its Path, to InsertAction.
 */
using System;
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
using RG.WPF.Physics.Controls.Model;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// PhysicsLineWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PhysicsLineWindow : Window, IClassToolWindow
    {
        public Action CancelAction;

        public Action<string, string> InsertAction;

        private PhysicsLineToolControl lineTool;

        private Storyboard closeStory;

        private Storyboard insertStory;

        
        private float baseHeight = 640;
        private float ratio;
        public PhysicsLineWindow(string data = "", bool isJson = true, float ratio = 0.42f, float baseHeight = 0,
            Action cancelAction = null, Action<string, string> insertAction = null)
        {
            InitializeComponent();
            // Empty data keeps the insert button; any other value switches to the save and cancel
            // buttons below.
            this.lineTool = new PhysicsLineToolControl(data);
            this.content.Content = this.lineTool;

            // Null data also takes this branch, because data?.Length is then null, and null is not
            // equal to 0.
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
        }

        public void Show()
        {
            // Fixed base size of 830 by 792 scaled by the screen factor; for example, 1.25 gives
            // 1037.5 by 990.
            this.Width = 830 * ScreenUtil.ActialWindowScale;
            this.Height = 792 * ScreenUtil.ActialWindowScale;
            // Starts invisible and 20 units above its final Top; the storyboard moves it down to
            // the original Top while fading to 1 over 0.2 seconds, and the close button appears
            // only after that.
            this.Opacity = 0;
            base.Show();
            this.Activate();
            var top = this.Top;
            this.Top -= 20;
            Storyboard _storyboard = new Storyboard();
            DoubleAnimation windowTopMove = new DoubleAnimation(top-20, top, new Duration(TimeSpan.FromSeconds(0.2)));
            DoubleAnimation windowOpacity = new DoubleAnimation(0,1, new Duration(TimeSpan.FromSeconds(0.2)));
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
            // Runs the cancel callback without animating or closing the window.
            this.CancelAction?.Invoke();
        }

        private void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            closeStory.Begin(this, true);
        }

        private void BtnInsertClick(object sender, RoutedEventArgs e)
        {
            // The insert itself happens only after the fade ends, in insertStory's Completed
            // handler.
            insertStory.Begin(this, true);
        }

        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            closeStory.Begin(this, true);
        }

        private void InitStory()
        {
            closeStory = new Storyboard();
            // A 0.15-second fade from 1 to 0; the window closes only when it ends.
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
            // The same animation object is added here, so insertStory also fades the window, using
            // the target and property set just above.
            insertStory.Children.Add(windowOpacity);
            insertStory.Completed += (s, a) =>
            {
                var json = this.lineTool.CreateElementScreenshot();
                // The snapshot JSON is read as SavePhysicsLineInfo only to get Path; InsertAction
                // receives the raw JSON first. Insert closes without calling CancelAction.
                var jobj = JsonConvert.DeserializeObject<SavePhysicsLineInfo>(json);
                this.InsertAction?.Invoke(json, jobj.Path);
                this.Close();
            };
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonDown(e);
                // DragMove throws when the left button is no longer pressed; the exception is
                // logged and the drag is skipped.
                DragMove();
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("PhysicsLineWindow Window_MouseLeftButtonDown Error: " + ex?.ToString());
            }
        }
    }
}
