/*
 * Wraps the cloud-disk service's HTTP API for a desktop client: plain calls post a dictionary or
 * JSON string through the base class and return a ResultBase, turning thrown exceptions into a
 * result that carries a fixed message. Chunked upload copies the local file to a temp file. An
 * init or listParts reply then starts a callback that cuts the copy into hashed PartialStream
 * chunks and feeds them, a few at a time, to UploadStreaming, whose reply handler resends,
 * collects part tags and calls complete when the last chunk ends. Chunked download probes the URL,
 * then DownloadPartStart queues ranged chunk requests whose replies write numbered part files into
 * a temp folder, merged into the destination after the last reply. Transfers in progress are
 * shared between these loops and callbacks through partTagFiles (by uploadId) and downPartTagFiles
 * (by destination path), and each transfer's end is raised as an upload or download event on
 * EventBus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.Events;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction.Model;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using DownloadPartModel = Com.Zenvelin.Cloud.WebInteraction.Model.DownloadPartModel;
using DownChunkModel = Com.Zenvelin.Cloud.WebInteraction.Model.DownChunkModel;
using System.Security;
using EventCore;
using Newtonsoft.Json;

namespace Com.Zenvelin.Cloud.WebInteraction
{
    /// <summary>
    /// Each instance carries its own token and timeout on top of the base class's HTTP handling.
    /// Main is a shared default, while Create builds separate instances that leave Main untouched.
    /// The upload and download maps and lastProgress are instance fields, so a transfer is tracked
    /// only by the instance that started it.
    /// </summary>
    public class CloudDiskWebInterfaces : HttpInterfaces
    {
        /// <summary>
        /// Backing field for Main; it stays null until the getter first runs.
        /// </summary>
        private static CloudDiskWebInterfaces main;

        public static CloudDiskWebInterfaces Main
        {
            get
            {
                // The first read builds the shared instance with a 40-second timeout and sets no
                // token here; later reads return that same object.
                if (main == null) { main = new CloudDiskWebInterfaces(40); }
                return main;
            }
        }

        /// <summary>
        /// The timeout is in seconds and goes with Constants.BaseUrl to the base class.
        /// </summary>
        private CloudDiskWebInterfaces(double timeout = 40) : base(Constants.BaseUrl, timeout)
        {
        }

        /// <summary>
        /// Builds an extra instance whose timeout is the span's total seconds, e.g.
        /// TimeSpan.FromMinutes(2) gives 120; the token is set on this instance only.
        /// </summary>
        public static CloudDiskWebInterfaces Create(string token, TimeSpan timeSpan)
        {
            var main = new CloudDiskWebInterfaces(timeSpan.TotalSeconds);
            main.SetToken(token);
            return main;
        }

        public async Task<ResultBase<UserInfoModel>> GetLoginUserInfo()
        {
            var result = new ResultBase<UserInfoModel>();
            try
            {
                // The body is an empty dictionary, so the request carries no parameters. If an
                // exception is thrown, the result keeps its default fields apart from the message.
                result =await PostUrlMetod<ResultBase<UserInfoModel>>("/service-user/user/getLoginUserInfo", new Dictionary<string, object>());
            }
            catch (Exception e)
            {
                Log.Error("",e);
                result.Message = "网络异常，请检查网络设置";
            }

            return result;
        }

        /// <summary>
        /// 下载缩略图并把返回存储到文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async Task<ResultBase<string>> GetDownloadWbThumbnail(string url, string filePath)
        {
            var result = new ResultBase<string>();
            try
            {
                // GetAsync is the base class's call and gets the URL exactly as passed; its reply
                // gives the HTTP success flag, the content, and a code and message that are copied
                // on failure.
                var getData = await this.GetAsync(url);
                if (getData.IsSuccessStatusCode)
                {
                    // Only these two media types are treated as file data; any other type on a
                    // successful reply is read as the service's JSON result and no file is
                    // written. A reply with no Content-Type header makes ContentType null, and
                    // reading MediaType then throws into the catch.
                    if (getData.Content.Headers.ContentType.MediaType == "application/octet-stream" ||
                        getData.Content.Headers.ContentType.MediaType == "image/png")
                    {
                        var stream = await getData.Content.ReadAsStreamAsync();
                        // Create truncates, so no tail bytes of an older, longer file remain.
                        using (var fileStream = File.Create(filePath))
                        {
                            await stream.CopyToAsync(fileStream);
                        }

                        stream.Close();
                        result.Success = true;
                        return result;
                    }
                    else
                    {
                        // The parsed body replaces the whole result, so Success, Code and Message
                        // come from the service's JSON; a body that is not JSON throws into the
                        // catch.
                        result = JsonConvert.DeserializeObject<ResultBase<string>>(await getData.Content.ReadAsStringAsync());
                        return result;
                    }
                }
                else
                {
                    // A failed HTTP status leaves Success at its default and passes the base
                    // reply's code and message through.
                    result.Code = getData.Code;
                    result.Message = getData.Message;
                }
            }
            catch (Exception e)
            {
                Log.Error("",e);
                result.Message = "系统异常，请稍后重试";
            }

            return result;
        }

        /// <summary>
        /// 获取文件列表
        /// </summary>
        /// <param name="lastCheckTime">时间为空 查当前目录文件</param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public async Task<ResultBase<CloudFileCollection>> GetUserFileList(long? parentId, long? lastCheckTime = null)
        {
            ResultBase<CloudFileCollection> result = new ResultBase<CloudFileCollection>();
            try
            {
                // Both keys are always in the body, even when their values are null.
                var dict = new Dictionary<string, object>()
                {
                    {"lastCheckTime", lastCheckTime},
                    {"parentId", parentId},
                };
                // This goes through the PostUrlMetod override below, so an Unauthorized reply here
                // also raises the token-invalid notice.
                result = await PostUrlMetod<ResultBase<CloudFileCollection>>("/service-file/userFile/getUserFileList",
                    dict);
            }
            catch (Exception e)
            {
                Log.Error("GetUserFileList", e);
                result.Message = "网络异常，请检查网络设置";
            }

            return result;
        }

        /// <summary>
        /// 获取单个文件内容 可用做具体文件更新操作
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public async Task<ResultBase<CloudFileModel>> GetFileInfoById(long? fileId)
        {
            var result = new ResultBase<CloudFileModel>();
            try
            {
                // Only fileId is sent; the key is included even when fileId is null.
                var dict = new Dictionary<string, object>()
                {
                    {"fileId", fileId}
                };
                result = await PostUrlMetod<ResultBase<CloudFileModel>>("/service-file/userFile/getFileInfoById", dict);
            }
            catch (Exception e)
            {
                Log.Error("GetFileInfoById", e);
                result.Message = "网络异常，请检查网络设置";
            }

            return result;
        }

        /// <summary>
        /// Every dictionary post from this class passes here. The result is returned exactly as the
        /// base produced it, whatever its code; the only added step is that an Unauthorized code
        /// pushes the current Token to the named pipe. ConfigureAwait(false) means the code after
        /// the await does not need the caller's context.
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
        /// 文件删除
        /// </summary>
        /// <param name="deletes"></param>
        /// <returns></returns>
        public async Task<ResultBase<string>> UserFileDelete(List<string> deletes)
        {
            // A null or empty list returns a fresh result without a request; unlike the List<long>
            // overload, Success is not set on that result.
            if (deletes == null || deletes.Count == 0)
            {
                return new ResultBase<string>();
            }
            ResultBase<string> result = new ResultBase<string>();
            // The ids are serialized here to a JSON array string, e.g. ["a","b"], and posted
            // through the base's string-body overload, not through the dictionary override above.
            var jsondata = JsonConvert.SerializeObject(deletes);
            try
            {
                result = await PostUrlMetod<ResultBase<string>>("/service-file/userFile/delete", jsondata);
            }
            catch (Exception e)
            {
                Log.Error("", e);
                result.Message = "网络异常，请检查网络设置";
            }

            return result;
        }

        /// <summary>
        /// 文件/文件夹删除
        /// </summary>
        /// <param name="deletes"></param>
        /// <returns></returns>
        public async Task<ResultBase<string>> UserFileDelete(List<long> deletes)
        {
            // Nothing to delete counts as done: a null or empty list returns Success true without
            // a request.
            if (deletes == null || deletes.Count == 0)
            {
                return new ResultBase<string>()
                {
                    Success = true,
                };
            }
            ResultBase<string> result = new ResultBase<string>();
            // For example the ids 12 and 34 are posted as the raw JSON array [12,34] to
            // deleteByIds through the string-body overload.
            var jsondata = JsonConvert.SerializeObject(deletes);
            try
            {
                result = await PostUrlMetod<ResultBase<string>>("/service-file/userFile/deleteByIds", jsondata);
            }
            catch (Exception e)
            {
                Log.Error("", e);
                result.Message = "网络异常，请检查网络设置";
            }

            return result;

        }



        /// <summary>
        /// 文件移动
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<ResultBase<CloudFileModel>> UserFileMoveTo(long id, long parentId)
        {
            ResultBase<CloudFileModel> result = new ResultBase<CloudFileModel>();
            try
            {
                // One file or folder moves under parentId; the service's updated model comes back
                // as Content.
                var dict = new Dictionary<string, object>()
                {
                    {"id", id},
                    {"parentId", parentId},
                };
                result = await PostUrlMetod<ResultBase<CloudFileModel>>("/service-file/userFile/move", dict);
            }
            catch (Exception e)
            {
                Log.Error("", e);
                result.Message = "网络异常，请检查网络设置";
            }

            return result;
        }

        /// <summary>
        /// 多个文件移动
        /// </summary>
        /// <param name="moveDatas"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public async Task<ResultBase<string>> UserFileMultiMoveTo(List<long> moveDatas, long parentId)
        {
            // A null or empty list returns a fresh result and sends nothing.
            if (moveDatas == null || moveDatas.Count == 0)
            {
                return new ResultBase<string>();
            }
            ResultBase<string> result = new ResultBase<string>();
            try
            {
                // The id list is the value of "ids", so the body holds an array next to the target
                // parentId.
                var dict = new Dictionary<string, object>()
                {
                    {"ids", moveDatas},
                    {"parentId", parentId},
                };
                result = await PostUrlMetod<ResultBase<string>>("/service-file/userFile/multiMove", dict);
            }
            catch (Exception e)
            {
                Log.Error("", e);
                result.Message = "网络异常，请检查网络设置";
            }

            return result;

        }

        /// <summary>
        /// 文件下载
        /// </summary>
        /// <param name="url"></param>
        /// <param name="dstFilePath"></param>
        /// <returns></returns>
        public async Task<ResultBase<string>> GetUserFile(string url, string dstFilePath)
        {
            ResultBase<string> result = new ResultBase<string>();
            FileStream fs = null;
            try
            {
                // The destination is opened before the request, so it is created even when the
                // request then fails; OpenWrite keeps existing bytes until the success path cuts
                // the file to its new length.
                fs = File.OpenWrite(dstFilePath);
                // The literal placeholder parameter is removed from the URL before it is
                // requested.
                url = url.Replace("&X-Authorization=${X-Authorization}", "");
                var getData = await this.GetAsync(url);
                if (getData.IsSuccessStatusCode)
                {
                    // Three binary media types are saved; a successful reply of any other type is
                    // read as the service's JSON result and the file keeps its earlier content.
                    if (getData.Content.Headers.ContentType.MediaType == "application/octet-stream" ||
                        getData.Content.Headers.ContentType.MediaType == "audio/mpeg" ||
                        getData.Content.Headers.ContentType.MediaType == "video/mp4")
                    {
                        var stream = await getData.Content.ReadAsStreamAsync();
                        // OpenWrite does not truncate, so the file is cut at the new length and no
                        // bytes of an older, longer file remain.
                        stream.CopyTo(fs);
                        fs.SetLength(fs.Position);
                        fs.Flush();
                        stream.Close();
                        fs.Close();
                        result.Success = true;
                        return result;
                    }
                    else
                    {
                        // The stream is closed after the body is parsed, on this path and on the
                        // status-failure path below; the catch closes it when it was opened.
                        result = JsonConvert.DeserializeObject<ResultBase<string>>(await getData.Content.ReadAsStringAsync());
                        fs.Close();
                        return result;
                    }
                }
                else
                {
                    fs.Close();
                    result.Code = getData.Code;
                    result.Message = getData.Message;
                }
            }
            catch (Exception e)
            {
                // Any exception, including a failed open of the destination, ends here with the
                // fixed network message; fs is still null when the open itself failed, hence the
                // null-conditional close.
                Log.Error("", e);
                fs?.Close();
                result.Message = "网络异常，请检查网络设置";
            }

            return result;
        }

        /// <summary>
        /// 文件上传
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="savePath"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public async Task<ResultBase<CloudFileModel>> UserFileUpload(string fileName, string savePath, long parentId = 0)
        {
            var result = new ResultBase<CloudFileModel>();
            try
            {
                // PostFileAsync sends the file as multipart form data and returns the raw content
                // with the HTTP status as Code.
                var getData = await PostFileAsync("/service-file/userFile/upload", fileName, savePath, parentId);
                if (getData.IsSuccessStatusCode)
                {
                    // On success the body is parsed into the file model result; on failure the
                    // code and message that PostFileAsync set are passed through, e.g. its message
                    // from an HttpRequestException.
                    result = JsonConvert.DeserializeObject<ResultBase<CloudFileModel>>
                        (await getData.Content.ReadAsStringAsync());
                    return result;
                }
                else
                {
                    result.Code = getData.Code;
                    result.Message = getData.Message;
                }
            }
            catch (Exception e)
            {
                Log.Error("", e);
                result.Message = "网络异常，请检查网络设置";
            }
            return result;
        }


        /// <summary>
        /// 文件重命名
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public async Task<ResultBase<string>> UserFileRename(long fileId, string newName)
        {
            ResultBase<string> result = new ResultBase<string>();
            try
            {
                // The id and the new name are sent together; the service's reply decides success.
                var dict = new Dictionary<string, object>()
                {
                    {"id", fileId},
                    {"name", newName},
                };
                // An id of 0 sends nothing and returns the fresh result with its default fields.
                if (fileId != 0)
                    result = await PostUrlMetod<ResultBase<string>>("/service-file/userFile/rename", dict);
            }
            catch (Exception e)
            {
                Log.Error("", e);
                result.Message = "网络异常，请检查网络设置";
            }
            return result;
        }



        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public async Task<ResultBase<CloudFileModel>> UserDirCreate(long parentId, string newName)
        {
            var result = new ResultBase<CloudFileModel>();
            try
            {
                var dict = new Dictionary<string, object>()
                {
                    {"name", newName},
                    {"parentId", parentId},
                };
                // ConfigureAwait(false) lets the assignment and the return run off the caller's
                // context.
                result = await PostUrlMetod<ResultBase<CloudFileModel>>("/service-file/userFile/createDir", dict).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error("", e);
                result.Message = "网络异常，请检查网络设置";
            }
            return result;
        }


        /// <summary>
        /// 分片上传初始化请求
        /// </summary>
        /// <param name="uploadKey"></param>
        /// <param name="fileSize"></param>
        /// <returns></returns>
        public async Task<ResultBase<FileInitModel>> MultipartInit(string uploadKey, long fileSize = 0)
        {
            var result = new ResultBase<FileInitModel>();
            try
            {
                // chunkSize here is always the base partSize of 102,400 bytes; UploadPart instead
                // sends the size adjusted by SetPartCount.
                var dict = new Dictionary<string, object>()
                {
                    {"uploadKey", uploadKey},
                    {"fileSize", fileSize},
                    {"chunkSize", partSize},
                };
                result = 
                    await PostUrlMetod<ResultBase<FileInitModel>>("/service-file/chunk/init", dict);
            }
            catch (Exception e)
            {
                Log.Error("MultipartInit", e);
                result.Message = "网络异常，请检查网络设置";
            }

            return result;
        }

        /// <summary>
        /// Uploads in progress, keyed by the uploadId from init or resume. The two upload callbacks
        /// add an entry before any chunk is sent, UploadStreaming and UploadingEnd look it up by
        /// the chunk's UploadId, and UploadingEnd removes it when the last chunk ends.
        /// Dictionary.Add throws if the same uploadId is registered twice.
        /// </summary>
        private readonly Dictionary<string, FileInitModel> partTagFiles = new Dictionary<string, FileInitModel>();

        /// <summary>
        /// Chunked downloads in progress, keyed by the destination path. A second download to a
        /// path still in here is stopped and reported failed, and the first one goes on.
        /// </summary>
        private readonly Dictionary<string, DownloadPartModel> downPartTagFiles =
            new Dictionary<string, DownloadPartModel>();

        /// <summary>
        /// Base chunk size, 100 KB or 102,400 bytes; SetPartCount only ever uses whole multiples of
        /// it.
        /// </summary>
        private int partSize = 1024 * 100;

        /// <summary>
        /// Times a failed chunk is resent before its upload is given up as failed.
        /// </summary>
        const int MaxReUploadNum = 3;

        /// <summary>
        /// 分段上传
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="parentId"></param>
        /// <param name="uploadId"></param>
        /// <param name="fileModel"></param>
        public ResultBase<FileInitModel> UploadPart(string filePath, long parentId, object fileModel, string uploadId = "")
        {
            ResultBase<FileInitModel> responseBack= new ResultBase<FileInitModel>();
            // The upload reads a private copy in the temp folder under a new GUID name, so later
            // changes to the source file do not change the bytes being sent.
            string tempFileName = System.IO.Path.Combine(Constants.TempFolder, Guid.NewGuid().ToString("N") + ".uptmp");
            var tempCopyMessage = "";
           if (!File.Exists(tempFileName))
            {
                // A failed copy returns code -100 and logs the copy's message; nothing is sent to
                // the service.
                if (!FileUtil.CopyFile(out tempCopyMessage,filePath, tempFileName)) {
                    responseBack.Code = -100;
                    responseBack.Success = false;
                    responseBack.Message = "系统异常，上传失败!";
                    Log.Error("CopyTempFile Error " + tempCopyMessage);
                    return responseBack;
                }
            }
            
            // The copy is checked once more; a missing temp file returns code -1.
            FileInfo fileInfo = new FileInfo(tempFileName);
            if (!fileInfo.Exists)
            {
                responseBack.Code = -1;
                responseBack.Success = false;
                responseBack.Message = "ArgumentIsNull";
                return responseBack;
            }
            // For example a 10 MB temp file (10,485,760 bytes) gives 103 parts of 102,400 bytes,
            // since 102.4 rounds up and stays under 5000.
            var parts = SetPartCount(fileInfo.Length, out long partNewSize);
            // An empty file gives 0 parts and is still sent as one part.
            if (parts == 0) parts = 1;
        
            // The init body uses a fixed uploadKey, the adjusted chunk size and the temp file's
            // length.
            var param = new Dictionary<string, object>()
            {
                {"uploadKey", "ruijiecloudPc"},
                {"chunkSize", partNewSize},
                {"fileSize", fileInfo.Length},
            };
            try
            {
                FileInitModel initModel;
                if (!string.IsNullOrEmpty(uploadId))
                {
                    // Resume path: the service's part list goes to GetUploadPartEnd with this
                    // state array, which it reads by position as fileInfo, parentId, fileModel,
                    // uploadId, filePath, parts, partNewSize. The task is not awaited, so this
                    // method returns before the list arrives.
                    GetListParts(uploadId).ContinueWith(GetUploadPartEnd,
                        new object[] { fileInfo , parentId , fileModel, uploadId, filePath , parts , partNewSize });
                }
                else {
                    // New-upload path: UploadPartInitEnd reads this array as fileInfo [0],
                    // parentId [1], fileModel [2], parts [4] and partNewSize [5]; filePath at [3]
                    // is not read there.
                    var initResult = this.PostUrlMetod<ResultBase<FileInitModel>>("/service-file/chunk/init", param, "application/json");
                    initResult.ContinueWith(UploadPartInitEnd,
                        new object[] { fileInfo , parentId , fileModel , filePath , parts , partNewSize});
                    // Reading Result blocks until the init reply arrives, so the returned uploadId
                    // is the service's; a reply with no Content leaves uploadId empty.
                    if (initResult.Result.Content !=null)
                    {
                        uploadId = initResult.Result.Content.UploadId;
                    }
                }
                // Code 1000 and Success only mean the upload was started; failures after this
                // point are reported through events.
                responseBack.Code = 1000;
                responseBack.Success = true;   
                initModel = new FileInitModel(){
                    UploadId = uploadId,
                };
                responseBack.Content = initModel;
                return responseBack;
            }
            catch (Exception e)
            {
                // On an exception the temp copy is deleted and the result carries NetworkException
                // with Success left unset.
                FileUtil.DeleteFile(tempFileName);
                Console.WriteLine(e.Message);
                Log.Error("UploadLogFile", e);
                responseBack.Message = "NetworkException";
                return responseBack;
            }
        }

        /// <summary>
        /// 文件下载
        /// </summary>
        /// <param name="url"></param>
        /// <param name="desFilePath"></param>
        /// <param name="fileModel"></param>
        public ResultBase<string> DownloadPart(string url, string desFilePath, object fileModel)
        {
            ResultBase<string> result = new ResultBase<string>();
            // An empty URL returns code 5757 before any file is opened.
            if(string.IsNullOrEmpty(url))
            {
                result.Success = false;
                result.Message = "下载地址为空！";
                result.Code = 5757;
                return result;
            }

            var uri = new Uri(url);

            // This probe uses its own HttpClient rooted at the URL's scheme and authority, with a
            // 10-minute timeout and the X-Authorization header from Token; the finally disposes it
            // on every path.
            HttpClient httpClien = new HttpClient { BaseAddress = new Uri(uri.Scheme + "://" + uri.Authority), Timeout = TimeSpan.FromMinutes(10) };
            FileStream fs = null;

            try
            {
                
                // The destination is opened for writing before the probe. Every return path below
                // closes it except the one that hands it to DownloadPartStart, which then owns and
                // closes it.
                fs = File.OpenWrite(desFilePath);
                httpClien.DefaultRequestHeaders.Remove("X-Authorization");
                httpClien.DefaultRequestHeaders.Add("X-Authorization", Token);
                Log.Debug("downLoad Url:" + url);
                // ResponseHeadersRead completes once the headers arrive, so only the headers of
                // the full file are used here; .Result blocks this thread until then.
                var getData = httpClien.GetAsync(url.Replace("&X-Authorization=${X-Authorization}", ""), HttpCompletionOption.ResponseHeadersRead).Result;

                // The whole Content-Type text is compared, so a bare application/json reply is
                // parsed as the service's error result; one with a charset parameter fails this
                // test and is handled by the checks further down.
                if (getData.Content.Headers.ContentType.ToString() == "application/json")
                {
                    fs.Close();
                    result = JsonConvert.DeserializeObject<ResultBase<string>>(getData.Content.ReadAsStringAsync().Result);
                    return result;
                }
                var contentLength = getData.Content.Headers.ContentLength;
                // A zero-length file reports success at once through the event bus and starts no
                // chunks; an unknown (null) length is not 0 and goes on.
                if (contentLength == 0)
                {
                    result.Success = true;
                    fs.Close();
                  
                    var data =new DownloadSuccessEventData(fileModel, result,desFilePath);
                    EventBus.GetInstance().AsycTriggerAction(data);
                    return result;
                }
                // Each chunk is fetched with its own Range request (a file of unknown length is one
                // part fetched whole), so a server that sends no Accept-Ranges header is refused here.
                if (getData.Headers.AcceptRanges.Contains("bytes")) { contentLength = getData.Content.Headers.ContentLength; }
                else
                {
                    result.Success = false;
                    fs.Close();
                    result.Message = "服务器不支持断点";
                    result.Code = 5757;
                    return result;
                }
                // The status is checked only after the Accept-Ranges test, so a failed reply
                // without that header returns the range message rather than its status.
                if (getData.IsSuccessStatusCode)
                {
                    if (getData.Content.Headers.ContentType.MediaType == "application/octet-stream" ||
                        getData.Content.Headers.ContentType.MediaType == "audio/mpeg" ||
                        getData.Content.Headers.ContentType.MediaType == "video/mp4")
                    {
                        // The lambda captures fs, contentLength and fileModel; from here the chunk
                        // loop owns the stream, and Success only means the download was handed
                        // over.
                        BasicUtil.SetThreads(() => { DownloadPartStart(url, desFilePath, fs, contentLength, fileModel); });
                        result.Success = true;
                        return result;
                    }
                    else
                    {
                        // A successful reply of another media type is logged in full and parsed as
                        // the service's JSON result.
                        fs.Close();
                        string str=getData.Content.ReadAsStringAsync().Result;
                        Log.Error("downLoad error jsonData:" + str);
                        result = JsonConvert.DeserializeObject<ResultBase<string>>(str);
                        return result;
                    }
                }
                else
                {
                    fs.Close();
                    // The HTTP status is returned as its number, e.g. 404, with the fixed network
                    // message.
                    result.Code = (int)getData.StatusCode;
                    result.Message = "网络异常，请检查网络设置";
                }
            }
            catch (Exception e)
            {
                fs?.Close();
                // Any exception, including a failed open of the destination or a malformed URL,
                // returns code 5858 with the full exception text as the message.
                result.Code = 5858;
                result.Message = e.ToString();
            }
            finally
            {
                if (httpClien != null)
                {
                    httpClien.Dispose();
                    httpClien = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Progress percent used for IsPPTReq downloads: DownloadingEnd sends a pipe message only
        /// when its percent differs from this value, and sets it back to 0 at 100. It is shared by
        /// every download on this instance.
        /// </summary>
        private int lastProgress = 0;

        /// <summary>
        /// 获取已经上传的分片列表
        /// </summary>
        /// <param name="uploadId"></param>
        /// <returns></returns>
        public async Task<ResultBase<List<PartTagModel>>> GetListParts(string uploadId)
        {
            var result = new ResultBase<List<PartTagModel>>();
            try
            {
                // Only the uploadId is posted; the reply lists the parts the service already
                // holds.
                var dict = new Dictionary<string, object>()
                {
                    {"uploadId", uploadId},
                };
                result = 
                    await PostUrlMetod<ResultBase<List<PartTagModel>>>("/service-file/chunk/listParts", dict);
            }
            catch (Exception e)
            {
                Log.Error("GetListParts", e);
                // Content is cleared and the fixed network message set, which GetUploadPartEnd's
                // first check matches to report the resume as failed with code 100.
                result.Content = null;
                result.Message = "网络异常，请检查网络设置";
            }

            return result;
        }

        public async Task<ResultBase<List<object>>> GetListUploads(string uploadKey="")
        {
            var result = new ResultBase<List<object>>();
            try
            {
                // The key is posted even when it is the default empty string.
                var dict = new Dictionary<string, object>()
                {
                    { "uploadKey", uploadKey },
                };
                result = await PostUrlMetod<ResultBase<List<object>>>("/service-file/chunk/listUploads", dict);
            }
            catch (Exception e)
            {
                Log.Error("GetListUploads", e);
                result.Message = "网络异常，请检查网络设置";
            }

            return result;
        }

        /// <summary>
        /// 放弃上传
        /// </summary>
        /// <param name="uploadId"></param>
        public void AbortUploadParts(string uploadId)
        {
            Log.Debug($"AbortUploadParts: {uploadId}");
            ResultBase<string> result = new ResultBase<string>();
            try
            {
                var param = new Dictionary<string, object>()
                {
                    {"uploadId", uploadId},
                };
                this.PostUrlMetod<ResultBase<string>>("/service-file/chunk/abort", param);
            }
            catch (Exception e)
            {
                Log.Error("AbortUploadParts", e);
                result.Message = "网络异常，请检查网络设置";
            }
        }



        /// <summary>
        /// 文件上传并返回相应内容
        /// </summary>
        /// <param name="api"></param>
        /// <param name="fileName"></param>
        /// <param name="savePath"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        private async Task<ResultBase<HttpContent>> PostFileAsync(string api, string fileName, string savePath, long parentId = 0)
        {
            string fileTemp = null;
            try
            {
                // Form parts are added in this order: savePath, then the file under its original
                // name, then parentId.
                MultipartFormDataContent multiContent = new MultipartFormDataContent();
                multiContent.Add(new StringContent(savePath), "savePath");
                fileTemp = Path.Combine(Constants.TempFolder, Guid.NewGuid().ToString("N") + ".uptmp");

                // The copy is sent rather than the source itself, so the stream reads a fixed
                // snapshot; FileShare.ReadWrite on the open below allows other handles on the copy
                // meanwhile.
                FileUtil.CopyFile(fileName, fileTemp, true);
                var fileinfo = new FileInfo(fileTemp);
                fileinfo.Attributes = FileAttributes.Hidden | FileAttributes.Temporary;
                using (var fs = File.Open(fileTemp, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var sc = new StreamContent(fs);
                    multiContent.Add(sc, "file", Path.GetFileName(fileName));
                    multiContent.Add(new StringContent(parentId.ToString()), "parentId");
                    // MainClient is the base class's client, so api is a path relative to its base
                    // address. The reply's content and numeric status are returned without being
                    // read.
                    var getData = await MainClient.PostAsync(api, multiContent);
                    sc.Dispose();
                    return new ResultBase<HttpContent>() { Content = getData.Content, Code = (int)getData.StatusCode };
                }
            }
            catch (HttpRequestException e)
            {
                // Only HttpRequestException is turned into a result here; any other exception,
                // such as a failed copy, goes up to the caller, e.g. UserFileUpload's catch.
                var result = new ResultBase<HttpContent>();
                var webException = e.InnerException as WebException;
                if (webException != null)
                {
                    // A DNS failure or timeout in the inner WebException maps to the network
                    // message, any other WebException status to the server message, and an
                    // exception without one keeps its own message.
                    if (webException.Status == WebExceptionStatus.NameResolutionFailure || webException.Status == WebExceptionStatus.Timeout)
                    {
                        result.Message = "网络异常，请检查网络设置";
                    }
                    else { result.Message = "服务器异常"; }
                }
                else
                {
                    result.Message = e.Message;
                }
                return result;
            }
            finally
            {
                if (!string.IsNullOrEmpty(fileTemp))
                {
                    FileUtil.DeleteFile(fileTemp, true);
                }
            }
        }


        /// <summary>
        /// Runs a whole chunked download for one destination. It registers the download by path,
        /// splits the length into numbered parts, then loops: each pass stops on logout or on a
        /// deleted or stopped file, waits while the network is down, and otherwise starts the next
        /// chunk when fewer than MaxActiveNum are active. The loop ends once every chunk has been
        /// started; DownloadingEnd merges the parts after the last reply.
        /// </summary>
        void DownloadPartStart(string url, string desFilePath, FileStream fileStream, long? contentLength, object fileModel)
        {
            try
            {
                Log.Debug("DownloadPartStart:" + desFilePath);
                // FileLength stays null when the server sent no length; DownloadingEnd uses that
                // null to judge success by the last reply's status.
                var downModel = new DownloadPartModel()
                {
                    FileName = desFilePath,
                    FileLength = contentLength
                };
                
                if (!downPartTagFiles.ContainsKey(desFilePath))
                {
                    downPartTagFiles.Add(desFilePath, downModel);
                }
                else
                {
                    Log.Debug("DownloadPartStart: 已存在正在下载的项....." + desFilePath);
                    // Chunk replies find their download by this path, so they would all go to the
                    // earlier one and this one could never end: it stops here, reported failed.
                    fileStream.Close();
                    var failed = new DownloadSuccessEventData(fileModel, new ResultBase<string>() { Success = false }, desFilePath);
                    EventBus.GetInstance().AsycTriggerAction(failed);
                    return;
                }
                // The same size rule as upload. For example, a 600 MB file (629,145,600 bytes)
                // would need 6144 parts at 100 KB, so the chunk becomes 204,800 bytes and there
                // are 3072 parts. An unknown (null) length counts as 0: one part, fetched whole.
                var parts = SetPartCount(contentLength ?? 0, out var partNewSize);
                if (parts == 0) parts = 1;
                (fileModel as CloudFileModel).UploadPartCount = (int)parts;
                Log.Debug(string.Format("分片下载总数：{0} 文件名：{1}", parts, (fileModel as CloudFileModel).ActualPath));
                // The folder name is the destination's file name plus a new GUID, so each call
                // gets its own part folder.
                string tempFolder = Path.Combine(Constants.TempFolder, Path.GetFileName(desFilePath) + Guid.NewGuid().ToString("N"));
                if (!Directory.Exists(tempFolder))
                {
                    FileUtil.CreateDirectory(tempFolder);
                }
                downModel.PartDir = tempFolder;
                // Part files are named by their number, 1 to parts; a number whose file is already
                // in the folder is not queued again.
                var existPart = Directory.GetFiles(tempFolder).ToList();
                for (int i = 1; i < parts+1; i++)
                {
                    try
                    {
                        string filePath = Path.Combine(tempFolder, i.ToString());
                        if (existPart.Contains(filePath))
                        {
                            continue;
                        }
                        DownChunkModel chunkModel = new DownChunkModel()
                        {
                            PartNumber = i,
                            PartSize = partNewSize,
                            FileName = filePath,
                            DesFilePath = desFilePath,
                        };
                        downModel.Chunks.Add(chunkModel);
                    }
                    catch (Exception e)
                    {
                        Log.Error("DownloadPartStart", e);
                    }
                }
                // With nothing to fetch the parts are merged straight away, and success means the
                // merged file has exactly the expected length.
                if (downModel.Chunks.Count <= 0)
                {
                    fileStream.Close();
                    downPartTagFiles.Remove(desFilePath);
                    MergeFiles(downModel.PartDir, downModel.FileName);
                    downModel.Chunks.Clear();
                    FileInfo info = new FileInfo(downModel.FileName);
                    var result = new ResultBase<string>()
                    {
                        Success = downModel.FileLength == info.Length,
                    };
                    var data = new DownloadSuccessEventData(fileModel,result, downModel.FileName);
                    EventBus.GetInstance().AsycTriggerAction(data);
                    Thread.Sleep(10);
                    return;
                }
                do
                {
                    try
                    {
                        // A UserId of -1 ends the loop: every tracked download is dropped, not
                        // only this one, and the destination is deleted without an event.
                        if ((long)GlobalConfig.GetParams("UserId") == -1)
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
                        // A file the user deleted or stopped ends the download: its entry is
                        // removed, an event with a null result and empty path is raised, and the
                        // destination is deleted.
                        if ((fileModel as CloudFileModel).HasSync == HasSync.Delete ||
                            (fileModel as CloudFileModel).HasSync == HasSync.StopSync)
                        {
                            downPartTagFiles.Remove(desFilePath);
                            downModel.Chunks.Clear();
                            Log.Debug("下载过程中，用户主动删除，停止剩余的分片上传！");
                            var result = new DownloadSuccessEventData(fileModel,null,"");
                            EventBus.GetInstance().AsycTriggerAction(result);
                            if (File.Exists(desFilePath))
                            {
                                fileStream.Close();
                                File.Delete(desFilePath);
                            }
                            break;
                        }
                        // While the network is flagged as down the loop sleeps one second;
                        // continue in a do-while still tests the condition, so it goes on while
                        // chunks remain.
                        if (CloudGlobal.Instance.IsNetError)
                        {
                            Thread.Sleep(1000);
                            continue;
                        }
                        // The count is read outside the lock, but the move from queue to active
                        // and the request start happen inside it; DownloadingEnd removes finished
                        // chunks under the same lock.
                        if (downModel.MaxActiveNum > downModel.CurDownloadObjs.Count)
                        {
                            lock (downModel.CurDownloadObjs)
                            {
                                var chunk = downModel.Chunks.First();
                                downModel.Chunks.Remove(chunk);
                                downModel.CurDownloadObjs.Add(chunk);
                                // An unknown length is passed as 0, which makes DownloadFileing
                                // send the single part without a Range header.
                                DownloadFileing(chunk, url, parts, contentLength ?? 0, fileModel,fileStream, partNewSize);
                            }
                        }
                        // The short sleep paces the loop so it does not spin while the active
                        // limit is reached.
                        Thread.Sleep(10);
                    }
                    catch (Exception e)
                    {
                        Log.Error("DownloadPartStart: do_while" + e.ToString());
                        Thread.Sleep(10);
                    }
                } while (downModel.Chunks.Count > 0);
            }
            catch (Exception e)
            {
                Log.Error("DownloadPartStart: " + e.ToString());
            }
        }


        /// <summary>
        /// Sends one ranged GET for a chunk (a plain GET when fileSize is 0, unknown). The reply
        /// is handled in DownloadingEnd, which reads its state from the object array in this
        /// order: model, url, partCount, fileSize, fileModel, client, fileStream, partNewSize.
        /// </summary>
        void DownloadFileing(DownChunkModel model, string url, long partCount, long fileSize, object fileModel,object fileStream,long partNewSize)
        {
            try
            {
                Log.Debug($"DownloadFileing:{model}");
                // The URL with its placeholder is kept for the state array, so a retry from
                // DownloadingEnd passes it back and the placeholder is stripped again.
                var uploadUrl = url;
                url = url.Replace("&X-Authorization=${X-Authorization}", "");
                var uri = new Uri(url);
                // Each chunk gets its own client with a 5-second timeout; DownloadingEnd disposes
                // it from the state array once the reply is handled.
                var httpClien = new HttpClient {
                    BaseAddress = new Uri(uri.Scheme + "://" + uri.Authority),
                    Timeout = TimeSpan.FromSeconds(5)
                };
                 
                // The request path is made relative, path and query only, and resolved against the
                // client's base address.
                url=uri.PathAndQuery.Trim('/');
                
                httpClien.DefaultRequestHeaders.Remove("X-Authorization");
                httpClien.DefaultRequestHeaders.Add("X-Authorization", Token);
                // Part n covers bytes (n-1)*partNewSize through n*partNewSize-1; with 204,800-byte
                // parts, part 3 covers 409,600 to 614,399.
                long startLength = (model.PartNumber - 1) * partNewSize;
                long endLength = (model.PartNumber) * partNewSize - 1;
                int cumping = (int)partNewSize;
                // The last part ends at the file's last byte. For a 250,000-byte file in 3 parts,
                // it covers 204,800 to 249,999, which is 45,200 bytes. An unknown size (0) has only
                // this part, fetched whole without a Range and read to its end.
                if (model.PartNumber == partCount && fileSize > 0)
                {
                    endLength = fileSize - 1;
                    cumping = (int)(fileSize - startLength);
                }
                // ReadLength is the expected byte count, which DownloadingEnd uses as the size of
                // its read buffer.
                model.ReadLength = cumping;
                if (fileSize > 0) httpClien.DefaultRequestHeaders.Range = new RangeHeaderValue(startLength, endLength);


                // The state array goes whole to DownloadingEnd, which reads index 5 for the client
                // to dispose and index 6 for the destination stream.
                httpClien.GetAsync(url).ContinueWith(DownloadingEnd, new object[] { model, uploadUrl, partCount, fileSize, fileModel, httpClien,fileStream, partNewSize });

            }
            catch (Exception e)
            {
                // The chunk was already moved to the active set, so the count minus one is what
                // would remain without it. When nothing else is left the download is closed and
                // reported failed; otherwise the file model is marked Delete, which makes the
                // DownloadPartStart loop stop the rest and delete the destination.
                if (downPartTagFiles.Count > 0)
                {
                    var downModel = downPartTagFiles.GetValue(model.DesFilePath);
                    if (downModel != null)
                    {
                        if (downModel.Chunks.Count + downModel.CurDownloadObjs.Count - 1 < 1)
                        {
                            (fileStream as FileStream).Close();
                            var result = new ResultBase<string>() { Success = false };
                            downPartTagFiles.Remove(downModel.FileName);
                            downModel.Chunks.Clear();
                            var data = new DownloadSuccessEventData(fileModel,result, downModel.FileName);
                            EventBus.GetInstance().AsycTriggerAction(data);
                        }
                        else
                        {
                            (fileModel as CloudFileModel).HasSync = HasSync.Delete;
                        }
                    }
                }
                Log.Error("DownloadFileing Error", e);
            }
        }

        /// <summary>
        /// Handles one chunk reply. A completed request writes its body to the chunk's part file; a
        /// faulted or cancelled one, such as one past the 5-second timeout, waits out a network
        /// outage and sends the same chunk again with the same state. When the last active chunk
        /// finishes, the parts are merged into the destination and the result is raised as a
        /// DownloadSuccessEventData.
        /// </summary>
        void DownloadingEnd(Task<HttpResponseMessage> obj, object status)
        {
            bool isSuccess = true;
            int progressCount = 0;
            Thread.Sleep(1);
            var chMpdel = (status as object[])[0] as DownChunkModel;
            if (chMpdel == null)
            {
                throw new ArgumentException("DownloadingEnd fileChunk is Null");
            }
            // An empty map, as after a logout clears it, drops this reply at once.
            if (downPartTagFiles.Count <= 0)
            {
                Log.Debug("downPartTagFiles Count is Zero");
                return;
            }
            var downModel = downPartTagFiles.GetValue(chMpdel.DesFilePath);
            try
            {
                string msg = null;
               
                msg = string.Format("DownloadingEnd obj.Status:{0} {1}", obj.Status, chMpdel.FileName);
                Log.Debug(msg);
                // A logout (UserId -1) counts as a failure here and takes the resend path.
                if (obj.Status == TaskStatus.RanToCompletion && (long)GlobalConfig.GetParams("UserId") != -1)
                { 
                    using (var downStream = obj.Result.Content.ReadAsStreamAsync().Result)
                    using (var stream = new FileStream(chMpdel.FileName, FileMode.Create, FileAccess.Write))
                    {
                        // The buffer is sized to the expected chunk length, so a body that fits
                        // arrives in a few reads. An error reply's body is not saved: the part
                        // stays empty, so the length check after the merge (or, for an unknown
                        // length, the reply's status) reports the failure.
                        var fileContent = new byte[chMpdel.ReadLength];
                        int read;
                        while (obj.Result.IsSuccessStatusCode && (read = downStream.Read(fileContent, 0, chMpdel.ReadLength)) > 0)
                        {
                            stream.Write(fileContent, 0, read);
                        }
                    }
                }
                else
                {
                    // isSuccess false keeps this attempt out of the part count in the finally; the
                    // chunk stays in the active set for the resend.
                    isSuccess = false;
                    msg = string.Format("DownloadingEnd Error Chunks :{0} {1}", status, chMpdel.FileName);
                    Log.Error(msg);
                    while (CloudGlobal.Instance.IsNetError)
                    {
                        Thread.Sleep(5*1000);
                    }
                    // The resend reuses indexes 1, 2, 3, 4, 6 and 7 of the state array; a new
                    // client is built, and the old one at index 5 is disposed in the finally.
                    DownloadFileing(chMpdel, (status as object[])[1].ToString(),
                        (long)(status as object[])[2],
                        (long)(status as object[])[3],
                        (status as object[])[4],
                        (status as object[])[6],
                        (long)(status as object[])[7]);
                    return;
                }
  
                // With the download already removed, the reply is only logged; the finally still
                // counts the part.
                if (downModel == null)
                {
                    Log.Debug("downModel is NULL");
                    return;
                }
                bool isLast;
                // Remove and count happen under the lock that DownloadPartStart uses, so only the
                // reply that leaves nothing queued or active sees isLast.
                lock (downModel.CurDownloadObjs)
                {
                    downModel.CurDownloadObjs.Remove(chMpdel);
                    isLast = downModel.Chunks.Count + downModel.CurDownloadObjs.Count < 1;
                }
                // File.OpenWrite opened the destination without sharing, so that stream is closed
                // first; MergeFiles then opens the same path again with FileMode.Create.
                if (isLast)
                {
                    (((object[])status)[6] as FileStream).Close();
                    MergeFiles(downModel.PartDir, downModel.FileName);
                    FileInfo info = new FileInfo(downModel.FileName);

                    // Setting 100 lets the finally report completion and reset lastProgress for
                    // IsPPTReq downloads.
                    progressCount = 100;
                    
                    // && binds before ||, so success is a merged length equal to the known length,
                    // or an unknown length with a successful last reply. For a known length of
                    // 250,000, a merged file of 250,000 bytes succeeds and one of 204,800 fails.
                    var result = new ResultBase<string>()
                    {
                        Success = downModel.FileLength == info.Length || downModel.FileLength == null && obj.Result.IsSuccessStatusCode,
                    };

                    downPartTagFiles.Remove(downModel.FileName);
                    downModel.Chunks.Clear();
                    var eventData = new DownloadSuccessEventData((status as object[])[4], result, downModel.FileName);
                    EventBus.GetInstance().AsycTriggerAction(eventData);
                }
                msg = string.Format("DownloadingEnd Chunks Count:{0}",
                    downModel.Chunks.Count + downModel.CurDownloadObjs.Count);
                Log.Info(msg);
            }
            catch (Exception e)
            {
                // An exception is handled as in DownloadFileing's catch: with nothing else counted
                // the download is closed and reported failed, otherwise the file model is marked
                // Delete so the chunk loop stops.
                Log.Error("DownloadingEnd Error:" + e.ToString());
                if (downModel != null)
                {
                    if (downModel.Chunks.Count + downModel.CurDownloadObjs.Count - 1 < 1)
                    {
                        (((object[])status)[6] as FileStream).Close();
                        var errResult = new ResultBase<string>() { Success = false };
                        downPartTagFiles.Remove(downModel.FileName);
                        downModel.Chunks.Clear();
                        var result1 = new DownloadSuccessEventData((status as object[])[4], errResult, downModel.FileName);
                        EventBus.GetInstance().AsycTriggerAction(result1);
                    }
                    else
                    {
                        ((status as object[])[4] as CloudFileModel).HasSync = HasSync.Delete;
                    }
                }
            }
            finally
            {
                // isSuccess stays true for any reply that ran to completion, even with an error
                // status, and when the catch ran, so those attempts count as finished parts.
                if (isSuccess)
                {
                    var cloudFileModel = (status as object[])[4] as CloudFileModel;
                    cloudFileModel.UploadSuccessPartCount++;
                    if (cloudFileModel.IsPPTReq)
                    {
                        if (progressCount < 100)
                        {
                            // The percent is finished parts over total parts, e.g. 3 of 12 gives
                            // 25; at 100 it is left as set on the merge path.
                            progressCount = (int)( (double)cloudFileModel.UploadSuccessPartCount / cloudFileModel.UploadPartCount * 100);
                        }
                        Log.Debug("login请求的下载文件完成分片下载..." + progressCount);
                        // A message goes to the pipe only when the percent differs from
                        // lastProgress and the file id is not in CancleFiles.
                        if (progressCount != lastProgress && !CloudGlobal.Instance.CancleFiles.Contains(cloudFileModel.Id))
                        {
                            var data = new DataModel.NetMsgModel.PPTDownloadFileMsg()
                            {
                                Id = cloudFileModel.Id,
                                FileName = cloudFileModel.Name,
                                ActualPath = cloudFileModel.ActualPath,
                                State = DataModel.NetMsgModel.State.Downloading,
                                ISource = 1,
                                Progress = progressCount
                            };
                            var dict = new Dictionary<string, object>() { { "type", PipeMsgType.UI_PPT_DOWNLOAD_FILE }, { PipeMsgType.PPT_DOWNLOAD_FILE.ToString(), data } };
                            PipeInterfaces.Instances().SendMsg(Newtonsoft.Json.JsonConvert.SerializeObject(dict));
                        }
                        if (progressCount == 100)
                        {
                            lastProgress = 0;
                        }
                    }
                }
                // The per-chunk client from DownloadFileing is disposed here on every path.
                var cl = (status as object[])[5] as HttpClient;
                if (cl != null)
                {
                    cl.Dispose();
                    cl = null;
                }
            }
        }



        /// <summary>
        ///  合并文件
        /// </summary>
        /// <param name="strInputDirectory">分片文件存放目录</param>
        /// <param name="strMergeResultFile">合并的文件名，合并到哪个文件路径</param>
        private void MergeFiles(string strInputDirectory, string strMergeResultFile)
        {
            // Every file in the folder is taken as a part, so the folder must hold only the
            // numbered part files.
            List<string> files = Directory.GetFiles(strInputDirectory).ToList();
            var parts = files.Count;
            // Parts are sorted by their numeric names, so 10 follows 9 rather than 1; a name that
            // is not a number throws FormatException.
            files = files.OrderBy(n => Convert.ToInt32(Path.GetFileName(n))).ToList();
            Log.Info("开始合成下载的分片：分片总数[" + parts + "] 文件名 - 【" + strMergeResultFile + "】");
            // Create truncates, so no bytes of an existing file remain beyond the merged length.
            FileStream fsOutputFile = new FileStream(strMergeResultFile, FileMode.Create);
            var bw = new BinaryWriter(fsOutputFile);
            FileStream fileStream = null;
            BinaryReader br = null;
            for (int i = 0; i < parts; i++)
            {
                Log.Info("合并第" + (i + 1) + "合并的文件名 - 【" + files[i] + "】");
               
                fileStream = new FileStream(files[i], FileMode.Open);
                br = new BinaryReader(fileStream);
                // Each part is read whole into memory and appended in sorted order.
                bw.Write(br.ReadBytes((int)fileStream.Length));
                br.Close();
                fileStream.Close();

            }

            bw.Flush();
            bw.Close();
            fsOutputFile.Close();
            fileStream = null;
            br = null;
            // The part folder is deleted with its contents once the merge has been written.
            Directory.Delete(strInputDirectory, true);
            
        }

        /// <summary>
        /// Continuation of a new upload's init. It checks the init reply, registers the upload in
        /// partTagFiles, builds one hashed chunk per part, then loops like the download one: it
        /// stops on logout or on a deleted or stopped file, waits while the network is down, and
        /// sends the next chunk when fewer than MaxActiveNum are active.
        /// </summary>
        private void UploadPartInitEnd(Task<ResultBase<FileInitModel>> obj, object status)
        {
            var fileInfo = (status as object[])[0] as FileInfo;
            if (fileInfo == null)
            {
                Log.Debug("UploadPartInitEnd: FileInfo is Null");
                // A successful init is aborted on the service so it does not stay open with
                // nothing to send.
                if (obj.Result.Success)
                {
                    this.AbortUploadParts(obj.Result.Content.UploadId);
                }
                var result = new UploadSuccessEventData(null, (status as object[])[2], "");
                EventBus.GetInstance().AsycTriggerAction(result);
                return;
            }
            Log.Debug("UploadPartInitEnd:" + obj.Result?.ToString()+ "FileName:" + fileInfo.FullName);
            // A failed init deletes the temp copy and reports the service's code and message with
            // the file model.
            if (!obj.Result.Success)
            {
                ResultBase<CloudFileModel> data = new ResultBase<CloudFileModel>();
                data.Code = obj.Result.Code;
                data.Message = obj.Result.Message;
                FileUtil.DeleteFile(fileInfo.FullName);
                var result = new UploadSuccessEventData(data, (status as object[])[2], "");
                EventBus.GetInstance().AsycTriggerAction(result);
                return;
            }
            var initModel = obj.Result.Content;
            initModel.ParentId = (long)(status as object[])[1];
            initModel.FilePathTemp = fileInfo.FullName;
            if (!fileInfo.Exists)
            {
                if (!string.IsNullOrWhiteSpace(initModel.UploadId))
                {
                    this.AbortUploadParts(initModel.UploadId);
                }
                var result = new UploadSuccessEventData(null, (status as object[])[2], "");
                EventBus.GetInstance().AsycTriggerAction(result);
                return;
            }
            // Registered before any chunk is sent, because UploadStreaming's catch and
            // UploadingEnd find the upload by this key.
            partTagFiles.Add(initModel.UploadId, initModel);
            long parts = (long)(status as object[])[4];
            long partNewSize = (long)(status as object[])[5];
            ((CloudFileModel)(status as object[])[2]).UploadPartCount = (int)parts;
            for (int i = 1; i < parts + 1; i++)
            {
                try
                {
                    // Part i starts at (i-1)*partNewSize in the temp file; with 204,800-byte
                    // parts, part 2 starts at byte 204,800.
                    PartialStream partStream = new PartialStream(fileInfo.FullName, FileMode.Open, FileAccess.Read)
                    {
                        BgnPosition = ((i - 1) * partNewSize),
                        PartSize = partNewSize,
                    };
                    ChunkModel chunkModel = new ChunkModel()
                    {
                        FileName = ((CloudFileModel)(status as object[])[2]).Name.ToString(),
                        Stream = partStream,
                        PartNumber = i,
                        PartNewSize = partNewSize,
                        PartSize = partStream.Length,
                        UploadId = obj.Result.Content.UploadId,
                        FileFullName = fileInfo,


                    };
                    // The hash is taken as soon as the chunk is built; GetChunkMD5 then calls
                    // SeekHome with the part's start offset.
                    this.GetChunkMD5(chunkModel);
                    initModel.Chunks.Add(chunkModel);
                }
                catch (Exception e)
                {
                    Log.Error("GetUploadPartEnd PartialStream: " + fileInfo.FullName, e);
                }
            }
            do
            {
                // On logout the queue is cleared with no event; chunks already sent still finish
                // in UploadingEnd.
                if ((long)GlobalConfig.GetParams("UserId") == -1)
                {
                    initModel.Chunks.Clear();
                    return;
                }
                // A file the user deleted or stopped is reported with a null result, and the
                // upload is aborted by the UploadId held on the file model before the temp copy is
                // deleted.
                if (((CloudFileModel)(status as object[])[2]).HasSync == HasSync.Delete ||
                    ((CloudFileModel)(status as object[])[2]).HasSync == HasSync.StopSync)
                {
                    Log.Debug("上传过程中，用户主动删除，停止剩余的分片上传！");
                    var result = new UploadSuccessEventData(null, (status as object[])[2], "");
                    EventBus.GetInstance().AsycTriggerAction(result);
                    initModel.Chunks.Clear();
                    this.AbortUploadParts((((status as object[])[2] as CloudFileModel).UploadId));
                    Com.Zenvelin.Utils.FileUtil.DeleteFile(initModel.FilePathTemp);
                    return;
                }
                if (CloudGlobal.Instance.IsNetError)
                {
                    Thread.Sleep(1000);
                    continue;
                }
                else
                {
                    if (initModel.MaxActiveNum > initModel.CurUploadObjs.Count)
                    {
                        ChunkModel chunk;
                        // Moving the chunk under the lock keeps UploadingEnd's queued-plus-active
                        // count consistent; the send itself starts outside it.
                        lock (initModel.CurUploadObjs)
                        {
                            chunk = initModel.Chunks.First();
                            initModel.Chunks.Remove(chunk);
                            initModel.CurUploadObjs.Add(chunk);
                        }
                        this.UploadStreaming(chunk, (CloudFileModel)(status as object[])[2]);
                    }
                    Thread.Sleep(10);

                }
            } while (initModel.Chunks.Count > 0);

        }

        /// <summary>
        /// 获取上传分片的MD5
        /// </summary>
        /// <param name="fileChunk"></param>
        private void GetChunkMD5(ChunkModel fileChunk)
        {
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] data = md5.ComputeHash(fileChunk.Stream);
                StringBuilder builder = new StringBuilder();

                for (int i = 0; i < data.Length; i++)
                {
                    builder.Append(data[i].ToString("x2"));
                }
                fileChunk.Md5 = builder.ToString();
                ((PartialStream)fileChunk.Stream).SeekHome((fileChunk.PartNumber - 1) * fileChunk.PartNewSize);
            }
            catch (Exception e1)
            {
                Log.Error("获取分片MD5失败" + e1.ToString());
            }
        }

        /// <summary>
        /// Continuation of GetListParts for a resumed upload. It reports a network or service
        /// failure, completes at once when the service already holds as many parts as the local
        /// split, and otherwise queues only the missing parts and sends them with the same loop as
        /// UploadPartInitEnd.
        /// </summary>
        private void GetUploadPartEnd(Task<ResultBase<List<PartTagModel>>> obj, object status)
        {
            var fileInfo = (status as object[])[0] as FileInfo;
            if (fileInfo == null)
            {
                Log.Debug("GetUploadPartEnd: FileInfo is Null");
                // With no file info, the uploadId at index 3 is aborted if set, and nothing is
                // reported.
                if (!string.IsNullOrWhiteSpace(((status as object[])[3].ToString())))
                {
                    this.AbortUploadParts(((status as object[])[3].ToString()));
                }
                return;
            }
            Log.Debug($"GetUploadPartEnd:" + obj.Result?.ToString()+ "FileName:" + ((status as object[])[4]?.ToString()) );
            // The fixed network message set by GetListParts' catch, or the global network flag, is
            // reported as a failure with code 100 and the file model as content.
            if (obj.Result.Message == "网络异常，请检查网络设置"|| CloudGlobal.Instance.IsNetError)
            {
               var result1 = new UploadSuccessEventData(new ResultBase<CloudFileModel>() { Success = false, Code = 100, Message = obj.Result.Message, Content=(status as object[])[2] as CloudFileModel }, (status as object[])[2], fileInfo.FullName);
                EventBus.GetInstance().AsycTriggerAction(result1);
                return;
            }
            // A failed part list is reported to listeners as a failure with the file model, and
            // no chunk is sent.
            if (!obj.Result.Success || obj.Result.Content == null)
            {
                var result = new UploadSuccessEventData(new ResultBase<CloudFileModel>() { Success = false, Code = obj.Result.Code, Message = obj.Result.Message, Content=(status as object[])[2] as CloudFileModel }, (status as object[])[2], fileInfo.FullName);
                EventBus.GetInstance().AsycTriggerAction(result);
                return;
            }
            // The upload record is built from the state array: uploadId [3], parentId [1] and the
            // temp path; the listed parts become its first tags.
            var initModel = new FileInitModel() { UploadId = (status as object[])[3].ToString(), ParentId = (long)(status as object[])[1], FilePathTemp = fileInfo.FullName };
            foreach (var il in obj.Result.Content)
            {
                initModel.Tags.Add(il);
            }
            if (!fileInfo.Exists)
            {
                if (!string.IsNullOrWhiteSpace(initModel.UploadId))
                {
                    this.AbortUploadParts(initModel.UploadId);
                }
                Com.Zenvelin.Utils.FileUtil.DeleteFile(fileInfo.FullName);
                var result = new UploadSuccessEventData(null, (status as object[])[2], fileInfo.FullName);
                EventBus.GetInstance().AsycTriggerAction(result);
                return;
            }
            long parts = (long)(status as object[])[5];
            long partNewSize = (long)(status as object[])[6];
            // Only counts are compared: when the service lists as many parts as the local split,
            // e.g. 12 of 12, complete is called here with those tags and no chunk is sent.
            if (initModel.Tags.Count() == parts)
            {
                Log.Info("GetUploadPartEnd: Cloud Part Count Equal Local Part Count! FileName:" + ((status as object[])[4]?.ToString()));
                var result = new UploadSuccessEventData(MultipartComplete("/service-file/chunk/complete", Path.GetFileName((status as object[])[4].ToString()),
                    initModel.ParentId, initModel.Tags, initModel.UploadId), (status as object[])[2], fileInfo.FullName);
                EventBus.GetInstance().AsycTriggerAction(result);
                return;
            }
            // Registered only when parts are missing, since the complete-at-once path above never
            // sends a chunk.
            partTagFiles.Add(initModel.UploadId, initModel);
            
            for (int i = 1; i < parts + 1; i++)
            {
                try
                {
                    // A part the service already holds, matched by partNumber, is skipped; only
                    // missing parts are hashed and queued.
                    if (obj.Result.Content.Exists(o => o.partNumber == i)) { continue; }
                    PartialStream partStream = new PartialStream(fileInfo.FullName, FileMode.Open, FileAccess.Read);
                    partStream.BgnPosition = ((i - 1) * partNewSize);
                    partStream.PartSize = partNewSize;

                    ChunkModel chunkModel = new ChunkModel()
                    {
                        FileName = Path.GetFileName((status as object[])[4].ToString()),
                        Stream = partStream,
                        PartNumber = i,
                        PartNewSize = partNewSize,
                        PartSize = partStream.Length,
                        UploadId = (status as object[])[3].ToString(),
                        FileFullName = (status as object[])[0] as FileInfo,
                    };
                    this.GetChunkMD5(chunkModel);
                    initModel.Chunks.Add(chunkModel);
                }
                catch (Exception e)
                {
                    Log.Error("GetUploadPartEnd PartialStream:" + ((status as object[])[4]?.ToString()), e);
                }
            }
            do
            {
                if ((long)GlobalConfig.GetParams("UserId") == -1)
                {
                    initModel.Chunks.Clear();
                    return;
                }
                if (((CloudFileModel)(status as object[])[2]).HasSync == HasSync.Delete ||
                   ((CloudFileModel)(status as object[])[2]).HasSync == HasSync.StopSync)
                {
                    Log.Debug("上传过程中，用户主动删除，停止剩余的分片上传！");
                    var result = new UploadSuccessEventData(null, (status as object[])[2], "");
                    EventBus.GetInstance().AsycTriggerAction(result);
                    Com.Zenvelin.Utils.FileUtil.DeleteFile(initModel.FilePathTemp);
                    initModel.Chunks.Clear();
                    this.AbortUploadParts((((status as object[])[2] as CloudFileModel).UploadId));
                    return;
                }
                if (CloudGlobal.Instance.IsNetError)
                {
                    Thread.Sleep(1000);
                    continue;
                }
                if (initModel.MaxActiveNum > initModel.CurUploadObjs.Count)
                {
                    try
                    {
                       
                        // This count check guards First(), as the queue may already be empty when
                        // this pass runs.
                        if (initModel.Chunks.Count > 0)
                        {
                            ChunkModel chunk;
                            lock (initModel.CurUploadObjs)
                            {
                                chunk = initModel.Chunks.First();
                                initModel.Chunks.Remove(chunk);
                                initModel.CurUploadObjs.Add(chunk);
                            }
                            // A fresh window over the same part replaces the one used for hashing
                            // just before the send; its PartSize is the chunk's stored length.
                            PartialStream partStream1 = new PartialStream(fileInfo.FullName, FileMode.Open, FileAccess.Read)
                            {
                                BgnPosition = ((chunk.PartNumber - 1) * chunk.PartNewSize),
                                PartSize = chunk.PartSize
                            };
                            chunk.Stream = partStream1;
                            this.UploadStreaming(chunk, (CloudFileModel)(status as object[])[2]);
                        }
                       
                    }
                    catch (Exception e)
                    {

                        Log.Error("GetUploadPartEnd："+ initModel.UploadId + e.ToString());
                    }
                }
                Thread.Sleep(10);
            } while (initModel.Chunks.Count > 0);
        }

        /// <summary>
        /// Picks a chunk size so that no upload or download has more than 5000 parts: it tries
        /// whole multiples of partSize until the rounded-up count fits. For 1 GiB (1,073,741,824
        /// bytes) the count is 10,486 at 102,400 bytes and 5,243 at 204,800, so it settles on
        /// 307,200 bytes and 3,496 parts. A length of 0 gives 0 parts, which callers raise to 1.
        /// </summary>
        private long SetPartCount(long length,out long partNewSize)
        {
            long newsize = 1;
            var parts = (long)Math.Ceiling(length / ((double)partSize * newsize));
            while (parts > 5000)
            {
                newsize++;
                parts = (long)Math.Ceiling(length / ((double)partSize * newsize));
            }
            partNewSize = partSize * newsize;
            return parts;
        }

        /// <summary>
        /// Sends one chunk to the chunk/upload endpoint and hands the reply to UploadingEnd, with
        /// the chunk and the file model as state.
        /// </summary>
        private void UploadStreaming(ChunkModel model, object param)
        {
            Log.Debug($"UploadStreaming:{model}");
            try
            {
                // The form fields name the part, its byte count, the upload and the hash; the hash
                // goes as an empty string when it was never computed.
                Dictionary<string, string> dict = new Dictionary<string, string>(){
                    {"partNumber", model.PartNumber.ToString()??""},
                    {"partSize", model.PartSize.ToString()??""},
                    {"uploadId", model.UploadId??""},
                    {"md5", model.Md5??""},
                };
                // A stream that can no longer be read, such as one closed earlier, is replaced by
                // a new window over the same bytes, so a resend still has data.
                if (!model.Stream.CanRead)
                {
                    PartialStream partStream1 = new PartialStream(model.FileFullName.FullName, FileMode.Open, FileAccess.Read)
                    {
                        BgnPosition = ((model.PartNumber - 1) * model.PartNewSize),
                        PartSize = model.PartSize
                    };
                    model.Stream = partStream1;
                }
                
                // The part's file name is the file name with the part number appended, e.g.
                // "a.txt" and 3 give "a.txt3".
                this.PostStreamAsync("/service-file/chunk/upload",
                  model.Stream,model.FileName + model.PartNumber, dict).ContinueWith(UploadingEnd, new object[] { model, param });
            }
            catch (Exception e)
            {
                // If starting the send throws, the chunk is taken out of the active set so the
                // sending loop can move on; it is not queued again.
                FileInitModel initmodel = partTagFiles.GetValue(model.UploadId, null);
                lock (initmodel.CurUploadObjs)
                {
                    initmodel.CurUploadObjs.Remove(model);
                }
                Console.WriteLine(e.Message);
                Log.Error("AbortLogUpload", e);
            }

        }

        /// <summary>
        /// Handles one chunk reply. A cancelled chunk is sent again at once; a failed one is sent
        /// again from its start up to MaxReUploadNum times, then given up. The last chunk to finish
        /// calls complete and raises the upload event, or reports the upload failed when a chunk
        /// was given up.
        /// </summary>
        private void UploadingEnd(Task<ResultBase<HttpContent>> obj, object status)
        {
            bool failed = false;

            Thread.Sleep(1);
            var chMpdel = (status as object[])[0] as ChunkModel;
            if (chMpdel == null)
            {
                throw new ArgumentException("fileChunk is Null");
            }
            // The record may be null when none is registered under the chunk's UploadId; that case
            // is handled after the tag is read.
            FileInitModel initmodel = partTagFiles.GetValue(chMpdel.UploadId, null);
            string msg = null;
            msg = string.Format("UploadingEnd :{0} - {1} - {2}", obj, chMpdel.FileFullName.FullName, chMpdel.FileName);
            Log.Debug(msg);
            try
            {
                // A cancelled send is resent at once and does not count toward ReUploadNum.
                if (obj.IsCanceled)
                {
                    msg = string.Format("UploadingEnd  IsCanceled Chunks :{0} - {1}", chMpdel.FileFullName.FullName, chMpdel.FileName);
                    Log.Info(msg);
                    this.UploadStreaming(chMpdel, (status as object[])[1]);
                    return;
                }
                // On success the chunk's stream is closed and the file model's finished-part count
                // goes up, which drives the size shown to the user.
                if (obj.Status == TaskStatus.RanToCompletion && obj.Result.Success)
                {
                    if (chMpdel.Stream != null)
                    {
                        chMpdel.Stream.Close();
                    }
                    ((CloudFileModel)(status as object[])[1]).UploadSuccessPartCount++;
                    // Each finished part is counted as 100 KB for display. For example 5 parts
                    // give 0.49 MB and show "500KB"; 30 parts give 2.93 and show "2.93MB", capped
                    // at the file's real size in MB when the estimate passes it.
                    double rate1 = ((CloudFileModel)(status as object[])[1]).UploadSuccessPartCount * 100.0 / 1024;
                    if (rate1 < 1)
                    {
                        ((CloudFileModel)(status as object[])[1]).UploadShowSize = (((CloudFileModel)(status as object[])[1])
                            .UploadSuccessPartCount * 100.0) + "KB";
                    }
                    else
                    {
                        rate1 = rate1 * 1024 * 1024 > ((CloudFileModel)(status as object[])[1]).FileSize ?
                            ((CloudFileModel)(status as object[])[1]).FileSize / 1024.0 / 1024 : rate1;
                        ((CloudFileModel)(status as object[])[1]).UploadShowSize = Math.Round(rate1, 2) + "MB";
                    }
                }
                else
                {
                    msg = string.Format("UploadingEnd Error Chunks :{0} - {1}", chMpdel.FileFullName.FullName, chMpdel.FileName);
                    Log.Debug(msg);
                    // The post-increment tests the old count, so from 0 the counts 0, 1 and 2
                    // resend, and the next failure of the same chunk gives it up.
                    if (chMpdel.ReUploadNum++ < MaxReUploadNum)
                    {
                        // A stream still open is rewound, so the resend carries the whole part.
                        if (chMpdel.Stream.CanRead)
                        {
                            chMpdel.Stream.Position = 0;
                        }
                        this.UploadStreaming(chMpdel, (status as object[])[1]);
                        return;
                    }
                    // A given-up chunk closes its stream and marks the upload failed below; the
                    // rest of the handler still runs so the last-chunk check happens.
                    chMpdel.Stream.Close();
                    failed = true;
                }
                try
                {
                    // The part tag is read from the reply body; a reply without a tag adds
                    // nothing, and a faulted task, whose Result throws, lands in the bare catch.
                    var restultBase = JsonConvert.DeserializeObject<ResultBase<PartTagModel>>(obj.Result.Content.ReadAsStringAsync().Result);
                    if (restultBase.Content != null)
                    {
                        initmodel.Tags.Add(restultBase.Content);
                    }
                }
                catch
                {
                    Log.Error("UploadingEnd: 分片信息无返回" + chMpdel.FileFullName.FullName + "FileName:" + chMpdel.FileName);
                }
                // With no record, the temp copy is deleted and the upload aborted before the throw
                // moves to the outer catch.
                if (initmodel == null)
                {
                    FileUtil.DeleteFile(chMpdel.FileFullName.FullName);
                    if (!string.IsNullOrWhiteSpace(chMpdel.UploadId))
                    {
                        this.AbortUploadParts(chMpdel.UploadId);
                    }
                    throw new ArgumentException("initModel is Null");
                }
                if (failed)
                {
                    initmodel.Failed = true;
                }
                bool isLast;
                // Removing and counting under the lock means only one reply sees nothing queued or
                // active.
                lock (initmodel.CurUploadObjs) {
                    initmodel.CurUploadObjs.Remove(chMpdel);
                    isLast = initmodel.Chunks.Count + initmodel.CurUploadObjs.Count < 1;
                }
                // When no chunks are queued or active, every part has been handled. An upload with
                // a chunk given up is reported failed, and its uploadId is kept on the file model
                // so a later try resumes it; otherwise the upload is completed on this thread
                // with a blocking call.
                if (isLast && initmodel.Failed)
                {
                    partTagFiles.Remove(initmodel.UploadId);
                    var failResult = new ResultBase<CloudFileModel>() { Success = false, Content = (status as object[])[1] as CloudFileModel };
                    EventBus.GetInstance().AsycTriggerAction(new UploadSuccessEventData(failResult, (status as object[])[1], initmodel.FilePathTemp));
                }
                else if (isLast)
                {
                    Log.Info("调用合并接口合并文件：" + chMpdel.FileName);
                    // Blocks this reply's thread until the service answers the complete request.
                    ResultBase<CloudFileModel> data = MultipartComplete("/service-file/chunk/complete",
                          Path.GetFileName(chMpdel.FileName),
                          initmodel.ParentId,
                          initmodel.Tags,
                          initmodel.UploadId);
                    partTagFiles.Remove(initmodel.UploadId);
                    // The show size becomes the file's full ShowSize once the finished-part count
                    // reaches the file size in 100 KB units; a 2,000,000-byte file needs 20 parts,
                    // since 2,000,000/1024/100 is about 19.53.
                    if (((CloudFileModel)(status as object[])[1]).UploadSuccessPartCount >= ((CloudFileModel)(status as object[])[1])
                        .FileSize / 1024.0 / 100.0)
                    {
                        ((CloudFileModel)(status as object[])[1]).UploadShowSize = ((CloudFileModel)(status as object[])[1]).ShowSize;
                    }
                    var result = new UploadSuccessEventData(data, (status as object[])[1], initmodel.FilePathTemp);

                    EventBus.GetInstance().AsycTriggerAction(result);
                }
                msg = string.Format("UploadingEnd Chunks Count:{0} FileName:{1} - {2}", initmodel.Chunks.Count + initmodel.CurUploadObjs.Count, chMpdel.FileFullName.FullName, chMpdel.FileName);
                Log.Info(msg);
            }
            catch (Exception e)
            {
                // An exception after the chunk was sent still removes it; if it was the last,
                // complete is called as on the success path, without looking at Failed.
                Log.Error("UploadingEnd:", e);
                bool isLastErr;
                lock (initmodel.CurUploadObjs)
                {
                    initmodel.CurUploadObjs.Remove(chMpdel);
                    isLastErr = initmodel.Chunks.Count + initmodel.CurUploadObjs.Count < 1;
                }
                if (isLastErr)
                {
                    Log.Info("调用合并接口合并文件：" + chMpdel.FileName);
                    ResultBase<CloudFileModel> data = MultipartComplete("/service-file/chunk/complete",
                          Path.GetFileName(chMpdel.FileName),
                          initmodel.ParentId,
                          initmodel.Tags,
                          initmodel.UploadId);
                    partTagFiles.Remove(initmodel.UploadId);
                    if (((CloudFileModel)(status as object[])[1]).UploadSuccessPartCount >= ((CloudFileModel)(status as object[])[1])
                        .FileSize / 1024.0 / 100.0)
                    {
                        ((CloudFileModel)(status as object[])[1]).UploadShowSize = ((CloudFileModel)(status as object[])[1]).ShowSize;
                    }
                    var result = new UploadSuccessEventData(data, (status as object[])[1], initmodel.FilePathTemp);
                    EventBus.GetInstance().AsycTriggerAction(result);
                }
            }
        }

        /// <summary>
        /// Posts the final complete request and blocks on it with .Result, so it runs on the
        /// caller's thread; an exception, surfacing as AggregateException, returns the result with
        /// the fixed network message.
        /// </summary>
        private ResultBase<CloudFileModel> MultipartComplete(string api, string fileName, long parentId, List<PartTagModel> tags, string uploadId)
        {
            var result = new ResultBase<CloudFileModel>();

            try
            {
                // Tags are sent as collected: on a resumed upload the listed ones come first, then
                // each chunk's tag in the order its reply arrived.
                var dict = new Dictionary<string, object>()
                {
                    {"name", fileName},
                    {"parentId", parentId},
                    {"uploadId", uploadId},
                    {"tags", tags},
                };
                result = this.PostUrlMetod<ResultBase<CloudFileModel>>(api, dict).Result;
                return result;
            }
            catch (Exception e)
            {
                Log.Error("MultipartComplete", e);
                result.Message = "网络异常，请检查网络设置";
            }
            return result;
        }
    }
}
