/*
 * Talks to the statistics service: one call posts a batch of dot records, another uploads a log
 * file in parts. A log upload starts with an init request whose continuation splits the file into
 * part streams, registers the upload in logFiles and hands parts out while fewer than MaxActiveNum
 * parts, counted across all uploads in curUploadObjs, are in flight. Each part's completion
 * handler closes or resends its stream and, once no part of that upload is queued or in flight,
 * sends complete or abort. Callers learn the result of a started upload through the
 * UpLoadFileCompleted event rather than UploadLogFile's return value.
 */
using Com.Zenvelin.Model;
using Com.Zenvelin.Web;
using System.Collections.Generic;
using Com.Zenvelin.Web.Model;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using System;
using System.Threading.Tasks;
using System.Linq;
using Com.Zenvelin.Utils;
using System.Threading;
using System.IO;
using System.Net.Http;

namespace Com.Zenvelin
{
    /// <summary>
    /// 设备服务 接口类
    /// </summary>
    public class ServiceInteraction : HttpInterfaces
    {
        /// <summary>
        /// Created on first access; HttpService sends its dot batches through this shared instance.
        /// </summary>
        public static ServiceInteraction Main => main ?? (main = new ServiceInteraction());
        static ServiceInteraction main;
        /// <summary>
        /// 最大并发上传数量
        /// </summary>
        const int MaxActiveNum = 6;
        /// <summary>
        /// Smallest part size in bytes (400 KiB); files over 50 times this size use a fiftieth of
        /// their length instead.
        /// </summary>
        const long chunkSize = 409600;
        /// <summary>
        /// Times a failed chunk is resent before its upload is given up as failed.
        /// </summary>
        const int MaxReUploadNum = 3;
        /// <summary>
        /// Uploads that passed init, keyed by the server's UploadId; UploadingEnd looks a part's
        /// upload up here for its remaining queue, failure flag and metadata.
        /// </summary>
        readonly Dictionary<string, FileInitModel> logFiles = new Dictionary<string, FileInitModel>();
        /// <summary>
        /// Parts sent and not yet finished, across all uploads; its Count is what the dispatch loop
        /// compares with MaxActiveNum.
        /// </summary>
        readonly List<object> curUploadObjs = new List<object>();
        private ServiceInteraction() : base(Constants.BaseUrl, 100) { }
        /// <summary>
        /// 按当前的服务地址初始化（服务地址登录后由服务端下发）
        /// </summary>
        public void Init()
        {
            SetSevice(Constants.BaseUrl);
        }
        /// <summary>
        /// 停止：清除令牌与未完成的日志上传
        /// </summary>
        public void UnInit()
        {
            // With logFiles cleared, parts still finishing afterwards find no record in
            // UploadingEnd and abort their upload.
            SetToken(null);
            logFiles.Clear();
        }
        /// <summary>
        /// 本埋点上传接口
        /// </summary>
        /// <param name="dotMsg"></param>
        /// <returns></returns>
        public async Task<ResultBase<string>> UploadDotData(List<DotModel> dotMsg)
        {
            // On failure the exception is logged and the returned result carries Message
            // NetworkException, its other fields left as constructed.
            ResultBase<string> model = new ResultBase<string>();
            // The whole batch travels as the data field of a single JSON body.
            var dict = new Dictionary<string, object>
                {
                    {"data", dotMsg},
                };
            try
            {
               model = await PostUrlMetod<ResultBase<string>>("/service-statistic/device/uploadDotData", dict);  
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                Log.Error("UploadDotData", e);
                model.Message = "NetworkException";
            }
            return model;
        }
        /// <summary>
        /// 上传日志文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="metadata"></param>
        /// <returns></returns>
        public ResultBase<bool> UploadLogFile(string filePath, Dictionary<string, object> metadata = null)
        {
            var result = new ResultBase<bool>();
            FileInfo fileInfo = new FileInfo(filePath);
            if (!fileInfo.Exists)
            {
                result.Code = -1;
                result.Success = false;
                result.Message = "ArgumentIsNull";
                return result;
            }

            // Part size is the larger of 409600 and a fiftieth of the file: a 1048576-byte file
            // gives 20971, so 409600 is used; a 104857600-byte file gives 2097152, i.e. 50 parts.
            // LogFileInitEnd recomputes this with the same formula, and the two must agree.
            long uploadChunkSize = Math.Max(chunkSize, fileInfo.Length / 50);
            var dict = new Dictionary<string, object>
            {
                { "uploadKey", Guid.NewGuid() },
                { "chunkSize", uploadChunkSize },
                { "fileSize",fileInfo.Length}
            };
            //初始化请求
            try
            {
                // The init request is not awaited: success here only means it was sent.
                // LogFileInitEnd runs when it finishes and receives the FileInfo and metadata
                // through the state array.
                var task = PostUrlMetod<ResultBase<FileInitModel>>("/service-statistic/device/init", dict);
                task.ContinueWith(LogFileInitEnd, new object[] { fileInfo, metadata });
                result.Code = 1000;
                result.Success = true;
                result.Content = true;
                return result;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                Log.Error("UploadLogFile", e);
                result.Message = "NetworkException";
            }
            return result;
        }
        /// <summary>
        /// Every JSON post from this class refreshes the sign headers first; the part uploads use
        /// PostFileAsync and PostStreamAsync instead of this method.
        /// </summary>
        protected override Task<T> PostUrlMetod<T>(string url, Dictionary<string, object> dict, string contentType = "application/json")
        {
            UpdateSignHeaders(null);
            return base.PostUrlMetod<T>(url, dict, contentType);
        }
       
