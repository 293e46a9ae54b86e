using Com.Zenvelin.Cloud.ViewModels;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// File_DropIn(FileListContent.DropInAndUploadEvents)用到的两个方法
    /// </summary>
    public partial class FileListContent
    {
        /// <summary>
        /// 从外部拖入的文件/文件夹上传到 parentModel(在工作线程里调用)
        /// </summary>
        private void SendUploadInitCollection(object file, CloudFileModel parentModel)
        {
            string[] fileNames = file as string[];
            if (fileNames == null || parentModel == null)
            {
                return;
            }
            UploadInit(fileNames, false, true, parentModel, true);
        }

        /// <summary>
        /// 列表内拖到文件夹上却没有多选列表：不移动，只还原拖拽状态
        /// </summary>
        private void HandleNoSelectedList()
        {
            ResetItemisDroping();
        }
    }
}
