/*
 * Talks to the file service over HTTP through one shared instance: GET helpers attach the session
 * token and turn exceptions into ResultBase messages, user settings go through the base class's
 * PostUrlMetod, and large files are fetched in 1 MiB ranged parts. A chunked download starts in
 * DownloadPartStart, which registers a DownloadPartModel under the destination path, queues its
 * parts and feeds at most MaxActiveNum of them to DownloadFileing. Each request ends in
 * DownloadingEnd, which saves the part, retries it or records failure; the completion that leaves
 * no part queued or active closes the stream, merges the parts and raises
 * DownloadSuccessEventData.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.DocumentsShow.Events;
using Com.Zenvelin.DocumentsShow.Interaction.WebInteraction.Model;
using Com.Zenvelin.DocumentsShow.Models;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using EventCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Com.Zenvelin.DocumentsShow.Interaction.WebInteraction {
    public class MateWebInterfaces : HttpInterfaces {
        
        /// <summary>
        /// Created on the first read of Main and then kept; the constructor is private, so Main is
        /// how callers reach the instance.
        /// </summary>
        private static MateWebInterfaces main;

        public static MateWebInterfaces Main {
            get {
                if (main == null)
                {
                    main = new MateWebInterfaces();
                }
                return main;
            }
        }
        /// <summary>
        /// Part size in bytes (1 MiB). It sets how many parts a download has, each part's Range
        /// offsets and the default read buffer in DownloadingEnd.
        /// </summary>
        private int partSize = 1048576;
        /// <summary>
        /// 分片上传缓存
        /// </summary>
        private readonly Dictionary<string, FileInitModel> partTagFiles = new Dictionary<string, FileInitModel>();

        /// <summary>
        /// Live chunked downloads keyed by destination file path. DownloadPartStart inserts with
        /// Add, so starting a second download to a path that is still registered throws
        /// ArgumentException; DownloadFileing and DownloadingEnd find the model again through
        /// DownChunkModel.DesFilePath.
        /// </summary>
        private readonly Dictionary<string, DownloadPartModel> downPartTagFiles = new Dictionary<string, DownloadPartModel>();
        /// <summary>
        /// Downloads in which a chunk could not be saved; their last completion reports failure.
        /// </summary>
        private readonly HashSet<DownloadPartModel> failedDownParts = new HashSet<DownloadPartModel>();
        /// <summary>
        /// 构造方法
        /// </summary>
        private MateWebInterfaces():base( Constants.BaseUrl,5)
        {
        }

        /// <summary>
        /// Asks the quote endpoint about a file for the whiteboard. When the wrapper reports a
        /// successful status, the body is parsed as a whole ResultBase&lt;CloudImgModel&gt;;
        /// otherwise the wrapper's Code and Message are copied over, and an exception yields only
        /// the generic error message.
        /// </summary>
        public async Task<ResultBase<CloudImgModel>> GetImageToWhriteBoard(long fileId)
        {
            var result = new ResultBase<CloudImgModel>();
            try
            {
                var jobject = new Dictionary<string, string> { { "fileId", fileId.ToString() } };
                string url = $"/service-file/userFile/quote";

                var resultContext = await GetDownloadFile(jobject, url);
                if (resultContext.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<ResultBase<CloudImgModel>>(await resultContext.Content.ReadAsStringAsync());
                    return result;
                }
                result.Code = resultContext.Code;
                result.Message = resultContext.Message;
                return result;

            }
            catch (Exception ex)
            {
                Log.Error("GetImageToWhriteBoard", ex);
                result.Message = "系统异常，请稍后重试";
            }
            return result;
        }

        /// <summary>
        /// Turns the dictionary into a query string and issues a GET. Example: { fileId = 42 }
        /// builds "fileId=42&amp;", the trailing '&amp;' is trimmed and the request goes to url +
        /// "?fileId=42"; an empty dictionary leaves a bare "?". Keys and values are appended as
        /// given, so they must already be valid in a query string.
        /// </summary>
        public async Task<ResultBase<HttpContent>> GetDownloadFile(Dictionary<string, string> dict, string url, int timeOut = 1)
        {
            try
            {
                string p =string.Empty;
                foreach (KeyValuePair<string, string> kv in dict)
                {
                    p = p + kv.Key + "=" + kv.Value + "&";
                }
                p = p.TrimEnd(new char[] { '&' });
                return await GetAsync(url + "?" + p, timeOut);
            }
            catch (Exception ex)
            {
                var result = new ResultBase<HttpContent>();
                Log.Error("", ex);
                result.Message = "系统异常，请稍后重试";
                return result;
            }
        }
        /// <summary>
        /// 获取url图片
        /// </summary>
        public Task<Stream> GetUrlImage(string pictureId) {
            // The token is sent as a query parameter; no header is set on this client.
            string url = $"/service-file/userFile/getFile?fileId={pictureId}&X-Authorization={GlobalProperty.Instance.Token}";
            HttpClient httpClient = new HttpClient {

                BaseAddress = new Uri(Constants.BaseUrl),
                Timeout = TimeSpan.FromMinutes(1)
            };
            // The try only covers starting the request: a failure of the returned task reaches the
            // caller when it awaits, not this catch.
            try
            {
                return httpClient.GetStreamAsync(url);
            }
            catch (Exception ex)
            {
                ex.WriteToConsoleLine();
            }
            // Reached only when starting the request threw; the caller then gets a completed task
            // holding a null stream.
            return Task.FromResult(default(Stream));
        }

        /// <summary>
        /// Sends one GET on a fresh client carrying the token header and wraps the response without
        /// checking its status, so a 404 still comes back with Content and Code 404. Request
        /// failures are turned into messages instead of being thrown.
        /// </summary>
        private async Task<ResultBase<HttpContent>> GetAsync(string api,int timeOut=1) {
            HttpClient getClient = new HttpClient
            {
              BaseAddress = new Uri(Constants.BaseUrl)
            };
            getClient.DefaultRequestHeaders.Remove("X-Authorization");
            getClient.DefaultRequestHeaders.Add("X-Authorization", GlobalProperty.Instance.Token);
            try
            {
                // The default completion option buffers the whole body before this returns, so
                // Content can still be read after the client is disposed in finally.
                var response = await getClient.GetAsync(api);
                var resultModel = new ResultBase<HttpContent>
                {
                    Content = response.Content,
                    
                };
                // Code carries the numeric HTTP status, for example 200 or 500.
                resultModel.Code =(int)response.StatusCode;
                return resultModel;
            }
            catch (HttpRequestException ex)
            {
                var result = new ResultBase<HttpContent>();

                // An inner WebException whose status is a name-resolution failure or timeout is
                // reported as a network problem, any other WebException status as a server
                // problem; other request errors are logged and get the generic message.
                if (ex.InnerException is WebException)
                {
                    var webEx = ex.InnerException as WebException;
                    if (webEx.Status == WebExceptionStatus.NameResolutionFailure || webEx.Status == WebExceptionStatus.Timeout)
                    {
                        result.Message = "网络异常，请检查网络设置";
                    }
                    else
                    {
                        result.Message = "服务器异常";
                    }
                }
                else
                {
                    Log.Error("", ex);
                    result.Message = "系统异常，请稍后重试";
                }
                return result;
            }
            catch (TaskCanceledException ex)
            {
                // HttpClient signals its own timeout as a canceled task; this maps it to a timeout
                // message with Code 504.
                Log.Error(" GetAsync TaskCanceledException", ex);
                var result = new ResultBase<HttpContent>();
                result.Message = "请求超时";
                result.Code = 504;
                return result;
            }
            finally
            {
                getClient.Dispose();
            }
        }
        #region 用户配置
        /// <summary>
        /// Reads the user's settings. When the shared net-error flag kept by OnNetChanged is set,
        /// no request is made and the network message is returned; otherwise an empty dictionary is
        /// handed to PostUrlMetod with the JSON content type and its parsed result is returned as
        /// is.
        /// </summary>
        public async Task<ResultBase<Dictionary<string, object>>> GetUserConfig()
        {
            ResultBase<Dictionary<string, object>> result = new ResultBase<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> jobject = new Dictionary<string, object>();
                if (GlobalProperty.Instance.IsNetError)
                {
                    result.Message = "网络异常，请检查网络设置";
                    return result;
                }
                result = await PostUrlMetod<ResultBase<Dictionary<string, object>>>(
                    $"/service-file/userConf/get", jobject, "application/json");

               
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("GetUserConfig:", ex);
                result.Message = "系统异常，请稍后重试";
            }
            return result;
        }


        /// <summary>
        /// Stores one setting as a propertyName/propertyValue pair, with the same net-error
        /// short-circuit and error handling as GetUserConfig.
        /// </summary>
        public async Task<ResultBase<object>> SetUserConfig(string propertyName, object propertyValue)
        {
            ResultBase<object> result = new ResultBase<object>();
            try
            {
                Dictionary<string, object> jobject = new Dictionary<string, object> {
            {"propertyName", propertyName },
            {"propertyValue", propertyValue },
             };
                if (GlobalProperty.Instance.IsNetError)
                {
                    result.Message = "网络异常，请检查网络设置";
                    return result;
                }
                result = await PostUrlMetod<ResultBase<object>>(
                    $"/service-file/userConf/set", jobject, "application/json");
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("SetUserConfig:", ex);
                result.Message = "系统异常，请稍后重试";
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Runs the base handling first, then mirrors the flag into GlobalProperty, which
        /// GetUserConfig and SetUserConfig check before any request, and into GlobalNotifyProperty.
        /// </summary>
        protected override void OnNetChanged(bool isNetError)
        {
            base.OnNetChanged(isNetError);
            GlobalProperty.Instance.IsNetError = isNetError;
            GlobalNotifyProperty.NetError = isNetError;
        }
        /// <summary>
        /// Runs on the caller's thread and returns once every part has been handed to
        /// DownloadFileing, not when the parts finish; completion is reported later by
        /// DownloadingEnd. fileStream is not written to by this download code; it is only passed
        /// along so that the last completion can close it.
        /// </summary>
        private void DownloadPartStart(string url, string desFilePath,FileStream fileStream ,long? contentLength ,object fileModel)
        {

            Log.Debug("DownloadPartStart:" +desFilePath);
     
            DownloadPartModel filePartModel = new DownloadPartModel() { FileName = desFilePath };
            // Registering before any request is issued lets each completion find this model by
            // path.
            downPartTagFiles.Add(desFilePath, filePartModel);

            // Example: 2,500,000 bytes / 1,048,576 rounds up to 3 parts. A null (unknown) or zero
            // length gives 0 and is forced to 1 below; DownloadFileing fetches that part whole.
            long partCount = (long)Math.Ceiling((double)(contentLength ?? 0) / partSize);
            if (partCount == 0)
            {
                partCount = 1;
            }
            // The temp folder name is the file name plus a fresh 32-hex-digit GUID, so each call
            // gets a new folder.
            var tempDir = Path.Combine(FileUtil.GetDefTempPath( "Zenvelin", true),
                Path.GetFileName(desFilePath) + Guid.NewGuid().ToString("N"));
            if (!Directory.Exists(tempDir))
            {
                FileUtil.CreateDirectory(tempDir);
            }
            filePartModel.PartDir = tempDir;
            // Part files already present are skipped when queueing. With a new folder this list is
            // normally empty, so every part from 1 to partCount is queued.
            var pathFiles = Directory.GetFiles(tempDir).ToList();
            for (int i = 1; i < partCount + 1; i++)
            {
                try
                {
                    // Part files are named by their bare number ("1", "2", ...); MergeFiles parses
                    // these names to order the parts.
                    var blockPath = Path.Combine(tempDir , i.ToString());
                    if (pathFiles.Contains(blockPath))
                    {
                        continue;
                    }
                        var blockStream = new DownChunkModel
                    {
                        PartNumber = i,
                        PartSize = partSize,
                        FileName = blockPath,
                        DesFilePath = desFilePath
                    };
                    filePartModel.Chunks.Add(blockStream);
                }
                catch (Exception ex)
                {
                    Log.Error("DownloadPartStart", ex);
                }
            }
            // With no part left to fetch, the stream is closed, whatever parts are in the folder
            // are merged and success is reported without any request.
            if (filePartModel.Chunks.Count <= 0)
            {
                fileStream.Close();
                //合成文件
                MergeFiles(filePartModel.PartDir, filePartModel.FileName);
                //成功结果
                var result = new ResultBase<string>() { Success = true };
                //加入事件
                var eventData = new DownloadSuccessEventData(fileModel, result);
                EventBus.Instance.AsycTriggerAction(eventData);
                Thread.Sleep(10);
                return;
            }
            // Dispatch loop: every 10 ms, if fewer than MaxActiveNum (6) parts are in flight, the
            // first queued part moves to CurDownloadObjs and its request starts. The loop ends
            // when the queue is empty, while the last parts may still be downloading.
            do
            {
                if (filePartModel.MaxActiveNum > filePartModel.CurDownloadObjs.Count)
                {

                    DownChunkModel model;
                    // The move from Chunks to CurDownloadObjs happens under the same lock that
                    // DownloadingEnd holds when it sums both lists, so that sum never reads zero
                    // while a part is between them.
                    lock (filePartModel.CurDownloadObjs)
                    {
                        model = filePartModel.Chunks.First();
                        filePartModel.Chunks.Remove(model);
                        filePartModel.CurDownloadObjs.Add(model);
                    }

                    // DownloadFileing only starts the request and returns; the response is handled
                    // on a continuation.
                    DownloadFileing(model, url, partCount, contentLength ?? 0, fileModel, fileStream);
                }
                Thread.Sleep(10);
            } while (filePartModel.Chunks.Count > 0);
        }
        /// <summary>
        /// Builds a dedicated client for one part: the absolute url is split into a base address
        /// (scheme and host) and a relative path with query, the token header is added, and for a
        /// known size the part's byte range is requested. An exception while starting frees the
        /// part's active slot.
        /// </summary>
        private void DownloadFileing(DownChunkModel model, string url, long partCount, long fileSize,
         object fileModel, object fileStream)
        {
            Log.Debug(string.Format("DownloadFileing:{0}", model));
            Uri urlUri = new Uri(url);
            HttpClient httpClient = new HttpClient {

                BaseAddress = new Uri(urlUri.Scheme+"://"+urlUri.Authority),
                Timeout = TimeSpan.FromMinutes(10)
            };
            url = urlUri.PathAndQuery.Trim(new char[] { '/' });
            try
            {
                httpClient.DefaultRequestHeaders.Remove("X-Authorization");
                httpClient.DefaultRequestHeaders.Add("X-Authorization", GlobalProperty.Instance.Token);
                //计算分片开始量和结束量
                long fileSplitNumber = (model.PartNumber - 1) * partSize;
                // Example with 2,500,000 bytes in 3 parts: part 3 starts at 2 × 1,048,576 =
                // 2,097,152, and this end would be 3,145,727 before the last-part adjustment
                // below.
                long fileSplitSize = model.PartNumber * partSize - 1;
                int readLength= partSize;
                //如果是最后一片，那么文件结束就是文件的总大小；总大小不明（0）时只有这一片，不带 Range 取整个文件
                if (model.PartNumber == partCount && fileSize > 0)
                {
                    // Continuing the example, the end becomes 2,499,999 and the read length
                    // 2,500,000 − 2,097,152 = 402,848 bytes.
                    fileSplitSize = fileSize - 1;
                    readLength =(int)(fileSize- fileSplitNumber);
                }
                // DownloadingEnd sizes its read buffer from this; with an unknown size it stays
                // 1,048,576 and the whole body is copied in reads of that size.
                model.ReadLength = readLength;

                // Both ends of a RangeHeaderValue are inclusive, so part 1 sends bytes=0-1048575.
                if (fileSize > 0) httpClient.DefaultRequestHeaders.Range = new RangeHeaderValue(fileSplitNumber, fileSplitSize);
                     // The state array is indexed by position in DownloadingEnd: 0 chunk, 1
                     // original absolute url, 2 part count, 3 file size, 4 file model, 5 this
                     // HttpClient, 6 file stream. The absolute url is passed because url now holds
                     // only the relative path, and a retry must rebuild the base address from it.
                     httpClient.GetAsync(url.Replace("&X - Authorization =${ X - Authorization}", ""))
                    .ContinueWith(DownloadingEnd, new object[] {
                    model, urlUri.OriginalString,partCount,fileSize,fileModel,httpClient, fileStream
                   });
            }
            catch (Exception ex)
            {
                var downModel = this.downPartTagFiles.GetValue(model.DesFilePath, null);
                // Freeing the slot lets the dispatch loop's MaxActiveNum check pass again.
                lock (downModel.CurDownloadObjs)
                {
                    downModel.CurDownloadObjs.Remove(model);
                }
                Console.WriteLine(ex.Message);
                Log.Error("AbortLogUpload", ex);
            }
        }
        /// <summary>
        /// Continuation for one part request. A canceled or faulted request is issued again for the
        /// same part, which stays counted as active; a completed one must carry a success status
        /// and is copied into the part's file. The completion that leaves nothing queued or active
        /// closes the stream and reports the outcome, merging first when no part failed.
        /// </summary>
        private void DownloadingEnd(Task<HttpResponseMessage> obj, object status)
        {
            Thread.Sleep(1);

            var model = ((object[])status)[0] as DownChunkModel;
            DownloadPartModel downFileModel = null;
            try
            {
                if (model == null)
                {
                    throw new ArgumentException("DownloadingEnd fileChunk is Null");
                }
                downFileModel = this.downPartTagFiles.GetValue(model.DesFilePath, null);
                string info = null;
                info = string.Format("DownloadingEnd :{0} - {1}", obj, status);
                Log.Debug(info);
                // A canceled request, such as a timeout, is retried like a failed one.
                if (obj.IsCanceled)
                {
                    info = string.Format("DownloadingEnd  IsCanceled Chunks :{0}", status);
                    Log.Info(info);
                    DownloadFileing(model, ((object[])status)[1] as string, (long)((object[])status)[2],
                    (long)((object[])status)[3], ((object[])status)[4], ((object[])status)[6] as FileStream);
                    return;
                }
                if (obj.Status == TaskStatus.RanToCompletion)
                {
                    // A non-success status throws here, which leads into the catch path: unlike a
                    // faulted request, the part is not retried and the download is marked failed.
                    obj.Result.EnsureSuccessStatusCode();
                    // FileMode.Create on the part file overwrites anything left by an earlier
                    // attempt. Read may return fewer bytes than asked, so the loop copies until it
                    // returns 0.
                    using (Stream stream = obj.Result.Content.ReadAsStreamAsync().Result)
                    using (var targetStream = new FileStream(model.FileName, FileMode.Create, FileAccess.Write))
                    {
                        byte[] buffer = new byte[model.ReadLength];
                        int length;
                        while ((length = stream.Read(buffer, 0, model.ReadLength)) > 0)
                        {
                            targetStream.Write(buffer, 0, length);
                        }
                    }

                }
                else
                {
                    info = string.Format("DownloadingEnd Error Chunks :{0}", status);
                    Log.Error(info);
                    DownloadFileing(model, ((object[])status)[1] as string, (long)((object[])status)[2],
                    (long)((object[])status)[3], ((object[])status)[4], ((object[])status)[6] as FileStream);
                    return;
                }
                // Without a registered model there is no progress to update, so nothing is merged
                // or reported.
                if (downFileModel == null)
                {
                    return;
                }
                bool isLast;
                bool isFailed;
                // The failed flag is read under the same lock in which the catch path adds to
                // failedDownParts before computing its own isLast, so a part that failed earlier
                // is seen by the last completion.
                lock (downFileModel.CurDownloadObjs)
                {
                    downFileModel.CurDownloadObjs.Remove(model);
                    isLast = downFileModel.Chunks.Count + downFileModel.CurDownloadObjs.Count < 1;
                    lock (failedDownParts)
                    {
                        isFailed = failedDownParts.Contains(downFileModel);
                    }
                }

                // Zero queued plus zero active means this was the last chunk. The sum is read
                // inside the lock, so only one completion sees zero.
                if (isLast)
                {
                    //关闭文件流
                    (((object[])status)[6] as FileStream).Close();
                    // A failed download is not merged; its part folder stays on disk and
                    // subscribers get Success false.
                    if (!isFailed)
                    {
                        MergeFiles(downFileModel.PartDir, downFileModel.FileName);
                    }
                    //成功结果
                    var result = new ResultBase<string>() { Success = !isFailed };
                    //加入事件
                    var eventData = new DownloadSuccessEventData(((object[])status)[4], result);
                    EventBus.Instance.AsycTriggerAction(eventData);
                }
                info = string.Format("UploadingEnd Chunks Count:{0}", (downFileModel.Chunks.Count + downFileModel.CurDownloadObjs.Count));
                Log.Info(info);
            }
            catch (Exception ex)
            {
                Log.Error("DownloadingEnd", ex);
                // On an exception the chunk is dropped rather than retried and the download is
                // marked failed; whichever completion is last reports failure.
                if (downFileModel != null)
                {
                    bool isLast;
                    lock (downFileModel.CurDownloadObjs)
                    {
                        downFileModel.CurDownloadObjs.Remove(model);
                        // Locks are taken in the same order as in the success path,
                        // CurDownloadObjs first and then failedDownParts.
                        lock (failedDownParts)
                        {
                            failedDownParts.Add(downFileModel);
                        }
                        isLast = downFileModel.Chunks.Count + downFileModel.CurDownloadObjs.Count < 1;
                    }
                    if (isLast)
                    {
                            (((object[])status)[6] as FileStream).Close();
                        var result = new ResultBase<string>() { Success = false };
                        //加入事件
                        var eventData = new DownloadSuccessEventData(((object[])status)[4], result);
                        EventBus.Instance.AsycTriggerAction(eventData);
                    }
                }
            }
            finally
            {
                // Every outcome, a retry included, disposes this request's client; a retry builds
                // its own in DownloadFileing.
                HttpClient httpClient = ((object[])status)[5] as HttpClient;
                if (httpClient != null)
                {
                    httpClient.Dispose();
                    httpClient = null;
                }
            }
        }
        /// <summary>
        /// 合成文件
        /// </summary>
        private void MergeFiles(string strInputDirectory, string strMergeResultFile)
        {
            // Directory.GetFiles returns full paths, and the folder must hold only part files,
            // since every name is parsed as a number.
            List<string> lsFiles = Directory.GetFiles(strInputDirectory).ToList();
            int iFileCount = lsFiles.Count;
            // Sorts by the number after the last backslash, so part 10 follows part 9, where plain
            // string order would put "10" before "2".
            lsFiles = lsFiles.OrderBy((n) => Convert.ToInt32(n.Split('\\').ToList().LastOrDefault())).ToList();
            //合成文件
            Log.Info("开始合成下载的分片：分片总数[" + iFileCount.ToString() + "] 文件名 - 【" + strMergeResultFile + "】");

            // Create truncates, so no trailing bytes of a longer existing file remain.
            FileStream fsClient = new FileStream(strMergeResultFile, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(fsClient);
            long initLength = 0;
            FileStream fsInput = null;
            BinaryReader reader = null;
            string packageLength = "";
            // Each part is read whole and appended in sorted order; when the size was known, no
            // part exceeds partSize bytes.
            for (int i = 0; i < iFileCount; i++)
            {
                Log.Info("合并第" + (i + 1).ToString() + "合并的文件名 - 【" + lsFiles[i] + "】");
                fsInput = new FileStream(lsFiles[i], FileMode.Open);
                reader = new BinaryReader(fsInput);
                writer.Write(reader.ReadBytes((int)fsInput.Length));
                if (initLength == 0)
                {
                    initLength = reader.BaseStream.Length;
                    packageLength = initLength.ToString().PadLeft(20, '0');
                }
                reader.Close();
                fsInput.Close();
            }
            //获取写入的标识
            packageLength = packageLength.Trim(new char[] { ',' });
            writer.Flush();
            writer.Close();
            fsClient.Close();
            fsInput = null;
            reader = null;
            //删除临时文件
            Directory.Delete(strInputDirectory, true);
        }

        /// <summary>
        /// Public entry to the protected OnNetChanged, so code outside this class can report
        /// network state changes.
        /// </summary>
        public void NetChanged(bool isNetError)
        {
            OnNetChanged(isNetError);
        }
    }
}
