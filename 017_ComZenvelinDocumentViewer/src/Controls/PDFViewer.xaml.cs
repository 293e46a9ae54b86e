/*
 * Hosts an RGPdfPanel inside a WPF user control. It passes the panel the loaded document, the
 * current zoom mode and the layout settings, and forwards zoom and navigation calls to it. LoadPdf
 * first checks whether the file sits on a removable drive, through a WMI query with a DriveInfo
 * fallback, and if so opens a temporary copy instead. It then loads the PdfDocument, computes one
 * bounds entry per display row and hands everything to the panel; a password-protected file raises
 * PasswordRequired and the load is retried with the answer. The rowPageBounds array is rebuilt
 * whenever page sizes change, as in ContinuePdf and UpdateWordPageSize. Unload disposes the
 * document, clears the panel and deletes any temporary copy.
 */
using Com.Zenvelin.DocumentViewer.Helper;
using Com.Zenvelin.DocumentViewer.Models;
using Com.Zenvelin.DocumentViewer.Virtuallizing;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management; //需添加System.Management的引用
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Com.Zenvelin.DocumentViewer.Controls
{
    public partial class PDFViewer : UserControl
    {
        #region 依赖属性

        /// <summary>
        /// 边距
        /// </summary>
        public static readonly DependencyProperty PageMarginProperty = DependencyProperty.Register("PageMargin", typeof(Thickness), typeof(PDFViewer), new PropertyMetadata(new Thickness(0, 0, 0, 12)));
        /// <summary>
        /// 每次点击改变的缩放比例
        /// </summary>
        public static readonly DependencyProperty ZoomStepProperty = DependencyProperty.Register("ZoomStep", typeof(double), typeof(PDFViewer), new PropertyMetadata(0.5d));

        public static readonly DependencyProperty MinZoomValueProperty = DependencyProperty.Register("MinZoomValue", typeof(double), typeof(PDFViewer), new PropertyMetadata(0.25d));

        public static readonly DependencyProperty MaxZoomValueProperty = DependencyProperty.Register("MaxZoomValue", typeof(double), typeof(PDFViewer), new PropertyMetadata(5d));

        public static readonly DependencyProperty ViewTypeProperty = DependencyProperty.Register("ViewType", typeof(ViewType), typeof(PDFViewer), new PropertyMetadata(ViewType.SinglePage));

        public static readonly DependencyProperty RotationProperty = DependencyProperty.Register("Rotation", typeof(PdfRotation), typeof(PDFViewer), new PropertyMetadata(PdfRotation.Rotate0));

        public static readonly DependencyProperty RowPageCountProperty = DependencyProperty.Register("RowPageCount", typeof(int), typeof(PDFViewer), new PropertyMetadata(1));

        /// <summary>
        /// Changes to ZoomType go through OnZoomTypeChanged; WPF does not call it for the default
        /// value or when the same value is set again.
        /// </summary>
        public static readonly DependencyProperty ZoomTypeProperty = DependencyProperty.Register("ZoomType", typeof(ZoomType), typeof(PDFViewer), new PropertyMetadata(ZoomType.FitToHeight, OnZoomTypeChanged));

        public static readonly DependencyProperty MinPagesVisibilityProperty = DependencyProperty.Register("MinPagesVisibility", typeof(int), typeof(PDFViewer), new PropertyMetadata(1));

        public event EventHandler OpenPDFSuccessed;
        public event EventHandler PDFLoaded;
        public event EventHandler PDFUnLoaded;
        public event EventHandler ZoomTypeChanged;
        public event EventHandler ViewTypeChanged;
        public event EventHandler RowPageCountChanged;
        public event EventHandler<PasswordRequiredEventArgs> PasswordRequired;
        public event EventHandler<int> ExportPage;
        #endregion

        private RGPdfPanel pdfPanel;
        private PdfDocument document;
        private RowPageBounds[] rowPageBounds;

        public PDFViewer()
        {
            InitializeComponent();
            // This is a static switch, so it lowers data-binding trace output to Critical for the
            // whole process, not just this control.
            PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Critical;
            // The panel is given this control as its owner and is placed in the XAML container
            // named main; most operations below only delegate to it.
            this.pdfPanel = new RGPdfPanel(this);
            this.main.Children.Add(this.pdfPanel);
        }

        #region 依赖属性
        /// <summary>
        /// 设置或者获取视图的边距
        /// </summary>
        public Thickness PageMargin
        {
            get { return (Thickness)this.GetValue(PDFViewer.PageMarginProperty); }
            set { this.SetValue(PDFViewer.PageMarginProperty, value); }
        }

        /// <summary>
        /// 设置或者获取缩放步进
        /// </summary>
        public double ZoomStep
        {
            get { return (double)this.GetValue(PDFViewer.ZoomStepProperty); }
            set { this.SetValue(PDFViewer.ZoomStepProperty, value); }
        }

        /// <summary>
        /// 设置或者获取允许缩放的最小值
        /// </summary>
        public double MinZoomValue
        {
            get { return (double)this.GetValue(PDFViewer.MinZoomValueProperty); }
            set { this.SetValue(PDFViewer.MinZoomValueProperty, value); }
        }

        /// <summary>
        /// 设置或者获取允许缩放的最大值
        /// </summary>
        public double MaxZoomValue
        {
            get { return (double)this.GetValue(PDFViewer.MaxZoomValueProperty); }
            set { this.SetValue(PDFViewer.MaxZoomValueProperty, value); }
        }

        /// <summary>
        /// 设置或者获取视图显示布局类型
        /// </summary>
        public ViewType ViewType
        {
            get { return (ViewType)this.GetValue(PDFViewer.ViewTypeProperty); }
            set { this.SetValue(PDFViewer.ViewTypeProperty, value); }
        }

        /// <summary>
        /// 设置或者获取翻转角度
        /// </summary>
        public PdfRotation Rotation
        {
            get { return (PdfRotation)this.GetValue(PDFViewer.RotationProperty); }
            set { this.SetValue(PDFViewer.RotationProperty, value); }
        }

        /// <summary>
        /// 设置或者获取显示行数
        /// </summary>
        public int RowPageCount
        {
            get { return (int)this.GetValue(PDFViewer.RowPageCountProperty); }
            set { this.SetValue(PDFViewer.RowPageCountProperty, value); }
        }

        /// <summary>
        /// 设置或者获取缩放类型
        /// </summary>
        public ZoomType ZoomType
        {
            get { return (ZoomType)this.GetValue(PDFViewer.ZoomTypeProperty); }
            set { this.SetValue(PDFViewer.ZoomTypeProperty, value); }
        }

        public int MinPagesVisibility
        {
            get { return (int)this.GetValue(PDFViewer.MinPagesVisibilityProperty); }
            set { this.SetValue(PDFViewer.MinPagesVisibilityProperty, value); }
        }


        /// <summary>
        /// Raises ZoomTypeChanged first and then applies the matching zoom through a ZoomTo method.
        /// That method sets ZoomType to the value it already has, so WPF does not fire this
        /// callback again and there is no endless loop.
        /// </summary>
        private static void OnZoomTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var v = d as PDFViewer;
            if (v == null)
            {
                return;
            }
            if (v.ZoomTypeChanged != null)
            {
                v.ZoomTypeChanged(v, EventArgs.Empty);
            }
            var n = e.NewValue;
            // The type test skips a null new value; a ZoomType with no case here only raises the
            // event.
            if (n is ZoomType)
            {
                switch ((ZoomType)n)
                {
                    case ZoomType.Fixed:
                        v.ZoomToFixed();
                        break;
                    case ZoomType.FitToWidth:
                        v.ZoomToWidth();
                        break;
                    case ZoomType.FitToHeight:
                        v.ZoomToHeight();
                        break;
                    case ZoomType.FitToMaxWidth:
                        v.ZoomToMaxWidth();
                        break;
                    case ZoomType.FitToMaxHeight:
                        v.ZoomToMaxHeight();
                        break;
                    case ZoomType.FitBest:
                        v.ZoomToBest();
                        break;
                }
            }
        }

        #endregion

        #region 属性
        /// <summary>
        /// Only PageMargin.Right is used as the gap between pages in a row, and only PageMargin.Top
        /// as the vertical margin. With the default Thickness(0,0,0,12), both are 0.
        /// </summary>
        public double HorizontalMargin { get { return this.PageMargin.Right; } }

        public double VerticalMargin { get { return this.PageMargin.Top; } }

        /// <summary>
        /// Any ViewType other than SinglePage counts as two pages per row.
        /// </summary>
        public int PagePerRow { get { return this.ViewType == ViewType.SinglePage ? 1 : 2; } }

        public int TotalPages { get; private set; }

        internal RowPageBounds[] RowPageBounds { get { return this.rowPageBounds; } }

        internal ScrollViewer ScrollViewer { get { return this.pdfPanel.ScrollViewer; } }

        public double CurrentZoom { get { return this.pdfPanel.CurrentZoom; } }

        public DocumentType DocumentType { get; set; }

        public PdfDocument Document { get { return this.document; } }

        public bool IsLoadingPDF { get; set; }

        /// <summary>
        /// Builds one RowPageBounds per display row. In SinglePage mode each page gets its own row
        /// with a vertical offset of Top+Bottom (12 by default) and a horizontal offset of 0. In
        /// other modes the pages that Take(i, pagePerRow) returns are combined into one row: their
        /// widths are added, the tallest height is used, and one horizontal gap is added between
        /// each pair of neighbours. Example, BookView with pages 600x800, 600x800 and 500x900: row
        /// 0 is page 0 alone, and row 1 is 1100x900 with a horizontal offset of HorizontalMargin*1.
        /// </summary>
        private RowPageBounds[] CalculatePageRowBounds(Size[] singlePageBounds, ViewType viewType)
        {
            // The cap means a one-page document in two-page mode still groups one page per row.
            int pagePerRow = Math.Min(this.PagePerRow, singlePageBounds.Length);
            List<RowPageBounds> bounds = new List<RowPageBounds>();
            double verticalBorderOffset = this.PageMargin.Top + this.PageMargin.Bottom;
            // The layout is chosen by the viewType argument, while pagePerRow comes from the
            // ViewType property. All callers here pass this.ViewType, so the two agree.
            if (viewType == ViewType.SinglePage)
            {
                bounds.AddRange(singlePageBounds.Select(p => new RowPageBounds(p, verticalBorderOffset, 0)));
            }
            else
            {
                double horizontalBorderOffset = this.HorizontalMargin;
                for (int i = 0; i < singlePageBounds.Length; i++)
                {
                    // In BookView the first page sits alone on the first row, so the pairs that
                    // follow start at index 1 (pages 2-3, 4-5 and so on, counting from 1).
                    if (i == 0 && viewType == ViewType.BookView)
                    {
                        bounds.Add(new RowPageBounds(singlePageBounds[0], verticalBorderOffset, 0));
                        continue;
                    }
                    Size[] sizes = singlePageBounds.Take(i, pagePerRow).ToArray();
                    bounds.Add(new RowPageBounds(new Size(sizes.Sum(f => f.Width), sizes.Max(f => f.Height)), verticalBorderOffset,
                                                 horizontalBorderOffset * (sizes.Length - 1)));
                    // Together with the loop's i++, this moves i forward by pagePerRow, to the
                    // first page of the next row.
                    i += (pagePerRow - 1);
                }
            }
            return bounds.ToArray();
        }

        /// <summary>
        /// 检查文件是否在可移动盘中
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="wmi">是否使用wmi查询对象</param>
        /// <returns></returns>
        private bool CheckIsInRemovableDriver(string fileName, bool wmi = true)
        {
            // In WMI mode the file counts as removable when GetUsbDevices finds a drive whose name
            // equals the path root, for example "E:\" for "E:\docs\a.pdf". Any exception in WMI
            // mode triggers a single retry with wmi=false, which uses DriveInfo.DriveType instead.
            // If that retry also throws, the method returns false.
            try
            {
                var rootPath = Path.GetPathRoot(fileName);
                if (wmi)
                {
                    var usbDevices = GetUsbDevices(rootPath);
                    if (usbDevices != null && usbDevices.Count() > 0)
                    {
                        return true;
                    }
                }
                else
                {
                    // A relative path has an empty root, which DriveInfo cannot accept, so it is
                    // reported as not removable before DriveInfo is built.
                    if (!Path.IsPathRooted(fileName)) return false;
                    var drive = new System.IO.DriveInfo(rootPath);
                    if (drive.DriveType == System.IO.DriveType.Removable)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                if (wmi)
                {
                    return CheckIsInRemovableDriver(fileName, false);
                }
            }
            return false;
        }

        /// <summary>
        /// Walks every Win32_DiskDrive whose MediaType is set and is not "Fixed hard disk media".
        /// It follows each drive's associations to its partitions and then to their logical disks,
        /// and collects the logical disk names. It returns the drives whose Name equals the given
        /// root and also appears in that list. The parameter receives a path root, not a file name.
        /// The Where filter is lazy and only runs when the caller enumerates it.
        /// </summary>
        private IEnumerable<DriveInfo> GetUsbDevices(string fileName)
        {
            try
            {
                ManagementClass mc_DeskDrive = new ManagementClass("Win32_DiskDrive");
                ManagementObjectCollection mo_DeskDrives = mc_DeskDrive.GetInstances();
                var driveList = new List<string>();
                // 逐一读取所有硬盘
                foreach (ManagementObject mo_DeskDrive in mo_DeskDrives)
                {
                    // 排除固定硬盘
                    if (mo_DeskDrive.Properties["MediaType"].Value != null && mo_DeskDrive.Properties["MediaType"].Value.ToString() != "Fixed hard disk media")
                    {
                        // 取该硬盘的相关连数据
                        ManagementObjectCollection moc_DiskPartioon = mo_DeskDrive.GetRelated("Win32_DiskPartition");
                        // 读取相关连数据
                        foreach (ManagementObject mdisk_DiskPartition in moc_DiskPartioon)
                        {
                            // 取相关连数据
                            ManagementObjectCollection managementObjectCollection = mdisk_DiskPartition.GetRelated("Win32_LogicalDisk");
                            foreach (ManagementObject mo_logicalDisk in managementObjectCollection)
                            {
                                // WMI names logical disks without a trailing separator ("E:"), so
                                // a backslash is appended to match the form of
                                // DriveInfo.RootDirectory.Name ("E:\").
                                driveList.Add(mo_logicalDisk.Properties["Name"].Value.ToString() + @"\");
                            }
                        }
                    }
                }
                return DriveInfo.GetDrives().Where(drive => drive.Name == fileName && driveList.Contains(drive.RootDirectory.Name));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 拷贝文件至临时文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string CopyFileToTemp(string fileName)
        {
            // Copies the file in chunks of 1 MiB into a new file from Path.GetTempFileName. On any
            // exception it returns an empty string, which LoadPdf turns into a
            // FileNotFoundException that names the original file.
            const int BUFFERSIZE = 1 * 1024 * 1024;
            string temp = string.Empty;
            try
            {
                using (var fs = File.OpenRead(fileName))
                {
                    temp = Path.GetTempFileName();
                    using (var tempFs = new FileStream(temp, FileMode.Create))
                    {
                        byte[] buffer = new byte[BUFFERSIZE];
                        int read;
                        while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            tempFs.Write(buffer, 0, read);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
                return string.Empty;
            }
            return temp;
        }

        /// <summary>
        /// Deletes previewFileName only when the current file was copied from a removable drive,
        /// and then clears the flag. previewFileName itself keeps its old value, so the flag is the
        /// only guard.
        /// </summary>
        private void RemoveTempFile()
        {
            //由于此窗口需要显示的时间较长，移动文档查看会导致显示内容与实际内容不统一，因此先将文件拷贝到临时文件夹，再显示出来
            if (isFileInRemovableDriver && File.Exists(previewFileName))
            {
                File.Delete(previewFileName);
            }
            this.isFileInRemovableDriver = false;
        }

        /// <summary>
        /// The flag is set by LoadPdf when it opens a temporary copy; previewFileName holds that
        /// copy's path.
        /// </summary>
        private bool isFileInRemovableDriver;
        private string previewFileName;

        #endregion

        #region 操作

        /// <summary>
        /// 加载PDF文档(自动面板NAT)
        /// </summary>
        public void LoadPdf(string fileName, string password = "", DocumentType documentType = DocumentType.Pdf)
        {
            // The original path is kept so that the retry and the error messages use it rather
            // than the temporary copy.
            var sourceFileName = fileName;
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(string.Empty, fileName);
            }
            try
            {
                this.IsLoadingPDF = true;
                this.isFileInRemovableDriver = false;

                // After this step fileName may point to the temporary copy, or be empty if the
                // copy failed.
                if (CheckIsInRemovableDriver(fileName, true))
                {
                    this.isFileInRemovableDriver = true;
                    //由于此窗口需要显示的时间较长，移动文档查看会导致显示内容与实际内容不统一，因此先将文件拷贝到临时文件夹，再显示出来
                    fileName = this.previewFileName = this.CopyFileToTemp(fileName);
                }

                if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                {
                    throw new FileNotFoundException(string.Empty, sourceFileName);
                }
                // OpenPDFSuccessed fires before this.document, rowPageBounds and TotalPages are
                // updated, so its handlers still see the previous state.
                var document = PdfDocument.Load(fileName, password);
                if (OpenPDFSuccessed!=null)
                {
                    OpenPDFSuccessed(this, EventArgs.Empty);
                }
                // Setting the step-load count to the full page count makes the whole document load
                // in one step.
                document.PageCountForStepLoad = document.PageCount;//每次全部加载 
                this.document = document;
                // The row bounds must be computed before pdfPanel.Load, using the ViewType in
                // effect at this moment.
                this.rowPageBounds = this.CalculatePageRowBounds(document.PageSizes.ToArray(), this.ViewType);
                this.TotalPages = document.PageCount;
                this.pdfPanel.Load(document, this.ZoomType, this.ExportPage, documentType);
                if (this.PDFLoaded != null)
                    this.PDFLoaded(this, EventArgs.Empty);
            }
            catch (PdfException ex)
            {
                //通知密码界面打开
                if (this.PasswordRequired != null && ex.Error == PdfError.PasswordProtected)
                {
                    // The temporary copy is deleted before the user is asked. The recursive call
                    // repeats the removable-drive check and makes a fresh copy. A wrong password
                    // raises the same error again, so the user is asked again until they cancel or
                    // the load succeeds.
                    RemoveTempFile();
                    PasswordRequiredEventArgs args = new PasswordRequiredEventArgs();
                    this.PasswordRequired(this, args);
                    if (!args.Cancel)
                        this.LoadPdf(sourceFileName, args.Password);
                }
                else
                {
                    // Any other PdfException, or a password error with no PasswordRequired
                    // handler, is passed to the caller.
                    throw ex;
                }
            }
            finally
            {
                // A recursive retry also runs this, so the flag is already false by the time
                // control returns to the outer call.
                this.IsLoadingPDF = false;
            }
        }

        /// <summary>
        /// 加载PDF文档(自动面板NAT)
        /// </summary>
        public void LoadPdf(string fileName, int count, string password, DocumentType documentType = DocumentType.Pdf)
        {
            // Passes count to PdfDocument.Load and sets both PageCountForStepLoad and TotalPages
            // to count, not to the document's page count. Unlike the other overload, it does not
            // copy from removable drives, does not handle passwords and does not set IsLoadingPDF,
            // so a PdfException goes straight to the caller.
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(string.Empty, fileName);
            }
            var document = PdfDocument.Load(fileName, count, password);

            if (OpenPDFSuccessed != null)
            {
                OpenPDFSuccessed(this, EventArgs.Empty);
            }
            document.PageCountForStepLoad = count;
            this.document = document;
            this.rowPageBounds = this.CalculatePageRowBounds(document.PageSizes.ToArray(), this.ViewType);
            this.TotalPages = count;
            this.pdfPanel.Load(document, this.ZoomType, this.ExportPage, documentType);
            if (this.PDFLoaded != null)
                this.PDFLoaded(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adds the pages of another file to the loaded document at index, so it needs a prior
        /// LoadPdf; a null document makes this throw. It then rebuilds the row bounds from every
        /// page size, counts TotalPages from PageSizes, and refreshes the panel in three steps in
        /// the order shown.
        /// </summary>
        public void ContinuePdf(string fileName, int index)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(string.Empty, fileName);
            }
            this.document.AddPdfFile(fileName, index);
            this.rowPageBounds = this.CalculatePageRowBounds(this.document.PageSizes.ToArray(), this.ViewType);
            this.TotalPages = this.document.PageSizes.Count();
            pdfPanel.UpdateDocument();
            pdfPanel.UpdateItemsImages();
            pdfPanel.CreateNewItemsSource();
        }

        /// <summary>
        /// There is no PdfDocument on this path; the page sizes come from the caller and the images
        /// from imageProvider. TotalPages is taken from pageCount (10 by default), not from
        /// singlePageBounds. The provider receives its settings before the panel receives the
        /// provider.
        /// </summary>
        public void LoadWord(Size[] singlePageBounds, IItemsProvider<IList<PDFImageInfo>> imageProvider, int pageCount = 10)
        {
            this.rowPageBounds = this.CalculatePageRowBounds(singlePageBounds, this.ViewType);
            this.TotalPages = pageCount;
            imageProvider.Settings = new PdfPageSettings(this.TotalPages, this.ViewType, this.HorizontalMargin, this.PageMargin, this.Rotation, 1, DocumentType.Word);
            this.pdfPanel.LoadWord(this.ZoomType, imageProvider, DocumentType.Word);
            if (this.PDFLoaded != null)
                this.PDFLoaded(this, EventArgs.Empty);
        }

        /// <summary>
        /// Rebuilds only the row bounds and refreshes the panel; TotalPages stays as LoadWord set
        /// it.
        /// </summary>
        public void UpdateWordPageSize(Size[] singlePageBounds)
        {
            this.rowPageBounds = this.CalculatePageRowBounds(singlePageBounds, this.ViewType);
            this.pdfPanel.UpdateDocument();
            pdfPanel.UpdateItemsImages();
            pdfPanel.CreateNewItemsSource();
        }

        public double GetPanelHorizontalOffset()
        {
            return pdfPanel.GetPanelHorizontalOffset();
        }

        public double GetPanelVerticalOffset()
        {
            return pdfPanel.GetPanelVerticalOffset();
        }

        public void SetPanelScrollOffset(double offsetX, double offsetY)
        {
            pdfPanel.SetPanelScrollOffset(offsetX, offsetY);
        }

        /// <summary>
        /// Subtracts the drag deltas from the current offsets, so content moved down by offsetY
        /// scrolls the view up. A negative vertical result is clamped to 0 only when roamType is 1.
        /// Example: vertical 300 and offsetY 350 give -50, which becomes 0 for roamType 1 and is
        /// passed on as -50 otherwise. The zoom to scale around center is applied after the scroll.
        /// </summary>
        public void SetPanelScrollOffset(double offsetX, double offsetY,double scale,Point? center,int roamType)
        {
            var vertical = this.GetPanelVerticalOffset();
            var h1=this.GetPanelHorizontalOffset();
            vertical = vertical - offsetY;
            var h = h1 - offsetX;
            vertical = (vertical < 0 && roamType==1) ? 0 : vertical;
            pdfPanel.SetPanelScrollOffset(h, vertical);
            this.Zoom(scale, center);
        }
        /// <summary>
        /// When the vertical offset has gone negative, both offsets are reset to 0, so the
        /// horizontal position is lost too.
        /// </summary>
        public void RoamingEndResetVerticalOffset()
        {
            var vertical = this.GetPanelVerticalOffset();
            if (vertical<0)
            {
                pdfPanel.SetPanelScrollOffset(0,0);
            }
            return ;
        }

        /// <summary>
        /// 卸载当前文档
        /// </summary>
        public void Unload()
        {
            // The temporary copy is deleted only after the document has been disposed, the panel
            // unloaded and PDFUnLoaded raised. The null-conditional call makes Unload safe to call
            // when nothing is loaded.
            this.TotalPages = 0;
            this.document?.Dispose();
            this.document = null;
            this.pdfPanel.Unload();
            if (this.PDFUnLoaded != null)
                this.PDFUnLoaded(this, EventArgs.Empty);
            RemoveTempFile();
        }

        /// <summary>
        /// 适应页面
        /// </summary>
        public void ZoomToFixed()
        {
            // The panel zooms first, and then ZoomType is set. If the mode actually changes,
            // OnZoomTypeChanged raises ZoomTypeChanged and calls this method once more. The ZoomTo
            // methods below follow the same pattern.
            this.pdfPanel.ZoomToFixed();
            this.ZoomType = ZoomType.Fixed;
        }

        /// <summary>
        /// 适应页面宽度
        /// </summary>
        public void ZoomToWidth()
        {
            this.pdfPanel.ZoomToWidth();
            this.ZoomType = ZoomType.FitToWidth;
        }

        /// <summary>
        /// 适应最大页面宽度
        /// </summary>
        public void ZoomToMaxWidth()
        {
            this.pdfPanel.ZoomToMaxWidth();
            this.ZoomType = ZoomType.FitToMaxWidth;
        }

        /// <summary>
        /// 适应页面高度
        /// </summary>
        public void ZoomToHeight()
        {
            this.pdfPanel.ZoomToHeight();
            this.ZoomType = ZoomType.FitToHeight;
        }

        /// <summary>
        /// 适应最大页面高度
        /// </summary>
        public void ZoomToMaxHeight()
        {
            this.pdfPanel.ZoomToMaxHeight();
            this.ZoomType = ZoomType.FitToMaxHeight;
        }

        /// <summary>
        /// 适应整页
        /// </summary>
        public void ZoomToBest()
        {
            this.pdfPanel.ZoomToBest();
            this.ZoomType = ZoomType.FitBest;
        }

        /// <summary>
        /// 放大(放大一个Step步长)
        /// </summary>
        public void ZoomIn()
        {
            // ZoomIn, ZoomOut and Zoom leave ZoomType unchanged.
            this.pdfPanel.ZoomIn();
        }

        /// <summary>
        /// 缩小(缩小一个Step步长)
        /// </summary>
        public void ZoomOut()
        {
            this.pdfPanel.ZoomOut();
        }

        /// <summary>
        /// 按指定系数缩放
        /// </summary>
        /// <param name="zoomFactor">缩放系数</param>
        public void Zoom(double zoomFactor)
        {
            this.pdfPanel.Zoom(zoomFactor);
        }

        public void Zoom(double zoomFactor, Point? center)
        {
            this.pdfPanel.Zoom(zoomFactor, center);
        }

        /// <summary>
        /// 转到上一页
        /// </summary>
        public void GotoPreviousPage()
        {
            this.pdfPanel.GotoPreviousPage();
        }

        /// <summary>
        /// 转到下一页
        /// </summary>
        public void GotoNextPage()
        {
            this.pdfPanel.GotoNextPage();
        }

        /// <summary>
        /// 转到指定页
        /// </summary>
        /// <param name="pageNumber">页码</param>
        public void GotoPage(int pageNumber)
        {
            this.pdfPanel.GotoPage(pageNumber);
        }

        /// <summary>
        /// 转到第一页
        /// </summary>
        public void GotoFirstPage()
        {
            // Page numbers start at 1.
            this.GotoPage(1);
        }

        /// <summary>
        /// 转到最后一页
        /// </summary>
        public void GotoLastPage()
        {
            // After Unload TotalPages is 0, so this passes 0 to GotoPage.
            this.GotoPage(this.TotalPages);
        }

        public bool? CheckPageLink(Point point, bool clicked = false)
        {
            return this.pdfPanel?.CheckPageLinked(point, clicked);
        }
        #endregion
    }
}
