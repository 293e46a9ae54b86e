using System.IO;
using System.Linq;
using System.Threading;
using Com.Zenvelin;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Model;
using Newtonsoft.Json;
using Xunit;

namespace Messaging.Tests
{
    /// <summary>
    /// Usage events go through the writer queue into Temp\*.data (which HttpService uploads), only
    /// while the user takes part in the experience programme.
    /// </summary>
    [Collection("Messaging")]
    public class TelemetryTests
    {
        private static string[] DataFiles()
        {
            string temp = Path.Combine(Constants.BaseFolder, "Temp");
            return Directory.Exists(temp) ? Directory.GetFiles(temp, "*.data") : new string[0];
        }

        [Fact]
        public void SendDotModel_WritesNothingWithoutOptIn_AndQueuesTheEventWithIt()
        {
            GlobalConfig.InitConfig();
            GlobalConfig.IsJoinExperience = false;
            GernerMethod.SendDotModel(DotOperaType.EndLogin, "no");
            Thread.Sleep(2500);
            Assert.Empty(DataFiles());

            GlobalConfig.IsJoinExperience = true;
            GernerMethod.SendDotModel(DotOperaType.EndLogin, "a", null, 3);
            Assert.True(TestEnv.WaitFor(() => DataFiles().Length > 0));
            var dot = JsonConvert.DeserializeObject<DotModel>(File.ReadAllText(DataFiles().Single()));
            Assert.Equal(DotOperaType.EndLogin, dot.OperaType);
            Assert.Equal("a,3", dot.State);
            Assert.Equal("1", dot.Version);
        }
    }
}
