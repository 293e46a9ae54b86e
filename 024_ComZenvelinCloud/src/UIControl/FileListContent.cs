/*
 * Handles the user actions on a cloud file list: copying to the clipboard, pasting, deleting,
 * downloading, moving, renaming, the per-item "more" popup, and mouse selection and opening. Copy
 * stores the copied models in copyModel, and paste reads them back to match clipboard entries.
 * Mouse handling is split across two handlers: MouseDownClick records the press time, the pressed
 * item (selFile) and isFileMouseDownHandleSelect, and MouseUpClick uses them to choose between
 * toggling selection, showing the menu, or opening. Most actions first call ShowNetErrorMsg and
 * stop when it returns false. The delete, download and move handlers act on the list found in the
 * clicked control's DataContext, or on every selected model when the sender is the matching
 * "...More" button.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Cloud.Windows;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.Controls;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// 文件列表控件
    /// </summary>
    public partial class FileListContent : UserControl
    {
        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Any exception is logged and not rethrown, so a failed copy leaves the clipboard and
            // selection as they were at the point of failure.
            try
            {
                if (!ShowNetErrorMsg())
                {
                    return;
                }
                // Joins the extension of every copied item, with "文件夹" for folders. A folder plus
                // "a.txt" gives "文件夹.txt". The result is sent with the copy event.
                string fileExt = string.Empty;
                // Hovered items count as well as selected ones, so copying from the per-item popup
                // works without a selection. The query is deferred and is evaluated again by
                // Count, the List constructor and ToList.
                var needSelect = CloudGlobal.Instance.CloudFileModels.Where(c => c.IsHover || c.IsSelect);
                if (needSelect.Count() > 0)
                {
                    // Kept so BtnPasteLv_Click can map temporary clipboard paths back to these
                    // cloud models.
                    copyModel = new List<CloudFileModel>(needSelect);
                    StringCollection filesList = new StringCollection();
                    needSelect.ToList().ForEach(f =>
                    {
                        if (f.IsDir)
                        {
                            fileExt += "文件夹";
                        }
                        else
                        {
                            fileExt += System.IO.Path.GetExtension(f.ActualPath);
                        }
                        //需要从服务器下载文件。临时取个保存的路径
                        if (File.Exists(f.ActualPath) || Directory.Exists(f.ActualPath))
                        {
                            filesList.Add(f.ActualPath);
                        }
                        else
                        {
                            // An item with no local file or folder is represented by a file at
                            // TempFolder\Name.copytmp. For "report.docx" that is
                            // "report.docx.copytmp". Its path is stored in CopyTempPath, which
                            // paste looks up to find the model again.
                            string s = System.IO.Path.Combine(Constants.TempFolder, f.Name + ".copytmp");
                            f.CopyTempPath = s;
                            FileUtil.CreateFile(s);
                            filesList.Add(s);
                        }
                    });
                    // Replaces the clipboard contents with the file drop list, mixing real local
                    // paths and .copytmp paths in the order the items appear.
                    System.Windows.Clipboard.SetFileDropList(filesList);
                    GernerMethod.SendDotModel(DotOperaType.File_Copy, new object[] { fileExt });
                    popFileOperate.IsOpen = false;
                    // The selection is cleared only after a successful copy; nothing happens when
                    // no item is hovered or selected.
                    CloudGlobal.Instance.ClearSelectModel();
                }
            }
            catch (Exception ex)
            {
                log.Error("Cloud BtnCopy_Click:" + ex.ToString());
            }
        }

        /// <summary>
        /// 粘贴文件
        /// </summary>
        private void BtnPasteLv_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetErrorMsg())
            {
                return;
            }
            // Only file drop lists are handled. Either way, the selection is cleared and the
            // context menu closed at the end.
            if (Clipboard.ContainsFileDropList())
            {
                // The clipboard entries and the target folder are read here, before the work is
                // handed to BasicUtil.SetThreads, so the loop below uses only these captured
                // values.
                List<string> fileNames = new List<string>();
                foreach (string name in Clipboard.GetFileDropList())
                {
                    fileNames.Add(name);
                }

                // The paste target is the model bound to the currently selected breadcrumb entry.
                var parentModel = (this.CrumbPaths[breadPath.SelectedIndex].BindingData as CloudFileModel);
                BasicUtil.SetThreads(() =>
                {
                    try
                    {
                        foreach (var filePath in fileNames)
                        {
                            // A ".copytmp" entry (case-sensitive match) combined with a remembered
                            // copy is treated as a cloud-to-cloud copy. Every other path is
                            // uploaded as a local file.
                            if (Path.GetExtension(filePath).Equals(".copytmp") && this.copyModel != null)
                            {
                                // If no copied model has this path, cModel is null and the next
                                // line throws. The catch logs the exception, and the remaining
                                // clipboard entries are not processed.
                                var cModel = this.copyModel.FirstOrDefault(f => { return filePath == f.CopyTempPath; });
                                string copyName = cModel.Name;
                                if (cModel.IsDir)
                                {
                                    // Folders always get a " - 副本" name from DataLayer.GetName.
                                    // Files are renamed only when an item with the same name is
                                    // already in the current list: for "a.txt" the base "a - 副本"
                                    // is passed in, and ".txt" is appended to the result.
                                    copyName = DataLayer.GetName(cModel.Name + " - 副本", System.IO.Path.GetExtension(cModel.Name), CloudGlobal.Instance.CloudFileModels.ToList(), 2, true);
                                }
                                else
                                {
                                    if (CloudGlobal.Instance.CloudFileModels.ToList().Exists(g => g.Name == cModel.Name))
                                    {
                                        copyName = DataLayer.GetName(System.IO.Path.GetFileNameWithoutExtension(cModel.Name) + " - 副本",
                                            System.IO.Path.GetExtension(cModel.Name), CloudGlobal.Instance.CloudFileModels.ToList(), 2) + System.IO.Path.GetExtension(cModel.Name);
                                    }
                                }
                                // Copying an item into itself shows a message. The return leaves
                                // the whole thread body, so any later clipboard entries are
                                // skipped too.
                                if (cModel.Id == parentModel.Id)
                                {
                                    MateMessageBox.Show("目标文件夹是源文件夹", "", MessageBoxButton.OK);
                                    return;
                                }
                                // The copy's destination path and parent are stored on the model
                                // before DownloadContent runs with the true flag, the same flag
                                // BtnDownLoad_Click uses.
                                cModel.CopyToLocalPath = System.IO.Path.Combine(parentModel.ActualPath, copyName);
                                cModel.CopyParentModel = parentModel;
                                DownloadContent(new List<CloudFileModel>() { cModel }, true);
                            }
                            else
                            {
                                // Uploads one local path at a time, with the waiting box shown
                                // around each UploadInit call.
                                WaitingBox.Show(this, "上传中...");
                                UploadInit(new string[] { filePath }, false, true, parentModel);
                                WaitingBox.CloseMsg();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("粘贴文件出错：" + ex.ToString());
                    }
                });

                // The paste event is sent right after the work is handed off, not when it
                // finishes.
                GernerMethod.SendDotModel(DotOperaType.File_Copy_Paste, new object[] { OperaFileType.Other });
            }
            CloudGlobal.Instance.ClearSelectModel();
            popLVMouseRightDown.IsOpen = false;
        }

        /// <summary>
        /// 下载步骤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnStatusIcon_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetErrorMsg())
            {
                return;
            }
            var senderControl = e.OriginalSource as FrameworkElement;
            var model = senderControl.DataContext as CloudFileModel;
            if (model == null)
            {
                return;
            }
            // While the whiteboard is open, clicking an image's status icon inserts the image
            // instead of downloading it. The window handle stored as a number in parentWindow.Uid
            // is brought to the front, and parentWindow is closed first; if Uid does not parse,
            // the window is only closed.
            if (CloudGlobal.Instance.IsBoardOpen && model.FileType == SourceType.ImageFile)
            {
                bool isPPT = CloudGlobal.Instance.IsPPT;
                if (parentWindow != null)
                {
                    int tmp;
                    if (int.TryParse(parentWindow.Uid, out tmp))
                    {
                        NativeMethods.SetForegroundWindow((IntPtr)tmp);
                    }
                    parentWindow.Close();
                }
                AddImageToWhiteBoard(model, isPPT);
                return;
            }

            // Every other case downloads with the false flag, while MouseUpClick opens unsynced
            // files with true.
            DownLoadFile(model, false);
        }

        /// <summary>
        /// 工具栏打开文件
        /// </summary>
        private void MouseDownClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The time is recorded for every button, before the left-button check, so
                // MouseUpClick measures the hold from the most recent press.
                fileClickTime = DateTime.Now;
                if (e.ChangedButton != MouseButton.Left)
                {
                    return;
                }
                var senderControl = e.OriginalSource as FrameworkElement;
                var model = senderControl.DataContext as CloudFileModel;
                if (model == null)
                {
                    return;
                }
                // Ctrl+click toggles only this item and makes it the anchor (lastIndex) for a
                // later Shift+click. Both modifier paths require parentControl.
                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control && e.LeftButton == MouseButtonState.Pressed && parentControl != null)
                {
                    GernerMethod.SendDotModel(DotOperaType.File_selcted, new object[] { SelectFileType.MouseControl });
                    model.IsSelect = !model.IsSelect;
                    lastIndex = CloudGlobal.Instance.CloudFileModels.IndexOf(model);
                }
                else
                {
                    if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift && e.LeftButton == MouseButtonState.Pressed && parentControl != null)
                    {
                        GernerMethod.SendDotModel(DotOperaType.File_selcted, new object[] { SelectFileType.MouseControl });
                        // Shift+click replaces the selection with the inclusive range between the
                        // anchor and the clicked item, in either direction. With lastIndex 2,
                        // clicking index 5 selects 2..5 and clicking index 0 selects 0..2. The
                        // anchor is not moved, so a further Shift+click re-ranges from the same
                        // item.
                        CloudGlobal.Instance.ClearSelectModel();
                        int selIndex = CloudGlobal.Instance.CloudFileModels.IndexOf(model);
                        //先框选上一个位置，再用光标选中下一个
                        if (selIndex >= lastIndex)
                        {
                            for (int i = lastIndex; i <= selIndex; i++)
                                CloudGlobal.Instance.CloudFileModels[i].IsSelect = true;
                        }
                        else
                        {
                            for (int i = selIndex; i <= lastIndex; i++)
                                CloudGlobal.Instance.CloudFileModels[i].IsSelect = true;
                        }
                    }
                    else
                    {
                        if (e.LeftButton == MouseButtonState.Pressed)
                        {
                            // A plain press only records the item. Opening or toggling happens in
                            // MouseUpClick, which requires the release to land on the same model.
                            selFile = model;
                            isFileMouseDownHandleSelect = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("FilistContent_MouseDownClick:" + ex.ToString());
            }
            finally
            {
                // The event is marked handled even on the early returns.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Checks the release in order. First, a left hold longer than 700 ms without Ctrl or
        /// Shift, whose press began on a file while the whiteboard is closed, toggles selection.
        /// Second, a right-button release opens the context menu. Otherwise a left release toggles
        /// selection when anything is already selected, or opens the item that was both pressed and
        /// released.
        /// </summary>
        private void MouseUpClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // This is the time since MouseDownClick's last press. A press at 0 ms and release
                // at 800 ms exceeds the 700 ms threshold and counts as a long press.
                var clickTime = DateTime.Now - fileClickTime;

                var senderControl = e.OriginalSource as FrameworkElement;
                var model = senderControl.DataContext as CloudFileModel;
                if (model == null)
                {
                    return;
                }
                if ((e.ChangedButton == MouseButton.Left)
                    && System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Control
                    && System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Shift
                    && clickTime.TotalMilliseconds > 700
                    && isFileMouseDownHandleSelect
                    && !CloudGlobal.Instance.IsBoardOpen)
                {
                    GernerMethod.SendDotModel(DotOperaType.File_selcted, new object[] { SelectFileType.MouseControl });
                    model.IsSelect = !model.IsSelect;
                    lastIndex = CloudGlobal.Instance.CloudFileModels.IndexOf(model);
                    return;
                }
                else if ((e.RightButton == MouseButtonState.Released) && (e.ChangedButton == MouseButton.Right) && parentControl != null)
                {
                    ShowMenu(model, e);
                }
                else if (e.ChangedButton == MouseButton.Left)
                {
                    // While any item is selected, a plain click on a file toggles it instead of
                    // opening it, so the list stays in selection mode.
                    if (CloudGlobal.Instance.CloudFileModels.Where(s => s.IsSelect).Count() > 0 && isFileMouseDownHandleSelect)
                    {
                        GernerMethod.SendDotModel(DotOperaType.File_selcted, new object[] { SelectFileType.MouseControl });
                        model.IsSelect = !model.IsSelect;
                        return;
                    }
                    if (parentControl != null)
                    {
                        parentControl.btnNew.Focus();
                    }
                    if (model == selFile)
                    {
                        // The network check applies only to folders and unsynced files, so files
                        // that already have a local copy can open without it.
                        if (model.IsDir || model.HasSync == HasSync.No)
                        {
                            if (!ShowNetErrorMsg())
                            {
                                return;
                            }
                        }
                        // Same whiteboard image insertion as BtnStatusIcon_Click.
                        if (CloudGlobal.Instance.IsBoardOpen && model.FileType == SourceType.ImageFile)
                        {
                            bool isPPT = CloudGlobal.Instance.IsPPT;
                            if (parentWindow != null)
                            {
                                int tmp;
                                if (int.TryParse(parentWindow.Uid, out tmp))
                                {
                                    NativeMethods.SetForegroundWindow((IntPtr)tmp);
                                }
                                parentWindow.Close();
                            }
                            AddImageToWhiteBoard(model, isPPT);
                            return;
                        }
                        if (model.IsDir)
                        {
                            OpenFolder(model);
                        }
                        else
                        {
                            // Unsynced files are downloaded, and DownLoadFile receives true. Files
                            // in the Normal, UpLoad or UpLoading states open only if IsOpen is
                            // false, and IsOpen is set before OpenFile so a repeat click does not
                            // open the file twice. Any other sync state does nothing.
                            if (model.HasSync == HasSync.No)
                            {
                                DownLoadFile(model, true);
                            }
                            else
                            {
                                if ((model.HasSync == HasSync.Normal || model.HasSync == HasSync.UpLoad || model.HasSync == HasSync.UpLoading) && !model.IsOpen)
                                {
                                    model.IsOpen = true;
                                    OpenFile(model);
                                }
                            }
                        }
                        // After an open attempt, the item's selection and hover highlights are
                        // cleared.
                        model.IsSelect = false;
                        model.IsHover = false;
                    }
                    // Reset on every plain left release that gets this far, whether or not an item
                    // was opened.
                    selFile = null;
                }
            }
            catch (Exception ex)
            {
                log.Error("FilistContent_MouseDownClick:" + ex.ToString());
            }
            finally
            {
                e.Handled = true;
                // Runs in finally, so the list's left-button-up handling also happens after the
                // early returns above.
                if (e.LeftButton == MouseButtonState.Released)
                {
                    ListFiles_MouseLeftButtonUp(null, null);
                }
                if (e.ChangedButton == MouseButton.Left)
                {
                    // Cleared on every left release, so the next release only acts if a fresh
                    // press on a file set it again.
                    isFileMouseDownHandleSelect = false;
                }
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        public void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ShowNetErrorMsg())
                {
                    return;
                }
                // Nothing is deleted unless the user confirms with OK.
                if (MateMessageBox.Show(new MsgInfo
                {
                    FirstMsg = SR.GetString("确定删除该文件?"),
                    SecMsg = SR.GetString("将永久删除，不能撤销"),
                    Owner = TreeHelper.TryFindParent<DockPanel>(this),
                    BtnType = MsgInfo.CareCancle,
                    BIcon = MessageBoxImage.Question,
                    OkContent = SR.GetString("Delete")
                }) == MessageBoxResult.OK)
                {
                    var models = (e.OriginalSource as Control).DataContext as List<CloudFileModel>;
                    if ((sender as Button).Name == "btnDeleteMore")
                    {
                        models = CloudGlobal.Instance.CloudFileModels.Where(g => g.IsSelect).ToList();
                    }
                    List<long> deleteIds = new List<long>();
                    var cloudExistModel = new List<CloudFileModel>();
                    models.ForEach(f =>
                    {
                        #region 如果是上传中，在本地删除该文件
                        // An item still uploading is removed from AllModels and the upload list,
                        // UploadCount is decremented, and its local file is deleted. It then still
                        // goes through the in-use check below.
                        if (f.HasSync == HasSync.UpLoad || f.HasSync == HasSync.UpLoading)
                        {
                            CloudGlobal.Instance.AllModels.Remove(f);
                            CloudGlobal.Instance.UploadListModels.Remove(f);
                            (this.DataContext as CloudFileModels).UploadCount--;
                            FileUtil.DeleteFile(f.ActualPath);
                        }
                        #endregion
                        // Items not in use are marked Delete, removed from the visible list and
                        // added to deleteFiles under its lock. Only items with a non-zero Id are
                        // sent to the server; an Id of 0 means the item is removed locally only.
                        if (!IsFileInUse(f))
                        {
                            f.HasSync = HasSync.Delete;
                            if (f.Id != 0L)
                            {
                                deleteIds.Add(f.Id);
                                cloudExistModel.Add(f);
                            }
                            CloudGlobal.Instance.CloudFileModels.Remove(f);
                            lock (deleteFiles)
                            {
                                deleteFiles.Add(f);
                            }
                        }
                        else
                        {
                            // Each item in use gets its own message and is deselected, and it
                            // stays in the list.
                            string msg = f.Name + "无法删除，该文件正在被使用中!";
                            if (f.IsDir)
                            {
                                msg = f.Name + "无法删除，该文件夹或子文件正在被使用中!";
                            }
                            MateMessageBox.Show(new MsgInfo
                            {
                                FirstMsg = msg,
                                Owner = TreeHelper.TryFindParent<DockPanel>(this),
                                BtnType = MessageBoxButton.OK,
                                BIcon = MessageBoxImage.Exclamation,
                                OkContent = SR.GetString("OK")
                            });
                            f.IsSelect = false;
                        }
                    });
                    ShowVisibilityFile();
                    // The server request is sent even when deleteIds is empty. ContinueWith runs
                    // DeleteFileEnd after the task completes, with cloudExistModel passed as its
                    // state.
                    var task = CloudDiskWebInterfaces.Main.UserFileDelete(deleteIds).ContinueWith(DeleteFileEnd, cloudExistModel);
                    popFileOperate.IsOpen = false;
                }
            }
            catch (Exception ex)
            {
                log.Error("BtnDelete_Click: ", ex);
            }
        }

        /// <summary>
        /// 判断文件是否被占用
        /// </summary>
        /// <param name="fileModel"></param>
        /// <returns></returns>
        public bool IsFileInUse(CloudFileModel fileModel)
        {
            // Starts as true (in use). A file is cleared only when an exclusive open succeeds or
            // it falls into the not-checked branch.
            bool isUse = true;
            FileStream fileStream = null;
            if (fileModel.IsDir)
            {
                // A folder's children are the AllModels entries whose ParentModel matches both the
                // folder's Id and its ActualPath. A folder with no such children counts as not in
                // use, and the recursion stops at the first child found in use.
                var fileChild = CloudGlobal.Instance.AllModels.Where(a => a.ParentModel != null && a.ParentModel.Id == fileModel.Id && a.ParentModel.ActualPath.Equals(fileModel.ActualPath));
                if (fileChild.Count() <= 0)
                {
                    return false;
                }
                foreach (var f in fileChild)
                {
                    isUse = IsFileInUse(f);
                    if (isUse)
                    {
                        break;
                    }
                }
                return isUse;
            }
            // A file that exists and is not being downloaded is tested by opening it with
            // FileShare.None. Success means no other handle is open; any exception leaves isUse
            // true. A missing file, or one in the DownLoading state, goes to the else branch and
            // reports false.
            if (File.Exists(fileModel.ActualPath) && fileModel.HasSync != HasSync.DownLoading)
            {
                try
                {
                    fileStream = new FileStream(fileModel.ActualPath, FileMode.Open, FileAccess.Read, FileShare.None);
                    isUse = false;
                }
                catch (Exception)
                { }
                finally
                {
                    // The test stream is closed immediately, so the check itself holds no lock.
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }
                }
            }
            else
            {
                isUse = false;
            }
            return isUse;
        }

        /// <summary>
        /// 选择文件夹并下载
        /// </summary>
        public void BtnDownLoad_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetErrorMsg())
            {
                return;
            }
            // The download event is sent with 1 when the button is clicked and with 2 after a
            // folder is chosen. Cancelling the dialog sends only the first and changes nothing.
            GernerMethod.SendDotModel(DotOperaType.FileDown, new object[] { 1 });
            var models = (e.OriginalSource as Control).DataContext as List<CloudFileModel>;
            if ((sender as Button).Name == "btnDownLoadMore")
            {
                models = CloudGlobal.Instance.CloudFileModels.Where(g => g.IsSelect).ToList();
            }
            System.Windows.Forms.FolderBrowserDialog folderBrowserDlg = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDlg.Description = "选择保存路径";
            folderBrowserDlg.RootFolder = Environment.SpecialFolder.Desktop;

            if (folderBrowserDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                GernerMethod.SendDotModel(DotOperaType.FileDown, new object[] { 2 });
                string saveFilePath = folderBrowserDlg.SelectedPath;
                // Each model's target path comes from DataLayer.GetLocalName for "chosen
                // folder\Name" before all models are downloaded together with the true flag.
                models.ForEach(f => f.CopyToLocalPath = DataLayer.GetLocalName(saveFilePath, System.IO.Path.Combine(saveFilePath, f.Name), 2));
                DownloadContent(models, true);
                popFileOperate.IsOpen = false;
                models.ForEach(r => r.IsSelect = false);
                // Called after deselecting the downloaded models so the select-all state is
                // re-evaluated.
                CbSelectFile_Checked(null, null);
            }
        }

        /// <summary>
        /// 移动到目录
        /// </summary>
        public void BtnMoveTo_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetErrorMsg())
            {
                return;
            }
            // The timer is paused while the modal move dialog is open and restarted after it
            // closes; either step is skipped when TimerData is null.
            if (TimerData != null)
            {
                TimerData.Stop();
            }
            var models = (e.OriginalSource as Control).DataContext as List<CloudFileModel>;
            if ((sender as Button).Name == "btnMoveToMore")
            {
                models = CloudGlobal.Instance.CloudFileModels.Where(g => g.IsSelect).ToList();
            }
            new WinFileMove(models) { Owner = Window.GetWindow(this) }.ShowDialog();
            if (TimerData != null)
            {
                TimerData.Start();
            }
            // With no search text the view is refreshed. During a search, LastCheckTime is cleared
            // and the full model set is fetched again.
            if (string.IsNullOrEmpty(txtSearch.Text))
            {
                ReflesUI();
            }
            else
            {
                LastCheckTime = null;
                GetAllModel();
            }
            CbSelectFile_Checked(null, null);
        }

        /// <summary>
        /// 重命名
        /// </summary>
        private void BtnReName_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetErrorMsg())
            {
                return;
            }
            var cFile = ((e.OriginalSource as Control).DataContext as List<CloudFileModel>).FirstOrDefault();
            if (cFile == null)
            {
                return;
            }
            // A folder's path gets a trailing backslash, so only items inside it match. "D:\A\"
            // matches "D:\A\x.txt" but not "D:\AB\x.txt". A file's path is compared as is.
            string comparePath = cFile.IsDir ? cFile.ActualPath + "\\" : cFile.ActualPath;
            // Renaming is refused while any download's path contains the compared path.
            if (this.downLoadFiles.Exists(ge =>
            {
                return ge.ActualPath.Contains(comparePath);
            }))
            {
                MateMessageBox.Show(new MsgInfo
                {
                    FirstMsg = SR.GetString("文件正在下载，不允许修改文件名！"),
                    Owner = TreeHelper.TryFindParent<DockPanel>(this),
                    BtnType = MessageBoxButton.OK,
                    BIcon = MessageBoxImage.Exclamation,
                    OkContent = SR.GetString("OK")
                });

                return;
            }

            // The in-progress upload check is applied only to folders.
            if (CloudGlobal.Instance.UploadListModels.Exists(ge =>
            {
                return ge.ActualPath.Contains(comparePath);
            }) && cFile.IsDir)
            {
                MateMessageBox.Show(new MsgInfo
                {
                    FirstMsg = SR.GetString("存在子文件正在上传，不允许修改文件夹！"),
                    Owner = TreeHelper.TryFindParent<DockPanel>(this),
                    BtnType = MessageBoxButton.OK,
                    BIcon = MessageBoxImage.Exclamation,
                    OkContent = SR.GetString("OK")
                });

                return;
            }

            // Setting BshowUpdateTitle switches the item to name editing, and the refresh timer is
            // stopped while it is edited.
            cFile.BshowUpdateTitle = true;
            popFileOperate.IsOpen = false;
            TimerData.Stop();
        }

        /// <summary>
        /// 打开更多操作文件按钮
        /// </summary>
        private void BtnMore_Click(object sender, RoutedEventArgs e)
        {
            var senderControl = sender as Button;
            // The popup's DataContext is a one-item list holding the clicked model, the shape the
            // menu handlers read from their clicked control.
            var models = new List<CloudFileModel>();
            var model = (e.OriginalSource as Control).DataContext as CloudFileModel;
            models.Add(model);
            popFileOperate.DataContext = models;
            popFileOperate.HorizontalOffset = -70;
            CloudGlobal.Instance.ClearSelectModel();
            // The selection is cleared and only this item is marked hovered, so BtnCopy_Click
            // copies exactly this item.
            model.IsHover = true;
            // The edit button is shown only for .ppt or .pptx files, and only in screen mode or
            // while the whiteboard is open.
            btnEdit.Visibility =
                (GlobalConfig.IsScreen == true || CloudGlobal.Instance.IsBoardOpen)
                && (System.IO.Path.GetExtension(model.ActualPath).ToLower() == ".pptx" || System.IO.Path.GetExtension(model.ActualPath).ToLower() == ".ppt")
                ? Visibility.Visible
                : Visibility.Collapsed;
            // With the whiteboard open, copy, move and rename are hidden. This method does not
            // show them again when the whiteboard is closed.
            if (CloudGlobal.Instance.IsBoardOpen)
            {
                btnCopy.Visibility = Visibility.Collapsed;
                btnMoveTo.Visibility = Visibility.Collapsed;
                btnReName.Visibility = Visibility.Collapsed;
            }
            popFileOperate.PlacementTarget = senderControl;
            popFileOperate.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            // Clicking toggles the popup below the button. The button is made not hit-testable and
            // isLastbreadPath is set before the event is marked handled.
            popFileOperate.IsOpen = !popFileOperate.IsOpen;
            senderControl.IsHitTestVisible = false;
            isLastbreadPath = true;
            e.Handled = true;
        }
    }
}
