/*
 * Drives the lap-tracker plugin through a PluginManager as a game would. Each test makes a manager
 * over a fresh temporary folder, enables the plugin and feeds GameData frames whose internal
 * status properties are set through GameFrame.Set. The track is a 1000 m straight along x, with
 * TrackPositionPercent = x / 1000. The lastCompleted field copies the previous frame's completed
 * laps into the next frame's OldData, so a lap ends when NewData's count rises above OldData's.
 * Laps stored in the folder outlive a manager, which lets a second manager read them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.PersistantTracker;
using Xunit;

namespace SimHub.Tests.DataPlugins
{
    /// <summary>
    /// The lap tracker as the manager holds it, fed a driven lap frame by frame.
    /// </summary>
    public class PersistantTrackerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder and lap database.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "PersistantTrackerTests" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Static: every frame of every test reports this same session id, which GetLaps looks up.
        /// </summary>
        private static readonly Guid Session = Guid.NewGuid();
        /// <summary>
        /// Completed laps of the last fed frame, set as the next frame's OldData count.
        /// </summary>
        private int lastCompleted;

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private PluginManager StartManager()
        {
            var manager = new PluginManager(root);
            manager.EnablePlugin(typeof(PersistantTrackerPlugin));
            // A new manager has seen no frame, so its first OldData starts at 0 laps.
            lastCompleted = 0;
            return manager;
        }

        /// <summary>
        /// One frame on a 1000 m straight: the car at metre x, lapTime into the lap.
        /// </summary>
        private void Feed(PluginManager manager, int completedLaps, double x, TimeSpan lapTime, TimeSpan lastLapTime)
        {
            var data = new GameData { OldData = new GameFrame(), NewData = new GameFrame(), GameName = "TestGame" };
            GameFrame.Set(data, nameof(GameData.GameRunning), true);
            GameFrame.Set(data, nameof(GameData.SessionId), Session);
            GameFrame.Set(data.OldData, nameof(StatusDataBase.CompletedLaps), lastCompleted);
            var d = data.NewData;
            GameFrame.Set(d, nameof(StatusDataBase.TrackId), "monza");
            GameFrame.Set(d, nameof(StatusDataBase.CarId), "gt3");
            GameFrame.Set(d, nameof(StatusDataBase.CompletedLaps), completedLaps);
            GameFrame.Set(d, nameof(StatusDataBase.CarCoordinates), new[] { x, 0.0, 0.0 });
            GameFrame.Set(d, nameof(StatusDataBase.TrackPositionPercent), x / 1000);
            GameFrame.Set(d, nameof(StatusDataBase.CurrentLapTime), lapTime);
            GameFrame.Set(d, nameof(StatusDataBase.LastLapTime), lastLapTime);
            GameFrame.Set(d, nameof(StatusDataBase.SpeedKmh), 150.0);
            manager.OnDataUpdated(data);
            lastCompleted = completedLaps;
        }

        /// <summary>
        /// Joins mid-lap, then drives one whole lap of the given time at even speed (20 frames).
        /// </summary>
        private void DriveLap(PluginManager manager, int completedBefore, TimeSpan lapTime)
        {
            // i runs 0 to 20 inclusive, so both ends of the straight are fed: for a 90 s lap, i =
            // 10 gives x 500 at 45 s. Ticks are multiplied before dividing so whole seconds split
            // exactly.
            for (int i = 0; i <= 20; i++)
            {
                Feed(manager, completedBefore, i * 50, TimeSpan.FromTicks(lapTime.Ticks * i / 20), TimeSpan.Zero);
            }
            // The crossing frame: one more completed lap, back at x 0, and LastLapTime carries the
            // lap just driven.
            Feed(manager, completedBefore + 1, 0, TimeSpan.Zero, lapTime);
        }

        [Fact]
        public void AKeptLapIsReadBackAsTheBestLapInANewManager()
        {
            var first = StartManager();
            // Joined at 500 m, so the 70 s lap completed here was not driven whole; a whole 90 s
            // lap follows.
            Feed(first, 0, 500, TimeSpan.FromSeconds(40), TimeSpan.Zero);
            Feed(first, 1, 0, TimeSpan.Zero, TimeSpan.FromSeconds(70));
            DriveLap(first, 1, TimeSpan.FromSeconds(90));

            var second = StartManager();
            // One frame lets the new manager read the stored laps and publish them.
            Feed(second, 0, 0, TimeSpan.Zero, TimeSpan.Zero);

            Assert.Equal(TimeSpan.FromSeconds(90), second.GetPropertyValue("PersistantTrackerPlugin.AllTimeBest"));
            var kept = second.GetPlugin<PersistantTrackerPlugin>().DBManager.GetLastLaps("monza", "gt3", 10).Select(l => l.LapTime).ToList();
            // Newest first: the 90 s lap, then the part-way 70 s lap, which is kept though never
            // best.
            Assert.Equal(new[] { TimeSpan.FromSeconds(90), TimeSpan.FromSeconds(70) }, kept);
            Assert.Equal(TimeSpan.FromSeconds(90), second.GetPropertyValue("PersistantTrackerPlugin.PreviousLap_00"));
        }

        [Fact]
        public void TheLiveDeltaComparesTheCurrentLapWithTheBestLapAtTheSamePlace()
        {
            var manager = StartManager();
            Feed(manager, 0, 500, TimeSpan.FromSeconds(40), TimeSpan.Zero);
            Feed(manager, 1, 0, TimeSpan.Zero, TimeSpan.FromSeconds(70));
            // Best lap: 100 s over 1000 m, so 10 m/s, and metre x was reached at x / 10 s.
            DriveLap(manager, 1, TimeSpan.FromSeconds(100));

            // Each place reached 2 s later than on the best lap (5 s per 50 m): 2 s behind.
            for (int i = 1; i <= 10; i++)
            {
                // For i = 1 the car is at 30 m at 5 s while the best lap was there at 3 s, so it
                // is 2 s behind; at i = 10 it is at 480 m at 50 s against 48 s.
                Feed(manager, 2, i * 50 - 20, TimeSpan.FromSeconds(i * 5), TimeSpan.FromSeconds(100));
            }
            Assert.Equal(2.0, (double)manager.GetPropertyValue("PersistantTrackerPlugin.AllTimeBestLiveDeltaSeconds"), 3);
            Assert.Equal(2.0, (double)manager.GetPropertyValue("PersistantTrackerPlugin.SessionBestLiveDeltaSeconds"), 3);
            // The estimate is the best lap plus the current delta: 100 + 2 = 102 s.
            Assert.Equal(TimeSpan.FromSeconds(102), manager.GetPropertyValue("PersistantTrackerPlugin.EstimatedLapTime_AllTimeBestBased"));
        }

        [Fact]
        public void ALapJoinedPartWayIsKeptButIsNeverTheBestLap()
        {
            var manager = StartManager();
            Feed(manager, 0, 500, TimeSpan.FromSeconds(40), TimeSpan.Zero);
            // From 550 m to 1000 m, one second per 50 m, after joining at 500 m.
            for (int i = 11; i <= 20; i++)
            {
                Feed(manager, 0, i * 50, TimeSpan.FromSeconds(40 + i), TimeSpan.Zero);
            }
            Feed(manager, 1, 0, TimeSpan.Zero, TimeSpan.FromSeconds(60));

            // No whole lap was driven, so the best stays zero while the 60 s lap is still listed.
            Assert.Equal(TimeSpan.Zero, manager.GetPropertyValue("PersistantTrackerPlugin.AllTimeBest"));
            Assert.Equal(TimeSpan.FromSeconds(60), manager.GetPropertyValue("PersistantTrackerPlugin.PreviousLap_00"));
        }

        [Fact]
        public void AListenerOfASavedLapReadsTheSessionsLapsBack()
        {
            var manager = StartManager();
            var db = manager.GetPlugin<PersistantTrackerPlugin>().DBManager;
            // Stays -1 if NewLapRecorded is never raised.
            int seen = -1;
            // The listener queries the database from inside the event, so a count of 1 means the
            // lap is stored before listeners are told.
            db.NewLapRecorded += (s, lap) => seen = db.GetLaps(lap.SessionId).Count();

            Feed(manager, 0, 500, TimeSpan.FromSeconds(40), TimeSpan.Zero);
            Feed(manager, 1, 0, TimeSpan.Zero, TimeSpan.FromSeconds(70));

            Assert.Equal(1, seen);
        }

        [Fact]
        public void ACompletedLapIsStoredWithItsSectorTimes()
        {
            var manager = StartManager();
            Feed(manager, 0, 500, TimeSpan.FromSeconds(40), TimeSpan.Zero);

            // The frame that completes the lap, as the game manager fills it: the last lap's sector times.
            var data = new GameData { OldData = new GameFrame(), NewData = new GameFrame(), GameName = "TestGame" };
            // Built by hand rather than with Feed so the sector times can be set; OldData's lap
            // count is left unset while NewData reports 1 completed lap.
            GameFrame.Set(data, nameof(GameData.GameRunning), true);
            GameFrame.Set(data, nameof(GameData.SessionId), Session);
            GameFrame.Set(data.NewData, nameof(StatusDataBase.TrackId), "monza");
            GameFrame.Set(data.NewData, nameof(StatusDataBase.CarId), "gt3");
            GameFrame.Set(data.NewData, nameof(StatusDataBase.CompletedLaps), 1);
            GameFrame.Set(data.NewData, nameof(StatusDataBase.LastLapTime), TimeSpan.FromSeconds(70));
            GameFrame.Set(data.NewData, nameof(StatusDataBase.Sector1LastLapTime), TimeSpan.FromSeconds(20));
            GameFrame.Set(data.NewData, nameof(StatusDataBase.Sector2LastLapTime), TimeSpan.FromSeconds(25));
            GameFrame.Set(data.NewData, nameof(StatusDataBase.Sector3LastLapTime), TimeSpan.FromSeconds(25));
            manager.OnDataUpdated(data);

            var lap = manager.GetPlugin<PersistantTrackerPlugin>().DBManager.GetLaps(Session).Single();
            // The three sectors, 20 + 25 + 25, add up to the 70 s lap time.
            Assert.Equal(new TimeSpan?[] { TimeSpan.FromSeconds(20), TimeSpan.FromSeconds(25), TimeSpan.FromSeconds(25) }, new[] { lap.S1Time, lap.S2Time, lap.S3Time });
        }

        [Fact]
        public void TheDriverAheadsRaceGapToTheLeaderIsHisGapToTheLeader()
        {
            var manager = StartManager();
            // Puts a CodemastersF12020Manager in place through reflection before any frame is fed.
            typeof(PluginManager).GetProperty(nameof(PluginManager.GameManager)).SetValue(manager, new global::LorvoTro.CodemastersF12020Manager());
            var ahead = new Opponent { Name = "A", RelativeDistanceToPlayer = -50, GaptoPlayer = -1.5, LapsToPlayer = 0, GaptoLeader = 12.5, LapsToLeader = 0 };
            // B is on the player's lap but a lap down on the leader (LapsToLeader 1).
            var lapped = new Opponent { Name = "B", RelativeDistanceToPlayer = -80, GaptoPlayer = 40.0, LapsToPlayer = 0, GaptoLeader = 95.0, LapsToLeader = 1 };

            var data = new GameData { OldData = new GameFrame(), NewData = new GameFrame(), GameName = "TestGame" };
            GameFrame.Set(data, nameof(GameData.GameRunning), true);
            GameFrame.Set(data, nameof(GameData.SessionId), Session);
            GameFrame.Set(data.NewData, nameof(StatusDataBase.TrackId), "monza");
            GameFrame.Set(data.NewData, nameof(StatusDataBase.CarId), "gt3");
            GameFrame.Set(data.NewData, nameof(StatusDataBase.Opponents), new List<Opponent> { ahead, lapped });
            // Both cars are ahead on track in this order, so DriverAhead_00 is A and
            // DriverAhead_01 is B.
            GameFrame.Set(data.NewData, nameof(StatusDataBase.OpponentsAheadOnTrack), new List<Opponent> { ahead, lapped });
            GameFrame.Set(data.NewData, nameof(StatusDataBase.OpponentsBehindOnTrack), new List<Opponent>());
            manager.OnDataUpdated(data);

            // A's gaps keep their sign; B's lap down replaces its 95 s gap with +1L.
            Assert.Equal("-1.5", manager.GetPropertyValue("PersistantTrackerPlugin.DriverAhead_00_RaceGapToPlayer"));
            Assert.Equal("+12.5", manager.GetPropertyValue("PersistantTrackerPlugin.DriverAhead_00_RaceGapToLeader"));
            Assert.Equal("+1L", manager.GetPropertyValue("PersistantTrackerPlugin.DriverAhead_01_RaceGapToLeader"));
        }
    }
}
