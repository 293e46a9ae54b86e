/*
 * Loads and shows the contents of one cloud folder in a list control, and keeps a breadcrumb trail
 * in step with it. OpenFolder adds breadcrumbs. ReflesUI replays the breadcrumb selection handler
 * on the dispatcher. RefleshFiles asks for a folder listing and hands the task to GetListEnd,
 * which merges the result into the shared CloudGlobal.Instance.CloudFileModels on the UI thread.
 * CrumbPaths, breadPath.SelectedIndex, UploadListModels, downLoadFiles and deleteFiles are shared
 * across these steps. Loaded finds the parent controls, wires window events and starts timers;
 * Unloaded clears the shown models, unhooks the mouse hook and stops the scroll timer.
 */
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.ViewModels;
using static Com.Zenvelin.Cloud.WebInteraction.CloudDiskWebInterfaces;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using log4net;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.MouseHook;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : UserControl
    {
        /// <summary>
        /// Adds a breadcrumb for the opened folder; when a search was active, it first leaves
        /// search mode and rebuilds crumbs for every ancestor so the trail is complete.
        /// </summary>
        private void OpenFolder(CloudFileModel file)
        {
            if (txtSearch != null)
            {
                // The current search text is kept in BackSearch before the search box is cleared.
                BackSearch = txtSearch.Text;
                if (!string.IsNullOrEmpty(BackSearch))
                {
                    // Returning to the first crumb and re-showing the new, upload and right-click
                    // controls puts the view back into normal browsing mode before the trail is
                    // rebuilt.
                    breadPath.SelectedIndex = 0;
                    breadPath.Visibility = Visibility.Visible;
                    parentControl.btnNew.Visibility = Visibility.Visible;
                    parentControl.btnUpload.Visibility = Visibility.Visible;
                    popLVMouseRightDown.IsEnabled = true;
                    labelEmpty.Content = SR.GetString("Add Resources");
                    tbSearch.Text = "";
                    // The delegate is declared as null first so the lambda can call itself
                    // recursively through a.
                    Action<CloudFileModel> a = null;
                    a = (m) =>
                    {
                        // Recursion climbs ParentModel until ParentId is 0 and adds crumbs while
                        // unwinding, so the root-most ancestor is added first. Example: for C
                        // inside B inside A (A.ParentId 0), a(C) calls a(B), which calls a(A) and
                        // stops; a(B) then adds A and a(C) adds B. Every model with a non-zero
                        // ParentId must have ParentModel set.
                        if (m.ParentId != 0)
                        {
                            a(m.ParentModel);
                            // A crumb counts as existing only when both the name and the Id match,
                            // which keeps the trail free of duplicates.
                            if (!CrumbPaths.ToList().Exists(c => c.Address == m.ParentModel.Name && (c.BindingData as CloudFileModel).Id == m.ParentModel.Id))
                            {
                                // Crumb width is the toolbar width minus 260 and the sort combo
                                // width; for example, 1000 − 260 − 140 gives 600.
                                CrumbPaths.Add(new Crumb() { Address = m.ParentModel.Name, BindingData = m.ParentModel, Width = gridTool.ActualWidth - 260 - cbxFileType.ActualWidth });
                            }
                        }
                    };
                    a(file);
                }
                if (!string.IsNullOrEmpty((parentControl.DataContext as CloudFileModels).SearchString))
                {
                    (parentControl.DataContext as CloudFileModels).SearchString = "";
                }
            }
            // The network check comes after the search state has been reset, so on a network error
            // the search is already cleared but no crumb is added.
            if (CloudGlobal.Instance.IsNetError)
            {
                TipWindow.Show(SR.GetString("网络异常，请检查网络设置"), this, 5);
                return;
            }
            TipWindow.CloseMsg();
            lastIndex = 0;
            (this.DataContext as CloudFileModels).SelectNum = "";
            // isLastbreadPath is set only when a new crumb is actually appended; opening a folder
            // that is already in the trail changes neither flag nor trail.
            if (!CrumbPaths.ToList().Exists(c => c.Address == file.Name && (c.BindingData as CloudFileModel).Id == file.Id))
            {
                isLastbreadPath = true;
                CrumbPaths.Add(new Crumb() { Address = file.Name, BindingData = file, Width = gridTool.ActualWidth - 260 - cbxFileType.ActualWidth });
            }

            // Reports an enter-directory event with the folder's full path.
            GernerMethod.SendDotModel(DotOperaType.进入目录, file.ActualPath);
        }

        /// <summary>
        /// Opens the file operation popup at the mouse. Its DataContext is always a list, so the
        /// menu handlers treat single and multiple selection the same way.
        /// </summary>
        private void ShowMenu(CloudFileModel file, MouseButtonEventArgs e)
        {
            popFileOperate.Placement = PlacementMode.MousePoint;
            popFileOperate.PlacementTarget = e.OriginalSource as FrameworkElement;
            // Lazy query: it is evaluated again by Count() and ToList(), so both see the current
            // IsSelect flags.
            IEnumerable<CloudFileModel> selectItems = CloudGlobal.Instance.CloudFileModels.Where(g => g.IsSelect);
            //左键点击，如果按住ctrl多选，右键菜单是单击时多选的model
            if (file.IsSelect && selectItems.Count() > 1)
            {
                btnShare.Visibility = Visibility.Hidden;
                btnReName.Visibility = Visibility.Hidden;
                btnEdit.Visibility = Visibility.Hidden;
                popFileOperate.DataContext = selectItems.ToList();
                popFileOperate.IsOpen = true;
                e.Handled = true;
                return;
            }
            // Right-clicking an unselected file drops the existing selection, so the menu applies
            // only to that file.
            if (!file.IsSelect)
            {
                CloudGlobal.Instance.ClearSelectModel();
                file.IsHover = true;
            }
            btnShare.Visibility = Visibility.Visible;
            btnReName.Visibility = Visibility.Visible;
            // Edit is offered only on the screen or board mode and only for .ppt/.pptx; the
            // extension is lower-cased, so "Deck.PPTX" also matches.
            btnEdit.Visibility = (GlobalConfig.IsScreen == true || CloudGlobal.Instance.IsBoardOpen) && (Path.GetExtension(file.ActualPath).ToLower() == ".pptx" || Path.GetExtension(file.ActualPath).ToLower() == ".ppt") ? Visibility.Visible : Visibility.Collapsed;
            // This must run after rename was made visible above, because board mode hides rename
            // again along with copy and move.
            if (CloudGlobal.Instance.IsBoardOpen)
            {
                btnCopy.Visibility = Visibility.Hidden;
                btnMoveTo.Visibility = Visibility.Hidden;
                btnReName.Visibility = Visibility.Hidden;
            }
            List<CloudFileModel> clickedModels = new List<CloudFileModel> { file };
            popFileOperate.DataContext = clickedModels;
            popFileOperate.IsOpen = true;
        }

        /// <summary>
        /// Empties the shown models so a later Loaded sees a count of 0 and shows the loading box
        /// again.
        /// </summary>
        private void FileListContent_Unloaded(object sender, RoutedEventArgs e)
        {
            gridEmpty.Visibility = Visibility.Hidden;
            CloudGlobal.Instance.ShowFileModels.Clear();
            if (mh != null)
            {
                mh.UnHook();
            }
            UnInitScrollTimer();
        }

        private void FileListContent_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.listView.IsHitTestVisible = true;
                log.Debug("FileListContent_Loaded:");
                // Stores the hosting window so the waiting box shown below can be parented to it.
                parentWindow = Window.GetWindow(this);
                // The nearest ancestor UserControl is expected to be MyFileListControl; it holds
                // the search box and the buttons used elsewhere in this class.
                UserControl parentControl = this.FindVisualParent<UserControl>();
                if (parentControl != null)
                {
                    txtSearch = parentControl.FindName("txtSearch") as TextBox;
                    this.parentControl = parentControl as MyFileListControl;
                }

                if (CloudGlobal.Instance.IsBoardOpen)
                {
                    txtSearch.Text = "";
                }
                breadPath.ItemsSource = this.CrumbPaths;
                // The window and module list events are wired only while IsDownloadEventInited is
                // false.
                if (!CloudGlobal.Instance.IsDownloadEventInited)
                {
                    Window win = Window.GetWindow(this);
                    if (win != null)
                    {
                        // When the window loses focus, the left-button-up handler runs with null
                        // arguments, so that handler must accept nulls.
                        win.Deactivated += (s, ee) =>
                        {
                            ListFiles_MouseLeftButtonUp(null, null);
                        };

                        //在Module模块界面，导航栏通知只要在Module中，则会Unhook
                        var moduleListBox = win.FindChildren<ListBox>(false).Where(x => x.Name == "mudulesView").FirstOrDefault();
                        if (moduleListBox != null)
                            moduleListBox.PreviewMouseDown += (sss, eee) =>
                            {
                                if (mh == null) return;
                                if (moduleListBox.SelectedIndex == 0)
                                {
                                    if (eee.OriginalSource != null)
                                    {
                                        var fe = eee.OriginalSource as FrameworkElement;
                                        if (fe.DataContext != null && fe.DataContext.ToString() != "Com.Zenvelin.Cloud.CloudModule")
                                        {
                                            mh.UnHook();
                                        }
                                    }
                                }
                            };
                    }
                }
                //初始化排序方式
                cbxFileType.SelectedIndex = 0;

                // The loading box appears only when nothing is shown yet; GetListEnd closes it in
                // its finally block.
                if (CloudGlobal.Instance.ShowFileModels.Count <= 0)
                {
                    WaitingBox.ShowTransparent(parentWindow, SR.GetString("In Loading"));
                }

                // Order matters here: scroll to the top, request the list through the breadcrumb
                // handler, then start message events and the scroll timer, and only then mark the
                // cloud view as loaded.
                ScollToHome();
                ReflesUI();

                InitLoginMsgEvent();
                InitScrollTimer();
                DataLayer.CloudIsLoaded = true;
            }
            catch (Exception exp)
            {
                log.Error("FileListContent_Loaded", exp);
            }

        }

        /// <summary>
        /// Requests the listing for folder id and passes { id, parentModel } as the continuation
        /// state; GetListEnd reads index 0 as the requested id and index 1 as the parent model.
        /// parentModel must not be null, because the log line reads its Id; otherwise the exception
        /// is logged and no request is sent.
        /// </summary>
        private void RefleshFiles(long id = 0, CloudFileModel parentModel = null, long? lastCheckTime = null)
        {
            try
            {
                if (CloudGlobal.CloudUserModel.IsEmpty())
                {
                    log.Debug("RefleshFiles: UserModel Is Empty");
                    return;
                }
                log.Debug("RefleshFiles:" + id + " parentModel" + parentModel.Id);
                Main.GetUserFileList(id, lastCheckTime).ContinueWith(GetListEnd, new object[] { id, parentModel });
            }
            catch (Exception exp)
            {
                log.Error("RefleshFiles", exp);
            }
        }

        /// <summary>
        /// Queues the breadcrumb selection handler on the dispatcher with null event args, marking
        /// the call as coming from the last crumb so the current folder reloads.
        /// </summary>
        public void ReflesUI()
        {
            log.Debug("Cloud ReflesUI Begin");
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                isLastbreadPath = true;
                log.Debug("Cloud BreadPath_SelectionChanged Begin");
                BreadPath_SelectionChanged(breadPath, null);
                log.Debug("Cloud BreadPath_SelectionChanged End");
            }));
        }

        /// <summary>
        /// Runs as a task continuation off the UI thread. It sets a dispatcher synchronization
        /// context on that thread and then posts the merge work to the UI thread.
        /// </summary>
        private void GetListEnd(Task<ResultBase<CloudFileCollection>> obj, object status)
        {
            log.Debug("Cloud GetListEnd Begin");
            CloudGlobal.Instance.RaisePropertyChanged(CloudGlobal.Instance, "CloudFileModels");
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(pl =>
            {
                parentControl.gridDataNetError.Visibility = Visibility.Hidden;
                var result = obj.Result;
                //刷新时，如果当前选择的是其他模块，或者已经进入其他目录请求，不刷新界面
                if ((this.CrumbPaths[this.breadPath.SelectedIndex].BindingData as CloudFileModel).Id.ToString() == ((object[])status)[0].ToString())
                {
                    try
                    {
                        if (result.Success)
                        {
                            // While search text is present, the list is only re-filtered and the
                            // server result is not merged.
                            if (txtSearch != null && !string.IsNullOrEmpty(txtSearch.Text))
                            {
                                ShowFileType(cbxFileType.SelectedIndex);
                                return;
                            }

                            gridTool.Visibility = Visibility.Visible;
                            gridEmpty.Visibility = Visibility.Hidden;
                            gridMain.Visibility = Visibility.Visible;

                            // At breadcrumb index 1 the grids are made visible but nothing is
                            // merged.
                            if (this.breadPath.SelectedIndex == 1)
                            {
                                return;
                            }
                            var parentId = (this.CrumbPaths[this.breadPath.SelectedIndex].BindingData as CloudFileModel).Id;
                            //将本地显示的文件和存储在UploadListModels的文件数目做比较，前面显示上传的文件
                            int uploadCount = CloudGlobal.Instance.UploadListModels.Count();
                            int index = 0;
                            for (int i = 0; i < uploadCount; i++)
                            {
                                if (CloudGlobal.Instance.UploadListModels[i].ParentId == parentId &&
                                    CloudGlobal.Instance.UploadListModels[i].HasSync != HasSync.Normal &&
                                    CloudGlobal.Instance.UploadListModels[i].HasSync != HasSync.Delete)
                                {
                                    CloudGlobal.Instance.CloudFileModels.Remove(CloudGlobal.Instance.UploadListModels[i]);
                                    CloudGlobal.Instance.CloudFileModels.Insert(0, CloudGlobal.Instance.UploadListModels[i]);
                                    index++;
                                }
                            }
                            // Merges each server item. An item already in the list is updated in
                            // place; a new one is inserted at index. index increases once per
                            // item, so new items keep the server order below the uploads.
                            result.Content.ToList().ForEach(r =>
                            {
                                CloudFileModel overLayModel = CloudGlobal.Instance.CloudFileModels.FirstOrDefault(g => g.Id == r.Id);
                                if (overLayModel != null)
                                {
                                    overLayModel.Name = r.Name;
                                    overLayModel.ParentId = r.ParentId;
                                    // An upload still running keeps its local date and MD5. It
                                    // also undoes this item's index increment, so with index 2, an
                                    // uploading match leaves index at 2 rather than 3.
                                    if (overLayModel.HasSync != HasSync.UpLoad && overLayModel.HasSync != HasSync.UpLoading)
                                    {
                                        //如果旁边有Loading或增量上传，xml最后更新时间会滞后
                                        //因为Cloundmodels里这个对应Id的访客资料是本地上传或删除，且最后更新时间没来得及改变
                                        overLayModel.LastModifiedDate = r.LastModifiedDate;
                                        overLayModel.Md5 = r.Md5;
                                    }
                                    else
                                    {
                                        //如果是新增的就不要修改index
                                        index--;
                                    }
                                    overLayModel.FileAddress = r.FileAddress;
                                    // When the server thumbnail address changes, the cached local
                                    // thumbnail is deleted and its path cleared, and IsUpdateThumb
                                    // flags the item for a new thumbnail.
                                    if (overLayModel.ThumbnailAdress != r.ThumbnailAdress)
                                    {
                                        FileUtil.DeleteFile(overLayModel.SnapThumbsFilePath, true);
                                        overLayModel.SnapThumbsFilePath = null;//把本地s4TempDesk缩略图路径置空.xaml里根据路径为空自动显示默认缩略图.交给NetWorkImage中Download对新缩略图进行下载显示;注意和首次上传置ThumbnailAdress的地方区分
                                        overLayModel.ThumbnailAdress = r.ThumbnailAdress;
                                        log.Debug("云端缩略图地址变更，更新缩略图");
                                        overLayModel.IsUpdateThumb = true;
                                    }
                                    overLayModel.FileSize = r.FileSize;
                                }
                                else if (!CloudGlobal.Instance.UploadListModels.Exists(ist => ist.Name == r.Name && ist.ParentId == parentId && ist.HasSync != HasSync.Normal) &&
                                    !deleteFiles.Exists(x => x.Id == r.Id))
                                {
                                    "CloudGlobal.Instance.CloudFileModels.Insert 3".WriteToConsoleLine();
                                    //计算如果比现有ui多几个，后面计算出差别比较小
                                    if ((index <= CloudGlobal.Instance.CloudFileModels.Count) &&
                                        (index > -1)
                                        )
                                    {
                                        CloudGlobal.Instance.CloudFileModels.Insert(index, r);
                                    }
                                    else
                                    {
                                        CloudGlobal.Instance.CloudFileModels.Add(r);
                                    }
                                }
                                index++;
                            });
                            // Each active download model replaces the list entry with the same Id
                            // at the same position. The lock keeps downLoadFiles from changing
                            // during this pass.
                            lock (downLoadFiles)
                            {
                                downLoadFiles.ForEach(umodel =>
                                {
                                    var oldmodel = CloudGlobal.Instance.CloudFileModels.Find(f => f.Id == umodel.Id && umodel.ParentId == parentId);
                                    if (oldmodel != null)
                                    {
                                        int index2 = CloudGlobal.Instance.CloudFileModels.IndexOf(oldmodel);
                                        CloudGlobal.Instance.CloudFileModels.Remove(oldmodel);
                                        CloudGlobal.Instance.CloudFileModels.Insert(index2, umodel);
                                        "CloudGlobal.Instance.CloudFileModels.Insert 4".WriteToConsoleLine();
                                    }
                                });
                            }
                            log.Debug("Cloud lock downLoadFiles End");
                            var lastCloudModel = ((object[])status)[1] as CloudFileModel;
                            BasicUtil.SetThreads(DownLoadThumbnailImg, CloudGlobal.Instance.CloudFileModels);

                            #region 不删除数据库的内容
                            // A copy is iterated so items can be removed from the live collection.
                            // Items from another folder are removed, and synced or default-state
                            // items missing from the server result are removed as deleted. Items
                            // in an upload state stay even when the server does not list them.
                            List<CloudFileModel> curFileList = new List<CloudFileModel>(CloudGlobal.Instance.CloudFileModels);
                            curFileList.ForEach(f =>
                            {
                                if (f.ParentId != parentId)
                                {
                                    CloudGlobal.Instance.CloudFileModels.Remove(f);
                                }
                                if (f.HasSync == HasSync.Normal ||
                                    f.HasSync == default(HasSync))
                                {
                                    CloudFileModel delFile = result.Content.Find(x => x.Id == f.Id);
                                    if (delFile == null)
                                    {
                                        CloudGlobal.Instance.CloudFileModels.Remove(f);
                                    }
                                }
                            });
                            #endregion

                            // After merging, local data is updated for the parent model, the sort
                            // or filter choice is applied again, and the select-all state is
                            // refreshed.
                            UpdateLoaclData(lastCloudModel);
                            ShowFileType(cbxFileType.SelectedIndex);
                            CbSelectFile_Checked(null, null);
                        }
                        else
                        {
                            // An empty-content reply ends here silently, and the list is left as
                            // it is.
                            if (result.Code == ErrorCode.Empty_CloundModel_Return)
                            {
                                return;
                            }
                            else if (result.Code == ErrorCode.Get_UploadId_Fail)
                            {
                                // If getting an upload id fails, a timer is stopped and nothing
                                // else is shown.
                                UnInitTimer();
                                return;
                            }
                            else if (result.Code == ErrorCode.LocationNotExist)
                            {
                                log.Debug("GetListEnd：目录不存在，返回上一层级");
                                isLastbreadPath = true;
                                // A missing folder moves the trail one step back, for example from
                                // 4 to 3. An index below 0, or 2, goes to 0 instead.
                                if (this.breadPath.SelectedIndex < 0 || this.breadPath.SelectedIndex == 2)
                                {
                                    this.breadPath.SelectedIndex = 0;
                                }
                                else
                                {
                                    this.breadPath.SelectedIndex--;
                                }
                                return;
                            }

                            TipWindow.Show(result.Message, this, 3);
                            log.Error("GetListEnd:" + result.Message);

                            // The network error panel is shown only when nothing is listed;
                            // otherwise the existing list stays visible, with only the tip
                            // message.
                            if (CloudGlobal.Instance.IsNetError || result.Code == 502)
                            {
                                if (CloudGlobal.Instance.CloudFileModels.Count <= 0)
                                {
                                    parentControl.gridDataNetError.Visibility = Visibility.Visible;
                                }
                            }
                            return;
                        }
                        // Reached only after a successful merge. An empty result shows the empty
                        // panel, and the toolbar is hidden when the requested id is "0".
                        if (CloudGlobal.Instance.CloudFileModels.Count <= 0)
                        {
                            //如果是模块列表，隐藏工具栏
                            gridTool.Visibility = (status as object[])[0].ToString() == "0" ? Visibility.Collapsed : Visibility.Visible;
                            gridEmpty.Visibility = Visibility.Visible;
                            gridMain.Visibility = Visibility.Hidden;
                        }
                    }
                    catch (Exception exp)
                    {
                        log.Error("FileListContent_GetListEnd:" + exp.ToString());
                    }
                    finally
                    {
                        // Runs on every path through the try, including the early returns, so the
                        // loading box opened in Loaded is always closed once a current response
                        // arrives.
                        WaitingBox.CloseMsg(false);
                        log.Debug("Cloud GetListEnd End");
                    }
                }
            }, null);
        }
    }
}
