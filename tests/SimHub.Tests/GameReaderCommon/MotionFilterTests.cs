using System.Threading;
using GameReaderCommon;
using Xunit;

namespace SimHub.Tests.GameReaderCommon
{
    public class MotionFilterTests
    {
        [Fact]
        public void TheRateAfterAPauseIsTheTurnOverTheRealTime()
        {
            var filter = new AngularRateFilter();
            for (int i = 0; i < 4; i++)
            {
                filter.Update(0, 0, 0);
                Thread.Sleep(1);
            }
            Thread.Sleep(1000);

            // 10 degrees over a bit more than one second.
            var (yawRate, _, _) = filter.Update(10, 0, 0);

            Assert.InRange(yawRate, 0, 10.5);
        }
    }
}
