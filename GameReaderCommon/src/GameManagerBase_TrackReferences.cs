using System;
using System.Collections.Generic;
using System.Linq;

namespace GameReaderCommon
{
    public abstract partial class GameManagerBase<rawDataType, readerType, serializationType>
    {
        /// <summary>
        /// Folds a lap fraction into 0..1: 1.02 becomes 0.02 and -0.03 becomes 0.97.
        /// </summary>
        private static double NormalizeTrackPosition(double trackPosition)
        {
            if (double.IsNaN(trackPosition) || double.IsInfinity(trackPosition))
            {
                return 0;
            }
            while (trackPosition > 1) trackPosition--;
            while (trackPosition < 0) trackPosition++;
            return trackPosition;
        }

        /// <summary>
        /// The lap time in seconds that gaps estimated from track position are scaled by: the best
        /// lap set by any car of the session, else the player's all-time best, else 0 (no
        /// estimate).
        /// </summary>
        private double GetReferenceBestLapTime(List<Opponent> opponents)
        {
            var bestLaps = opponents.Where(i => i.BestLapTime > TimeSpan.Zero).Select(i => i.BestLapTime).ToList();
            if (bestLaps.Count > 0)
            {
                return bestLaps.Min().TotalSeconds;
            }
            if (data.NewData.AllTimeBest > TimeSpan.Zero)
            {
                return data.NewData.AllTimeBest.TotalSeconds;
            }
            return 0;
        }
    }
}
