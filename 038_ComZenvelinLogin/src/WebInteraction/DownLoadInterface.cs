using Com.Zenvelin.Event;
using Com.Zenvelin.Utils;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace Com.Zenvelin.Login.WebInteraction
{
    /// <summary>
    /// 下载一个文件到指定目录，下载完后校验MD5。
    /// DownloadFileCompleted的sender为文件全路径；成功时UserState为CompleteStatus.SUCCESS，失败或取消时Cancelled为true并带Error
    /// </summary>
    public class DownLoadInterface : LogObject
    {
        private readonly string url;
        private readonly string folder;
        private readonly string md5;
        private WebClient client;
        private string fileName;
        private bool isStopped;

        public DownLoadInterface(string url, string folder, string md5)
        {
            this.url = url;
            this.folder = folder;
            this.md5 = md5;
        }

        /// <summary>
        /// 升级包版本，未设置FileName时文件名为 update_V{UpVersion}.exe
        /// </summary>
        public string UpVersion { get; set; }

        public string FileName
        {
            get { return string.IsNullOrEmpty(fileName) ? string.Format("update_V{0}.exe", UpVersion) : fileName; }
            set { fileName = value; }
        }

        public string FullPath => Path.Combine(folder, FileName);

        public event EventHandler<MyProgressChangedEventArgs> DownloadProgressChanged;

        public event AsyncCompletedEventHandler DownloadFileCompleted;

        public void StartDown()
        {
            if (client != null)
            {
                return;
            }
            isStopped = false;
            try
            {
                Directory.CreateDirectory(folder);
                client = new WebClient();
                client.DownloadProgressChanged += Client_DownloadProgressChanged;
                client.DownloadFileCompleted += Client_DownloadFileCompleted;
                Log.Info("StartDown: " + url + " -> " + FullPath);
                client.DownloadFileAsync(new Uri(url), FullPath + ".tmp");
            }
            catch (Exception ex)
            {
                Log.Error("StartDown", ex);
                Completed(ex);
            }
        }

        public void Stop()
        {
            isStopped = true;
            if (client != null)
            {
                client.CancelAsync();
            }
        }

        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (e.TotalBytesToReceive > 0)
            {
                DownloadProgressChanged?.Invoke(FullPath, new MyProgressChangedEventArgs(e.BytesReceived, e.TotalBytesToReceive));
            }
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            string tempFile = FullPath + ".tmp";
            Exception error = e.Error;
            try
            {
                if (error == null && (e.Cancelled || isStopped))
                {
                    error = new OperationCanceledException("下载已取消");
                }
                if (error == null && !string.IsNullOrEmpty(md5)
                    && !string.Equals(MD5Util.GetMD5StringFromFile(tempFile), md5, StringComparison.OrdinalIgnoreCase))
                {
                    error = new InvalidDataException("文件校验失败");
                }
                if (error == null)
                {
                    if (File.Exists(FullPath))
                    {
                        File.Delete(FullPath);
                    }
                    File.Move(tempFile, FullPath);
                }
                else if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            client.Dispose();
            client = null;
            Completed(error);
        }

        private void Completed(Exception error)
        {
            if (error != null)
            {
                Log.Error("DownloadFileCompleted: " + url, error);
            }
            DownloadFileCompleted?.Invoke(FullPath, new AsyncCompletedEventArgs(error, error != null, error == null ? (object)CompleteStatus.SUCCESS : null));
        }
    }
}
