using Com.Zenvelin.DocumentViewer.Helper;
using Com.Zenvelin.DocumentViewer.Models;
using Com.Zenvelin.DocumentViewer.Virtuallizing;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Com.Zenvelin.DocumentViewer.Controls
{
    /// <summary>
    /// PDF 页面图片提供者：按 Settings.ZoomFactor 与屏幕 DPI 渲染页面；
    /// 分步加载时尚未导出的页请求导出，并保持 NeedUpdate 以便导出后重新渲染
    /// </summary>
    internal class PdfImagesProvider : IItemsProvider<IList<PDFImageInfo>>
    {
        // 单边最大像素，避免放大时生成过大的位图
        private const int MaxImageSide = 4096;

        private readonly PdfDocument document;
        private readonly Action<int> requestExport;

        public PdfImagesProvider(PdfDocument document, Action<int> requestExport)
        {
            this.document = document;
            this.requestExport = requestExport;
            this.PageSizes = document.PageSizes;
        }

        public List<Size> PageSizes { get; set; }

        public PdfPageSettings Settings { get; set; }

        public VirtualizingCollection ImageInfos { get; set; }

        public int FetchCount()
        {
            return document.PageCountForStepLoad;
        }

        public IList<PDFImageInfo> FetchRange(int index, int count)
        {
            var infos = new List<PDFImageInfo>();
            for (int page = index; page < index + count; page++)
            {
                var info = new PDFImageInfo { DocumentType = Settings.DocumentType, PageMargin = Settings.PageMargin };
                if (document.IsPageExists(page))
                {
                    info.ImageSource = RenderPage(page);
                }
                else if (page < document.PageCount)
                {
                    requestExport(page);
                    var placeholders = ImageInfos.Items[page / ImageInfos.Size];
                    placeholders[page % ImageInfos.Size].NeedUpdate = true;
                }
                infos.Add(info);
            }
            return infos;
        }

        private ImageSource RenderPage(int page)
        {
            var dpi = DpiHelper.DPI > 0 ? DpiHelper.DPI : 96;
            var size = PageSizes[page];
            var scale = Math.Min(Settings.ZoomFactor * dpi / 96.0, MaxImageSide / Math.Max(size.Width, size.Height));
            int width = Math.Max(1, (int)(size.Width * scale));
            int height = Math.Max(1, (int)(size.Height * scale));
            using (var bitmap = document.Render(page, width, height, dpi, dpi, PdfRenderFlags.Annotations))
            {
                var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
                try
                {
                    var source = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, data.Scan0, data.Stride * height, data.Stride);
                    source.Freeze();
                    return source;
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
            }
        }
    }
}
