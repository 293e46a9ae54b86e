/*
 * Shows one file download as a single popup in the lower-right corner of the screen's work area,
 * with a progress bar, file name and status title. ShowPop opens it for a transfer type and file
 * name. Progress and network-change events from the EventBus then update it on the UI thread, and
 * progress counts only for the file name currently shown. ClosePop or the cancel button closes it.
 * Cancelling also sets IsCancel and raises CancelHandler, and while IsCancel stays true, later
 * ShowPop calls are ignored.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using EventCore;
using Com.Zenvelin.Login.Events;
using Com.Zenvelin.Event;
using Com.Zenvelin.Utils;
using System.Windows.Media;
using System.Windows;
using Com.Zenvelin.Extensions;
using System.Windows.Input;

namespace Com.Zenvelin.Login.UserControls
{
    /// <summary>
    /// DownloadStateNotifyControl.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadStateNotifyControl : Popup, INotifyPropertyChanged
    {
        #region 单例

        private static DownloadStateNotifyControl instance;

        /// <summary>
        /// Lazily creates the one instance through Application.Current.Dispatcher.Invoke, so the
        /// popup is always built on the UI thread even when the first caller is a worker thread.
        /// </summary>
        public static DownloadStateNotifyControl Instacne
        {
            get
            {
                if (instance == null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        instance = new DownloadStateNotifyControl();
                    });
                }
                return instance;
            }
        }

        #endregion 单例

        /// <summary>
        /// Once true, ShowPop returns without showing anything; nothing in this class sets it back
        /// to false.
        /// </summary>
        public bool IsCancel
        {
            get; set;
        }
        /// <summary>
        /// Id passed to ShowPop and handed back, with the file name, to CancelHandler when the user
        /// cancels.
        /// </summary>
        public long CurDownFileID;
        public event Action<string, long> CancelHandler;

        private string fileName;
        /// <summary>
        /// Set by ShowPop and cleared only by ClosePop, so a second ShowPop is ignored until
        /// ClosePop runs. BtnClose hides the popup but leaves this true.
        /// </summary>
        private bool hasShowed;
        /// <summary>
        /// Transfer type from the last ShowPop; ClosePop compares against it, and the
        /// network-recovery path reuses it to restore the title.
        /// </summary>
        private int _type;

        /// <summary>
        /// 是否触发网络异常状态
        /// </summary>
        private bool isNetError;

        private Brush fileTypeBrush;

        #region 属性变更通知

        /// <summary>
        /// Recomputed from the current file name on every read: ".ppt"/".pptx" gives the blue
        /// brush, and other extensions give the red one.
        /// </summary>
        public Brush FileTypeBrush
        {
            get
            {
                if (IsFileDoc(fileName) || IsFilePdf(fileName))
                {
                    fileTypeBrush = (Brush)SR.GetValue("Brushes.Rainbow.Red");
                }
                else if (IsFilePPT(fileName))
                {
                    fileTypeBrush = (Brush)SR.GetValue("Brushes.Rainbow.Blue");
                }
                else
                {
                    fileTypeBrush = (Brush)SR.GetValue("Brushes.Rainbow.Red");
                }
                return fileTypeBrush;
            }
            set
            {
                fileTypeBrush = value;
                this.RaisePropertyChanged("FileTypeBrush");
            }
        }

        private bool netError;

        /// <summary>
        /// Besides storing the flag, the setter queues a UI-thread update that disables the
        /// progress bar and greys the percentage text on error, or enables the bar and uses the
        /// brand colour on recovery.
        /// </summary>
        public bool NetError
        {
            get
            {
                return netError;
            }

            set
            {
                netError = value;
                if (netError)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ProBar.IsEnabled = false;
                        proText.Foreground = (Brush)SR.GetValue("Brushes.Disabled");
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ProBar.IsEnabled = true;
                        proText.Foreground = (Brush)SR.GetValue("Brushes.Brand.Main");
                    }));
                }

                this.RaisePropertyChanged("NetError");
                this.RaisePropertyChanged("ProgressForground");
            }
        }

        #endregion 属性变更通知

        public event PropertyChangedEventHandler PropertyChanged;

        private DownloadStateNotifyControl()
        {
            this.InitializeComponent();
            this.InitEvent();
            // Binds the XAML to this object's own properties such as FileTypeBrush and NetError.
            this.DataContext = this;
            this.StylusDown += DownloadStateNotifyControl_StylusDown;
        }

        private void DownloadStateNotifyControl_StylusDown(object sender, StylusDownEventArgs e)
        {
            LogUtil.Log.Debug(string.Format("DownloadStateNotifyControl_StylusDown {0} {1} {2} ", btn_OK.IsEnabled, btn_OK.IsHitTestVisible, Mouse.Captured));
        }

        /// <summary>
        /// Runs once from the private constructor, so the single instance subscribes to each event
        /// type once.
        /// </summary>
        private void InitEvent()
        {
            EventBus.Instance.Register<TransferFileProgressEventData>(ReportProgress);

            EventBus.GetInstance().Register<NetChangedEventData>(this.EventBusHandler);
        }

        private void EventBusHandler(object sender, IEventData eventData)
        {
            var e = eventData as NetChangedEventData;
            if (e != null)
            {
                // On error the title is replaced by the network-error text. On recovery
                // SetActionTitle rebuilds the normal title from the remembered _type and fileName.
                if (e.IsError)
                {
                    this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        txtDownload.Text = SR.GetValue("Login.DownloadingNetError")?.ToString() ?? "";

                        ProBar.IsEnabled = false;
                    }));
                }
                else
                {
                    SetActionTitle(_type, fileName);
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ProBar.IsEnabled = true;
                    }));
                }

                NetError = e.IsError;
                LogUtil.Log.Debug(string.Format("NetChange:{0}", NetError));
            }
        }

        private void ReportProgress(object sender, IEventData eventData)
        {
            // Progress events that arrive while the popup is closed are dropped, so the bar is not
            // moved for a hidden transfer.
            if (!this.IsOpen)
            {
                return;
            }

            var data = eventData as TransferFileProgressEventData;
            if (data != null && data.FileName == this.fileName)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // ProgressValue is a fraction scaled to a whole percentage, e.g. 0.456 becomes
                    // 45.6 and rounds to 46.
                    ProBar.Value = Math.Round(data.ProgressValue * 100, 0);
                }));
            }
        }

        private void SetPosition()
        {
            DependencyObject owner;
            // Uses the size of the popup's root visual to anchor it 12 units from the right and
            // bottom of the work area, e.g. a work area 1920 wide and a popup 300 wide give a
            // horizontal offset of 1608.
            if (grdContent.TryFindPopupRoot(out owner))
            {
                FrameworkElement view = owner as FrameworkElement;
                double width = SystemParameters.WorkArea.Width;
                double height = SystemParameters.WorkArea.Height;
                this.HorizontalOffset = width - view.ActualWidth - 12;
                this.VerticalOffset = height - view.ActualHeight - 12;
            }
        }

        private bool IsFilePdf(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            string ext = System.IO.Path.GetExtension(path).ToLower();
            return ext == ".pdf";
        }

        private bool IsFileDoc(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            string ext = System.IO.Path.GetExtension(path).ToLower();
            return ext == ".doc" || ext == ".docx";
        }

        private bool IsFilePPT(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return true;
            }
            string ext = System.IO.Path.GetExtension(path).ToLower();
            return ext == ".ppt" || ext == ".pptx";
        }

        public void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Uses Dispatcher.Invoke, which blocks, so the title, file name, id and open state are all
        /// set before the call returns. The title itself is queued with BeginInvoke inside
        /// SetActionTitle.
        /// </summary>
        public void ShowPop(int type, string fileName, long pptFileID)
        {
            if (hasShowed || IsCancel)
            {
                return;
            }


            _type = type;

            this.Dispatcher.Invoke(new Action(() =>
            {
                SetActionTitle(type, fileName);
                txtFileName.Text = fileName;
                this.fileName = fileName;
                this.IsOpen = true;
                this.hasShowed = true;
                this.CurDownFileID = pptFileID;
            }));
        }

        /// <summary>
        /// Type 0 picks between two cloud-download texts by whether the file has a PowerPoint
        /// extension, and type 1 shows the TCP text. Any other type leaves the current text
        /// unchanged.
        /// </summary>
        private void SetActionTitle(int type, string fileName)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (type)
                {
                    case 0:
                        if (IsFilePPT(fileName))
                        {
                            txtDownload.Text = SR.GetValue("Login.DownloadingFromCloud")?.ToString() ?? "";
                        }
                        else
                        {
                            txtDownload.Text = SR.GetValue("Login.DownloadingFileFromCLoud")?.ToString() ?? "";
                        }
                        break;
                    case 1:
                        txtDownload.Text = SR.GetValue("Login.DownloadingFromTCP")?.ToString() ?? "";
                        break;
                }
            }));
        }

        /// <summary>
        /// Closes only when the type matches the one the popup was opened with, or when type is -1,
        /// which closes it for any type. Clearing hasShowed and zeroing the bar let the next
        /// ShowPop start fresh.
        /// </summary>
        public void ClosePop(int type)
        {
            if (type == _type || type == -1)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        IsOpen = false;
                        hasShowed = false;
                        ProBar.Value = 0;
                    }
                    catch (Exception acc)
                    {
                        LogUtil.Log.Error(acc);
                    }
                }));
            }
        }


        private void BtnCancle(object sender, RoutedEventArgs e)
        {
            // IsCancel is set before closing so that any ShowPop arriving afterwards is ignored.
            // fileName is not cleared by ClosePop, so the handler still receives the cancelled
            // file's name and id.
            IsCancel = true;
            ClosePop(-1);
            if (CancelHandler != null)
            {
                CancelHandler(fileName, CurDownFileID);
            }
        }



        protected override void OnOpened(EventArgs e)
        {
            SetPosition();
            // Shortens long names only when the rendered text is wider than 320. It keeps the
            // first 20 and last 8 characters around "...", so a 40-character name becomes 31
            // characters and still shows its extension.
            if (txtFileName.ActualWidth > 320 && fileName.Length > 20)
            {
                string temp = fileName.Substring(0, 20) + "..." + fileName.Substring(fileName.Length - 8);
                txtFileName.Text = temp;
            }
            base.OnOpened(e);
        }

        /// <summary>
        /// Only hides the popup. Unlike ClosePop it leaves hasShowed and the progress value as they
        /// are.
        /// </summary>
        private void BtnClose(object sender, RoutedEventArgs e)
        {
            this.IsOpen = false;
        }
    }

}
