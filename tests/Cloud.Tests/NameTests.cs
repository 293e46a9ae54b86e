using System;
using System.Collections.Generic;
using System.IO;
using Com.Zenvelin.Cloud;
using Com.Zenvelin.Cloud.ViewModels;
using Xunit;

namespace Cloud.Tests
{
    /// <summary>
    /// DataLayer.GetName / GetLocalName: a taken name gets " (n)", n following the highest one already there.
    /// </summary>
    public class NameTests
    {
        private static CloudFileModel File(string name, bool isDir = false) => new CloudFileModel { Name = name, IsDir = isDir };

        [Fact]
        public void GetName_NumbersAfterTheHighestTakenName()
        {
            var models = new List<CloudFileModel> { File("a.txt"), File("a (3).txt") };

            Assert.Equal("a (4)", DataLayer.GetName("a", ".txt", models));
        }

        [Fact]
        public void GetName_KeepsAFreeNameAndComparesOnlyTheSameKindAndExtension()
        {
            var models = new List<CloudFileModel> { File("a", true), File("a.pdf"), File("B.txt") };

            Assert.Equal("a", DataLayer.GetName("a", ".txt", models));
            Assert.Equal("b (2)", DataLayer.GetName("b", ".txt", models));
            Assert.Equal("新建文件夹 (2)", DataLayer.GetName("新建文件夹", "", new List<CloudFileModel> { File("新建文件夹", true) }, FileReNameStyle.Chinese, true));
        }

        [Fact]
        public void GetLocalName_StepsPastNamesOnDisk()
        {
            string dir = Path.Combine(Path.GetTempPath(), "CloudTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                System.IO.File.WriteAllText(Path.Combine(dir, "a.txt"), "");
                System.IO.File.WriteAllText(Path.Combine(dir, "a (2).txt"), "");

                Assert.Equal(Path.Combine(dir, "a (3).txt"), DataLayer.GetLocalName(dir, Path.Combine(dir, "a.txt")));
                Assert.Equal(Path.Combine(dir, "b.txt"), DataLayer.GetLocalName(dir, Path.Combine(dir, "b.txt")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
