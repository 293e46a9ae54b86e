using RG.WPF.SolidGeometry.Model;
using Xunit;

namespace SolidGeometry.Tests
{
    // The zoom slider of the solid window: the slider value (100 to 500) maps to the canvas size in percent,
    // scaled by 0.3 plus 10 up to 300 and shifted by -200 above.
    public class GeometryWindowViewModelTests
    {
        [Theory]
        [InlineData(100, 40)]
        [InlineData(300, 100)]
        [InlineData(400, 200)]
        public void SliderValueMapsToCanvasPercent(double slider, double percent)
        {
            var model = new GeometryWindowViewModel { SliderValue = slider };
            Assert.Equal(percent, model.SliderValue);
        }
    }
}