        #region  文件上传
        #region 日志上传
        /// <summary>
        /// Sends a part by file path rather than by its stream, with the same part fields and the
        /// same completion handler as UploadStreaming.
        /// </summary>
        private void Uploading(ChunkModel model)
        {
            Log.Debug($"Uploading:{model.UploadId}, PartNumber:{model.PartNumber}");
            //用于区分分片
            var dict = new Dictionary<string, string>
                {
                    { "partNumber", model.PartNumber + "" },
                    { "partSize", model.PartSize + "" },
                    { "uploadId",model.UploadId + "" }
                };
            try
            {
                //分片上传
                PostFileAsync("/service-statistic/device/upload", model.FileName, dict).ContinueWith(UploadingEnd, model);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                Log.Error("AbortLogUpload", e);
            }
        }
        /// <summary>
        /// Sends one part's stream named by appending the part number to the file path, e.g.
        /// C:\logs\a.log part 3 becomes C:\logs\a.log3; the ChunkModel is passed as continuation
        /// state so UploadingEnd can close or resend it.
        /// </summary>
        private void UploadStreaming(ChunkModel model)
        {
            Log.Debug($"UploadStreaming:{model}");
            //用于区分分片
            var dict = new Dictionary<string, string>
                {
                    { "partNumber", model.PartNumber + "" },
                    { "partSize", model.PartSize + "" },
                    { "uploadId",model.UploadId + "" }
                };
            try
            {
                //分片上传
                PostStreamAsync("/service-statistic/device/upload", model.Stream, $"{model.FileName}{model.PartNumber}", dict).ContinueWith(UploadingEnd, model);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                Log.Error("AbortLogUpload", e);
            }
        }
        /// <summary>
        /// The abort request is not awaited; the completion event fires with false right after it
        /// is sent, whatever the server answers.
        /// </summary>
        private void AbortLogUpload(string uploadId, string abortMsg = null)
        {
            Log.Debug("AbortLogUpload:" + uploadId);
            var dict = new Dictionary<string, Object>
                {
                    { "uploadId", uploadId },
                    { "abortMsg", abortMsg }
                };
            try
            {
                var task = PostUrlMetod<ResultBase<string>>("/service-statistic/device/abort", dict);
                OnFileUploadCompleted(false);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                Log.Error("AbortLogUpload", e);
            }
        }
        /// <summary>
        /// Blocks on the complete request; the server's Success flag becomes the event argument,
        /// and any exception, including a faulted request surfacing through Result, reports false.
        /// </summary>
        private void CompleteLogUpload(string name, string uploadId, Dictionary<string, Object> metadata)
        {
            Log.Debug("CompleteLogUpload:" + uploadId + "-" + name);
            var dict = new Dictionary<string, Object>
                {
                    { "name", Path.GetFileName(name) },
                    { "metadata", metadata },
                    { "uploadId", uploadId }
                };
            try
            {
                var task = PostUrlMetod<ResultBase<string>>("/service-statistic/device/complete", dict);
                OnFileUploadCompleted(task.Result.Success);
            }
            catch (Exception e)
            {
                Log.Error("CompleteLogUpload", e);
                OnFileUploadCompleted(false);
            }
        }
        /// <summary>
        /// Raised with true only after a successful complete request, and with false after init
        /// failure, abort or a failed complete.
        /// </summary>
        public event EventHandler<bool> UpLoadFileCompleted;
        private void OnFileUploadCompleted(bool success)
        {
            if (UpLoadFileCompleted != null)
            {
                UpLoadFileCompleted(this, success);
            }
        }
        /// <summary>
        /// Runs as the continuation of the init request and stays on that thread, polling, until
        /// every part of the file has been handed out.
        /// </summary>
        private void LogFileInitEnd(Task<ResultBase<FileInitModel>> task, object status)
        {
            // A faulted or cancelled init request is reported as a failed upload before Result is read.
            if (task.IsFaulted || task.IsCanceled)
            {
                Log.Error("LogFileInitEnd:" + task.Status);
                OnFileUploadCompleted(false);
                return;
            }
            Log.Debug("LogFileInitEnd:" + task.Result);
            if (!task.Result.Success)
            {
                Log.Error("LogFileInitEnd:" + task.Result);
                OnFileUploadCompleted(false);
                return;
            }
            FileInitModel model = task.Result.Content;
            // The state array holds the FileInfo first and the metadata second, as built in
            // UploadLogFile.
            FileInfo fileInfo = ((object[])status)[0] as FileInfo;
            if (fileInfo == null || !fileInfo.Exists)
            {
                //中断
                AbortLogUpload(model.UploadId);
                return;
            }
            var metadata = ((object[])status)[1] as Dictionary<string, Object>;
            // Metadata is kept on the upload record so CompleteLogUpload receives it when the last
            // part finishes; logFiles.Add throws if the same UploadId is already registered.
            model.Metadata = metadata;
            //添加到文件集合
            logFiles.Add(model.UploadId, model);
            //打开文件在切割
            //================2. 上传日志文件================

            long uploadChunkSize = Math.Max(chunkSize, fileInfo.Length / 50);

            //分块上传日志文件
            long chunk;
            // The part count is the ceiling of length over part size: 1048576 bytes at 409600
            // gives 3 parts starting at 0, 409600 and 819200; an empty file gives 0.
            long chunks = (long)Math.Ceiling(fileInfo.Length / (double)(uploadChunkSize));
            for (chunk = 1; chunk < chunks + 1; chunk++)
            {
                try
                {
                    // Each part opens its own stream before any part is sent, so if opening one
                    // fails, the streams already opened are closed and the whole upload is
                    // aborted.
                    PartialStream stream = new PartialStream(fileInfo.FullName, FileMode.Open, FileAccess.Read)
                    {
                        BgnPosition = (chunk - 1) * uploadChunkSize,
                        PartSize = uploadChunkSize,
                    };
                    // PartSize is taken from the stream's Length, not from uploadChunkSize.
                    ChunkModel chunkModel = new ChunkModel()
                    {
                        FileName = fileInfo.FullName,
                        Stream = stream,
                        PartNumber = (int)chunk,
                        PartSize = stream.Length,
                        UploadId = task.Result.Content.UploadId
                    };
                    model.Chunks.Add(chunkModel);
                }
                catch (Exception e)
                {
                    Log.Error("PartialStream", e);
                    foreach (ChunkModel opened in model.Chunks)
                    {
                        opened.Stream.Close();
                    }
                    AbortLogUpload(model.UploadId);
                    return;
                }
            }
            // An empty file has no parts, so completion is requested straight away.
            if (chunks == 0)
            {
                CompleteLogUpload(fileInfo.FullName, model.UploadId, metadata);
                return;
            }
            do
            {
                // A part leaves the queue only while fewer than MaxActiveNum parts of any upload
                // are in flight; the loop polls every 10 ms until this upload's queue is empty.
                if (model.Chunks.Count > 0 && MaxActiveNum > curUploadObjs.Count)
                {
                    ChunkModel nextChunk = model.Chunks.First();
                    // Moving the part between the two lists inside one lock keeps UploadingEnd
                    // from seeing it in neither list and finishing the upload early.
                    lock (curUploadObjs)
                    {
                        model.Chunks.Remove(nextChunk);
                        curUploadObjs.Add(nextChunk);
                    }
                    UploadStreaming(nextChunk);
                }
                Thread.Sleep(10);
            } while (model.Chunks.Count > 0);
        }
        /// <summary>
        /// Handles one part's send result, then, if this was the upload's last outstanding part,
        /// sends complete or abort for the whole upload.
        /// </summary>
        private void UploadingEnd(Task<ResultBase<HttpContent>> task, object status)
        {
            Thread.Sleep(1);//让线程缓一下是必须得
            ChunkModel model = status as ChunkModel;
            // Without its ChunkModel the part cannot be tracked, so failure is reported and the
            // callback throws.
            if (model == null)
            {
                OnFileUploadCompleted(false);
                throw new ArgumentException("logChunk is Null");
            }
            string msg = $"UploadingEnd :{task} - {status}";
            Log.Debug(msg);
            bool failed = false;
            if (task.IsCanceled)
            {
                msg = $"UploadingEnd  IsCanceled Chunks :{status}";
                Log.Info(msg);
                // A cancelled chunk did not arrive, so the upload cannot complete with it.
                model.Stream.Close();
                failed = true;
            }
            else if (task.Status == TaskStatus.RanToCompletion && task.Result.Success)
            {
                if (model.Stream != null)
                {
                    model.Stream.Close();
                }
            }
            else
            {
                // Faulted tasks and unsuccessful responses both land here; Status is tested before
                // Result above, so a faulted task's Result is never read.
                msg = $"UploadingEnd Error Chunks :{status}";
                Log.Error(msg);
                // A failed chunk is resent from the start of its part on its same stream while it
                // is still open, up to MaxReUploadNum times, and keeps its slot in curUploadObjs.
                if (model.Stream.CanRead && model.ReUploadNum++ < MaxReUploadNum)
                {
                    // ReUploadNum is tested before its increment, so a part is resent after
                    // failures 1 to 3 and given up on the fourth; returning here leaves the
                    // upload's counts untouched.
                    model.Stream.Position = 0;
                    UploadStreaming(model);
                    return;
                }
                model.Stream.Close();
                failed = true;
            }
            // GetValue yields null for an unknown id, for example after UnInit cleared logFiles,
            // and such a part aborts its upload.
            FileInitModel fileInitModel = logFiles.GetValue(model.UploadId, null);
            if (fileInitModel == null)
            {
                AbortLogUpload(model.UploadId);
                return;
            }
            if (failed)
            {
                // The failure flag stays on the upload, so its remaining parts still run but the
                // final step becomes abort.
                fileInitModel.Failed = true;
            }
            bool finished;
            lock (curUploadObjs)
            {
                curUploadObjs.Remove(model);
                // Counting queued parts plus this upload's in-flight parts under the lock the
                // dispatch loop uses means only the callback removing the last part sees zero.
                finished = fileInitModel.Chunks.Count + curUploadObjs.OfType<ChunkModel>().Count(c => c.UploadId == model.UploadId) < 1;
            }
            // The upload is complete only when none of its own chunks is queued or in flight, and
            // is aborted instead when one of them failed.
            if (finished)
            {
                if (fileInitModel.Failed)
                {
                    AbortLogUpload(model.UploadId);
                }
                else
                {
                    CompleteLogUpload(model.FileName, model.UploadId, fileInitModel.Metadata);
                }
            }
            // The logged figure adds this upload's queued parts to the in-flight parts of all
            // uploads.
            msg = $"UploadingEnd Chunks Count:{fileInitModel.Chunks.Count + curUploadObjs.Count}";
            Log.Info(msg);
        }
        #endregion
        #endregion

    }
}
