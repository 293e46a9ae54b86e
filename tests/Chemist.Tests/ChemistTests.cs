using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Utils;
using Xunit;

namespace Chemist.Tests
{
    // Under Mono no ColorChar can be made (it holds a WPF PathGeometry through Symbol), and an
    // RHasLine reads a WPF brush colour on creation, so the boxes here carry no characters.
    public class RWordJsonTests
    {
        // A saved formula (ChemistCard info, cloud sync) is read back through JsonRWordConverter.
        [Fact]
        public void RWordRoundTripsThroughTheConverter()
        {
            var word = new RWord { Id = "w1", Line = new RLine() };
            word.Line.Add(new RTop());
            word.Line.Add(new RTop());
            word.Bridges.Add(new RBridge { IsTop = true, Text = "2e-", Left = 12, Top = 3 });

            var json = JsonConvert.SerializeObject(word);
            var back = JsonConvert.DeserializeObject<RWord>(json, new JsonRWordConverter());

            Assert.Equal("w1", back.Id);
            Assert.Equal(2, back.Line.Boxes.Count);
            Assert.All(back.Line.Boxes, b => Assert.IsType<RTop>(b));
            Assert.Equal(json, JsonConvert.SerializeObject(back));
        }

        // The box type comes from ClassName (or "classname"); an unknown name, or an RHasLine
        // without its Level, gives no box.
        [Fact]
        public void ConverterChoosesTheBoxByClassName()
        {
            var json = "{\"Line\":{\"Level\":0,\"Boxes\":[{\"ClassName\":\"RText\"},{\"classname\":\"RSub\"},{\"ClassName\":\"RSup\"}," +
                       "{\"ClassName\":\"RHasLine\",\"ArrowType\":\"Equal\"},{\"ClassName\":\"RFoo\"}]}}";

            var word = JsonConvert.DeserializeObject<RWord>(json, new JsonRWordConverter());

            var boxes = word.Line.Boxes;
            Assert.IsType<RText>(boxes[0]);
            Assert.IsType<RSub>(boxes[1]);
            Assert.IsType<RSup>(boxes[2]);
            Assert.Null(boxes[3]);
            Assert.Null(boxes[4]);
        }
    }

    public class MathMlUtilTests
    {
        private static XmlNode Math(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        // The formula library is MathML: msubsup gives base, subscript and superscript boxes,
        // msup base and superscript; a script node with the wrong child count is dropped.
        [Fact]
        public void ConvertBuildsScriptBoxesInOrder()
        {
            var line = MathMlUtil.Convert(Math(
                "<math><mrow><msubsup><mrow/><mrow/><mrow/></msubsup><msub><mrow/></msub><msup><mrow/><mrow/></msup></mrow></math>"), 1);

            Assert.Equal(new[] { "RText", "RSub", "RSup", "RText", "RSup" }, line.Boxes.Select(b => b.ClassName));
            Assert.Equal(0, line.Level);
        }

        [Theory]
        [InlineData("<mrow><mi>H</mi></mrow>")]
        [InlineData("<math><mi>H</mi></math>")]
        [InlineData("<math><mrow/><mrow/></math>")]
        public void ConvertRejectsARootThatIsNotMathWithOneRow(string xml)
        {
            Assert.Null(MathMlUtil.Convert(Math(xml), 2));
        }

        // A rejected root is not kept in the static id table.
        [Fact]
        public void ConvertForgetsARejectedRoot()
        {
            var root = Math("<math><mi>H</mi></math>");
            Assert.Null(MathMlUtil.Convert(root, 3));
            var ids = (System.Collections.IDictionary)typeof(MathMlUtil)
                .GetField("Ids", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Assert.False(ids.Contains(root));
        }
    }

    // The rules ChemistWindow.InputMatch compares typed text with library formulas by.
    public class AiUtilTests
    {
        [Fact]
        public void TextIsSplitIntoElementRunsAndCharacterCounts()
        {
            var text = "2h 2 +o 2 ";
            Assert.Equal(new[] { "2h2", "+", "o2" }, text.SplitEmpty().ContactTexts().GetSingleElements());
            var counts = text.ArrangeText();
            Assert.Equal(3, counts['2']);
            Assert.False(counts.ContainsKey(' '));
            Assert.Null("".SplitEmpty());
        }
    }
}
