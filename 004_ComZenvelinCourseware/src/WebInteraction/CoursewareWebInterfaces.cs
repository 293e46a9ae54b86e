/*
 * Wraps the HTTP calls a courseware library client makes: catalog lookups, saving an item to the
 * cloud, single-file fetches and a chunked byte-range download. The catalog calls post either a
 * JSON dictionary through the overridden PostUrlMetod or a one-field multipart form straight
 * through MainClient, then deserialize a ResultBase envelope. An Unauthorized code pushes the
 * token over the named pipe, and the multipart calls also raise event 201 on the EventBus.
 * DownloadPart probes the file's headers and hands DownloadPartStart to BasicUtil.SetThreads.
 * DownloadPartStart splits the file into numbered parts and feeds them to DownloadFileing up to a
 * concurrency cap. Each response lands in DownloadingEnd, which stores the part, retries failures,
 * and on the last part calls MergeFiles and raises the completion event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Courseware.Dictionaries;
using Com.Zenvelin.Courseware.Events;
using Com.Zenvelin.Courseware.Interaction.DataModel;
using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using EventCore;
using Newtonsoft.Json;
using ResultBase = Com.Zenvelin.Web.Model.ResultBase;

namespace Com.Zenvelin.Courseware.WebInteraction
{
    public class CoursewareWebInterfaces : HttpInterfaces
    {
        #region Fields and Properties

        /// <summary>
        /// Event id raised with the current token when a multipart catalog call returns
        /// Unauthorized. The JSON calls that go through the PostUrlMetod override only push the
        /// token over the pipe and never raise this event.
        /// </summary>
        private const long TokenInvalidEventId = 201L;

        /// <summary>
        /// Base part size of 102400 bytes. SetPartCount uses whole multiples of it so that no
        /// download is split into more than 5000 parts.
        /// </summary>
        private int partSize = 1024 * 100;
        /// <summary>
        /// Active chunked downloads keyed by destination path. DownloadFileing and DownloadingEnd
        /// find their DownloadPartModel by the chunk's DesFilePath, and removing a key is how a
        /// download is dropped or finished.
        /// </summary>
        private readonly Dictionary<string, DownloadPartModel> downPartTagFiles = new Dictionary<string, DownloadPartModel>();
        /// <summary>
        /// Instance-wide part count, overwritten by every DownloadPartStart call. DownloadingEnd
        /// gets its own copy through the state array, so a later overwrite does not change chunks
        /// that are already queued.
        /// </summary>
        private long partCount = 1;
        /// <summary>
        /// Reset to 0 at the start of each DownloadPartStart. It is incremented under the
        /// downPartTagFiles lock for each chunk callback that does not take the retry path.
        /// </summary>
        private long successPart;

        /// <summary>
        /// Backing field for Main, created on first read.
        /// </summary>
        private static CoursewareWebInterfaces main;

        /// <summary>
        /// Shared instance with a 40 second timeout. It is built without a token, unlike the
        /// instances returned by Create.
        /// </summary>
        public static CoursewareWebInterfaces Main
        {
            get
            {
                if (main == null)
                {
                    main = new CoursewareWebInterfaces(40);
                }

                return main;
            }
        }

        #endregion

        /// <summary>
        /// The timeout is in seconds and goes to the base class together with Constants.BaseUrl.
        /// </summary>
        private CoursewareWebInterfaces(double timeout = 40) : base(Constants.BaseUrl, timeout)
        {
        }


        /// <summary>
        /// Builds a separate instance that Main never returns. Its timeout is timeSpan.TotalSeconds
        /// and its token is set before the instance is handed out.
        /// </summary>
        public static CoursewareWebInterfaces Create(string token, TimeSpan timeSpan)
        {
            var newIntfs = new CoursewareWebInterfaces(timeSpan.TotalSeconds);
            newIntfs.SetToken(token);
            return newIntfs;
        }

        /// <summary>
        /// Fetches url into filePath unless that file already exists; an existing file counts as
        /// success even if it is empty. Three binary media types are streamed to disk. Any other
        /// successful body is parsed as the server's ResultBase JSON, which is how error envelopes
        /// reach the caller.
        /// </summary>
        public async Task<ResultBase<string>> GetDownloadWbThumbnail(string url, string filePath)
        {
            var result = new ResultBase<string>();
            try
            {
                if (File.Exists(filePath))
                {
                    result.Success = true;
                    return result;
                }

                var response = await GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    // Only these three media types count as file content. A successful response of
                    // any other type, such as JSON, skips the file write and goes to the
                    // deserialize step below.
                    if (response.Content.Headers.ContentType.MediaType == "application/octet-stream" || response.Content.Headers.ContentType.MediaType == "application/pdf" || response.Content.Headers.ContentType.MediaType == "audio/mpeg")
                    {
                        var stream = await response.Content.ReadAsStreamAsync();

                        using (FileStream fileStream = File.Create(filePath))
                        {
                            await stream.CopyToAsync(fileStream);
                        }

                        stream.Close();
                        result.Success = true;
                        return result;
                    }

                    // Replaces the local result with the server envelope, so Success and Message
                    // come entirely from the response body.
                    result = JsonConvert.DeserializeObject<ResultBase<string>>(await response.Content.ReadAsStringAsync());
                    return result;
                }

                // For a non-success status the code and message are copied from the response
                // object, and Success keeps its default value.
                result.Code = response.Code;
                result.Message = response.Message;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing Content-Type header, ends here with a generic
                // message. A partly written file may remain at filePath.
                Log.Error("", ex);
                result.Message = "系统异常，请稍后重试";
            }

            return result;
        }

        /// <summary>
        /// Posts an empty JSON body through the PostUrlMetod override, so an Unauthorized reply
        /// pushes the token over the pipe. On an exception the empty result gets a network-error
        /// message.
        /// </summary>
        public async Task<ResultBase<BaseDataMsg>> GetBaseData()
        {
            var result = new ResultBase<BaseDataMsg>();
            try
            {
                result = await PostUrlMetod<ResultBase<BaseDataMsg>>("/service-file/lib/baseData", new Dictionary<string, object>());
            }
            catch (Exception e)
            {
                Log.Error("GetBaseData：", e);
                result.Message = "网络异常，请检查网络设置";
            }

            return result;
        }

        /// <summary>
        /// Same pattern as GetBaseData, returning a list of stages.
        /// </summary>
        public async Task<ResultBase<List<StagesMsg>>> GetStages()
        {
            var result = new ResultBase<List<StagesMsg>>();
            try
            {
                result = await PostUrlMetod<ResultBase<List<StagesMsg>>>("/service-file/lib/stages", new Dictionary<string, object>());
            }
            catch (Exception e)
            {
                Log.Error("GetStages：", e);
                result.Message = "网络异常，请检查网络设置";
            }

            return result;
        }

        /// <summary>
        /// First step of the catalog walk: stage to subjects to versions to books to chapters to
        /// items. It posts stageId as a multipart form field directly on MainClient, which bypasses
        /// the PostUrlMetod override. That is why Unauthorized is handled here, both over the pipe
        /// and on the EventBus.
        /// </summary>
        public async Task<ResultBase<List<SubjectsMsg>>> GetSubjects(long stageId)
        {
            var result = new ResultBase<List<SubjectsMsg>>();
            try
            {
                var content = new MultipartFormDataContent
                {
                    {new StringContent(stageId.ToString()), "stageId"},
                };
                var response = await MainClient.PostAsync("/service-file/lib/subjects", content);
                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<ResultBase<List<SubjectsMsg>>>(await response.Content.ReadAsStringAsync());
                    // The HTTP status can be 2xx while the envelope carries Unauthorized, so the
                    // code is checked after deserializing.
                    if (result.Code == ErrorCode.Unauthorized)
                    {
                        PipeInterfaces.Instances().PushTokenInvalid(Token);
                        // Event 201 carries the rejected token as its data.
                        EventBus.GetInstance().AsycTriggerId(
                            new EventData<string>(TokenInvalidEventId, Token));
                    }
                }
                else
                {
                    // A non-success status is only logged, and the caller receives the empty
                    // result created at the top.
                    Log.Error(response);
                }
            }
            catch (Exception e)
            {
                Log.Error("GetSubjects", e);
                // The result is replaced rather than reused, because deserialization may already
                // have assigned it before the exception.
                result = new ResultBase<List<SubjectsMsg>>();
                result.Message = "系统异常，请稍后重试";
                result.Success = false;
            }

            return result;
        }

        /// <summary>
        /// Same flow as GetSubjects, keyed by subjectId.
        /// </summary>
        public async Task<ResultBase<List<VersionsMsg>>> GetVersions(long subjectId)
        {
            var result = new ResultBase<List<VersionsMsg>>();
            try
            {
                var content = new MultipartFormDataContent
                {
                    {new StringContent(subjectId.ToString()), "subjectId"},
                };
                var response = await MainClient.PostAsync("/service-file/lib/versions", content);
                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<ResultBase<List<VersionsMsg>>>(await response.Content.ReadAsStringAsync());
                    if (result.Code == ErrorCode.Unauthorized)
                    {
                        PipeInterfaces.Instances().PushTokenInvalid(Token);
                        EventBus.GetInstance().AsycTriggerId(
                            new EventData<string>(TokenInvalidEventId, Token));
                    }
                }
                else
                {
                    Log.Error(response);
                }
            }
            catch (Exception e)
            {
                Log.Error("GetVersions", e);
                result = new ResultBase<List<VersionsMsg>>();
                result.Message = "系统异常，请稍后重试";
                result.Success = false;
            }

            return result;
        }

        /// <summary>
        /// Same flow as GetSubjects, keyed by versionId.
        /// </summary>
        public async Task<ResultBase<List<BooksMsg>>> GetBooks(long versionId)
        {
            var result = new ResultBase<List<BooksMsg>>();
            try
            {
                var content = new MultipartFormDataContent
                {
                    {new StringContent(versionId.ToString()), "versionId"},
                };
                var response = await MainClient.PostAsync("/service-file/lib/books", content);
                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<ResultBase<List<BooksMsg>>>(await response.Content.ReadAsStringAsync());
                    if (result.Code == ErrorCode.Unauthorized)
                    {
                        PipeInterfaces.Instances().PushTokenInvalid(Token);
                        EventBus.GetInstance().AsycTriggerId(
                            new EventData<string>(TokenInvalidEventId, Token));
                    }
                }
                else
                {
                    Log.Error(response);
                }
            }
            catch (Exception e)
            {
                Log.Error("GetBooks", e);
                result = new ResultBase<List<BooksMsg>>();
                result.Message = "系统异常，请稍后重试";
                result.Success = false;
            }

            return result;
        }

        /// <summary>
        /// Same flow as GetSubjects, keyed by bookId.
        /// </summary>
        public async Task<ResultBase<List<ChaptersMsg>>> GetChapters(long bookId)
        {
            var result = new ResultBase<List<ChaptersMsg>>();
            try
            {
                var content = new MultipartFormDataContent
                {
                    {new StringContent(bookId.ToString()), "bookId"},
                };
                var response = await MainClient.PostAsync("/service-file/lib/chapters", content);
                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<ResultBase<List<ChaptersMsg>>>(await response.Content.ReadAsStringAsync());
                    if (result.Code == ErrorCode.Unauthorized)
                    {
                        PipeInterfaces.Instances().PushTokenInvalid(Token);
                        EventBus.GetInstance().AsycTriggerId(
                            new EventData<string>(TokenInvalidEventId, Token));
                    }
                }
                else
                {
                    Log.Error(response);
                }
            }
            catch (Exception e)
            {
                Log.Error("GetChapters", e);
                result = new ResultBase<List<ChaptersMsg>>();
                result.Message = "系统异常，请稍后重试";
                result.Success = false;
            }

            return result;
        }

        /// <summary>
        /// Same flow as GetSubjects. It posts chapterId to the items endpoint and returns a
        /// CoursewareCollection.
        /// </summary>
        public async Task<ResultBase<CoursewareCollection>> GetCoursewareData(long chapterId)
        {
            var result = new ResultBase<CoursewareCollection>();
            try
            {
                var content = new MultipartFormDataContent
                {
                    {new StringContent(chapterId.ToString()), "chapterId"},
                };
                var response = await MainClient.PostAsync("/service-file/lib/items", content);
                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<ResultBase<CoursewareCollection>>(await response.Content.ReadAsStringAsync());
                    if (result.Code == ErrorCode.Unauthorized)
                    {
                        PipeInterfaces.Instances().PushTokenInvalid(Token);
                        EventBus.GetInstance().AsycTriggerId(
                            new EventData<string>(TokenInvalidEventId, Token));
                    }
                }
                else
                {
                    Log.Error(response);
                }
            }
            catch (Exception e)
            {
                Log.Error("GetChapters", e);
                result = new ResultBase<CoursewareCollection>();
                result.Message = "系统异常，请稍后重试";
                result.Success = false;
            }

            return result;
        }

        /// <summary>
        /// Same flow as GetSubjects. It posts fileId to the detail endpoint and returns a single
        /// CoursewareModel.
        /// </summary>
        public async Task<ResultBase<CoursewareModel>> GetCoursewareDetailById(long fileId)
        {
            var result = new ResultBase<CoursewareModel>();
            try
            {
                var content = new MultipartFormDataContent
                {
                    {new StringContent(fileId.ToString()), "fileId"},
                };
                var response = await MainClient.PostAsync("/service-file/lib/detail", content);
                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<ResultBase<CoursewareModel>>(await response.Content.ReadAsStringAsync());
                    if (result.Code == ErrorCode.Unauthorized)
                    {
                        PipeInterfaces.Instances().PushTokenInvalid(Token);
                        EventBus.GetInstance().AsycTriggerId(
                            new EventData<string>(TokenInvalidEventId, Token));
                    }
                }
                else
                {
                    Log.Error(response);
                }
            }
            catch (Exception e)
            {
                Log.Error("GetChapters", e);
                result = new ResultBase<CoursewareModel>();
                result.Message = "系统异常，请稍后重试";
                result.Success = false;
            }

            return result;
        }

        /// <summary>
        /// Posts fileId and parentId as JSON through the override; parentId defaults to 0. An
        /// exception gives a save-failed message instead of the network one.
        /// </summary>
        public async Task<ResultBase<string>> SaveToCloud(long fileId, long parentId = 0)
        {
            var result = new ResultBase<string>();
            try
            {
                var dict = new Dictionary<string, object> {{"fileId", fileId}, {"parentId", parentId}};
                result = await PostUrlMetod<ResultBase<string>>("/service-file/lib/fork", dict);
            }
            catch (Exception e)
            {
                Log.Error("SaveToCloud：", e);
                result.Message = "保存失败，请稍后再试!";
            }

            return result;
        }

        /// <summary>
        /// Synchronous entry point for a chunked download; it blocks on .Result for the header
        /// probe. Success true here means either the file was already present or the transfer was
        /// handed off. The real outcome arrives later as a DownloadCoursewareFileSuccessEventData,
        /// and code 5757 marks the two local rejections.
        /// </summary>
        public ResultBase<string> DownloadPart(string url, string desFilePath, object fileModel)
        {
            ResultBase<string> ret = new ResultBase<string>();
            if (string.IsNullOrEmpty(url))
            {
                ret.Success = false;
                ret.Message = "下载地址为空！";
                ret.Code = 5757;
                return ret;
            }

            // The probe client's base address is only scheme and authority. GetAsync receives the
            // full absolute url, which takes precedence over that base.
            Uri downUrl = new Uri(url);
            HttpClient httpClient = new HttpClient
            {
                BaseAddress = new Uri(downUrl.Scheme + "://" + downUrl.Authority),
                Timeout = TimeSpan.FromMinutes(10)
            };
            FileStream fileStream = null;

            try
            {
                // A non-empty file counts as done, and listeners get the same success event a
                // finished download would raise. The length test matters because OpenWrite below
                // leaves an empty file behind; a later call with that empty file downloads again.
                if (File.Exists(desFilePath) && new FileInfo(desFilePath).Length > 0)
                {
                    ret.Success = true;
                    DownloadCoursewareFileSuccessEventData eventData = new DownloadCoursewareFileSuccessEventData(fileModel, ret, desFilePath);
                    // 事件发送操作
                    EventBus.GetInstance().AsycTriggerAction(eventData);
                    return ret;
                }

                // This handle is never written to. The parts go to temp files, and MergeFiles
                // recreates this path, so every exit must close the handle first.
                fileStream = File.OpenWrite(desFilePath);
                httpClient.DefaultRequestHeaders.Remove("X-Authorization");
                httpClient.DefaultRequestHeaders.Add("X-Authorization", this.Token);
                // The placeholder query is stripped and the token is sent as a header instead.
                // ResponseHeadersRead returns once the headers arrive, because only the headers
                // are needed here.
                HttpResponseMessage response = httpClient.GetAsync(url.Replace("?X-Authorization=${X-Authorization}", ""), HttpCompletionOption.ResponseHeadersRead)
                    .Result;
                // A JSON body means the server answered with a result envelope instead of file
                // bytes, and it is returned to the caller as is.
                if (response.Content.Headers.ContentType.ToString() == "application/json")
                {
                    fileStream.Close();
                    ret = JsonConvert.DeserializeObject<ResultBase<string>>(response.Content.ReadAsStringAsync().Result);
                    return ret;
                }

                long? contentLength = response.Content.Headers.ContentLength;
                // A declared length of zero is reported as a finished download of an empty file. A
                // missing length (null) does not match here and goes on to the chunked path.
                if (contentLength == 0)
                {
                    ret.Success = true;
                    fileStream.Close();
                    DownloadCoursewareFileSuccessEventData eventData2 = new DownloadCoursewareFileSuccessEventData(fileModel, ret, desFilePath);
                    // 事件发送操作
                    EventBus.GetInstance().AsycTriggerAction(eventData2);
                    return ret;
                }

                // Parts are fetched with Range headers, so a server without Accept-Ranges: bytes
                // is rejected with code 5757.
                if (response.Headers.AcceptRanges.Contains("bytes"))
                {
                    contentLength = response.Content.Headers.ContentLength;
                }
                else
                {
                    ret.Success = false;
                    fileStream.Close();
                    ret.Message = "服务器不支持断点";
                    ret.Code = 5757;
                    return ret;
                }

                if (response.IsSuccessStatusCode)
                {
                    // Only these five media types start the chunked transfer. The open fileStream
                    // and the probed length go to DownloadPartStart, which is responsible for
                    // closing the stream.
                    if (response.Content.Headers.ContentType.MediaType == "application/octet-stream" || response.Content.Headers.ContentType.MediaType == "audio/mpeg"
                                                                                                     || response.Content.Headers.ContentType.MediaType == "video/mp4" || response.Content.Headers.ContentType.MediaType == "application/pdf"
                                                                                                     || response.Content.Headers.ContentType.MediaType == "image/png")
                    {
                        BasicUtil.SetThreads(() => DownloadPartStart(url, desFilePath, fileStream, contentLength, fileModel));
                        ret.Success = true;
                        return ret;
                    }

                    fileStream.Close();
                    ret = JsonConvert.DeserializeObject<ResultBase<string>>(response.Content.ReadAsStringAsync().Result);
                    return ret;
                }

                fileStream.Close();
                // On a non-success status the code is the numeric HTTP status.
                ret.Code = (int) response.StatusCode;
                ret.Message = "网络异常，请检查网络设置";
            }
            catch (Exception ex)
            {
                fileStream?.Close();
                // The message holds the whole exception text, stack trace included.
                ret.Message = ex.ToString();
            }
            finally
            {
                // Disposing the probe client does not affect the chunk requests, because each of
                // them creates its own client in DownloadFileing.
                if (httpClient != null)
                {
                    httpClient.Dispose();
                    httpClient = null;
                }
            }

            return ret;
        }

        /// <summary>
        /// Registers the download, sizes the parts, queues one DownChunkModel per missing part
        /// file, then dispatches chunks until none are left queued. The loop ends once every chunk
        /// has been started, not finished. Completion, merging and the success event happen in the
        /// DownloadingEnd call that handles the last outstanding chunk.
        /// </summary>
        private void DownloadPartStart(string url, string desFilePath, FileStream fileStream,
            long? contentLength, object fileModel)
        {
            try
            {
                Log.Debug("DownloadPartStart:" + desFilePath);
                DownloadPartModel downModel = new DownloadPartModel
                {
                    FileName = desFilePath
                };
                // The callbacks look models up by this path, so a second request for a path still
                // in the dictionary would feed the first model and never end: it is closed and
                // reported failed here, and the first download goes on.
                lock (downPartTagFiles)
                {
                    if (!downPartTagFiles.ContainsKey(desFilePath))
                    {
                        downPartTagFiles.Add(desFilePath, downModel);
                    }
                    else
                    {
                        Log.Debug("资源库 DownloadPartStart: 已存在正在下载的项....." + desFilePath);
                        fileStream.Close();
                        var failed = new DownloadCoursewareFileSuccessEventData(fileModel, new ResultBase<string> {Success = false}, desFilePath);
                        EventBus.GetInstance().AsycTriggerAction(failed);
                        return;
                    }
                }

                // successPart restarts for each call even though the field is shared by the
                // instance.
                successPart = 0;
                // contentLength is null when the server sends no length (a chunked reply). It then
                // counts as 0, and the zero count is raised to 1: one chunk, fetched whole.
                partCount = SetPartCount(contentLength ?? 0, out var partSizess);

                if (partCount == 0)
                {
                    partCount = 1;
                }

                lock (downPartTagFiles)
                {
                    // TotalPartCount adds up over all downloads. DownloadingEnd divides
                    // TotalSuccessPartCount by it to get the overall percentage.
                    CoursewareGlobal.Instance.TotalPartCount += partCount;
                }
                // The folder name ends in a fresh GUID, so the folder is new for each call, the
                // part-file list is normally empty, and every part is queued.
                string tempPath = Path.Combine(Constants.TempFolder, Path.GetFileName(desFilePath) + Guid.NewGuid().ToString("N"));
                if (!Directory.Exists(tempPath))
                {
                    FileUtil.CreateDirectory(tempPath);
                }

                downModel.PartDir = tempPath;
                List<string> tmpFiles = Directory.GetFiles(tempPath).ToList();
                // Parts are numbered 1 to partCount and each part file is named by its number.
                // MergeFiles parses those names as integers to restore the order. All chunks get
                // the same PartSize, and DownloadFileing shortens the last one.
                for (int i = 1; i < partCount + 1; i++)
                {
                    try
                    {
                        string strPartFileName = Path.Combine(tempPath, i.ToString());
                        if (tmpFiles.Contains(strPartFileName))
                        {
                            continue;
                        }

                        var newfile = new DownChunkModel
                        {
                            PartNumber = i,
                            PartSize = partSizess,
                            FileName = strPartFileName,
                            DesFilePath = desFilePath
                        };
                        downModel.Chunks.Add(newfile);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("资源库 DownloadPartStart", ex);
                    }
                }

                // Nothing was queued, so all part files already exist and the file is merged at
                // once. The stream is closed before MergeFiles recreates the same path.
                if (downModel.Chunks.Count <= 0)
                {
                    fileStream.Close();
                    downPartTagFiles.Remove(desFilePath);
                    MergeFiles(downModel.PartDir, downModel.FileName);
                    downModel.Chunks.Clear();
                    ResultBase<string> ret2 = new ResultBase<string> {Success = true};
                    DownloadCoursewareFileSuccessEventData eventData = new DownloadCoursewareFileSuccessEventData(fileModel, ret2, downModel.FileName);
                    // 事件发送操作
                    EventBus.GetInstance().AsycTriggerAction(eventData);
                    Thread.Sleep(10);
                    return;
                }

                // Each pass checks for logout, then network error, then cancellation, and only
                // after that starts a chunk if a slot is free.
                do
                {
                    try
                    {
                        // A UserId of -1 is treated as logged out. The branch clears every tracked
                        // download, not only this one, deletes the destination and returns without
                        // raising an event. The cast requires the stored value to be a boxed long.
                        if ((long) GlobalConfig.GetParams("UserId", null) == -1)
                        {
                            downPartTagFiles.Clear();
                            downModel.Chunks.Clear();
                            if (File.Exists(desFilePath))
                            {
                                fileStream.Close();
                                File.Delete(desFilePath);
                            }

                            return;
                        }

                        // In a do-while, continue jumps to the loop condition. That condition
                        // still holds because no chunk was taken, so the loop keeps polling once a
                        // second.
                        if (CoursewareGlobal.Instance.IsNetError)
                        {
                            Thread.Sleep(1000);
                            continue;
                        }

                        // fileModel must be a CoursewareModel here. The cancel event carries a
                        // null result and an empty path. Chunks already in flight are not stopped,
                        // but their callbacks no longer find this path among the tracked
                        // downloads.
                        if ((fileModel as CoursewareModel).IsCancel)
                        {
                            downPartTagFiles.Remove(desFilePath);
                            downModel.Chunks.Clear();
                            Log.Debug("下载过程中，用户主动取消，停止剩余的分片下载！");
                            DownloadCoursewareFileSuccessEventData eventData = new DownloadCoursewareFileSuccessEventData(fileModel, null, "");
                            // 事件发送操作
                            EventBus.GetInstance().AsycTriggerAction(eventData);
                            if (File.Exists(desFilePath))
                            {
                                fileStream.Close();
                                File.Delete(desFilePath);
                            }

                            break;
                        }

                        // MaxActiveNum caps the number of concurrent requests. A chunk moves from
                        // Chunks to CurDownloadObjs under the same lock DownloadingEnd uses, so
                        // Chunks plus CurDownloadObjs stays above zero until the final chunk's
                        // callback.
                        if (downModel.MaxActiveNum > downModel.CurDownloadObjs.Count)
                        {
                            DownChunkModel item;
                            lock (downModel.CurDownloadObjs)
                            {
                                item = downModel.Chunks.First();
                                downModel.Chunks.Remove(item);
                                downModel.CurDownloadObjs.Add(item);
                            }
                            // fileSize is passed as contentLength ?? 0, so an unknown length
                            // reaches DownloadFileing as 0, which suppresses the Range header.
                            DownloadFileing(item, url, partCount, contentLength ?? 0, fileModel, fileStream, partSizess);
                        }

                        Thread.Sleep(10);
                    }
                    catch (Exception e)
                    {
                        Log.Error("资源库 DownloadPartStart: do_while" + e);
                        Thread.Sleep(10);
                    }
                } while (downModel.Chunks.Count > 0);
            }
            catch (Exception e)
            {
                Log.Error("资源库 DownloadPartStart: " + e);
            }
        }

        /// <summary>
        /// Issues one byte-range request for a chunk (a plain GET when the size is unknown). The
        /// result is handled in DownloadingEnd, which receives an object array by position. The
        /// order is chunk, original url, partCount, fileSize, fileModel, httpClient, fileStream,
        /// partNewSize, and it must match the indexes read there.
        /// </summary>
        private void DownloadFileing(DownChunkModel model, string url,
            long partCount, long fileSize, object fileModel, object fileStream, long partNewSize)
        {
            try
            {
                Log.Debug(string.Format("DownloadFileing:{0}", model));
                string tempUrl = url;
                // tempUrl keeps the unmodified url so that a retry from DownloadingEnd can start
                // from the same input. The request then uses the path and query relative to the
                // new client's base address.
                url = url.Replace("?X-Authorization=${X-Authorization}", " "); // 替换token信息
                Uri u = new Uri(url);
                var basePath = u.Scheme + "://" + u.Authority;
                // Each attempt gets its own client with a 5 second timeout. The client travels in
                // the state array at index 5, and DownloadingEnd disposes it.
                HttpClient httpClient = new HttpClient
                {
                    BaseAddress = new Uri(basePath),
                    Timeout = TimeSpan.FromSeconds(5)
                };
                url = u.PathAndQuery.Trim('/');
                httpClient.DefaultRequestHeaders.Remove("X-Authorization");
                httpClient.DefaultRequestHeaders.Add("X-Authorization", this.Token);
                // Range bounds are inclusive. For example, with a 102400 byte part size, part 3
                // gets start 204800, end 307199 and a read size of 102400.
                long start = (model.PartNumber - 1) * partNewSize;
                long end = model.PartNumber * partNewSize - 1;
                int readSize = (int) partNewSize;
                // The last part ends at the file's final byte. For example, a 1000000 byte file in
                // 10 parts gives part 10 a start of 921600 and a read size of 78400. An unknown size
                // (0) has only this one part, fetched whole without a Range and read to its end.
                if (model.PartNumber == partCount && fileSize > 0)
                {
                    end = fileSize - 1;
                    readSize = (int) (fileSize - start);
                }

                // DownloadingEnd uses ReadLength as both its buffer size and its maximum count per
                // Read call.
                model.ReadLength = readSize;
                if (fileSize > 0) httpClient.DefaultRequestHeaders.Range = new System.Net.Http.Headers.RangeHeaderValue(start, end);
                // ContinueWith runs DownloadingEnd whether the request completes, faults or times
                // out, so all outcomes are handled there. The continuation task itself is
                // discarded.
                httpClient.GetAsync(url).ContinueWith(DownloadingEnd,
                    new object[] {model, tempUrl, partCount, fileSize, fileModel, httpClient, fileStream, partNewSize});
            }
            catch (Exception e)
            {
                // This runs when building the request throws. The chunk is still counted in
                // CurDownloadObjs, so a sum minus one below 1 means it was the only chunk left.
                // For example, 0 queued and 1 active gives 0, so the download is closed, dropped
                // and reported failed. With more chunks outstanding the method returns without
                // logging.
                if (downPartTagFiles.Count > 0)
                {
                    DownloadPartModel downModel = downPartTagFiles.GetValue(model.DesFilePath);
                    if (downModel != null)
                    {
                        if (downModel.Chunks.Count + downModel.CurDownloadObjs.Count - 1 < 1)
                        {
                            (fileStream as FileStream).Close();
                            ResultBase<string> ret2 = new ResultBase<string>()
                            {
                                Success = false
                            };
                            downPartTagFiles.Remove(downModel.FileName);
                            downModel.Chunks.Clear();
                            DownloadCoursewareFileSuccessEventData eventData = new DownloadCoursewareFileSuccessEventData(fileModel, ret2, downModel.FileName);
                            EventBus.GetInstance().AsycTriggerAction(eventData);
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                Log.Error("资源库 DownloadFileing Error", e);
            }
        }

        /// <summary>
        /// Continuation for one chunk request; status is the object array built in DownloadFileing.
        /// A good response is written to the chunk's part file. A failed one waits out any network
        /// error and reissues the same chunk, with no attempt count kept. The callback that clears
        /// the last outstanding chunk merges the parts and raises the success event. Every path
        /// except the retry advances the global progress counters.
        /// </summary>
        private void DownloadingEnd(Task<HttpResponseMessage> obj, object status)
        {
            var success = true;
            Thread.Sleep(1);
            DownChunkModel chunk = ((object[]) status)[0] as DownChunkModel;
            if (chunk == null)
            {
                // This throw happens before the try, so it surfaces only in the discarded
                // continuation task.
                throw new ArgumentException("资源库 DownloadingEnd fileChunk is Null");
            }

            // An empty dictionary, as left by the logout branch, ends the callback before any data
            // is read.
            if (downPartTagFiles.Count <= 0)
            {
                Log.Debug("资源库 downPartTagFiles Count is Zero");
                return;
            }

            DownloadPartModel downModel = downPartTagFiles.GetValue(chunk.DesFilePath);
            try
            {
                string msg = null;
                msg = string.Format("资源库 DownloadingEnd obj.Status:{0}", obj.Status);
                Log.Debug(msg);
                // Success needs a completed task, a 2xx status and a user that is still logged in.
                // A 5 second client timeout arrives as a canceled task and takes the retry branch.
                if (obj.Status == TaskStatus.RanToCompletion && obj.Result.IsSuccessStatusCode &&
                    (long) GlobalConfig.GetParams("UserId", null) != -1)
                {
                    using (Stream stream = obj.Result.Content.ReadAsStreamAsync().Result)
                    {
                        // The read loop runs until the stream ends, so the part file receives the
                        // whole body even if it is longer than one buffer. FileMode.Create
                        // overwrites a part left by an earlier attempt.
                        byte[] buffer = new byte[chunk.ReadLength];
                        int numBytesToRead;
                        using (FileStream fileChunk =
                            new FileStream(chunk.FileName, FileMode.Create, FileAccess.Write))
                        {
                            while ((numBytesToRead = stream.Read(buffer, 0, chunk.ReadLength)) > 0)
                            {
                                fileChunk.Write(buffer, 0, numBytesToRead);
                            }
                        }
                    }
                }
                else
                {
                    // Clearing success keeps this attempt out of the progress counters. The chunk
                    // stays in CurDownloadObjs during the retry, so no other callback can see
                    // itself as last.
                    success = false;
                    msg = string.Format("资源库 DownloadingEnd Error Chunks :{0}", status);
                    Log.Error(msg);
                    while (CoursewareGlobal.Instance.IsNetError)
                    {
                        Thread.Sleep(5000);
                    }

                    // Arguments are read back by position from the array built in DownloadFileing.
                    // Index 5, the old client, is skipped, and finally disposes it.
                    DownloadFileing(chunk,
                        ((object[]) status)[1].ToString(), // url
                        (long) ((object[]) status)[2], // partCount
                        (long) ((object[]) status)[3], // fileSize
                        ((object[]) status)[4], // fileModel
                        ((object[]) status)[6], // fileStream
                        (long) ((object[]) status)[7] // partNewSize
                    );
                    // The finally block still runs after this return and disposes this attempt's
                    // client.
                    return;
                }

                // With no model, for example after a cancel removed the path, the part file has
                // been written but nothing more happens.
                if (downModel == null)
                {
                    Log.Debug("资源库 downModel is NULL");
                    return;
                }

                bool isLast;
                // Removing the chunk and testing under the dispatch lock means only the callback
                // that clears the final chunk sees isLast. For example, with 0 queued and {A, B}
                // active, A's callback leaves 1 and B's leaves 0.
                lock (downModel.CurDownloadObjs)
                {
                    downModel.CurDownloadObjs.Remove(chunk);
                    isLast = downModel.Chunks.Count + downModel.CurDownloadObjs.Count < 1;
                }

                if (isLast)
                {
                    ((FileStream) ((object[]) status)[6]).Close();
                    MergeFiles(downModel.PartDir, downModel.FileName);
                    ResultBase<string> ret2 = new ResultBase<string> {Success = true};
                    lock (downPartTagFiles)
                    {
                        downPartTagFiles.Remove(downModel.FileName);
                    }
                    downModel.Chunks.Clear();
                    DownloadCoursewareFileSuccessEventData eventData = new DownloadCoursewareFileSuccessEventData(((object[]) status)[4], ret2, downModel.FileName);
                    // 事件发送操作
                    EventBus.GetInstance().AsycTriggerAction(eventData);
                }

                msg = string.Format("资源库 DownloadingEnd Chunks Count:{0}", downModel.Chunks.Count + downModel.CurDownloadObjs.Count);
                Log.Info(msg);
            }
            catch (Exception ex)
            {
                Log.Error("资源库 DownloadingEnd Error:" + ex);
                // This uses the same only-one-left test as DownloadFileing's catch and raises a
                // failure event with the fileModel from index 4.
                if (downModel != null && downModel.Chunks.Count + downModel.CurDownloadObjs.Count - 1 < 1)
                {
                    ((FileStream) ((object[]) status)[6]).Close();
                    ResultBase<string> ret2 = new ResultBase<string>()
                    {
                        Success = false
                    };
                    downPartTagFiles.Remove(downModel.FileName);
                    downModel.Chunks.Clear();
                    DownloadCoursewareFileSuccessEventData eventData = new DownloadCoursewareFileSuccessEventData(((object[]) status)[4], ret2, downModel.FileName);
                    EventBus.GetInstance().AsycTriggerAction(eventData);
                }
            }
            finally
            {
                // success is cleared only on the retry path, so this counts the exception path and
                // the missing-model path too. For example, 37 of 120 total parts gives
                // floor(30.83), which is 30.
                if (success)
                {
                    lock (downPartTagFiles)
                    {
                        successPart++;
                        CoursewareGlobal.Instance.TotalSuccessPartCount++;
                        CoursewareGlobal.Instance.SuccessPartCount =
                            (int) Math.Floor((double) CoursewareGlobal.Instance.TotalSuccessPartCount /
                                             CoursewareGlobal.Instance.TotalPartCount * 100.0);
                    }
                }

                // This disposes the client of this attempt only; a retry already started has its
                // own client.
                if (((object[]) status)[5] is HttpClient client)
                {
                    client.Dispose();
                    client = null;
                }
            }
        }

        /// <summary>
        /// Concatenates the numbered part files in numeric order into the destination, then deletes
        /// the part folder with everything in it. Sorting by the parsed number puts 10 after 9, not
        /// after 1; a file name that is not a number makes Convert.ToInt32 throw. Each part is read
        /// into memory whole, which is acceptable because a part is at most one part size.
        /// </summary>
        private void MergeFiles(string strInputDirectory, string strMergeResultFile)
        {
            var fileNames = Directory.GetFiles(strInputDirectory).ToList();
            // The count is taken before sorting, which is safe because sorting does not change the
            // number of files.
            int count = fileNames.Count();
            fileNames = fileNames
                .OrderBy(n => Convert.ToInt32(Path.GetFileName(n))).ToList();
            Log.Info("开始合成下载的分片：分片总数[" + count + "] 文件名 - 【" + strMergeResultFile + "】");
            // Create truncates, so no bytes of an existing file remain past the merged length.
            FileStream writeStream = new FileStream(strMergeResultFile, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(writeStream);
            long partFileNameIndex = 0;
            FileStream readStream = null;
            BinaryReader reader = null;
            string tmpStr = "";
            for (int i = 0; i < count; i++)
            {
                Log.Info("合并第" + (i + 1) + "合并的文件名 - 【" + fileNames[i] + "】");
                readStream = new FileStream(fileNames[i], FileMode.Open);
                reader = new BinaryReader(readStream);
                writer.Write(reader.ReadBytes((int) readStream.Length));
                if (partFileNameIndex == 0)
                {
                    partFileNameIndex = reader.BaseStream.Length;
                    tmpStr = partFileNameIndex.ToString().PadLeft(20, '0');
                }

                reader.Close();
                readStream.Close();
            }

            tmpStr = tmpStr.Trim(',');
            writer.Flush();
            writer.Close();
            writeStream.Close();
            readStream = null;
            reader = null;
            // The part folder is deleted only after the merged file is flushed and closed.
            Directory.Delete(strInputDirectory, true);
        }

        /// <summary>
        /// Returns the part count and, through partNewSize, the part size used for ranges. For
        /// example, 1000000 bytes gives ceil(9.77) = 10 parts of 102400. 600000000 bytes gives 5860
        /// parts at multiple 1, which is above 5000, so multiple 2 gives 204800 byte parts and 2930
        /// parts. A length of 0 gives 0 parts, which the caller raises to 1.
        /// </summary>
        private long SetPartCount(long length, out long partNewSize)
        {
            long multiple = 1;
            var pSize = Math.Ceiling((length / (partSize * (double) multiple)));
            while (pSize > 5000)
            {
                multiple += 1;
                pSize = (long) Math.Ceiling((length / (partSize * (double) multiple)));
            }

            partNewSize = partSize * multiple;
            return (long) pSize;
        }

        /// <summary>
        /// Used by GetBaseData, GetStages and SaveToCloud. An Unauthorized code pushes the token
        /// over the pipe but, unlike the multipart calls, raises no EventBus event.
        /// </summary>
        protected override async Task<T> PostUrlMetod<T>(string url, Dictionary<string, object> dict, string contentType = "application/json")
        {
            var result = await base.PostUrlMetod<T>(url, dict, contentType).ConfigureAwait(false);

            if (result.Code == ErrorCode.Unauthorized)
            {
                PipeInterfaces.Instances().PushTokenInvalid(Token);
            }

            return result;
        }

        /// <summary>
        /// Uploads a hidden temporary copy of fileName as the multipart "file" part, along with
        /// savePath and parentId. The original file name is used as the part's file name. It
        /// returns the status code and the response Content for the caller to read. PostAsync
        /// buffers the body by default, so Content stays readable after the stream closes and the
        /// copy is deleted.
        /// </summary>
        private async Task<ResultBase<HttpContent>> PostFileAsync(string api, string fileName, string savePath, long parentId = 0)
        {
            string fileTemp = null;
            try
            {
                var content = new MultipartFormDataContent
                {
                    {new StringContent(savePath), "savePath"},
                };
                fileTemp = Path.Combine(Constants.TempFolder, Guid.NewGuid().ToString("N") + ".uptmp");
                // The upload stream reads the copy; the original file supplies only its name in
                // the form.
                FileUtil.CopyFile(fileName, fileTemp);
                FileInfo fileInfo = new FileInfo(fileTemp);
                fileInfo.Attributes = FileAttributes.Hidden | FileAttributes.Temporary; //为指定文件添加属性
                using (FileStream fs = File.Open(fileTemp, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    StreamContent sc = new StreamContent(fs);
                    content.Add(sc, "file", Path.GetFileName(fileName));
                    content.Add(new StringContent(parentId.ToString()), "parentId");
                    var response = await MainClient.PostAsync(api, content);
                    sc.Dispose();
                    return new ResultBase<HttpContent>
                    {
                        Code = (int) response.StatusCode,
                        Content = response.Content
                    };
                }
            }
            catch (HttpRequestException ex)
            {
                ResultBase<HttpContent> ret = new ResultBase<HttpContent>();
                // A name-resolution failure or timeout maps to the network message, any other
                // WebException to the server message, and anything else to the exception's own
                // text. Code keeps its default value. Exceptions other than HttpRequestException
                // propagate after finally removes the copy.
                if (ex.InnerException is WebException webEx)
                {
                    if (webEx.Status == WebExceptionStatus.NameResolutionFailure || webEx.Status == WebExceptionStatus.Timeout)
                    {
                        ret.Message = "网络异常，请检查网络设置";
                    }
                    else
                    {
                        ret.Message = "服务器异常";
                    }
                }
                else
                {
                    ret.Message = ex.Message;
                }

                return ret;
            }
            finally
            {
                if (!string.IsNullOrEmpty(fileTemp))
                {
                    FileUtil.DeleteFile(fileTemp);
                }
            }
        }
    }
}
