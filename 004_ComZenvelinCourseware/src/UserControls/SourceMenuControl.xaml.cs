/*
 * Shows a popup of four cascading selectors (stage, subject, version, book) and, below it, a
 * chapter tree and the courseware of the chosen chapter. Each selector filters a preloaded list by
 * its parent's selected id and preselects the user's saved choice from DataLayer config, keyed by
 * field name plus user id. Picking a book loads chapters asynchronously into the tree, and picking
 * a tree leaf requests courseware data, shows it in the "largeFile" list and starts thumbnail
 * downloads. Opening the popup snapshots the four indices; closing it without confirming restores
 * them, while confirming saves the choices and updates the summary text. Both the tree and the
 * courseware list work on the shared CoursewareGlobal state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Courseware.Dictionaries;
using Com.Zenvelin.Courseware.Interaction.DataModel;
using Com.Zenvelin.Courseware.Tools;
using Com.Zenvelin.Courseware.UIContent;
using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.Courseware.WebInteraction;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using log4net;

namespace Com.Zenvelin.Courseware.UserControls
{
    /// <summary>
    /// SourceMenuControl.xaml 的交互逻辑
    /// </summary>
    public partial class SourceMenuControl : UserControl
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The four lists below are filled from outside, except ChaptersLists, which
        /// GetChaptersList sets; the selection handlers read Count without a null check, so each
        /// list must be assigned before its combo box raises SelectionChanged.
        /// </summary>
        public List<SubjectsMsg> SubjectsList;
        public List<VersionsMsg> VersionsList;
        public List<BooksMsg> BooksList;
        public List<ChaptersMsg> ChaptersLists;
        /// <summary>
        /// Set true by BtnEnter_Click and reset in PopupSelectTeachingMsg_Closed; it decides
        /// whether closing the popup keeps the new selection or restores the old one.
        /// </summary>
        private bool isEnterSelect = false;              //是否点击确认按钮
        /// <summary>
        /// Holds the combo indices under the keys "Stage", "Subject", "Version" and "Book",
        /// recorded when the popup opens and read and cleared when it closes.
        /// </summary>
        private Dictionary<string, int> dicRecordSelectIndex = new Dictionary<string, int>();
        /// <summary>
        /// A new id is made on each popup open and sent with both the open and the close dot
        /// events, so the two events can be paired.
        /// </summary>
        private string uuidCondition = string.Empty;
        public SourceMenuControl()
        {
            this.InitializeComponent();
            // BtnSelect_Click disables the select button until the popup closes, so unloading
            // re-enables it in case the Closed handler does not run first.
            this.Unloaded += SourceMenuControl_Unloaded;
        }
        private void SourceMenuControl_Unloaded(object sender, RoutedEventArgs e)
        {
            btnSelect.IsHitTestVisible = true;
        }

        /// <summary>
        /// 切换学段
        /// </summary>
        private void CbStages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbx = sender as ComboBox;
            // SelectedIndex is -1 while the items are being replaced; with an empty SubjectsList
            // the subject box keeps its previous items.
            if (cbx.SelectedIndex >= 0 && SubjectsList.Count > 0)
            {
                // SelectedValue must be a numeric id, because long.Parse throws on anything else;
                // the filtered copy is a List so that FindIndex can be used.
                var shadowSubject = new List<SubjectsMsg>(SubjectsList.Where(w => w.StageId == long.Parse(cbx.SelectedValue.ToString())));
                this.cbSubjects.ItemsSource = shadowSubject;
                this.cbSubjects.DisplayMemberPath = "SubjectName";
                this.cbSubjects.SelectedValuePath = "SubjectId";
                // Preference order: the saved config value, else the first of the user's Subjects,
                // else index 0. Example: saved id 12 over filtered ids [10,12,15] gives index 1;
                // saved id 99 gives -1, which falls back to 0. When a saved value parses, the
                // user's Subjects are not consulted even if that id is not found.
                int subjectIndex = 0;
                if (long.TryParse(DataLayer.Instance.GetConfig(nameof(CoursewareGlobal.CoursewareUserModel.Subject) + CoursewareGlobal.CoursewareUserModel.Id.ToString()), out long dBSubject))
                {
                    subjectIndex = shadowSubject.FindIndex(x => x.SubjectId == dBSubject);
                }
                else if (CoursewareGlobal.CoursewareUserModel.Subjects != null && CoursewareGlobal.CoursewareUserModel.Subjects.Count > 0)
                {
                    subjectIndex = shadowSubject.FindIndex(x => x.SubjectId == CoursewareGlobal.CoursewareUserModel.Subjects[0].SubjectId);
                }

                // Changing the index raises CbSubjects_SelectionChanged, which carries the cascade
                // on to versions and then books.
                this.cbSubjects.SelectedIndex = subjectIndex < 0 ? 0 : subjectIndex;
            }
        }
        /// <summary>
        /// 切换科目
        /// </summary>
        private void CbSubjects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbx = sender as ComboBox;
            if (cbx.SelectedIndex >= 0 && VersionsList.Count > 0)
            {
                // Versions are children of the selected subject, matched by ParentId == SubjectId.
                // Only the saved config is used as a preference here; there is no user-model
                // fallback.
                var shadowVersion = new List<VersionsMsg>(VersionsList.Where(w => w.ParentId == long.Parse(cbx.SelectedValue.ToString())));
                this.cbVersions.ItemsSource = shadowVersion;
                this.cbVersions.DisplayMemberPath = "Name";
                this.cbVersions.SelectedValuePath = "Id";
                int versionIndex = 0;
                if (long.TryParse(DataLayer.Instance.GetConfig(nameof(CoursewareGlobal.CoursewareUserModel.Version) + CoursewareGlobal.CoursewareUserModel.Id.ToString()), out long dBVersion))
                {
                    versionIndex = shadowVersion.FindIndex(x => x.Id == dBVersion);
                }
                this.cbVersions.SelectedIndex = versionIndex < 0 ? 0 : versionIndex;
            }
        }
        /// <summary>
        /// 切换版本
        /// </summary>
        private void CbVersions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbx = sender as ComboBox;
            if (cbx.SelectedIndex >= 0 && BooksList.Count > 0)
            {
                // Books are children of the selected version, matched by ParentId == version Id.
                var shadowSubject = new List<BooksMsg>(this.BooksList.Where(w => w.ParentId == long.Parse(cbx.SelectedValue.ToString())));
                this.cbBooks.ItemsSource = shadowSubject;
                this.cbBooks.DisplayMemberPath = "Name";
                this.cbBooks.SelectedValuePath = "Id";
                int bookIndex = 0;
                if (long.TryParse(DataLayer.Instance.GetConfig(nameof(CoursewareGlobal.CoursewareUserModel.Book) + CoursewareGlobal.CoursewareUserModel.Id.ToString()), out long dBBook))
                {
                    bookIndex = shadowSubject.FindIndex(x => x.Id == dBBook);
                }
                // A change here raises CbBooks_SelectionChanged, which loads the chapters of the
                // selected book.
                this.cbBooks.SelectedIndex = bookIndex < 0 ? 0 : bookIndex;
            }
        }

        /// <summary>
        /// 确认按钮
        /// </summary>
        private void BtnEnter_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is selected at the end of the cascade, so there is nothing to confirm.
            if (this.cbBooks.SelectedIndex < 0)
            {
                log.Info("未选择年级册别，确认无效。");
                return;
            }
            // Set before the popup is closed so that PopupSelectTeachingMsg_Closed keeps the new
            // selection instead of restoring the snapshot.
            isEnterSelect = true;
            popupSelectTeachingMsg.IsOpen = false;
            // Compares the two summary texts joined together with the four combo texts joined
            // together. Example: summaries "AB" and "CD" against combos "A", "B", "C", "D" give
            // equal strings, so the method returns early.
            bool isChange = !(txtStageSubject.Text + txtVersionBook.Text).Equals(cbStages.Text + cbSubjects.Text + cbVersions.Text + cbBooks.Text);  //没改变则不触发下面操作，也无需优先选中第一个课件快捷类型
            if (!isChange)
            {
                return;
            }
            //优先选中课件类型第一个
            DockPanel currDockType = ControlsTool.FindVisualParent<Grid>(this, false).FindName("dockType") as DockPanel;
            // Searches the parent Grid for "dockType"; its first child, if it is a RadioButton,
            // gets checked and its content becomes CurType, which ShowFile later receives.
            if (currDockType != null && currDockType.Children.Count > 0)
            {
                RadioButton rbContent = currDockType.Children[0] as RadioButton;
                if (rbContent != null)
                {
                    rbContent.IsChecked = true;
                    CoursewareGlobal.Instance.CurType = rbContent.Content.ToString();
                }
            }


            // On a network error it shows the error grid, hides the main grid and closes the
            // waiting box, and returns before any text or config is updated.
            if (CoursewareGlobal.Instance.IsNetError)
            {
                var currMain = ControlsTool.FindVisualParent<Grid>(this, false);
                var gridMain = currMain.FindName("gridMain");
                (currMain.FindName("gridMainNetError") as FrameworkElement).Visibility = Visibility.Visible;
                (gridMain as FrameworkElement).Visibility = Visibility.Hidden;
                WaitingBox.CloseMsg(true);
                return;
            }
            GernerMethod.SendDotModel(DotOperaType.SectionVersionOK, cbStages.Text, cbSubjects.Text, cbVersions.Text, cbBooks.Text);
            // Clears the courseware of the previous chapter so the old book's files are not shown.
            CoursewareGlobal.Instance.CoursewareModels.Clear();
            CoursewareGlobal.Instance.IsEmpty = false;
            // The summary text is updated here so the next confirm compares against the new
            // choice.
            txtStageSubject.Text = cbStages.Text + cbSubjects.Text;
            txtVersionBook.Text = cbVersions.Text + cbBooks.Text;
            // isChange is always true at this point, so GetChaptersList selects the first leaf and
            // rebinds the tree. Because that method is async void it returns at its first await,
            // so the lines below run before the new chapters arrive.
            GetChaptersList((long)cbBooks.SelectedValue, isChange);
          
            //左侧课程清空滚动会最上方
            var gridScroll = ControlsTool.FindVisualChild<ScrollViewer>(treevMenu, false);
            // Scrolls the chapter tree back to the top for the new book.
            if (gridScroll != null)
            {
                gridScroll.ScrollToHome();
            }
            // Binds whatever ChaptersLists holds at this moment, such as the list loaded when the
            // book was picked in the popup; GetChaptersList rebinds it once its request completes.
            treevMenu.ItemsSource = ChaptersLists;
            string keyPart = CoursewareGlobal.CoursewareUserModel.Id.ToString();
            // The Subject, Version and Book keys saved here are the ones the selection handlers
            // read back as preselection.
            DataLayer.Instance.SetConfig(nameof(CoursewareGlobal.CoursewareUserModel.Stage) + keyPart, cbStages.SelectedValue.ToString());
            DataLayer.Instance.SetConfig(nameof(CoursewareGlobal.CoursewareUserModel.Subject) + keyPart, cbSubjects.SelectedValue.ToString());
            DataLayer.Instance.SetConfig(nameof(CoursewareGlobal.CoursewareUserModel.Version) + keyPart, cbVersions.SelectedValue.ToString());
            DataLayer.Instance.SetConfig(nameof(CoursewareGlobal.CoursewareUserModel.Book) + keyPart, cbBooks.SelectedValue.ToString());
            log.Debug("BtnEnter_Click End");
        }

        /// <summary>
        /// 切换年级册别
        /// </summary>
        private void CbBooks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbx = sender as ComboBox;
            // -1 occurs while the book items are being replaced by CbVersions_SelectionChanged.
            if (cbx.SelectedIndex < 0)
            {
                return;
            }
            GernerMethod.SendDotModel(DotOperaType.SectionVersionChange, cbStages.Text, cbSubjects.Text, cbVersions.Text, cbBooks.Text);
            if (long.TryParse(cbx.SelectedValue.ToString(), out long bookId))
            {
                // Called without isUserCheck, so the tree is rebound only if it has no ItemsSource
                // yet, as on the first load.
                GetChaptersList(bookId);
            }
        }
        /// <summary>
        /// 根据年级册别获取章节信息
        /// </summary>
        private async void GetChaptersList(long bookId, bool isUserCheck = false)
        {
            // Being async void, exceptions thrown after the await cannot reach the caller, and
            // callers continue as soon as the request starts.
            log.Debug("GetChaptersList Begin");
            var rb = await CoursewareWebInterfaces.Main.GetChapters(bookId);
            if (rb.Success)
            {
                // ChaptersLists is replaced on every successful result, including ones requested
                // while the user is only browsing books in the popup.
                this.ChaptersLists = rb.Content;
                // The first load or a confirm selects the first leaf and binds the tree. Browsing
                // in the popup while a tree is already bound leaves the tree unchanged and only
                // marks the view empty when no courseware is loaded.
                if (treevMenu.ItemsSource == null || isUserCheck)             //只有报错用户手动选择版本，才会执行到else，自主切换则readyStart的时候已经判断
                {
                    CoursewareGlobal.Instance.IsEmpty = false;
                    this.txtStageSubject.Text = cbStages.Text + cbSubjects.Text;
                    this.txtVersionBook.Text = cbVersions.Text + cbBooks.Text;
                    //左侧课程算法，获取左侧子集列表中第一个叶节点且子集没有选中的右侧显示，解决已过观察样式再次点击观察造成的无绑定id问题
                    ChaptersMsg oneOfLeft = GetChapterListsFirst(ChaptersLists);
                    if (oneOfLeft != null)
                        oneOfLeft.IsSelected = true;
                    treevMenu.ItemsSource = ChaptersLists;
                }
                else if (CoursewareGlobal.Instance.CoursewareModels.Count <= 0)         //当数据为空时更换版本显示缩略图错误问题(获取其他版本要把以前技术清空)
                    CoursewareGlobal.Instance.IsEmpty = true;
                // Closes the waiting box only on success; a failed request without a network error
                // only logs.
                WaitingBox.CloseMsg(true);
            }
            else
            {
                // A network error on a confirmed selection switches to the error grid, the same
                // way BtnEnter_Click does.
                if (CoursewareGlobal.Instance.IsNetError && isUserCheck)
                {
                    var currMain = ControlsTool.FindVisualParent<Grid>(this, false);
                    var gridMain = currMain.FindName("gridMain");
                    (currMain.FindName("gridMainNetError") as FrameworkElement).Visibility = Visibility.Visible;
                    (gridMain as FrameworkElement).Visibility = Visibility.Hidden;
                    WaitingBox.CloseMsg(true);
                    return;
                }
                else
                    log.Debug("GetChapters: " + rb.Message);
            }
            log.Debug("GetChaptersList End");
        }


        /// <summary>
        /// 课程默认算法，获取左侧子集列表中第一个叶节点且子集没有选中的右侧显示
        /// </summary>
        private ChaptersMsg GetChapterListsFirst(List<ChaptersMsg> msgs)
        {
            // Descends through the first element of each level until it reaches one with no
            // Childs. Example: [A{B{C}}] returns C; an empty list returns null. Childs must be
            // non-null on every visited node.
            if (msgs.Count <= 0 || msgs.FirstOrDefault().Childs.Count <= 0)
                return msgs.FirstOrDefault();
            return GetChapterListsFirst(msgs.FirstOrDefault().Childs);
        }
        /// <summary>
        /// Each leaf click replaces it, and the cancelled token stops the previous request's
        /// continuation if that continuation has not started yet.
        /// </summary>
        private CancellationTokenSource tokenSource = null;         //防止快速点击的取消算法
        public void TreevMenu_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            log.Debug("TreevMenu_SelectedItemChanged Begin");
            // Only items that are not expanded are handled; an expanded parent node is skipped.
            if (treevMenu.SelectedItem is ChaptersMsg selectItem && !selectItem.IsExpanded)  //只有子集触发，父集不触发
            {
                var currMain = ControlsTool.FindVisualParent<Grid>(this, false);
                var largeFile = currMain.FindName("largeFile");
                // Empties the shared list, then posts SetFiles with it so the file view is cleared
                // before the new data arrives.
                CoursewareGlobal.Instance.CoursewareModels.Clear();
                CoursewareGlobal.Instance.IsEmpty = false; //重置状态

                Application.Current.Dispatcher.BeginInvoke(new Action(() => (largeFile as LargeFileList).SetFiles(CoursewareGlobal.Instance.CoursewareModels)));

                //错误页面
                var gridData = currMain.FindName("gridDataNetError");
                var gridMain = currMain.FindName("gridMainNetError");
                // The error and loading panels are switched only while "gridview" is not visible;
                // on a network error it shows the data error grid and returns before any request
                // is sent.
                if ((currMain.FindName("gridview") as FrameworkElement).Visibility != Visibility.Visible)
                {
                    if (CoursewareGlobal.Instance.IsNetError)
                    {
                        (largeFile as FrameworkElement).Visibility = Visibility.Hidden;
                        (gridData as FrameworkElement).Visibility = Visibility.Visible;
                        return;
                    }
                    else
                    {
                        WaitingBox.Show(largeFile as LargeFileList, "加载中...");
                        (largeFile as FrameworkElement).Visibility = Visibility.Visible;
                        (gridMain as FrameworkElement).Visibility = Visibility.Hidden;
                        (gridData as FrameworkElement).Visibility = Visibility.Hidden;
                    }
                }
                if (tokenSource != null)                            //防止快速点击的取消算法
                {
                    // The token only cancels the ContinueWith continuation; the earlier web
                    // request itself keeps running.
                    tokenSource.Cancel();
                    tokenSource.Dispose();
                }
                tokenSource = new CancellationTokenSource();
                // The continuation may run off the UI thread, which is why GetCoursewareDataEnd
                // posts its work back to the dispatcher.
                CoursewareWebInterfaces.Main.GetCoursewareData(selectItem.Id).ContinueWith(GetCoursewareDataEnd, tokenSource.Token);
                log.Debug("TreevMenu_SelectedItemChanged End");
            }
        }
        private void GetCoursewareDataEnd(System.Threading.Tasks.Task<ResultBase<CoursewareCollection>> obj)
        {
            // Installs a dispatcher context on the current thread and posts through it, so all UI
            // access below runs on the dispatcher thread.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            System.Threading.SynchronizationContext.Current.Post((pl) =>
            {
                log.Debug("GetCoursewareDataEnd Begin");
                // Reading Result here rethrows if the request task faulted. Failure results close
                // the waiting box and write the end log line.
                if (obj.Result.Success)
                {
                    // Replaces the shared list that SetFiles and ShowFile read.
                    CoursewareGlobal.Instance.CoursewareModels = obj.Result.Content;
                    if (obj.Result.Content.Count <= 0)
                    {
                        // With no courseware the view is marked empty and the waiting box is
                        // closed, and no thumbnails are fetched.
                        CoursewareGlobal.Instance.IsEmpty = true;
                        WaitingBox.CloseMsg(true);           //左侧课程请求快速点击时，令上一个停止预加载,这里还需考虑报错错误界面，关闭预加载
                        return;
                    }
                    else
                    {
                        CoursewareGlobal.Instance.IsEmpty = false;
                        // Uses the CurType chosen by BtnEnter_Click to filter what is shown.
                        CoursewareGlobal.Instance.ShowFile(CoursewareGlobal.Instance.CurType);
                        var currMain = ControlsTool.FindVisualParent<Grid>(this, false);
                        var largeFile = currMain.FindName("largeFile");
                        (largeFile as LargeFileList).SetFiles(CoursewareGlobal.Instance.CoursewareModels);
                        (largeFile as LargeFileList).ScollToHome();
                        // The waiting box closes before the thumbnail downloads are handed to
                        // BasicUtil.SetThreads.
                        WaitingBox.CloseMsg(true);
                        //异步执行下载封面
                        BasicUtil.SetThreads(DownLoadThumbnailImg, CoursewareGlobal.Instance.CoursewareModels);
                    }
                }
                else
                {
                    // A failed result still closes the waiting box, leaving the list empty because
                    // it was cleared on selection.
                    WaitingBox.CloseMsg(true);
                }
                log.Debug("GetCoursewareDataEnd End");
            }, null);
        }
        /// <summary>
        /// 异步下载课件缩略图
        /// </summary>
        private void DownLoadThumbnailImg(CoursewareCollection oldFiles)
        {
            try
            {
                log.Debug("Courseware DownLoadThumbnailImg Begin");
                // No thumbnails are fetched during a network error or for a null collection.
                if (oldFiles == null || CoursewareGlobal.Instance.IsNetError) return;//oldFiles为null和网络异常跳出循环
                // The folder must exist before the downloads write into it.
                FileUtil.CreateDirectory(Constants.ThumbsFolder);
                //更新缩略图
                for (var i = 0; i < oldFiles.Count; i++)
                {
                    // UpdateThumbnailImg catches its own exceptions, so one bad file does not stop
                    // the loop; the outer catch covers the loop setup.
                    this.UpdateThumbnailImg(oldFiles[i]);
                }
                log.Debug("Courseware DownLoadThumbnailImg End");
            }
            catch (Exception ex)
            {
                log.Error("CoursewareDownLoadThumbnailImg", ex);
            }
        }
        /// <summary>
        /// 下载缩略图
        /// </summary>
        private void UpdateThumbnailImg(CoursewareModel file)
        {
            try
            {
                var snapcapPath = GetThumbnailPath(file);
                // A thumbnail already on disk is reused without a download; the path is assigned
                // only when it differs, to avoid a needless property change.
                if (File.Exists(snapcapPath))
                {
                    if (file.SnapThumbsFilePath == null || file.SnapThumbsFilePath != snapcapPath)
                    {
                        file.SnapThumbsFilePath = snapcapPath;
                    }
                    return;
                }
                // Files without a thumbnail address are skipped.
                if (string.IsNullOrEmpty(file.ThumbnailAddress)) return;
                // The file is passed as continuation state so ShowThumbnail knows which model to
                // update.
                var taskData = CoursewareWebInterfaces.Main.GetDownloadWbThumbnail(file.ThumbnailAddress, snapcapPath);
                if (taskData != null)
                    taskData.ContinueWith(ShowThumbnail, file);
            }
            catch (Exception e)
            {
                log.Error("UpdateThumbnailImg", e);
            }
        }
        /// <summary>
        /// 下载成功后通知列表，更新缩略图
        /// </summary>
        private void ShowThumbnail(System.Threading.Tasks.Task<ResultBase<string>> obj, object file)
        {
            CoursewareModel oldFile = file as CoursewareModel;
            try
            {
                // A failed download is logged and SnapThumbsFilePath is left unset, so the next
                // call to UpdateThumbnailImg tries again.
                if (obj.Result == null || obj.Result.Success == false)
                {
                    log.Debug("CoursewareDownLoadThumbnailImg下载缩略图: " + obj.Result.Message);
                    return;
                }
                // This is the same path UpdateThumbnailImg passed as the download target.
                oldFile.SnapThumbsFilePath = GetThumbnailPath(oldFile);
            }
            catch (Exception e)
            {
                // Also catches the exception rethrown by reading Result from a faulted download
                // task.
                log.Debug("CoursewareDownLoadThumbnailImg下载缩略图: " + e.ToString());
            }
        }
        /// <summary>
        /// 缩略图本地路径（文件名中的非法字符替换为下划线）
        /// </summary>
        private static string GetThumbnailPath(CoursewareModel file)
        {
            // Example: Id 7 and Name "a/b" give "7_a/b.png", and replacing the invalid '/' gives
            // "7_a_b.png" inside ThumbsFolder.
            var fileName = string.Format("{0}_{1}.png", file.Id, file.Name);
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, '_');
            }
            return Path.Combine(Constants.ThumbsFolder, fileName);
        }
        private void PopupSelectTeachingMsg_Closed(object sender, EventArgs e)
        {
            // Sends a second ShowSectionVersion event with the same id as the open event, marking
            // the close.
            if (!string.IsNullOrEmpty(uuidCondition))
            {
                GernerMethod.SendDotModel(DotOperaType.ShowSectionVersion, uuidCondition);
            }
            // When closed without confirming, the indices are restored in stage-to-book order.
            // Each restore re-runs the cascade below it, so every child list is rebuilt before its
            // own index is set.
            if (!isEnterSelect)
            {
                cbStages.SelectedIndex = dicRecordSelectIndex["Stage"];
                cbSubjects.SelectedIndex = dicRecordSelectIndex["Subject"];
                cbVersions.SelectedIndex = dicRecordSelectIndex["Version"];
                cbBooks.SelectedIndex = dicRecordSelectIndex["Book"];
            }
            // Resets the state for the next opening of the popup.
            isEnterSelect = false;
            dicRecordSelectIndex.Clear();
            btnSelect.IsHitTestVisible = true;

        }

        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled while the popup is open; it is re-enabled in the Closed and
            // Unloaded handlers.
            btnSelect.IsHitTestVisible = false;
            popupSelectTeachingMsg.IsOpen = true;
        }
        //scview滚动边界反馈
        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops the window from bouncing when a touch scroll reaches
            // the edge of the content.
            e.Handled = true;
        }

        private void PopupSelectTeachingMsg_Opened(object sender, EventArgs e)
        {
            // The "N" format gives 32 hex digits without hyphens.
            uuidCondition = Guid.NewGuid().ToString("N");
            GernerMethod.SendDotModel(DotOperaType.ShowSectionVersion, uuidCondition);
            //记录打开选择之前的选项
            dicRecordSelectIndex.Clear();
            // Snapshot of the current indices, used by the Closed handler if the user cancels.
            dicRecordSelectIndex.Add("Stage", cbStages.SelectedIndex);
            dicRecordSelectIndex.Add("Subject", cbSubjects.SelectedIndex);
            dicRecordSelectIndex.Add("Version", cbVersions.SelectedIndex);
            dicRecordSelectIndex.Add("Book", cbBooks.SelectedIndex);
        }
    }
}
