using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Com.Zenvelin.Utils;
using Xunit;

namespace Login.Tests
{
    [CollectionDefinition("Login")]
    public class LoginCollection : ICollectionFixture<TestEnv>
    {
    }

    /// <summary>
    /// Before Constants is first read: points the data folder (TcpTemp, Update, OnlineDownload ...) at a temp folder.
    /// </summary>
    public class TestEnv
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "LoginTests" + Guid.NewGuid().ToString("N"));

        public TestEnv()
        {
            string local = AppDomain.CurrentDomain.BaseDirectory;
            FileUtil.WriteSysIni(new Dictionary<string, string> { { "DataFolder", DataFolder } }, Path.Combine(local, "Config", "config.ini"), "Default");
        }

        /// <summary>
        /// Polls until the condition holds; false after the timeout.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
