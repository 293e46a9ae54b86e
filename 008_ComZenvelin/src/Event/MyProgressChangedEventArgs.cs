/*
 * Carries download progress as raw byte counts next to the whole percentage that
 * ProgressChangedEventArgs already exposes, so handlers can show both; no user state is passed to
 * the base.
 */
using System.ComponentModel;

namespace Com.Zenvelin.Event
{
    /// <summary>
    /// 显示更多的进度条信息 bytes,totalBytes
    /// </summary>
    public class MyProgressChangedEventArgs : ProgressChangedEventArgs
    {
        public static readonly new MyProgressChangedEventArgs Empty;

        private long bytes;

        /// <summary>
        /// 已经下载的字节数
        /// </summary>
        public long Bytes { get { return bytes; } }

        private long totalBytes;

        /// <summary>
        /// 总下载的字节数
        /// </summary>
        public long TotalBytes { get { return totalBytes; } }

        /// <summary>
        /// 初始化进度条信息
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="totalBytes"></param>
        public MyProgressChangedEventArgs(long bytes, long totalBytes) :
            base((int)(bytes * 100.0 / totalBytes), null)
        {
            // ProgressPercentage is set by the base call: 512 of 2048 bytes gives (int)(51200.0 /
            // 2048) = 25, and the cast truncates, so 2047 of 2048 gives 99.
            this.bytes = bytes;
            this.totalBytes = totalBytes;
        }
    }
}
