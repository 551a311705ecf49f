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
            // Four updates a millisecond apart give a short sample interval before the pause.
            for (int i = 0; i < 4; i++)
            {
                filter.Update(0, 0, 0);
                Thread.Sleep(1);
            }
            Thread.Sleep(1000);

            // 10 degrees over a bit more than one second.
            var (yawRate, _, _) = filter.Update(10, 0, 0);

            // The rate is taken over the real elapsed time: 10 degrees over just over 1 s stays
            // below 10.5.
            Assert.InRange(yawRate, 0, 10.5);
        }

        [Fact]
        public void RollPulledLevelAfterAPauseDoesNotSwingPastLevel()
        {
            var sanitizer = new MotionSanitizer();
            // The first sample sets roll to 20; after the pause, roll must move toward 0 without
            // crossing it.
            sanitizer.Process(0, 20, 0);
            Thread.Sleep(1000);

            // A steep pitch pulls roll toward 0.
            var result = sanitizer.Process(50, 20, 0);

            Assert.InRange(result.R, 0, 20);
        }
    }
}
