/*
 * Shows the contents of one local folder in a WPF user control, with a breadcrumb trail for moving
 * into subfolders and back up. The first Loaded event either restores the crumb trail saved by
 * CloudGlobal under the root folder's name or seeds it with the root folder and a hidden "..."
 * crumb. It then queues the view model's Init on the dispatcher; Task_Completed swaps between the
 * file list and the empty view. A click on a folder appends a crumb, and a breadcrumb selection
 * reloads the list only when isLastbreadPath was set just before it. A click on a file sends
 * images to the whiteboard, sends PowerPoint files over the named pipe, and opens Word and PDF
 * files in the document viewer or through Explorer, then reports a usage dot.
 */
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.DataModel.NetMsgModel;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.Windows;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.DocumentsShow;
using Com.Zenvelin.DocumentsShow.Models;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using EventCore;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// NativeFileListControl.xaml 的交互逻辑
    /// </summary>
    public partial class NativeFileListControl : UserControl
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Breadcrumb items: index 0 is the root folder, index 1 is the "..." placeholder that
        /// stands in for collapsed crumbs, and index 2 onward are subfolders opened from the list.
        /// BtnBack_Click, BreadPath_SelectionChanged and ContentControl_SizeChanged all rely on
        /// this layout.
        /// </summary>
        public ObservableCollection<Crumb> CrumbPaths = new ObservableCollection<Crumb>();
        /// <summary>
        /// Resolved from the control's XAML resources on every access, so it always returns the
        /// instance declared in the markup.
        /// </summary>
        private NativeFileListViewModel fileListViewModel => (NativeFileListViewModel)Resources["fileListViewModel"];

        /// <summary>
        /// Item under the pointer at left mouse-down; MouseUpClick treats the press as a click only
        /// when the release lands on this same item.
        /// </summary>
        private NativeFileModel selFile;
        /// <summary>
        /// Anchor index into CloudGlobal's cloud file list for shift-click range selection;
        /// OpenFolder resets it to 0.
        /// </summary>
        int lastIndex;
        private DateTime fileClickTime = DateTime.Now;
        public string BackSearch = "";
        public long? LastCheckTime;
        public System.Timers.Timer TimerData;
        private DateTime pptSaveTime = DateTime.Now;
        private string bootPathName = string.Empty;
        string bootPath = string.Empty;
        /// <summary>
        /// Gate for BreadPath_SelectionChanged: only a selection change that follows a crumb click,
        /// the back button or OpenFolder reloads the list, and the handler clears the flag once it
        /// acts.
        /// </summary>
        private bool isLastbreadPath = false;
        /// <summary>
        /// When true, OpenFile skips the whiteboard and screen display paths and falls through to
        /// Explorer; it is cleared at the end of every OpenFile that gets past the PowerPoint
        /// checks.
        /// </summary>
        private bool isDownEdit=false;
        /// <summary>
        /// Lower-case extensions compared against Path.GetExtension(...).ToLower(), so any casing
        /// of .DOC, .Docx or .PDF matches.
        /// </summary>
        List<string> docPdfExtensions = new List<string>
        {
            ".doc" ,
            ".docx" ,
            ".pdf" ,
        };
        /// <summary>
        /// Pending dispatcher operation that runs the view model's Init; RefleshFiles and Unloaded
        /// abort it so that an older load does not run after a newer request.
        /// </summary>
        System.Windows.Threading.DispatcherOperation task;
        /// <summary>
        /// Makes the Loaded logic run once, because WPF can raise Loaded again when the control is
        /// re-parented or shown again.
        /// </summary>
        private bool isInit = false;
        /// <summary>
        /// Selects which usage dot type OpenFile reports: desktop or drive when true, the "other"
        /// type when false.
        /// </summary>
        bool isNativeDriver = true;
        public NativeFileListControl(string folderName,string folderPath, bool isNative)
        {
            this.bootPathName = folderName;
            this.bootPath = folderPath;
            this.isNativeDriver = isNative;
            InitializeComponent();
            Crumb.Follow(breadPath);

            // Loaded builds the crumb trail and starts the first load; Unloaded saves the trail
            // and stops any pending load.
            this.Loaded += FileListContent_Loaded;
            this.Unloaded += FileListContent_Unloaded;
        }

        //扫描完成，隐藏加载动画,显示文件列表
        private void Task_Completed(object sender, EventArgs e)
        {
            // Runs when the queued Init operation finishes. A non-empty list is handed to
            // largeFile and scrolled to the top, and an empty list shows gridEmpty instead; in
            // both cases the waiting box opened by Loaded or SelectionChanged is closed.
            if (fileListViewModel.NativeFileListModel.Count > 0)
            {
                this.largeFile.SetFiles(fileListViewModel.NativeFileListModel);
                this.largeFile.ScollToHome();
                gridEmpty.Visibility = Visibility.Collapsed;
                gridMain.Visibility = Visibility.Visible;
                WaitingBox.CloseMsg(true);
            }
            else
            {
                gridMain.Visibility = Visibility.Collapsed;
                gridEmpty.Visibility = Visibility.Visible;
                WaitingBox.CloseMsg(true);
            }
        }

        private void ListFiles_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ending a left-button press on the list hides the drag-selection rectangle and
            // shrinks it to zero size.
            ResetRect();
        }

        #region ControlEvent

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // At the root (index 0) there is nothing to go back to. From index 2 the step goes
            // straight to 0 because index 1 is the "..." placeholder, which
            // BreadPath_SelectionChanged ignores; from index 3 or higher it steps back one crumb.
            if (this.breadPath.SelectedIndex > 0)
            {
                GernerMethod.SendDotModel(DotOperaType.Driver_FolderClick, SelectFileType.Directory);
                // Armed before SelectedIndex changes so that the resulting SelectionChanged
                // reloads the list.
                isLastbreadPath = true;
                if (this.breadPath.SelectedIndex == 2)
                {
                    this.breadPath.SelectedIndex = 0;
                }
                else
                {
                    this.breadPath.SelectedIndex--;
                }
            }
        }

        private void CbSelectFile_Checked(object sender, RoutedEventArgs e)
        {
            log.Debug("Cloud CbSelectFile_Checked Begin");
            // Every item gets the same ShowCheck value: checkboxes stay visible while at least one
            // item is selected, unless a stylus is over the window or the whiteboard is open.
            CloudGlobal.Instance.CloudFileModels.ToList().ForEach(f => { f.ShowCheck = CloudGlobal.Instance.CloudFileModels.ToList().Exists(c => c.IsSelect) && !CloudGlobal.Instance.IsStylusOver && !CloudGlobal.Instance.IsBoardOpen; });

            // Refreshes the "selected: N" label; the label's background rectangle is hidden once
            // the count drops to 0.
            var selectCount = CloudGlobal.Instance.CloudFileModels.Where(s => s.IsSelect).Count();
            if (selectCount > 0)
            {
                // The label update is marshalled through the application dispatcher with a
                // synchronous Invoke, so it is finished before the handler logs its end.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    (DataContext as CloudFileModels).SelectNum = "已选：" + selectCount.ToString();
                    rectSelectNum.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    (DataContext as CloudFileModels).SelectNum = "";
                    rectSelectNum.Visibility = Visibility.Collapsed;
                }));
            }
            log.Debug("Cloud CbSelectFile_Checked End");
        }

        private void CbSelectFile_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same recalculation as the Checked handler, but it runs without the dispatcher hop
            // and sets the label directly.
            CloudGlobal.Instance.CloudFileModels.ToList().ForEach(f => { f.ShowCheck = CloudGlobal.Instance.CloudFileModels.ToList().Exists(c => c.IsSelect) && !CloudGlobal.Instance.IsStylusOver && !CloudGlobal.Instance.IsBoardOpen; });

            var selectCount = CloudGlobal.Instance.CloudFileModels.Where(s => s.IsSelect).Count();
            if (selectCount > 0)
            {
                (DataContext as CloudFileModels).SelectNum = "已选：" + selectCount.ToString();
                this.rectSelectNum.Visibility = Visibility.Visible;
            }
            else
            {
                (DataContext as CloudFileModels).SelectNum = "";
                this.rectSelectNum.Visibility = Visibility.Collapsed;
            }
        }

        private void CbSelectFile_LeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CloudFileModel cloud = (e.OriginalSource as FrameworkElement).DataContext as CloudFileModel;
            // Holding Shift selects a range between the anchor (lastIndex) and the clicked item,
            // after clearing the previous selection. Without Shift, the click only moves the
            // anchor.
            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift)
            {
                CloudGlobal.Instance.ClearSelectModel();
                var index = CloudGlobal.Instance.CloudFileModels.IndexOf(cloud);
                // Clicking above the anchor selects index+1 through lastIndex, and clicking below
                // it selects lastIndex through index-1, so the anchor is included and the clicked
                // row is not. Example: with anchor 2, clicking 5 selects 2, 3 and 4, and clicking
                // 0 selects 1 and 2. An item missing from the list gives IndexOf -1, which selects
                // 0 through the anchor.
                if (index < lastIndex)
                {
                    for (int i = index + 1; i <= lastIndex; i++)
                    {
                        CloudGlobal.Instance.CloudFileModels[i].IsSelect = true;
                    }
                }
                else
                {
                    for (int i = lastIndex; i < index; i++)
                    {
                        CloudGlobal.Instance.CloudFileModels[i].IsSelect = true;
                    }
                }
            }
            else
            {
                lastIndex = CloudGlobal.Instance.CloudFileModels.IndexOf(cloud);
            }
        }

        #region 导航route
        private void BreadPath_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var crumb = (e.OriginalSource as FrameworkElement).DataContext as Crumb;
            // Pressing the "..." placeholder does not arm navigation, so any selection it causes
            // is ignored.
            if (crumb != null && crumb.Address == "...")
            {
                return;
            }    
            this.isLastbreadPath = true;
        }


        private async void BreadPath_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes that were not armed and any selection of the "..." crumb
            // at index 1.
            if (!isLastbreadPath || (sender as BreadcrumbNavigation).SelectedIndex == 1)
            {
                return;
            }
            isLastbreadPath = false;
            // The back button is disabled only at the root crumb.
            if ((sender as BreadcrumbNavigation).SelectedIndex == 0)
            {
                btnBack.IsEnabled = false;
            }
            else
            {
                btnBack.IsEnabled = true;
            }
            if (IsLoaded)
            {
                // With a real event, the list and empty views are hidden and a waiting box is
                // shown until Task_Completed closes it; on screen mode there is an extra 50 ms
                // delay before the reload is queued.
                if (e != null)
                {
                    gridEmpty.Visibility = Visibility.Collapsed;
                    gridMain.Visibility = Visibility.Collapsed;
                    WaitingBox.ShowTransparent(this, SR.GetString("In Loading"));
                    if (GlobalConfig.IsScreen == true)
                    {
                        await Task.Delay(50);
                    }
                }
                if ((sender as BreadcrumbNavigation).SelectedIndex != -1)
                {
                    // Every crumb carries its folder as a NativeFileModel in BindingData, and that
                    // folder is reloaded. Without one, the event is marked handled and the waiting
                    // box is closed because no load will follow.
                    var m = CrumbPaths[(sender as BreadcrumbNavigation).SelectedIndex].BindingData as NativeFileModel;
                    if (m == null && e != null)
                    {
                        e.Handled = true;
                        WaitingBox.CloseMsg(true);
                        return;
                    }
                    RefleshFiles(m);
                }
            }
        }
        #endregion
        /// <summary>
        /// 计算路径的总长度
        /// </summary>
        private void ContentControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Runs only when there are subfolder crumbs beyond the root and "..." (more than 2
            // items). Each crumb is given the space budget gridTool.ActualWidth - 260, everything
            // is made visible except "...", and measured text widths are added up.
            if (CrumbPaths.Count > 2)
            {
                double strWidth = 0;
                int index = 0;
                foreach (Crumb item in CrumbPaths)
                {
                    item.Width = gridTool.ActualWidth - 260;
                    item.IsVisibility = true;
                }
                CrumbPaths[1].IsVisibility = false;
                var typeface = new Typeface(breadPath.FontFamily, breadPath.FontStyle, breadPath.FontWeight, breadPath.FontStretch);
                foreach (Crumb item in CrumbPaths)
                {
                    if (item.IsVisibility)
                    {
                        var widthTest = new FormattedText(item.Address, Thread.CurrentThread.CurrentCulture, breadPath.FlowDirection, typeface, breadPath.FontSize, breadPath.Foreground);
                        // A crumb costs its text width + 15 when that fits in 162; longer names
                        // are capped at 162 + 13 = 175. Example: text 40 costs 55, text 200 costs
                        // 175.
                        if (widthTest.Width + 15 <= 162)
                        {
                            strWidth = strWidth + widthTest.Width + 15;
                        }
                        else
                        {
                            strWidth += 162 + 13;
                        }
                        // On overflow, the crumb just after the last hidden one is hidden, its
                        // cost is subtracted, and "..." is shown in its place. Example with a
                        // budget of 400: root 55, A 175, B 115 and C 75 reach 420 at C, so A
                        // (after hidden index 1) is hidden, giving 245, and the cost of "..." is
                        // added back once.
                        if (strWidth > gridTool.ActualWidth - 260)
                        {
                            for (int i = 0; i < CrumbPaths.Count; i++)
                            {
                                if (CrumbPaths[i].IsVisibility == false)
                                {
                                    index = i;
                                }
                            }
                            // Stops when the last hidden crumb is already the final one, so there
                            // is nothing left to collapse.
                            if (index + 1 >= CrumbPaths.Count)
                            {
                                break;
                            }
                            CrumbPaths[index + 1].IsVisibility = false;
                            var widthNext = new FormattedText(CrumbPaths[index + 1].Address, Thread.CurrentThread.CurrentCulture, this.FlowDirection, typeface, this.FontSize, this.Foreground);
                            if (widthNext.Width + 15 <= 162)
                            {
                                strWidth = strWidth - widthNext.Width - 15;
                            }
                            else
                            {
                                strWidth -= 162 + 13;
                            }
                            // The cost of "..." is added only the first time it turns visible;
                            // later collapses only subtract.
                            if (CrumbPaths[1].IsVisibility == false)
                            {
                                var widthOne = new FormattedText(CrumbPaths[1].Address, Thread.CurrentThread.CurrentCulture, this.FlowDirection, typeface, this.FontSize, this.Foreground);
                                strWidth += widthOne.Width + 15;
                            }
                            CrumbPaths[1].IsVisibility = true;
                        }
                    }
                }
            }

        }

        private void CbStyleTypeChanged(object sender, RoutedEventArgs e)
        {
            // The usage dot records view mode 1 when the style toggle is checked and 2 otherwise.
            GernerMethod.SendDotModel(DotOperaType.Driver_SwitchViewModel, cbStyleType.IsChecked == true ? 1 : 2);
        }

        #endregion

        #region 打开文件

        private void MouseDownClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Marks the press time for each button, but only a left press on a file item
                // records selFile. The event is always marked handled in the finally block.
                fileClickTime = DateTime.Now;
                if (e.ChangedButton != MouseButton.Left)
                {
                    return;
                }
                NativeFileModel cloud = (e.OriginalSource as FrameworkElement).DataContext as NativeFileModel;
                if (cloud == null)
                {
                    return;
                }
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    selFile = cloud;
                }
            }
            catch (Exception ex)
            {
                log.Error("FilistContent_MouseDownClick:" + ex.ToString());
            }
            finally
            {
                e.Handled = true;
            }
        }

        private void MouseUpClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var time = DateTime.Now - fileClickTime;
                NativeFileModel cloud = (e.OriginalSource as FrameworkElement).DataContext as NativeFileModel;
                if (cloud == null)
                {
                    return;
                }
                else
                {
                    if (e.RightButton == MouseButtonState.Released && e.ChangedButton == MouseButton.Right)
                    {
                        return;
                    }
                }
                if (e.ChangedButton != MouseButton.Left)
                {
                    return;
                }

                // A press and release on the same item count as a click. selFile is cleared
                // afterwards, so each later release needs a new mouse-down.
                if (cloud == selFile)
                {
                    bool isPPTOpen = CloudGlobal.Instance.IsPPT;
                    // When the whiteboard is open, an image is not opened as a file. The
                    // whiteboard window, whose handle is stored as the host window's Uid, is
                    // brought to the front, the host window is closed, and the image is inserted.
                    if (CloudGlobal.Instance.IsBoardOpen && cloud.FileType == SourceType.ImageFile)
                    {
                        int result;
                        if (int.TryParse(Window.GetWindow(this).Uid, out result))
                        {
                            NativeMethods.SetForegroundWindow((IntPtr)result);
                        }
                        Window.GetWindow(this).Close();
                        AddImageToWhiteBoard(cloud, isPPTOpen);
                    }
                    else
                    {
                        if (cloud.IsDir)
                        {
                            OpenFolder(cloud);
                        }
                        else
                        {
                            // IsOpen blocks repeat clicks from opening the same file again while
                            // it is being opened; OpenFile clears it on its early-return paths.
                            if (!cloud.IsOpen)
                            {
                                cloud.IsOpen = true;
                                OpenFile(cloud);
                            }
                        }
                        // The item's selection and hover state is cleared after a folder or file
                        // is opened.
                        cloud.IsSelect = false;
                        cloud.IsHover = false;
                    }
                }
                selFile = null;
            }
            catch (Exception ex)
            {
                log.Error("FilistContent_MouseDownClick:" + ex.ToString());
            }
            finally
            {
                e.Handled = true;
            }
        }

        private void StartProcessWithAdmini()
        {
            // Launches RGAddin.exe from the local program folder with the "runas" verb, which
            // needs UseShellExecute and requests elevation. A Win32Exception is raised, for
            // example, when the elevation prompt is declined.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "RGAddin.exe",
                Verb = "runas",
                WorkingDirectory = Constants.LocalFolder,
                UseShellExecute = true,
                Arguments = "/S"
            };
            try
            {
                if (!new System.Diagnostics.Process
                {
                    EnableRaisingEvents = true,
                    StartInfo = startInfo

                }.Start())
                {
                    log.Debug("启动PPT安装插件脚本失败");
                }
            }
            catch (System.ComponentModel.Win32Exception w32Exp)
            {
                log.Error("StartProcessWithAdmini:" + w32Exp);
            }
            catch (Exception ex)
            {
                log.Error("StartProcessWithAdmini:" + ex);
            }
        }


        private async void OpenFile(NativeFileModel file)
        {
            // When the whiteboard is open, the whiteboard window, whose handle is stored in the
            // host window's Uid, is brought to the front before the host window is closed.
            if (CloudGlobal.Instance.IsBoardOpen)
            {
                int wbIntptr;
                if (int.TryParse((Window.GetWindow(this).Uid), out wbIntptr))
                {
                    NativeMethods.SetForegroundWindow((IntPtr)wbIntptr);
                }
                Window.GetWindow(this).Close();
            }
            pptSaveTime = DateTime.Now;
            // PowerPoint files need Office or WPS with the matching add-in installed and loaded.
            // Each failed check clears IsOpen so the file can be clicked again, shows a prompt and
            // returns.
            if (Path.GetExtension(file.ActualPath).ToLower() == ".pptx" || Path.GetExtension(file.ActualPath).ToLower() == ".ppt")
            {
                //没有安装office或者wps
                if (!PPTUtil.CheckIsInstallOffice() && !PPTUtil.CheckIsInstallWPS())
                {
                    file.IsOpen = false;
                    var noppt = new NoPPTMessageBox(Window.GetWindow(this));
                    noppt.Show();
                    return;
                }

                if (PPTUtil.CheckIsInstallOffice() && PPTUtil.CheckAddInInstsall() != true)
                {
                    file.IsOpen = false;
                    InstallAddinMessageBox.ShowMessage(Window.GetWindow(this), GlobalConfig.IsScreen == true, file.ActualPath);
                    return;
                }

                if (PPTUtil.CheckIsInstallWPS() && PPTUtil.CheckWPSAddinInstall() != true)
                {
                    file.IsOpen = false;
                    InstallAddinMessageBox.ShowMessage(Window.GetWindow(this), GlobalConfig.IsScreen == true, file.ActualPath);
                    return;
                }

                //如果加载插件加载失败
                if (PPTUtil.CheckAddinLoad() == false)
                {
                    file.IsOpen = false;
                    if (MateMessageBox.Show(new MsgInfo
                    {
                        FirstMsg = SR.GetString("课件打开失败，大屏上需要开启PPT插件 下次启动生效！"),
                        Owner = TreeHelper.TryFindParent<DockPanel>(this),
                        BtnType = MessageBoxButton.OK,
                        BIcon = MessageBoxImage.Exclamation,
                        OkContent = SR.GetString("确认")
                    })
                    == MessageBoxResult.OK)
                    {
                        PPTUtil.LoadPPTAddin();
                    }
                    else
                    {
                        FileUtil.StartProcess("explorer.exe", "\"" + file.ActualPath + "\"");
                    }
                    return;
                }
            }
            bool isShown = false;
            if (Path.GetExtension(file.ActualPath).ToLower() == ".pptx" || Path.GetExtension(file.ActualPath).ToLower() == ".ppt")
            {
                // On the whiteboard or in screen mode, the open-progress message is shown and
                // hidden, and then two pipe messages for the same file go out in order: an Active
                // request (IType 3) followed by a RequestPlay request. A 500 ms delay follows
                // before the file counts as shown.
                if (CloudGlobal.Instance.IsBoardOpen || GlobalConfig.IsScreen == true)
                {
                    if (!isDownEdit)
                    {
                        Constants.IsCheckNUIDialog = true;
                        CloudGlobal.Instance.OpenMsg.ShowMsg(null, file);
                        CloudGlobal.Instance.OpenMsg.Hide();
                        PPTDownloadFileMsg msg = new PPTDownloadFileMsg
                        {
                            Id = file.Id,
                            ActualPath = file.ActualPath,
                            FileName = file.Name,
                            Request = RequestType.Active,
                            MD5 = file.Md5,
                            ISource = 1,
                            IType = 3
                        };
                        Dictionary<string, object> activeData = new Dictionary<string, object>();
                        activeData.Add("type", PipeMsgType.ALLCloud);
                        activeData.Add(PipeMsgType.CloudDownload.ToString(), msg);
                        PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(activeData), null, true);
                        PPTDownloadFileMsg msg2 = new PPTDownloadFileMsg
                        {
                            Id = file.Id,
                            ActualPath = file.ActualPath,
                            FileName = file.Name,
                            Request = RequestType.RequestPlay,
                            MD5 = file.Md5,
                            ISource = 1
                        };
                        Dictionary<string, object> playData = new Dictionary<string, object>();
                        playData.Add("type", PipeMsgType.ALLCloud);
                        playData.Add(PipeMsgType.CloudDownload.ToString(), msg2);
                        PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(playData), null, true);
                        await Task.Delay(500);
                        isShown = true;
                    }
                }
            }
            else if (Path.GetExtension(file.ActualPath).ToLower() == ".docx" || Path.GetExtension(file.ActualPath).ToLower() == ".doc" || Path.GetExtension(file.ActualPath).ToLower() == ".pdf")
            {
                // On the whiteboard or in screen mode, Word and PDF files open in the built-in
                // document viewer instead of an external program.
                if (CloudGlobal.Instance.IsBoardOpen || GlobalConfig.IsScreen == true)
                {
                    if (!isDownEdit)
                    {
                        DocumentShowHelper.Instance.ShowDocument(file.ActualPath, OpenDocSourceTypes.WhiteBoard, false);
                        isShown = true;
                    }
                }
            }
            // Fallback for every other case: the open message is centred, the file is opened
            // through Explorer with its path quoted so spaces survive, and for Word and PDF files
            // the host is minimised and the pipe is told, with a timestamp.
            if (!isShown)
            {
                CloudGlobal.Instance.OpenMsg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                CloudGlobal.Instance.OpenMsg.ShowMsg(null, file);
                FileUtil.StartProcess("explorer.exe", "\"" + file.ActualPath + "\"");
                if (docPdfExtensions.Contains(Path.GetExtension(file.ActualPath).ToLower()))
                {
                    ModuleEventData arges = new ModuleEventData((long)BoardActionEvents.MinimizeEvent, "mate");
                    EventBus.GetInstance().AsycTriggerId(arges);
                    //通知同时提示窗打开成功提示
                    PipeInterfaces.Instances().SendWindowMinimized("WindowMinimize", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), null);
                }
            }
            this.isDownEdit = false;
            if (isNativeDriver)
            {
                // The dot type is chosen by source: the desktop type when the root is the desktop
                // label, the drive type for other local roots, and the "other" type for non-native
                // roots.
                GernerMethod.SendDotModel(bootPathName == "桌面" ? DotOperaType.Desktop_OpenMiniTypeClick : DotOperaType.Driver_OpenMiniTypeClick, file.ActualPath);
            }
            else
            {
                GernerMethod.SendDotModel(DotOperaType.Other_OpenMiniTypeClick, file.ActualPath);
            }
        }



        private void AddImageToWhiteBoard(NativeFileModel file, bool isPPTOpen)
        {
            file.IsSelect = false;
            file.IsHover = false;
            var path = new string[] { file.ActualPath };
            // While PowerPoint is open, the image path goes over the pipe. Otherwise an
            // OpenWhiteBoard event carries JSON with the path array and all three whiteboard flags
            // set to false.
            if (isPPTOpen)
            {
                log.Debug("Cloud Img To PPT WhirtBoard");
                PipeInterfaces.Instances().SendImgResourceToWhiteBoard(path[0]);
            }
            else
            {
                string argStr = JsonConvert.SerializeObject(new Dictionary<string, object> {
                    { "AppPicPath" , path },
                    { "IsWbVisible" , false },
                    { "IsWbMin" , false },
                    { "IsOpenResourceToWb" , false }
                });

                ModuleEventData arges = new ModuleEventData((long)BoardActionEvents.OpenWhiteBoard, argStr);
                EventBus.GetInstance().AsycTriggerId(arges);
            }
        }
        #endregion

        #region openfolder
        private void OpenFolder(NativeFileModel file)
        {
            // The range-selection anchor is reset because the list is about to show a different
            // folder.
            this.lastIndex = 0;
            // A crumb is appended only if no existing crumb has the same Md5Key, so opening a
            // folder already in the trail does not duplicate it. The flag is armed so that the
            // selection change that follows reloads the list.
            if (!CrumbPaths.ToList().Exists(c => ((c.BindingData as NativeFileModel).Md5Key == file.Md5Key)))
            {
                isLastbreadPath = true;
                CrumbPaths.Add(new Crumb { Address = file.Name, BindingData = file, Width = gridTool.ActualWidth - 260 });
            }
            GernerMethod.SendDotModel(DotOperaType.Driver_FolderClick, file.ActualPath);
        }
        #endregion      

        private void FileListContent_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the view model. The trail is saved under the root name only when it holds
            // subfolders (more than root and "..."); otherwise null is stored so the next load
            // starts at the root.
            this.fileListViewModel.Uninit();
            if (CrumbPaths.Count > 2)
            {
                CloudGlobal.SetParams(bootPathName, CrumbPaths.ToList());
            }
            else
            {
                CloudGlobal.SetParams(bootPathName, null);
            }
            if ((task != null))
            {
                // A queued Init that has not started yet is cancelled so it cannot run after the
                // control is unloaded.
                this.task.Abort();
            }
        }

        private void FileListContent_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!isInit)
                {
                    // The waiting box is shown only when the view model has no files yet;
                    // otherwise the existing list stays visible while it reloads.
                    if (this.fileListViewModel.NativeFileListModel.Count <= 0)
                    {
                        WaitingBox.ShowTransparent(this, SR.GetString("In Loading"));
                    }
                    else
                    {
                        gridMain.Visibility = Visibility.Visible;
                    }
                    var iName = this.bootPathName;
                    var iPath = bootPath;
                    var param = CloudGlobal.GetParams(bootPathName);
                    if (param != null)
                    {
                        // A saved trail restores every crumb and loads the folder of the last one,
                        // and the back button is enabled because that folder is below the root.
                        List<Crumb> crumbs = param as List<Crumb>;
                        if (crumbs != null)
                        {
                            var lastIndex = crumbs.Count - 1;
                            var nameModel = crumbs[lastIndex].BindingData as NativeFileModel;
                            iName = nameModel.Name;
                            iPath = nameModel.ActualPath;
                            CrumbPaths = new ObservableCollection<Crumb>(crumbs);
                            breadPath.ItemsSource = CrumbPaths;
                            btnBack.IsEnabled = true;
                        }
                    }
                    else
                    {
                        // A fresh trail is the root crumb plus the hidden "..." placeholder at
                        // index 1, with the back button disabled.
                        CrumbPaths.Add(new Crumb { Address = this.bootPathName, BindingData = new NativeFileModel { Name = this.bootPathName, IsDir = true, ActualPath = this.bootPath }, Width = gridTool.ActualWidth - 260 });
                        CrumbPaths.Add(new Crumb { Address = "...", BindingData = new NativeFileModel { Name = "", IsDir = true, ActualPath = "" }, IsVisibility = false, Width = gridTool.ActualWidth - 260 });
                        breadPath.ItemsSource = CrumbPaths;
                        btnBack.IsEnabled = false;
                    }
                    // After a 100 ms delay on the UI context, Init is queued on the dispatcher,
                    // and Task_Completed is hooked so it switches between the list and empty views
                    // when Init finishes.
                    Task.Delay(100).ContinueWith((t) =>
                    {
                        task = Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            this.fileListViewModel.Init(iName, iPath);
                        });
                        task.Completed += Task_Completed;
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                    isInit = true;
                }
            }
            catch (Exception ex)
            {
                log.Error("FileListContent_Loaded", ex);
            }
        }

        #region 刷新列表

        /// <summary>
        /// 刷新
        /// </summary>
        /// <param name="model"></param>
        private void RefleshFiles(NativeFileModel model)
        {


            try
            {
                // Aborting a dispatcher operation that is still pending stops it from running and
                // from raising Completed, so only the newest folder's Init updates the views.
                if ((task != null))
                {
                    this.task.Abort();
                }
                task = Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    this.fileListViewModel.Init(model.Name, model.ActualPath);
                });
                task.Completed += Task_Completed;
            }
            catch (Exception ex)
            {

                log.Error("RefleshFiles", ex);
            }

        }
        #endregion

        /// <summary>
        /// 重置并隐藏矩形框
        /// </summary>
        private void ResetRect()
        {

            this.rectSelect.Visibility = Visibility.Collapsed;
            this.rectSelect.Height = 0;
            this.rectSelect.Width = 0;
                       
        }
    }
}
