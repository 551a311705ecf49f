using GameReaderCommon.GameSettings.Car;
using Xunit;

namespace SimHub.Tests.GameReaderCommon
{
    public class ColorPaletteTests
    {
        [Fact]
        public void ClassTextIsBlackOnLightColoursAndWhiteOnDarkOnes()
        {
            // The light "#FAF8C7" takes black text, while the blue and pure red take white; null
            // also falls back to white.
            Assert.Equal("#000000", ColorPalette.TextColor("#FAF8C7"));
            Assert.Equal("#FFFFFF", ColorPalette.TextColor("#205697"));
            Assert.Equal("#FFFFFF", ColorPalette.TextColor("#FF0000"));
            Assert.Equal("#FFFFFF", ColorPalette.TextColor(null));
        }
    }
}
