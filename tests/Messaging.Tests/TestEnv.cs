using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Com.Zenvelin.Utils;
using Xunit;

namespace Messaging.Tests
{
    [CollectionDefinition("Messaging")]
    public class MessagingCollection : ICollectionFixture<TestEnv>
    {
    }

    /// <summary>
    /// Before Constants is first read: points the data folder at a temp folder and gives iibMate.ini a
    /// test environment (IsTest=1) whose service host and MQTT port are a mosquitto with TLS started here
    /// on a free loopback port.
    /// </summary>
    public class TestEnv : IDisposable
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "MessagingTests" + Guid.NewGuid().ToString("N"));
        public int MqttPort { get; }
        private readonly Process broker;

        public TestEnv()
        {
            MqttPort = FreePort();
            string local = AppDomain.CurrentDomain.BaseDirectory;
            FileUtil.WriteSysIni(new Dictionary<string, string> { { "DataFolder", DataFolder } }, Path.Combine(local, "Config", "config.ini"), "Default");
            FileUtil.WriteSysIni(new Dictionary<string, string>
            {
                { "IsTest", "1" }, { "BaseService", "127.0.0.1" }, { "MqHostPort", MqttPort.ToString() },
            }, Path.Combine(DataFolder, "Config", "iibMate.ini"), "Default");

            string dir = Path.Combine(DataFolder, "broker");
            Directory.CreateDirectory(dir);
            Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -keyout {dir}/key.pem -out {dir}/cert.pem");
            File.WriteAllText(Path.Combine(dir, "mosquitto.conf"),
                $"listener {MqttPort} 127.0.0.1\nallow_anonymous true\ncertfile {dir}/cert.pem\nkeyfile {dir}/key.pem\n");
            Run("chmod", $"-R a+rX {DataFolder}");
            string mosquitto = File.Exists("/usr/sbin/mosquitto") ? "/usr/sbin/mosquitto" : "mosquitto";
            broker = Process.Start(new ProcessStartInfo(mosquitto, $"-c {dir}/mosquitto.conf") { UseShellExecute = false, RedirectStandardError = true });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (var probe = new TcpClient("127.0.0.1", MqttPort)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("mosquitto did not start: " + broker.StandardError.ReadToEnd());
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Polls until the condition holds; false after the timeout.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }

        private static void Run(string file, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true }))
            {
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException(file + " failed: " + err);
            }
        }

        public void Dispose()
        {
            if (!broker.HasExited) broker.Kill();
        }
    }
}
