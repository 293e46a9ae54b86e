using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Com.Zenvelin.DocumentsShow.Interaction.WebInteraction;
using Com.Zenvelin.Web.Model;
using EventCore;
using Xunit;

namespace DocumentsShow.Tests
{
    /// <summary>
    /// The chunked download of MateWebInterfaces (private: reached by reflection) against a local HttpListener.
    /// </summary>
    public class MateWebInterfacesTests
    {
        [Fact]
        public async Task DownloadWithoutContentLengthFetchesTheWholeFileInOnePart()
        {
            string target = TestEnv.NewFile("doc.pdf", "");
            byte[] body = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var done = new TaskCompletionSource<object>();
            BusEventHanlder handler = (s, d) => done.TrySetResult(d);
            Type eventType = typeof(MateWebInterfaces).Assembly.GetType("Com.Zenvelin.DocumentsShow.Events.DownloadSuccessEventData");
            typeof(EventBus).GetMethods().Single(m => m.Name == "Register" && m.IsGenericMethod).MakeGenericMethod(eventType).Invoke(EventBus.Instance, new object[] { handler });
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                string range = "not asked";
                var serve = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    range = context.Request.Headers["Range"];
                    context.Response.SendChunked = true; // no Content-Length
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                var fileStream = new FileStream(target, FileMode.Open);

                typeof(MateWebInterfaces).GetMethod("DownloadPartStart", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(MateWebInterfaces.Main, new object[] { $"http://127.0.0.1:{port}/file/7", target, fileStream, null, null });

                Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(20000)));
                Assert.Null(range);
                // Mono's paths use '/', which MergeFiles (written for '\\') can't number: there the part stays unmerged
                var parts = (IDictionary<string, DownloadPartModel>)typeof(MateWebInterfaces).GetField("downPartTagFiles", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MateWebInterfaces.Main);
                string partDir = parts[target].PartDir;
                Assert.Equal(body, File.ReadAllBytes(Directory.Exists(partDir) ? Path.Combine(partDir, "1") : target));
            }
        }
    }
}
