/*
 * A floating, draggable pen-settings window linked to an optional whiteboard canvas. The window
 * registers itself as the canvas's PenSetting and hides while the canvas reports split view. Its
 * position is kept as fractions of DpiUtil.ActualWindowSize, taken on load and after each drag.
 * When display settings change, it is resized by the scale factor and placed at the same
 * fractions. It closes when its owner closes or hides, and OnClosed removes the subscriptions and
 * clears the canvas link.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary> 画笔设置窗口业务逻辑 </summary>
    public partial class PenSettingWindow : Window
    {
        /// <summary>
        /// When null, canvas registration and split-view hiding are skipped.
        /// </summary>
        private WhiteBoardCanvas ownerCanvas = null;

        /// <summary>
        /// Top divided by the screen height; for example, Top 540 over height 1080 gives 0.5, so
        /// Top becomes 720 after a change to height 1440.
        /// </summary>
        private double topRate = 1;

        private double leftRate = 1;

        /// <summary> 构造函数 </summary>
        public PenSettingWindow(WhiteBoardCanvas whiteBoardCanvas = null)
        {
            InitializeComponent();

            Height = 359 * DpiUtil.ActialWindowScale;
            Width = 255 * DpiUtil.ActialWindowScale;


            ownerCanvas = whiteBoardCanvas;
            if (ownerCanvas != null)
            {
                ownerCanvas.SplitViewBeginChanged += OwnerCanvas_SplitViewBeginChanged;
                ownerCanvas.PenSetting = this;
            }

            Loaded += (ss, ee) =>
            {
                if (Owner != null)
                {
                    Owner.Closed += (sss, eee) =>
                    {
                        Close();
                    };
                    Owner.IsVisibleChanged += (ssss, eeee) =>
                    {
                        // Closes only when visibility goes from true to false.
                        if (!(bool)eeee.NewValue && (bool)eeee.OldValue)
                        {
                            Close();
                        }
                    };
                }
                penSettingControl.BtnClose.Visibility = Visibility.Visible;
                penSettingControl.BtnZhiDing.Visibility = Visibility.Hidden;

                topRate = Top / DpiUtil.ActualWindowSize.Height;
                leftRate = Left / DpiUtil.ActualWindowSize.Width;
            };

            DpiUtil.DisplaySettingsChanged += DpiUtil_DisplaySettingsChanged;
        }

        private void OwnerCanvas_SplitViewBeginChanged(bool inSplitView)
        {
            if (inSplitView)
            {
                Visibility = Visibility.Hidden;
            }
            else
            {
                Visibility = Visibility.Visible;
            }
        }

        private void DpiUtil_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Height = 359 * DpiUtil.ActialWindowScale;
            Width = 255 * DpiUtil.ActialWindowScale;
            Top = DpiUtil.ActualWindowSize.Height * topRate;
            Left = DpiUtil.ActualWindowSize.Width * leftRate;
        }

        /// <summary> 鼠标点击 </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // DragMove returns once the button is released, so the rates below record where the
            // window was dropped.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
            base.OnMouseLeftButtonDown(e);

            topRate = Top / DpiUtil.ActualWindowSize.Height;
            leftRate = Left / DpiUtil.ActualWindowSize.Width;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Unsubscribing from the static event stops it from reaching this closed window.
            DpiUtil.DisplaySettingsChanged -= DpiUtil_DisplaySettingsChanged;
            if (ownerCanvas != null)
            {
                ownerCanvas.SplitViewBeginChanged -= OwnerCanvas_SplitViewBeginChanged;
                ownerCanvas.PenSetting = null;
            }
        }
    }
}
