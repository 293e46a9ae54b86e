/*
 * Code-behind event handlers for the cloud file list: checkbox and Shift-click selection, inline
 * rename of files and folders, live validation of the typed name, reset after the item popup menu
 * closes, breadcrumb navigation and folding on resize, and forwarding document open states over a
 * named pipe. A rename runs in order: TxtName_IsEnabledChanged starts it and creates operaId,
 * TxtName_TextChange sets IsEnterSpecilWord as the user types, and TxtName_LostFocus reads that
 * flag to cancel or commit. Handlers share the CloudGlobal.Instance collections and the fields
 * lastIndex, operaId, isLastbreadPath and TimerData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Com.Zenvelin.Cloud;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.DataModel.NetMsgModel;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.DocumentsShow.Models;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Toolkit.Controls;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : UserControl
    {
        /// <summary>
        /// 小屏下的选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbSelectFile_Checked(object sender, RoutedEventArgs e)
        {
            log.Debug("Cloud CbSelectFile_Checked Begin");
            if (parentControl == null)
            {
                return;
            }

            // A null sender marks a direct call rather than a click, so the "select file" dot
            // event is only sent for real clicks.
            if (sender != null)
            {
                GernerMethod.SendDotModel(DotOperaType.SelectFile, SelectFileType.In);
            }

            CloudGlobal.Instance.CloudFileModels.ToList().ForEach(f =>
            {
                // Every item gets the same value: checkboxes show on all rows once any row is
                // selected, unless a stylus is over the list or the board is open.
                f.ShowCheck = CloudGlobal.Instance.CloudFileModels.ToList().Exists(c => c.IsSelect) && !CloudGlobal.Instance.IsStylusOver && !CloudGlobal.Instance.IsBoardOpen;
            });
            var selectCount = CloudGlobal.Instance.CloudFileModels.Where(s => s.IsSelect).Count();
            if (selectCount > 0)
            {
                // The UI updates go through the dispatcher because this method can also be called
                // directly rather than as an event handler.
                System.Windows.Application.Current.Dispatcher.Invoke(
                   new Action(
                   () =>
                   {
                       parentControl.wpMore.Visibility = Visibility.Visible;
                       parentControl.wpUploadNew.Visibility = Visibility.Collapsed;
                       (this.DataContext as CloudFileModels).SelectNum = "已选：" + selectCount;
                       this.rectSelectNum.Visibility = Visibility.Visible;
                   }));
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(
                    new Action(
                    () =>
                    {
                        (this.DataContext as CloudFileModels).SelectNum = "";
                        parentControl.wpMore.Visibility = Visibility.Collapsed;
                        parentControl.wpUploadNew.Visibility = Visibility.Visible;
                        this.rectSelectNum.Visibility = Visibility.Collapsed;
                    }));
            }

            // An empty list with nothing selected also counts as equal here (0 == 0) and reports
            // "全选".
            if (selectCount == CloudGlobal.Instance.CloudFileModels.Count)
            {
                GernerMethod.SendDotModel(DotOperaType.SelectFileCount, "全选");
            }
            else
            {
                GernerMethod.SendDotModel(DotOperaType.SelectFileCount, selectCount);
            }

            log.Debug("Cloud CbSelectFile_Checked End");
        }

        /// <summary>
        /// 取消选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbSelectFile_Unchecked(object sender, RoutedEventArgs e)
        {
            if (parentControl == null)
            {
                return;
            }

            // Mirrors CbSelectFile_Checked without the dispatcher or dot events: it recomputes
            // checkbox visibility and the selection count label after an item is unchecked.
            CloudGlobal.Instance.CloudFileModels.ToList().ForEach(f =>
            {
                f.ShowCheck = CloudGlobal.Instance.CloudFileModels.ToList().Exists(c => c.IsSelect) && !CloudGlobal.Instance.IsStylusOver && !CloudGlobal.Instance.IsBoardOpen;
            });
            var selectCount = CloudGlobal.Instance.CloudFileModels.Where(s => s.IsSelect).Count();
            if (selectCount > 0)
            {
                parentControl.wpMore.Visibility = Visibility.Visible;
                parentControl.wpUploadNew.Visibility = Visibility.Collapsed;
                (this.DataContext as CloudFileModels).SelectNum = "已选：" + selectCount;
                this.rectSelectNum.Visibility = Visibility.Visible;
            }
            else
            {
                parentControl.wpMore.Visibility = Visibility.Collapsed;
                parentControl.wpUploadNew.Visibility = Visibility.Visible;
                (this.DataContext as CloudFileModels).SelectNum = "";
                this.rectSelectNum.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 鼠标左键抬起，多选文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbSelectFile_LeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only the anchor index is remembered on a plain click; a Shift-click selects a range
            // from that anchor and leaves lastIndex unchanged, so repeated Shift-clicks reuse the
            // same anchor.
            CloudFileModel ctr = (e.OriginalSource as FrameworkElement).DataContext as CloudFileModel;

            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift)
            {
                // The previous selection is cleared first, so a Shift-click replaces the selection
                // rather than adding to it.
                CloudGlobal.Instance.ClearSelectModel();
                int curIndex = CloudGlobal.Instance.CloudFileModels.IndexOf(ctr);
                if (curIndex >= lastIndex)
                {
                    // The range is [lastIndex, curIndex): for anchor 2 and click on 5, items 2, 3
                    // and 4 are set here.
                    for (int i = lastIndex; i < curIndex; i++)
                    {
                        CloudGlobal.Instance.CloudFileModels[i].IsSelect = true;
                    }

                    return;
                }
                else
                {
                    // The range is (curIndex, lastIndex]: for anchor 3 and click on 0, items 1, 2
                    // and 3 are set here.
                    for (int i = curIndex + 1; i <= lastIndex; i++)
                    {
                        CloudGlobal.Instance.CloudFileModels[i].IsSelect = true;
                    }

                    return;
                }
            }
            else
            {
                lastIndex = CloudGlobal.Instance.CloudFileModels.IndexOf(ctr);
            }
        }

        /// <summary>
        /// 重命名结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void TxtName_LostFocus(object sender, RoutedEventArgs e)
        {
            CloudFileModel file = (e.OriginalSource as FrameworkElement).DataContext as CloudFileModel;

            try
            {
                if (file == null)
                {
                    this.log.Info("TxtName_LostFocus  File is Null");
                    return;
                }

                // For files the text box shows only the base name, so the original extension is
                // appended again; folders use the text as typed.
                string newFileName = file.IsDir ? (sender as TextBox).Text : (sender as TextBox).Text + System.IO.Path.GetExtension(file.Name);
                // Renaming is cancelled when the name is unchanged, when TxtName_TextChange
                // flagged it invalid, or when it is blank; the text box is then reset to the
                // current base name.
                if (file.Name == newFileName || file.IsEnterSpecilWord || string.IsNullOrWhiteSpace((sender as TextBox).Text))
                {
                    (sender as TextBox).Text = string.IsNullOrEmpty(System.IO.Path.GetExtension(file.Name)) ? file.Name : file.Name.Replace(System.IO.Path.GetExtension(file.Name), "");
                    newFileName = file.Name;
                    GernerMethod.SendDotModel(DotOperaType.CancleRenameFile, operaId);
                    return;
                }

                // Ensures a file keeps its original extension, e.g. "report" with "old.docx"
                // becomes "report.docx".
                if (!file.IsDir)
                {
                    string ext = Path.GetExtension(file.Name);
                    if (!newFileName.EndsWith(ext))
                    {
                        newFileName = newFileName + ext;
                    }
                }

                // Holds the path the local item was moved to, so that a failed cloud rename can
                // move it back; it stays null when nothing was moved locally.
                string localRenamePath = null;
                // The local folder is moved before the cloud call. If the cloud rename then fails,
                // the local item is moved back to its old name.
                if (file.IsDir && Directory.Exists(file.ActualPath))
                {
                    var renamePath = Path.GetDirectoryName(file.ActualPath) + @"\" + newFileName;
                    DirectoryInfo curFolder = new DirectoryInfo(file.ActualPath);
                    // If a folder with the new name already exists, it is kept, and the old folder
                    // is left in place instead of being merged.
                    if (string.Equals(file.ActualPath, renamePath, StringComparison.OrdinalIgnoreCase))
                    {
                        MoveLocalDir(file.ActualPath, renamePath);
                        localRenamePath = renamePath;
                    }
                    else if (!Directory.Exists(renamePath))
                    {
                        curFolder.MoveTo(renamePath);
                        localRenamePath = renamePath;
                        FileUtil.DelectDir(file.ActualPath, true);
                    }
                }
                else if (System.IO.File.Exists(file.ActualPath) && file.HasSync != HasSync.DownLoad)
                {
                    // Files still in the DownLoad sync state are not moved locally;
                    // localRenamePath is only set when MoveFile reports success.
                    if (FileUtil.MoveFile(file.ActualPath, System.IO.Path.GetDirectoryName(file.ActualPath) + @"\" + newFileName))
                        localRenamePath = System.IO.Path.GetDirectoryName(file.ActualPath) + @"\" + newFileName;
                }

                var reslt = await CloudDiskWebInterfaces.Main.UserFileRename(file.Id, newFileName);
                // Items still waiting for or in upload are renamed locally even if the cloud call
                // fails.
                if (reslt.Success || file.HasSync == HasSync.UpLoad || file.HasSync == HasSync.UpLoading)
                {
                    // The matching upload queue entry is marked LocalRename and given the new
                    // name.
                    if (CloudGlobal.Instance.UploadListModels.Contains(file))
                    {
                        CloudFileModel hasExist = CloudGlobal.Instance.UploadListModels.Find(f => f.ActualPath == file.ActualPath);
                        hasExist.HasSync = HasSync.LocalRename;
                        hasExist.Name = newFileName;
                    }

                    CloudFileModel model = CloudGlobal.Instance.AllModels.Find(f => f.Id == file.Id);
                    if (model != null)
                    {
                        model.Name = newFileName;
                    }

                    file.Name = newFileName;
                    // The stored row is updated only if a row with this id already exists.
                    if (CloudGlobal.Bll.Find("id", file.Id) != null)
                    {
                        CloudGlobal.Bll.UpdateById(file.ToSqlitModel());
                    }

                    GernerMethod.SendDotModel(DotOperaType.CompleteRenameFile, operaId);
                }
                else
                {
                    // Rollback reverses the earlier local move, using the same helper as the
                    // forward move.
                    if (localRenamePath != null)
                    {
                        if (file.IsDir)
                        {
                            MoveLocalDir(localRenamePath, file.ActualPath);
                        }
                        else
                        {
                            FileUtil.MoveFile(localRenamePath, file.ActualPath);
                        }
                    }

                    GernerMethod.SendDotModel(DotOperaType.ErrorRenameFile, operaId);
                    MateMessageBox.Show(new MsgInfo()
                    {
                        FirstMsg = SR.GetString("云端重命名失败！"),
                        Owner = TreeHelper.TryFindParent<DockPanel>(this),
                        BtnType = MessageBoxButton.OK,
                        BIcon = MessageBoxImage.Exclamation,
                        OkContent = SR.GetString("OK")
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception during the rename, including local move failures, shows the "file
                // is open" message and logs the details.
                MateMessageBox.Show(new MsgInfo()
                {
                    FirstMsg = SR.GetString("文件已打开，请关闭后再重命名！"),
                    Owner = TreeHelper.TryFindParent<DockPanel>(this),
                    BtnType = MessageBoxButton.OK,
                    BIcon = MessageBoxImage.Exclamation,
                    OkContent = SR.GetString("OK")
                });
                log.Error("TxtName_LostFocus重命名：" + ex.ToString());
                GernerMethod.SendDotModel(DotOperaType.ErrorRenameFile, operaId);
            }
            finally
            {
                // Leaves rename mode and clears the validation, hover and selection flags whatever
                // the outcome, then restarts the refresh timer if one exists.
                if (file != null)
                {
                    file.BshowUpdateTitle = false;
                    file.IsEnterSpecilWord = false;
                    file.IsHover = false;
                    file.IsSelect = false;
                }

                if (TimerData != null)
                {
                    TimerData.Start();
                }
            }
        }

        /// <summary>
        /// Moves a folder, taking a detour through a unique temporary name when source and
        /// destination differ only by case, because such paths point to the same folder. Example:
        /// "C:\a\Docs" to "C:\a\docs" first becomes "C:\a\docs." plus 32 hex digits, then
        /// "C:\a\docs". DirectoryInfo.MoveTo updates the instance's path, so the second MoveTo
        /// starts from the temporary folder.
        /// </summary>
        private static void MoveLocalDir(string sourcePath, string destPath)
        {
            DirectoryInfo folder = new DirectoryInfo(sourcePath);
            if (string.Equals(sourcePath, destPath, StringComparison.OrdinalIgnoreCase))
            {
                folder.MoveTo(destPath + "." + Guid.NewGuid().ToString("N"));
            }

            folder.MoveTo(destPath);
        }

        private void TxtName_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox txt = (sender as TextBox);
            // This only runs when the box turns enabled, which marks the start of a rename; the
            // new operaId links the begin, complete, cancel and error dot events of one rename.
            if (!(bool)e.OldValue)
            {
                operaId = Guid.NewGuid();
                GernerMethod.SendDotModel(DotOperaType.BgnRenameFile, operaId);
                txt.Focus();
                txt.SelectionStart = 0;
                if ((sender as TextBox).DataContext is CloudFileModel)
                {
                    txt.SelectionLength = txt.Text.Length;
                }
            }
        }

        /// <summary>
        /// Handles a text box that is created already enabled, where IsEnabledChanged would not
        /// fire; it gets focus with all text selected.
        /// </summary>
        private void TxtName_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox txt = (sender as TextBox);
            if (txt.IsEnabled)
            {
                txt.Focus();
                txt.SelectionStart = 0;
                txt.SelectionLength = txt.Text.Length;
            }
        }

        /// <summary>
        /// 添加文件夹后，回车后将焦点移到新建按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtName_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits a valid name by moving focus to the New button, which raises the text
            // box's LostFocus and so runs TxtName_LostFocus; an invalid name keeps focus in the
            // box.
            if (e.Key == Key.Enter && !((sender as TextBox).DataContext as CloudFileModel).IsEnterSpecilWord)
            {
                parentControl.btnNew.Focus();
            }
        }

        private void TxtName_TextChange(object sender, TextChangedEventArgs e)
        {
            CloudFileModel model = (e.OriginalSource as Control).DataContext as CloudFileModel;
            if (model == null)
            {
                return;
            }

            // The name is validated in its final form: a file's extension is added, while a folder
            // uses the text alone, trimmed in both cases.
            string curName = (sender as TextBox).Text + System.IO.Path.GetExtension(model.Name);
            if (model.IsDir)
            {
                curName = (sender as TextBox).Text;
            }

            curName = curName?.Trim();
            // The flag is recomputed from scratch on every change, so a previous error clears once
            // the text becomes valid again.
            model.IsEnterSpecilWord = RegularUtil.IsFolderFileChar(curName);
            if (model.IsEnterSpecilWord)
            {
                model.TootipString = "文件名不能包含下列任何字符：\r\n \\ / : * ? “ < > |";
                return;
            }

            // Rejects names made only of dots such as "..". A file's extension is appended first,
            // so "..." becomes "....txt" and does not match; in practice this check applies to
            // folder names.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"^\.+$");
            if (reg.IsMatch(curName))
            {
                model.IsEnterSpecilWord = true;
                model.TootipString = "文件名不能仅包含" + "\"" + curName + "\"";
                return;
            }

            // Conflicts are checked case-insensitively, only against items of the same kind (file
            // or folder) and excluding the item being renamed.
            var sameFiles = from w in CloudGlobal.Instance.CloudFileModels where w.Name.ToLower() == curName.ToLower() && w.IsDir == model.IsDir && w != model select w;
            if (sameFiles != null && sameFiles.Count() > 0)
            {
                if (model.IsDir)
                {
                    model.TootipString = "文件夹名冲突";
                }
                else
                {
                    model.TootipString = "文件名冲突";
                }

                model.IsEnterSpecilWord = true;
            }
        }

        /// <summary>
        /// 文件对应的PopupMenu关闭后，将此文件还原
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PopFileOperate_Closed(object sender, EventArgs e)
        {
            // Restores the hovered items, the popup's placement and offsets, and every menu button
            // that opening the popup could have hidden or disabled.
            List<CloudFileModel> model = popFileOperate.DataContext as List<CloudFileModel>;
            model.ForEach(f => f.IsHover = false);
            Button btn = popFileOperate.PlacementTarget as Button;
            if (btn != null)
                btn.IsHitTestVisible = true;
            isFirstDown = true;
            popFileOperate.PlacementTarget = null;
            popFileOperate.HorizontalOffset = 0;
            popFileOperate.VerticalOffset = 0;
            btnDelete.IsEnabled = true;
            btnCopy.IsEnabled = true;
            btnDownLoad.IsEnabled = true;
            btnMoveTo.IsEnabled = true;
            this.btnCopy.Visibility = Visibility.Visible;
            this.btnMoveTo.Visibility = Visibility.Visible;
            this.btnShare.Visibility = Visibility.Visible;
            this.btnReName.Visibility = Visibility.Visible;
            this.btnEdit.Visibility = Visibility.Visible;
            this.isDownOnFiles = false;
            this.listView.Tag = false;
            listView.IsHitTestVisible = true;
            // If an item is now in rename mode, the timer stays stopped; TxtName_LostFocus
            // restarts it when the rename ends.
            if (model != null && model.Exists(ist => ist.BshowUpdateTitle))
            {
                return;
            }

            if (TimerData == null)
            {
                return;
            }

            TimerData.Start();
        }

        /// <summary>
        /// Arms isLastbreadPath so that the next breadcrumb selection change is treated as a user
        /// navigation.
        /// </summary>
        public void PopupOpen(object sender, EventArgs e)
        {
            isLastbreadPath = true;
        }

        private void UploadShowList_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps the right-button release in the upload list from
            // bubbling up to parent handlers.
            e.Handled = true;
        }

        /// <summary>
        /// 面包屑点击事前的一些事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BreadPath_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Crumb item = (e.OriginalSource as FrameworkElement).DataContext as Crumb;
            // The "..." crumb stands for folded path parts and does not navigate.
            if (item != null && item.Address == "...")
            {
                return;
            }

            // When ShowNetErrorMsg returns false, the click is swallowed so the selection does not
            // change.
            if (!ShowNetErrorMsg())
            {
                e.Handled = true;
                return;
            }

            isLastbreadPath = true;
        }

        /// <summary>
        /// 点击面包屑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BreadPath_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes not armed by a click or popup, changes when no user is
            // signed in, and selection of index 1, the crumb used as the fold indicator in
            // ContentControl_SizeChanged.
            if (!isLastbreadPath || CloudGlobal.CloudUserModel.IsEmpty() || (sender as BreadcrumbNavigation).SelectedIndex == 1)
            {
                log.Debug(string.Format("CloudGlobal.CloudUserModel.IsEmpty():{0}", CloudGlobal.CloudUserModel.IsEmpty()));
                return;
            }

            // Arming is consumed here; it stays set only while one of the popups is open.
            isLastbreadPath = parentControl != null && (parentControl.popNew.IsOpen || popFileOperate.IsOpen || this.popLVMouseRightDown.IsOpen);
            if ((sender as BreadcrumbNavigation).SelectedIndex == 0)
            {
                if (parentControl != null)
                {
                    // At the root, Back stays enabled only while a search text is present.
                    btnBack.IsEnabled = !string.IsNullOrEmpty(txtSearch.Text);
                }
                else
                {
                    btnBack.IsEnabled = false;
                }
            }
            else
            {
                btnBack.IsEnabled = true;
            }

            if (this.IsLoaded)
            {
                // A null e marks a direct call: the list is then reloaded without clearing it or
                // showing the waiting box.
                if (e != null)
                {
                    ScollToHome();
                    CloudGlobal.Instance.CloudFileModels.Clear();
                    CloudGlobal.Instance.ShowFileModels.Clear();
                    this.gridEmpty.Visibility = Visibility.Collapsed;
                    WaitingBox.ShowTransparent(this, "加载中...");
                    if (GlobalConfig.IsScreen == true)
                    {
                        log.Debug("大屏点击进入目录，延迟800毫秒，防止双击误开其它文件");
                        await Task.Delay(800);
                    }
                }

                // With no selection the root crumb is selected again instead of loading.
                if ((sender as BreadcrumbNavigation).SelectedIndex == -1)
                {
                    (sender as BreadcrumbNavigation).SelectedIndex = 0;
                    log.Debug("BreadPath_SelectionChanged: SelectedIndex Is -1");
                    return;
                }

                // Each crumb carries its folder model in BindingData; RefleshFiles loads that
                // folder by id.
                CloudFileModel crumbModel = CrumbPaths[(sender as BreadcrumbNavigation).SelectedIndex].BindingData as CloudFileModel;
                if (crumbModel == null)
                {
                    if (e != null)
                    {
                        e.Handled = true;
                    }

                    return;
                }

                RefleshFiles(crumbModel.Id, crumbModel);
            }
            else
            {
                log.Debug("BreadPath_SelectionChanged: IsLoad false");
            }
        }

        /// <summary>
        /// 面包屑,当窗口进行放大或缩小返回路径省略显示问题
        /// </summary>
        /// <param name="sender">
        /// </param>
        /// <param name="e">
        /// </param>
        private void ContentControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Folding applies only with more than two crumbs. Each visible crumb is measured at
            // text width plus 15, capped at 175 when that exceeds 162 (e.g. 100 becomes 115, 160
            // becomes 175). When the running total exceeds the space left beside the toolbar
            // (gridTool width minus 260 minus the type combo), the crumb after the last hidden one
            // is hidden and its width subtracted, and crumb 1 is shown as the fold indicator with
            // its own width added.
            if (CrumbPaths.Count > 2)
            {
                double width = 0;//总长度
                int index = 0;//最后一个隐藏起来的下标
                foreach (Crumb item in CrumbPaths)
                {
                    item.Width = this.gridTool.ActualWidth - 260 - this.cbxFileType.ActualWidth;
                    item.IsVisibility = true;
                }

                // Crumb 1 starts hidden and only appears once something is folded.
                CrumbPaths[1].IsVisibility = false;
                Typeface typeface = new Typeface(breadPath.FontFamily, breadPath.FontStyle, breadPath.FontWeight, breadPath.FontStretch);
                foreach (Crumb item in CrumbPaths)
                {
                    if (item.IsVisibility)
                    {
                        FormattedText txtString = new System.Windows.Media.FormattedText(item.Address, Thread.CurrentThread.CurrentCulture, breadPath.FlowDirection, typeface, breadPath.FontSize, breadPath.Foreground);

                        if (txtString.Width + 15 <= 162)
                        {
                            width += txtString.Width + 15;
                        }
                        else
                        {
                            width += 175;
                        }

                        //如果超过按钮区域则将前面的的Visibility = Hidden
                        if (width > this.gridTool.ActualWidth - 260 - this.cbxFileType.ActualWidth)
                        {
                            // Finds the highest hidden index, so that crumbs are folded from left
                            // to right after the root.
                            for (int i = 0; i < CrumbPaths.Count; i++)
                            {
                                if (!CrumbPaths[i].IsVisibility)
                                {
                                    index = i;
                                }
                            }

                            // Once every crumb up to the last is hidden there is nothing left to fold.
                            if (index + 1 >= CrumbPaths.Count)
                            {
                                break;
                            }
                            CrumbPaths[index + 1].IsVisibility = false;
                            FormattedText txtString1 = new System.Windows.Media.FormattedText(CrumbPaths[index + 1].Address, Thread.CurrentThread.CurrentCulture, this.FlowDirection, typeface, this.FontSize, this.Foreground);
                            if (txtString1.Width + 15 <= 162)
                            {
                                width = width - txtString1.Width - 15;
                            }
                            else
                            {
                                width = width - 175;
                            }

                            if (!CrumbPaths[1].IsVisibility)
                            {
                                FormattedText txtString2 = new System.Windows.Media.FormattedText(CrumbPaths[1].Address, Thread.CurrentThread.CurrentCulture, this.FlowDirection, typeface, this.FontSize, this.Foreground);
                                width += txtString2.Width + 15;
                            }

                            CrumbPaths[1].IsVisibility = true;
                        }
                    }
                }
            }
        }

        private void ListFiles_PriviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            log.Debug("Cloud ListFiles_PriviewMouseLeftButtonDown");
            // An exact Ctrl or Shift press with the left button leaves the click to the
            // multi-select handling; other clicks go to FilePreviewMouseDown.
            if (((System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control) || (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift)) && e.LeftButton == MouseButtonState.Pressed)//ctrl键及shift键选中的情况下直接返回
            {
                return;
            }

            FilePreviewMouseDown(sender, e);
        }

        private void CbStyleTypeChanged(object sender, RoutedEventArgs e)
        {
            // Sends 1 when the style toggle is checked and 2 when it is unchecked or
            // indeterminate.
            GernerMethod.SendDotModel(DotOperaType.ChangeListType, cbStyleType.IsChecked == true ? 1 : 2);
        }

        private void Instance_DocumentStateChangeEvent(object sender, DocumentStateChangeModel e)
        {
            log.Debug($"Instance_DocumentStateChangeEvent:Source:{e.OpenDocSourceType},File:{e.DocFilePath},State:{e.OpenDocumentState},Time:{e.ModifyTime}");
            // Only documents opened from the cloud disk are forwarded; the file is matched to its
            // model by ActualPath.
            if (e.OpenDocSourceType != OpenDocSourceTypes.CloudDisk)
            {
                return;
            }

            //找到对应的文件的id
            CloudFileModel item = CloudGlobal.Instance.AllModels.Where(p => p.ActualPath == e.DocFilePath).FirstOrDefault();
            if (item == null)
            {
                log.Debug("未找到文件的id：" + e.DocFilePath);
                return;
            }

            PPTDownloadFileMsg ncm = new PPTDownloadFileMsg()
            {
                Id = item.Id,
                FileName = item.Name,
                ActualPath = item.ActualPath,
                State = Com.Zenvelin.DataModel.NetMsgModel.State.Exist,
                ISource = 1,
                CurDownMode = DownloadMode.CLoud,
                MD5 = item.Md5
            };

            // Only Opening and Opened set DocumentStates here; the other states send the message
            // with whatever DocumentStates holds by default.
            switch (e.OpenDocumentState)
            {
                case OpenDocumentStates.Opening:
                    ncm.DocumentStates = OpenDocumentStates.Opening;
                    break;
                case OpenDocumentStates.Opened:
                    var extName = Path.GetExtension(e.DocFilePath).ToLower();
                    // No Opened notice is sent for a doc or docx reaching Opened after conversion,
                    // or for a pdf coming from Opening.
                    if ((e.OpenDocumentOriginalState == OpenDocumentStates.ConvertEd
                        && (extName == ".doc" || extName == ".docx")) //转换中的doc和docx不需要显示提示
                        || (e.OpenDocumentOriginalState == OpenDocumentStates.Opening
                        && extName == ".pdf")) //转换中的pdf不需要显示提示
                    {
                        return;
                    }

                    ncm.DocumentStates = OpenDocumentStates.Opened;
                    break;
                case OpenDocumentStates.None:
                    break;
                case OpenDocumentStates.Closing:
                    break;
                case OpenDocumentStates.Changed:
                    break;
                case OpenDocumentStates.ConvertBegin:
                    break;
                case OpenDocumentStates.ConvertEd:
                    break;
                case OpenDocumentStates.ConvertFailed:
                    break;
            }
            // The message type is PPTDownloadFile while the payload key is the DownloadFile name;
            // the dictionary is serialized to JSON and sent over the named pipe.
            var d = new Dictionary<string, object>() { { "type", PipeMsgType.PPTDownloadFile }, { PipeMsgType.DownloadFile.ToString(), ncm } };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(d));
        }
    }
}
