/*
 * Shows a filterable list of shared courseware files, previews a chosen file inside the control,
 * and downloads a file either to open it locally or to save it to the user's cloud space. Loading
 * or becoming visible runs Init, which registers for download-completion events and requests base
 * data (stages, subjects, books, versions and categories). The web callbacks post their work back
 * to the UI dispatcher before they touch any control. Previewing a file cancels the previous
 * CancellationTokenSource and records the file in curSource; each later asynchronous result is
 * dropped if curSource has changed since. Opening a file starts its part downloads, and
 * DownloadCoursewareFileSuccessEvent counts their completions down in downloadCount, launching the
 * file when the count reaches zero. Unloading, hiding or closing the host window runs Dispose,
 * which cancels work, frees the PDF and the browser, and clears isInit so the next load starts
 * over.
 */
using CefSharp.Wpf;
using Com.Zenvelin.CefHandler;
using Com.Zenvelin.Component;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel.NetMsgModel;
using Com.Zenvelin.Courseware.Dictionaries;
using Com.Zenvelin.Courseware.Events;
using Com.Zenvelin.Courseware.Interaction.DataModel;
using Com.Zenvelin.Courseware.Tools;
using Com.Zenvelin.Courseware.UserControls;
using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.Courseware.WebInteraction;
using Com.Zenvelin.Courseware.Windows;
using Com.Zenvelin.DocumentViewer.Models;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using EventCore;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Com.Zenvelin.Courseware.UIContent
{
    /// <summary>
    /// 公共课件列表
    /// </summary>
    public partial class FileListContent : UserControl, IUIContent, IDisposable
    {
        /// <summary>
        /// 日志对象
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 取消下载PDF
        /// </summary>
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// 文档
        /// </summary>
        private PdfDocument pdfDoc;
        /// <summary>
        /// 是否初始化
        /// </summary>
        private bool isInit;
        /// <summary>
        /// isInit is set by Init only after the network check passes, and it is cleared by UnInit;
        /// while it is set, UiControl_Loaded does not initialize again.
        /// </summary>
        public bool IsInit => isInit;
        /// <summary>
        /// 字段列表
        /// </summary>
        private List<StagesMsg> stagesMsg;
        /// <summary>
        /// 当前预览的课件
        /// </summary>
        private CoursewareModel curSource;
        /// <summary>
        /// 文件路径
        /// </summary>
        private string fileSourceAdress = string.Empty;
        /// <summary>
        /// 外链资源列表
        /// </summary>
        private List<CoursewareModel> externalResources = new List<CoursewareModel>();
        /// <summary>
        /// 课件预览的当前课件
        /// </summary>
        private int curIndex;
        /// <summary>
        /// 课件预览的列表
        /// </summary>
        private List<CoursewareModel> equalSourceTypes;
        /// <summary>
        /// 学段学科基础数据
        /// </summary>
        private BaseDataMsg coursewareBaseData;
        /// <summary>
        /// 下载课件当前窗口
        /// </summary>
        private WinCoursewareMsgBox wcMsgWin;
        /// <summary>
        /// 下载课件计数
        /// </summary>
        private int downloadCount;

        /// <summary>
        ///  默认自动下载关键字集合的文件
        /// </summary>
        private AutoResetEvent autoDownload = new AutoResetEvent(false);

        /// <summary>
        /// 课件网页预览
        /// </summary>
        private ChromiumWebBrowser cefWebBrowser;

        /// <summary>
        /// 构造方法
        /// </summary>
        public FileListContent()
        {
            // Loaded, Unloaded and IsVisibleChanged together drive initialization and teardown
            // through UiControl_Loaded and Dispose.
            InitializeComponent();
            Loaded += UiControl_Loaded;
            Unloaded += UiControl_Unloaded;
            IsVisibleChanged += FileListContent_IsVisibleChanged;
            // The save button takes a different application style depending on the global IsScreen
            // flag; a missing resource key yields null from TryFindResource, which leaves the
            // button without an explicit style.
            if (CoursewareGlobal.Instance.IsScreen)
            {
                btnSave.Style = ((Application.Current.TryFindResource("RG.Styles.Button.Default"))) as Style;
            }
            else
            {
                btnSave.Style = ((Application.Current.TryFindResource("RG.Styles.Button.MainButton"))) as Style;
            }
        }

        /// <summary>
        /// 初始化类型控件
        /// </summary>
        private void InitTypeControl()
        {
            // One RadioButton is built for each category in
            // CoursewareGlobal.Instance.CategoriesMsg, in list order, and every button shares
            // RadioButton_Checked.
            for (int i = 0; i < CoursewareGlobal.Instance.CategoriesMsg.Count; i++)
            {
                CategoriesMsg category = CoursewareGlobal.Instance.CategoriesMsg[i];
                RadioButton radio = new RadioButton
                {
                    Name = $"rbtn{i}",
                    Content = category.CategoryName
                };
                radio.Checked += RadioButton_Checked;
                radio.Style = ((Application.Current.TryFindResource("RG.Styles.RadioButton.RadioButtonColorStyle"))) as Style;
                // Names longer than two characters widen the button from a base of 48 by 12 for
                // each extra character; a four-character name gives 48 + 2 * 12 = 72.
                if (category.CategoryName.Length > 2)
                {
                    radio.Width = 48 + (category.CategoryName.Length - 2) * 12;
                }
                // The last button drops its style margin.
                if (i == CoursewareGlobal.Instance.CategoriesMsg.Count - 1)
                {
                    radio.Margin = new Thickness(0);
                }

                dockType.Children.Add(radio);
                // Checking the first button right after it is added raises RadioButton_Checked,
                // which stores its text as the current type and filters the list when models
                // already exist.
                if (i == 0)
                {
                    var rbtn = dockType.Children[0] as RadioButton;
                    rbtn.IsChecked = true;
                }
            }
        }
        /// <summary>
        /// 课件管理TabControl显示变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileListContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility changes that come before the first Loaded are ignored. After that, hiding
            // the control tears the preview down through Dispose, and showing it again re-runs
            // initialization and scrolls the list back to the top.
            if (!IsLoaded)
            {
                return;
            }
            if ((bool)e.NewValue)
            {
                UiControl_Loaded(sender, null);
                largeFile.ScollToHome();
            }
            else
            {
                UiControl_Unloaded(sender, null);
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Dispose can be reached from Unloaded, from hiding the control and from the host
            // window closing, so it can run more than once for one control; the token, PDF and
            // browser steps check for null first.
            log.Debug("Courseware Dispose:");
            // Cancelling stops a PDF render loop in ShowFileDetail that was started with this same
            // source.
            if (tokenSource != null)
            {
                tokenSource.Cancel();
            }

            // PDF disposal and the browser's StopLoad share one try block, so an exception is
            // logged and the rest of the teardown still runs; an exception from the PDF step skips
            // the StopLoad call.
            try
            {
                if (pdfDoc != null)
                {
                    pdfDoc.Dispose();
                }
                (cefWebBrowser)?.GetBrowser().StopLoad();
            }
            catch (Exception ex)
            {
                log.Error("PdfDoc.Dispose:" + ex.ToString());
            }
            gridview.Visibility = Visibility.Collapsed;
            // The player handlers removed here are attached again on each Init call.
            player.OnNextClicked -= Player_OnNextClicked;
            player.OnPreviewousClicked -= Player_OnPreviewousClicked;
            // This pairs with the registration in Init, so download events no longer reach the
            // control after teardown.
            EventBus.GetInstance().UnRegister<DownloadCoursewareFileSuccessEventData>(DownloadCoursewareFileSuccessEvent);
            // When CoursewareGlobal.CoursewareUserModel reports empty, the menu tree is scrolled
            // back and unbound, the player volume is reset and the shared courseware list is
            // cleared.
            if (CoursewareGlobal.CoursewareUserModel.IsEmpty())
            {
                ScrollViewer curScorllViewer = ControlsTool.FindVisualChild<ScrollViewer>(menuMsg.treevMenu, false);
                if (curScorllViewer != null)
                {
                    curScorllViewer.ScrollToHome();
                }
                menuMsg.treevMenu.ItemsSource = null;
                player.CurVolumn = 1;
                CoursewareGlobal.Instance.CoursewareModels = null;
            }
            // UnInit clears isInit, so the next Loaded or visibility change runs Init again.
            UnInit();

            // The browser is disposed, removed from gridPPT and the field is nulled, so the next
            // courseware preview in ShowDetail creates a new instance.
            cefWebBrowser?.Dispose();
            gridPPT.Children.Remove(cefWebBrowser);
            cefWebBrowser = null;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // The player navigation handlers and the window Closed handler are attached before the
            // early returns, so they are added even on the network-error path and the
            // already-initialized path.
            player.OnNextClicked += Player_OnNextClicked;
            player.OnPreviewousClicked += Player_OnPreviewousClicked;
            Window.GetWindow(this).Closed += WindowClosed;

            // With the global network-error flag set, only the error panel shows and isInit stays
            // false, so a later Loaded or visibility change tries again.
            if (CoursewareGlobal.Instance.IsNetError)
            {
                gridMainNetError.Visibility = Visibility.Visible;
                gridMain.Visibility = Visibility.Collapsed;
                return;
            }

            if (isInit)
            {
                return;
            }
            // The download-event registration is made once per initialized session and removed by
            // Dispose.
            EventBus.GetInstance().Register<DownloadCoursewareFileSuccessEventData>(DownloadCoursewareFileSuccessEvent);
            isInit = true;
            // Re-checking the first category button resets the type filter when buttons already
            // exist from an earlier session.
            if (dockType.Children.Count > 0)
            {
                var rbtn = dockType.Children[0] as RadioButton;
                if (rbtn != null)
                {
                    rbtn.IsChecked = true;
                }
            }
            gridMainNetError.Visibility = Visibility.Collapsed;
            gridDataNetError.Visibility = Visibility.Collapsed;
            gridMain.Visibility = Visibility.Visible;
            menuMsg.Visibility = Visibility.Visible;
            dpRadioBtns.Visibility = Visibility.Visible;
            largeFile.Visibility = Visibility.Visible;
            CoursewareGlobal.Instance.IsEmpty = false;
            //如果第一次进来列表为空，则显示加载动画
            if (CoursewareGlobal.Instance.CoursewareModels.Count() <= 0)
            {
                // The loading overlay appears only when the shared list is empty; with cached
                // models, the old list stays visible while the data refreshes.
                WaitingBox.ShowTransparent(this, SR.GetString("In Loading"));
            }
            BasicUtil.SetThreads(InitCoursewareData);

        }

        /// <summary>
        /// 刷新课件数据
        /// </summary>
        public void InitCoursewareData()
        {
            // No request is made when the user model is empty or no web token is present.
            if (CoursewareGlobal.CoursewareUserModel.IsEmpty() || string.IsNullOrEmpty(CoursewareWebInterfaces.Main.Token))
            {
                return;
            }
            // GetBaseData's result is handled by GetBaseDataEnd as a continuation.
            CoursewareWebInterfaces.Main.GetBaseData().ContinueWith(GetBaseDataEnd);
        }

        /// <summary>
        /// Continuation of GetBaseData. It installs a dispatcher synchronization context on
        /// whatever thread runs it and posts the body to the UI dispatcher, because controls can be
        /// touched only on the UI thread. On success, it fills the global categories and the menu's
        /// lookup lists and then selects a stage. On failure, it logs the message and shows the
        /// main network-error panel only when the menu tree has no items.
        /// </summary>
        private void GetBaseDataEnd(Task<Com.Zenvelin.Web.Model.ResultBase<BaseDataMsg>> obj)
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(pl =>
            {
                // The task has already completed, because this runs as its continuation, so
                // reading Result does not block here.
                if (obj.Result.Success)
                {
                    gridMainNetError.Visibility = Visibility.Collapsed;
                    coursewareBaseData = obj.Result.Content;
                    CoursewareGlobal.Instance.CategoriesMsg = coursewareBaseData.Categories;
                    stagesMsg = coursewareBaseData.Stages;
                    menuMsg.SubjectsList = coursewareBaseData.Subjects;
                    menuMsg.BooksList = coursewareBaseData.Books;
                    menuMsg.VersionsList = coursewareBaseData.Versions;

                    // The stage combo box shows StageName and uses StageId as its value.
                    menuMsg.cbStages.ItemsSource = stagesMsg;
                    menuMsg.cbStages.DisplayMemberPath = "StageName";
                    menuMsg.cbStages.SelectedValuePath = "StageId";
                    //如果有记忆的学段，默认选中
                    int index = 0;
                    // The remembered stage comes from the config key "Stage" plus the user Id. For
                    // example, a stored "3" with stages whose ids are 1, 3 and 5 gives index 1.
                    // When no number is stored, the first entry of the user's own Stages list is
                    // looked up instead.
                    long stageId;
                    if (long.TryParse(DataLayer.Instance.GetConfig("Stage" + CoursewareGlobal.CoursewareUserModel.Id.ToString()), out stageId))
                    {
                        index = stagesMsg.FindIndex(x => x.StageId == stageId);
                    }
                    else if (CoursewareGlobal.CoursewareUserModel.Stages != null && CoursewareGlobal.CoursewareUserModel.Stages.Count > 0)
                    {
                        //有授课信息，默认选中授课信息一致的学段
                        index = stagesMsg.FindIndex(x => x.StageId == CoursewareGlobal.CoursewareUserModel.Stages[0].StageId);
                    }
                    // FindIndex returns -1 when no stage matches, so both that case and the
                    // default fall back to the first stage.
                    menuMsg.cbStages.SelectedIndex = index < 0 ? 0 : index;

                    // Category buttons are built only once; later refreshes keep the existing
                    // buttons.
                    if (dockType.Children.Count == 0)
                    {
                        InitTypeControl();
                    }
                }
                else
                {
                    log.Debug("InitCoursewareData：" + obj.Result.Message);
                    // A failed refresh leaves the list visible when the menu tree already has
                    // items, so cached data keeps showing.
                    if (menuMsg.treevMenu.Items.Count <= 0)
                    {
                        largeFile.Visibility = Visibility.Collapsed;
                        menuMsg.Visibility = Visibility.Collapsed;
                        //当没有缓存时，如果有网络错误
                        gridMainNetError.Visibility = Visibility.Visible;
                    }
                    // This closes the loading overlay shown by Init or by the main retry button.
                    WaitingBox.CloseMsg(true);
                }
            }, null);
        }

        /// <summary>
        /// The player calls this for its previous button. It previews the item before curIndex in
        /// the same-type list, and PreviewSource then recomputes curIndex for that item. The return
        /// value tells the player whether the new item is the first one. For example, with three
        /// videos and curIndex 1, it previews index 0 and returns true.
        /// </summary>
        private bool Player_OnPreviewousClicked()
        {
            PreviewSource(equalSourceTypes[curIndex - 1]);
            return equalSourceTypes[curIndex].Id == equalSourceTypes.FirstOrDefault().Id;
        }

        /// <summary>
        /// This mirrors the previous handler: it previews the item after curIndex and returns true
        /// when the new item is the last in the same-type list. With three videos and curIndex 1,
        /// it previews index 2 and returns true.
        /// </summary>
        private bool Player_OnNextClicked()
        {
            PreviewSource(equalSourceTypes[curIndex + 1]);
            return equalSourceTypes[curIndex].Id == equalSourceTypes.LastOrDefault().Id;
        }

        /// <summary>
        /// 资源
        /// </summary>
        public void UnInit()
        {
            // This only clears isInit; calling it when the flag is already clear does nothing.
            if (!isInit)
            {
                return;
            }
            isInit = false;
        }

        /// <summary>
        /// Sets the opacity of the menu's teaching-info selection grid; UserControl_MouseDown calls
        /// it with 1 to restore full opacity.
        /// </summary>
        public void SetPopupHide(double opacity)
        {
            menuMsg.gridSelectTeachingMsg.Opacity = opacity;
        }

        /// <summary>
        /// Handles Loaded, and also runs through FileListContent_IsVisibleChanged when the control
        /// becomes visible again. It returns early while the control is already initialized or
        /// while no web token exists. Otherwise it creates a fresh token source for previews and
        /// runs Init.
        /// </summary>
        public void UiControl_Loaded(object sender, RoutedEventArgs e)
        {
            //当未获取到Token时，不刷新数据
            if (isInit || string.IsNullOrEmpty(CoursewareWebInterfaces.Main.Token))
            {
                return;
            }
            // When the control is not loaded, isInit is cleared so that a later call can
            // initialize.
            if (!IsLoaded)
            {
                isInit = false;
                return;
            }
            rectBar.Visibility = Visibility.Visible;
            tokenSource = new CancellationTokenSource();
            Init();
        }

        /// <summary>
        /// Unloaded goes straight to Dispose, so leaving the visual tree frees the PDF, the browser
        /// and the event registrations.
        /// </summary>
        public void UiControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }


        /// <summary>
        /// Leaves the preview and returns to the list. It frees the current PDF and web browser,
        /// cancels the token so any page rendering stops, and restores the list, menu and category
        /// bar.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (pdfDoc != null)
                {
                    pdfDoc.Dispose();
                }
                (cefWebBrowser)?.GetBrowser()?.StopLoad();
                cefWebBrowser?.Dispose();
                gridPPT.Children.Remove(cefWebBrowser);
                cefWebBrowser = null;
            }
            catch (Exception ex)
            {
                log.Error("PdfDoc.Dispose:" + ex.ToString());
            }
            if (tokenSource != null)
            {
                tokenSource.Cancel();
            }
            gridview.Visibility = Visibility.Collapsed;
            player.gridAudio.Visibility = Visibility.Collapsed;
            menuMsg.Visibility = Visibility.Visible;
            dpRadioBtns.Visibility = Visibility.Visible;
            largeFile.Visibility = Visibility.Visible;
            rectBar.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// 保存到云
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // With a network error, a warning opens positioned from the host window's centre. For
            // Left 100 and ActualWidth 1200, x is 100 + 600 - 108 = 592, and y is 30 below the
            // window top.
            if (CoursewareGlobal.Instance.IsNetError)
            {
                var win = Window.GetWindow(this);
                if (win != null)
                {
                    NetErrorWindow.Show("当前网络异常，请稍后再试", this, 1, false, win.Left + win.ActualWidth / 2 - 108, win.Top + 30);
                }
                return;
            }
            // The dot is recorded before the request. The button stops taking clicks until
            // SaveToCloud re-enables it, so repeated clicks cannot send a second save while one is
            // pending.
            SendOperaFileDot(OperaFileType.保存);
            btnSave.IsHitTestVisible = false;
            WaitingBox.Show(this, "保存中...", null, null, null);
            // The save uses curSource's Id, and SaveToCloud handles the result on the dispatcher.
            CoursewareWebInterfaces.Main.SaveToCloud(curSource.Id, 0).ContinueWith(SaveToCloud);

        }

        /// <summary>
        /// 列表加载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LargeFileList_Loaded(object sender, RoutedEventArgs e)
        {
            largeFile.ScollToHome();
        }


        /// <summary>
        /// 鼠标移动切换鼠标经过
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LargeFileList_SylusMove(object sender, StylusEventArgs e)
        {
            // Every model's IsStylusHover is set from whether a stylus is over this whole control,
            // not over one item; ToList takes a snapshot before iterating.
            Com.Zenvelin.Courseware.Dictionaries.CoursewareGlobal.Instance.CoursewareModels.ToList().ForEach(f => { f.IsStylusHover = IsStylusOver; });
        }

        /// <summary>
        /// 鼠标移动切换鼠标经过
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LargeFileList_MouseMove(object sender, MouseEventArgs e)
        {
            // Mouse movement uses the same stylus test, so moving the mouse without a stylus sets
            // the hover flag to false on every model.
            Com.Zenvelin.Courseware.Dictionaries.CoursewareGlobal.Instance.CoursewareModels.ToList().ForEach(f => { f.IsStylusHover = IsStylusOver; });
        }

        /// <summary>
        /// 点击文件打开课件 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOpenFile(object sender, MouseButtonEventArgs e)
        {
            //获取点击的课件
            CoursewareModel sourceModel = (e.OriginalSource as System.Windows.FrameworkElement).DataContext as CoursewareModel;
            // The model comes from the DataContext of the element actually hit, and clicks on
            // parts without a CoursewareModel context are ignored.
            if (sourceModel == null)
            {
                return;
            }
            SendOperaFileDot(OperaFileType.预览);
            PreviewSource(sourceModel);
        }

        /// <summary>
        /// Sends an operation dot with one payload string, "operation,subject,stage,book,version".
        /// It holds the OperaFileType integer followed by the current texts of the menu's four
        /// combo boxes.
        /// </summary>
        private void SendOperaFileDot(OperaFileType opera)
        {
            string pBooks = menuMsg.cbBooks.Text;
            string pStages = menuMsg.cbStages.Text;
            string pSubjects = menuMsg.cbSubjects.Text;
            string pVersions = menuMsg.cbVersions.Text;
            GernerMethod.SendDotModel(DotOperaType.操作资源_预览操作, new object[] { $"{(int)opera},{pSubjects},{pStages},{pBooks},{pVersions}" });
        }

        /// <summary>
        /// Retries the preview of curSource unless the global network flag is still set.
        /// </summary>
        private void BtnTryagain_Click(object sender, RoutedEventArgs e)
        {
            if (CoursewareGlobal.Instance.IsNetError)
            {
                return;
            }
            PreviewSource(curSource);
        }

        /// <summary>
        /// Retries the whole page after a network failure. It restores the main grid, shows the
        /// loading overlay, refreshes the base data and re-runs the menu's selection handler.
        /// </summary>
        private void BtnMainNetErrorTryagain_Click(object sender, RoutedEventArgs e)
        {
            if (CoursewareGlobal.Instance.IsNetError)
            {
                return;
            }
            gridMainNetError.Visibility = Visibility.Collapsed;
            gridDataNetError.Visibility = Visibility.Collapsed;
            gridMain.Visibility = Visibility.Visible;
            WaitingBox.ShowTransparent(this, SR.GetString("In Loading"));
            InitCoursewareData();
            menuMsg.TreevMenu_SelectedItemChanged(menuMsg, null);
        }

        /// <summary>
        /// Restores the list panels and re-runs the menu's selection-changed handler with a null
        /// argument, unless the network flag is still set.
        /// </summary>
        private void BtnNetErrorTryagain_Click(object sender, RoutedEventArgs e)
        {
            if (CoursewareGlobal.Instance.IsNetError)
            {
                return;
            }
            menuMsg.Visibility = Visibility.Visible;
            dpRadioBtns.Visibility = Visibility.Visible;
            largeFile.Visibility = Visibility.Visible;
            menuMsg.TreevMenu_SelectedItemChanged(menuMsg, null);
        }

        /// <summary>
        /// The tip text comes from the sender's Tag, so each disabled element carries its own
        /// message.
        /// </summary>
        private void BdDisable_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string tipStr = (sender as System.Windows.FrameworkElement).Tag.ToString();
            TipWindow.Show(tipStr, this);
        }

        /// <summary>
        /// 关闭当前页面外层
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowClosed(object sender, EventArgs e)
        {
            // Closing the host window also tears this control down.
            Dispose();
        }
        /// <summary>
        /// 保存到云
        /// </summary>
        /// <param name="obj"></param>
        private void SaveToCloud(Task<Com.Zenvelin.Web.Model.ResultBase<string>> obj)
        {
            // Like the other continuations, this posts its work to the dispatcher. It closes the
            // waiting box and re-enables the save button first, so both happen on success and on
            // failure. On success it shows a tip, records a dot with 1 and asynchronously raises a
            // SAVESUCCESS module event on the event bus. On failure it shows the server message
            // and records a 0 dot with that message.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(pl =>
            {
                WaitingBox.CloseMsg(true);
                btnSave.IsHitTestVisible = true;
                if (obj.Result.Success)
                {
                    TipWindow.Show("已保存到“我的资源”", this, 2);
                    GernerMethod.SendDotModel(DotOperaType.操作资源_保存操作, 1);
                    MsgCore.ModuleEventData data = new MsgCore.ModuleEventData((int)MsgCore.EventType.SAVESUCCESS, "保存成功，通知我的资源回到根目录");
                    EventBus.GetInstance().AsycTriggerId(data);
                }
                else
                {
                    TipWindow.Show(obj.Result.Message, this, 2);
                    GernerMethod.SendDotModel(DotOperaType.操作资源_保存操作, 0, obj.Result.Message);
                }

            }, null);
        }
        /// <summary>
        /// 预览资源
        /// </summary>
        /// <param name="file"></param>
        private void PreviewSource(CoursewareModel file)
        {
            // 预览单个课件
            btnOpen.Content = (".ppt,.pptx".Contains(file.FileExt.ToLower())) ? "放映" : "打开";
            // preType records the kind of file for the later open dot: 1 for a .ppt or .pptx
            // document, 2 for any other document, 3 for an image, 4 for audio, 5 for video and 6
            // for everything else. The extension test is a substring search in ".ppt,.pptx", which
            // matches both extensions; the same test sets the open button's label just above.
            if (file.ExtensionType == SourceType.文档)
            {
                preType = (".ppt,.pptx".Contains(file.FileExt.ToLower())) ? 1 : 2;
            }
            else
            {
                preType = file.ExtensionType == SourceType.音频 ? 4 : (file.ExtensionType == SourceType.视频 ? 5 : (file.ExtensionType == SourceType.图片 ? 3 : 6));
            }
            // The open button stays disabled until ShowDetail has the file's source address.
            btnOpen.IsEnabled = false;
            btnOpen.IsHitTestVisible = true;

            gridPPT.Visibility = Visibility.Hidden;
            bdCorner.Visibility = Visibility.Collapsed;
            // Every type except 其他 and 课件 shows the player's loading state with zeroed progress.
            // 其他 and 课件 hide the player and use the page's own loading panel instead. That panel
            // stays hidden for 课件 when online download data is usable, because ShowDetail then
            // shows a web preview.
            if (file.ExtensionType != SourceType.其他 && file.ExtensionType != SourceType.课件)
            {
                player.DownLoadProgress = 0;
                player.CurProgress = 0;
                player.TotalProgress = 0.1;
                player.gridLoading.Visibility = Visibility.Visible;
                player.tbLoadingName.Text = "加载中...";
                player.tbLoadingIcon.Text = file.ThumbnailFontIcon;
                player.btnTryagain.Visibility = Visibility.Collapsed;
                gridLoading.Visibility = Visibility.Collapsed;
                rowBtn.Height = new GridLength(0);
            }
            else
            {
                gridPlayer.Visibility = Visibility.Collapsed;
                player.Visibility = Visibility.Collapsed;
                gridLoading.Visibility = (file.ExtensionType == SourceType.课件 && Constants.CheckOnlineDownloadDataIsCanUse(Constants.OnlineDownloadTypes.OnlineDownLoad)) ? Visibility.Collapsed : Visibility.Visible;
                //附件下载按钮
                rowBtn.Height = new GridLength(0);
            }

            // Cancelling the old source stops page rendering from the previous preview; the next
            // ShowFileDetail picks up the new source.
            if (tokenSource != null)
            {
                tokenSource.Cancel();
            }
            tokenSource = new CancellationTokenSource();

            // curSource is set before the detail request, so responses for earlier files can be
            // recognised by Id and dropped.
            curSource = file;
            // The navigation list holds every model of the same ExtensionType in the shared list's
            // order, and curIndex is the clicked file's position in it; FindIndex gives -1 when
            // the file is absent.
            equalSourceTypes = Com.Zenvelin.Courseware.Dictionaries.CoursewareGlobal.Instance.CoursewareModels.ToList().Where(x => x.ExtensionType == file.ExtensionType).ToList();
            if (equalSourceTypes != null && equalSourceTypes.Count > 0)
            {
                curIndex = equalSourceTypes.FindIndex(x => x.Id == curSource.Id);
            }
            largeFile.Visibility = Visibility.Collapsed;
            dpRadioBtns.Visibility = Visibility.Collapsed;
            menuMsg.Visibility = Visibility.Collapsed;
            gridview.Visibility = Visibility.Visible;
            btnTryagain.Visibility = Visibility.Collapsed;
            tbLoadingName.Text = "加载中...";
            tbLoadingIcon.Text = file.ThumbnailFontIcon;
            gridLoadingNetError.Visibility = Visibility.Collapsed;
            var convertFromString = new BrushConverter();
            tbLoadingIcon.Text = file.ThumbnailFontIcon;
            runSize.Text = file.ShowSize;
            runDownloadCount.Text = file.Forks.ToString();
            tbFileName.Text = file.Name;
            rectBar.Visibility = Visibility.Collapsed;
            player.gridPaused.Visibility = Visibility.Collapsed;

            // With the network flag set, no request is made. Every type except 其他 and 课件 gets an
            // empty play path and the file Id, and every type shows the loading network-error
            // panel.
            if (CoursewareGlobal.Instance.IsNetError)
            {
                if (file.ExtensionType != SourceType.其他 && file.ExtensionType != SourceType.课件)
                {
                    gridPlayer.Visibility = Visibility.Visible;
                    player.Visibility = Visibility.Visible;
                    player.btnNext.IsHitTestVisible = true;
                    player.btnPre.IsHitTestVisible = true;
                    player.gridBuffer.Visibility = Visibility.Collapsed;
                    player.PlayPath = null;
                    player.FileId = file.Id;
                }
                gridLoading.Visibility = Visibility.Collapsed;
                gridLoadingNetError.Visibility = Visibility.Visible;
            }
            else
            {
                // The file is passed as continuation state so that ShowDetail can still reach it
                // when the request fails and no content comes back.
                CoursewareWebInterfaces.Main.GetCoursewareDetailById(file.Id).ContinueWith(ShowDetail, file);
            }
        }


        /// <summary>
        /// Continuation of the detail request, posted to the dispatcher as an async callback so
        /// that it can await ShowPdf. It returns without changes when the detail's Id no longer
        /// matches curSource, because PreviewSource has since moved to another file. Otherwise it
        /// lays out the associated-resource strip, stores the source address and external resources
        /// for BtnOpen_Click, and chooses a viewer by ExtensionType.
        /// </summary>
        private void ShowDetail(Task<Com.Zenvelin.Web.Model.ResultBase<CoursewareModel>> obj, object file)
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(async pl =>
            {
                if (obj.Result.Success)
                {
                    CoursewareModel fileDetail = obj.Result.Content;
                    //有切换课件，不刷新页面
                    if (fileDetail.Id != curSource.Id)
                    {
                        return;
                    }
                    //绑定关联资源列表
                    if (obj.Result.Content != null && obj.Result.Content.AssociatedResources != null && obj.Result.Content.AssociatedResources.Count > 0)
                    {
                        // With associated resources, the 77-high strip shows and the preview
                        // margins drop their 45 bottom inset. The ScrollChanged handler is removed
                        // before it is added, so repeated previews do not attach it twice.
                        rowBtn.Height = new GridLength(77);
                        gridPPT.Margin = new Thickness(16, 0, 16, 0);
                        bdCorner.Margin = new Thickness(16, 0, 16, 0);
                        btnPre.IsEnabled = true;
                        listFiles.ItemsSource = obj.Result.Content.AssociatedResources;
                        ScrollViewer curScorllViewer = ControlsTool.FindVisualChild<ScrollViewer>(listFiles, false);
                        if (curScorllViewer != null)
                        {
                            curScorllViewer.ScrollChanged -= ScrollView_ScrollChanged;
                            curScorllViewer.ScrollChanged += ScrollView_ScrollChanged;
                            curScorllViewer.ScrollToHome();
                        }
                    }
                    else
                    {
                        rowBtn.Height = new GridLength(0);
                        gridPPT.Margin = new Thickness(16, 0, 16, 45);
                        bdCorner.Margin = new Thickness(16, 0, 16, 45);
                    }

                    fileSourceAdress = fileDetail.SourceAddress;
                    btnOpen.IsEnabled = true;

                    //绑定课件详情
                    externalResources = fileDetail.ExternalResources;
                    // curSourceAddress drops the "?X-Authorization=${X-Authorization}" query,
                    // while the player and the web preview instead substitute the global token
                    // into "${X-Authorization}". For example,
                    // "a/b?X-Authorization=${X-Authorization}" becomes "a/b" here, and
                    // "a/b?X-Authorization=" followed by the token for the player.
                    string curSourceAddress = fileDetail.TransitAddress.Replace("?X-Authorization=${X-Authorization}", "");
                    switch (fileDetail.ExtensionType)
                    {
                        case SourceType.音频:
                        case SourceType.视频:
                            {
                                player.SourceType = fileDetail.ExtensionType;
                                gridPlayer.Visibility = Visibility.Visible;
                                player.Visibility = Visibility.Visible;
                                // The play path is assigned 500 ms later through the dispatcher,
                                // while the first and last flags and the hidden loading panel are
                                // set right away.
                                Task.Delay(500).ContinueWith(t =>
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            player.PlayPath = fileDetail.TransitAddress.Replace("${X-Authorization}", CoursewareGlobal.Instance.Token);
                                            log.Debug("加载音视频成功！");
                                        }));
                                    });

                                // IsFirst and IsLast compare the file's Id with both ends of the
                                // same-type list and are handed to the player.
                                player.IsFirst = fileDetail.Id == equalSourceTypes.FirstOrDefault().Id;
                                player.IsLast = fileDetail.Id == equalSourceTypes.LastOrDefault().Id;
                                gridLoading.Visibility = Visibility.Collapsed;
                                break;
                            }
                        case SourceType.文档:
                            {
                                bdCorner.Visibility = Visibility.Visible;
                                await ShowPdf(obj, fileDetail, curSourceAddress);
                                break;
                            }
                        case SourceType.课件:
                            {
                                // When online download data is usable, the courseware is shown in
                                // a ChromiumWebBrowser inside gridPPT. An existing browser stops
                                // loading and is pointed at the new URL; otherwise a new one is
                                // created with this project's menu, drag, keyboard and life-span
                                // handlers. When the data is not usable, the file is shown as PDF
                                // pages, like a document.
                                if (Constants.CheckOnlineDownloadDataIsCanUse(Constants.OnlineDownloadTypes.OnlineDownLoad))
                                {
                                    gridPPT.Visibility = Visibility.Visible;
                                    gridLoading.Visibility = Visibility.Collapsed;
                                    string curPreUrl = fileDetail.PreviewUrl.Replace("${X-Authorization}", CoursewareGlobal.Instance.Token);
                                    log.Debug("pFileName" + fileDetail.Name + " pUrl:" + fileDetail.PreviewUrl);
                                    if (cefWebBrowser != null)
                                    {
                                        cefWebBrowser.GetBrowser()?.StopLoad();
                                        cefWebBrowser.Address = curPreUrl;
                                    }
                                    else
                                    {
                                        cefWebBrowser = new ChromiumWebBrowser
                                        {
                                            Address = curPreUrl,
                                            Margin = new Thickness(1),
                                            MenuHandler = new MenuHandler(),
                                            DragHandler = new CefIDragHandler(),
                                            KeyboardHandler = new CefKeyBoardHandler(),
                                            LifeSpanHandler = new CefLifeSpanHandler()
                                        };
                                        gridPPT.Children.Add(cefWebBrowser);
                                    }
                                }
                                else
                                {
                                    bdCorner.Visibility = Visibility.Visible;
                                    await ShowPdf(obj, fileDetail, curSourceAddress);
                                }
                                break;
                            }
                    }
                }
                else
                {
                    // On failure, the file passed as state decides the layout. Every type except
                    // 其他 and 课件 shows the player's retry button and "加载失败" with no play path; 其他
                    // and 课件 show the page's own retry panel.
                    if ((file as CoursewareModel).ExtensionType != SourceType.其他 && (file as CoursewareModel).ExtensionType != SourceType.课件)
                    {
                        player.btnTryagain.Visibility = Visibility.Visible;
                        player.tbLoadingName.Text = "加载失败";
                        player.btnNext.IsHitTestVisible = true;
                        player.btnPre.IsHitTestVisible = true;
                        player.gridBuffer.Visibility = Visibility.Collapsed;
                        player.PlayPath = null;
                        player.FileId = (file as CoursewareModel).Id;
                    }
                    else
                    {
                        gridLoading.Visibility = Visibility.Visible;
                        btnTryagain.Visibility = Visibility.Visible;
                        tbLoadingName.Text = "加载失败";
                    }
                }
            }, null);
        }

        /// <summary>
        /// 展示PDF
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="fileDetail"></param>
        /// <param name="curSourceAddress"></param>
        private async Task ShowPdf(Task<Com.Zenvelin.Web.Model.ResultBase<CoursewareModel>> obj, CoursewareModel fileDetail, string curSourceAddress)
        {
            // The page list is cleared first, so pages of the previous file disappear at once. The
            // download target is TempFolder plus "{Id}_{file name}.pdf"; for Id 42 and the name
            // "lesson.docx", that is "42_lesson.docx.pdf".
            listUpdate.ItemsSource = null;
            string path = System.IO.Path.Combine(Constants.TempFolder, $"{fileDetail.Id}_{System.IO.Path.GetFileName(fileDetail.Name)}.pdf");
            Task<Com.Zenvelin.Web.Model.ResultBase<string>> task = CoursewareWebInterfaces.Main.GetDownloadWbThumbnail(curSourceAddress, path);
            // A null task from GetDownloadWbThumbnail ends the method with no pages shown.
            // Otherwise, awaiting the continuation holds ShowDetail's switch until ShowFileDetail
            // has posted its work.
            if (task != null)
            {
                // The state array holds the local path at index 0 and the detail model at index 1,
                // and ShowFileDetail unpacks both.
                await task.ContinueWith(ShowFileDetail, new object[] { path, obj.Result.Content });
            }
        }

        /// <summary>
        /// Runs after the PDF download and posts its work to the dispatcher. It drops the result
        /// when the detail model no longer matches curSource. Otherwise it replaces pdfDoc with the
        /// downloaded file and renders each page on the thread pool, adding each page to listUpdate
        /// as it finishes, so the first page appears before the rest are done.
        /// </summary>
        private void ShowFileDetail(Task<Com.Zenvelin.Web.Model.ResultBase<string>> obj, object param)
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(async pl =>
            {
                // The token source is captured at the start. A later PreviewSource swaps in a new
                // source and cancels this one, and that cancellation still stops this loop even
                // though the field has changed.
                CancellationTokenSource cts = tokenSource;
                if (((object[])param)[1] is CoursewareModel paramModel && paramModel.Id != curSource.Id)
                {
                    return;
                }
                if (obj.Result.Success)
                {
                    int width = (int)listUpdate.ActualWidth;
                    int height = (int)listUpdate.ActualHeight;
                    try
                    {
                        // The previous document is disposed before the new one loads; a failure
                        // here is only logged, so the new file still loads.
                        if (pdfDoc != null)
                        {
                            pdfDoc.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("PdfDoc.Dispose: " + e.ToString());
                    }

                    try
                    {
                        // A load failure shows the retry button and "加载失败", and the method stops
                        // before any page is added.
                        pdfDoc = PdfDocument.Load(((object[])param)[0].ToString(), null);
                    }
                    catch (Exception ex)
                    {
                        btnTryagain.Visibility = Visibility.Visible;
                        tbLoadingName.Text = "加载失败";
                        log.Error("Load Pdf File Error: " + ex.ToString());
                        return;
                    }
                    try
                    {
                        // The collection is bound before pages are added, so each page appears as
                        // soon as it is rendered. Each entry is an anonymous object with a Source
                        // and a fixed Height of 880.
                        ObservableCollection<object> observableObj = new ObservableCollection<object>();
                        //列表赋值
                        listUpdate.ItemsSource = observableObj;
                        for (int i = 0; i < pdfDoc.PageCount; i++)
                        {
                            // Each page renders on the thread pool with the captured token. A
                            // cancellation before or during the loop throws, the catch below
                            // swallows it, and pages already added stay in the list. The loading
                            // panel hides after the first page.
                            ImageSource bitmapSource = await Task.Run<BitmapSource>(() =>
                            {
                                cts.Token.ThrowIfCancellationRequested();
                                return RenderPageToMemDC(i, width, height);

                            }, cts.Token);
                            observableObj.Add(new
                            {
                                Source = bitmapSource,
                                Height = 880
                            });
                            gridLoading.Visibility = Visibility.Collapsed;

                        }

                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                    catch
                    {
                        // Any failure in the loop, cancellation included, ends the rendering and
                        // cancels the captured source; the field may already hold a newer source,
                        // which is left alone.
                        cts.Cancel();
                    }
                }
                else
                {
                    btnTryagain.Visibility = Visibility.Visible;
                    tbLoadingName.Text = "加载失败";
                }
            }, null);
        }

        /// <summary>
        /// PDF 转位图
        /// </summary>
        /// <param name="page"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private BitmapSource RenderPageToMemDC(int page, int width, int height)
        {
            // Renders one page of pdfDoc at its own page size with dpiScale 1, at 96 DPI and with
            // a transparent background, then converts it with BitmapHelper. A page of 595 by 842
            // units becomes a 595 by 842 pixel bitmap. Any exception returns null, and the caller
            // then adds an entry with no image.
            BitmapSource result;
            float dpiScale = 1f;
            int pageWidth = 0;
            int pageHeight = 0;
            try
            {
                pageWidth = (int)(pdfDoc.PageSizes[page].Width * dpiScale);
                pageHeight = (int)(pdfDoc.PageSizes[page].Height * dpiScale);
                result = BitmapHelper.ToBitmapSource(pdfDoc.Render(page, pageWidth, pageHeight, 96f, 96f, PdfRenderFlags.Transparent));
            }
            catch
            {

                result = null;
            }

            return result;
        }

        /// <summary>
        /// Marking boundary feedback as handled stops WPF's default behaviour of moving the window
        /// when touch panning hits the end of the list.
        /// </summary>
        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Any mouse press on the control restores the selection grid to full opacity.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetPopupHide(1);
        }

        /// <summary>
        /// Downloads the current file and its external resources, then shows a progress dialog. The
        /// file itself opens in DownloadCoursewareFileSuccessEvent once every download has reported
        /// back.
        /// </summary>
        private void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            // A network error shows the same positioned warning as the save button.
            if (CoursewareGlobal.Instance.IsNetError)
            {
                Window win = Window.GetWindow(this);
                if (win != null)
                {
                    NetErrorWindow.Show("当前网络异常，请稍后再试", this, 1, false, win.Left + win.ActualWidth / 2 - 108, win.Top + 30);
                }
                return;
            }

            // The button stops taking clicks until a failure path here or the event handler
            // re-enables it. IsOpen marks curSource as the main file, so the handler can tell the
            // main file's failure from an external file's failure.
            SendOperaFileDot(OperaFileType.打开);
            btnOpen.IsHitTestVisible = false;
            curSource.IsCancel = false;
            curSource.IsOpen = true;
            // The part counters in CoursewareGlobal are reset for this download.
            CoursewareGlobal.Instance.SuccessPartCount = 0;
            CoursewareGlobal.Instance.TotalSuccessPartCount = 0;
            CoursewareGlobal.Instance.TotalPartCount = 0;
            // One completion event is expected for each external resource plus one for the main
            // file. With two external resources, downloadCount starts at 3, and the handler opens
            // the file when the count reaches 0.
            downloadCount = externalResources.Count + 1;
            // The main file is saved in TempFolder under its own file name. For .ppt and .pptx
            // files, a pipe message with Request Active is sent first, carrying the Id, the target
            // path, the name and the MD5.
            string downloadFile = System.IO.Path.Combine(Constants.TempFolder, System.IO.Path.GetFileName(curSource.Name));

            if (System.IO.Path.GetExtension(curSource.Name).ToLower() == ".pptx" || System.IO.Path.GetExtension(curSource.Name).ToLower() == ".ppt")
            {
                PPTDownloadFileMsg msg = new PPTDownloadFileMsg
                {
                    Id = curSource.Id,
                    ActualPath = downloadFile,
                    FileName = curSource.Name,
                    Request = RequestType.Active,
                    MD5 = curSource.Md5,
                    //改为默认资源类型
                    ISource = 1,
                    IType = 1
                };
                Dictionary<string, object> objMsg = new Dictionary<string, object>
                {
                    { "type", PipeMsgType.RequestPPTDownloadFile},
                    { PipeMsgType.PPTDownloadFile.ToString(),msg}
                };
                PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(objMsg), null, true);
            }

            //文件下载失败
            bool allExternalsDownloaded = true;
            // External resources download one at a time into TempFolder, and each one is given the
            // main file's path. The first failure stops the loop, closes any open progress window,
            // shows a failure box and re-enables the button.
            if (externalResources.Count > 0)
            {
                foreach (var item in externalResources)
                {
                    item.MainFilePath = downloadFile;
                    string filePath = System.IO.Path.Combine(Constants.TempFolder, System.IO.Path.GetFileName(item.Name));
                    var resultPare = CoursewareWebInterfaces.Main.DownloadPart(item.SourceAddress, filePath, item);
                    if (!resultPare.Success)
                    {
                        allExternalsDownloaded = false;
                        log.Info("文件下载失败：" + resultPare.Message);
                        break;
                    }
                }
            }
            if (!allExternalsDownloaded)
            {
                if (wcMsgWin != null)
                {
                    wcMsgWin.Close();
                }
                MateMessageBox.Show(new MsgInfo { FirstMsg = SR.GetString("文件下载失败，请稍后重试！"), Owner = Window.GetWindow(this), BtnType = MessageBoxButton.OK, BIcon = MessageBoxImage.None, OkContent = SR.GetString("知道了") });
                btnOpen.IsHitTestVisible = true;
                return;
            }
            // The main file download starts only after every external resource call has succeeded.
            curSource.MainFilePath = downloadFile;
            var result = CoursewareWebInterfaces.Main.DownloadPart(fileSourceAdress, downloadFile, curSource);
            //下载失败
            if (!result.Success)
            {
                if (wcMsgWin != null)
                {
                    wcMsgWin.Close();
                }
                MateMessageBox.Show(new MsgInfo { FirstMsg = SR.GetString("文件下载失败，请稍后重试！"), Owner = Window.GetWindow(this), BtnType = MessageBoxButton.OK, BIcon = MessageBoxImage.None, OkContent = SR.GetString("知道了") });
                log.Error("文件下载失败：" + result.Message);
                btnOpen.IsHitTestVisible = true;
                return;
            }

            // The show dialog is owned by the host window and the progress window by the show
            // dialog, so the progress window stays above it; btnOpen is handed to the progress
            // window as well.
            PPTShowDialogWindow pptShowDialogWindow = new PPTShowDialogWindow();

            wcMsgWin = new WinCoursewareMsgBox(Window.GetWindow(this), curSource, externalResources, btnOpen, pptShowDialogWindow);

            pptShowDialogWindow.Owner = Window.GetWindow(this);
            pptShowDialogWindow.Show();
            wcMsgWin.Show();
            wcMsgWin.Owner = pptShowDialogWindow;
        }

        /// <summary>
        /// Checks a per-user registry key for an InstallRoot value and then for the executable
        /// under that folder. A missing key, value or file gives false, and any exception is logged
        /// and also gives false.
        /// </summary>
        private bool IsWpsInstall()
        {
            bool result = false;
            try
            {
                RegistryKey commonKey = Registry.CurrentUser.OpenSubKey(@"Software\Kingsoft\Office\6.0\common");
                if (commonKey != null && commonKey.GetValue("InstallRoot") != null && File.Exists(commonKey.GetValue("InstallRoot").ToString() + "\\office6\\wps.exe"))
                {
                    return true;
                }
                return result;
            }
            catch (Exception ex)
            {
                log.Error("IsWpsInstall" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 下载文件成功事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventData"></param>
        public async void DownloadCoursewareFileSuccessEvent(object sender, EventCore.IEventData eventData)
        {
            // Every event, whatever its content, counts downloadCount down first, so external
            // resources and the main file share one counter.
            downloadCount--;
            log.Debug("Cloud DownloadCoursewareFileSuccessEvent Begin");
            // A null model or a null result is only logged. A failed external file (IsOpen false)
            // is only logged too. A failed main file marks every external resource as cancelled,
            // sets the counter to 0 and records a 0 dot. In all other cases, the file opens once
            // the counter reaches 0.
            if (eventData is DownloadCoursewareFileSuccessEventData data)
            {
                CoursewareModel oModel = data.FileModel;
                try
                {
                    var result = data.Result;
                    if (oModel == null)
                    {
                        log.Debug("DownloadCoursewareFileSuccessEvent: model is NULL");
                    }
                    else if (result == null)
                    {
                        log.Debug("DownloadCoursewareFileSuccessEvent: result is NULL");
                    }
                    else if (!result.Success && !oModel.IsOpen)
                    {
                        log.Error($"资源库外链文件下载文件：{oModel.Name}失败 ！Code:{result.Code}, 原因：{ result.Message}");
                    }
                    else if (!result.Success && oModel.IsOpen)
                    {
                        log.Error($"资源库下载文件：{oModel.Name}失败 ！Code:{result.Code}, 原因：{ result.Message}");
                        // Marking every external resource as cancelled and setting the counter to
                        // 0 ends this open attempt.
                        externalResources.ForEach(f => { f.IsCancel = true; });
                        downloadCount = 0;
                        GernerMethod.SendDotModel(DotOperaType.操作资源_打开操作, 0, result.Message);
                    }
                    else if (downloadCount <= 0)
                    {
                        // Reaching zero means every expected completion has arrived, so the
                        // progress window closes and an open box is prepared, centred on the
                        // screen.
                        if (wcMsgWin != null)
                        {
                            wcMsgWin.Close();
                        }

                        WinCoursewareFileOpenBox winCoursewareFileOpenBox = new WinCoursewareFileOpenBox(Window.GetWindow(this), curSource);
                        winCoursewareFileOpenBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (result.Success)
                        {
                            int handel;
                            // The host window's Uid is parsed as a window handle; when it parses,
                            // that window is brought to the foreground before this host window
                            // closes.
                            if (int.TryParse(Window.GetWindow(this).Uid, out handel))
                            {
                                NativeMethods.SetForegroundWindow((IntPtr)handel);
                            }
                            Window.GetWindow(this).Close();
                            // Presentation files go through checks in order. If no presentation
                            // software is found, a prompt shows and the button is re-enabled. A
                            // missing add-in for either suite shows the add-in prompt. An add-in
                            // that is not loaded triggers a question, and OK loads it. Only when
                            // every check passes is Constants.IsCheckNUIDialog set and a
                            // RequestPlay pipe message sent for the downloaded main file.
                            if (System.IO.Path.GetExtension(oModel.MainFilePath).ToLower() == ".pptx" || System.IO.Path.GetExtension(oModel.MainFilePath).ToLower() == ".ppt")
                            {
                                //查看是否安装了Office
                                if (!PPTUtil.CheckIsInstallOffice() && !IsWpsInstall())
                                {
                                    winCoursewareFileOpenBox.Close();
                                    NoPPTMessageBox.ShowMsgBox(Window.GetWindow(this).Owner);
                                    btnOpen.IsHitTestVisible = true;
                                    return;
                                }
                                else if (PPTUtil.CheckIsInstallOffice() && PPTUtil.CheckAddInInstsall() != true)
                                {
                                    winCoursewareFileOpenBox.Close();
                                    InstallAddinMessageBox.ShowMessage(
                                        Window.GetWindow(this),GlobalConfig.IsScreen==true,"");
                                    return;
                                }
                                else if (PPTUtil.CheckIsInstallWPS() && PPTUtil.CheckWPSAddinInstall() != true)
                                {
                                    InstallAddinMessageBox.ShowMessage(
                                        Window.GetWindow(this), GlobalConfig.IsScreen == true, "");
                                    return;
                                }
                                else if (PPTUtil.CheckAddinLoad() == false)
                                {
                                    winCoursewareFileOpenBox.Close();
                                    if (MateMessageBox.Show(new MsgInfo { FirstMsg = SR.GetString("课件打开失败，大屏上需要开启PPT插件 下次启动生效！"), Owner = Window.GetWindow(this), BtnType = MessageBoxButton.OK, BIcon = MessageBoxImage.Exclamation, OkContent = SR.GetString("确认") }) == MessageBoxResult.OK)
                                    {
                                        PPTUtil.LoadPPTAddin();
                                        return;
                                    }
                                    else
                                    {
                                        btnOpen.IsHitTestVisible = true;
                                        return;
                                    }
                                }
                                // The flag is set just before the open box shows and the play
                                // request goes out through the pipe.
                                Constants.IsCheckNUIDialog = true;

                                winCoursewareFileOpenBox.Show();
                                PPTDownloadFileMsg msg = new PPTDownloadFileMsg
                                {
                                    Id = curSource.Id,
                                    ActualPath = data.FileModel.MainFilePath,
                                    FileName = curSource.Name,
                                    Request = RequestType.RequestPlay,
                                    MD5 = curSource.Md5,
                                    //改为默认资源类型
                                    ISource = 1,
                                    IType = 1
                                };
                                Dictionary<string, object> objMsg = new Dictionary<string, object>
                                {
                                    { "type", PipeMsgType.RequestPPTDownloadFile },
                                    { PipeMsgType.PPTDownloadFile.ToString(), msg}
                                };

                                PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(objMsg), null, true);
                                // After sending, the handler waits 500 ms before recording the
                                // dot.
                                await Task.Delay(500);
                            }
                            else
                            {
                                // Other file types go to explorer.exe with the path in quotes, so
                                // a path containing spaces stays one argument.
                                winCoursewareFileOpenBox.Show();
                                FileUtil.StartProcess("explorer.exe", "\"" + data.FileModel.MainFilePath + "\"");
                            }
                            // The open dot carries preType from the last PreviewSource, for
                            // example 5 for a video.
                            GernerMethod.SendDotModel(DotOperaType.操作资源_打开操作, preType);
                        }
                        else
                        {
                            winCoursewareFileOpenBox.Close();
                            btnOpen.IsHitTestVisible = true;
                            MateMessageBox.Show(new MsgInfo { FirstMsg = SR.GetString("文件下载失败，请稍后重试！"), Owner = Window.GetWindow(this), BtnType = MessageBoxButton.OK, BIcon = MessageBoxImage.None, OkContent = SR.GetString("知道了") });
                            GernerMethod.SendDotModel(DotOperaType.操作资源_打开操作, 0, result.Message);
                            log.Error($"资源库下载文件：{oModel.Name}失败 ！Code:{result.Code}, 原因：{result.Message}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("DownloadCoursewareFileSuccessEvent：" + ex.ToString());
                }
                finally
                {
                    // Every path through the try, early returns included, waits three seconds and
                    // then re-enables the open button.
                    await Task.Delay(3000);
                    btnOpen.IsHitTestVisible = true;
                }

            }
            else
            {
                // An event of another type has still counted downloadCount down above; here it
                // only re-enables the button.
                log.Debug("DownloadCoursewareFileSuccessEvent: data is NULL");
                btnOpen.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// Starts RGAddin.exe from Constants.LocalFolder with the "runas" verb, which asks Windows
        /// for elevated rights, and the "/S" argument; the verb needs UseShellExecute. A false
        /// return from Start is logged, and a declined elevation surfaces as a Win32Exception,
        /// which is logged like any other error.
        /// </summary>
        private void StartProcessWithAdmini()
        {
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
                Process proc = new Process
                {
                    EnableRaisingEvents = true,
                    StartInfo = startInfo
                };
                bool isStarted = proc.Start();
                if (!isStarted)
                {
                    log.Debug("启动PPT安装插件脚本失败");
                }
            }
            catch (Win32Exception ex)
            {
                log.Error("StartProcessWithAdmini:" + ex.ToString());
            }
            catch (Exception ex)
            {
                log.Error("StartProcessWithAdmini:" + ex.ToString());
            }
        }

        #region 打点
        /// <summary>
        /// uuidCourseware ties together the show dot and the hide dot of one list view.
        /// </summary>
        private string uuidCourseware;
        /// <summary>
        /// Each time the list becomes visible, a new 32-digit GUID is created and sent with the
        /// list-browse dot. When the list hides, the same id is sent again so the two dots pair up.
        /// A hide before any show sends nothing.
        /// </summary>
        private void LargeFile_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                uuidCourseware = Guid.NewGuid().ToString("N");
                GernerMethod.SendDotModel(DotOperaType.浏览_PC端课件列表, new object[] { uuidCourseware });
            }
            else
            {
                if (string.IsNullOrEmpty(uuidCourseware))
                {
                    return;
                }
                GernerMethod.SendDotModel(DotOperaType.浏览_PC端课件列表, new object[] { uuidCourseware });
            }
        }

        /// <summary>
        /// uuidCoursewarePre pairs the show and hide dots of one preview, in the same way as the
        /// list id.
        /// </summary>
        private string uuidCoursewarePre;
        /// <summary>
        /// The preview grid's visibility drives show and hide browse dots that share one id per
        /// showing, as for the list.
        /// </summary>
        private void Gridview_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                uuidCoursewarePre = Guid.NewGuid().ToString("N");
                GernerMethod.SendDotModel(DotOperaType.浏览_PC端课件预览, new object[] { uuidCoursewarePre });
            }
            else
            {
                if (string.IsNullOrEmpty(uuidCoursewarePre))
                {
                    return;
                }
                GernerMethod.SendDotModel(DotOperaType.浏览_PC端课件预览, new object[] { uuidCoursewarePre });
            }
        }
        #endregion

        /// <summary>
        /// 改变类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The radio button's text becomes CurType. The list is filtered by ShowFile and
            // redrawn only when the shared list has models, so a check during startup with an
            // empty list only stores the type.
            RadioButton radio = sender as RadioButton;
            CoursewareGlobal.Instance.CurType = radio.Content.ToString();

            if (CoursewareGlobal.Instance.CoursewareModels.Count <= 0)
            {
                return;
            }
            CoursewareGlobal.Instance.ShowFile(CoursewareGlobal.Instance.CurType);
            largeFile.SetFiles(CoursewareGlobal.Instance.CoursewareModels);
        }

        /// <summary>
        /// The kind of the last previewed file for the open dot, set by PreviewSource; it stays 6
        /// until a file has been previewed.
        /// </summary>
        private int preType = 6;

        /// <summary>
        /// The associated-resource scroll direction: true moves right and false moves left. The
        /// next and previous buttons set it, and Timer_Tick reads it.
        /// </summary>
        private bool isNext = true;
        /// <summary>
        /// The scroll step per timer tick, in pixels. Timer_Tick shrinks it on the last step, and
        /// it is reset to 150 when a scroll ends.
        /// </summary>
        private double offset = 150;
        /// <summary>
        /// 关联资源滚动计时器
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// 已滚动距离
        /// </summary>
        private double count;
        /// <summary>
        /// 切换课件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            // Starts an animated scroll of the associated-resource strip to the right. The timer
            // is created once and shared with BtnPre_Click, and each run covers up to 784 pixels.
            isNext = true;
            if (timer == null)
            {
                timer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(5),
                };
                timer.Tick += Timer_Tick;
            }
            // The interval set here replaces the 5 ms from the initializer, so both buttons use 1
            // ms.
            timer.Interval = TimeSpan.FromMilliseconds(1);
            timer.Start();
        }

        /// <summary>
        /// Each tick scrolls by offset and adds it to count until 784 pixels are covered. With
        /// offset 150, count goes 150, 300, 450, 600 and 750. The next step would pass 784, so
        /// offset shrinks to 34 and count reaches exactly 784. The tick after that stops the timer
        /// and resets count and offset.
        /// </summary>
        private void Timer_Tick(Object sender, EventArgs e)
        {
            if (count >= 784)
            {
                count = 0;
                offset = 150;
                timer.Stop();
                return;
            }
            // Without a scroll viewer, nothing scrolls and count does not grow, so the timer keeps
            // ticking until one is found.
            ScrollViewer curScorllViewer = ControlsTool.FindVisualChild<ScrollViewer>(listFiles, false);
            if (curScorllViewer != null)
            {
                if (count + offset >= 784)
                {
                    offset = 784 - count;
                }
                if (isNext)
                {
                    // Moving right is clamped to 16 pixels short of the scrollable width, the same
                    // 16-pixel margin ScrollView_ScrollChanged uses to disable the next button.
                    if ((curScorllViewer.HorizontalOffset + offset) >= curScorllViewer.ScrollableWidth)
                    {
                        curScorllViewer.ScrollToHorizontalOffset(curScorllViewer.ScrollableWidth - 16);
                    }
                    else
                    {
                        curScorllViewer.ScrollToHorizontalOffset(curScorllViewer.HorizontalOffset + offset);
                    }
                }
                else
                {
                    curScorllViewer.ScrollToHorizontalOffset(curScorllViewer.HorizontalOffset - offset);
                }
                count += offset;
            }
        }

        /// <summary>
        /// Works like BtnNext_Click but scrolls left; when the timer already exists, it keeps
        /// whatever interval was last set.
        /// </summary>
        private void BtnPre_Click(object sender, RoutedEventArgs e)
        {
            isNext = false;
            if (timer == null)
            {
                timer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(1),
                };
                timer.Tick += Timer_Tick;
            }
            timer.Start();
        }

        /// <summary>
        /// Recomputes the arrow buttons on every scroll change, treating each item as 196 pixels
        /// wide. For example, 5 items take 980 pixels; in a viewer 800 wide, 980 &gt; 816, so both
        /// arrows show in 23-pixel columns. Otherwise the previous column collapses and the next
        /// column takes the full 46.
        /// </summary>
        private void ScrollView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer curScorllViewer = sender as ScrollViewer;
            if (curScorllViewer != null)
            {
                btnNext.Visibility = (listFiles.Items.Count * 196) > (curScorllViewer.ActualWidth + 16) ? Visibility.Visible : Visibility.Collapsed;
                btnPre.Visibility = btnNext.Visibility;
                if (btnNext.Visibility == Visibility.Visible)
                {
                    colPre.Width = new GridLength(23);
                    colNext.Width = new GridLength(23);
                }
                else
                {
                    colPre.Width = new GridLength(0);
                    colNext.Width = new GridLength(46);
                }
                // Reaching either end disables the matching arrow and stops any running scroll,
                // resetting count and offset, so the next click starts a fresh 784-pixel run.
                btnPre.IsEnabled = e.HorizontalOffset > 0;
                if (e.HorizontalOffset <= 0)
                {
                    timer?.Stop();
                    count = 0;
                    offset = 150;
                }
                if (curScorllViewer != null)
                {
                    btnNext.IsEnabled = e.HorizontalOffset + 16 < curScorllViewer.ScrollableWidth;
                    if (e.HorizontalOffset + 16 >= curScorllViewer.ScrollableWidth)
                    {
                        timer?.Stop();
                        count = 0;
                        offset = 150;
                    }
                }
            }
        }

        /// <summary>
        /// Any size change reloads the shared models into the large file list.
        /// </summary>
        private void LargeFile_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            largeFile.SetFiles(CoursewareGlobal.Instance.CoursewareModels);
        }

        /// <summary>
        /// Releasing a stylus over the preview grid releases any mouse capture.
        /// </summary>
        private void GridPPT_StylusUp(object sender, StylusEventArgs e)
        {
            Mouse.Capture(null);
        }
    }
}
