using Com.Zenvelin.Web.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Com.Zenvelin.Web
{
    /// <summary>
    /// 网络接口基类：共用一个HttpClient访问服务地址，请求头带登录令牌(X-Authorization)，业务应答为ResultBase。
    /// 底层请求(GetAsync、PostAsync、PostFileAsync、PostStreamAsync)返回ResultBase&lt;HttpContent&gt;，Code为Http状态码。
    /// </summary>
    public class HttpInterfaces : LogObject
    {
        private const string TokenHeader = "X-Authorization";
        private const string TimestampHeader = "x-request-timestamp";
        private readonly double timeout;
        private string token;
        private bool isNetError;

        /// <summary>
        /// 访问服务地址的客户端，SetSevice时重建
        /// </summary>
        public HttpClient MainClient { get; private set; }

        /// <summary>
        /// 登录令牌
        /// </summary>
        public string Token { get { return token; } }

        /// <summary>
        /// 最近一次请求是否因网络失败
        /// </summary>
        public bool IsNetError { get { return isNetError; } }

        /// <param name="url">服务地址</param>
        /// <param name="timeout">请求超时，单位秒</param>
        protected HttpInterfaces(string url, double timeout)
        {
            this.timeout = timeout;
            SetSevice(url);
        }

        /// <summary>
        /// 切换服务地址，令牌保留
        /// </summary>
        public void SetSevice(string url)
        {
            MainClient = new HttpClient
            {
                BaseAddress = new Uri(url),
                Timeout = TimeSpan.FromSeconds(timeout)
            };
            SetToken(token);
        }

        public void SetToken(string token)
        {
            this.token = token;
            MainClient.DefaultRequestHeaders.Remove(TokenHeader);
            if (!string.IsNullOrEmpty(token))
            {
                MainClient.DefaultRequestHeaders.Add(TokenHeader, token);
            }
        }

        /// <summary>
        /// 刷新每次请求的头：请求时间戳(Unix秒)，及传入的其它头
        /// </summary>
        protected void UpdateSignHeaders(Dictionary<string, string> headers)
        {
            var all = new Dictionary<string, string>
            {
                { TimestampHeader, ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString() }
            };
            if (headers != null)
            {
                foreach (var item in headers)
                {
                    all[item.Key] = item.Value;
                }
            }
            foreach (var item in all)
            {
                MainClient.DefaultRequestHeaders.Remove(item.Key);
                MainClient.DefaultRequestHeaders.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// 网络状态变化：请求因网络失败时为true，之后第一次成功时为false
        /// </summary>
        protected virtual void OnNetChanged(bool isNetError)
        {
            Log.Info("OnNetChanged:" + isNetError);
        }

        /// <summary>
        /// Post请求（字典按Json发送）
        /// </summary>
        protected virtual Task<T> PostUrlMetod<T>(string url, Dictionary<string, object> dict, string contentType = "application/json") where T : ResultBase
        {
            return PostUrlMetod<T>(url, JsonConvert.SerializeObject(dict), contentType);
        }

        /// <summary>
        /// Post请求(字符串)。Http失败时返回的T带状态码与错误信息，Success为false
        /// </summary>
        public virtual async Task<T> PostUrlMetod<T>(string url, string strMsg, string contentType = "application/json") where T : ResultBase
        {
            var response = await PostAsync(url, strMsg, contentType);
            return await ReadResult<T>(response);
        }

        /// <summary>
        /// Get请求
        /// </summary>
        protected virtual Task<ResultBase<HttpContent>> GetAsync(string api)
        {
            return Send(() => MainClient.GetAsync(api));
        }

        /// <summary>
        /// Get请求，应答按T解析
        /// </summary>
        protected virtual async Task<T> GetAsync<T>(string url) where T : ResultBase
        {
            return await ReadResult<T>(await GetAsync(url));
        }

        protected Task<ResultBase<HttpContent>> PostAsync(string url, string strMsg, string contentType = "application/json")
        {
            return Send(() => MainClient.PostAsync(url, new StringContent(strMsg ?? "", Encoding.UTF8, contentType)));
        }

        /// <summary>
        /// 上传文件(multipart，文件字段为file)，dict为其它表单字段
        /// </summary>
        protected Task<ResultBase<HttpContent>> PostFileAsync(string api, string fileName, Dictionary<string, string> dict)
        {
            return Send(async () =>
            {
                using (var stream = File.OpenRead(fileName))
                {
                    return await MainClient.PostAsync(api, MultipartContent(stream, Path.GetFileName(fileName), dict));
                }
            });
        }

        /// <summary>
        /// 上传数据流(multipart，文件字段为file)，dict为其它表单字段
        /// </summary>
        protected Task<ResultBase<HttpContent>> PostStreamAsync(string api, Stream stream, string fileName, Dictionary<string, string> dict)
        {
            return Send(() => MainClient.PostAsync(api, MultipartContent(stream, fileName, dict)));
        }

        private static MultipartFormDataContent MultipartContent(Stream stream, string fileName, Dictionary<string, string> dict)
        {
            var content = new MultipartFormDataContent();
            if (dict != null)
            {
                foreach (var item in dict)
                {
                    content.Add(new StringContent(item.Value ?? ""), item.Key);
                }
            }
            content.Add(new StreamContent(stream), "file", fileName);
            return content;
        }

        /// <summary>
        /// 发送请求；网络异常与超时不抛出，返回Success为false、Message为ErrorCode中的提示的结果
        /// </summary>
        private async Task<ResultBase<HttpContent>> Send(Func<Task<HttpResponseMessage>> request)
        {
            var result = new ResultBase<HttpContent>();
            try
            {
                var response = await request();
                SetNetError(false);
                result.Code = (int)response.StatusCode;
                result.Success = response.IsSuccessStatusCode;
                result.Message = response.ReasonPhrase;
                result.Content = response.Content;
            }
            catch (HttpRequestException ex)
            {
                Log.Error("HttpInterfaces", ex);
                var web = ex.InnerException as WebException;
                bool netError = web != null && (web.Status == WebExceptionStatus.NameResolutionFailure
                    || web.Status == WebExceptionStatus.ConnectFailure || web.Status == WebExceptionStatus.Timeout);
                if (netError)
                {
                    SetNetError(true);
                }
                result.Message = netError ? ErrorCode.NetworkException : ErrorCode.WebException;
            }
            catch (TaskCanceledException ex)
            {
                // HttpClient的超时以取消任务的形式报告
                Log.Error("HttpInterfaces TaskCanceledException", ex);
                result.Message = ErrorCode.SystemTimeOut;
            }
            return result;
        }

        private async Task<T> ReadResult<T>(ResultBase<HttpContent> response) where T : ResultBase
        {
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
            var erroResult = (T)Activator.CreateInstance(typeof(T));
            erroResult.Code = response.Code;
            erroResult.Message = response.Message;
            erroResult.Success = false;
            return erroResult;
        }

        private void SetNetError(bool value)
        {
            if (isNetError != value)
            {
                isNetError = value;
                OnNetChanged(value);
            }
        }
    }
}
