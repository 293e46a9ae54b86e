using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.Events;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.MsgCore;
using EventCore;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// 我的资源(云盘)模块的内容：上传/新建与多选操作的工具栏、搜索框和文件列表 FileListContent。
    /// 列表经 FindVisualParent 找到本控件，用到 btnNew、popNew、wpMore、wpUploadNew、txtSearch 与 gridDataNetError
    /// </summary>
    public partial class MyFileListControl : UserControl, IDisposable
    {
        private readonly CloudFileModels cloudFileModels;

        public MyFileListControl()
        {
            InitializeComponent();
            cloudFileModels = new CloudFileModels { Control = this };
            DataContext = cloudFileModels;

            popNew.Opened += fileListContent.PopupOpen;
            btnNewDir.Click += fileListContent.BtnNewDirLv_Click;
            btnNewFile.Click += fileListContent.BtnNewFile_Click;
            btnDownLoadMore.Click += fileListContent.BtnDownLoad_Click;
            btnMoveToMore.Click += fileListContent.BtnMoveTo_Click;
            btnDeleteMore.Click += fileListContent.BtnDelete_Click;
            Crumb.Follow(fileListContent.breadPath);
        }

        /// <summary>
        /// 模块 Init 时订阅：上传/下载完成、保存PPT到云盘(20)、跳转我的资源(19)
        /// </summary>
        public void InitEvent()
        {
            EventBus.GetInstance().Register<DownloadSuccessEventData>(fileListContent.DownloadSuccessEvent);
            EventBus.GetInstance().Register<UploadSuccessEventData>(fileListContent.UploadSuccessEvent);
            EventBus.GetInstance().Register(ModuleMsgType.SavePPTToCloud, fileListContent.UploadPPTSaveToCloud);
            EventBus.GetInstance().Register(ModuleMsgType.CloudGoToMySource, fileListContent.GoToMyResource);
        }

        /// <summary>
        /// 模块 UnInit 时取消订阅
        /// </summary>
        public void UnInitEvent()
        {
            EventBus.GetInstance().UnRegister<DownloadSuccessEventData>(fileListContent.DownloadSuccessEvent);
            EventBus.GetInstance().UnRegister<UploadSuccessEventData>(fileListContent.UploadSuccessEvent);
            EventBus.GetInstance().UnRegister(ModuleMsgType.SavePPTToCloud, fileListContent.UploadPPTSaveToCloud);
            EventBus.GetInstance().UnRegister(ModuleMsgType.CloudGoToMySource, fileListContent.GoToMyResource);
        }

        /// <summary>
        /// 令牌到位(登录后)：建好根目录的面包屑，开始定时同步云端文件。CloudModule 在事件总线的线程上调用
        /// </summary>
        public void StartTimerByTokenChanged()
        {
            Dispatcher.Invoke(() =>
            {
                if (fileListContent.CrumbPaths.Count == 0)
                {
                    fileListContent.CrumbPaths.Add(new Crumb { Address = "我的课件", BindingData = new CloudFileModel { Id = 0, Name = "我的课件", IsDir = true, ParentId = -1 } });
                    fileListContent.CrumbPaths.Add(new Crumb { Address = "...", BindingData = new CloudFileModel { Name = "", IsDir = true }, IsVisibility = false });
                    fileListContent.breadPath.ItemsSource = fileListContent.CrumbPaths;
                    fileListContent.breadPath.SelectedIndex = 0;
                }
                fileListContent.InitTimer();
            });
        }

        /// <summary>
        /// 退出登录：停止同步，清空上一个用户的文件。CloudModule 在事件总线的线程上调用
        /// </summary>
        public void LoginOut()
        {
            Dispatcher.Invoke(() =>
            {
                fileListContent.UnInitTimer();
                fileListContent.LoginOut();
                CloudGlobal.Instance.CloudFileModels.Clear();
                CloudGlobal.Instance.ShowFileModels.Clear();
                CloudGlobal.Instance.AllModels.Clear();
                txtSearch.Text = "";
            });
        }

        /// <summary>
        /// 搜索框内容变化：有内容时在全部文件中按名称查找，清空时回到当前目录
        /// </summary>
        public void SearchModel()
        {
            string text = txtSearch.Text;
            bool isSearch = !string.IsNullOrEmpty(text);
            fileListContent.breadPath.Visibility = isSearch ? Visibility.Collapsed : Visibility.Visible;
            btnNew.Visibility = isSearch ? Visibility.Collapsed : Visibility.Visible;
            btnUpload.Visibility = isSearch ? Visibility.Collapsed : Visibility.Visible;
            fileListContent.popLVMouseRightDown.IsEnabled = !isSearch;
            if (isSearch)
            {
                fileListContent.btnBack.IsEnabled = true;
                CloudGlobal.Instance.CloudFileModels.Clear();
                foreach (CloudFileModel model in CloudGlobal.Instance.AllModels.ToList().Where(m => m.Name.Contains(text)))
                {
                    CloudGlobal.Instance.CloudFileModels.Add(model);
                }
                fileListContent.ShowFileType(fileListContent.cbxFileType.SelectedIndex);
            }
            else
            {
                fileListContent.tbSearch.Text = "";
                fileListContent.ReflesUI();
            }
        }

        /// <summary>
        /// 主窗口拖动时先隐藏(0)再显示(1)弹出菜单
        /// </summary>
        public void SetPopupHide(double opacity)
        {
            foreach (Popup popup in new[] { popNew, fileListContent.popFileOperate, fileListContent.popLVMouseRightDown })
            {
                if (popup.Child != null)
                {
                    popup.Child.Opacity = opacity;
                }
            }
        }

        /// <summary>
        /// 本控件与主窗口转发的按键(处理过的标记 Handled，主窗口不再转发)：Ctrl+C 复制、Ctrl+V 粘贴、Delete 删除选中的文件
        /// </summary>
        public void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.OriginalSource is TextBox)
            {
                return;
            }
            bool isSelect = CloudGlobal.Instance.CloudFileModels.IsSelecting;
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.C && isSelect)
            {
                fileListContent.BtnCopy_Click(sender, e);
                e.Handled = true;
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.V && fileListContent.btnPasteLv.IsEnabled && string.IsNullOrEmpty(txtSearch.Text))
            {
                fileListContent.btnPasteLv.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                e.Handled = true;
            }
            else if (e.Key == Key.Delete && isSelect)
            {
                btnDeleteMore.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                e.Handled = true;
            }
        }

        private void BtnUpload_Click(object sender, RoutedEventArgs e)
        {
            if (fileListContent.CrumbPaths.Count == 0)
            {
                return;
            }
            var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true };
            if (dialog.ShowDialog(Window.GetWindow(this)) == true)
            {
                var parentModel = fileListContent.CrumbPaths[fileListContent.breadPath.SelectedIndex].BindingData as CloudFileModel;
                fileListContent.UploadInit(dialog.FileNames, false, true, parentModel);
            }
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            popNew.IsOpen = !popNew.IsOpen;
        }

        /// <summary>
        /// 切到其他模块时收起弹出菜单、停止滚动条计时
        /// </summary>
        public void Dispose()
        {
            popNew.IsOpen = false;
            fileListContent.popFileOperate.IsOpen = false;
            fileListContent.popLVMouseRightDown.IsOpen = false;
            fileListContent.UnInitScrollTimer();
        }
    }
}
