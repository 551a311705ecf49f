/*
 * Tracks the profile being recorded for the current lap and hands finished laps to the aggregator.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using log4net.Core;
using SimHub.Plugins.UI;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using TaltaZa;
using TaltaZa.Extensions;
using System.CodeDom;

namespace SimHub.Plugins.Motion.TrackProfiler
{
    public partial class TrackProfiler
    {
        TrackProfile currentTrackProfile;
        TrackProfileAggregator trackProfileAggregator;

        public TrackProfiler(TrackProfileAggregator trackProfileAggregator)
        {
            this.trackProfileAggregator = trackProfileAggregator;
        }
        public bool CurrentLapValid
        {
            get
            {
                // False when no lap is being recorded.
                return currentTrackProfile?.IsInvalidated == false;
            }
        }

        public TrackProfilerModel TrackProfilerModel { get; internal set; }

        public void Reset()
        {
            currentTrackProfile = null;
            trackProfileAggregator?.ResetValidity();
        }

        private void Save(string trackId, double trackLength)
        {
            // A lap is written only while fewer than four records are loaded. Once it is saved,
            // the aggregator is flagged to reload and the model is refreshed.
            if(trackProfileAggregator.LoadedRecords < 4)
                currentTrackProfile.Save(() =>
                {
                    trackProfileAggregator.Update();
                    TrackProfilerModel?.Refresh(trackId, trackLength);
                });
            // The current lap is dropped whether or not it was saved.
            Reset();
        }

        internal void Discard()
        {
            
            Reset();
        }
    }
}
