using System.Linq;
using SerialDashWPF;
using Xunit;

namespace SimHub.Tests.SerialDashWPF
{
    public class LCDPreview2ModelTests
    {
        [Fact]
        public void PreviewTextFillsFourRowsOfTwentyCells()
        {
            // Both "\r\n" and "\n" end a row, and short rows are filled with spaces to twenty
            // cells.
            var model = new LCDPreview2Model("Speed 123\r\nGear 4\n" + new string('x', 25));

            Assert.Equal(4, model.Items.Count);
            Assert.All(model.Items, row => Assert.Equal(20, row.Count));
            Assert.Equal("Speed 123           ", string.Concat(model.Items[0]));
            Assert.Equal("Gear 4              ", string.Concat(model.Items[1]));
            // A line over twenty characters runs on into the next row.
            Assert.Equal(new string('x', 20), string.Concat(model.Items[2]));
            Assert.Equal("xxxxx" + new string(' ', 15), string.Concat(model.Items[3]));
        }
    }
}
