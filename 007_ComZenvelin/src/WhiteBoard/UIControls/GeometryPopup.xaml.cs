/*
 * A window that hosts the geometry menu, with one instance per main-window handle kept in a static
 * dictionary; GetGeometryPopupWindow creates an instance on demand and Closed removes it. As an
 * IUnTurbo, it reports its own bounds, in whiteboard coordinates, as its only UnTurboRegion. It
 * publishes UnturboWinChangeEventData on activation, deactivation, mouse-up and visibility
 * changes. Its size scales from 330×291 by DpiUtil.ActialWindowScale, and its position is kept as
 * fractions of the actual window size so that display changes keep it in the same relative place.
 */
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Utils;
using EventCore;
using RG.WPF.Toolkit.Base;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Com.Zenvelin.WhiteBoard.UIControls
{
    /// <summary>
    /// GeometryPopup.xaml 的交互逻辑
    /// </summary>
    public partial class GeometryPopup : Window, IUnTurbo
    {
        private static readonly object lockObj = new object();
        /// <summary>
        /// Keyed by the main window's handle; lockObj guards the check-and-create step.
        /// </summary>
        private static Dictionary<IntPtr, GeometryPopup> instanceDict = new Dictionary<IntPtr, GeometryPopup>();


        private WhiteBoardCanvas MyOwner;

        /// <summary>
        /// Always Empty; assignments are ignored.
        /// </summary>
        public Rect TurboRegion
        {
            get
            {
                return Rect.Empty;
            }
            set
            {
            }
        }
        /// <summary>
        /// Maps this window's top-left and bottom-right corners through screen coordinates into
        /// MyOwner's space; assignments are ignored.
        /// </summary>
        public List<Rect> UnTurboRegions
        {
            get
            {
                var pt = MyOwner.PointFromScreen(this.PointToScreen(new Point(0, 0)));

                var pt1 = MyOwner.PointFromScreen(this.PointToScreen(new Point(this.ActualWidth, this.ActualHeight)));
                return new List<Rect>() { new Rect(pt, pt1) };
            }
            set
            {
            }
        }

        /// <summary>
        /// Returns null when there is no main window. It creates an instance only when a canvas is
        /// given; otherwise it returns the registered instance or null. A canvas passed when an
        /// instance already exists is ignored.
        /// </summary>
        public static GeometryPopup GetGeometryPopupWindow(WhiteBoardCanvas whiteBoardCanvas)
        {
            if (Application.Current.MainWindow == null) return null;
            var hwnd = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;
            lock (lockObj)
            {
                if (instanceDict == null)
                {
                    instanceDict = new Dictionary<IntPtr, GeometryPopup>();
                }
                if (!instanceDict.ContainsKey(hwnd) && whiteBoardCanvas != null)
                {
                    instanceDict[hwnd] = new GeometryPopup(whiteBoardCanvas);
                }
            }
            if (instanceDict.ContainsKey(hwnd))
            {
                return instanceDict[hwnd];
            }
            return null;
        }

        /// <summary>
        /// Top and Left as fractions of DpiUtil.ActualWindowSize. For example, Top 270 in a height
        /// of 1080 gives 0.25, and after a change to a height of 1440 the window is placed at Top
        /// 360.
        /// </summary>
        private double topRate = 1;
        private double leftRate = 1;

        public GeometryPopup(WhiteBoardCanvas whiteBoardCanvas)
        {
            InitializeComponent();
            // Unsubscribed in the Closed handler.
            DpiUtil.DisplaySettingsChanged += DpiUtil_DisplaySettingsChanged;
            Width = 330 * DpiUtil.ActialWindowScale;
            Height = 291 * DpiUtil.ActialWindowScale;
            Tools_GeometryTools.WhiteBoardCanvas = whiteBoardCanvas;
            Closed += GeometryPopup_Closed;
            Loaded += GeometryPopup_Loaded;
            Activated += GeometryPopup_Activated;
            Deactivated += GeometryPopup_Deactivated;
            this.PreviewMouseUp += GeometryPopup_PreviewMouseUp;
            this.IsVisibleChanged += GeometryPopup_IsVisibleChanged;
            MyOwner = whiteBoardCanvas;
        }
        private void GeometryPopup_Loaded(object sender, RoutedEventArgs e)
        {
            topRate = Top / DpiUtil.ActualWindowSize.Height;
            leftRate = Left / DpiUtil.ActualWindowSize.Width;
        }

        private void DpiUtil_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Width = 330 * DpiUtil.ActialWindowScale;
            Height = 291 * DpiUtil.ActialWindowScale;
            Top = DpiUtil.ActualWindowSize.Height * topRate;
            Left = DpiUtil.ActualWindowSize.Width * leftRate;
        }

        /// <summary>
        /// Removes the entry for the current main window and unsubscribes from display changes only
        /// when that entry exists.
        /// </summary>
        private void GeometryPopup_Closed(object sender, EventArgs e)
        {
            var hwnd = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).
                Handle;
            if (instanceDict.ContainsKey(hwnd))
            {
                instanceDict.Remove(hwnd);
                DpiUtil.DisplaySettingsChanged -= DpiUtil_DisplaySettingsChanged;
            }
        }
        private void GeometryPopup_Deactivated(object sender, EventArgs e)
        {
            EventBus.Instance.TriggerAction(new UnturboWinChangeEventData()
            {
                ChangeObj = this,
                WinChangeType = ChangeType.DeActive
            });
        }
        private void GeometryPopup_Activated(object sender, EventArgs e)
        {
            Console.WriteLine("GeometryPopup_Activated");
            EventBus.Instance.TriggerAction(new UnturboWinChangeEventData()
            {
                ChangeObj = this,
                WinChangeType = ChangeType.Visable
            });
        }

        private void GeometryPopup_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            EventBus.Instance.TriggerAction(new UnturboWinChangeEventData()
            {
                ChangeObj = this,
                WinChangeType = ChangeType.Hidden
            });
        }

        /// <summary>
        /// Both branches publish the same VisibilityChange event.
        /// </summary>
        private void GeometryPopup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                EventBus.Instance.TriggerAction(new UnturboWinChangeEventData()
                {
                    ChangeObj = this,
                    WinChangeType = ChangeType.VisibilityChange
                });
            }
            else
            {
                EventBus.Instance.TriggerAction(new UnturboWinChangeEventData()
                {
                    ChangeObj = this,
                    WinChangeType = ChangeType.VisibilityChange
                });
            }
        }

        /// <summary>
        /// DragMove returns only after the button is released, so the rates are recomputed from the
        /// final position.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
            topRate = Top / DpiUtil.ActualWindowSize.Height;
            leftRate = Left / DpiUtil.ActualWindowSize.Width;
        }
    }
}
