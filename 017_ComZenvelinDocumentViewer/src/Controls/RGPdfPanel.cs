using Com.Zenvelin.DocumentViewer.Models;
using Com.Zenvelin.DocumentViewer.Virtuallizing;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Com.Zenvelin.DocumentViewer.Controls
{
    /// <summary>
    /// PDF 渲染与滚动面板。页面按 PDFViewer.RowPageBounds 逐行排列：每行水平居中，自上而下，
    /// 整体按 CurrentZoom 缩放；只为可见的页创建图片，图片由 VirtualizingCollection 按需渲染。
    /// 水平偏移以内容居中时为0（与白板的漫游矩阵一致），垂直偏移从文档顶部算起。
    /// </summary>
    public class RGPdfPanel : UserControl
    {
        /// <summary>
        /// 当前页变化（页码从1开始）
        /// </summary>
        public static readonly RoutedEvent PageIndexChangedEvent = EventManager.RegisterRoutedEvent("PageIndexChanged",
            RoutingStrategy.Bubble, typeof(EventHandler<PageIndexChangedEventArgs>), typeof(RGPdfPanel));

        /// <summary>
        /// 滚动或缩放
        /// </summary>
        public static readonly RoutedEvent PageRoamingEvent = EventManager.RegisterRoutedEvent("PageRoaming",
            RoutingStrategy.Bubble, typeof(EventHandler<PageRoamingEventArgs>), typeof(RGPdfPanel));

        private readonly PDFViewer viewer;
        private readonly ScrollViewer scrollViewer;
        private readonly Canvas canvas;
        private readonly Dictionary<int, Image> pageImages = new Dictionary<int, Image>();
        private readonly DispatcherTimer renderTimer;
        private IItemsProvider<IList<PDFImageInfo>> itemsProvider;
        private VirtualizingCollection imageInfos;
        private PdfDocument document;
        private EventHandler<int> exportPage;
        private volatile bool isExporting;
        private DocumentType documentType;
        private ZoomType zoomType;
        private double[] rowTops;
        private int[] rowFirstPages;
        private double contentWidth;
        private int currentPage;
        private double gotoOffset = double.NaN;

        public RGPdfPanel(PDFViewer viewer)
        {
            this.viewer = viewer;
            this.canvas = new Canvas { Width = 0, Height = 0 };
            this.scrollViewer = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
                VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
                Content = this.canvas
            };
            this.Content = this.scrollViewer;
            this.scrollViewer.ScrollChanged += OnScrollChanged;
            this.SizeChanged += (s, e) => ApplyZoomType(this.zoomType);
            // 缩放停下后才按新的大小重新渲染
            this.renderTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            this.renderTimer.Tick += (s, e) =>
            {
                this.renderTimer.Stop();
                RefreshVisiblePages(true);
            };
        }

        public ScrollViewer ScrollViewer { get { return this.scrollViewer; } }

        public double CurrentZoom { get; private set; } = 1;

        private double ViewportWidth { get { return this.scrollViewer.ViewportWidth > 0 ? this.scrollViewer.ViewportWidth : this.ActualWidth; } }

        private double ViewportHeight { get { return this.scrollViewer.ViewportHeight > 0 ? this.scrollViewer.ViewportHeight : this.ActualHeight; } }

        #region 加载

        public void Load(PdfDocument document, ZoomType zoomType, EventHandler<int> exportPage, DocumentType documentType)
        {
            this.Unload();
            this.document = document;
            this.exportPage = exportPage;
            this.LoadProvider(new PdfImagesProvider(document, RequestExport), zoomType, documentType);
        }

        public void LoadWord(ZoomType zoomType, IItemsProvider<IList<PDFImageInfo>> imageProvider, DocumentType documentType)
        {
            this.Unload();
            this.LoadProvider(imageProvider, zoomType, documentType);
        }

        private void LoadProvider(IItemsProvider<IList<PDFImageInfo>> provider, ZoomType zoomType, DocumentType documentType)
        {
            this.itemsProvider = provider;
            this.documentType = documentType;
            this.zoomType = zoomType;
            if (provider.Settings == null)
            {
                provider.Settings = new PdfPageSettings(this.viewer.TotalPages, this.viewer.ViewType, this.viewer.HorizontalMargin,
                    this.viewer.PageMargin, this.viewer.Rotation, 1, documentType);
            }
            this.UpdateDocument();
            this.ApplyZoomType(zoomType);
            this.CreateNewItemsSource();
            this.GotoPage(1);
        }

        /// <summary>
        /// 按 PDFViewer 的行边界重新计算各行位置
        /// </summary>
        public void UpdateDocument()
        {
            var rows = this.viewer.RowPageBounds;
            if (this.itemsProvider == null || rows == null)
            {
                return;
            }
            this.rowTops = new double[rows.Length + 1];
            this.rowFirstPages = new int[rows.Length];
            int page = 0;
            for (int i = 0; i < rows.Length; i++)
            {
                this.rowTops[i + 1] = this.rowTops[i] + rows[i].SizeIncludingOffset.Height;
                this.rowFirstPages[i] = page;
                page += (i == 0 && this.viewer.ViewType == ViewType.BookView) ? 1 : this.viewer.PagePerRow;
            }
            this.contentWidth = rows.Length == 0 ? 0 : rows.Max(r => r.SizeIncludingOffset.Width);
            this.SetZoom(this.CurrentZoom);
        }

        /// <summary>
        /// 标记所有页需要重新渲染，稍后刷新可见页
        /// </summary>
        public void UpdateItemsImages()
        {
            this.imageInfos?.CleanUpAllImges();
            this.renderTimer.Stop();
            this.renderTimer.Start();
        }

        /// <summary>
        /// 按当前页数重建页面图片集合
        /// </summary>
        public void CreateNewItemsSource()
        {
            if (this.itemsProvider == null)
            {
                return;
            }
            this.ClearImages();
            this.imageInfos = new VirtualizingCollection(this.itemsProvider, 1, TimeSpan.FromSeconds(30), this.itemsProvider.FetchCount(), this.documentType);
            this.itemsProvider.ImageInfos = this.imageInfos;
            this.RefreshVisiblePages(true);
        }

        public void Unload()
        {
            this.renderTimer.Stop();
            this.ClearImages();
            this.imageInfos?.CleanUpAllItems();
            this.imageInfos = null;
            this.itemsProvider = null;
            this.document = null;
            this.exportPage = null;
            this.rowTops = null;
            this.rowFirstPages = null;
            this.currentPage = 0;
            this.canvas.Width = 0;
            this.canvas.Height = 0;
            this.scrollViewer.ScrollToHorizontalOffset(0);
            this.scrollViewer.ScrollToVerticalOffset(0);
        }

        private void ClearImages()
        {
            this.canvas.Children.Clear();
            this.pageImages.Clear();
        }

        /// <summary>
        /// 分步加载时请求导出尚不存在的页（一次一批，在后台线程调用 ExportPage）
        /// </summary>
        private void RequestExport(int page)
        {
            var handler = this.exportPage;
            if (handler == null || this.isExporting)
            {
                return;
            }
            this.isExporting = true;
            Task.Run(() =>
            {
                try
                {
                    handler(this.viewer, page);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                finally
                {
                    this.isExporting = false;
                }
            });
        }

        #endregion

        #region 布局

        private int RowCount { get { return this.rowFirstPages == null ? 0 : this.rowFirstPages.Length; } }

        private int PageCount { get { return this.itemsProvider == null ? 0 : Math.Min(this.itemsProvider.PageSizes.Count, this.itemsProvider.FetchCount()); } }

        private int LastPageOfRow(int row)
        {
            return Math.Min(row + 1 < this.RowCount ? this.rowFirstPages[row + 1] : int.MaxValue, this.PageCount) - 1;
        }

        private int RowOfPage(int page)
        {
            int row = Array.BinarySearch(this.rowFirstPages, page);
            return row >= 0 ? row : ~row - 1;
        }

        /// <summary>
        /// 页面在画布上的位置（已缩放）
        /// </summary>
        private Rect GetPageRect(int page)
        {
            int row = this.RowOfPage(page);
            var sizes = this.itemsProvider.PageSizes;
            var rowWidth = this.viewer.RowPageBounds[row].SizeIncludingOffset.Width;
            double x = (this.canvas.Width / this.CurrentZoom - rowWidth) / 2;
            for (int i = this.rowFirstPages[row]; i < page; i++)
            {
                x += sizes[i].Width + this.viewer.HorizontalMargin;
            }
            double y = this.rowTops[row] + this.viewer.PageMargin.Top;
            return new Rect(x * this.CurrentZoom, y * this.CurrentZoom, sizes[page].Width * this.CurrentZoom, sizes[page].Height * this.CurrentZoom);
        }

        private void SetZoom(double zoom)
        {
            if (this.rowTops == null || zoom <= 0 || double.IsNaN(zoom) || double.IsInfinity(zoom))
            {
                return;
            }
            bool changed = zoom != this.CurrentZoom;
            this.CurrentZoom = zoom;
            this.canvas.Width = Math.Max(this.contentWidth * zoom, this.ViewportWidth);
            this.canvas.Height = this.rowTops[this.RowCount] * zoom;
            if (this.itemsProvider.Settings != null)
            {
                this.itemsProvider.Settings.ZoomFactor = zoom;
            }
            if (changed)
            {
                this.imageInfos?.CleanUpAllImges();
                this.renderTimer.Stop();
                this.renderTimer.Start();
            }
            this.RefreshVisiblePages(false);
        }

        /// <summary>
        /// 为可见页创建或移动图片，移除不可见页的图片；render 为 true 时渲染需要更新的页
        /// </summary>
        private void RefreshVisiblePages(bool render)
        {
            if (this.imageInfos == null || this.RowCount == 0)
            {
                return;
            }
            double top = this.scrollViewer.VerticalOffset, bottom = top + this.ViewportHeight;
            var visible = new List<int>();
            for (int row = 0; row < this.RowCount; row++)
            {
                if (this.rowTops[row + 1] * this.CurrentZoom > top && this.rowTops[row] * this.CurrentZoom < bottom)
                {
                    for (int page = this.rowFirstPages[row]; page <= this.LastPageOfRow(row); page++)
                    {
                        visible.Add(page);
                    }
                }
            }
            foreach (var page in this.pageImages.Keys.Except(visible).ToList())
            {
                this.canvas.Children.Remove(this.pageImages[page]);
                this.pageImages.Remove(page);
            }
            if (visible.Count == 0)
            {
                return;
            }
            this.imageInfos.SetRenderRange(visible.First(), visible.Last());
            foreach (var page in visible)
            {
                // 读取集合会渲染 NeedUpdate 的页；缩放过程中只读已有的图片
                var info = render ? this.imageInfos[page]?.FirstOrDefault() : null;
                if (info == null && this.imageInfos.Items.ContainsKey(page))
                {
                    info = this.imageInfos.Items[page]?.FirstOrDefault();
                }
                Image image;
                if (!this.pageImages.TryGetValue(page, out image))
                {
                    image = new Image { Stretch = System.Windows.Media.Stretch.Fill };
                    image.SetBinding(Image.SourceProperty, new Binding("ImageSource") { Source = info });
                    this.pageImages[page] = image;
                    this.canvas.Children.Add(image);
                }
                var rect = this.GetPageRect(page);
                Canvas.SetLeft(image, rect.X);
                Canvas.SetTop(image, rect.Y);
                image.Width = rect.Width;
                image.Height = rect.Height;
                if (info != null)
                {
                    info.ActualWidth = rect.Width;
                    info.ActualHeight = rect.Height;
                }
            }
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.imageInfos == null)
            {
                return;
            }
            this.RefreshVisiblePages(!this.renderTimer.IsEnabled);
            this.UpdateCurrentPage();
            this.RaiseEvent(new PageRoamingEventArgs(PageRoamingEvent, this)
            {
                Offset = new Point(this.GetPanelHorizontalOffset(), this.GetPanelVerticalOffset()),
                ZoomValue = this.CurrentZoom
            });
        }

        /// <summary>
        /// 可见高度最大的一行的第一页为当前页；刚跳转到的位置保持跳转的页
        /// </summary>
        private void UpdateCurrentPage()
        {
            double top = this.scrollViewer.VerticalOffset, bottom = top + this.ViewportHeight;
            if (Math.Abs(top - this.gotoOffset) < 1)
            {
                return;
            }
            this.gotoOffset = double.NaN;
            int bestRow = -1;
            double bestHeight = 0;
            for (int row = 0; row < this.RowCount; row++)
            {
                var height = Math.Min(bottom, this.rowTops[row + 1] * this.CurrentZoom) - Math.Max(top, this.rowTops[row] * this.CurrentZoom);
                if (height > bestHeight)
                {
                    bestHeight = height;
                    bestRow = row;
                }
            }
            if (bestRow >= 0)
            {
                this.SetCurrentPage(this.rowFirstPages[bestRow] + 1);
            }
        }

        private void SetCurrentPage(int pageNumber)
        {
            if (pageNumber == this.currentPage)
            {
                return;
            }
            var args = new PageIndexChangedEventArgs(PageIndexChangedEvent, this) { OldValue = this.currentPage, NewValue = pageNumber };
            this.currentPage = pageNumber;
            this.RaiseEvent(args);
        }

        #endregion

        #region 滚动

        public double GetPanelHorizontalOffset()
        {
            return this.scrollViewer.HorizontalOffset - (this.canvas.Width - this.ViewportWidth) / 2;
        }

        public double GetPanelVerticalOffset()
        {
            return this.scrollViewer.VerticalOffset;
        }

        public void SetPanelScrollOffset(double offsetX, double offsetY)
        {
            this.scrollViewer.ScrollToHorizontalOffset(offsetX + (this.canvas.Width - this.ViewportWidth) / 2);
            this.scrollViewer.ScrollToVerticalOffset(offsetY);
        }

        #endregion

        #region 缩放

        private void ApplyZoomType(ZoomType type)
        {
            this.zoomType = type;
            if (this.RowCount == 0 || this.ViewportWidth <= 0 || this.ViewportHeight <= 0)
            {
                return;
            }
            var rows = this.viewer.RowPageBounds;
            var row = rows[this.currentPage > 0 ? this.RowOfPage(this.currentPage - 1) : 0].SizeIncludingOffset;
            double zoom;
            switch (type)
            {
                case ZoomType.FitToWidth:
                    zoom = this.ViewportWidth / row.Width;
                    break;
                case ZoomType.FitToHeight:
                    zoom = this.ViewportHeight / row.Height;
                    break;
                case ZoomType.FitToMaxWidth:
                    zoom = this.ViewportWidth / rows.Max(r => r.SizeIncludingOffset.Width);
                    break;
                case ZoomType.FitToMaxHeight:
                    zoom = this.ViewportHeight / rows.Max(r => r.SizeIncludingOffset.Height);
                    break;
                case ZoomType.FitBest:
                    zoom = Math.Min(this.ViewportWidth / row.Width, this.ViewportHeight / row.Height);
                    break;
                default:
                    zoom = this.CurrentZoom;
                    break;
            }
            this.SetZoom(zoom);
            // 保持当前页在顶部
            this.GotoPage(Math.Max(1, this.currentPage));
        }

        public void ZoomToFixed()
        {
            this.zoomType = ZoomType.Fixed;
            this.Zoom(1);
        }

        public void ZoomToWidth()
        {
            this.ApplyZoomType(ZoomType.FitToWidth);
        }

        public void ZoomToMaxWidth()
        {
            this.ApplyZoomType(ZoomType.FitToMaxWidth);
        }

        public void ZoomToHeight()
        {
            this.ApplyZoomType(ZoomType.FitToHeight);
        }

        public void ZoomToMaxHeight()
        {
            this.ApplyZoomType(ZoomType.FitToMaxHeight);
        }

        public void ZoomToBest()
        {
            this.ApplyZoomType(ZoomType.FitBest);
        }

        public void ZoomIn()
        {
            this.Zoom(this.CurrentZoom + this.viewer.ZoomStep);
        }

        public void ZoomOut()
        {
            this.Zoom(this.CurrentZoom - this.viewer.ZoomStep);
        }

        public void Zoom(double zoomFactor)
        {
            this.Zoom(zoomFactor, null);
        }

        /// <summary>
        /// 以 center（面板坐标，默认为面板中心）为中心缩放，缩放值限制在 MinZoomValue 与 MaxZoomValue 之间
        /// </summary>
        public void Zoom(double zoomFactor, Point? center)
        {
            if (this.RowCount == 0)
            {
                return;
            }
            zoomFactor = Math.Max(this.viewer.MinZoomValue, Math.Min(this.viewer.MaxZoomValue, zoomFactor));
            var c = center ?? new Point(this.ViewportWidth / 2, this.ViewportHeight / 2);
            double x = (c.X + this.scrollViewer.HorizontalOffset - this.canvas.Width / 2) / this.CurrentZoom;
            double y = (c.Y + this.scrollViewer.VerticalOffset) / this.CurrentZoom;
            this.SetZoom(zoomFactor);
            this.scrollViewer.ScrollToHorizontalOffset(x * this.CurrentZoom + this.canvas.Width / 2 - c.X);
            this.scrollViewer.ScrollToVerticalOffset(y * this.CurrentZoom - c.Y);
        }

        #endregion

        #region 翻页

        public void GotoPreviousPage()
        {
            if (this.currentPage > 0)
            {
                int row = this.RowOfPage(this.currentPage - 1);
                if (row > 0)
                    this.GotoPage(this.rowFirstPages[row - 1] + 1);
            }
        }

        public void GotoNextPage()
        {
            if (this.currentPage > 0)
            {
                int row = this.RowOfPage(this.currentPage - 1);
                if (row + 1 < this.RowCount)
                    this.GotoPage(this.rowFirstPages[row + 1] + 1);
            }
        }

        /// <summary>
        /// 滚动到第 pageNumber 页（从1开始）所在行的顶部
        /// </summary>
        public void GotoPage(int pageNumber)
        {
            if (this.RowCount == 0 || this.PageCount == 0)
            {
                return;
            }
            pageNumber = Math.Max(1, Math.Min(this.PageCount, pageNumber));
            var offset = this.rowTops[this.RowOfPage(pageNumber - 1)] * this.CurrentZoom;
            this.gotoOffset = Math.Max(0, Math.Min(offset, this.canvas.Height - this.ViewportHeight));
            this.scrollViewer.ScrollToVerticalOffset(offset);
            this.SetCurrentPage(pageNumber);
        }

        #endregion

        #region 链接

        /// <summary>
        /// 检查 point（面板坐标）处是否有链接：有则显示手形光标，clicked 时跳转到目标页或打开网址
        /// </summary>
        public bool? CheckPageLinked(Point point, bool clicked)
        {
            if (this.document == null || this.imageInfos == null)
            {
                return null;
            }
            var position = new Point(point.X + this.scrollViewer.HorizontalOffset, point.Y + this.scrollViewer.VerticalOffset);
            PageLink link = null;
            foreach (var page in this.pageImages.Keys)
            {
                var rect = this.GetPageRect(page);
                if (!rect.Contains(position) || !this.document.IsPageExists(page))
                {
                    continue;
                }
                var info = this.imageInfos.Items[page][0];
                if (info.Links == null)
                {
                    info.Links = this.document.GetPageLinks(page).Select(l => new PageLink(l, l.Bounds)).ToList();
                }
                var pagePoint = new Point((position.X - rect.X) / this.CurrentZoom, (position.Y - rect.Y) / this.CurrentZoom);
                link = info.Links.FirstOrDefault(l => l.Bounds.Contains(pagePoint));
                break;
            }
            this.Cursor = link != null ? Cursors.Hand : null;
            if (link != null && clicked)
            {
                if (link.Link.TargetPage.HasValue)
                {
                    this.GotoPage(link.Link.TargetPage.Value + 1);
                }
                else if (!string.IsNullOrEmpty(link.Link.Uri))
                {
                    try
                    {
                        Process.Start(link.Link.Uri);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }
            return link != null;
        }

        #endregion
    }
}
