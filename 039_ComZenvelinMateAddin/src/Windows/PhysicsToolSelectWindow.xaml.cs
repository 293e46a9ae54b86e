/*
 * Lets the user pick one of two physics tools and opens the matching window in place of itself. It
 * stores the presentation handle and the cancel and insert callbacks, and shows itself with the
 * same slide-and-fade entry as the tool windows. On a choice, it passes the pick to
 * GernerMethod.SendDotModel, then opens the tool window with empty data and the same callbacks. It
 * makes that window's owner the presentation and then closes itself. The close button only closes
 * this window.
 */
using static Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.MateAddin.Utils;
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.Base;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// PhysicsToolSelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PhysicsToolSelectWindow : Window, IClassToolWindow
    {
        public Action CancelAction;

        public Action<string, string> InsertAction;

        public RoutedEventHandler LineToolClickEvent;

        public RoutedEventHandler FlatToolClickEvent;

        /// <summary>
        /// Handle of the presentation window, used as the owner of each tool window opened here.
        /// </summary>
        public IntPtr pHandel = IntPtr.Zero;

        private IntPtr ownerHandle;

        public PhysicsToolSelectWindow(IntPtr presentationHandle, Action cancelAction = null, Action<string, string> insertAction = null)
        {
            InitializeComponent();
            this.pHandel = presentationHandle;
            this.CancelAction = cancelAction;
            this.InsertAction = insertAction;

            ScreenUtil.UpdateWindowSize(this);
        }

        public void Show()
        {
            this.Opacity = 0;
            base.Show();
            // Slides down from 20 units above the placed Top while fading in over 0.2 seconds; the
            // close button is shown once this ends.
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

        }

        private void Button_close_Click(object sender, RoutedEventArgs e)
        {
            // Closes without invoking CancelAction.
            this.Close();
        }

        private void Button_lineTool_Click(object sender, RoutedEventArgs e)
        {
            GernerMethod.SendDotModel(DotOperaType.PHYSICS_TOOL, new { type = "PhysicsLine", album = 0 });
            // Empty data makes the new window show its insert button; the callbacks are handed on
            // so they outlive this window, which closes right after.
            PhysicsLineWindow physicsLineWindow = new PhysicsLineWindow("", true, 0.42f, 0, this.CancelAction, this.InsertAction);
            physicsLineWindow.Show();
            // Made topmost before the owner is set and released afterwards, so it comes to the
            // front without staying above other windows.
            physicsLineWindow.Topmost = true;
            WindowUtil.SetOwnerHandle(physicsLineWindow, this.pHandel);
            physicsLineWindow.Topmost = false;
            this.Close();
        }

        private void Button_flatTool_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the line tool, with the flat-throw window and its own type name in the
            // reported data.
            GernerMethod.SendDotModel(DotOperaType.PHYSICS_TOOL, new { type = "PhysicsFlatThrow", album = 0 });
            PhysicsThrowWindow physicsThrowWindow = new PhysicsThrowWindow("", true, 0.42f, 0, this.CancelAction, this.InsertAction);
            physicsThrowWindow.Show();
            physicsThrowWindow.Topmost = true;
            WindowUtil.SetOwnerHandle(physicsThrowWindow, this.pHandel);
            physicsThrowWindow.Topmost = false;
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonDown(e);
                // DragMove throws if the left button is not held; the error is logged.
                DragMove();
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("PhysicsToolSelectWindow Window_MouseLeftButtonDown Error: " + ex?.ToString());
            }
        }
    }
}
