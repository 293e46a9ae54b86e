using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Courseware.Events;
using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.Courseware.WebInteraction;
using Com.Zenvelin.Utils;
using EventCore;
using Xunit;

namespace Courseware.Tests
{
    /// <summary>
    /// CoursewareWebInterfaces.DownloadPart against an HttpListener on 127.0.0.1: before Constants is first read, the
    /// program folder's Config\config.ini points the data folder at a temp folder whose iibMate.ini sets BaseService to
    /// the listener; the download address is on that service.
    /// </summary>
    public class DownloadPartTests : IDisposable
    {
        private static readonly int Port;
        private static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "CoursewareTests" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentBag<string> ranges = new ConcurrentBag<string>();
        private readonly ConcurrentBag<string> tokens = new ConcurrentBag<string>();
        private byte[] body;
        private string contentType = "application/octet-stream";
        private bool acceptRanges = true;
        private bool chunked;
        private int failures;

        static DownloadPartTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string local = AppDomain.CurrentDomain.BaseDirectory;
            FileUtil.WriteSysIni(new Dictionary<string, string> { { "DataFolder", DataFolder } }, Path.Combine(local, "Config", "config.ini"), "Default");
            FileUtil.WriteSysIni(new Dictionary<string, string> { { "BaseService", $"127.0.0.1:{Port}" } },
                Path.Combine(DataFolder, "Config", "iibMate.ini"), "Default");
        }

