using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.Web.Model;
using EventCore;

namespace Com.Zenvelin.Courseware.Events
{
    /// <summary>
    /// 课件分片下载结束（成功、失败或取消）的事件；取消时 Result 为 null、FilePath 为空
    /// </summary>
    public class DownloadCoursewareFileSuccessEventData : EventData
    {
        public DownloadCoursewareFileSuccessEventData(object fileModel, ResultBase<string> result, string filePath)
        {
            FileModel = fileModel as CoursewareModel;
            Result = result;
            FilePath = filePath;
        }

        /// <summary>
        /// 下载的课件
        /// </summary>
        public CoursewareModel FileModel { get; }

        /// <summary>
        /// 下载结果
        /// </summary>
        public ResultBase<string> Result { get; }

        /// <summary>
        /// 下载到的文件路径
        /// </summary>
        public string FilePath { get; }
    }
}
