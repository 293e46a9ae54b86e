using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Com.Zenvelin.Cloud;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Cloud.WebInteraction.Model;
using Xunit;

namespace Cloud.Tests
{
    /// <summary>
    /// The chunking rules of CloudDiskWebInterfaces (part count and size, the Range of each part, merging the parts)
    /// and the PartialStream an upload part is read through. They are private/internal: reached by reflection.
    /// </summary>
    public class ChunkTests
    {
        private static readonly CloudDiskWebInterfaces Web = CloudDiskWebInterfaces.Main;

        private static object Call(string method, params object[] args)
        {
            var info = typeof(CloudDiskWebInterfaces).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic);
            return info.Invoke(Web, args);
        }

        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "CloudTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Theory]
        [InlineData(0L, 0L, 102400L)]
        [InlineData(250000L, 3L, 102400L)]
        [InlineData(1073741824L, 3496L, 307200L)]
        public void SetPartCount_KeepsAtMost5000PartsOfAWholeMultipleOf100K(long length, long parts, long size)
        {
            var args = new object[] { length, 0L };

            Assert.Equal(parts, (long)Call("SetPartCount", args));
            Assert.Equal(size, (long)args[1]);
        }

        [Fact]
        public async Task DownloadFileing_AsksEachPartWithItsInclusiveRange()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var ranges = new ConcurrentBag<string>();
            var tokens = new ConcurrentBag<string>();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                var serve = Task.Run(() =>
                {
                    while (ranges.Count < 3)
                    {
                        var context = listener.GetContext();
                        ranges.Add(context.Request.Headers["Range"]);
                        tokens.Add(context.Request.Headers["X-Authorization"]);
                        context.Response.StatusCode = 206;
                        context.Response.Close();
                    }
                });
                Web.SetToken("token-7");
                const long fileSize = 250000;
                var args = new object[] { fileSize, 0L };
                long parts = (long)Call("SetPartCount", args);
                var chunks = Enumerable.Range(1, (int)parts).Select(i => new DownChunkModel { PartNumber = i, DesFilePath = "lesson.pdf" }).ToList();

                foreach (var chunk in chunks)
                {
                    Call("DownloadFileing", chunk, $"http://127.0.0.1:{port}/service-file/userFile/download/7?X-Authorization=${{X-Authorization}}", parts, fileSize, null, null, (long)args[1]);
                }

