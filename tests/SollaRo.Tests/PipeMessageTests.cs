using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.DataModel.NetMsgModel;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.NamedPipe;
using Newtonsoft.Json;
using SollaRo.Applications;
using Xunit;
using static Com.Zenvelin.DataModel.PPTMateAddinMsgModels;

namespace SollaRo.Tests
{
    /// <summary>
    /// The messages between the add-in and MateAddin as they pass LoginMain's hub: PPT sends them under the type
    /// LoginMain hands on to "MateAddin", MateAddin's come back under the type it hands on to "MicrosoftOrWPS".
    /// </summary>
    [Collection("AddIn")]
    public class PipeMessageTests
    {
        private readonly TestEnv env;

        public PipeMessageTests(TestEnv env)
        {
            this.env = env;
        }

        /// <summary>
        /// The next PPT message of one of these types, read as LoginMain and MateAddin read it.
        /// </summary>
        private PPTToMateAddinMsgModel NextToMate(params PPTToMateAddinMsgTypes[] types)
        {
            while (true)
            {
                var msg = env.Server.Next(PipeMsgType.MATE_MSG_OPEN_MATE_WPS_OR_EXE);
                Assert.NotNull(msg);
                var model = JsonConvert.DeserializeObject<PPTToMateAddinMsgModel>(msg["PPTMateAddinMsgType"].ToString());
                if (types.Contains(model.PPTMsgType))
                {
                    return model;
                }
            }
        }

