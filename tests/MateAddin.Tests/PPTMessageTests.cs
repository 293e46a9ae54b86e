using System;
using System.Collections.Generic;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.MateAddin.Utils;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.WhiteBoard.PPTAddInEvent;
using Newtonsoft.Json;
using Xunit;
using static Com.Zenvelin.DataModel.PPTMateAddinMsgModels;

namespace MateAddin.Tests
{
    /// <summary>
    /// The messages between the PowerPoint add-in and MateAddin under "PPTMateAddinMsgType": what MateAddin reads from
    /// the add-in's message (PPTMsgDeal) and what it sends back through the pipe.
    /// </summary>
    [Collection("MateAddin")]
    public class PPTMessageTests
    {
        private readonly TestEnv env;

        public PPTMessageTests(TestEnv env)
        {
            this.env = env;
        }

        /// <summary>
        /// The add-in's text as it reaches App.PipeHandler, read the way App.GetPPTModelByMsg reads it.
        /// </summary>
        private static PPTToMateAddinMsgModel FromAddIn(string key, PPTToMateAddinMsgTypes type, object message)
        {
            string text = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "type", PipeMsgType.ToMateAddinMsgType },
                { "PPTMateAddinMsgType", new PPTToMateAddinMsgModel { Key = key, PPTMsgType = type, Message = JsonConvert.SerializeObject(message), PPTFullName = @"C:\ppt\" + key + ".pptx" } }
            });
            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(text);
            return JsonConvert.DeserializeObject<PPTToMateAddinMsgModel>(dic["PPTMateAddinMsgType"].ToString());
        }

        private MateAddinToPPTMsgModel ToAddIn()
        {
            var msg = env.Server.Next(PipeMsgType.MATE_MSG_MATE_ADDIN_TO_PPT);
            Assert.NotNull(msg);
            return JsonConvert.DeserializeObject<MateAddinToPPTMsgModel>(msg["PPTMateAddinMsgType"].ToString());
        }

        [Fact]
        public void AnOpenedPresentation_IsKeptUnderItsKey_AndNamesItselfInReplies()
        {
            PPTMsgDeal.Instance.DealPPTMsg(null);
            PPTMsgDeal.Instance.DealPPTMsg(FromAddIn("open", PPTToMateAddinMsgTypes.AfterPresentationOpen,
                new PPTToMateAfterPresentationOpenModel { PresentationHandle = new IntPtr(0x1234), IsMicrosoftOpenPPT = true }));

            PPTVariableInfo info = PPTMsgDeal.Instance.GetPPTVariableInfo("open");
            Assert.Equal(new IntPtr(0x1234), info.PresentationHandle);
            Assert.True(info.IsMicrosoftOpenPPT);
            Assert.Equal(@"C:\ppt\open.pptx", info.PPTFullName);
            Assert.Contains(PPTMsgDeal.Instance.GetPPTVariableInfos(), p => p.PPTMateKey == "open");

            PPTMsgDeal.Instance.SendMateMsgToPPT("open", MateAddinToPPTMsgTypes.CancelClassTool, "x");
            var reply = ToAddIn();
            Assert.Equal("open", reply.Key);
            Assert.Equal(MateAddinToPPTMsgTypes.CancelClassTool, reply.MateAddinMsgType);
            Assert.Equal("x", reply.Message);
            Assert.Equal(@"C:\ppt\open.pptx", reply.PPTFullName);
        }

        [Fact]
        public void PageTurning_TellsTheAddInNextPreviousOrThePage()
        {
            PPTMsgDeal.Instance.Next("show");
            Assert.Equal("true", ToAddIn().Message.ToLower());
            PPTMsgDeal.Instance.Previous("show");
            Assert.Equal("false", ToAddIn().Message.ToLower());
            PPTMsgDeal.Instance.WhiteBoardChangePage("show", new WhiteBoardChangePageEventArgs(true, 4));
            var page = ToAddIn();
            Assert.Equal(MateAddinToPPTMsgTypes.WhiteBoardChangePage, page.MateAddinMsgType);
            Assert.Equal("4", page.Message);
        }

        [Fact]
        public void InsertedClassTool_IsTheKindTheUserPicked()
        {
            var physics = new ShowClassToolWindowModel { ClassToolKey = "k1", ShowClassToolType = ShowClassToolTypes.Physics, PresentationHandle = new IntPtr(7), Ratio = 0.42f, BaseHeight = 30 };
            var line = JsonConvert.DeserializeObject<MateInsertClassToolModel>(PPTMsgDeal.GetInsertClassToolMsg(physics, "{\"Lines\":[],\"Path\":\"a.png\"}", "a.png"));
            Assert.Equal(ShowClassToolTypes.PhysicsLine, line.ShowClassToolType);
            Assert.Equal("k1", line.ClassToolKey);
            Assert.Equal(new IntPtr(7), line.PresentationHandle);
            Assert.Equal("a.png", line.ImagePath);
            Assert.Equal(30f, line.BaseHeight);
            Assert.Equal(ShowClassToolTypes.PhysicsFlatThrow,
                JsonConvert.DeserializeObject<MateInsertClassToolModel>(PPTMsgDeal.GetInsertClassToolMsg(physics, "{\"ComboboxIndexH\":1}", "b.png")).ShowClassToolType);

            var geometry = new ShowClassToolWindowModel { ShowClassToolType = ShowClassToolTypes.Geometry };
            Assert.Equal(ShowClassToolTypes.Cone,
                JsonConvert.DeserializeObject<MateInsertClassToolModel>(PPTMsgDeal.GetInsertClassToolMsg(geometry, "{\"Type\":1}", "c.png")).ShowClassToolType);

            // The ribbon's names read on the other side as the tool MateAddin opens and inserts.
            var words = new ShowClassToolWindowModel { ShowClassToolType = ShowClassToolTypes.Words };
            var english = JsonConvert.DeserializeObject<MateInsertClassToolModel>(PPTMsgDeal.GetInsertClassToolMsg(words, "{}", "d.png"));
            Assert.Equal(ShowClassToolTypes.ECDict, english.ShowClassToolType);
            Assert.Equal(ShowClassToolTypes.English, english.ShowClassToolType);
        }
    }
}