                Assert.Same(serve, await Task.WhenAny(serve, Task.Delay(20000)));
                Assert.Equal(new[] { "bytes=0-102399", "bytes=102400-204799", "bytes=204800-249999" }, ranges.OrderBy(r => r.Length).ThenBy(r => r));
                Assert.All(tokens, t => Assert.Equal("token-7", t));
                Assert.Equal(new[] { 102400, 102400, 45200 }, chunks.Select(c => c.ReadLength));
            }
        }

        [Fact]
        public async Task DownloadFileing_FetchesTheOnePartOfAnUnknownLengthWholeWithoutRange()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string range = "unset";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                var serve = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    range = context.Request.Headers["Range"];
                    context.Response.Close();
                });
                var chunk = new DownChunkModel { PartNumber = 1, DesFilePath = "chunked.pdf" };

                // A reply without Content-Length: DownloadPartStart passes size 0 and one part.
                Call("DownloadFileing", chunk, $"http://127.0.0.1:{port}/service-file/userFile/download/8", 1L, 0L, null, null, 102400L);

                Assert.Same(serve, await Task.WhenAny(serve, Task.Delay(10000)));
                Assert.Null(range);
                Assert.Equal(102400, chunk.ReadLength);
            }
        }

        [Fact]
        public async Task UploadingEnd_ResendsARejectedChunkWholeThreeTimesThenStops()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string file = Path.Combine(TempDir(), "up.bin");
            File.WriteAllBytes(file, new byte[10]);
            var lengths = new ConcurrentQueue<long>();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                var serve = Task.Run(() =>
                {
                    while (lengths.Count < 6)
                    {
                        var context = listener.GetContext();
                        lengths.Enqueue(context.Request.Url.AbsolutePath.EndsWith("/chunk/upload") ? context.Request.ContentLength64 : -1);
                        context.Response.StatusCode = 401;
                        context.Response.Close();
                    }
                });
                var web = CloudDiskWebInterfaces.Create("expired", TimeSpan.FromSeconds(5));
                web.SetSevice($"http://127.0.0.1:{port}/");
                var stream = (Stream)Activator.CreateInstance(typeof(ChunkModel).Assembly.GetType("Com.Zenvelin.Cloud.WebInteraction.Model.PartialStream"), file, FileMode.Open, FileAccess.Read);
                var chunk = new ChunkModel { FileName = "up.bin", Stream = stream, PartNumber = 1, PartNewSize = 102400, PartSize = 10, UploadId = "u1", FileFullName = new FileInfo(file) };
                var upload = new FileInitModel { UploadId = "u1", FilePathTemp = file };
                upload.CurUploadObjs.Add(chunk);
                var uploads = (IDictionary)typeof(CloudDiskWebInterfaces).GetField("partTagFiles", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(web);
                uploads.Add("u1", upload);

                typeof(CloudDiskWebInterfaces).GetMethod("UploadStreaming", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(web, new object[] { chunk, new CloudFileModel() });

                await Task.WhenAny(serve, Task.Delay(2000));
                Assert.Equal(4, lengths.Count);
                Assert.Single(lengths.Distinct());
                Assert.False(chunk.Stream.CanRead);
                Assert.False(uploads.Contains("u1"));
            }
        }

        [Fact]
        public void MergeFiles_JoinsThePartsInNumberOrderAndDropsTheirFolder()
        {
            string parts = TempDir();
            string target = Path.Combine(Path.GetTempPath(), "CloudTests" + Guid.NewGuid().ToString("N") + ".bin");
            foreach (int i in new[] { 1, 2, 10, 9 })
            {
                File.WriteAllBytes(Path.Combine(parts, i.ToString()), new[] { (byte)i, (byte)i });
            }

            Call("MergeFiles", parts, target);

            Assert.Equal(new byte[] { 1, 1, 2, 2, 9, 9, 10, 10 }, File.ReadAllBytes(target));
            Assert.False(Directory.Exists(parts));
            File.Delete(target);
        }

        [Fact]
        public void MergeFiles_OverALongerOldFile_LeavesNoneOfItsBytes()
        {
            string parts = TempDir();
            string target = Path.Combine(Path.GetTempPath(), "CloudTests" + Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(target, new byte[] { 7, 7, 7, 7, 7, 7 });
            File.WriteAllBytes(Path.Combine(parts, "1"), new byte[] { 1, 2 });

            Call("MergeFiles", parts, target);

            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(target));
            File.Delete(target);
        }

        [Fact]
        public void PartialStream_ReadsOnlyItsWindowOfTheFile()
        {
            string dir = TempDir();
            string file = Path.Combine(dir, "part.bin");
            byte[] body = Enumerable.Range(0, 250).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(file, body);
            Type type = typeof(CloudModule).Assembly.GetType("Com.Zenvelin.Cloud.WebInteraction.Model.PartialStream");

            foreach (var (begin, expected) in new[] { (100L, body.Skip(100).Take(100)), (200L, body.Skip(200)) })
            {
                using (var stream = (FileStream)Activator.CreateInstance(type, file, FileMode.Open, FileAccess.Read))
                {
                    type.GetProperty("BgnPosition").SetValue(stream, begin);
                    type.GetProperty("PartSize").SetValue(stream, 100L);
                    var read = new MemoryStream();
                    var buffer = new byte[32];
                    int n;
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        read.Write(buffer, 0, n);
                    }

                    Assert.Equal(expected.Count(), stream.Length);
                    Assert.Equal(expected, read.ToArray());
                }
            }
            Directory.Delete(dir, true);
        }
    }
}
