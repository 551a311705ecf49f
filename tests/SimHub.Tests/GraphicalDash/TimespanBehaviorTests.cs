using System;
using System.Collections.Generic;
using System.Windows.Media;
using GameReaderCommon;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText.Imp;
using Xunit;

namespace SimHub.Tests.GraphicalDash
{
    /// <summary>
    /// A time behavior on a dashboard text item: the text it sets from the game data.
    /// </summary>
    public class TimespanBehaviorTests
    {
        private class Item : ITextItem
        {
            public string Text;
            public DashControlBehaviorBase Behavior { get; set; }
            public event EventHandler BehaviorDefinitionChanged { add { } remove { } }
            public bool GetIsBehaviorControlled(string propertyName) => false;
            public void NotifyDashControlBehaviorDefinitionChanged() { }
            public void SetName(string name) { }
            public void RestoreOriginalName() { }
            public void RestoreOriginalEditorValues() { }
            public void SetTextColor(Color color) { }
            public void SetBackgroundColor(Color color) { }
            public void SetText(string value) => Text = value;
        }

        /// <summary>
        /// Builds running game data with one sector entry per value, each value being that sector's
        /// time in seconds.
        /// </summary>
        private static GameData Running(params double[] sectorEnds)
        {
            var status = new StatusData<object>(new GameUnitSettings());
            var sectors = new List<SectorHistoryEntry>();
            for (int i = 0; i < sectorEnds.Length; i++)
            {
                var entry = new SectorHistoryEntry();
                // Sector indexes start at 1.
                typeof(SectorHistoryEntry).GetProperty(nameof(SectorHistoryEntry.SectorIndex)).SetValue(entry, i + 1);
                typeof(SectorHistoryEntry).GetProperty(nameof(SectorHistoryEntry.SectorTime)).SetValue(entry, TimeSpan.FromSeconds(sectorEnds[i]));
                sectors.Add(entry);
            }
            typeof(StatusDataBase).GetProperty(nameof(StatusDataBase.SectorDetails)).SetValue(status, sectors.AsReadOnly());
            var data = new GameData { NewData = status };
            // Without GameRunning the behaviors show zero, as the empty GameData below shows.
            typeof(GameData).GetProperty(nameof(GameData.GameRunning)).SetValue(data, true);
            return data;
        }

        [Fact]
        public void SectorTimeShowsAsShortTimeCutToItsDecimalsAndZeroWithoutAGame()
        {
            var item = new Item();
            var behavior = new CurrentLapSectorTime();
            behavior.Initialize(item);

            // With two sectors, the first one's time is shown. 32.239 s is cut to 0:32.23, not
            // rounded to 0:32.24.
            behavior.Update(Running(32.239, 72.5));
            Assert.Equal("0:32.23", item.Text);

            // Past 60 s the minutes count up: 92.4567 s shows as 1:32.45.
            behavior.Update(Running(92.4567));
            Assert.Equal("1:32.45", item.Text);

            // No game running gives zero in the same format.
            behavior.Update(new GameData());
            Assert.Equal("0:00.00", item.Text);
        }

        [Fact]
        public void LapTimeBehaviorsShowTheGamesLastAndSessionBestLaps()
        {
            var data = Running();
            // 92.4567 s is cut to 1:32.45, and 91.2 s is padded to 1:31.20.
            typeof(StatusDataBase).GetProperty(nameof(StatusDataBase.LastLapTime)).SetValue(data.NewData, TimeSpan.FromSeconds(92.4567));
            typeof(StatusDataBase).GetProperty(nameof(StatusDataBase.BestLapTime)).SetValue(data.NewData, TimeSpan.FromSeconds(91.2));
            Item last = new Item(), best = new Item();
            var lastBehavior = new LastLapTime();
            var bestBehavior = new SessionBestTime();
            lastBehavior.Initialize(last);
            bestBehavior.Initialize(best);

            lastBehavior.Update(data);
            bestBehavior.Update(data);

            Assert.Equal("1:32.45", last.Text);
            Assert.Equal("1:31.20", best.Text);
        }
    }
}