        private void SendToPPT(string key, MateAddinToPPTMsgTypes type, string message)
        {
            var model = new MateAddinToPPTMsgModel { Key = key, MateAddinMsgType = type, Message = message };
            env.Server.SendMsg(JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "type", (uint)PipeMsgType.MATE_MSG_MATE_ADDIN_TO_PPT },
                { "PPTMateAddinMsgType", model }
            }), TestEnv.PPTClientName);
        }

        [Fact]
        public void SubjectTool_AsksMateAddinForItsWindow_ForThePresentationsKey()
        {
            OfficeApplication.GetInstance().ShowClassToolWindow(new ShowClassToolWindowModel { ShowClassToolType = ShowClassToolTypes.ChnTool });

            var model = NextToMate(PPTToMateAddinMsgTypes.ShowClassTool);
            Assert.Equal(env.Info.PresentationMD5, model.Key);
            var tool = JsonConvert.DeserializeObject<ShowClassToolWindowModel>(model.Message);
            Assert.Equal(ShowClassToolTypes.Hanzi, tool.ShowClassToolType);
            // 0.42: the picture that comes back is fitted to the slide
            Assert.Equal(0.42f, tool.Ratio);
            Assert.False(string.IsNullOrEmpty(tool.ClassToolKey));
        }

        [Fact]
        public void SlideShow_BeginTurnsAndEnd_AreToldToMateAddin_ButNotAnEndMateAddinAskedFor()
        {
            var window = env.Presentation.SlideShowSettings.Run();
            var begin = JsonConvert.DeserializeObject<PPTToMateSlideShowBeginModel>(NextToMate(PPTToMateAddinMsgTypes.SlideShowBegin).Message);
            Assert.Equal(env.Presentation.Slides.Count, begin.SlidePageCount);
            Assert.True(env.Info.IsSlideShowed);
            Assert.Equal(1, JsonConvert.DeserializeObject<PPTToMateSlideShowNextModel>(NextToMate(PPTToMateAddinMsgTypes.SlideShowNext).Message).CurrentPlayIndex);

            // a remote "Page" counts pages from 0
            OfficeApplication.GetInstance().GotoPage(1);
            var next = JsonConvert.DeserializeObject<PPTToMateSlideShowNextModel>(NextToMate(PPTToMateAddinMsgTypes.SlideShowNext).Message);
            Assert.Equal(2, next.CurrentPlayIndex);
            Assert.False(next.AdvanceOnClick);

            window.View.Exit();
            NextToMate(PPTToMateAddinMsgTypes.SlideShowEnd);
            Assert.False(env.Info.IsSlideShowed);

            window = env.Presentation.SlideShowSettings.Run();
            NextToMate(PPTToMateAddinMsgTypes.SlideShowBegin);
            env.Info.IsMateSlideShowEndPPT = true;
            window.View.Exit();
            Assert.Null(env.Info.PPTSlideShowWindow);
            env.Presentation.SlideShowSettings.Run().View.Exit();
            Assert.Equal(PPTToMateAddinMsgTypes.SlideShowBegin, NextToMate(PPTToMateAddinMsgTypes.SlideShowBegin, PPTToMateAddinMsgTypes.SlideShowEnd).PPTMsgType);
            NextToMate(PPTToMateAddinMsgTypes.SlideShowEnd);
        }

        [Fact]
        public void MateAddinMessages_ReachThePresentationOfTheirKey()
        {
            string key = env.Info.PresentationMD5;
            SendToPPT(key, MateAddinToPPTMsgTypes.SlideShowBegin, new MateSlideShowBeginModel { WhiteBoardWindowHandle = (IntPtr)1234 }.ToString());
            Assert.True(TestEnv.WaitFor(() => env.Info.CurrentWhiteboardHandle == (IntPtr)1234));

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pptx");
            SendToPPT("no-such-key", MateAddinToPPTMsgTypes.PPTSaveToCloud, JsonConvert.SerializeObject(new PPTSaveToCloudModel { FilePath = path + ".other" }));
            SendToPPT(key, MateAddinToPPTMsgTypes.PPTSaveToCloud, JsonConvert.SerializeObject(new PPTSaveToCloudModel { FilePath = path }));
            Assert.True(TestEnv.WaitFor(() => env.Presentation.FullName == path));
        }

        [Fact]
        public void MateAddinsStopLoadingThumbs_StopsTheExport()
        {
            // MateAddin names it StopLoadPPTThums, the add-in's switch PPTCurr
            OfficeApplication.GetInstance().ThumsTimer = new System.Timers.Timer(60000);
            SendToPPT(env.Info.PresentationMD5, MateAddinToPPTMsgTypes.StopLoadPPTThums, "");
            Assert.True(TestEnv.WaitFor(() => OfficeApplication.GetInstance().ThumsTimer == null));
        }

        [Fact]
        public void APlayRequestFromTheLibrary_OpensTheFileOnActive_AndStartsItsShowOnRequestPlay()
        {
            // DataLayer hands each relayed PPTDownloadFileMsg to the controller through the WPF dispatcher
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pptx");
            File.WriteAllText(path, "");
            OfficeApplication.GetInstance().OpenDownloadFile(new PPTDownloadFileMsg { ActualPath = path, Request = RequestType.Active });
            Assert.Equal(path, NextToMate(PPTToMateAddinMsgTypes.AfterPresentationOpen).PPTFullName);
            OfficeApplication.GetInstance().OpenDownloadFile(new PPTDownloadFileMsg { ActualPath = path, Request = RequestType.RequestPlay });
            Assert.Equal(path, NextToMate(PPTToMateAddinMsgTypes.SlideShowBegin).PPTFullName);

            var presentation = OfficeApplication.GetInstance().PPTVariableInfos.Single(p => p.PPTFullName == path).PPTPresentation;
            presentation.SlideShowWindow.View.Exit();
            NextToMate(PPTToMateAddinMsgTypes.SlideShowEnd);
            presentation.Close();
            env.Presentation.Windows[1].Activate();
        }

        [Fact]
        public void PresentationInfo_GoesToLoginMainUnderPPT()
        {
            OfficeApplication.GetInstance().ReplyBasicInfo();

            var msg = env.Server.Next(PipeMsgType.CLOUD_PPT);
            Assert.NotNull(msg);
            var info = JsonConvert.DeserializeObject<Info4Pipe>(msg["PPT"].ToString());
            Assert.Equal(PPTActionType.ResoponseInfo, info.InfoActionType);
            Assert.Equal(env.Presentation.FullName, info.FullName);
            Assert.Equal(env.Info.PresentationMD5, info.MD5);
            Assert.Equal(env.Presentation.Slides.Count, info.TotalPageCount);
        }
    }
}
