/*
 * Routes messages between the event bus and the app's transports, and shows a banner window on
 * request. Init registers three bus handlers once: MQTT events go to MsgInterfaces, named-pipe
 * events go to PipeInterfaces, and id 26 shows the banner. UnInit removes the same three handlers.
 * The send methods wrap a message type and text in a ModuleEventData and trigger it on the bus.
 * Instances() creates one shared instance on first use and returns it on every later call.
 */
using Com.Zenvelin.MQTTInteraction;
using Com.Zenvelin.MQTTInteraction.Model;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.VelriVan.TaskCenter;
using EventCore;
using Newtonsoft.Json;
using Com.Zenvelin.SC.Network.RDEP;
using System;
using System.Collections.Generic;
using Com.Zenvelin.Constant;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.Component.TipWindows;

namespace Com.Zenvelin.VelriVan.MessageCenter
{
    class ModuleMsgTask : MyTask
    {
        /// <summary>
        /// Created on the first call to Instances(). UnInstances() calls Dispose on it but leaves
        /// the field set, so a later Instances() returns the same object.
        /// </summary>
        private static ModuleMsgTask main = null;

        public bool IsDispose { get; } = false;

        public ModuleMsgTask()
        {

        }

        public override void Dispose()
        {
        }

        public override void Init()
        {
            // Returning early means a second Init registers no handler a second time.
            if (IsInit)
                return;
            base.Init();
            EventCore.EventBus.GetInstance().Register<EventCore.EventData<MqttMsg>>(MqttMsgHandler);
            EventCore.EventBus.GetInstance().Register(ModuleMsgType.NamePipeMsg, NamePipeMsgHandler);
            EventCore.EventBus.GetInstance().Register(26L, ShowBannerWin); // 显示banner弹窗
        }

        public override void UnInit()
        {
            // UnInit acts only after Init has run, and removes the three delegates with the same
            // keys Init used.
            if (IsInit)
            {
                base.UnInit();
                EventCore.EventBus.GetInstance().UnRegister<EventCore.EventData<MqttMsg>>(MqttMsgHandler);
                EventCore.EventBus.GetInstance().UnRegister(ModuleMsgType.NamePipeMsg, NamePipeMsgHandler);
                EventCore.EventBus.GetInstance().UnRegister(26L, ShowBannerWin);
            }
        }

        public static ModuleMsgTask Instances()
        {
            if (main == null)
                main = new ModuleMsgTask();
            return main;
        }

        public static bool UnInstances()
        {
            if (main == null)
                return true;
            main.Dispose();
            return true;
        }

        public void SendToken(String token)
        {
            // Logs "***" for any non-blank token and nothing after the prefix otherwise, so the
            // token itself never reaches the log.
            Log.Info("SendToken:" + (string.IsNullOrWhiteSpace(token) ? null : "***"));
            // Serialises to a JSON object with the keys Token, service and port, which
            // SendTokenToModule sends as message type 1.
            var dicInfo = new Dictionary<string, object>()
            {
                {"Token", token },
                {"service", Constants.BaseService },
                {"port", Constants.MqHostPort }
            };
            string data = Newtonsoft.Json.JsonConvert.SerializeObject(dicInfo);
            this.SendTokenToModule(data);
        }

        public void SendTokenToModule(String moduleMsg)
        {
            SendToModel(1L, moduleMsg);
        }

        public void SendUserToModule(String moduleMsg)
        {
            // Logs at most the first 20 characters: a 50-character message logs characters 0–19,
            // and a 5-character one logs all 5. A null or blank message skips Substring entirely.
            Log.Info("SendUserToModule:" + (string.IsNullOrWhiteSpace(moduleMsg) ? null : moduleMsg.Substring(0, Math.Min(20, moduleMsg.Length))));
            SendToModel(3L, moduleMsg);
        }

        public void SendToModel(long msgType, String moduleMsg)
        {
            // Every send path ends here. The type and text travel together in one ModuleEventData,
            // and the bus dispatches it by id.
            EventBus.GetInstance().AsycTriggerId(new ModuleEventData(msgType, moduleMsg));
        }

        private void MqttMsgHandler(object sender, IEventData eventData)
        {
            // Events of any other shape are dropped. Only the MqttMsg content is passed on to
            // MsgInterfaces.
            EventData<MqttMsg> msgEventData = eventData as EventData<MqttMsg>;
            if (msgEventData == null) return;
            MsgInterfaces.Instances().PushMsg(msgEventData.Content);
        }

        private void NamePipeMsgHandler(object sender, IEventData eventData)
        {
            ModuleEventData namePipeData = eventData as ModuleEventData;
            if (namePipeData == null)
                return;
            // The event's EventParams text is what goes down the pipe.
            PipeInterfaces.Instances().SendMsg(namePipeData.EventParams, null, true);
        }

