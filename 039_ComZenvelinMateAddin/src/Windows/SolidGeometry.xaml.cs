/*
 * Provides a draggable picker for inserting a cube, cylinder or cone. The constructor scales the
 * layout and prebuilds a 0.3 s fade-out that closes the window when it finishes. It also keeps the
 * optional callbacks and the presentation window handle. Each shape button records a ThreeD dot
 * event, starts the fade-out, and opens a GeometryWindow of that type owned by the presentation
 * handle. That window's insert event passes its JSON info and its "Path" value to InsertAction,
 * and its close event calls CancelAction. Either event then closes the geometry window.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Com.Zenvelin.Utils;
using RG.WPF.SolidGeometry;
using RG.WPF.SolidGeometry.Constans;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// SolidGeometry.xaml 的交互逻辑
    /// </summary>
    public partial class SolidGeometry : Window
    {
        /// <summary>
        /// Built once and reused by the close button and every shape button. Its Completed handler
        /// closes, rather than hides, this window.
        /// </summary>
        private Storyboard closeStory;
        private Storyboard showStory;
        /// <summary>
        /// Receives the geometry window's raw JSON info and the "Path" value read from it. It may
        /// be null and is invoked with ?..
        /// </summary>
        private Action<string, string> InsertAction;
        private Action CancelAction;
        /// <summary>
        /// Native handle of the presentation window, later set as the geometry window's owner.
        /// </summary>
        private IntPtr ParentOwner;

        public SolidGeometry(IntPtr presentationHandle, Action cancelAction = null, Action<string, string> insertAction = null)
        {
            this.InitializeComponent();
            // Scales the base width 280 by the screen factor, so a factor of 1.5 gives 420.
            viewbox.Width = 280 * ScreenUtil.ActialWindowScale;
            MouseLeftButtonDown += SolidGeometry_MouseLeftButtonDown;
            closeStory = new Storyboard();
            DoubleAnimation da = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.3)));
            closeStory.Children.Add(da);
            Storyboard.SetTarget(da, this);
            Storyboard.SetTargetProperty(da, new PropertyPath("(UIElement.Opacity)"));
            this.CancelAction = cancelAction;
            this.InsertAction = insertAction;
            ParentOwner = presentationHandle;

            closeStory.Completed += delegate
            {
                Close();
            };
        }
        public void Show()
        {
            // Opacity is zeroed before base.Show so the window does not appear fully opaque before
            // the fade-in begins.
            Opacity = 0;
            base.Show();
            // Top is read after base.Show, so the slide ends where the window was placed. For Top
            // = 300 it animates from 280 to 300 while fading from 0 to 1.
            var top = this.Top;
            Storyboard enterStory = new Storyboard();
            DoubleAnimation da = new DoubleAnimation(top - 20, top, new Duration(TimeSpan.FromSeconds(0.3)));
            DoubleAnimation da2 = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));
            enterStory.Children.Add(da);
            enterStory.Children.Add(da2);
            Storyboard.SetTarget(da, this);
            Storyboard.SetTarget(da2, this);
            Storyboard.SetTargetProperty(da2, new PropertyPath("(UIElement.Opacity)"));
            Storyboard.SetTargetProperty(da, new PropertyPath("(Window.Top)"));
            enterStory.Begin(this, true);
        }
        private void SolidGeometry_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is down, which this handler guarantees.
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            closeStory.Begin(this, true);
        }

        private void btnCube_Click(object sender, RoutedEventArgs e)
        {
            GernerMethod.SendDotModel(DotOperaType.ThreeD, new object[] { "cube", 0 });
            // The picker fades out and closes itself 0.3 s later, while the geometry window it
            // opens stays up.
            closeStory.Begin(this, true);
            this.ShowGeometryWindow("", GeometryType.Cube);
        }
        private void btnCylinder_Click(object sender, RoutedEventArgs e)
        {
            GernerMethod.SendDotModel(DotOperaType.ThreeD, new object[] { "cylinder", 0 });
            closeStory.Begin(this, true);
            this.ShowGeometryWindow("", GeometryType.Cylinder);
        }
        private void btnCone_Click(object sender, RoutedEventArgs e)
        {
            GernerMethod.SendDotModel(DotOperaType.ThreeD, new object[] { "cone", 0 });
            closeStory.Begin(this, true);
            this.ShowGeometryWindow("", GeometryType.Cone);
        }

        private void ShowGeometryWindow(string data, GeometryType type)
        {
            var win = new GeometryWindow(data, type);
            win.InsertClick += (s, e) =>
            {
                // Empty info is ignored and the geometry window stays open.
                if (string.IsNullOrEmpty(e.Info)) return;
                // Info is parsed as a JSON object, and its "Path" entry is passed alongside the
                // untouched JSON string.
                var da = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(e.Info);
                InsertAction?.Invoke(e.Info, da["Path"].ToString());
                win.Close();
            };
            win.CloseClick += (s, e) =>
            {
                CancelAction?.Invoke();
                win.Close();
            };

            // The window is shown topmost so it appears in front. After its owner is set to the
            // presentation handle, topmost is cleared.
            win.ShowInTaskbar = false;
            win.Topmost = true;
            win.Show();
            IntPtr helperHandle = new WindowInteropHelper(win).Handle;
            WindowUtil.SetOwnerHandle(win, ParentOwner);
            win.Topmost = false;
        }
    }
}
