using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Com.Zenvelin.AiApi;
using Com.Zenvelin.AiApi.Model;
using Com.Zenvelin.Utils;
using Xunit;

namespace AiApi.Tests
{
    /// <summary>
    /// AIHttpHelper against an HttpListener on 127.0.0.1: before Constants is first read, the program
    /// folder's Config\config.ini points the data folder at a temp folder whose iibMate.ini sets
    /// AIServiceAddress and HandwritingAddress to the listener.
    /// </summary>
    public class AIHttpHelperTests : IDisposable
    {
        private static readonly int Port;
        private static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "AiApiTests" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener listener = new HttpListener();

        static AIHttpHelperTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string local = AppDomain.CurrentDomain.BaseDirectory;
            FileUtil.WriteSysIni(new Dictionary<string, string> { { "DataFolder", DataFolder } }, Path.Combine(local, "Config", "config.ini"), "Default");
            FileUtil.WriteSysIni(new Dictionary<string, string>
            {
                { "AIServiceAddress", $"http://127.0.0.1:{Port}" }, { "HandwritingAddress", $"http://127.0.0.1:{Port}" },
            }, Path.Combine(DataFolder, "Config", "iibMate.ini"), "Default");
        }

        public AIHttpHelperTests()
        {
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private class Received
        {
            public string Method, Path;
            public System.Collections.Specialized.NameValueCollection Query, Headers;
            public string Body;
        }

        /// <summary>
        /// Answers one request with the given status and body, and returns what was sent.
        /// </summary>
        private Task<Received> Serve(int status, string body)
        {
            return Task.Run(() =>
            {
                var context = listener.GetContext();
                var request = context.Request;
                var received = new Received { Method = request.HttpMethod, Path = request.Url.AbsolutePath, Query = request.QueryString, Headers = request.Headers };
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    received.Body = reader.ReadToEnd();
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                return received;
            });
        }

        private static string Hex(byte[] hash)
        {
            return string.Concat(hash.Select(b => b.ToString("x2")));
        }

        [Fact]
        public async Task Recognize_SendsSignedPointQuery_AndReadsCandidates()
        {
            // (10,20),(11,22) and the end mark, as LetterControl joins them
            string sk = "10,20,11,22,-1,0,";
            var server = Serve(200, "{\"code\":0,\"errorCode\":\"\",\"cands\":[\"\\u0061\",\"d\"]}");

            var result = AIHttpHelper.Recognize(sk, "en");
            var sent = await server;

            Assert.Equal("POST", sent.Method);
            Assert.Equal("/3rd/", sent.Path);
            Assert.Equal(sk, sent.Query["sk"]);
            Assert.Equal("en", sent.Query["lang"]);
            Assert.Equal("YOUR_DW_USER", sent.Query["user"]);
            Assert.Equal("10", sent.Query["count"]);
            using (var md5 = MD5.Create())
            {
                string inner = Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(sk)));
                Assert.Equal(Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(inner + "YOUR_DW_TOKEN_SALT"))), sent.Query["token"]);
            }
            string timestamp = sent.Headers["x-request-timestamp"];
            Assert.InRange(long.Parse(timestamp), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 60);
            Assert.Equal("YOUR_DEV_ID", sent.Headers["x-dev-id"]);
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes("YOUR_DEV_SECRET")))
            {
                Assert.Equal(Hex(hmac.ComputeHash(Encoding.UTF8.GetBytes("YOUR_DEV_ID" + timestamp))), sent.Headers["x-signature"]);
            }
            Assert.Equal("", sent.Body);

            Assert.Equal(0, result.Code);
            Assert.Equal(new List<string> { "a", "d" }, result.Cands);
        }

        [Fact]
        public async Task UploadImgOcr_PostsImageAndStrokes_AndReadsTypedResult()
        {
            string path = Path.Combine(DataFolder, "lasso.png");
            File.WriteAllText(path, "PNGDATA");
            var param = new OcrImage
            {
                Point = new int[,] { { 5, 7 } },
                Lines = new int[,] { { 0, 1 } },
                Strokes = new List<int[,]> { new int[,] { { 10, 20 }, { 11, 22 } } },
            };
            var server = Serve(200, "{\"success\":true,\"msg\":\"ok\",\"Content\":{\"txt\":\"\\u9759\\u591c\\u601d\\n\",\"result\":\"静夜思\",\"type\":\"Hanzi\"}}");

            var result = AIHttpHelper.UploadImgOcr(path, param);
            var sent = await server;

            Assert.Equal("POST", sent.Method);
            Assert.Equal("/ocr/upload", sent.Path);
            Assert.StartsWith("multipart/form-data; boundary=", sent.Headers["Content-Type"]);
            Assert.Equal("YOUR_DEV_ID", sent.Headers["x-dev-id"]);
            Assert.Contains("name=\"json\"\r\n\r\n" + param.ToString() + "\r\n", sent.Body);
            Assert.Contains("name=\"img\"; filename=\"lasso.png\"", sent.Body);
            Assert.Contains("\r\n\r\nPNGDATA\r\n", sent.Body);
            Assert.Contains("\"strokes\":[[[10,20],[11,22]]]", param.ToString());

            Assert.True(result.Success);
            Assert.Equal(AIType.Hanzi, result.Content.Type);
            Assert.Equal("静夜思", result.Content.Result);
            Assert.Equal("静夜思\n", result.Content.Text);
        }

        [Fact]
        public async Task UploadImgOcr_ServerError_GivesWebExceptionMarker()
        {
            string path = Path.Combine(DataFolder, "lasso.png");
            File.WriteAllText(path, "PNGDATA");
            var server = Serve(502, "{\"success\":true,\"msg\":\"gateway\"}");

            var result = AIHttpHelper.UploadImgOcr(path, new OcrImage());
            await server;

            Assert.False(result.Success);
            Assert.Equal("WebException", result.Message);
        }
    }
}
