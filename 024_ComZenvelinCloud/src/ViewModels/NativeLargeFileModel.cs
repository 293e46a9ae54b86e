using System.Collections.ObjectModel;

namespace Com.Zenvelin.Cloud.ViewModels
{
    /// <summary>
    /// 本地文件列表(NativeLargeFileList)的数据模型：列表显示 CurPages 的全部文件，
    /// 按每项宽高算出的行列数记下当前滚到的第一项
    /// </summary>
    public class NativeLargeFileModel : NotifyObject
    {
        private ObservableCollection<NativeFileModel> curPages = new ObservableCollection<NativeFileModel>();
        /// <summary>
        /// 当前目录的文件
        /// </summary>
        public ObservableCollection<NativeFileModel> CurPages
        {
            get { return curPages; }
            set
            {
                curPages = value ?? new ObservableCollection<NativeFileModel>();
                showIndex = 0;
                RaisePropertyChanged("CurPages");
            }
        }

        public double ItemWidth { get; set; } = double.PositiveInfinity;

        public double ItemHeight { get; set; } = double.NaN;

        /// <summary>
        /// 可见行数
        /// </summary>
        public int RowItem { get; set; }

        /// <summary>
        /// 每行项数
        /// </summary>
        public int ColItem { get; set; }

        private int showIndex;
        /// <summary>
        /// 可见的第一项的序号
        /// </summary>
        public int ShowIndex
        {
            get { return showIndex; }
        }

        private int selectIndex;
        public int SelectIndex
        {
            get { return selectIndex; }
            set { selectIndex = value; RaisePropertyChanged("SelectIndex"); }
        }

        /// <summary>
        /// 滚到第 rowIndex 行
        /// </summary>
        public void ScrollToLine(int rowIndex)
        {
            showIndex = System.Math.Max(0, System.Math.Min(rowIndex * System.Math.Max(1, ColItem), curPages.Count - 1));
        }
    }
}
