using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Com.Zenvelin.NamedPipe;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using SollaRo.Utils;
using Xunit;
using static Com.Zenvelin.DataModel.PPTMateAddinMsgModels;

namespace SollaRo.Tests
{
    /// <summary>
    /// Class-tool pictures on the 960 x 540 stand-in slide: by default a picture is scaled to the slide's height
    /// (540 / 1080 = 0.5) and placed near the centre; a poem covers the slide.
    /// </summary>
    [Collection("AddIn")]
    public class ShapeToolsTests
    {
        private readonly TestEnv env;
        private readonly Slide slide;
        private readonly string png = Path.Combine(Path.GetTempPath(), "SollaRoTests800x600.png");

        public ShapeToolsTests(TestEnv env)
        {
            this.env = env;
            slide = env.Presentation.Slides[1];
            using (var bitmap = new Bitmap(800, 600))
            {
                bitmap.Save(png, ImageFormat.Png);
            }
        }

        private Shape Last => slide.Shapes.Last();

        [Fact]
        public void InsertPicture_FitsTheSlideNearItsCentre_AndTagsItsSource()
        {
            Assert.True(ShapeTools.InsertPicture(png, "{\"id\":1}", "hanzi"));
            Shape shape = Last;
            Assert.Equal("classtool-hanzi", shape.Name);
            Assert.Equal(400f, shape.Width);
            Assert.Equal(300f, shape.Height);
            // centre moved by up to 5% of the slide's half size
            Assert.InRange(shape.Left + 200, 456, 503);
            Assert.InRange(shape.Top + 150, 256, 282);
            Assert.Equal("{\"id\":1}", shape.Tags["data"]);
            Assert.Equal("600", shape.Tags["baseheight"]);
            Assert.Equal("800,600", shape.Tags["BitmapWidthHeight"]);
            Assert.Equal(slide.Shapes.Count, shape.ZOrderPosition);

            Assert.True(ShapeTools.InsertPicture(png, "", "math", 0.25f));
            Assert.Equal(200f, Last.Width);
            Assert.Equal(150f, Last.Height);

            int count = slide.Shapes.Count;
            Assert.False(ShapeTools.InsertPicture(png + ".none", "", "hanzi"));
            Assert.Equal(count, slide.Shapes.Count);
        }

        [Fact]
        public void ACardDoubleClicked_IsHiddenAndReopenedWithItsData_AndItsReplacementTakesItsPlace()
        {
            Assert.True(ShapeTools.InsertPicture(png, "{\"id\":2}", "PhysicsLine"));
            Shape card = Last;
            Assert.True(env.Presentation.Windows[1].DoubleClick(card));

            PPTToMateAddinMsgModel model;
            do
            {
                model = JsonConvert.DeserializeObject<PPTToMateAddinMsgModel>(env.Server.Next(PipeMsgType.MATE_MSG_OPEN_MATE_WPS_OR_EXE)["PPTMateAddinMsgType"].ToString());
            } while (model.PPTMsgType != PPTToMateAddinMsgTypes.ShowClassTool);
            var tool = JsonConvert.DeserializeObject<ShowClassToolWindowModel>(model.Message);
            Assert.Equal(ShowClassToolTypes.PhysicsLine, tool.ShowClassToolType);
            Assert.Equal("{\"id\":2}", tool.Data);
            Assert.Same(card, env.Info.EditClassToolShapes[tool.ClassToolKey]);
            Assert.Equal(MsoTriState.msoFalse, card.Visible);

            // what MateAddinMsgDealHelper.InsertClassTool calls on MateAddin's insert (it then deletes the card, on the WPF dispatcher)
            Assert.True(ShapeTools.InsertPhysicsLine(png, "{\"id\":3}"));
            Assert.Equal(card.Left, Last.Left);
            Assert.Equal(card.Top, Last.Top);
            Assert.False(ShapeTools.Editing);
        }

        [Fact]
        public void InsertPicture_Poetry_CoversTheSlideCentred()
        {
            Assert.True(ShapeTools.InsertPicture(png, "", "poetry"));
            Shape shape = Last;
            // 4:3 is narrower than the 16:9 slide: full width, height cut equally above and below
            Assert.Equal(960, shape.Width, 2);
            Assert.Equal(720, shape.Height, 2);
            Assert.Equal(0, shape.Left, 2);
            Assert.Equal(-90, shape.Top, 2);
        }
    }
}
