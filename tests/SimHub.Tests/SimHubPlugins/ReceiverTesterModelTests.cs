using SimHub.Plugins.ExternalSims.Editor;
using Xunit;

namespace SimHub.Tests.SimHubPlugins
{
    /// <summary>
    /// The receiver tester's value list, fed the way its timer tick feeds it: one row per name in first-seen
    /// order, updated in place on later ticks; floats shown with six decimals, null as "Null".
    /// </summary>
    public class ReceiverTesterModelTests
    {
        [Fact]
        public void TicksUpdateRowsInPlaceInFirstSeenOrder()
        {
            var model = new ReceiverTesterModel();
            model.AddOrUpdateValue("Speed", 1.5f);
            model.AddOrUpdateValue("Gear", null);
            var speedRow = model.Values[0];

            model.AddOrUpdateValue("Gear", 3);
            model.AddOrUpdateValue("Speed", 2.25f);

            Assert.Equal(2, model.Values.Count);
            Assert.Same(speedRow, model.Values[0]);
            Assert.Equal(2.25f.ToString("0.000000"), speedRow.Display);
            Assert.Equal("3", model.Values[1].Display);

            model.AddOrUpdateValue("Gear", null);
            Assert.Equal("Null", model.Values[1].Display);
        }
    }
}
