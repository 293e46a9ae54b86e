/*
 * Carries the outcome of a chunked download to event subscribers: the file model handed in by the
 * downloader and a ResultBase<string> whose Success flag tells whether the parts were merged. The
 * same type is raised when a download fails, with Success set to false.
 */
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.Web.Model;
using EventCore;
using System;

namespace Com.Zenvelin.DocumentsShow.Events
{
    /// <summary>
    /// 文件下载成功通知事件
    /// </summary>
    class DownloadSuccessEventData : EventData
    {
        /// <summary>
        /// 文件信息
        /// </summary>
        public CloudFileModel FileModel
        {
            get
            {
                return fileModel;
            }
            set
            {
                fileModel = value;
            }
        }
        /// <summary>
        /// 返回结果
        /// </summary>
        public ResultBase<string> Result
        {
            get
            {
                return result;
            }
            set
            {
                result = value;
            }
        }

        private CloudFileModel fileModel;

        private ResultBase<string> result;

        #region 构造方法
        /// <summary>
        /// 构造方法
        /// </summary>
        public DownloadSuccessEventData() { }
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="fileModel"></param>
        /// <param name="resultBase"></param>
        public DownloadSuccessEventData(Object fileModel,ResultBase<string> resultBase):this(fileModel,resultBase,null,null) { }
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="fileModel"></param>
        /// <param name="resultBase"></param>
        /// <param name="sender"></param>
        /// <param name="target"></param>
        public DownloadSuccessEventData(Object fileModel, ResultBase<string> resultBase,Object sender, Object target):base(sender,target)
        {
            // The as cast leaves FileModel null when the argument is null or not a CloudFileModel.
            // MateWebInterfaces passes its fileModel object through unchanged, so subscribers only
            // see a model if the caller supplied a CloudFileModel.
            FileModel = fileModel as CloudFileModel;
            Result = resultBase;
        }
        #endregion
    }
}
