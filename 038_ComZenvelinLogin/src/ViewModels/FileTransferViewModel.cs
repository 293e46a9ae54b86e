using System;

namespace Com.Zenvelin.Login.ViewModels
{
    /// <summary>
    /// 文件传输进度窗口
    /// </summary>
    public class FileTransferViewModel : NotifyObject
    {
        private int port;
        private DateTime beginTime;
        private DateTime endTime;
        private bool isCompleted;

        public string IP { get; set; }

        public string IPAddress { get; set; }

        public string FileName { get; set; }

        public long FileSize { get; set; }

        public int Port { get => port; set => Update(ref port, value); }

        public DateTime BeginTime { get => beginTime; set => Update(ref beginTime, value); }

        public DateTime EndTime { get => endTime; set => Update(ref endTime, value); }

        public bool IsCompleted { get => isCompleted; set => Update(ref isCompleted, value); }
    }
}