        // 显示
        public void ShowBannerWin(object sender, IEventData eventData)
        {
            // In screen mode a bold tip window is shown in place of the banner, and the method
            // ends there.
            if (GlobalConfig.IsScreen == true)
            {
                TipStoryboardWindow.ShowMsg("存储失败！请去课堂小助“我的资源”中删除多余文件释放空间!",null, 3000, "icon_head_error", 424);
                TipStoryboardWindow.SetFontWeight(FontWeights.Bold);
                return;
            }

            // Without a banner window nothing is shown, and none of the steps below run.
            if (GlobalProperty.Instance.BannerWin == null)
            {
                return;
            }
            // Both branches below start with gridBanner hidden.
            GlobalProperty.Instance.BannerWin.gridBanner.Visibility = Visibility.Collapsed;

            // The event text picks the layout. Any text other than this one fixed string overlays
            // the banner on the main window. That exact string opens a standalone, centred window
            // instead.
            if (!((eventData as ModuleEventData).EventParams.ToString().Equals("更新文件检测云空间")))
            {
                GlobalProperty.Instance.BannerWin.btnCancel.Content = "不再提示";

                // When IsNoRemind is set, the banner is skipped and only the TipWindow further
                // down appears.
                if (GlobalProperty.Instance.BannerWin != null && !GlobalProperty.Instance.IsNoRemind)
                {
                    GlobalProperty.Instance.BannerWin.WindowStartupLocation = WindowStartupLocation.Manual;

                    GlobalProperty.Instance.BannerWin.Owner = GlobalProperty.Instance.MainWindow;

                    // The banner takes the main window's size and position, so its #60000000
                    // background (alpha 0x60 over black) dims the whole main window.
                    GlobalProperty.Instance.BannerWin.Width = GlobalProperty.Instance.MainWindow.ActualWidth;
                    GlobalProperty.Instance.BannerWin.Height = GlobalProperty.Instance.MainWindow.ActualHeight;
                    GlobalProperty.Instance.BannerWin.Top = GlobalProperty.Instance.MainWindow.Top;
                    GlobalProperty.Instance.BannerWin.Left = GlobalProperty.Instance.MainWindow.Left;

                    GlobalProperty.Instance.BannerWin.lb_msg.Visibility = Visibility.Visible;
                    GlobalProperty.Instance.BannerWin.lb_msg2.Visibility = Visibility.Collapsed;
                    GlobalProperty.Instance.BannerWin.gridGoBanner.Visibility = Visibility.Visible;
                    GlobalProperty.Instance.BannerWin.btn_OK.Visibility = Visibility.Visible;
                    GlobalProperty.Instance.BannerWin.btn_GoToDelete.Visibility = Visibility.Collapsed;
                    GlobalProperty.Instance.BannerWin.borderMain.Background = (Brush)new BrushConverter().ConvertFrom("#60000000");
                    GlobalProperty.Instance.BannerWin.WindowState = WindowState.Normal;
                    GlobalProperty.Instance.BannerWin.Show();
                    // Show gives the banner focus, and activating the main window afterwards hands
                    // focus back to it.
                    GlobalProperty.Instance.MainWindow.Activate();
                }

                // A maximised WPF window reports its restored Top and Left, so the banner is
                // pinned to the screen origin instead.
                if (GlobalProperty.Instance.MainWindow.WindowState == WindowState.Maximized)
                {
                    GlobalProperty.Instance.BannerWin.Top = 0d;
                    GlobalProperty.Instance.BannerWin.Left = 0d;
                }

                if (GlobalProperty.Instance.IsNoRemind)
                {
                    TipWindow.Show("剩余云空间不足，请删除不需要的文件释放空间！", GlobalProperty.Instance.MainWindow, 3, true);
                }

            }
            else
            {
                // With no owner, this window is sized and placed on its own rather than following
                // the main window.
                GlobalProperty.Instance.BannerWin.Owner = null;
                GlobalProperty.Instance.BannerWin.Width = 1028;
                GlobalProperty.Instance.BannerWin.Height = 702;
                GlobalProperty.Instance.BannerWin.gridGoBanner.Visibility = Visibility.Visible;
                GlobalProperty.Instance.BannerWin.btnCancel.Content = "取消";
                GlobalProperty.Instance.BannerWin.Show();
                GlobalProperty.Instance.BannerWin.Activate();
                // 514 and 351 are half of 1028 and 702, so the window is centred in the work area.
                // For example, a 1920×1040 work area gives Left 446 and Top 169.
                GlobalProperty.Instance.BannerWin.Left =  SystemParameters.WorkArea.Width / 2 - 514;
                GlobalProperty.Instance.BannerWin.Top =  SystemParameters.WorkArea.Height / 2 - 351;
                // IsUpCloud picks the message and button pair: unset shows lb_msg with btn_OK, and
                // set shows lb_msg2 with btn_GoToDelete.
                if (!GlobalProperty.Instance.UserInfo.IsUpCloud)
                {
                    GlobalProperty.Instance.BannerWin.lb_msg.Visibility = Visibility.Visible;
                    GlobalProperty.Instance.BannerWin.lb_msg2.Visibility = Visibility.Collapsed;
                    GlobalProperty.Instance.BannerWin.borderMain.Background = Brushes.Transparent;
                    GlobalProperty.Instance.BannerWin.btn_OK.Visibility = Visibility.Visible;
                    GlobalProperty.Instance.BannerWin.btn_GoToDelete.Visibility = Visibility.Collapsed;
                }
                else
                {
                    GlobalProperty.Instance.BannerWin.lb_msg2.Visibility = Visibility.Visible;
                    GlobalProperty.Instance.BannerWin.lb_msg.Visibility = Visibility.Collapsed;
                    GlobalProperty.Instance.BannerWin.borderMain.Background = Brushes.Transparent;
                    GlobalProperty.Instance.BannerWin.btn_OK.Visibility = Visibility.Collapsed;
                    GlobalProperty.Instance.BannerWin.btn_GoToDelete.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
