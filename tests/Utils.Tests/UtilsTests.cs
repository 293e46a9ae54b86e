using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using Xunit;

namespace Utils.Tests
{
    public class FileUtilIniTests
    {
        [Fact]
        public void WriteSysIni_UpdatesOneSection_AndGetSysIniReadsItBack()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "a.ini");
            Assert.Empty(FileUtil.GetSysIni(file, "Default"));

            FileUtil.WriteSysIni(new Dictionary<string, string> { { "Other", "x" } }, file, "Other");
            FileUtil.WriteSysIni(new Dictionary<string, string> { { "IsScreen", "1" }, { "Name", "白板" } }, file, "Default");
            FileUtil.WriteSysIni(new Dictionary<string, string> { { "isscreen", "0" }, { "Name", null }, { "New", "n" } }, file, "Default");

            Dictionary<string, string> read = FileUtil.GetSysIni(file, "Default");
            Assert.Equal("0", read["isscreen"]);
            Assert.False(read.ContainsKey("Name"));
            Assert.Equal("n", read["New"]);
            Assert.Equal("x", FileUtil.GetSysIni(file, "Other")["Other"]);
            // A rewrite keeps the file as it was, with no lines added.
            string before = File.ReadAllText(file);
            FileUtil.WriteSysIni(read, file, "Default");
            Assert.Equal(before, File.ReadAllText(file));
        }
    }

    public class FileUtilMoveTests
    {
        [Fact]
        public void MoveFile_OntoTheSameName_KeepsTheFile()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "lesson");

            FileUtil.MoveFile(file, file);

            Assert.Equal("lesson", File.ReadAllText(file));
            File.Delete(file);
        }
    }

    public class GlobalConfigTests
    {
        /// <summary>
        /// Points the data folder (program folder Config\config.ini, DataFolder) at a temp folder and
        /// gives iibMate.ini the service settings, before Constants is first read.
        /// </summary>
        private static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "UtilsTests" + Guid.NewGuid().ToString("N"));

        static GlobalConfigTests()
        {
            string local = AppDomain.CurrentDomain.BaseDirectory;
            FileUtil.WriteSysIni(new Dictionary<string, string> { { "DataFolder", DataFolder } }, Path.Combine(local, "Config", "config.ini"), "Default");
            FileUtil.WriteSysIni(new Dictionary<string, string>
            {
                { "IsZenvelin", "0" }, { "IsScreen", "0" }, { "BaseService", "127.0.0.1" }, { "MqHostPort", "1883" },
            }, Path.Combine(DataFolder, "Config", "iibMate.ini"), "Default");
        }

        [Fact]
        public void SettingsComeFromIibMateIni_AndGlobalConfigWritesBack()
        {
            Assert.Equal(Path.Combine(DataFolder, "Config"), Constants.ConfigFolder);
            Assert.Equal("https://127.0.0.1", Constants.BaseUrl);
            Assert.Equal(1883, Constants.MqHostPort);

            GlobalConfig.InitConfig();
            Assert.False(GlobalConfig.IsScreen);
            Assert.True(GlobalConfig.IsAutoUpdate);

            GlobalConfig.IsAutoUpdate = false;
            GlobalConfig.UpdateConfig("TestKey", "v1");
            string ini = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
            Assert.Equal("0", FileUtil.GetSysIni(ini, "Default")["IsAutoUpdate"]);
            Assert.Equal("v1", FileUtil.GetSysIni(ini, "Default")["TestKey"]);

            GlobalConfig.InitConfig();
            Assert.False(GlobalConfig.IsAutoUpdate);
            Assert.Equal("v1", GlobalConfig.GetNewestConfigValue("TestKey", null));
        }

        [Fact]
        public void ReadingALockedIni_KeepsTheSavedSettings()
        {
            GlobalConfig.IsAutoShowQrCode = false;
            string ini = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
            // another process holds the file while this one re-reads it
            using (new FileStream(ini, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                GlobalConfig.InitConfig();

            GlobalConfig.UpdateConfig("LockedKey", "v2");
            Assert.Equal("0", FileUtil.GetSysIni(ini, "Default")["IsAutoShowQrCode"]);
            Assert.Equal("v2", FileUtil.GetSysIni(ini, "Default")["LockedKey"]);
        }
    }

    public class BasicUtilTests
    {
        [Fact]
        public void CompareToVersion_ComparesNumericParts()
        {
            Assert.Equal(-1, BasicUtil.CompareToVersion("2.1.9", "2.1.10"));
            Assert.Equal(0, BasicUtil.CompareToVersion("V2.1", "2.1.0"));
            Assert.Equal(1, BasicUtil.CompareToVersion("3.0", "2.9.9", ""));
        }

        [Fact]
        public void RunningInstance_ByName_CountsTheCurrentProcess()
        {
            // as VelriVan asks "is VelriVan running" from inside itself
            Process current = Process.GetCurrentProcess();
            Assert.Contains(BasicUtil.RunningInstance(current.ProcessName), p => p.Id == current.Id);
            Assert.Null(BasicUtil.RunningInstance("no-such-process-" + Guid.NewGuid().ToString("N")));
        }
    }

    public class StartUpTests
    {
        [Fact]
        public void HandleRestart_WaitsForTheOldProcessOnlyForARestartList()
        {
            Assert.False(StartUp.HandleRestart(new[] { "11" }, "6"));
            Assert.False(StartUp.HandleRestart(new string[0], "6"));

            using (Process old = Process.Start(new ProcessStartInfo("sleep", "1") { UseShellExecute = false }))
            {
                string[] args = { "6", "2", old.Id.ToString() };
                Assert.True(StartUp.HandleRestart(args, "6"));
                Assert.True(old.HasExited);
                Assert.Equal(2, StartUp.GetRestartCount(args));
            }
        }
    }

    public class NetWorkUtilTests
    {
        [Fact]
        public void GetQueryString_SplitsPairsAtTheFirstEquals()
        {
            var query = NetWorkUtil.GetQueryString("?a=1&B=x=y&c&a=2&d=4&");
            Assert.Equal("2", query["A"]);
            Assert.Equal("x=y", query["b"]);
            Assert.Null(query["c"]);
            Assert.Equal("4", query["d"]);
        }
    }

    public class ImageUtilExifTests
    {
        [Fact]
        public void GetImagePros_ReadsStringsAtTheirOffsetAndShortValuesInPlace()
        {
            var tiff = new List<byte> { (byte)'M', (byte)'M', 0, 0x2A, 0, 0, 0, 8, 0, 3 };
            // Make: 6 bytes at TIFF offset 50, after the 3 entries and the next-IFD offset
            tiff.AddRange(new byte[] { 0x01, 0x0F, 0, 2, 0, 0, 0, 6, 0, 0, 0, 50 });
            // Model: 3 bytes, in the entry itself
            tiff.AddRange(new byte[] { 0x01, 0x10, 0, 2, 0, 0, 0, 3, (byte)'X', (byte)'1', 0, 0 });
            // ExifImageWidth: one LONG, in the entry itself
            tiff.AddRange(new byte[] { 0xA0, 0x02, 0, 4, 0, 0, 0, 1, 0, 0, 0x0F, 0xA0 });
            tiff.AddRange(new byte[] { 0, 0, 0, 0 });
            tiff.AddRange(System.Text.Encoding.ASCII.GetBytes("Canon\0"));
            var jpeg = new List<byte> { 0xFF, 0xD8, 0xFF, 0xE1, 0, (byte)(2 + 6 + tiff.Count) };
            jpeg.AddRange(System.Text.Encoding.ASCII.GetBytes("Exif\0\0"));
            jpeg.AddRange(tiff);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(file, jpeg.ToArray());

            var pros = ImageUtil.GetImagePros(file);
            File.Delete(file);

            Assert.Equal(new[] { 0x010F, 0x0110, 0xA002 }, pros.ConvertAll(p => p.Id));
            Assert.Equal("Canon\0", pros[0].TagValue);
            Assert.Equal("X1\0", pros[1].TagValue);
            Assert.Equal(4000, pros[2].TagValue);
        }
    }
}
