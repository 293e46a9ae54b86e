using log4net;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Com.Zenvelin.AiApi
{
    public static class AIHttpHelper
    {
        private static readonly ILog log;
        /// <summary>
        /// Runs once before the first use of the class, so TLS 1.2 is set on the process-wide
        /// ServicePointManager before any request here is sent, replacing whatever protocol set was
        /// chosen before.
        /// </summary>
        static AIHttpHelper()
        {
            log = LogManager.GetLogger("AIHttpHelper");
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        public static Model.BaseContent<Model.OcrContent> UploadImgOcr(string path, Model.OcrImage parameter)
        {
            Model.BaseContent<Model.OcrContent> item = null;
            try
            {
                // Posts to the ocr/upload path under the configured service address with a
                // 5-second timeout; the signed headers are built in GetAIRequest, so their
                // timestamp is taken at this call.
                var client = new RestClient($"{Constant.Constants.AIServiceAddress}/ocr/upload");
                client.AddDefaultHeader("Content-Type", "application/json");
                client.Timeout = 5000;
                var request = GetAIRequest(Method.POST);
                request.AddFile("img", path);
                request.AddParameter("json", parameter.ToString());
                var response = client.Execute(request);
                
                var responseMessage = DeUnicode(response.Content);
                log.Info($"orc result:{responseMessage}");
                // Parsing comes before the status check, so a 4xx body is returned as parsed, and
                // a parse exception leaves item null for the catch blocks to return.
                item = JsonConvert.DeserializeObject<Model.BaseContent<Model.OcrContent>>(responseMessage);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return item;
                }
                else if (response.StatusCode == 0 || response.StatusCode >= HttpStatusCode.InternalServerError)
                {
                    item = new Model.BaseContent<Model.OcrContent>()
                    {
                        Success = false,
                        Message = "WebException"
                    };
                    return item;
                }
                else
                {
                    return item;
                }
            }
            catch (WebException ex)
            {
                log.Error($"network error:{ex.StackTrace}");
                return item;
            }
            catch (Exception ex)
            {
                log.Error($"ocr error:{ex.StackTrace}");
                return item;
            }
        }


        public static Model.DuoWenRecognizeContent Recognize(string sk, string lang = "zh-CN")
        {
            Model.DuoWenRecognizeContent item = null;
            try
            {
                // The token is derived from sk itself, so each distinct sk yields a different
                // token; sk and lang go into the query unescaped. The HandwritingAddress setting
                // replaces the service host.
                var client = new RestClient($"{Constant.Constants.HandwritingAddress ?? "http://handwriting.dwinput.com:4556"}/3rd/?user=YOUR_DW_USER&token={GetDWToken(sk)}&sk={sk}&lang={lang}&os=windows&json=1&box=0&multi=0&count=10");
                // Shorter 3-second timeout; the request has no body, so every input travels in the
                // query string.
                client.Timeout = 3000;
                var request = GetAIRequest(Method.POST);
                var response = client.Execute(request);

                var responseMessage = DeUnicode(response.Content);
                log.Info($"duo wen result:{responseMessage}");
                item = JsonConvert.DeserializeObject<Model.DuoWenRecognizeContent>(responseMessage);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return item;
                }
                else if (response.StatusCode == 0 || response.StatusCode >= HttpStatusCode.InternalServerError)
                {
                    item = new Model.DuoWenRecognizeContent()
                    {
                        Code = 404,
                        Message = "WebException"
                    };
                    return item;
                }
                else
                {
                    return item;
                }
            }
            catch (WebException ex)
            {
                log.Error($"network error:{ex.StackTrace}");
                return item;
            }
            catch (Exception ex)
            {
                log.Error($"ocr error:{ex.StackTrace}");
                return item;
            }
        }

        // 构造AI请求数据，签名的头部信息包含：
        // x-dev-id - 开发者ID；
        // x-request-timestamp - 应用程序发起请求时的Unix时间戳；
        // x-signature - 用开发者密钥对待签名字符串（开发者ID+时间戳）计算出的HMAC-SHA256签名。
        private static RestRequest GetAIRequest(Method method)
        {
            // Each call builds a new request with a new timestamp, so the signature changes from
            // second to second.
            var request = new RestRequest(method);
            var timespan = GetTimeStamp();
            var signature = Encrypt($"YOUR_DEV_ID{timespan}", "YOUR_DEV_SECRET");
            request.AddHeader("Content-Type", "multipart/form-data");
            request.AddHeader("x-dev-id", "YOUR_DEV_ID");
            request.AddHeader("x-request-timestamp", timespan);
            request.AddHeader("x-signature", signature);
            return request;
        }

        private static string DeUnicode(string str)
        {
            Regex reg = new Regex(@"(?i)\\[uU]([0-9a-f]{4})");

            return reg.Replace(str, m =>
            {
                return ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString();
            });
        }

        //注意编码问题
        private static string Encrypt(string message, string secret)
        {
            secret = secret ?? "";
            var encoding = new UTF8Encoding();
            byte[] keyByte = encoding.GetBytes(secret);
            byte[] messageBytes = encoding.GetBytes(message);
            using (var hmacsha256 = new HMACSHA256(keyByte))
            {
                // The 32-byte HMAC-SHA256 result becomes 64 lowercase hex characters; message and
                // key are both UTF-8 encoded, so the server must hash the same bytes.
                byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashmessage.Length; i++)
                {
                    sb.Append(hashmessage[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }

        private static string GetTimeStamp()
        {
            // Whole seconds since the Unix epoch in UTC; Convert.ToInt64 rounds to the nearest
            // value instead of truncating, so 1.6 seconds elapsed gives 2.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        private static string GetDWToken(string sk)
        {
            // Hashes sk, appends the salt to that 32-character hex digest, then hashes the
            // combined string again, giving another 32-character lowercase hex string.
            return GetMD5(GetMD5(sk) + "YOUR_DW_TOKEN_SALT");
        }

        private static string GetMD5(string str)
        {
            MD5CryptoServiceProvider md5CSP = new MD5CryptoServiceProvider();
            // Unlike Encrypt's UTF-8, this uses Encoding.Default, so the bytes hashed for
            // non-ASCII input depend on the platform's default encoding.
            byte[] bytHash = md5CSP.ComputeHash(Encoding.Default.GetBytes(str));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bytHash.Length; i++)
            {
                sb.Append(bytHash[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
