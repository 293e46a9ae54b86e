using Com.Zenvelin.WhiteBoard.Utils;
using Xunit;

namespace WhiteBoard.Tests
{
    /// <summary>
    /// The rotation sector picks the resize cursor of a rotated atom.
    /// </summary>
    public class UtilToolsTests
    {
        [Theory]
        [InlineData(0, 0)]
        [InlineData(22, 0)]
        [InlineData(23, 1)]
        [InlineData(90, 2)]
        [InlineData(180, 4)]
        [InlineData(350, 0)]
        [InlineData(-90, 6)]
        public void AngleInDegrees_GivesItsSector(double angle, int sector)
        {
            Assert.Equal(sector, UtilTools.GetAngleValue(angle));
        }

        [Fact]
        public void AngleInRadians_GivesTheSameSector()
        {
            Assert.Equal(UtilTools.GetAngleValue(135), UtilTools.GetRoateValue(3 * System.Math.PI / 4));
        }
    }
}
