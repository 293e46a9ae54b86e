/*
 * Handles pointer, touch and button input for the cloud file list: rubber-band selection, arming
 * and starting drags of file items, the context menu, going back and changing the file-type
 * filter. A press on an item calls FilePreviewMouseOrTouchDownDragReady to mark the dragged models
 * and build the drag visual in _dragAdornerGrid, then FilePreviewMouseOrTouchDownDragReadyEnd to
 * set isDownOnFiles. Later mouse or touch moves add up the distance moved, and once it passes 10
 * they call PreviewDoDrag. Mouse button-up and touch-up share one reset path that clears
 * isDownOnFiles, removes the adorner and unhooks the mouse hook. Extension lookups pick the icon
 * glyph and colour for a file.
 */
using log4net;
using RG.WPF.Toolkit.MouseHook;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Com.Zenvelin.Cloud.Dictionaries;
using RG.WPF.Toolkit.Controls;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// 工具箱文件列表
    /// </summary>
    public partial class FileListContent : UserControl
    {
        /// <summary>
        /// Holds the drag visual; FilePreviewMouseOrTouchDownDragReady empties it and fills it
        /// again on every call, so children from an earlier drag never carry over.
        /// </summary>
        private Grid _dragAdornerGrid = new Grid();

        /// <summary>
        /// Logger named after the declaring type, found by reflection, so its output is tagged with
        /// this control's class.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Public observable collection, so bound views are notified when crumbs are added or
        /// removed.
        /// </summary>
        public ObservableCollection<Crumb> CrumbPaths = new ObservableCollection<Crumb>();
        /// <summary>
        /// Search text kept for the back button: BtnBack_Click puts it back as the search string,
        /// then empties it, so one back press uses it only once.
        /// </summary>
        public string BackSearch = "";
        /// <summary>
        /// Starts as Guid.Empty until some code assigns a real operation id.
        /// </summary>
        private Guid operaId = Guid.Empty;
        /// <summary>
        /// Both timestamps start at the time the control is constructed, not at DateTime.MinValue,
        /// so any elapsed-time check made against them right away measures from construction.
        /// </summary>
        private DateTime fileClickTime = DateTime.Now;
        private DateTime pptSaveTime = DateTime.Now;
        /// <summary>
        /// File system watchers keyed by a string; each key maps to at most one watcher, because
        /// the keys of a Dictionary are unique.
        /// </summary>
        private Dictionary<string, System.IO.FileSystemWatcher> dicWatch = new Dictionary<string, FileSystemWatcher>();

        /// <summary>
        /// Every one of these four events is created unsignaled (false), so a WaitOne on one of
        /// them blocks until some Set call. Each Set then releases one waiter and resets on its
        /// own.
        /// </summary>
        private AutoResetEvent autoreflesh = new AutoResetEvent(false);
        private AutoResetEvent autoupload = new AutoResetEvent(false);
        private AutoResetEvent autoreDownFlesh = new AutoResetEvent(false);
        private AutoResetEvent autoDownload = new AutoResetEvent(false);
        /// <summary>
        /// Lists of cloud file models, held as fields so their contents stay between calls.
        /// </summary>
        private List<CloudFileModel> deleteFiles = new List<CloudFileModel>();
        private List<CloudFileModel> downLoadFiles = new List<CloudFileModel>();
        /// <summary>
        /// Extensions are lower case with a leading dot, the form Path.GetExtension gives after
        /// ToLower, so they match it directly.
        /// </summary>
        private List<string> docPdfExtensions = new List<string> { ".doc", ".docx", ".pdf" };

        /// <summary>
        /// Initializes a new instance of the <see cref="FileListContent"/> class.
        /// </summary>
        public FileListContent()
        {
            // InitializeComponent runs first so the named XAML elements exist before any handler
            // or thread can touch them.
            InitializeComponent();
            log.Debug("Ctor:FileListContent:");
            this.Loaded += FileListContent_Loaded;
            this.Unloaded += FileListContent_Unloaded;
            // Visibility changes are routed to the same Loaded/Unloaded handlers, so hiding and
            // showing the control behaves like unloading and reloading it.
            this.IsVisibleChanged += FileListContent_IsVisibleChanged;

            // Hands two thread procedures to BasicUtil.SetThreads; only the second result is kept,
            // in DownLoadFileThread.
            BasicUtil.SetThreads(RefleshThread);
            DownLoadFileThread = BasicUtil.SetThreads(RefleshDownloadThread);
            InitLoginMsgEvent();
        }

        /// <summary>
        /// Handles the IsVisibleChanged event of the FileListContent control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void FileListContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Before the first Loaded event, visibility changes are ignored, because Loaded will
            // run the setup itself.
            if (!this.IsLoaded)
            {
                return;
            }
            if ((bool)e.NewValue)
            {
                // The handlers are called with a null event argument, so FileListContent_Loaded
                // and FileListContent_Unloaded must not read it.
                FileListContent_Loaded(sender, null);
            }
            else
            {
                FileListContent_Unloaded(sender, null);
            }
        }

        private void LargeFileList_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the ListFiles control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void ListFiles_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends any press on the list, whether or not a drag started: it resets the selection
            // rectangle and the droping flags, disarms the drag, and lets the grid accept drops
            // again.
            ResetRect();
            ResetItemisDroping();
            isDownOnFiles = false;
            gridFiles.AllowDrop = true;
            // The adorner and hook references are nulled after removal so that the next drag
            // creates fresh ones, and so that a second call to this method does nothing.
            if (adorner != null)
            {
                AdornerLayer.Remove(adorner);
                adorner = null;
            }
            if (mh != null)
            {
                mh.UnHook();
                mh = null;
            }
        }

        /// <summary>
        /// Handles the MouseRightButtonUp event of the ListFiles control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void ListFiles_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // No context menu appears without a parent control, while the board is open, or while
            // a search is active, since the menu acts on the browsed folder.
            if (parentControl == null || CloudGlobal.Instance.IsBoardOpen)
            {
                return;
            }
            if (!string.IsNullOrEmpty(txtSearch.Text))
            {
                return;
            }
            // Paste is enabled only when the clipboard holds a file drop list, so copied text or
            // images leave it disabled.
            btnPasteLv.IsEnabled = Clipboard.ContainsFileDropList();
            popLVMouseRightDown.IsOpen = true;
        }

        /// <summary>
        /// Handles the MouseMove event of the ListFiles control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void ListFiles_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // A Thumb source, such as a scroll bar's thumb, marks the event handled and
                // returns, so scrolling never starts a drag or a selection rectangle.
                var thumb = e.OriginalSource as Thumb;
                if (parentControl == null || IsStylusOver || CloudGlobal.Instance.IsBoardOpen || thumb != null)
                {
                    e.Handled = true;
                    return;
                }
                // Pushes the control's stylus-over state to the global state and to every file
                // model, so item templates can style stylus and mouse hover differently.
                CloudGlobal.Instance.IsStylusOver = IsStylusOver;
                CloudGlobal.Instance.CloudFileModels.ToList().ForEach(f => f.IsStylusHover = IsStylusOver);
                var model = (e.OriginalSource as FrameworkElement).DataContext as CloudFileModel;
                // Moves over an item whose BshowUpdateTitle is true are ignored, so neither drag
                // nor selection starts from it.
                if (model != null && model.BshowUpdateTitle)
                {
                    return;
                }
                // Button released but an adorner still present: the drag visual is torn down here
                // with the same cleanup as button-up. When exactly one drop model exists, every
                // item's hover flag is also cleared.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    if (adorner != null)
                    {
                        AdornerLayer.Remove(adorner);
                        adorner = null;
                        if (GetDropCloudModel().Count == 1)
                        {
                            CloudGlobal.Instance.CloudFileModels.ToList().ForEach(f =>
                            {
                                f.IsHover = false;
                            });
                        }
                        ListFiles_MouseLeftButtonUp(null, null);
                    }
                    return;
                }
                // Drag path. distance is the summed length of every move since the press, not the
                // straight-line offset. For example, moves of 4, 4 and 3 units give 11, and the
                // drag starts on the third move.
                if (isDownOnFiles)
                {
                    var currentPos = e.GetPosition(this);
                    // default(Point) is (0,0), used as "no previous point", so the first move only
                    // records a position and adds nothing.
                    if (bgnPoint != default(Point))
                    {
                        this.distance += (currentPos - bgnPoint).Length;
                    }
                    bgnPoint = currentPos;
                    if (distance > 10 && model != null)
                    {
                        // Dragging an item that is not selected first clears the selection and
                        // droping flags of all selected items, then marks only that item as
                        // droping and hovered. The drag then carries that one item rather than the
                        // old selection.
                        var items = CloudGlobal.Instance.CloudFileModels.GetSelectModel;
                        if (!model.IsSelect && items.Count() > 0)
                        {
                            foreach (var item in items)
                            {
                                item.IsSelect = false;
                                item.IsDroping = false;
                            }
                        }
                        if (!model.IsSelect)
                        {
                            model.IsDroping = true;
                            model.IsHover = true;
                        }
                        var m = (e.OriginalSource as FrameworkElement).DataContext as CloudFileModel;
                        PreviewDoDrag(m);
                        // The foreground window's path is only written to the console for tracing;
                        // it does not change the drag.
                        string foreGroundPath = WindowApi.GetForegroundWindowPath();
                        Console.WriteLine(String.Format("ListFiles_MouseMove:{0}", foreGroundPath));
                    }
                }
                else if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Ctrl alone or Shift alone keeps the selection rectangle at zero size, so
                    // those clicks are left to the list's own multi-select. ModifierKeys is
                    // compared for equality, so Ctrl+Shift together does not match and the
                    // rectangle is still drawn.
                    if ((System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control) ||
                        (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift))
                    {
                        rectSelect.Width = rectSelect.Height = 0;
                        return;
                    }
                    rectSelect.Visibility = Visibility.Visible;
                    // Rubber-band selection in listView coordinates: the first move of a press
                    // fixes startPos, and the size is the absolute difference on each axis.
                    Point p = e.MouseDevice.GetPosition(listView);
                    if (isFirstDown)
                    {
                        isFirstDown = false;
                        startPos = p;
                    }
                    rectSelect.Height = Math.Abs(p.Y - startPos.Y);
                    rectSelect.Width = Math.Abs(p.X - startPos.X);
                    // The top-left corner is the smaller X and smaller Y of the two points. For
                    // example, start (100,100) and pointer (40,60) give left 40, top 60, width 60
                    // and height 40. When either coordinate equals the start value, no branch
                    // matches and the position stays as it was, while that side's size is 0.
                    if (p.Y < startPos.Y && p.X < startPos.X)
                    {
                        Canvas.SetLeft(rectSelect, p.X);
                        Canvas.SetTop(rectSelect, p.Y);
                    }
                    else if (p.Y > startPos.Y && p.X > startPos.X)
                    {
                        Canvas.SetLeft(rectSelect, startPos.X);
                        Canvas.SetTop(rectSelect, startPos.Y);
                    }
                    else if (p.Y > startPos.Y && p.X < startPos.X)
                    {
                        Canvas.SetLeft(rectSelect, p.X);
                        Canvas.SetTop(rectSelect, startPos.Y);
                    }
                    else if (p.Y < startPos.Y && p.X > startPos.X)
                    {
                        Canvas.SetLeft(rectSelect, startPos.X);
                        Canvas.SetTop(rectSelect, p.Y);
                    }
                }
            }
            catch (Exception ex)
            {

                // Exceptions are logged at Debug level and swallowed, so a failure on one move
                // does not stop later move events.
                log.Debug("ListFiles_MouseMove: " + ex.ToString());
            }
        }
        /// <summary>
        /// FilePreviews the mouse or touch down drag ready.
        /// </summary>
        /// <param name="model">The model.</param>
        private void FilePreviewMouseOrTouchDownDragReady(CloudFileModel model)
        {
            // When the pressed item is selected, every selected item becomes droping and loses
            // hover, so the whole selection is dragged. An unselected item is marked later, in
            // ListFiles_MouseMove.
            var listModel = CloudGlobal.Instance.CloudFileModels;
            var item = listModel.GetSelectModel;
            if (model.IsSelect)
            {
                foreach (var m in item)
                {
                    m.IsDroping = true;
                    m.IsHover = false;
                }
            }

            #region 多个文件拖动时设置拖动时的样式
            // Rebuilds the drag visual from scratch: a count badge plus a circle icon, a folder or
            // zip glyph stack, or an image thumbnail.
            _dragAdornerGrid.Children.Clear();
            _dragAdornerGrid.ColumnDefinitions.Clear();
            _dragAdornerGrid.RowDefinitions.Clear();

            var brushConvert = new BrushConverter();
            var txtCount = new TextBlock()
            {
                Text = listModel.GetDropingModel.Count() <= 99 ? listModel.GetDropingModel.Count().ToString() : "99",
                Foreground = (Brush)brushConvert.ConvertFromString("#FFFFFF"),
                FontSize = 10,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                IsHitTestVisible = false
            };

            var borderCount = new Border()
            {
                Width = 18,
                Height = 18,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                CornerRadius = new CornerRadius(9),
                Background = (Brush)brushConvert.ConvertFromString("#D95040"),

                Child = txtCount,
                Visibility = listModel.GetDropingModel.Count() > 1 ? Visibility.Visible : Visibility.Collapsed,
                IsHitTestVisible = false
            };
            #endregion
            // Items without an image thumbnail get a 48×48 circle (corner radius 24 equals half
            // the size) at 0.54 opacity. It is filled with the extension colour for plain files
            // and left transparent for folders and zips.
            if (!model.IsThumbnail)
            {
                var border = new Border()
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Opacity = 0.54,
                    Width = 48,
                    Height = 48,
                    Background = !model.IsDir && !model.IsZip ? (Brush)brushConvert.ConvertFromString(model.ThumbnailColor) : (Brush)brushConvert.ConvertFromString("Transparent"),
                    CornerRadius = new CornerRadius(24),
                    IsHitTestVisible = false
                };
                var textBlock = new TextBlock()
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontSize = model.IsDir ? 48 : 27,
                    Text = model.ThumbnailFontIcon,
                    Foreground = model.IsDir ? (Brush)brushConvert.ConvertFromString(model.ThumbnailColor) : (Brush)brushConvert.ConvertFromString("White"),
                    Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as Style,
                    IsHitTestVisible = false
                };
                border.Child = textBlock;
                _dragAdornerGrid.Children.Clear();
                _dragAdornerGrid.Children.Add(border);
                _dragAdornerGrid.Children.Add(borderCount);

                // Folders replace the single glyph with four glyphs stacked in one Grid cell, each
                // in its own colour, which together form a multi-coloured folder icon.
                if (model.IsDir)
                {
                    var dirGrid = new Grid();
                    var textBlock1 = new TextBlock()
                    {
                        FontSize = 48,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Text = SR.GetString("icon_file_file3_4"),
                        Foreground = (Brush)brushConvert.ConvertFromString("#FFA000"),
                        Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as Style,
                        IsHitTestVisible = false
                    };
                    var textBlock2 = new TextBlock()
                    {
                        FontSize = 48,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Text = SR.GetString("icon_file_file3_3"),
                        Foreground = (Brush)brushConvert.ConvertFromString("#FFA000"),
                        Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as Style,
                        IsHitTestVisible = false
                    };
                    var textBlock3 = new TextBlock()
                    {
                        FontSize = 48,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Text = SR.GetString("icon_file_file3_2"),
                        Foreground = (Brush)brushConvert.ConvertFromString("#FFFAED"),
                        Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as Style,
                        IsHitTestVisible = false
                    };
                    var textBlock4 = new TextBlock()
                    {
                        FontSize = 48,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Text = SR.GetString("icon_file_file3_1"),
                        Foreground = (Brush)brushConvert.ConvertFromString("#FDCE62"),
                        Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as Style,
                        IsHitTestVisible = false
                    };
                    dirGrid.Children.Add(textBlock1);
                    dirGrid.Children.Add(textBlock2);
                    dirGrid.Children.Add(textBlock3);
                    dirGrid.Children.Add(textBlock4);
                    // Assigning the folder grid as the border's Child replaces the single glyph
                    // set above.
                    border.Child = dirGrid;

                    _dragAdornerGrid.Children.Clear();
                    _dragAdornerGrid.Children.Add(border);
                    _dragAdornerGrid.Children.Add(borderCount);
                }
                else if (model.IsZip)
                {
                    //zip图标重写
                    var zipGrid = new Grid();
                    var textBlock1 = new TextBlock()
                    {
                        FontSize = 48,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Text = SR.GetString("icon_file_zip1"),
                        Foreground = (Brush)brushConvert.ConvertFromString("#FDCE62"),
                        Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as Style,
                        IsHitTestVisible = false
                    };
                    var textBlock2 = new TextBlock()
                    {
                        FontSize = 48,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Text = SR.GetString("icon_file_zip2"),
                        Foreground = (Brush)brushConvert.ConvertFromString("#FFA000"),
                        Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as Style,
                        IsHitTestVisible = false
                    };
                    var textBlock3 = new TextBlock()
                    {
                        FontSize = 48,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Text = SR.GetString("icon_file_zip3"),
                        Foreground = (Brush)brushConvert.ConvertFromString("#FFFFFF"),
                        Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as Style,
                        IsHitTestVisible = false
                    };

                    zipGrid.Children.Add(textBlock1);
                    zipGrid.Children.Add(textBlock2);
                    zipGrid.Children.Add(textBlock3);
                    border.Child = zipGrid;

                    _dragAdornerGrid.Children.Clear();
                    _dragAdornerGrid.Children.Add(border);
                    _dragAdornerGrid.Children.Add(borderCount);
                }
            }
            else
            {
                // Thumbnail items use a 207×123 image of SnapThumbsLocal at 0.54 opacity, filled
                // with UniformToFill. The count badge sits inside the border, 4 units in from the
                // bottom-right corner.
                borderCount.Margin = new Thickness(0, 0, 4, 4);
                var border = new Border()
                {
                    Width = 207,
                    Height = 123,
                    Background = new ImageBrush(model.SnapThumbsLocal) { Opacity = 0.54, Stretch = Stretch.UniformToFill },
                    Child = borderCount,
                    IsHitTestVisible = false
                };
                _dragAdornerGrid.Children.Add(border);
            }
        }
        /// <summary>
        /// FilePreviewMouseOrTouchDownDragReadyEnd.
        /// </summary>
        /// <param name="model">The model</param>
        private void FilePreviewMouseOrTouchDownDragReadyEnd(CloudFileModel model)
        {
            // Arms a drag: move handlers act on isDownOnFiles, and its value is mirrored into
            // listView.Tag so bindings or triggers can read it. The grid stops accepting drops
            // until ListFiles_MouseLeftButtonUp or FilePreviewMouseOrTouchDownNotDrag turns
            // AllowDrop back on.
            isDownOnFiles = true;
            listView.Tag = isDownOnFiles;
            gridFiles.AllowDrop = false;
            (DataContext as CloudFileModels).DropChooseModel = model;
            (DataContext as CloudFileModels).DropingNum = CloudGlobal.Instance.CloudFileModels.GetDropingModel.Count();
        }

        /// <summary>
        /// 根据文件扩展名获取缩略图颜色
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <returns></returns>
        private string GetThumbnailColor(string path)
        {
            // Maps a file's extension, made lower case, to a colour resource: "a.PPTX" and
            // "a.pptx" both give orange. A path without an extension takes the "" case. The path
            // must not be null, because Path.GetExtension(null) returns null and ToLower would
            // then throw.
            switch (Path.GetExtension(path).ToLower())
            {
                case ".ppt":
                case ".pptx":
                    return SR.GetString("Color.Rainbow.Orange");
                case ".doc":
                case ".docx":
                case ".zip":
                case ".rar":
                    return SR.GetString("Color.Rainbow.Blue");
                case ".pdf":
                    return SR.GetString("Color.Rainbow.Red");
                case ".txt":
                    return SR.GetString("Color.Rainbow.Violet");
                case ".xls":
                case ".xlsx":
                case ".xlsm":
                case ".xlsb":
                case ".xlt":
                case ".xltx":
                case ".xltm":
                case ".xlam":
                    return SR.GetString("Color.Rainbow.Green");
                case ".png":
                case ".jpg":
                case ".jpeg":
                case ".bmp":
                case ".gif":
                case ".svg":
                case ".tif":
                    return SR.GetString("Color.Rainbow.Blue");
                case ".mp3":
                case ".wav":
                case ".wma":
                case ".ogg":
                case ".aac":
                    return SR.GetString("Color.Rainbow.05");
                case ".3gp":
                case ".mkv":
                case ".flv":
                case ".avi":
                case ".mp4":
                case ".rmvb":
                case ".rm":
                case ".wmv":
                case ".mpg":
                case ".swf":
                    return SR.GetString("Color.Rainbow.08");
                case "":
                    return SR.GetString("Color.Rainbow.06");
                default:
                    // Any extension not listed gets green, the same as spreadsheets. For example,
                    // ".tiff" gets the image icon from GetThumbnailFontIcon but the default colour
                    // here.
                    return SR.GetString("Color.Rainbow.Green");
            }
        }

        /// <summary>
        /// 根据文件扩展名获取图标字符
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <returns></returns>
        private string GetThumbnailFontIcon(string path)
        {
            // Chooses the icon glyph resource in the same way as GetThumbnailColor. A path with no
            // extension falls to the default glyph here, although it has a colour of its own in
            // GetThumbnailColor.
            switch (Path.GetExtension(path).ToLower())
            {
                case ".ppt":
                case ".pptx":
                    return SR.GetString("icon_file_ppt_2");
                case ".doc":
                case ".docx":
                    return SR.GetString("icon_file_doc_2");
                case ".pdf":
                    return SR.GetString("icon_file_pdf_2");
                case ".txt":
                    return SR.GetString("icon_file_txt_2");
                case ".xls":
                case ".xlsx":
                case ".xlsm":
                case ".xlsb":
                case ".xlt":
                case ".xltx":
                case ".xltm":
                case ".xlam":
                    return SR.GetString("icon_file_xls_2");
                case ".png":
                case ".jpg":
                case ".jpeg":
                case ".gif":
                case ".tif":
                case ".tiff":
                case ".bmp":
                case ".svg":
                    return SR.GetString("icon_file_img_2");
                case ".mp3":
                case ".wav":
                case ".wma":
                case ".ogg":
                case ".aac":
                    return SR.GetString("icon_file_mp3_2");
                case ".3gp":
                case ".mkv":
                case ".flv":
                case ".avi":
                case ".mp4":
                case ".rmvb":
                case ".rm":
                case ".wmv":
                case ".swf":
                case ".mpg":
                    return SR.GetString("icon_file_video_2");
                case ".zip":
                case ".rar":
                    return SR.GetString("icon_file_zip_2");
                default:
                    return SR.GetString("icon_file_default_2");
            }
        }

        /// <summary>
        /// Handles the TouchMove event of the ListFiles control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TouchEventArgs"/> instance containing the event data.</param>
        private void ListFiles_TouchMove(object sender, TouchEventArgs e)
        {
            if (parentControl == null)
            {
                return;
            }

            // A touch move whose bounds equal the point captured at TouchEnter has not really
            // moved, so it is ignored.
            if (touchPoint != null && touchPoint.Bounds == e.GetTouchPoint(listView).Bounds)
            {
                return;
            }
            try
            {
                CloudGlobal.Instance.IsStylusOver = IsStylusOver;
                CloudGlobal.Instance.CloudFileModels.ToList().ForEach(f => f.IsStylusHover = IsStylusOver);
                var model = (e.OriginalSource as FrameworkElement).DataContext as CloudFileModel;
                if (model != null && model.BshowUpdateTitle)
                {
                    return;
                }
                if (isDownOnFiles)
                {
                    // A drag whose first touch landed on a ScrollViewer would have its later touch
                    // events taken by it, so all of its touch captures are released.
                    if (e.OriginalSource is ScrollViewer)
                    {
                        var scrollViewer = e.OriginalSource as ScrollViewer;

                        //如果第一次拖拽对象是滚动条，会吃掉事件
                        if (scrollViewer != null)
                        {
                            scrollViewer.ReleaseAllTouchCaptures();
                        }
                    }

                    // Distance adds up in listView coordinates here, while the mouse path uses
                    // this control's coordinates. The threshold of 10 is the same.
                    var currentPos = e.GetTouchPoint(listView).Position;
                    if (bgnPoint != default(Point))
                    {
                        this.distance += (currentPos - bgnPoint).Length;
                    }
                    bgnPoint = currentPos;
                    if (distance > 10)
                    {
                        // Touch drags always start from the first drop model, not from the element
                        // under the finger.
                        var item = GetDropCloudModel().FirstOrDefault();
                        PreviewDoDrag(item);
                        string foreGroundPath = WindowApi.GetForegroundWindowPath();
                        Console.WriteLine(String.Format("ListFiles_TouchMove:{0}", foreGroundPath));
                    }
                }
                else
                {
                    // With no drag armed and a stylus over the list, hover highlights on every
                    // item are cleared.
                    if (IsStylusOver)
                    {
                        foreach (var item in CloudGlobal.Instance.CloudFileModels)
                        {
                            item.IsHover = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                log.Debug("ListFiles_TouchMove: " + ex.ToString());
            }
        }
        /// <summary>
        /// Handles the PriviewTouchDown event of the ListFiles control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TouchEventArgs"/> instance containing the event data.</param>
        private void ListFiles_PriviewTouchDown(object sender, TouchEventArgs e)
        {

            if (e.OriginalSource != null && e.OriginalSource is FrameworkElement)
            {

                // Touches on a checkbox or its templated border return at once, so ticking an item
                // never arms a drag.
                if (e.OriginalSource is Border && (e.OriginalSource as Border).TemplatedParent is CheckBox)
                {
                    return;
                }

                if (e.OriginalSource is CheckBox)
                {
                    return;
                }
                if ((e.OriginalSource as FrameworkElement).DataContext is CloudFileModel)
                {
                    var model = (e.OriginalSource as FrameworkElement).DataContext as CloudFileModel;
                    // Order matters: the visual and droping flags are prepared, the touch device
                    // is captured to the list so later moves and up events reach it, and then the
                    // drag is armed.
                    FilePreviewMouseOrTouchDownDragReady(model);
                    e.TouchDevice.Capture(sender as FrameworkElement);
                    FilePreviewMouseOrTouchDownDragReadyEnd(model);
                }
                else
                {
                    // A touch on anything that is not a file item disarms the drag and lets the
                    // grid accept drops again.
                    FilePreviewMouseOrTouchDownNotDrag();
                }
            }
        }
        /// <summary>
        /// Handles the TouchEnter event of the ListFiles control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TouchEventArgs"/> instance containing the event data.</param>
        private void ListFiles_TouchEnter(object sender, TouchEventArgs e)
        {


            // Stores the entry point that ListFiles_TouchMove uses to skip moves that do not
            // change position.
            touchPoint = e.GetTouchPoint(listView);
        }


        /// <summary>
        /// Handles the TouchUp event of the ListFiles control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TouchEventArgs"/> instance containing the event data.</param>
        private void ListFiles_TouchUp(object sender, TouchEventArgs e)
        {
            // Reuses the mouse button-up cleanup; that method reads neither sender nor e, so the
            // null argument is harmless.
            ListFiles_MouseLeftButtonUp(sender, null);
        }

        /// <summary>
        /// FilePreviewMouseOrTouchDownNotDrag.
        /// </summary>
        private void FilePreviewMouseOrTouchDownNotDrag()
        {
            // Disarms a drag: clears isDownOnFiles, mirrors it into listView.Tag, and lets the
            // grid accept drops again.
            isDownOnFiles = false;
            listView.Tag = isDownOnFiles;
            gridFiles.AllowDrop = true;
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when ShowNetErrorMsg returns false.
            if (!this.ShowNetErrorMsg())
            {
                return;
            }
            // Only one step runs per press, in this order: restore a saved search, otherwise clear
            // the active search text, otherwise move back one breadcrumb.
            if (!string.IsNullOrEmpty(BackSearch))
            {
                (parentControl.DataContext as CloudFileModels).SearchString = BackSearch;
                BackSearch = "";
            }
            else if (parentControl != null && !string.IsNullOrEmpty(txtSearch.Text))
            {
                txtSearch.Text = "";
            }
            else if (breadPath.SelectedIndex > 0)
            {
                GernerMethod.SendDotModel(DotOperaType.ClickFileBack, SelectFileType.ToolBoxTxtOrg);
                isLastbreadPath = true;
                // Breadcrumb index 2 jumps straight to 0; any higher index steps back by one, so
                // index 3 becomes 2. An index of 0 or 1 never reaches this branch's else arm,
                // because of the > 0 check.
                breadPath.SelectedIndex = breadPath.SelectedIndex == 2 ? 0 : breadPath.SelectedIndex -= 1;
            }
        }


        private void CbxFileType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The statistics call gets the 1-based position, while ShowFileType gets the 0-based
            // index. For example, the first entry sends 1 and shows type 0.
            var index = (sender as ComboBox).SelectedIndex;
            GernerMethod.SendDotModel(DotOperaType.ClickOtherFile, index + 1);
            ShowFileType(index);
        }
    }

}
