/*
 * Shows a folder tree from which the user picks where a set of cloud files and folders should be
 * moved, then moves them. The constructor loads the user's full file list from the web interface.
 * GetListEnd then drops plain files, the folders being moved and their direct children. GetTrees
 * turns what is left into a tree in the shared FolderListModels collection, under a synthetic node
 * with Id 0. Folders can be created or renamed inline, and new folders are created on the server
 * from a background thread. On confirm, locked local files block the move; otherwise the server
 * move is requested, and on success MulitMoveToEnd mirrors it on disk and in the in-memory models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using log4net;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.WebInteraction;
using System.Timers;
using System.Text.RegularExpressions;
using RG.WPF.Toolkit.Controls;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Component.TipWindows;

namespace Com.Zenvelin.Cloud.Windows
{
    /// <summary>
    /// WinFileMove.xaml 的交互逻辑
    /// </summary>
    public partial class WinFileMove : Window
    {
        private readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 默认节点信息
        /// </summary>
        readonly CloudFileModel defaultModel;

        /// <summary>
        /// 移动的文件信息
        /// </summary>
        private List<CloudFileModel> moveDataList;

        /// <summary>
        /// Copy of the complete server list, files included, taken before FolderListModels is
        /// pruned to folders; MulitMoveToEnd uses it to detect name clashes in the target folder.
        /// </summary>
        private List<CloudFileModel> allModels;
        /// <summary>
        /// The title reads the first item's Name, so the list must be non-null and hold at least
        /// one item.
        /// </summary>
        public WinFileMove(List<CloudFileModel> moveListData = null)
        {
            InitializeComponent();
            moveDataList = moveListData;
            this.tbTitle.Text = "将\"" + moveDataList.FirstOrDefault().Name + "\"等" + moveDataList.Count + "个项目移动到...";
            // Synthetic root. GetTrees is started with ParentId -1, so this node is picked up at
            // the top level and server items whose ParentId is 0 hang beneath it.
            defaultModel = new CloudFileModel()
            {
                Id = 0,
                Name = "我的课件",
                IsDir = true,
                IsExpanded = true,
                ParentId = -1
            };
            // Empties the shared collection before the asynchronous load, so the tree does not
            // show an earlier listing while the request runs.
            CloudGlobal.Instance.FolderListModels.Clear();
            this.GetAllFolder();
            DpiUtil.UpdateWindowSize(this);
            // Reports that the picker opened; the move success path and BtnCancel_Click send the
            // matching confirm and cancel events with the same OperaFileType.cloud argument.
            GernerMethod.SendDotModel(DotOperaType.openCloudSelectDir, new object[] { OperaFileType.cloud });
        }

        #region 新建文件夹、重命名文件夹

        /// <summary>
        /// 重命名文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Commits an inline rename when its textbox loses focus. Nothing is sent if the text
            // is unchanged, blank, or flagged invalid by TxtName_TextChange; in that case the box
            // is reset to the current name.
            var model = (e.OriginalSource as System.Windows.Controls.Control).DataContext as CloudFileModel;
            try
            {
                var strName = (sender as TextBox).Text;

                if (model.Name == strName || model.IsEnterSpecilWord || string.IsNullOrWhiteSpace((sender as TextBox).Text))
                {
                    (sender as TextBox).Text = model.Name;
                    strName = model.Name;
                    return;
                }

                model.Name = (sender as TextBox).Text;
                // The local store row is updated only if one already exists for this Id; the
                // server rename is sent either way.
                var cloudModel = CloudGlobal.Bll.Find("id", model.Id);

                if (cloudModel != null)
                {
                    CloudGlobal.Bll.UpdateById(model.ToSqlitModel());
                }

                CloudDiskWebInterfaces.Main.UserFileRename(model.Id, (sender as TextBox).Text);

            }
            catch (Exception ex)
            {
                this.log.Error("TxtName_LostFocus重命名：" + ex.ToString());
            }
            finally
            {
                // Runs on every path, including the early return, so the node always leaves edit
                // mode and drops any stale invalid flag.
                if (model != null)
                {
                    model.BshowUpdateTitle = false;
                    model.IsEnterSpecilWord = false;
                }

            }
        }

        private void TxtName_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            // Reacts only when the textbox turns from disabled to enabled, i.e. when editing
            // starts. The whole name is selected so typing replaces it.
            if ((bool)e.OldValue == false)
            {
                txt.Focus();
                txt.SelectionStart = 0;
                txt.SelectionLength = txt.Text.Length;
            }
        }
        private void TxtName_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            // Covers a textbox that is already enabled when it loads, for which IsEnabledChanged
            // never fires.
            if (txt.IsEnabled)
            {
                txt.Focus();
                txt.SelectionStart = 0;
                txt.SelectionLength = txt.Text.Length;
            }
        }

        private void TxtName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CloudFileModel movemodel = (sender as TextBox).DataContext as CloudFileModel;
                // Enter ends editing by disabling the box, but only when the current text passed
                // validation; an invalid name keeps the box open.
                if (!movemodel.IsEnterSpecilWord)
                {
                    (sender as FrameworkElement).IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// 文本改变时，检查是否有重名
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtName_TextChange(object sender, TextChangedEventArgs e)
        {
            // Validates the name on every keystroke, in order: forbidden characters, then dot-only
            // names such as "." or "...", then a sibling with the same name and the same IsDir
            // value. The flag is overwritten first, so a corrected name clears an earlier error.
            var movefile = (e.OriginalSource as System.Windows.Controls.Control).DataContext as CloudFileModel;

            movefile.IsEnterSpecilWord = RegularUtil.IsFolderFileChar((sender as TextBox).Text);
            if (movefile.IsEnterSpecilWord)
            {
                movefile.TootipString = "文件名不能包含下列特殊字符：\r\n \\ / : * ? “ < > |";
            }
            else if (new Regex(@"^\.+$").IsMatch((sender as TextBox).Text))
            {
                movefile.IsEnterSpecilWord = true;
                movefile.TootipString = "文件名不能仅包含\"" + (sender as TextBox).Text + "\"";
            }
            else
            {
                // 重命名时，当类型相同，名字相同，且不是自身时重名
                var have = CloudGlobal.Instance.AllModels.Where(f => f.ParentId == movefile.ParentId)
                   .Where(w => w.Name == (sender as TextBox).Text && w.IsDir == movefile.IsDir && w != movefile);
                // Where never returns null, so only the count matters; any match other than the
                // model itself counts as a clash.
                if (have != null && have.Count() > 0)
                {
                    movefile.TootipString = "文件夹名冲突";
                    movefile.IsEnterSpecilWord = true;
                }
            }
        }
        /// <summary>
        /// 点击新建文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNewFolder_Click(object sender, RoutedEventArgs e)
        {
            // With no selection the new folder goes under the synthetic root.
            var parentModel = treevFolder.SelectedItem as CloudFileModel ?? defaultModel;

            // Picks a name not yet used by any item whose ParentId equals the target folder's Id,
            // using the Chinese numbering style.
            var dirName = DataLayer.GetName("新建文件夹", "", CloudGlobal.Instance.AllModels.Where(w => w.ParentId == parentModel.Id).ToList(), FileReNameStyle.Chinese, true);

            var model = new CloudFileModel()
            {
                Name = dirName,
                IsDir = true,
                BshowUpdateTitle = true,
                ParentModel = treevFolder.SelectedItem as CloudFileModel ?? defaultModel,
                UserId = CloudGlobal.CloudUserModel.Id,
                FileSize = 0,
                LastModifiedDate = BasicUtil.ConvertDateTimeToLong(DateTime.Now),
                HasSync = HasSync.Normal
            };
            model.ParentId = parentModel.Id;
            model.ParentModel = parentModel;
            // The server call in CreateDir blocks on its result, so it runs off the UI thread. The
            // node is shown at once and receives its server Id only when that call returns.
            BasicUtil.SetThreads(() =>
            {
                this.CreateDir(model, dirName);
            });
            parentModel.Nodes.Add(model);
            parentModel.IsExpanded = true;
            // Mirrors the new folder on disk at the path derived from the model.
            FileUtil.CreateDirectory(model.ActualPath);
        }

        #endregion

        private void MoveWindow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the window's free area moves focus to the move button. An open rename
            // textbox therefore loses focus and TxtName_LostFocus commits it.
            this.btnMoveTo.Focus();
        }

        private void BtnMoveTo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // As with new folders, no selection means the synthetic root with Id 0.
                CloudFileModel parentModel = treevFolder.SelectedItem as CloudFileModel ?? defaultModel;
                List<long> moveIds = new List<long>();
                bool isUseFile = false;
                // Stops at the first locked item. Folders are scanned recursively; single files
                // are probed directly.
                foreach (CloudFileModel move in moveDataList)
                {
                    moveIds.Add(move.Id);
                    isUseFile = move.IsDir ? IsUseFileInDir(move.ActualPath, isUseFile) : WinFileMove.IsFileInUse(move.ActualPath);
                    if (isUseFile)
                    {
                        break;
                    }
                }
                // A locked item aborts the whole batch before any server request is made.
                if (isUseFile)
                {
                    MateMessageBox.Show(new MsgInfo()
                    {
                        FirstMsg = SR.GetString("文件正在使用，请关闭该文件并重试。"),
                        Owner = this.TryFindParent<DockPanel>(),
                        BtnType = MessageBoxButton.OK,
                        BIcon = MessageBoxImage.None,
                        OkContent = "我知道了"
                    });
                    return;
                }

                // The target model is captured for MulitMoveToEnd, which runs when the server
                // answers.
                CloudDiskWebInterfaces.Main.UserFileMultiMoveTo(moveIds, parentModel.Id).ContinueWith((obj, pl) => this.MulitMoveToEnd(obj, parentModel) , this);
            }
            catch (Exception ex)
            {
                this.log.Error("BtnMoveTo_Click", ex);
            }


        }

        /// <summary>
        /// Depth-first search of a local folder that returns true as soon as one file in it or any
        /// subfolder cannot be opened exclusively. Files on a level are probed before its
        /// subfolders. Example: if a.txt is free but sub\b.doc is locked, a.txt yields false, the
        /// recursion into sub yields true, and the loops break all the way up.
        /// </summary>
        public static bool IsUseFileInDir(string dirPath, bool isExistUseFile)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(dirPath);
            // A folder missing on disk gives back the flag it was handed unchanged.
            if (!directoryInfo.Exists)
                return isExistUseFile;
            DirectoryInfo[] directories = directoryInfo.GetDirectories();
            FileInfo[] files = directoryInfo.GetFiles();
            foreach (FileInfo file in files)
            {
                isExistUseFile = WinFileMove.IsFileInUse(file.FullName);
                if (isExistUseFile)
                {
                    break;
                }
            }
            if (!isExistUseFile)
            {
                foreach (DirectoryInfo directoryInfo1 in directories)
                {
                    isExistUseFile = IsUseFileInDir(directoryInfo1.FullName, isExistUseFile);
                    if (isExistUseFile)
                    {
                        break;
                    }
                }
            }
            return isExistUseFile;
        }

        private void CloseWindow_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 获取所有文件夹
        /// </summary>
        private void GetAllFolder()
        {

            // The result is handled by GetListEnd in a task continuation, not on the UI thread.
            CloudDiskWebInterfaces.Main.GetUserFileList(null).ContinueWith(this.GetListEnd);
        }

        private void GetListEnd(Task<Web.Model.ResultBase<CloudFileCollection>> obj)
        {
            // Installs a Dispatcher context on the continuation's thread and posts to it. The body
            // therefore runs on the UI thread, where the collections behind the tree can be
            // changed.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
            System.Threading.SynchronizationContext.Current.Post(pl =>
            {
                var result = obj.Result;
                if (result.Success)
                {
                    // Copied before the shared list is pruned, so it keeps files as well as
                    // folders.
                    allModels = new List<CloudFileModel>(result.Content);
                    CloudGlobal.Instance.FolderListModels = result.Content;
                    CloudGlobal.Instance.FolderListModels.Add(defaultModel);
                    // Iterates a ToList snapshot, so items can be removed from the shared list
                    // inside the loop.
                    CloudGlobal.Instance.FolderListModels.ToList().ForEach(f =>
                    {
                        if (f.IsDir)
                        {
                            // A folder is dropped if it is itself being moved or its ParentId is a
                            // moved folder's Id. This keeps the user from picking a moved folder
                            // or its direct child as the target.
                            if (false == moveDataList.Exists(e => (e.Id == f.Id || f.ParentId == e.Id) && e.IsDir))
                            {
                                // Links each kept folder to its parent in the pruned list; the
                                // result is null if the parent was removed or never listed.
                                f.ParentModel = CloudGlobal.Instance.FolderListModels.FirstOrDefault(s => s.Id == f.ParentId);
                            }
                            else
                            {
                                CloudGlobal.Instance.FolderListModels.Remove(f);
                            }
                        }
                        else
                        {
                            CloudGlobal.Instance.FolderListModels.Remove(f);
                        }
                    });

                    // Replaces the flat list with the tree whose top level is every item with
                    // ParentId -1.
                    CloudGlobal.Instance.FolderListModels = this.GetTrees(-1 ,CloudGlobal.Instance.FolderListModels.ToList());

                }
            } ,null);
        }

        /// <summary>
        /// Builds the tree recursively. Nodes are split into direct children of parentid and the
        /// rest, and each child's Nodes is built from the rest. Example: A(Id 0, parent -1), B(5,
        /// parent 0), C(7, parent 5) gives [A], then A.Nodes=[B], then B.Nodes=[C]. A node whose
        /// parent is absent never appears.
        /// </summary>
        public CloudFileCollection GetTrees(long parentid, List<CloudFileModel> nodes)
        {
            var trees = nodes.Where(x => x.ParentId == parentid).ToList();
            var othetees = nodes.Where(x => !(x.ParentId == parentid)).ToList();
            // 下级菜单
            foreach (var tree in trees)
            {
                tree.Nodes = this.GetTrees(tree.Id, othetees);
            }
            CloudFileCollection mainNodes = new CloudFileCollection();
            trees.ForEach(m => mainNodes.Add(m));
            return mainNodes;
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="model"></param>
        /// <param name="dirName"></param>
        /// <param name="retries">How many more times a failed create is tried again.</param>
        private void CreateDir(CloudFileModel model, string dirName, int retries = 3)
        {
            // Reading Result blocks until the server answers; this is why BtnNewFolder_Click calls
            // this method from a background thread.
            var createTask = CloudDiskWebInterfaces.Main.UserDirCreate(model.ParentId, dirName);
            if (createTask.Result.Success)
            {
                // On success the placeholder node takes the server's Id and modification time.
                model.Id = createTask.Result.Content.Id;
                model.HasSync = HasSync.Normal;
                model.LastModifiedDate = createTask.Result.Content.LastModifiedDate;
            }
            else
            {
                // A same-named folder already exists on the server. The node adopts that folder's
                // Id and is recorded in the local store, and no retry follows.
                if (Web.Model.ErrorCode.FolderRepeat == createTask.Result.Code)
                {
                    //存在同名
                    model.HasSync = HasSync.Normal;
                    model.Id = createTask.Result.Content.ExistFileId;
                    CloudGlobal.Bll.Add(model.ToSqlitModel());
                    return;
                }
                this.log.Info(model.ActualPath + ": 创建文件夹失败，" + createTask.Result.Message);
                // Every failure except 1504 retries right away on the same background thread, at
                // most the given number of times.
                if (Web.Model.ErrorCode.FolderNoExist != createTask.Result.Code && retries > 0)
                {
                    // With the default of 3, a folder is attempted at most four times in total.
                    this.CreateDir(model, dirName, retries - 1);
                }
            }
        }

        /// <summary>
        /// 磁盘文件多选，移动到指定文件夹成功
        /// 否是当前正在使用的文件，或正在使用的文件的上级文件夹
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="parentModel"></param>
        private void MulitMoveToEnd(Task<Web.Model.ResultBase<string>> obj, object parentModel)
        {
            // Same dispatcher pattern as GetListEnd, so the disk and model updates run on the UI
            // thread.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
            System.Threading.SynchronizationContext.Current.Post(pl =>
            {
                var result = obj.Result;
                var moveParentModel = parentModel as CloudFileModel;
                if (result.Success)
                {
                    GernerMethod.SendDotModel(DotOperaType.cloudPCOpenSelectDirConfirm, new object[] { OperaFileType.cloud });

                    try
                    {
                        // For each moved item: remove it from the current listing, choose a free
                        // name if the target already holds one, move it on disk, then update its
                        // model and the shared AllModels entry.
                        moveDataList.ForEach(f =>
                        {
                            CloudGlobal.Instance.CloudFileModels.Remove(f);
                            var resultName = f.Name;

                            // Clashes are checked against the snapshot taken when the window
                            // loaded.
                            if (allModels.ToList().Exists(e => e.Name == f.Name && e.ParentId == moveParentModel.Id))
                            {
                                var haveModels = allModels.ToList().Where(w => w.ParentId == moveParentModel.Id).ToList();
                                if (f.IsDir)
                                {
                                    resultName = DataLayer.GetName(f.Name, Path.GetExtension(f.Name), haveModels, FileReNameStyle.Chinese, true);
                                }
                                else
                                {
                                    // Files keep their extension. For example, "report.pdf" is
                                    // split into "report" and ".pdf", a free base name is chosen,
                                    // and ".pdf" is appended again.
                                    resultName = DataLayer.GetName(Path.GetFileNameWithoutExtension(f.Name), Path.GetExtension(f.Name), haveModels, FileReNameStyle.Chinese, false) + Path.GetExtension(f.Name);
                                }
                            }
                            var reNamePath = moveParentModel.ActualPath + "\\" + resultName;
                            // Nothing happens on disk, and the model is not updated, when the
                            // item's path equals the target's path.
                            if (f.ActualPath != moveParentModel.ActualPath)
                            {
                                if (!Directory.Exists(moveParentModel.ActualPath))
                                {
                                    FileUtil.CreateDirectory(moveParentModel.ActualPath);
                                }
                                CloudFileModel nalModel;
                                if (f.IsDir && Directory.Exists(f.ActualPath))
                                {
                                    var dic = new DirectoryInfo(f.ActualPath + "\\");
                                    // If a folder with the new name already exists locally, the
                                    // contents are merged into it; the source folder is then removed.
                                    if (!Directory.Exists(reNamePath))
                                    {
                                        dic.MoveTo(reNamePath);
                                    }
                                    else
                                    {
                                        UIControl.FileListContent.MoveUpdateDir(f.ActualPath, reNamePath);
                                    }

                                    // The source folder is deleted after either branch. When a
                                    // folder with the new name already exists locally, the
                                    // contents are merged into it and the emptied source is
                                    // removed.
                                    FileUtil.DelectDir(f.ActualPath, true);
                                }
                                else if (File.Exists(f.ActualPath) && f.HasSync != HasSync.DownLoad)
                                {
                                    // Files still downloading (HasSync.DownLoad) or absent locally
                                    // are not moved on disk, but their models are still updated
                                    // below.
                                    FileUtil.MoveFile(f.ActualPath, reNamePath);
                                }

                                f.ParentId = moveParentModel.Id;
                                f.ParentModel = moveParentModel;
                                f.Name = resultName;
                                f.LastModifiedDate = BasicUtil.ConvertDateTimeToLong(DateTime.Now);

                                // AllModels may hold a different object for the same Id; it is
                                // updated so other views see the new parent and name.
                                nalModel = CloudGlobal.Instance.AllModels.Find(a => a.Id == f.Id);
                                if (nalModel != null)
                                {
                                    nalModel.ParentId = moveParentModel.Id;
                                    nalModel.ParentModel = moveParentModel;
                                    nalModel.Name = f.Name;
                                    nalModel.LastModifiedDate = f.LastModifiedDate;
                                }
                            }
                        });
                        
                        // The window closes only after every item was handled without an
                        // exception.
                        this.Close();
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the loop is reported as a file in use. Items already
                        // processed keep their new state.
                        this.log.Error("WinFileMove_MulitMoveToEnd: " + ex.ToString());
                        MateMessageBox.Show(new MsgInfo()
                        {
                            FirstMsg = SR.GetString("文件正在使用，请关闭该文件并重试。"),
                            Owner = this.TryFindParent<DockPanel>(),
                            BtnType = MessageBoxButton.OK,
                            BIcon = MessageBoxImage.None,
                            OkContent = "我知道了"
                        });
                    }
                }
                else
                {
                    MateMessageBox.Show(result.Message, string.Empty, MessageBoxButton.OK);
                }
            } ,null);
        }

        /// <summary>
        /// 当前文件已打开
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool IsFileInUse(string fileName)
        {
            // Starts as true, so any failure to open the file, of whatever kind, counts as in use.
            bool inUse = true;

            // A file that does not exist is reported as not in use.
            if (!System.IO.File.Exists(fileName))
            {
                return false;
            }
            System.IO.FileStream fs = null;
            try
            {
                // Opening with FileShare.None fails while any other handle is open on the file;
                // success proves nobody else holds it. The stream is closed again in finally.
                fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read,
                System.IO.FileShare.None);
                inUse = false;
            }
            catch (Exception e)
            {
                LogUtil.Log.Error(e);
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            return inUse;//true表示正在使用,false没有使用
        }

        /// <summary>
        /// 切换文件树列表内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BgToggleBtn_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a tree row toggles its expansion; clicks on elements without a
            // CloudFileModel context are ignored.
            var element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                var model = element.DataContext as CloudFileModel;
                if (model != null)
                {
                    model.IsExpanded = !model.IsExpanded;
                }
            }
        }

        /// <summary>
        /// 取消按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only reports the cancel event to SendDotModel.
            GernerMethod.SendDotModel(DotOperaType.cloudPCOpenSelectDirCancle, new object[] { OperaFileType.cloud });
        }
    }

}
