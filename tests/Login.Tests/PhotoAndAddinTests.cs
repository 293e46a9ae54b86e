using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Events;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.Login.Utils;
using Com.Zenvelin.NamedPipe;
using EventCore;
using Xunit;

namespace Login.Tests
{
    /// <summary>
    /// The phone's MQ photo message (2008), the photo download of 2007 and the add-in watcher that StartMateAddin leaves behind.
    /// </summary>
    [Collection("Login")]
    public class PhotoAndAddinTests
    {
        private static void SendPhotoMq(string json)
        {
            var type = typeof(UtilsTools).Assembly.GetType("Com.Zenvelin.Login.Interaction.Net.Executers.PhotoTransportExecuterTwo");
            object executer = Activator.CreateInstance(type, true);
            type.GetMethod("ExecuteMq").Invoke(executer, new object[] { json });
        }

        [Theory]
        [InlineData("{\"clientId\":\"photo-client\",\"images\":[]}")]
        [InlineData("{\"clientId\":\"photo-client\"}")]
        public void AnMqPhotoMessageWithoutImages_LeavesNoCompletionNoticeWaiting(string json)
        {
            string clientId = MsgInterfaces.ClientId;
            MsgInterfaces.ClientId = "photo-client";
            GlobalProperty.Instance.TokenModel = new AccessToken { Token = "token" };
            GlobalProperty.Instance.IsWaitAppTransport = false;
            try
            {
                SendPhotoMq(json);
                // 2009's completion notice waits while this flag is set
                Assert.True(TestEnv.WaitFor(() => !GlobalProperty.Instance.IsWaitAppTransport, 2000));
            }
            finally
            {
                GlobalProperty.Instance.IsWaitAppTransport = false;
                // The empty token reaches FileTransferServer on the bus and clears its transfers: wait until it has,
                // so that it can't clear the next test's transfers.
                using (var loggedOut = new ManualResetEventSlim())
                {
                    BusEventHanlder onLogin = (sender, data) => { if (((LoginEventData)data).Token == AccessToken.Empty) loggedOut.Set(); };
                    EventBus.Instance.Register<LoginEventData>(onLogin);
                    GlobalProperty.Instance.TokenModel = AccessToken.Empty;
                    loggedOut.Wait(5000);
                    EventBus.Instance.UnRegister<LoginEventData>(onLogin);
                }
                MsgInterfaces.ClientId = clientId;
            }
        }

        [Fact]
        public async Task APictureUrlWithAQuery_IsSavedWithThePathsExtension()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            try
            {
                http.BeginGetContext(ar =>
                {
                    var ctx = http.EndGetContext(ar);
                    using (var bmp = new Bitmap(2, 2))
                    {
                        bmp.Save(ctx.Response.OutputStream, ImageFormat.Png);
                    }
                    ctx.Response.Close();
                }, null);
                Directory.CreateDirectory(Constants.TempFolder);
                var type = typeof(UtilsTools).Assembly.GetType("Com.Zenvelin.Login.Interaction.Net.Executers.PhotoTransportExecuter");
                object executer = Activator.CreateInstance(type, true);
                string photoPath = await (Task<string>)type.GetMethod("DownloadPhoto", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(executer, new object[] { "http://127.0.0.1:" + port + "/a.png?size=2" });
                Assert.Equal(".png", Path.GetExtension(photoPath));
            }
            finally
            {
                http.Close();
            }
        }

        private class PipeClient : PipeInterfaces
        {
            public PipeClient()
            {
                Init();
            }
        }

        [Fact]
        public void AnAddinThatConnectsWhileWatched_IsWatchedAgainAfterALaterDisconnect()
        {
            // a running process named MateAddin, not yet connected to the pipe hub
            string dir = Path.Combine(TestEnv.DataFolder, "addin");
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "MateAddin");
            File.Copy("/bin/sleep", exe, true);
            Process addinProcess = Process.Start(new ProcessStartInfo(exe, "60") { UseShellExecute = false });
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            PipeInterfaces.Instances().Start(port, true);
            FieldInfo watcher = typeof(UtilsTools).GetField("thread", BindingFlags.NonPublic | BindingFlags.Static);
            PipeClient addIn = null;
            try
            {
                Assert.True(TestEnv.WaitFor(() => Process.GetProcessesByName("MateAddin").Length > 0, 5000));
                UtilsTools.StartMateAddin();
                var first = (Thread)watcher.GetValue(null);
                Assert.NotNull(first);

                addIn = new PipeClient { PipeClientName = "MateAddin" };
                addIn.Start(port);
                Assert.True(first.Join(10000));
                Assert.True(PipeInterfaces.Instances().CheckClientConnteced("MateAddin"));

                addIn.Dispose();
                addIn = null;
                Assert.True(TestEnv.WaitFor(() => !PipeInterfaces.Instances().CheckClientConnteced("MateAddin"), 5000));
                UtilsTools.StartMateAddin();
                var second = (Thread)watcher.GetValue(null);
                Assert.NotNull(second);
                Assert.NotSame(first, second);

                // it connects again before the watcher would relaunch it
                addIn = new PipeClient { PipeClientName = "MateAddin" };
                addIn.Start(port);
                Assert.True(second.Join(10000));
                Assert.False(addinProcess.HasExited);
            }
            finally
            {
                addIn?.Dispose();
                PipeInterfaces.UnInstances();
                var left = (Thread)watcher.GetValue(null);
                left?.Join(10000);
                if (!addinProcess.HasExited)
                {
                    addinProcess.Kill();
                }
                addinProcess.WaitForExit();
            }
        }
    }
}
