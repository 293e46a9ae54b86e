using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using Xunit;

namespace Toolkit.Tests
{
    /// <summary>
    /// The programs' App.xaml merge pack://application:,,,/RG.WPF.Toolkit;component/Themes/AppResources.xaml and
    /// pack://application:,,,/Com.Zenvelin.Language;component/Language.xaml: each dictionary must be built under that
    /// name and hold the keys its readers look up (no WPF is loaded; BAML keeps keys as plain strings).
    /// </summary>
    public class AppResourcesTests
    {
        internal static string Baml(string assembly, string name)
        {
            var asm = Assembly.Load(assembly);
            using (var reader = new ResourceReader(asm.GetManifestResourceStream(assembly + ".g.resources")))
                foreach (DictionaryEntry e in reader)
                    if ((string)e.Key == name)
                        using (var ms = new MemoryStream()) { ((Stream)e.Value).CopyTo(ms); return Encoding.UTF8.GetString(ms.ToArray()); }
            return null;
        }

        [Fact]
        public void SharedDictionary_IsAtTheMergedUri_AndHoldsTheWhiteboardStartKeys()
        {
            var text = Baml("RG.WPF.Toolkit", "themes/appresources.baml");
            Assert.NotNull(text);
            foreach (var key in new[] { "Color.Pen.Red", "Color.Basic.White", "gnp", "RG.Storyboard.MateWindow.Popup.Pop" })
                Assert.Contains(key, text);
        }

        /// <summary>
        /// SR finds the culture dictionary by the exact source "zh-cn\Resources.xaml"; the whiteboard window's title
        /// (MateDisplayName) must be the text the title look-ups search for.
        /// </summary>
        [Fact]
        public void LanguageDictionary_IsAtTheMergedUri_AndHoldsTheCultureDictionaryWithTheWindowTitles()
        {
            Assert.Contains("zh-cn\\Resources.xaml", Baml("Com.Zenvelin.Language", "language.baml"));
            var text = Baml("Com.Zenvelin.Language", "zh-cn/resources.baml");
            Assert.NotNull(text);
            foreach (var key in new[] { "MateDisplayName", "WindowTitle.WhiteBoard", "WindowTitle.Altimeter", "Login.LoginInputNull", "白板", "展台" })
                Assert.Contains(key, text);
        }
    }
}
