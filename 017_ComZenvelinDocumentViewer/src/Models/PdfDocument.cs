using Com.Zenvelin.DocumentViewer.Pdfium;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using Size = System.Windows.Size;

namespace Com.Zenvelin.DocumentViewer.Models
{
    /// <summary>
    /// PDF 文档（PDFium）。一个文档可由多个 PDF 文件拼成：Word 分批导出时先加载第一批并给出总页数，
    /// 之后每导出一批用 AddPdfFile 放到它的起始页上；尚未导出的页 IsPageExists 为 false，
    /// 其大小先按已知的最后一页占位。页码都从0开始。
    /// </summary>
    public class PdfDocument : IDisposable
    {
        private class PdfFile
        {
            public IntPtr Handle;
            public int StartIndex;
            public int PageCount;
        }

        private readonly List<PdfFile> files = new List<PdfFile>();

        private PdfDocument()
        {
        }

        /// <summary>
        /// 总页数（分步加载时为预告的页数）
        /// </summary>
        public int PageCount { get { return PageSizes.Count; } }

        /// <summary>
        /// 每页大小（单位：点，1/72 英寸）
        /// </summary>
        public List<Size> PageSizes { get; } = new List<Size>();

        /// <summary>
        /// 分步加载时的总页数
        /// </summary>
        public int PageCountForStepLoad { get; set; }

        /// <summary>
        /// 打开整份文档；需要密码或密码错误时抛出 PdfError.PasswordProtected
        /// </summary>
        public static PdfDocument Load(string path, string password)
        {
            return Load(path, -1, password);
        }

        /// <summary>
        /// 分步加载：文件只含前面几页，count 为全部页数；count 不大于0时按文件页数
        /// </summary>
        public static PdfDocument Load(string path, int count, string password = null)
        {
            var document = new PdfDocument();
            document.AddPdfFile(path, 0, password);
            while (document.PageSizes.Count < count)
            {
                document.PageSizes.Add(document.PageSizes.LastOrDefault());
            }
            document.PageCountForStepLoad = document.PageCount;
            return document;
        }

        /// <summary>
        /// 把后续导出的 PDF 文件接到第 index 页开始的位置
        /// </summary>
        public void AddPdfFile(string path, int index)
        {
            AddPdfFile(path, index, null);
        }

        private void AddPdfFile(string path, int index, string password)
        {
            lock (NativeMethods.SyncRoot)
            {
                var handle = NativeMethods.FPDF_LoadDocument(path, password);
                if (handle == IntPtr.Zero)
                {
                    throw new PdfException(GetLastError());
                }
                var file = new PdfFile { Handle = handle, StartIndex = index, PageCount = NativeMethods.FPDF_GetPageCount(handle) };
                files.Add(file);
                for (int i = 0; i < file.PageCount; i++)
                {
                    double width, height;
                    NativeMethods.FPDF_GetPageSizeByIndex(handle, i, out width, out height);
                    var size = new Size(width, height);
                    while (PageSizes.Count < index + i)
                    {
                        PageSizes.Add(size);
                    }
                    if (index + i < PageSizes.Count)
                        PageSizes[index + i] = size;
                    else
                        PageSizes.Add(size);
                }
            }
        }

        public bool IsPageExists(int page)
        {
            lock (NativeMethods.SyncRoot)
            {
                return FindFile(page) != null;
            }
        }

        /// <summary>
        /// 按 DPI 渲染整页，位图大小为页面大小（点）× dpi / 72
        /// </summary>
        public Bitmap Render(int page, float dpiX, float dpiY, bool forPrinting)
        {
            var size = PageSizes[page];
            return Render(page, (int)(size.Width * dpiX / 72), (int)(size.Height * dpiY / 72), dpiX, dpiY,
                PdfRenderFlags.Annotations | (forPrinting ? PdfRenderFlags.ForPrinting : PdfRenderFlags.None));
        }

