/*
 * Turns a button click into a broadcast command: the clicked button's Tag text becomes the Command
 * of a PicControlEventMsg sent through the event bus, and ControlChecked subscribers are notified
 * afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.AppInteraction.Event;

namespace Com.Zenvelin.AppInteraction.UIControls
{
    /// <summary>
    /// ToolPicControl.xaml 的交互逻辑
    /// </summary>
    public partial class ToolPicControl : UserControl
    {
        public event Action ControlChecked;
        public ToolPicControl()
        {
            InitializeComponent();
        }

        private void BtnClick(object sender, RoutedEventArgs e)
        {
            // Only Button senders are handled; a null Tag would make ToString throw.
            if (sender is Button btn)
            {
                Com.Zenvelin.AppInteraction.Event.PicControlEventMsg pceMsg = new PicControlEventMsg 
                {
                    Command = btn.Tag.ToString(),
                };

                EventCore.EventBus.GetInstance().AsycTriggerAction(pceMsg); //通过事件引擎广播消息

                ControlChecked?.Invoke();
            }
        }
    }
}
