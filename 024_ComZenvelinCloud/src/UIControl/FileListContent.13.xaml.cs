/*
 * Handles drops onto the file list, treating two kinds of drag data differently. A dragged
 * CloudFileModel from inside the app is moved: the server move runs first, then the local file or
 * folder is moved, then both the dragged model and its copy in CloudGlobal.Instance.AllModels take
 * the new parent, name and modified date. Any other drop is read as a list of file-system paths
 * and passed to UploadInit. The target folder comes from moveParentModel when it is set, otherwise
 * from parentModel with the upload marked as root.
 */
using Com.Zenvelin.Cloud.WebInteraction;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.Windows;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.Controls;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Web.Model;

namespace Com.Zenvelin.Cloud.UIControl {
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : UserControl {

        #region 拖拽相关

        /// <summary>
        /// 文件拖入监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void FileListContentDrop_File_DropIn(object sender, DragEventArgs e) {
            if (e.Data.GetDataPresent("CloudFileModel")) {
                var f = e.Data.GetData("CloudFileModel") as CloudFileModel;
                //判断移动之后是否文件或文件夹正在被使用，若是，则提示用户关闭相关文件再进行移动操作
                if ((f.IsDir ? WinFileMove.IsUseFileInDir(f.ActualPath, false) : WinFileMove.IsFileInUse(f.ActualPath))) {
                    MateMessageBox.Show(new MsgInfo() {
                        FirstMsg = SR.GetString("文件正在使用，请关闭该文件并重试。"),
                        Owner = TreeHelper.TryFindParent<DockPanel>(this),
                        BtnType = MessageBoxButton.OK,
                        BIcon = MessageBoxImage.None,
                        OkContent = "我知道了"
                    });
                } else {
                    //移除掉CloudFileModels里的对象
                    if (string.IsNullOrEmpty(this.txtSearch.Text)) {
                        // The model is only taken out of the shared list when no search text is
                        // entered.
                        CloudGlobal.Instance.CloudFileModels.Remove(f);
                    }
                    // Dropping an item onto its own path does nothing here except refresh the UI
                    // below.
                    if (this.moveParentModel != null && f.ActualPath != this.moveParentModel.ActualPath) { //查看移动的文件或者文件夹是否重复或者自身拖动
                        //先调用网络，移动文件或者文件夹
                        var ResultT = await CloudDiskWebInterfaces.Main.UserFileMoveTo(f.Id, this.moveParentModel.Id);
                        if (ResultT.Success) {
                            var resultFile = ResultT.Content as CloudFileModel;
                            GernerMethod.SendDotModel(DotOperaType.文件拖动操作次数, OperaFileType.移动);
                            //再移动本地文件
                            try {
                                // When the server result has no name, the original name is kept so
                                // the target path below is never just the folder plus a trailing
                                // separator.
                                if (string.IsNullOrEmpty(resultFile.Name)) {
                                    resultFile.Name = f.Name;
                                }
                                // The target path is the parent path plus a backslash plus the
                                // name, so a parent of C:\Root\Docs and a name of a.txt gives
                                // C:\Root\Docs\a.txt.
                                string newPath = moveParentModel.ActualPath + "\\" + resultFile.Name;
                                //创建目标文件夹（如果不存在）
                                if (!Directory.Exists(moveParentModel.ActualPath)) {
                                    FileUtil.CreateDirectory(moveParentModel.ActualPath);
                                }

                                // When a folder already exists at the target, the source's
                                // contents are merged into it before the source is removed.
                                if (f.IsDir && Directory.Exists(f.ActualPath)) { //移动文件夹
                                    DirectoryInfo di = new DirectoryInfo(f.ActualPath);

                                    if (!Directory.Exists(newPath)) {
                                        di.MoveTo(newPath);
                                    } else {
                                        // MoveTo is used only when the target does not exist;
                                        // otherwise MoveUpdateDir is used for the existing target.
                                        MoveUpdateDir(f.ActualPath, newPath);
                                    }

                                    FileUtil.DelectDir(f.ActualPath, true);
                                } else if (File.Exists(f.ActualPath) && f.HasSync != HasSync.DownLoad) { //移动文件
                                    FileUtil.MoveFile(f.ActualPath, newPath);
                                }
                                //更新父节点、名称和修改时间
                                f.ParentId = moveParentModel.Id;
                                f.ParentModel = moveParentModel;
                                f.Name = resultFile.Name;
                                f.LastModifiedDate = resultFile.LastModifiedDate;

                                //修改全文件总的那一份
                                var allModel = CloudGlobal.Instance.AllModels.Find(a => a.Id == f.Id);
                                if (allModel != null) {
                                    allModel.ParentId = moveParentModel.Id;
                                    // The new parent is looked up again in AllModels, so the
                                    // global copy links to the global parent object rather than to
                                    // the list's moveParentModel.
                                    allModel.ParentModel = CloudGlobal.Instance.AllModels.Find(a => a.Id == moveParentModel.Id);
                                    allModel.Name = resultFile.Name;
                                    allModel.LastModifiedDate = resultFile.LastModifiedDate;
                                }
                            } catch (Exception ex) {
                                // Any failure in the local move is logged, and the user sees the
                                // same file-in-use message as above.
                                log.Error("FileListCOntentDrop_File_DropIn: " + ex.ToString());
                                MateMessageBox.Show(new MsgInfo() {
                                    FirstMsg = SR.GetString("文件正在使用，请关闭该文件并重试。"),
                                    Owner = TreeHelper.TryFindParent<DockPanel>(this),
                                    BtnType = MessageBoxButton.OK,
                                    BIcon = MessageBoxImage.None,
                                    OkContent = "我知道了"
                                });
                            }
                        } else {
                            // Every failure code takes the default branch, which shows the
                            // server's message.
                            switch (ResultT.Code) {
                                default:
                                    MateMessageBox.Show(ResultT.Message, "", MessageBoxButton.OK);
                                    break;
                            }
                        }
                    }
                    // The refresh runs after every internal drop that passed the in-use check,
                    // even when no move was made.
                    this.ReflesUI();
                }
            } else {
                if (moveParentModel != null) {
                    //若为外部导入文件，执行正常文件上传操作
                    var file = e.Data.GetData(DataFormats.FileDrop);
                    // The waiting box closes as soon as UploadInit returns, because the call is
                    // not awaited.
                    WaitingBox.Show(this, "上传中...");
                    UploadInit((string[])file, false, false, moveParentModel, true);
                    WaitingBox.CloseMsg();
                    // Clears the hover state of the drop target once the upload has been started.
                    moveParentModel.IsHover = false;
                } else {
                    //若为外部导入文件，执行正常文件上传操作
                    var file = e.Data.GetData(DataFormats.FileDrop);
                    WaitingBox.Show(this, "上传中...");
                    // With no folder under the cursor, the files go to the list's current
                    // parentModel.
                    UploadInit((string[])file, false, isRoot: true, parentmodel: parentModel,autoSync:true);
                    WaitingBox.CloseMsg();
                    // senderModel may be null here, so its hover state is reset only when it is
                    // set.
                    if (senderModel != null) {
                        senderModel.IsHover = false;
                    }
                }
            }
        }
        #endregion
    }
}
