/*
 * Routes toast-style notifications to registered NotificationArea instances by name. Show and
 * Close marshal themselves onto the dispatcher captured at type initialisation, then forward to
 * every area whose Name matches; areas join the list through AddArea. The first Show with an empty
 * area name also opens a NotificationsOverlayWindow covering the work area, independent of the
 * application's startup window. The two mute helpers build fixed content and hand it to Show.
 */
using Com.Zenvelin;
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace RG.WPF.Toolkit.Controls.Helper
{
    public static class NotificationManager
    {
        /// <summary>
        /// Captured once in the static constructor: the application dispatcher if an Application
        /// exists, otherwise the dispatcher of the thread that first touches this type.
        /// </summary>
        private static readonly Dispatcher dispatcher;
        /// <summary>
        /// Every registered area; entries are only added here, and several may share a name.
        /// </summary>
        private static readonly List<NotificationArea> areas;
        /// <summary>
        /// Created on the first Show with an empty area name and reused afterwards.
        /// </summary>
        private static NotificationsOverlayWindow window;


        public static void ShowSystemMuted(string areaName = "")
        {
            var content = new NotificationContent
            {
                Title = "",
                Message = "Windows系统已静音",
                IconFont = SR.GetValue("icon_mute")?.ToString() ?? "",
                BackgroundColor = "90000000",
                FontWeight = FontWeights.Normal
            };

            // Both branches reach the same area name when it is empty, since Show defaults
            // areaName to "".
            if (string.IsNullOrEmpty(areaName))
            {
                Show(content);
            }
            else
            {
                Show(content, areaName);
            }

        }



        public static void ShowPlayerMuted(string areaName = "")
        {
            var content = new NotificationContent
            {
                Title = "",
                Message = "播放器已静音",
                IconFont = SR.GetValue("icon_mute")?.ToString() ?? "",
                NotChangeWidth = true,
                BackgroundColor = "90000000",
                FontWeight = FontWeights.Normal
            };

            if (string.IsNullOrEmpty(areaName))
            {
                Show(content);
            }
            else
            {
                Show(content, areaName);
            }

        }




        static NotificationManager()
        {
            areas = new List<NotificationArea>();

            if (dispatcher == null)
            {
                dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            }
        }

        public static void Show(
        object content,
        string areaName = "",
        TimeSpan? expirationTime = null,
        Action onClick = null,
        Action onClose = null)
        {
            try
            {
                if (!dispatcher.CheckAccess())
                {
                    // BeginInvoke queues the call and returns at once, so callers off the UI
                    // thread neither wait nor see exceptions; the re-run call logs them.
                    dispatcher.BeginInvoke((Action)(() => Show(content, areaName, expirationTime, onClick, onClose)));
                    return;
                }

                if (expirationTime == null)
                {
                    expirationTime = TimeSpan.FromSeconds(2); // 默认2s
                }

                //不依赖 StartupUri 窗口.
                if (areaName == string.Empty && window == null)
                {
                    Rect screenArea = System.Windows.SystemParameters.WorkArea;
                    window = new NotificationsOverlayWindow
                    {
                        Left = screenArea.Left,
                        Top = screenArea.Top,
                        Width = screenArea.Width,
                        Height = screenArea.Height
                    };

                    window.Loaded += (ss, ee) => WindowUtil.HideOnAltTab(ss as Window);

                    window.Show();
                }

                // If no area has that name nothing is shown; with duplicate names each matching
                // area shows the same content.
                foreach (var area in areas.Where(a => a.Name == areaName))
                {
                    area.Show(content, expirationTime.Value, onClick, onClose);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown, so a failed notification does not reach
                // the caller.
                LogUtil.Log.Error(ex);
            }
        }

        public static void Close(object content = null, string areaName = "")
        {
            try
            {
                if (!dispatcher.CheckAccess())
                {
                    dispatcher.BeginInvoke(
                        (Action)(() => Close(content, areaName)));

                    return;
                }

                if (areas == null)
                    return;

                // Matching uses the same name rule as Show, so content shown in an area is closed
                // by passing the same areaName.
                foreach (var area in areas.Where(a => a.Name == areaName))
                {
                    area.Close(content);
                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Adds without checking for duplicates; an area added twice receives each Show twice.
        /// </summary>
        internal static void AddArea(NotificationArea area)
        {
            areas.Add(area);
        }
    }
}
