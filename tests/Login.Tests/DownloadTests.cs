using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Login.Tasks.VersionTask;
using Com.Zenvelin.Web.Model;
using Newtonsoft.Json;
using Xunit;

namespace Login.Tests
{
    /// <summary>
    /// Version check (BaseVersionTask, as VersionCheckTask drives it) and the start rules of the online download.
    /// </summary>
    [Collection("Login")]
    public class DownloadTests
    {
        private static string Raise(string version, int part)
        {
            var v = Version.Parse(version);
            return part == 0 ? new Version(v.Major + 1, 0, 0).ToString() : new Version(v.Major, v.Minor, v.Build + part).ToString();
        }

        private static BaseVersionTask VersionFromServer(string updateVersion, string installedVersion = null)
        {
            var task = new BaseVersionTask { InstalledVersion = installedVersion };
            var result = Task.FromResult(new ResultBase<AppVersion> { Content = updateVersion == null ? null : new AppVersion { Version = updateVersion } });
            typeof(BaseVersionTask).GetMethod("GetAppFileEnd", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(task, new object[] { result });
            return task;
        }

        [Fact]
        public void OnlyAServerVersionAboveTheCurrentOne_IsANewVersion()
        {
            string current = Constants.ProductVersion;

            Assert.True(VersionFromServer(Raise(current, 1)).HasNewVersion);
            Assert.False(VersionFromServer(current).HasNewVersion);
            Assert.False(VersionFromServer(null).HasNewVersion);

            // A newer version already installed is the current one: the same server version is no longer new,
            // and the installed version reaching the update means a restart finishes the update.
            string installed = Raise(current, 2);
            var afterInstall = VersionFromServer(installed, installed);
            Assert.Equal(installed, afterInstall.CurrentVersion);
            Assert.False(afterInstall.HasNewVersion);
            Assert.True(afterInstall.IsRestartSoftware);
            Assert.True(VersionFromServer(Raise(current, 0), installed).HasNewVersion);
        }

        private static bool CheckCanStart(OnlineDownloadTask task, string type)
        {
            object[] args = { JsonConvert.SerializeObject(new Dictionary<string, string> { { "OnlineDownloadType", type } }), null };
            return (bool)typeof(OnlineDownloadTask).GetMethod("CheckCanStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(task, args);
        }

        [Fact]
        public void ADownloadStarts_OnlyForAKnownTypeWhoseDataIsMissing_AndNotTwice()
        {
            var task = new OnlineDownloadTask();
            // Stamp's data is present, the browser engine's is not.
            string stamp = Path.Combine(Constants.BaseFolder, "OnlineDownload", ((int)Constants.OnlineDownloadTypes.Stamp).ToString());
            Directory.CreateDirectory(stamp);
            File.WriteAllText(Path.Combine(stamp, "stamp.png"), "x");

            Assert.False(CheckCanStart(task, "Stamp"));
            Assert.True(CheckCanStart(task, "CEFSHARP"));
            Assert.False(CheckCanStart(task, "NONE"));
            Assert.False(CheckCanStart(task, "NotAType"));

            // A type that is still downloading is not started again.
            typeof(OnlineDownloadTask).GetMethod("UpdateDownloadInfo", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(task, new object[] { Constants.OnlineDownloadTypes.CEFSHARP, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_DOWNLOADING, 30, "" });
            Assert.False(CheckCanStart(task, "CEFSHARP"));
        }
    }
}
