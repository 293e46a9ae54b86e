using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Com.Zenvelin.SQLite.Bll;
using Xunit;

namespace Poetry.Tests
{
    /// <summary>
    /// SearchResultControl is a WPF control: these tests run its query code (QuestAuthorList, QuestPoetryList,
    /// QuestThemePoetryList, QuestImagePoetryList) the way OnSearching does, with the same BLL calls, arguments
    /// and connection string, over a tiny poetry.db, and leave out only the Dispatcher hand-off to Set*List.
    /// </summary>
    public class SearchTests
    {
        private static string NewPoetryDb()
        {
            var folder = Path.Combine(Path.GetTempPath(), "poetry-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "poetry.db");
            using (var conn = new SQLiteConnection("Data Source=" + file))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText =
                        "CREATE TABLE Poetry (WorkId INTEGER, Title TEXT, Author TEXT, Dynasty TEXT, Foreword TEXT, Content TEXT, Kind TEXT," +
                        " Introduce TEXT, Annotation TEXT, Translation TEXT, Appreciation TEXT, Layout TEXT, Wiki TEXT, Image TEXT, Theme TEXT," +
                        " \"？朗诵是否正确（0：缺少；1：正确，2：错误）\" TEXT, 学段 TEXT, 课本 TEXT, 配乐 TEXT);" +
                        "INSERT INTO Poetry (WorkId, Title, Author, Dynasty, Theme, Image) VALUES (1, '静夜思', '李白', '唐', '思乡', '明月,霜');" +
                        "INSERT INTO Poetry (WorkId, Title, Author, Dynasty, Theme, Image) VALUES (2, '月下独酌', '李白', '唐', '饮酒', '酒');" +
                        "INSERT INTO Poetry (WorkId, Title, Author, Dynasty, Theme, Image) VALUES (3, '春晓', '孟浩然', '唐', '春天', '鸟,花');" +
                        "INSERT INTO Poetry (WorkId, Title, Author, Dynasty, Theme, Image) VALUES (4, '声声慢', '李清照', '宋', '闺怨', '梧桐');" +
                        "INSERT INTO Poetry (WorkId, Title, Author, Dynasty, Theme, Image) VALUES (5, '水调歌头', '苏轼', '宋', '咏月', '明月');" +
                        "CREATE TABLE Author (id INTEGER, Name TEXT, 性别 TEXT, Introduce TEXT, Dynasty TEXT, BirthYear TEXT, DeathYear TEXT, Wiki TEXT);" +
                        "INSERT INTO Author (id, Name, Dynasty) VALUES (1, '李白', '唐');" +
                        "INSERT INTO Author (id, Name, Dynasty) VALUES (2, '苏轼', '宋');" +
                        "INSERT INTO Author (id, Name, Dynasty) VALUES (3, '李清照', '宋');";
                    cmd.ExecuteNonQuery();
                }
            }
            return file;
        }

        [Fact]
        public void Search_FindsAuthorsWithWorkCountsAndPoemsByTitleThemeAndImage()
        {
            // SearchResultControl(owner, dbName) builds its BLLs from this connection string.
            string connectionString = "Data Source=" + NewPoetryDb() + ";Version=3";
            var bLLPoetryAuthor = new BLLPoetryAuthor(connectionString);
            var bLLPoetryInfo = new BLLPoetryInfo(connectionString);

            // QuestAuthorList: authors whose name holds the keyword, each with its works count.
            var authors = bLLPoetryAuthor.FindListByKeyword("李");
            Assert.Equal(new[] { "李白", "李清照" }, authors.Select(a => a.Name));
            Assert.Equal(new[] { 2, 1 }, authors.Select(a => bLLPoetryInfo.FindWorksCountByName(a.Name)));

            // QuestPoetryList / QuestThemePoetryList / QuestImagePoetryList for "月".
            Assert.Equal(new long[] { 2 }, bLLPoetryInfo.SearchTitleByKeyword("月").Select(p => p.Id));
            Assert.Equal("水调歌头", Assert.Single(bLLPoetryInfo.SearchThemeByKeyword("月")).Title);
            Assert.Equal(new long[] { 1, 5 }, bLLPoetryInfo.SearchImageByKeyword("月").Select(p => p.Id));

            // A keyword nothing holds gives four empty lists, which is what shows the empty page.
            Assert.Empty(bLLPoetryAuthor.FindListByKeyword("王"));
            Assert.Empty(bLLPoetryInfo.SearchTitleByKeyword("雪"));
            Assert.Empty(bLLPoetryInfo.SearchThemeByKeyword("雪"));
            Assert.Empty(bLLPoetryInfo.SearchImageByKeyword("雪"));

            // ChangeSelectItem: picking a poem card looks its author up by name; an author card lists the works.
            Assert.Equal(1L, bLLPoetryAuthor.Find("Name", "李白").Id);
            Assert.Equal(new long[] { 1, 2 }, bLLPoetryInfo.FindList<string>("Author", "李白").Select(p => p.Id));
        }
    }
}
