/*
 * Merges uploaded chunk files for a 3003 message and replies to the sender. The message body is
 * read as UTF-8 JSON to get a request id. If the transfer server still tracks that request, the
 * session and message are parked and the reply is sent later from the status callback. Otherwise
 * the chunks in the request's temp directory are joined in numeric order into the file named by
 * the recorder. The temp directory is then deleted, a ResultCode 0 reply goes out through
 * ExecuteDoneEvent, and the recorder entry is dropped.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Com.Zenvelin.AppInteraction.Interaction.Net.Atttributes;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Constant;
using Com.Zenvelin.AppInteraction.Extentions;
using Com.Zenvelin.Net;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using log4net;
using Newtonsoft.Json;

namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    [Class(3003)]
    internal class FilesMergeExecuter : LogObject, IExecuteTcp
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);
        /// <summary>
        /// Set in Excute before merging and read for the reply and the recorder cleanup, so
        /// concurrent calls on one instance share this value.
        /// </summary>
        private long curRequestID;
        /// <summary>
        /// Returns TcpTempFileDirPath/&lt;id&gt; and creates it when absent, so the
        /// Directory.GetFiles call in Excute returns an empty list instead of throwing.
        /// </summary>
        private string GetTempFilesDir(long id)
        {
            var dir = Path.Combine(Constants.TcpTempFileDirPath, id.ToString());
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }
        /// <summary>
        /// Resolves a name under the temp directory and throws if the result lands outside it. For
        /// example, with base /tmp/t, "a.bin" gives /tmp/t/a.bin, while "../a.bin" gives /tmp/a.bin
        /// and is rejected.
        /// </summary>
        private string GetFilePath(string name)
        {
            // An empty temp directory setting falls back to the current working directory.
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(Constants.TcpTempFileDirPath) ? "." : Constants.TcpTempFileDirPath);
            var path = Path.GetFullPath(Path.Combine(baseDir, name));
            // The trailing separator stops a sibling such as /tmp/t2 from passing as inside
            // /tmp/t.
            var basePrefix = baseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!path.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("File name resolves outside of the temp file directory: " + name);
            }
            return path;
        }
        /// <summary>
        /// Receives the session and the serialized reply bytes; both call sites ignore the bool
        /// result.
        /// </summary>
        public event Func<TCPSession, byte[], bool>? ExecuteDoneEvent;
        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            try
            {
                log.Debug("FileMergeExecuter...获取文件id:");
                FileTransResponse response = new FileTransResponse();
                response = JsonConvert.DeserializeObject<FileTransResponse>(Encoding.UTF8.GetString(mainMsg.Body))!;
                // A request the transfer server still holds is not merged here; the callback
                // registered under this class name replies once the transfer ends.
                if (FileTransferServer.Instance.ContainsRequest(response.RequestId))
                {
                    FileTransferServer.Instance.AddNotifier(this.GetType().Name, FileTransferServer_OnTransferStatusChanged);
                    FileTransferServer.Instance.AddRequest_3003(response.RequestId, session, mainMsg);
                    return;
                }

                var tempFilesDir = GetTempFilesDir(response.RequestId);
                string filename = FileTransportRecorder.Instance.GetFileName(response.RequestId);
                this.curRequestID = response.RequestId;
                this.log.Debug("合并文件id:" + this.curRequestID.ToString());
                // The recorder supplies the name, and GetFilePath validates it before any file is
                // opened.
                var destPath = GetFilePath(filename);
                var files = Directory.GetFiles(tempFilesDir).ToList();
                int fileCount = files.Count;
                // With no chunks, nothing is written, but the success reply and the recorder
                // cleanup still run.
                if (fileCount != 0)
                {
                    // Chunk files are named by their sequence number, so sort numerically by the
                    // file name; a string sort would put "10" before "2". A name that is not an
                    // integer makes Convert.ToInt32 throw, and no reply is sent.
                    files = Enumerable.ToList(files.OrderBy(n => Convert.ToInt32(Path.GetFileName(n)))); // 待合并文件顺序不能搞错
                    // FileMode.Create replaces any existing destination file.
                    FileStream destFile = new FileStream(destPath, FileMode.Create);
                    BinaryWriter binaryWriter = new BinaryWriter(destFile);
                    FileStream inFile = null;
                    BinaryReader binaryReader = null;
                    for (int i = 0; i < fileCount; i++)
                    {
                        inFile = new FileStream(files[i], FileMode.Open);
                        binaryReader = new BinaryReader(inFile);
                        // Each chunk is read whole into memory, and the int cast limits a chunk to
                        // int.MaxValue bytes.
                        binaryWriter.Write(binaryReader.ReadBytes((int)inFile.Length));

                        binaryReader.Close();
                        inFile.Close();
                    }

                    binaryWriter.Flush();
                    binaryWriter.Close();
                    destFile.Close();

                    // Recursive delete runs only after the destination is closed.
                    Directory.Delete(tempFilesDir, true);
                    this.log.Debug("文件合并成功");
                }

                if (this.ExecuteDoneEvent != null)
                {
                    var responseJson = JsonConvert.SerializeObject(new FileTransResponse { RequestId = curRequestID, ResultCode = 0 });
                    this.log.Debug($"回复3003消息: {responseJson}");
                    // The reply reuses the incoming message envelope, with only its body swapped.
                    mainMsg.Body = System.Text.Encoding.Default.GetBytes(responseJson);
                    var replyBytes = mainMsg.GetMsgStructBytes();
                    this.ExecuteDoneEvent.Invoke(session, replyBytes);
                }

                // Runs even when no handler is attached.
                FileTransportRecorder.Instance.DeleteFile(curRequestID);

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failure sends no reply.
                this.log.Error("FilesMerge:" + ex);
            }

        }

        /// <summary>
        /// Replies only if a parked 3003 request exists for the id; fileName is not used.
        /// </summary>
        private void FileTransferServer_OnTransferStatusChanged(long requestId, string fileName)
        {
            if (FileTransferServer.Instance.TryGetRequest_3003(requestId, out Tuple<TCPSession, NetMainMsg>? result))
            {
                var session = result.Item1;
                var req = result.Item2;
                var responseJson = JsonConvert.SerializeObject(new FileTransResponse { RequestId = requestId, ResultCode = 0 });
                this.log.Debug("新版文件传输结束了" + responseJson);
                req.Body = System.Text.Encoding.Default.GetBytes(responseJson);
                var replyBytes = req.GetMsgStructBytes();
                this.ExecuteDoneEvent!.Invoke(session, replyBytes);
            }
        }

        public void InitEvent() { }
    }
}
