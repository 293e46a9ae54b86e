using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Com.Zenvelin;
using Xunit;

namespace Messaging.Tests
{
    /// <summary>
    /// The log upload against a small service on a loopback port: init, then the file's parts, then
    /// complete (or abort).
    /// </summary>
    [Collection("Messaging")]
    public class LogUploadTests
    {
        [Fact]
        public void UploadLogFile_WhosePartTheServiceKeepsRefusing_IsReportedAsFailed()
        {
            int port = TestEnv.FreePort();
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[1000]);
            var uploads = new System.Collections.Concurrent.ConcurrentQueue<long>();
            int completes = 0, aborts = 0;
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    string path = context.Request.Url.AbsolutePath;
                    var received = new MemoryStream();
                    context.Request.InputStream.CopyTo(received);
                    string body = "{\"Code\":1000,\"Success\":true}";
                    if (path.EndsWith("/init")) body = "{\"Code\":1000,\"Success\":true,\"Content\":{\"UploadId\":\"" + Guid.NewGuid() + "\"}}";
                    else if (path.EndsWith("/upload")) { uploads.Enqueue(received.Length); context.Response.StatusCode = 500; }
                    else if (path.EndsWith("/complete")) Interlocked.Increment(ref completes);
                    else if (path.EndsWith("/abort")) Interlocked.Increment(ref aborts);
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();

            bool? completed = null;
            EventHandler<bool> onCompleted = (sender, success) => completed = success;
            ServiceInteraction.Main.SetSevice($"http://127.0.0.1:{port}");
            ServiceInteraction.Main.UpLoadFileCompleted += onCompleted;
            try
            {
                Assert.True(ServiceInteraction.Main.UploadLogFile(file).Success);
                Assert.True(TestEnv.WaitFor(() => completed != null, 30000));
                Assert.False(completed);
                Assert.True(TestEnv.WaitFor(() => aborts == 1));
                Assert.Equal(0, completes);
                // Every resend carries the whole part again.
                Assert.True(uploads.Count > 1);
                Assert.Single(uploads.Distinct());
            }
            finally
            {
                ServiceInteraction.Main.UpLoadFileCompleted -= onCompleted;
                ServiceInteraction.Main.Init();
                listener.Stop();
                File.Delete(file);
            }
        }
    }
}
