using System.Collections.Generic;
using SimHub;
using Xunit;

namespace SimHub.Tests.Logging
{
    public class LoggingTests
    {
        [Fact]
        public void ChartPointsReachTheHostOnlyOnceItHasAHandler()
        {
            var seen = new List<string>();
            SimHub.Logging.AddChartPointDelegate = null;
            // With no handler set, the point is dropped, not held for later.
            SimHub.Logging.AddDebugChartPoint("dropped", 1);
            SimHub.Logging.AddChartPointDelegate = (title, value) => seen.Add(title + "=" + value);
            try
            {
                SimHub.Logging.AddDebugChartPoint("speed", 12.5);
            }
            finally
            {
                // The delegate is static, so it is reset even if the call throws, keeping other
                // tests unaffected.
                SimHub.Logging.AddChartPointDelegate = null;
            }
            Assert.Equal(new[] { "speed=12.5" }, seen);
        }
    }
}
