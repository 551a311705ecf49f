using System;
using GameReaderCommon;
using Xunit;

namespace SimHub.Tests.GameReaderCommon
{
    public class GapTests
    {
        [Fact]
        public void ACarJustBehindAcrossTheLineIsCloseBehind()
        {
            var player = new Opponent { TrackPositionPercent = 0.02, CurrentLapHighPrecision = 3.02 };
            var car = new Opponent { TrackPositionPercent = 0.98, CurrentLapHighPrecision = 1.98 };

            // In TrackPosition mode only the positions count, not the 1.04 lap difference: from
            // 0.98 across the line to 0.02 is 0.04 behind, so -0.04, times 5000 gives 200, and
            // times 100 gives 4.
            GameManagerBaseGapHelpers.UpdatePlayerRelativeData(SimhubGapMode.TrackPosition, player, false, car, 100, 5000, TimeSpan.Zero);

            Assert.Equal(-0.04, car.TrackPositionPercentToPlayer.Value, 6);
            Assert.Equal(200, car.RelativeDistanceToPlayer.Value, 6);
            Assert.Equal(4, car.RelativeGapToPlayer.Value, 6);
        }

        [Fact]
        public void GapToLeaderScalesLapsByTheReferenceLap()
        {
            var leader = new Opponent { CurrentLapHighPrecision = 5.5 };
            var car = new Opponent { CurrentLapHighPrecision = 5.25 };

            // The car is 5.5 - 5.25 = 0.25 laps behind, and 0.25 times the 80 reference lap gives
            // 20.
            GameManagerBaseGapHelpers.UpdateGapToLeader(SimhubGapMode.TrackPosition, false, leader, car, 80, 5000, TimeSpan.Zero);

            Assert.Equal(20, car.GaptoLeaderSimHub.Value, 6);
        }
    }
}
