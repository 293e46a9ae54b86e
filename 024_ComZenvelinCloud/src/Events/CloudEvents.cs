/*
 * Two event payloads derived from EventCore.EventData, each carrying a file model, a server result
 * and a local path for a finished download or upload.
 */
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Web.Model;

namespace Com.Zenvelin.Cloud.Events
{
    class DownloadSuccessEventData : EventCore.EventData
    {
        private CloudFileModel fileModel;
        private ResultBase<string> result;

        public CloudFileModel FileModel
        {
            get { return fileModel; }
            set { fileModel = value; }
        }

        public ResultBase<string> Result
        {
            get { return result; }
            set { result = value; }
        }

        /// <summary>
        /// Defaults to an empty string, not null, when the parameterless constructor is used.
        /// </summary>
        public string DownLoadPath = "";

        public DownloadSuccessEventData() { }

        public DownloadSuccessEventData(object fileModel, ResultBase<string> resultBase, string downLoadPath = "")
        {
            // The as cast gives null when the argument is not a CloudFileModel instead of
            // throwing, so subscribers must check FileModel.
            FileModel = fileModel as CloudFileModel;
            Result = resultBase;
            DownLoadPath = downLoadPath;
        }
    }

    class UploadSuccessEventData : EventCore.EventData
    {
        private ResultBase<CloudFileModel> result;

        private CloudFileModel fileModel;

        private string fileTempPath;

        /// <summary>
        /// Has no setter, so only the three-argument constructor can fill it; the parameterless
        /// constructor leaves it null.
        /// </summary>
        public ResultBase<CloudFileModel> Result
        {
            get { return result; }
        }

        public CloudFileModel FileModel
        {
            get { return fileModel; }
            set { fileModel = value; }
        }

        public string FileTempPath
        {
            get { return fileTempPath; }
            set { fileTempPath = value; }
        }

        public UploadSuccessEventData() { }

        public UploadSuccessEventData(ResultBase<CloudFileModel> result, object fileModel, string fileTemp)
        {
            this.result = result;
            this.FileModel = fileModel as CloudFileModel;
            FileTempPath = fileTemp;
        }
    }
}
