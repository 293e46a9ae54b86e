/*
 * Supports the cloud drive view, which it serves through CloudGlobal.Instance: the file list shown
 * is the shared global collection. It also keeps counters for selection, dragging and uploads.
 * Setting the search text runs the search on the attached list control, and the upload counters
 * decide whether the upload list is shown.
 */
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.UIControl;
using System.Collections.ObjectModel;

namespace Com.Zenvelin.Cloud.ViewModels
{
    /// <summary>
    /// 云盘视图模型
    /// </summary>
    public class CloudFileModels : NotifyObject
    {
        /// <summary>
        /// 显示云端的文档集合
        /// </summary>
        public ObservableCollection<CloudFileModel> CloudFileContents
        {
            // Returns the shared global collection itself, not a copy, so changes made anywhere to
            // that collection appear in this view.
            get { return Global.CloudFileModels; }
        }

        /// <summary>
        /// 全局数据
        /// </summary>
        public CloudGlobal Global
        {
            get { return CloudGlobal.Instance; }
        }

        /// <summary>
        /// 特殊字符
        /// </summary>
        private bool isEnterSpecilWord;
        /// <summary>
        /// Stores the flag and raises its notice, with no other effect.
        /// </summary>
        public bool IsEnterSpecilWord
        {
            get { return isEnterSpecilWord; }
            set { isEnterSpecilWord = value; RaisePropertyChanged("IsEnterSpecilWord"); }
        }

        private string selectNum;

        /// <summary>
        /// 选中数量
        /// </summary>
        public string SelectNum
        {
            get { return selectNum; }
            set { selectNum = value; RaisePropertyChanged("SelectNum"); }
        }

        /// <summary>
        ///  拖拽项目总计数量
        /// </summary>
        private int _dropingNum;
        public int DropingNum
        {
            get
            {
                return _dropingNum;
            }

            set
            {
                _dropingNum = value;
                RaisePropertyChanged("DropingNum");
            }
        }

        /// <summary>
        /// The model chosen while dragging; assigning the same reference again raises no notice.
        /// </summary>
        private CloudFileModel _dropChooseModel;
        public CloudFileModel DropChooseModel
        {
            get
            {
                return _dropChooseModel;
            }
            set
            {
                if (_dropChooseModel != value)
                {
                    _dropChooseModel = value;
                    RaisePropertyChanged("DropChooseModel");
                }

            }
        }

        private int uploadSuccessCount;
        private int uploadCount;
        private string searchString;

        /// <summary>
        /// 已成功上传的文件数量
        /// </summary>
        public int UploadSuccessCount
        {
            get { return uploadSuccessCount; }
            // Each change also raises IsShowUploadList, because that value is computed from this
            // counter and UploadCount.
            set { uploadSuccessCount = value; RaisePropertyChanged("UploadSuccessCount"); RaisePropertyChanged("IsShowUploadList"); }
        }

        /// <summary>
        /// 要上传的文件总数量
        /// </summary>
        public int UploadCount
        {
            get { return uploadCount; }
            set { uploadCount = value; RaisePropertyChanged("UploadCount"); RaisePropertyChanged("IsShowUploadList"); }
        }

        /// <summary>
        /// 搜索框内容
        /// </summary>
        public string SearchString
        {
            get { return searchString; }
            // The search runs on every assignment, even an unchanged one, and only when a list
            // control is attached; with no control the text is only stored.
            set { searchString = value; RaisePropertyChanged("SearchString"); if (Control != null) { Control.SearchModel(); } }
        }

        /// <summary>
        /// 文件列表控件
        /// </summary>
        public MyFileListControl Control { get; set; }


        /// <summary>
        /// 有上传文件在，并且并未完成时，显示上传列表，否则隐藏还原大小
        /// </summary>
        public bool IsShowUploadList
        {
            get
            {
                // Shown only while some uploads remain, for example 2 of 5 gives true, 5 of 5
                // gives false, and 0 of 0 gives false.
                return uploadSuccessCount < uploadCount && uploadCount > 0;
            }
        }



    }
}
