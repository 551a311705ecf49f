using System;
using SimHub.WitMotion;
using Xunit;

namespace SimHub.Tests.WitMotion
{
    public class SlidingStatisticsTests
    {
        [Fact]
        public void StandardDeviationHoldsOnALongStreamNearGravity()
        {
            var stats = new SlidingStatistics(200);
            // 9.81 plus a 0.01 sine of 20 samples: each full window holds ten periods, so its
            // deviation is 0.01 / sqrt(2).
            for (int i = 0; i < 10000; i++)
            {
                stats.AddSample((float)(9.81 + 0.01 * Math.Sin(i * Math.PI / 10)));
            }

            Assert.Equal(0.01 / Math.Sqrt(2), stats.StandardDeviation, 4);
        }
    }
}
