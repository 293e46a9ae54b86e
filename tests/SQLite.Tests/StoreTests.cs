using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using Com.Zenvelin.SQLite;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.SQLite.Model;
using Xunit;

namespace SQLite.Tests
{
    /// <summary>
    /// One class, so the tests share EvlaTo's one connection string one after another.
    /// </summary>
    public class StoreTests
    {
        private static string TempDb()
        {
            return Path.Combine(Path.GetTempPath(), "sqlite-tests-" + Guid.NewGuid().ToString("N") + ".db");
        }

        private static void Exec(string file, string sql)
        {
            using (var conn = new SQLiteConnection("Data Source=" + file))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>The BLLs write from a background thread: wait until the reload shows the change.</summary>
        private static T Eventually<T>(Func<T> read, Func<T, bool> done)
        {
            var value = default(T);
            for (int i = 0; i < 200; i++)
            {
                try
                {
                    value = read();
                    if (done(value))
                    {
                        break;
                    }
                }
                catch (SQLiteException e) when (e.ResultCode == SQLiteErrorCode.Busy)
                {
                    // the writer holds the file for a moment: read again
                }
                Thread.Sleep(50);
            }
            return value;
        }

        /// <summary>A fresh store with user 7 signed in, as LoginMain leaves it.</summary>
        private static void NewStoreWithUser()
        {
            EvlaTo.SetConnectionString(TempDb());
            new BLLBase<UserInfo>("UserInfo").Add(new UserInfo { Id = 7, Phone = "13800000000", LoginTime = "2024-05-01 08:00:00" });
        }

        [Fact]
        public void SetConnectionString_CreatesStoreAtVersion12_InADataFolderWithNoDatabaseFolderYet()
        {
            // as Constants.DatabaseFile: <data folder>\Database\iibMate.db
            var file = Path.Combine(Path.GetTempPath(), "sqlite-tests-" + Guid.NewGuid().ToString("N"), "Database", "iibMate.db");
            EvlaTo.SetConnectionString(file);

            Assert.True(File.Exists(file));
            Assert.Equal(12L, EvlaTo.GetVersion());
            Assert.Empty(new BLLBase<CloudFileModel>("CloudFile").All());
        }

        [Fact]
        public void SetConnectionString_RebuildsAnOlderStoreKeepingItsUsers()
        {
            var file = TempDb();
            Exec(file, "CREATE TABLE Version (version INTEGER); INSERT INTO Version VALUES (11);" +
                       "CREATE TABLE UserInfo (localId INTEGER PRIMARY KEY AUTOINCREMENT, Id INTEGER, Phone TEXT, LoginTime TEXT);" +
                       "INSERT INTO UserInfo (Id, Phone, LoginTime) VALUES (7, '13800000000', '2024-05-01 08:00:00');" +
                       "CREATE TABLE Old (x INTEGER);");

            EvlaTo.SetConnectionString(file);

            Assert.Equal(12L, EvlaTo.GetVersion());
            var user = Assert.Single(new BLLBase<UserInfo>("UserInfo").All());
            Assert.Equal(7L, user.Id);
            Assert.Equal("13800000000", user.Phone);
            Assert.Empty(new BLLBase<CloudFileModel>("CloudFile").All());
        }

        [Fact]
        public void BLLCloudFile_SavesFindsUpdatesAndDeletesARow()
        {
            NewStoreWithUser();
            Func<CloudFileModel> reload = () =>
            {
                var fresh = new BLLCloudFile();
                fresh.UpdateLoginUser();
                return fresh.FindModel(101);
            };
            var bll = new BLLCloudFile();
            bll.UpdateLoginUser();
            var model = new CloudFileModel { Id = 101, UserId = 7, Name = "lesson.pptx", FileSize = 2048, HasSync = HasSync.UpLoad, ActualPath = "/tmp/lesson.pptx" };

            bll.Add(model);
            Assert.Same(model, bll.Find("Id", "101"));
            var saved = Eventually(reload, m => m != null);
            Assert.Equal("lesson.pptx", saved.Name);
            Assert.Equal(HasSync.UpLoad, saved.HasSync);
            Assert.True(model.LocalId > 0);
            Assert.Equal((long)HasSync.UpLoad, new BLLCloudFile(false).GetSyncActualPath("/tmp/lesson.pptx"));

            bll.UpdateSync(101, HasSync.Normal);
            Assert.Equal(HasSync.Normal, Eventually(reload, m => m.HasSync == HasSync.Normal).HasSync);

            bll.Delete(101L);
            Assert.Null(bll.FindModel(101));
            Assert.Null(Eventually(reload, m => m == null));
        }

        [Fact]
        public void BLLCloudFile_RenamingOneNotYetUploadedFile_LeavesTheOtherAlone()
        {
            NewStoreWithUser();
            var bll = new BLLCloudFile();
            bll.UpdateLoginUser();
            // Id 0: neither file has a server id yet.
            var a = new CloudFileModel { UserId = 7, Name = "a.pptx", ActualPath = "/tmp/a.pptx" };
            var b = new CloudFileModel { UserId = 7, Name = "b.docx", ActualPath = "/tmp/b.docx" };
            bll.Add(a);
            bll.Add(b);
            Assert.True(Eventually(() => a.LocalId > 0 && b.LocalId > 0, done => done));

            bll.UpdateNameByLocalId(a.LocalId, "a2.pptx");
            Func<string[]> names = () =>
            {
                var fresh = new BLLCloudFile();
                fresh.UpdateLoginUser();
                return fresh.All().OrderBy(m => m.LocalId).Select(m => m.Name).ToArray();
            };
            Assert.Equal(new[] { "a2.pptx", "b.docx" }, Eventually(names, n => n.Length == 2 && n[0] == "a2.pptx"));
        }

        [Fact]
        public void BLLMqttMsg_KeepsUnsentMessagesInOrderForTheUser()
        {
            NewStoreWithUser();
            var bll = new BLLMqttMsg();
            bll.UpdateLoginUser("7");
            foreach (var id in new[] { "m1", "m2", "m3" })
            {
                bll.Add(new MqttMsgModel { MessageId = id, CommandType = MqttType.Page, MessageJson = "{\"messageId\":\"" + id + "\"}" });
            }

            Func<BLLMqttMsg> reload = () =>
            {
                var fresh = new BLLMqttMsg();
                fresh.UpdateLoginUser("7");
                return fresh;
            };
            var stored = Eventually(reload, b => b.All().Count == 3);
            Assert.Equal(new[] { "m1", "m2", "m3" }, stored.All().Select(m => m.MessageId));
            Assert.All(stored.All(), m => Assert.Equal("7", m.UserId));
            Assert.Equal(MqttType.Page, stored.FindModel("m2").CommandType);

            stored.DeleteAllByUserID("7");
            Assert.Empty(reload().All());
        }

        [Fact]
        public void PoetryBLLs_SearchTheDownloadedPoetryDatabase()
        {
            var file = TempDb();
            Exec(file, "CREATE TABLE Poetry (WorkId INTEGER, Title TEXT, Author TEXT, Dynasty TEXT, Foreword TEXT, Content TEXT, Kind TEXT," +
                       " Introduce TEXT, Annotation TEXT, Translation TEXT, Appreciation TEXT, Layout TEXT, Wiki TEXT, Image TEXT, Theme TEXT," +
                       " \"？朗诵是否正确（0：缺少；1：正确，2：错误）\" TEXT, 学段 TEXT, 课本 TEXT, 配乐 TEXT);" +
                       "INSERT INTO Poetry (WorkId, Title, Author, Content, Theme, 学段) VALUES (1, '静夜思', '李白', '床前明月光，疑是地上霜。', '思乡', '2');" +
                       "INSERT INTO Poetry (WorkId, Title, Author, Content, Theme, 学段) VALUES (2, '月下独酌', '李白', '花间一壶酒，独酌无相亲。', '饮酒', '3');" +
                       "INSERT INTO Poetry (WorkId, Title, Author, Content, Theme, 学段) VALUES (3, '春晓', '孟浩然', '春眠不觉晓，处处闻啼鸟。', '春天', '2');" +
                       "CREATE TABLE Author (id INTEGER, Name TEXT, 性别 TEXT, Introduce TEXT, Dynasty TEXT, BirthYear TEXT, DeathYear TEXT, Wiki TEXT);" +
                       "INSERT INTO Author VALUES (5, '李白', '男', '诗仙', '唐', '701', '762', '');");
            var conn = "Data Source=" + file + ";Version=3";
            var poetry = new BLLPoetryInfo(conn);

            // A title match ranks before a content match.
            Assert.Equal(new long[] { 2, 1 }, poetry.SearchTitleAndContentByKeyword("月").Select(p => p.Id));
            Assert.Equal(2, poetry.FindWorksCountByName("李白"));
            Assert.Equal(new long[] { 1, 3 }, poetry.FindByWorkIds("3,'1'").Select(p => p.Id).OrderBy(i => i));
            Assert.Equal("春晓", Assert.Single(poetry.FindWorksByGradeTheme("2", "春")).Title);
            Assert.Empty(poetry.SearchTitleAndContentByKeyword());

            var author = new BLLPoetryAuthor(conn).Find("Name", "李白");
            Assert.Equal("男", author.Gender);
            Assert.Equal(5L, author.Id);
        }
    }
}
