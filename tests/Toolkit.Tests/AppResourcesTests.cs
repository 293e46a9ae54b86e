using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using Xunit;

namespace Toolkit.Tests
{
    /// <summary>
    /// The programs' App.xaml merge pack://application:,,,/RG.WPF.Toolkit;component/Themes/AppResources.xaml: the
    /// dictionary must be built under that name and hold the keys the whiteboard's start casts (no WPF is loaded;
    /// BAML keeps keys as plain strings).
    /// </summary>
    public class AppResourcesTests
    {
        [Fact]
        public void SharedDictionary_IsAtTheMergedUri_AndHoldsTheWhiteboardStartKeys()
        {
            var asm = Assembly.Load("RG.WPF.Toolkit");
            byte[] baml = null;
            using (var reader = new ResourceReader(asm.GetManifestResourceStream("RG.WPF.Toolkit.g.resources")))
                foreach (DictionaryEntry e in reader)
                    if ((string)e.Key == "themes/appresources.baml")
                        using (var ms = new MemoryStream()) { ((Stream)e.Value).CopyTo(ms); baml = ms.ToArray(); }

            Assert.NotNull(baml);
            var text = Encoding.UTF8.GetString(baml);
            foreach (var key in new[] { "Color.Pen.Red", "Color.Basic.White", "gnp", "RG.Storyboard.MateWindow.Popup.Pop" })
                Assert.Contains(key, text);
        }
    }
}