        /// <summary>
        /// 把整页渲染到 width × height 的位图；CorrectFromDpi 时 width/height 按点给出并按 dpi 换算
        /// </summary>
        public Bitmap Render(int page, int width, int height, float dpiX, float dpiY, PdfRenderFlags flags)
        {
            if ((flags & PdfRenderFlags.CorrectFromDpi) != 0)
            {
                width = (int)(width * dpiX / 72);
                height = (int)(height * dpiY / 72);
            }
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            bitmap.SetResolution(dpiX, dpiY);
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, bitmap.PixelFormat);
            try
            {
                lock (NativeMethods.SyncRoot)
                {
                    IntPtr pageHandle = LoadPage(page);
                    var pdfBitmap = NativeMethods.FPDFBitmap_CreateEx(width, height, NativeMethods.FPDFBitmap_BGRA, data.Scan0, data.Stride);
                    uint background = (flags & PdfRenderFlags.Transparent) != 0 ? 0x00FFFFFFu : 0xFFFFFFFFu;
                    NativeMethods.FPDFBitmap_FillRect(pdfBitmap, 0, 0, width, height, (UIntPtr)background);
                    NativeMethods.FPDF_RenderPageBitmap(pdfBitmap, pageHandle, 0, 0, width, height, 0,
                        (int)(flags & ~(PdfRenderFlags.Transparent | PdfRenderFlags.CorrectFromDpi)));
                    NativeMethods.FPDFBitmap_Destroy(pdfBitmap);
                    NativeMethods.FPDF_ClosePage(pageHandle);
                }
            }
            catch
            {
                bitmap.UnlockBits(data);
                bitmap.Dispose();
                throw;
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }

        /// <summary>
        /// 页面上的链接（跳转页或网址），坐标为页面上的点，左上角为原点
        /// </summary>
        public List<PdfPageLink> GetPageLinks(int page)
        {
            var links = new List<PdfPageLink>();
            lock (NativeMethods.SyncRoot)
            {
                var file = FindFile(page);
                IntPtr pageHandle = LoadPage(page);
                double pageHeight = NativeMethods.FPDF_GetPageHeight(pageHandle);
                int position = 0;
                IntPtr link;
                while (NativeMethods.FPDFLink_Enumerate(pageHandle, ref position, out link))
                {
                    NativeMethods.FS_RECTF rect;
                    if (!NativeMethods.FPDFLink_GetAnnotRect(link, out rect))
                        continue;
                    string uri = null;
                    var dest = NativeMethods.FPDFLink_GetDest(file.Handle, link);
                    var action = NativeMethods.FPDFLink_GetAction(link);
                    if (dest == IntPtr.Zero && action != IntPtr.Zero)
                    {
                        var type = NativeMethods.FPDFAction_GetType(action);
                        if (type == NativeMethods.PDFACTION_GOTO)
                        {
                            dest = NativeMethods.FPDFAction_GetDest(file.Handle, action);
                        }
                        else if (type == NativeMethods.PDFACTION_URI)
                        {
                            var length = NativeMethods.FPDFAction_GetURIPath(file.Handle, action, null, UIntPtr.Zero);
                            var buffer = new byte[length];
                            NativeMethods.FPDFAction_GetURIPath(file.Handle, action, buffer, (UIntPtr)length);
                            uri = Encoding.ASCII.GetString(buffer).TrimEnd('\0');
                        }
                    }
                    int? target = null;
                    if (dest != IntPtr.Zero)
                    {
                        var index = NativeMethods.FPDFDest_GetDestPageIndex(file.Handle, dest);
                        if (index >= 0)
                            target = file.StartIndex + index;
                    }
                    var bounds = new System.Windows.Rect(new System.Windows.Point(rect.Left, pageHeight - rect.Top),
                        new System.Windows.Point(rect.Right, pageHeight - rect.Bottom));
                    links.Add(new PdfPageLink(bounds, target, uri));
                }
                NativeMethods.FPDF_ClosePage(pageHandle);
            }
            return links;
        }

        public void Dispose()
        {
            lock (NativeMethods.SyncRoot)
            {
                foreach (var file in files)
                {
                    NativeMethods.FPDF_CloseDocument(file.Handle);
                }
                files.Clear();
            }
        }

        /// <summary>
        /// 后加入的文件优先
        /// </summary>
        private PdfFile FindFile(int page)
        {
            return files.LastOrDefault(f => page >= f.StartIndex && page < f.StartIndex + f.PageCount);
        }

        private IntPtr LoadPage(int page)
        {
            var file = FindFile(page);
            if (file == null)
            {
                throw new PdfException(PdfError.PageNotFound);
            }
            var pageHandle = NativeMethods.FPDF_LoadPage(file.Handle, page - file.StartIndex);
            if (pageHandle == IntPtr.Zero)
            {
                throw new PdfException(GetLastError());
            }
            return pageHandle;
        }

        private static PdfError GetLastError()
        {
            var error = NativeMethods.FPDF_GetLastError();
            return error > 0 && error <= (uint)PdfError.PageNotFound ? (PdfError)error : PdfError.Unknown;
        }
    }
}
