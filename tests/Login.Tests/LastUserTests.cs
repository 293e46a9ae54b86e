using System.IO;
using System.Linq;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.SQLite;
using Com.Zenvelin.SQLite.Model;
using Xunit;

namespace Login.Tests
{
    [Collection("Login")]
    public class LastUserTests
    {
        [Fact]
        public void StoreOpenedAtStart_OnAFreshDataFolder_GivesTheLastUserBackThroughLoginTask()
        {
            Assert.False(Directory.Exists(Path.GetDirectoryName(Constants.DatabaseFile)));
            // as App.InitEnvironment, before MainWindow.HasLasLogin
            EvlaTo.SetConnectionString(Constants.DatabaseFile);
            LoginTask.Instance().UpdateUserinfo(new UserInfo { Id = 1, Phone = "13800000001", LoginTime = "2024-05-01 08:00:00" });
            LoginTask.Instance().UpdateUserinfo(new UserInfo { Id = 2, Phone = "13800000002", LoginTime = "2024-05-02 08:00:00", Token = "refresh-2" });

            // as HasLasLogin reads it
            var befores = LoginTask.Instance().GetOldUserInfo();
            befores.Sort();
            Assert.Equal(2, befores.Count);
            Assert.Equal("13800000002", befores.First().Phone);
            Assert.Equal("refresh-2", befores.First().Token);
        }
    }
}
