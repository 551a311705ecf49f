using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SimHub.Plugins.Motion.TrackProfiler;
using TaltaZa;
using Xunit;

namespace SimHub.Tests.Motion
{
    /// <summary>
    /// The motion track profiler as the motion plugin uses it: the lap recordings saved in a track's folder are
    /// counted by a new profile of that track and averaged by the aggregator that gives the track's pitch.
    /// </summary>
    public class TrackProfilerTests : WorkingFolderTests
    {
        [Fact]
        public void RecordingsOfATrackAreCountedAndAggregated()
        {
            for (int r = 0; r < 4; r++)
            {
                var record = new TrackProfile("Game", "Car", "Track", 400, "Track") { CreatedAt = new DateTime(2026, 1, 1, 10, 0, r) };
                for (int i = 0; i < record.Altitude.Length; i++)
                {
                    record.Altitude[i] = i * 0.2;
                    record.X[i] = i * 2;
                    record.Y[i] = 0;
                }
                JsonExtensions.ToJsonFileCore(record, Path.Combine(TrackProfile.GetFilePath("Game", "Track", 400), record.CreatedAt.ToString("yyyy_MM_dd__HH_mm_ss_fff") + ".shmtp"), false, false);
            }

            // Four recordings lock the track, as an explicit track.lock does.
            Assert.True(new TrackProfile("Game", "Car", "Track", 400, "Track").IsLocked);

            var aggregator = new TrackProfileAggregator();
            var watch = Stopwatch.StartNew();
            TrackProfileAggregatorResult result;
            while (!(result = aggregator.GetTrackPitch("Game", "Track", 400, 0.5, 100)).IsReady && watch.ElapsedMilliseconds < 10000)
                Thread.Sleep(20);

            Assert.True(result.IsReady);
            Assert.Equal(4, aggregator.LoadedRecords);
            // A steady 0.2 rise every 2 m is a climb of atan(0.1), given as a negative pitch.
            Assert.Equal(-5.71, result.CurrentPitch, 2);
        }
    }
}
