using Newtonsoft.Json;
using RG.WPF.BackgroundImages.Models;
using Xunit;

namespace BackgroundImages.Tests
{
    // ChangeColor lives on the views (UserControl subclasses with dependency properties); WPF's
    // PresentationFramework does not run under Mono, so only the saved card JSON is tested here.
    public class BgImgCardInfoTests
    {
        // The card saves Info as JSON (view JSON nested as a string) and rebuilds from it on load and paste.
        [Fact]
        public void SavedCardJsonReadsBackTypeAndViewInfo()
        {
            string viewJson = "{\"IsDeepColorMode\":false,\"ControlBackground\":\"#FFFFFF\",\"MattsLineBrush\":\"#4DC47E\"}";
            object saved = new BgImgCardInfo { BgImgType = BgImgTypes.MattsLetter, BgImgCardViewInfo = viewJson };

            BgImgCardInfo info = JsonConvert.DeserializeObject<BgImgCardInfo>(JsonConvert.SerializeObject(saved));

            Assert.Equal(BgImgTypes.MattsLetter, info.BgImgType);
            Assert.Equal(viewJson, info.BgImgCardViewInfo);
        }
    }
}
