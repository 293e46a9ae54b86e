/*
 * Receives one file over an accepted TCP connection and writes it under the temporary file
 * directory. A task is built with the expected name and size, and OnConnected is then given the
 * accepted socket. OnConnected sets keep-alive and starts an asynchronous receive loop that reuses
 * one 1 MiB buffer. Each chunk is written to a file opened on the first chunk, and a progress
 * fraction is published on the event bus; the file counts as complete once the bytes received
 * equal the announced size. When the peer closes, a receive fails or an error is thrown, the task
 * disposes its resources, deletes an unfinished file and removes itself from FileTransferServer.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Events;
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.Login.Windows;
using Com.Zenvelin.Utils;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows;

namespace Com.Zenvelin.Net
{
    /// <summary>
    /// 文件传输任务
    /// </summary>
    public class FileTransferTask : IDisposable
    {
        /// <summary>
        /// 请求ID
        /// </summary>
        public long RequestId { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; }

        private Socket _server;

        private Socket _client;

        private FileStream _stream;

        private SocketAsyncEventArgs _ioEventArgs;

        private long _fileSize;

        private string _filePath;

        private long _rcvLength;

        private bool _isCompleted;

        private bool _isShowProgress;

        private FileTransferViewModel _viewmodel;

        public FileTransferTask(Socket server, long requestId, string fileName, long fileSize)
        {
            _server = server;
            FileName = fileName;
            _fileSize = fileSize;
            RequestId = requestId;
            _filePath = ResolveFilePath(fileName);
        }

        /// <summary>
        /// Returns the full path only if it lies inside the base directory, and null otherwise.
        /// Example: with base C:\tmp, the name ..\a.txt resolves to C:\a.txt, which lacks the
        /// prefix C:\tmp\ and gives null. A rooted name replaces the base in Path.Combine and is
        /// rejected in the same way.
        /// </summary>
        private static string ResolveFilePath(string fileName)
        {
            string baseDir = string.IsNullOrEmpty(Constants.TcpTempFileDirPath)
                ? Directory.GetCurrentDirectory()
                : Path.GetFullPath(Constants.TcpTempFileDirPath);
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            // The trailing separator keeps a sibling such as C:\tmp2 from passing as inside
            // C:\tmp.
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        public void OnConnected(Socket client)
        {
            _client = client;
            // The keep-alive settings from GetKeepAliveData let a dead peer surface as a failed
            // receive rather than a receive that waits with no end.
            _client.IOControl(IOControlCode.KeepAliveValues, GetKeepAliveData(), null);
            _client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            if (_isShowProgress)
            {
                ShowFileTransferWindow();
            }
            // The event args and their buffer are created once and reused for every receive on
            // this task.
            if (_ioEventArgs == null)
            {
                _ioEventArgs = new SocketAsyncEventArgs();
                _ioEventArgs.Completed += IO_Completed;
                _ioEventArgs.SetBuffer(new byte[1024 * 1024], 0, 1024 * 1024);//设置收发缓冲区  

            }
            _ioEventArgs.AcceptSocket = null;
            LogUtil.Log.Debug("FileTransferServer 准备接受数据");
            // ReceiveAsync returns false when it completes at once; Completed is then not raised,
            // so the result has to be handled here.
            if (!_client.ReceiveAsync(_ioEventArgs))
                OnReceived(_ioEventArgs);
        }

        /// <summary>
        /// Only receives are ever started on these event args, so any other completed operation is
        /// treated as an error.
        /// </summary>
        private void IO_Completed(object sender, SocketAsyncEventArgs e)
        {
            if (e.LastOperation == SocketAsyncOperation.Receive)
                OnReceived(e);
            else
                throw new ArgumentException("The last operation completed on the socket was not a receive or send.");
        }

        /// <summary>
        /// Zero bytes or a socket error means the peer closed or the connection failed, and the
        /// task shuts down. Otherwise the chunk is written and the next receive is started on the
        /// same args.
        /// </summary>
        private void OnReceived(SocketAsyncEventArgs e)
        {

            try
            {
                if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
                {
                    byte[] data = new byte[e.BytesTransferred];

                    Array.Copy(e.Buffer, e.Offset, data, 0, e.BytesTransferred);

                    // The file is opened on the first chunk with FileMode.Create, so an existing
                    // file of the same name is overwritten. A name that ResolveFilePath rejected
                    // throws here, and the catch below turns that into a disconnect.
                    if (_stream == null)
                    {
                        if (_isShowProgress)
                        {
                            if (_server != null)
                            {
                                _viewmodel.Port = (_server.LocalEndPoint as IPEndPoint).Port;
                            }
                            _viewmodel.BeginTime = DateTime.Now;
                        }
                        if (_filePath == null)
                        {
                            throw new IOException("File name " + FileName + " is not inside the temporary file directory.");
                        }
                        _stream = new FileStream(_filePath, FileMode.Create, FileAccess.Write);
                    }
                    //写入本地文件  
                    _stream.Write(data, 0, e.BytesTransferred);
                    _rcvLength += e.BytesTransferred;
                    LogUtil.Log.Debug($"文件名:{_filePath} 总字节数：{_fileSize} 已接受字节数：{_rcvLength} 这次接受字节数: { e.BytesTransferred}");

                    // Example: 262144 of 1048576 bytes received reports 0.25.
                    ReportProgress((1.0 * _rcvLength) / _fileSize, this.FileName);

                    // On completion the stream is closed and the flag is set before the next
                    // receive, so the peer's later close keeps the file rather than deleting it.
                    if (_fileSize == _rcvLength)
                    {
                        LogUtil.Log.Debug(_filePath + " 传输结束了");
                        _stream.Flush();
                        _stream.Close();
                        _stream = null;
                        _rcvLength = 0;
                        _isCompleted = true;

                        if (_isShowProgress)
                        {
                            _viewmodel.EndTime = DateTime.Now;
                            _viewmodel.IsCompleted = true;
                        }
                    }
                    if (!_client.ReceiveAsync(e))
                        OnReceived(e);
                }
                else
                {
                    OnDisconnected(e);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
                OnDisconnected(e);
            }
        }

        private void ReportProgress(double progress, string filePath)
        {
            TransferFileProgressEventData eventData = new TransferFileProgressEventData(progress, filePath);
            EventCore.EventBus.Instance.AsycTriggerAction(eventData);
        }

        /// <summary>
        /// 关闭Socket  
        /// </summary>  
        /// <param name="e"></param>  
        private void OnDisconnected(SocketAsyncEventArgs e)
        {
            LogUtil.Log.Debug("FileTransferServer 断开连接了");

            #region 关闭客户端Socekt连接
            // Dispose runs first so that the file stream is closed before File.Delete, which could
            // otherwise fail on a file that is still held open.
            try
            {
                Dispose();
                if (!_isCompleted && File.Exists(_filePath))
                {
                    LogUtil.Log.Debug(_filePath + "文件传输失败，因为中途中断了。");
                    File.Delete(_filePath);
                }
                // Takes the task out of the server's list whether or not the file completed; only a
                // completed file is reported to the subscribers.
                FileTransferServer.Instance.Remove(this, _isCompleted);
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// 显示 FileTransferWindow 窗口
        /// </summary>
        private void ShowFileTransferWindow()
        {
            this._viewmodel = new FileTransferViewModel();
            this._viewmodel.IP = GlobalProperty.Instance.CurIP;
            this._viewmodel.FileName = FileName;
            this._viewmodel.FileSize = _fileSize;
            this._viewmodel.IPAddress = (_client.RemoteEndPoint as IPEndPoint).Address.ToString();
            // Dispatcher.Invoke builds and shows the window on the UI thread, as WPF requires, and
            // blocks the socket thread until that is done.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var window = new FileTransferWindow();
                window.DataContext = _viewmodel;
                window.Show();
            });
        }
        #region Keep Alive 相关
        /// <summary>
        /// Builds the three 32-bit values of the Windows tcp_keepalive structure, 12 bytes in all:
        /// enabled 1, 3000 ms idle before the first probe, and 500 ms between probes.
        /// </summary>
        private byte[] GetKeepAliveData()
        {
            int size = Marshal.SizeOf(0U);

            byte[] keepAlive = new byte[size * 3];

            BitConverter.GetBytes((uint)1).CopyTo(keepAlive, 0);
            BitConverter.GetBytes((uint)3 * 1000).CopyTo(keepAlive, size);
            BitConverter.GetBytes((uint)500).CopyTo(keepAlive, size * 2);

            return keepAlive;
        }
        #endregion

        /// <summary>
        /// Releases the socket, file stream and event args, setting each to null so that a second
        /// call does nothing. Shutdown has its own try so that a socket that is already broken is
        /// still closed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_client != null)
                {
                    try
                    {
                        _client.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log.Error(ex);
                    }
                    _client.Close();
                    _client.Dispose();
                    _client = null;
                }
                if (_stream != null)
                {
                    _stream.Flush();
                    _stream.Close();
                    _stream = null;
                }
                if (_ioEventArgs != null)
                {
                    _ioEventArgs.AcceptSocket = null;
                    _ioEventArgs.Dispose();
                    _ioEventArgs = null;
                }

                GC.SuppressFinalize(this);
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
            }

        }
    }
}
