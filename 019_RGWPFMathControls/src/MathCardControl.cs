using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CefSharp.Wpf;
using Com.Zenvelin.Constant;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Math.Controls.Model;

namespace RG.WPF.Math.Controls
{
    /// <summary>
    /// 网络画板卡片：浏览器中显示 BaseUrl/netpad/index.html?fileID=..&amp;code=.. 的画板，右上角的展开按钮引发ExpandButtonClick
    /// </summary>
    public class MathCardControl : UserControl, IDisposable
    {
        readonly ILog log = LogManager.GetLogger(typeof(MathCardControl));
        private readonly ChromiumWebBrowser browser = new ChromiumWebBrowser();
        private readonly SaveMathInfo info;

        /// <summary>
        /// 展开按钮点击事件
        /// </summary>
        public event RoutedEventHandler ExpandButtonClick;

        public string Id { get; set; } = Guid.NewGuid().ToString();

        /// <param name="code">网络画板访问码</param>
        /// <param name="fileID">画板文件ID</param>
        /// <param name="name">画板名称</param>
        public MathCardControl(string code, int fileID, string name)
        {
            Width = 444;
            Height = 364;
            info = new SaveMathInfo(code, fileID) { Name = name };
            Button expand = new Button
            {
                Content = "展开",
                Width = 60,
                Margin = new Thickness(8),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Style = new ResourceDictionary { Source = new Uri("pack://application:,,,/RG.WPF.Math.Controls;component/Styles/ButtonStyle.xaml") }["button_insert_into_style"] as Style
            };
            expand.Click += (s, e) => ExpandButtonClick?.Invoke(this, e);
            Grid grid = new Grid();
            grid.Children.Add(browser);
            grid.Children.Add(expand);
            Content = grid;
            SetInfo(info);
        }

        /// <summary>
        /// 换成另一画板或访问码，重新加载页面
        /// </summary>
        public void SetInfo(SaveMathInfo saveInfo)
        {
            info.Code = saveInfo.Code;
            info.FileID = saveInfo.FileID;
            browser.Address = Constants.BaseUrl + "/netpad/index.html?fileID=" + info.FileID + "&code=" + info.Code;
        }

        public object GetInfo()
        {
            info.Id = Id;
            return info;
        }

        /// <summary>
        /// 截图存到 mirror\Id.png，返回 SaveMathInfo 的 Json（Path 为截图路径）
        /// </summary>
        public string CreateElementScreenshot()
        {
            try
            {
                Size size = new Size(System.Math.Ceiling(ActualWidth > 0 ? ActualWidth : Width), System.Math.Ceiling(ActualHeight > 0 ? ActualHeight : Height));
                Measure(size);
                Arrange(new Rect(size));
                RenderTargetBitmap bmp = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Default);
                bmp.Render(this);
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));
                string mirrorDir = Path.Combine(Constants.BaseFolder, "mirror");
                Directory.CreateDirectory(mirrorDir);
                using (var fs = File.Create(Path.Combine(mirrorDir, Id + ".png")))
                {
                    encoder.Save(fs);
                    info.Path = fs.Name;
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
            return JsonConvert.SerializeObject(GetInfo());
        }

        public void Dispose()
        {
            browser.Dispose();
        }
    }
}
