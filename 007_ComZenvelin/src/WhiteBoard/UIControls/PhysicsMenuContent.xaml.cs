/*
 * Provides the content of a menu that sits in a Popup and moves that popup horizontally when the
 * content is shown or hidden. It also turns its return, line-tool and flat-tool buttons into
 * events. Each tool button raises its own event and then ReturnClickEvent, just as the return
 * button does.
 */
using Com.Zenvelin.MateFiles.Pages;
using RG.WPF.Toolkit.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Com.Zenvelin.WhiteBoard.UIControls
{
    /// <summary>
    /// PhysicsMenuContent.xaml 的交互逻辑
    /// </summary>
    public partial class PhysicsMenuContent : UserControl {
        public PhysicsMenuContent() {
            InitializeComponent();
            IsVisibleChanged += PhysicsMenuContent_IsVisibleChanged;
        }

        /// <summary>
        /// If no parent Popup is found, the offset is left as it is.
        /// </summary>
        private void PhysicsMenuContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            var parentPopup = this.TryFindParent<Popup>();
            if (parentPopup != null) {
                // The offset is -129 while the content is visible and -180 when it is hidden.
                if (e.NewValue is bool value && value) {
                    parentPopup.HorizontalOffset = -129;
                } else {
                    parentPopup.HorizontalOffset = -180;
                }
            }
        }

        public delegate void ReturnClickHandler();
        public delegate void LineToolClickHandler();
        public delegate void FlatToolClickHandler();

        public event ReturnClickHandler ReturnClickEvent;
        public event ReturnClickHandler LineToolClickEvent;
        public event ReturnClickHandler FlatToolClickEvent;
        /// <summary>
        /// Handled on PreviewMouseDown, so the event fires on press rather than on a completed
        /// click.
        /// </summary>
        private void btnReturn_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            this.ReturnClickEvent?.Invoke();
        }

        /// <summary>
        /// The tool event is raised before the return event, so handlers for the tool run first.
        /// </summary>
        private void LineTool_Click(object sender, RoutedEventArgs e) {
            this.LineToolClickEvent?.Invoke();
            this.ReturnClickEvent?.Invoke();
        }

        private void FlatTool_Click(object sender, RoutedEventArgs e) {
            this.FlatToolClickEvent?.Invoke();
            this.ReturnClickEvent?.Invoke();
        }
    }
}
