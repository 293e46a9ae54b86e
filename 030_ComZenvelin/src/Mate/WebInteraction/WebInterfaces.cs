/*
 * Acts as the client for a whiteboard file service. It reads whiteboard lists and page contents,
 * creates, renames and deletes whiteboards, uploads and downloads thumbnails and pictures, and
 * reads and writes user settings. One shared instance is reached through Main. Each public method
 * builds a parameter dictionary and hands it to one of three helpers: the JSON PostUrlMetod
 * overrides, GetDownloadFile, or UploadFile. GetDownloadFile and UploadFile each create and
 * dispose their own HttpClient and send the MateGlobal token in an X-Authorization header.
 * Failures come back inside a ResultBase with a user-facing message instead of being thrown. A
 * reply code of 2401 on the POST paths and the protected GET override is reported through
 * PushTokenInvalid.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using Com.Zenvelin.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Com.Zenvelin.Mate.Interaction.WebInteraction.Model;
using Com.Zenvelin.MateFiles.Shapes;

namespace Com.Zenvelin.Mate.WebInteraction
{
    /// <summary>
    /// Web接口类
    /// </summary>
    public class WebInterfaces : HttpInterfaces
    {
        #region [Field]
        /// <summary>
        /// Backing field for Main. It is null before first use and again after Dispose, which is
        /// what makes Main build a fresh instance.
        /// </summary>
        private static WebInterfaces main;
        #endregion

        #region [Property]
        /// <summary>
        /// 单例
        /// </summary>
        public static WebInterfaces Main
        {
            get
            {
                // The instance is created lazily on the first read and reused by every later read
                // until Dispose clears it.
                if (main == null)
                {
                    main = new WebInterfaces();
                }
                return main;
            }
        }
        #endregion

        #region [Constructor]
        /// <summary>
        /// The constructor is private, so Main is the only way to get an instance. The base
        /// receives the service base URL and the value 20.
        /// </summary>
        private WebInterfaces() : base(Constants.BaseUrl, 20)
        {
        }
        #endregion

        #region [Method]
        /// <summary>
        /// 释放客户端，下次取 Main 时重建
        /// </summary>
        public void Dispose()
        {
            // Releases the inherited MainClient. Clearing main afterwards means the next read of
            // Main constructs a new WebInterfaces rather than returning the disposed one.
            MainClient.Dispose();
            main = null;
        }

        #region - 白板 -
        /// <summary>
        /// 将图片拖到白板上
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="pictureId"></param>
        /// <returns></returns>
        public async Task<ResultBase<CloudImgModel>> GetImageToWhriteBoard(long fileId, String pictureId)
        {
            // Stays at its defaults unless one of the branches below fills it, so callers always
            // receive a non-null result.
            var result = new ResultBase<CloudImgModel>();
            try
            {
                var dict = new Dictionary<string, string>()
                {
                    ["fileId"] = fileId.ToString(),
                    ["pictureId"] = pictureId
                };

                // Sends fileId and pictureId as a GET query string. For example, fileId 7 and
                // pictureId "p1" produce "/service-file/whiteboard/quote?fileId=7&pictureId=p1".
                var response = await GetDownloadFile(dict, $"/service-file/whiteboard/quote");
                if (response.IsSuccessStatusCode)
                {
                    string strBoListJson = await response.Content.ReadAsStringAsync();
                    // When the wrapper reports success, the body is JSON and replaces the whole
                    // result, including its Code and Message.
                    result = JsonConvert.DeserializeObject<ResultBase<CloudImgModel>>(strBoListJson);
                }
                else
                {
                    // On failure, the code and message from the transport wrapper are copied, so a
                    // timeout arrives here as code 504.
                    result.Code = response.Code;
                    result.Message = response.Message;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a JSON parse error, is logged and turned into the
                // generic message. Code stays at its default value.
                Log.Error("GetImageToWhriteBoard", ex);
                result.Message = "系统异常，请稍后重试";
            }

            return result;
        }

        /// <summary>
        /// 获取白板列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public async Task<ResultBase<object>> GetWhiteboardList(int pageIndex = 0, int pageSize = 1, long? lastCheckTime = null)
        {
            // The Content is replaced below with a typed FileCollection, which is why the declared
            // type is object.
            var result = new ResultBase<object>();
            try
            {
                Dictionary<string, object> dict = new Dictionary<string, object>()
                {
                    ["pageNum"] = pageIndex,
                    ["pageSize"] = pageSize,
                    ["lastCheckTime"] = lastCheckTime
                };

                // The lastCheckTime entry is sent even when it is null. With the defaults, the
                // request carries pageNum 0 and pageSize 1.
                result = await PostUrlMetod<ResultBase<object>>($"/service-file/whiteboard/list", dict);
                if (result.Content != null)
                {
                    // Content first arrives as an untyped object. Its ToString text is parsed
                    // again as a ResultBase<FileCollection>, and only that wrapper's own Content
                    // is kept. This means the payload must itself contain a nested Content member.
                    // Without a nested Content, this assignment yields null.
                    result.Content = JsonConvert.DeserializeObject<ResultBase<FileCollection>>(result.Content.ToString()).Content;
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Error("GetWhiteboardList", ex);
                result.Message = "系统异常，请稍后重试";
            }

            return result;
        }

        #endregion

        #region - 文件/页 -

        /// <summary>
        /// 获取文档内容
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="pageNum"></param>
        /// <returns></returns>
        public async Task<ResultBase<FileContent>> GetUserFileById(string fileId, string pageid = null, int pageSize = -1, int pageNum = 0)
        {
            // The default pageSize of -1 and pageNum of 0 are sent unchanged. The server decides
            // what they mean.
            var result = new ResultBase<FileContent>();
            try
            {

                var dict = new Dictionary<string, object>()
                {
                    ["fileId"] = fileId,
                    ["pageSize"] = pageSize,
                    ["pageNum"] = pageNum
                };

                // A pageId is sent only when one is given. A null, empty or whitespace pageid
                // leaves the key out entirely.
                if (!String.IsNullOrWhiteSpace(pageid))
                {
                    dict.Add("pageId", pageid);
                }

                // 没有网络直接返回
                if (MateGlobal.Instance.IsNetError)
                {
                    // The offline check comes after the dictionary is built but before any
                    // request, so no network call is made while IsNetError is set.
                    result.Message = "网络异常，请检查网络设置";
                    return result;
                }

                // Uses the "page/get" endpoint. GetPageList sends the same parameters to
                // "getWithoutShapes" instead.
                result = await PostUrlMetod<ResultBase<FileContent>>($"/service-file/page/get", dict);
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("GetUserFileById:", ex);
                result.Message = "系统异常，请稍后重试";
            }

            return result;
        }

        /// <summary>
        /// 获取页内容列表
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="pageid"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageNum"></param>
        /// <returns></returns>
        public async Task<ResultBase<FileContent>> GetPageList(string fileId, string pageid = null, int pageSize = -1, int pageNum = 0)
        {
            // Builds exactly the same parameters as GetUserFileById, with the same optional pageId
            // and offline short-circuit. Only the endpoint differs.
            var result = new ResultBase<FileContent>();
            try
            {

                var dict = new Dictionary<string, object>()
                {
                    ["fileId"] = fileId,
                    ["pageSize"] = pageSize,
                    ["pageNum"] = pageNum
                };

                if (!String.IsNullOrWhiteSpace(pageid))
                {
                    dict.Add("pageId", pageid);
                }

                // 没有网络直接返回
                if (MateGlobal.Instance.IsNetError)
                {
                    result.Message = "网络异常，请检查网络设置";
                    return result;
                }

                // The reply is deserialized as FileContent, like GetUserFileById, but from the
                // "getWithoutShapes" endpoint.
                result = await PostUrlMetod<ResultBase<FileContent>>($"/service-file/page/getWithoutShapes", dict);
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("GetUserFileById:", ex);
                result.Message = "系统异常，请稍后重试";
            }

            return result;
        }


        /// <summary>
        /// 创建文档
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public async Task<ResultBase<FileContent>> CreateFile(FileContent file)
        {
            var result = new ResultBase<FileContent>();
            // This dictionary is built before the try block. A null file therefore throws to the
            // caller instead of becoming the generic error message.
            var dict = new Dictionary<string, object>()
            {
                ["ver"] = file.Ver,
                ["fileId"] = file.FileId,
                ["fileTitle"] = file.FileTitle
            };

            try
            {
                // Sends the whiteboard's version, id and title to the create endpoint and returns
                // the server's reply as is.
                result = await PostUrlMetod<ResultBase<FileContent>>($"/service-file/whiteboard/create", dict);
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("CreateFile", ex);
                result.Message = "系统异常，请稍后重试";
            }

            return result;
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public async Task<ResultBase<object>> DeleteFiles(string fileId)
        {
            var result = new ResultBase<object>();
            try
            {
                // The single id is wrapped in a one-element array under "ids".
                var dict = new Dictionary<string, object>()
                {
                    ["ids"] = new string[] { fileId }
                };

                result = await PostUrlMetod<ResultBase<object>>($"/service-file/whiteboard/delete", dict);
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("", ex);
                result.Message = "系统异常，请稍后重试";
            }

            return result;
        }

        /// <summary>
        /// 文件重命名
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public async Task<ResultBase<object>> ReNameFileTitle(string fileId, string newName)
        {
            var result = new ResultBase<object>();
            try
            {
                // The new title is sent under the key "newTitle", next to the fileId it applies
                // to.
                var dict = new Dictionary<string, object>()
                {
                    ["fileId"] = fileId,
                    ["newTitle"] = newName
                };

                result = await PostUrlMetod<ResultBase<object>>($"/service-file/whiteboard/rename", dict);
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("", ex);
                result.Message = "系统异常，请稍后重试";
            }

            return result;
        }

        /// <summary>
        /// 上传文件缩略图
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async Task<ResultBase<object>> UploadWbThumbnail(string fileId, string filePath)
        {
            var result = new ResultBase<object>();
            try
            {
                var dictStr = new Dictionary<string, string>()
                {
                    ["fileId"] = fileId,
                };

                // The key "file" becomes the multipart field name. UploadFile opens this path for
                // reading and uses its file name as the uploaded name.
                var dicFile = new Dictionary<string, string>() { ["file"] = filePath };
                // The last argument is a number of minutes, because UploadFile applies
                // TimeSpan.FromMinutes. This gives thumbnail uploads a 10-minute timeout.
                var response = await UploadFile(dictStr, dicFile, $"/service-file/whiteboard/uploadWbThumbnail", 10);

                if (response.IsSuccessStatusCode)
                {
                    // A successful upload returns the server's JSON reply in place of the local
                    // result.
                    result = JsonConvert.DeserializeObject<ResultBase<object>>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    // Transport failures carry over their code and message. A timeout therefore
                    // shows code 504 with "SystemTimeOut".
                    result.Code = response.Code;
                    result.Message = response.Message;
                }
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("UploadWbThumbnail", ex);
                result.Message = "系统异常，请稍后重试";
                return result;
            }
        }

        /// <summary>
        /// 获取上传文件的缩略图
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async Task<ResultBase<String>> GetDownloadWbThumbnail(string fileId, string filePath)
        {
            var result = new ResultBase<string>();
            try
            {
                // Writes the request arguments to the console before the download starts.
                string.Format("GetDownloadWbThumbnail:[{0}]-[{1}]", fileId, filePath).WriteToConsoleLine();
                var dict = new Dictionary<string, string>()
                {
                    ["fileId"] = fileId
                };

                // Only fileId goes into the query string. filePath is used only locally, as the
                // destination of the download.
                var response = await GetDownloadFile(dict, $"/service-file/whiteboard/getWbThumbnail");
                if (response.IsSuccessStatusCode)
                {
                    string mediaType = response.Content.Headers.ContentType.MediaType;
                    // The reply is treated as the thumbnail only when the media type is exactly
                    // "application/octet-stream". Any other media type is read as a JSON
                    // ResultBase<string> below.
                    if (mediaType == "application/octet-stream")
                    {

                        var stream = await response.Content.ReadAsStreamAsync();
                        // File.Create creates the file or truncates an existing one, so a previous
                        // thumbnail at filePath is overwritten.
                        using (FileStream fileStream = File.Create(filePath))
                        {
                            await stream.CopyToAsync(fileStream);
                        }

                        // Success is set by hand because no JSON wrapper comes with a binary
                        // reply.
                        stream.Close();
                        result.Success = true;
                        return result;
                    }

                    // A non-binary successful reply is the server's JSON answer, and it replaces
                    // the result.
                    result = JsonConvert.DeserializeObject<ResultBase<string>>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    result.Code = response.Code;
                    result.Message = response.Message;
                }
            }
            catch (Exception ex)
            {
                Log.Error("", ex);
                result.Message = "系统异常，请稍后重试";
            }

            return result;
        }

        /// <summary>
        /// 获取下载文件信息
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task<ResultBase<HttpContent>> GetDownloadFile(Dictionary<string, string> dict, string url, int timeOut = 1)
        {
            try
            {
                // Joins the entries as key=value pairs separated by "&" in dictionary order, then
                // trims the trailing "&". For example, {fileId: 5} becomes "fileId=5". An empty
                // dictionary leaves the string empty, so the URL ends with a bare "?".
                var paramStr = string.Empty;
                foreach (var item in dict)
                {
                    //拼接参数
                    paramStr += item.Key + "=" + item.Value + "&";
                }
                //去除最后一个&符号
                paramStr = paramStr.TrimEnd('&');
                // The int argument selects the private two-argument GetAsync overload. That
                // overload builds its own client, so the protected override with its 2401 check is
                // not used on this path.
                return await GetAsync(url + "?" + paramStr, timeOut);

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
        /// 页操作
        /// </summary>
        /// <param name="pageMsg"></param>
        /// <returns></returns>
        public async Task<ResultBase<object>> OperaPage(string pageMsg)
        {
            var result = new ResultBase<object>();
            try
            {
                // Sends the caller's string as the raw JSON body through the string overload of
                // PostUrlMetod. Unlike the dictionary overload, that overload parses the reply
                // with ShapeConverter.
                result = await PostUrlMetod<ResultBase<object>>($"service-file/page/operation", pageMsg);
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("OperaPage", ex);
                result.Message = "系统异常，请稍后重试";
            }

            return result;
        }

        #endregion

        #region - 图片 -

        /// <summary>
        /// 上传白板图片
        /// </summary>
        /// <param name="pictureId"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async Task<ResultBase<object>> UploadWbPicture(string pictureId, string filePath)
        {
            var result = new ResultBase<object>();
            try
            {
                var dictStr = new Dictionary<string, string>()
                {
                    ["pictureId"] = pictureId,
                };

                // Same multipart layout as the thumbnail upload: one "pictureId" text field plus
                // one "file" part read from filePath.
                var dicFile = new Dictionary<string, string>() { ["file"] = filePath };
                // A value of 5 here means a 5-minute timeout for picture uploads inside
                // UploadFile.
                var response = await UploadFile(dictStr, dicFile, $"/service-file/whiteboard/uploadWbPicture", 5);

                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<ResultBase<object>>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    result.Code = response.Code;
                    result.Message = response.Message;
                }
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("UploadWbPicture", ex);
                result.Message = "系统异常，请稍后重试";
                return result;
            }
        }

        /// <summary>
        /// 获取白板图片流
        /// </summary>
        /// <param name="pictureId"></param>
        /// <returns></returns>
        public Task<Stream> GetUrlImage(string pictureId)
        {
            // Both the pictureId and the current token go into the query string, because this
            // request uses a new HttpClient without the X-Authorization header.
            string requestUrl = @"service-file/whiteboard/getWbPicture?pictureId={0}&X-Authorization={1}";
            requestUrl = string.Format(requestUrl, pictureId, MateGlobal.Instance.Token);

            // This client is separate from the ones used elsewhere and has a one-minute timeout.
            HttpClient client = new HttpClient()
            {
                BaseAddress = new Uri(Constants.BaseUrl),
                Timeout = TimeSpan.FromMinutes(1),
            };

            try
            {
                // The task is returned without being awaited, so the caller sees the request's
                // outcome when it awaits. The catch only covers exceptions thrown while the call
                // is being started.
                return client.GetStreamAsync(requestUrl);
            }
            catch (Exception ex)
            {
                ex.WriteToConsoleLine();
            }

            // Reached only after a synchronous exception. The task then completes with a null
            // stream, which callers must check for.
            return Task.FromResult<Stream>(null);
        }

        #endregion

        #region - 用户配置数据 -

        /// <summary>
        /// 获取同步配置数据
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBase<Dictionary<string, object>>> GetUserConfig()
        {
            var result = new ResultBase<Dictionary<string, object>>();
            try
            {
                // The dictionary is empty on purpose. The endpoint needs only the token that the
                // base request supplies.
                var dict = new Dictionary<string, object>();

                // 没有网络直接返回
                if (MateGlobal.Instance.IsNetError)
                {
                    result.Message = "网络异常，请检查网络设置";
                    return result;
                }

                // The reply content is deserialized straight into a string-keyed dictionary of the
                // user's settings.
                result = await PostUrlMetod<ResultBase<Dictionary<string, object>>>($"/service-file/userConf/get", dict);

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
        /// 设置同步配置信息
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        /// <returns></returns>
        public async Task<ResultBase<object>> SetUserConfig(string propertyName, object propertyValue)
        {
            var result = new ResultBase<object>();
            try
            {

                // Each call sets a single setting. propertyValue is an object and is serialized by
                // the base request with whatever shape it has.
                var dict = new Dictionary<string, object>()
                {
                    ["propertyName"] = propertyName,
                    ["propertyValue"] = propertyValue
                };

                // 没有网络直接返回
                if (MateGlobal.Instance.IsNetError)
                {
                    result.Message = "网络异常，请检查网络设置";
                    return result;
                }

                // Sent only when the network flag is clear. Otherwise the method has already
                // returned the network error message.
                result = await PostUrlMetod<ResultBase<object>>($"/service-file/userConf/set", dict);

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

        #region - 基类重写 -
        /// <summary>
        /// Post请求（Json）
        /// </summary>
        /// <param name="url"></param>
        /// <param name="dict"></param>
        /// <param name="contentType"></param>
        /// <returns></returns>
        protected override async Task<T> PostUrlMetod<T>(string url, Dictionary<string, object> dict, string contentType = "application/json")
        {
            // Delegates the request and parsing to the base class. This override only adds the
            // token check on the result.
            var result = await base.PostUrlMetod<T>(url, dict, contentType);
            // When the result carries code 2401, the token in use is pushed through
            // PushTokenInvalid before the result is returned unchanged.
            if(result.Code == 2401)
            {
                NamedPipe.PipeInterfaces.Instances().PushTokenInvalid(this.Token);
            }
            return result;
        }

        /// <summary>
        /// Post请求(字符串)
        /// </summary>
        /// <param name="url"></param>
        /// <param name="strMsg"></param>
        /// <param name="contentType"></param>
        /// <returns></returns>
        public override async Task<T> PostUrlMetod<T>(string url, string strMsg, string contentType = "application/json")
        {
            // Sends the string as the request body through the base PostAsync and gets back a
            // transport wrapper, not a parsed result.
            var response = await base.PostAsync(url, strMsg, contentType);

            if (response.IsSuccessStatusCode)
            {
                // ShapeConverter is passed to the deserializer, so shape data inside the reply can
                // be read into the model types.
                var postResult = JsonConvert.DeserializeObject<T>(
                    await response.Content.ReadAsStringAsync(),
                    new ShapeConverter());

                if (postResult.Code == 2401)
                {
                    NamedPipe.PipeInterfaces.Instances().PushTokenInvalid(this.Token);
                }
                return postResult;
            }

            // On a non-success reply, an empty T is built with Activator.CreateInstance. T
            // therefore needs a public parameterless constructor, and its Code, Message and
            // Success are filled from the transport wrapper.
            var erroResult = (T)Activator.CreateInstance(typeof(T));
            erroResult.Code = response.Code;
            erroResult.Message = response.Message;
            erroResult.Success = false;
            // The 2401 check runs on both the parsed reply and the transport failure, so whichever
            // path produces the code, the token is reported.
            if (erroResult.Code == 2401)
            {
                NamedPipe.PipeInterfaces.Instances().PushTokenInvalid(this.Token);
            }
            return erroResult;
        }

        /// <summary>
        /// Get请求
        /// </summary>
        /// <param name="api"></param>
        /// <returns></returns>
        protected override async Task<ResultBase<HttpContent>> GetAsync(string api)
        {
            // Covers only calls to the one-argument GetAsync. The query-string downloads go
            // through the private overload below.
            var response = await base.GetAsync(api);
            if (response.Code == 2401)
            {
                NamedPipe.PipeInterfaces.Instances().PushTokenInvalid(this.Token);
            }
            return response;
        }

        /// <summary>
        /// Creates a fresh client for every call and disposes it in finally. The response content
        /// is handed to the caller, who reads it after this method returns.
        /// </summary>
        private async Task<ResultBase<HttpContent>> GetAsync(string api, int timeOut = 1)
        {
            // No Timeout is set on this client, so it keeps HttpClient's default timeout.
            var getClient = new HttpClient
            {
                BaseAddress = new Uri(Constants.BaseUrl)
            };
            // Remove before Add ensures the header carries only one value, taken from the current
            // global token at the time of the call.
            getClient.DefaultRequestHeaders.Remove("X-Authorization");
            getClient.DefaultRequestHeaders.Add("X-Authorization", MateGlobal.Instance.Token);

            try
            {
                var responseMessage = await getClient.GetAsync(api);

                var resultBase = new ResultBase<HttpContent>
                {
                    Content = responseMessage.Content
                };
                // The HTTP status is stored as the result code, for example 404 for a missing
                // resource. Content is passed through even for error statuses.
                resultBase.Code = (int)responseMessage.StatusCode;

                return resultBase;
            }
            catch (HttpRequestException hx)
            {
                var result = new ResultBase<HttpContent>();

                // When the inner exception is a WebException, its status picks the message. DNS
                // failure and timeout count as network problems, and any other status is treated
                // as a server fault.
                var exception = hx.InnerException as WebException;
                if (exception != null)
                {
                    // Only these two statuses get the network message. A refused connection, for
                    // example, falls into the "server exception" branch.
                    if (exception.Status == WebExceptionStatus.NameResolutionFailure
                        || exception.Status == WebExceptionStatus.Timeout)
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
                    Log.Error("", hx);
                    result.Message = "系统异常，请稍后重试";
                }

                return result;
            }
            catch (TaskCanceledException ex)
            {
                // Timeouts and cancellations are not rethrown. They come back as code 504, which
                // callers copy into their own results.
                Log.Error($" GetAsync TaskCanceledException", ex);
                var resultBase = new ResultBase<HttpContent>
                {
                    Message = "请求超时",
                    Code = 504
                };
                return resultBase;
            }
            finally
            {
                getClient.Dispose();
            }
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="dictFile"></param>
        /// <param name="url"></param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        private async Task<ResultBase<HttpContent>> UploadFile(Dictionary<string, string> dict,
            Dictionary<string, string> dictFile, string url, int timeOut = 1)
        {
            // Keeps every file opened for the multipart body so that all of them can be disposed
            // in finally, after the send has finished or failed.
            var fileStreams = new List<FileStream>();
            // timeOut is given in minutes. The default of 1 means one minute, and the callers pass
            // 5 or 10.
            var uploadClient = new HttpClient
            {
                BaseAddress = new Uri(Constants.BaseUrl),
                Timeout = TimeSpan.FromMinutes(timeOut)
            };
            // Same header handling as the GET helper: any existing X-Authorization is removed,
            // then the current token is added.
            uploadClient.DefaultRequestHeaders.Remove("X-Authorization");
            uploadClient.DefaultRequestHeaders.Add("X-Authorization", MateGlobal.Instance.Token);

            try
            {
                var data = new MultipartFormDataContent();
                foreach (var keyValuePair in dict)
                {
                    // Each text parameter becomes its own form part, named by its dictionary key.
                    data.Add(new StringContent(keyValuePair.Value), keyValuePair.Key);
                }

                foreach (var keyValue in dictFile)
                {
                    var fileName = Path.GetFileName(keyValue.Value);
                    // The file is opened for reading only. A missing path throws here, and because
                    // that exception is neither an HttpRequestException nor a
                    // TaskCanceledException, it reaches the caller's own catch.
                    var file = new FileStream(keyValue.Value, FileMode.Open, FileAccess.Read);
                    data.Add(new StreamContent(file), keyValue.Key, fileName);
                    fileStreams.Add(file);
                }

                "PostAsync".WriteToConsoleLine();
                // The multipart content streams the open files during this call, so they must stay
                // open until it returns.
                var responseMessage = await uploadClient.PostAsync(url, data);

                var resultBase = new ResultBase<HttpContent>
                {
                    Content = responseMessage.Content
                };
                // As in GetAsync, the numeric HTTP status becomes the code, and Content still
                // refers to the undisposed response body.
                resultBase.Code = (int)responseMessage.StatusCode;

                return resultBase;
            }
            catch (HttpRequestException hx)
            {
                Log.Error("UploadFile", hx);
                var result = new ResultBase<HttpContent>();

                // Uses the same WebException status mapping as GetAsync. Unlike GetAsync, it logs
                // the exception before mapping it, whatever the branch.
                var exception = hx.InnerException as WebException;
                if (exception != null)
                {
                    if (exception.Status == WebExceptionStatus.NameResolutionFailure
                        || exception.Status == WebExceptionStatus.Timeout)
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
                    result.Message = "系统异常，请稍后重试";
                }

                return result;
            }
            catch (TaskCanceledException ex)
            {
                // A timeout is reported as code 504 with the message "SystemTimeOut" instead of
                // the message the GET helper uses.
                Log.Error($" UploadFile TaskCanceledException", ex);
                var resultBase = new ResultBase<HttpContent>
                {
                    Message = "SystemTimeOut",
                    Code = 504
                };
                return resultBase;
            }

            finally
            {
                // Disposes the files and then the client, whether the upload succeeded, failed or
                // threw.
                fileStreams.ForEach(f => { f.Dispose(); });
                uploadClient.Dispose();

                fileStreams.ForEach(f => { f = null; });
            }
        }

        #endregion
        #endregion
    }
}
