using SimHub.BitmapDisplay.Dalratra;
using Xunit;

namespace SimHub.Tests.BitmapDisplayDalratra
{
    public class DalratraVersionParserTests
    {
        /// <summary>
        /// Betas such as 0.21.9b3 and 0.22.0b7 rank below 0.22, and a suffix after an underscore
        /// does not change the order.
        /// </summary>
        [Theory]
        [InlineData("0.22", "0.22", 0)]
        [InlineData("0.21.9b3", "0.22", -1)]
        [InlineData("0.22.0b7", "0.22", -1)]
        [InlineData("0.22_hw2", "0.22", 0)]
        [InlineData("1.0", "0.22", 1)]
        public void FirmwareVersionsCompareAsReleasesWithBetasBelowTheirRelease(string firmware, string minimum, int expected)
        {
            Assert.Equal(expected, new DalratraVersionParser(firmware).CompareToVersion(minimum));
        }
    }
}
