using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using RG.WPF.Toolkit.Controls.Helper;
using RG.WPF.Toolkit.Model;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// 通知区域：NotificationManager 按 Name 把通知送到这里，每条通知到期、被点击或被关闭时移除。
    /// 未命名的区域(Name 为空)是默认区域
    /// </summary>
    public class NotificationArea : ItemsControl
    {
        private readonly Dictionary<ContentControl, Action> closers = new Dictionary<ContentControl, Action>();

        public NotificationArea()
        {
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
            // Registered once per area, since the manager does not de-duplicate.
            NotificationManager.AddArea(this);
        }

        /// <summary>
        /// Shows the content until expirationTime passes or it is clicked. A click runs onClick and
        /// then closes; every close runs onClose once.
        /// </summary>
        public void Show(object content, TimeSpan expirationTime, Action onClick, Action onClose)
        {
            var card = new ContentControl { Content = content is NotificationContent notice ? CreateView(notice) : content, Tag = content, Margin = new Thickness(0, 4, 0, 4) };
            var timer = new DispatcherTimer { Interval = expirationTime };
            void close()
            {
                timer.Stop();
                if (closers.Remove(card))
                {
                    Items.Remove(card);
                    onClose?.Invoke();
                }
            }
            card.MouseLeftButtonUp += (s, e) =>
            {
                onClick?.Invoke();
                close();
            };
            closers[card] = close;
            timer.Tick += (s, e) => close();
            Items.Add(card);
            timer.Start();
        }

        /// <summary>
        /// Closes the notices showing this content, or all of them when content is null.
        /// </summary>
        public void Close(object content)
        {
            foreach (var card in closers.Keys.Where(c => content == null || Equals(c.Tag, content)).ToList())
            {
                closers[card]();
            }
        }

        private static FrameworkElement CreateView(NotificationContent notice)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            if (!string.IsNullOrEmpty(notice.IconPath))
            {
                panel.Children.Add(new Image
                {
                    Source = new BitmapImage(new Uri(notice.IconPath, UriKind.RelativeOrAbsolute)),
                    Width = notice.IconWidth,
                    Height = notice.IconHeight,
                    Margin = new Thickness(0, 0, 10, 0)
                });
            }
            else if (!string.IsNullOrEmpty(notice.IconFont))
            {
                panel.Children.Add(new TextBlock { Text = notice.IconFont, Foreground = Brushes.White, FontSize = 20, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) });
            }
            var texts = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            if (!string.IsNullOrEmpty(notice.Title))
            {
                texts.Children.Add(new TextBlock { Text = notice.Title, Foreground = Brushes.White, FontWeight = FontWeights.Bold });
            }
            texts.Children.Add(new TextBlock
            {
                Text = notice.Message,
                Foreground = Brushes.White,
                FontSize = 16,
                FontWeight = notice.FontWeight,
                TextWrapping = notice.NotChangeWidth ? TextWrapping.NoWrap : TextWrapping.Wrap
            });
            panel.Children.Add(texts);

            string color = notice.BackgroundColor ?? "90000000";
            return new Border
            {
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color.StartsWith("#") ? color : "#" + color)),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(20, 10, 20, 10),
                Width = notice.Width,
                Height = notice.Height,
                Child = panel
            };
        }
    }
}