        public DownloadPartTests()
        {
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch
                    {
                        return;
                    }
                    Task.Run(() => Answer(context));
                }
            });
            Directory.CreateDirectory(Constants.TempFolder);
            GlobalConfig.SetParams("UserId", 5L);
            CoursewareWebInterfaces.Main.SetToken("token-5");
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>
        /// The whole body without a Range header, else 206 with the inclusive byte range.
        /// </summary>
        private void Answer(HttpListenerContext context)
        {
            try
            {
                var response = context.Response;
                response.ContentType = contentType;
                if (acceptRanges)
                {
                    response.AddHeader("Accept-Ranges", "bytes");
                }
                string range = acceptRanges ? context.Request.Headers["Range"] : null;
                int start = 0, end = body.Length - 1;
                if (range != null && Interlocked.Decrement(ref failures) >= 0)
                {
                    response.StatusCode = 500;
                    byte[] error = Encoding.UTF8.GetBytes("busy");
                    response.OutputStream.Write(error, 0, error.Length);
                    response.Close();
                    return;
                }
                if (range != null)
                {
                    ranges.Add(range);
                    tokens.Add(context.Request.Headers["X-Authorization"]);
                    string[] parts = range.Substring("bytes=".Length).Split('-');
                    start = int.Parse(parts[0]);
                    end = int.Parse(parts[1]);
                    response.StatusCode = 206;
                }
                if (chunked && range == null) response.SendChunked = true;
                else response.ContentLength64 = end - start + 1;
                response.OutputStream.Write(body, start, end - start + 1);
                response.Close();
            }
            catch
            {
                // the header probe is dropped once its headers are read
            }
        }

        private static Task<DownloadCoursewareFileSuccessEventData> WaitForEnd(string path)
        {
            var done = new TaskCompletionSource<DownloadCoursewareFileSuccessEventData>();
            BusEventHanlder handler = null;
            handler = (sender, data) =>
            {
                var end = (DownloadCoursewareFileSuccessEventData)data;
                if (end.FilePath == path)
                {
                    EventBus.GetInstance().UnRegister<DownloadCoursewareFileSuccessEventData>(handler);
                    done.TrySetResult(end);
                }
            };
            EventBus.GetInstance().Register<DownloadCoursewareFileSuccessEventData>(handler);
            return done.Task;
        }

        [Fact]
        public async Task DownloadPart_FetchesChunkRangesAndMergesThem()
        {
            body = Enumerable.Range(0, 250000).Select(i => (byte)(i * 7 % 251)).ToArray();
            string path = Path.Combine(Constants.TempFolder, "lesson.pdf");
            File.Delete(path);
            var model = new CoursewareModel { Id = 7, Name = "lesson.pdf" };
            var ended = WaitForEnd(path);

            var started = CoursewareWebInterfaces.Main.DownloadPart(
                $"http://{Constants.BaseService}/service-file/lib/download/7?X-Authorization=${{X-Authorization}}", path, model);

            Assert.True(started.Success, started.Message);
            Assert.Same(ended, await Task.WhenAny(ended, Task.Delay(30000)));
            var result = await ended;
            Assert.Same(model, result.FileModel);
            Assert.True(result.Result.Success);
            Assert.Equal(new[] { "bytes=0-102399", "bytes=102400-204799", "bytes=204800-249999" }, ranges.OrderBy(r => r.Length).ThenBy(r => r));
            Assert.All(tokens, t => Assert.Equal("token-5", t));
            Assert.Equal(body, File.ReadAllBytes(path));
        }

        /// <summary>
        /// A chunk answered with an error status is fetched again; the error body is not merged into the file.
        /// </summary>
        [Fact]
        public async Task DownloadPart_RefetchesAChunkAnsweredWithAnErrorStatus()
        {
            body = Enumerable.Range(0, 250000).Select(i => (byte)(i * 3 % 251)).ToArray();
            failures = 1;
            string path = Path.Combine(Constants.TempFolder, "retry.pdf");
            File.Delete(path);
            var ended = WaitForEnd(path);

            var started = CoursewareWebInterfaces.Main.DownloadPart($"http://{Constants.BaseService}/service-file/lib/download/9", path, new CoursewareModel { Id = 9 });

            Assert.True(started.Success, started.Message);
            Assert.Same(ended, await Task.WhenAny(ended, Task.Delay(30000)));
            Assert.True((await ended).Result.Success);
            Assert.Equal(body, File.ReadAllBytes(path));
        }

        /// <summary>
        /// A chunked reply has no Content-Length: the file is fetched whole with one plain GET and reported done.
        /// </summary>
        [Fact]
        public async Task DownloadPart_FetchesAReplyOfUnknownLengthWhole()
        {
            body = Enumerable.Range(0, 250000).Select(i => (byte)(i * 5 % 251)).ToArray();
            chunked = true;
            string path = Path.Combine(Constants.TempFolder, "chunked.pdf");
            File.Delete(path);
            var ended = WaitForEnd(path);

            var started = CoursewareWebInterfaces.Main.DownloadPart($"http://{Constants.BaseService}/service-file/lib/download/11", path, new CoursewareModel { Id = 11 });

            Assert.True(started.Success, started.Message);
            Assert.Same(ended, await Task.WhenAny(ended, Task.Delay(30000)));
            Assert.True((await ended).Result.Success);
            Assert.Empty(ranges);
            Assert.Equal(body, File.ReadAllBytes(path));
        }

        /// <summary>
        /// A server that announces no byte ranges is refused with code 5757 before any chunk is fetched.
        /// </summary>
        [Fact]
        public void DownloadPart_RefusesAServerWithoutByteRanges()
        {
            body = new byte[250000];
            acceptRanges = false;
            string path = Path.Combine(Constants.TempFolder, "norange.pdf");
            File.Delete(path);

            var result = CoursewareWebInterfaces.Main.DownloadPart($"http://{Constants.BaseService}/service-file/lib/download/10", path, new CoursewareModel());

            Assert.False(result.Success);
            Assert.Equal(5757, result.Code);
        }

        /// <summary>
        /// A JSON reply is the server's error result: it comes back as is and no chunk is requested.
        /// </summary>
        [Fact]
        public void DownloadPart_ReturnsTheServerErrorOfAJsonReply()
        {
            body = Encoding.UTF8.GetBytes("{\"success\":false,\"code\":1503,\"message\":\"not found\"}");
            contentType = "application/json";
            string path = Path.Combine(Constants.TempFolder, "missing.pptx");
            File.Delete(path);

            var result = CoursewareWebInterfaces.Main.DownloadPart($"http://{Constants.BaseService}/service-file/lib/download/8", path, new CoursewareModel());

            Assert.False(result.Success);
            Assert.Equal(1503, result.Code);
            Assert.Equal("not found", result.Message);
            Assert.Empty(ranges);
        }
    }
}
