/*
 * Talks to the authorisation server for QR-code device login through one shared instance.
 * GetQrCode requests a device code, and GetToken exchanges that code for a token using the client
 * credentials. Both turn exceptions into failed Auth2QrCode results instead of throwing. GetToken
 * creates a fresh CancellationTokenSource on each call and stores its token in a field that
 * GetTokenPostAsync passes to the HTTP post. Cancelling TokenSource therefore stops the pending
 * request and makes GetToken return null.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Com.Zenvelin.Login.WebInteraction
{
    public class QRCodeAuthInterfaces : HttpInterfaces
    {
        private static QRCodeAuthInterfaces main;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static QRCodeAuthInterfaces Main
        {
            get
            {
                if (main == null)
                {
                    main = new QRCodeAuthInterfaces();
                }
                return main;
            }
        }
        const string clientid = "YOUR_CLIENT_ID";
        const string clientSecret = "YOUR_CLIENT_SECRET";

        /// <summary>
        /// Replacing the source disposes the previous one. Callers cancel the current token request
        /// through the getter.
        /// </summary>
        public CancellationTokenSource TokenSource {
            get {
                return tokenSource;
            }
            private set
            {
                if (tokenSource != null) {
                    tokenSource.Dispose();
                }
                tokenSource = value;
            }
        }

        private QRCodeAuthInterfaces() : base(Constants.AuthBaseUrl, 25)
        {
        }

        /// <summary>
        /// Posts the client id and response type to the device-code endpoint. Any exception becomes
        /// a failed result with a fixed message.
        /// </summary>
        public async Task<Auth2QrCode> GetQrCode()
        {
            try
            {
                Dictionary<string, object> dict = new Dictionary<string, object>()
                {
                    { "client_id", clientid },
                    { "response_type", "device_code" },
                };
                Auth2QrCode auth2Token = await PostUrlMetod<Auth2QrCode>("/auth/v1/device/code", dict);
                return auth2Token;
            }
            catch (Exception ex)
            {
                Log.Error("", ex);
                return new Auth2QrCode() { Message="系统异常，请稍后重试", Success=false };
            }
        }

        private CancellationTokenSource tokenSource;
        private CancellationToken cancellationToken;
        /// <summary>
        /// The url argument only decides logging. A null return means the post was cancelled
        /// through TokenSource. A non-success status produces a failed result that carries the HTTP
        /// status and message.
        /// </summary>
        public async Task<Auth2QrCode> GetToken(string url,string drive_code,string lastCode)
        {
            Auth2QrCode auth2Token;
            try
            {
                // Each call replaces the shared source and token field, so only the most recent
                // request can be cancelled through TokenSource.
                TokenSource = new CancellationTokenSource();
                cancellationToken = TokenSource.Token;

                Dictionary<String, Object> dict = new Dictionary<String, Object>()
                {
                    { "client_id",clientid },
                    { "client_secret",clientSecret },
                    { "grant_type","authorization_device_code" },
                    { "code",drive_code },
                    {"last",lastCode }
                };
                string jsonData = JsonConvert.SerializeObject(dict);

                var result = await GetTokenPostAsync(jsonData).ConfigureAwait(false);

                if (result == null)
                {
                    return null;
                }
                if (result.IsSuccessStatusCode)
                {
                    string content = await result.Content.ReadAsStringAsync();
                    auth2Token = JsonConvert.DeserializeObject<Auth2QrCode>(content);
                    // Responses with code 1601 are not logged, and neither is any response for a
                    // url containing getUserFileList.
                    if (auth2Token.Code != 1601 && !url.Contains("getUserFileList"))
                    {
                        Log.Debug("GetToken response code: " + auth2Token.Code);
                    }
                    //账号在其他地方登录了
                    if (auth2Token.Code == ErrorCode.Unauthorized)
                    {
                        // Token comes from the base class. The pipe notice and the bus event with
                        // id 201 both carry it, and the parsed result is still returned to the
                        // caller.
                        PipeInterfaces.Instances().PushTokenInvalid(Token);

                        // 发送token过期对其他模块的影响事件
                        EventCore.EventBus.GetInstance().AsycTriggerId(new EventCore.EventData<string>(201, Token));
                    }
                }
                else
                {
                    Log.Error(result);
                    // Builds the failure from the ResultBase, so a transport failure that
                    // GetTokenPostAsync mapped to a message surfaces here with that message.
                    auth2Token = Activator.CreateInstance(typeof(Auth2QrCode)) as Auth2QrCode;
                    auth2Token.Code = result.Code;
                    auth2Token.Message = result.Code + ":" + result.Message;
                    auth2Token.Success = false;
                }
            }
            catch (Exception ex)
            {
                Log.Error("", ex);
                auth2Token = new Auth2QrCode()
                {
                    Message = "系统异常，请稍后重试",
                    Error=ex.Message,
                    Success = false
                };
            }

            return auth2Token;
        }

        protected async override Task<T> PostUrlMetod<T>(string url, Dictionary<string, object> dict, string contentType = "application/x-www-form-urlencoded")
        {
            string postData = JsonConvert.SerializeObject(dict);
            var result = await base.PostUrlMetod<T>(url, postData, contentType);
            return result;
        }

        /// <summary>
        /// Parses the JSON text back into a string dictionary so every value can go into
        /// FormUrlEncodedContent. Returns the raw response content with the numeric status, and the
        /// caller reads the body.
        /// </summary>
        private async Task<ResultBase<HttpContent>> GetTokenPostAsync(string data)
        {
            try
            {
                HttpContent content = null;
                string url = "/auth/v1/token";
                string contentType = "application/x-www-form-urlencoded";
                content = new FormUrlEncodedContent(JsonConvert.DeserializeObject<Dictionary<string, string>>(data));
                content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                var result = await MainClient.PostAsync(url, content, cancellationToken).ConfigureAwait(false);
                return new ResultBase<HttpContent>() { Content = result.Content, Code = ((int)result.StatusCode) };
            }
            catch (System.Threading.Tasks.TaskCanceledException tcex)
            {
                // Only a cancellation from this class's own token yields null. Other
                // TaskCanceledExceptions, such as an HttpClient timeout, are rethrown and end in
                // GetToken's catch.
                if (cancellationToken.IsCancellationRequested)
                {
                    Log.Debug("GetTokenPostAsync: 被取消了");
                    return null;
                }
                else
                {
                    Log.Error("GetTokenPostAsync", tcex);
                    throw tcex;
                }
            }
            catch (HttpRequestException webex)
            {
                // Maps DNS or timeout failures to a network message and other WebExceptions to a
                // server message. Without an inner WebException, the result carries no message.
                Log.Error("GetTokenPostAsync", webex);
                ResultBase<HttpContent> result = new ResultBase<HttpContent>();
                System.Net.WebException web = webex.InnerException as System.Net.WebException;
                if (web != null)
                {
                    if (web.Status ==System.Net.WebExceptionStatus.NameResolutionFailure
                        || web.Status ==System.Net.WebExceptionStatus.Timeout)
                    {
                        result.Message = "网络异常，请检查网络设置";
                    }
                    else
                    {
                        result.Message = "服务器异常";
                    }
                }
                return result;
            }
        }
    }
}
