using System;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.TrackProfiler
{
    public partial class TrackProfiler
    {
        /// <summary>
        /// Records the car's position of this frame into the current lap. Another game, car, track or
        /// length starts a new lap; crossing the line (the position falling back by more than half a
        /// lap) saves the lap just driven when it stayed valid, then starts the next one.
        /// </summary>
        public void AddPoint(string gameCode, double trackPositionPercent, double[] coordinates, string carId, string trackId, double trackLength, bool inPit, string trackName)
        {
            if (currentTrackProfile == null || !currentTrackProfile.IsSameCombo(gameCode, carId, trackId, trackLength))
            {
                currentTrackProfile = new TrackProfile(gameCode, carId, trackId, trackLength, trackName);
            }
            else if (trackPositionPercent < currentTrackProfile.LastTrackPositionPercent - 0.5)
            {
                if (currentTrackProfile.IsComplete())
                {
                    Save(trackId, trackLength);
                }
                currentTrackProfile = new TrackProfile(gameCode, carId, trackId, trackLength, trackName);
            }
            currentTrackProfile.AddPoint(trackPositionPercent, coordinates, inPit);
        }
    }

    public partial class TrackProfile
    {
        public bool IsSameCombo(string gameCode, string trackId, double trackLength)
        {
            return GameCode == gameCode && TrackId == trackId && TrackLength == trackLength;
        }

        public bool IsSameCombo(string gameCode, string carId, string trackId, double trackLength)
        {
            return CarId == carId && IsSameCombo(gameCode, trackId, trackLength);
        }

        /// <summary>
        /// Every slot of the lap holds a point and the lap stayed valid.
        /// </summary>
        internal bool IsComplete()
        {
            return !invalidated && Array.TrueForAll(CollectedPoints, c => c > 0);
        }

        /// <summary>
        /// Stores the coordinates (x, altitude, z) in the slot of the track position. The lap becomes
        /// invalid on missing coordinates, in the pits, or when the car jumps more than 50 m between two
        /// frames (a reset or a teleport).
        /// </summary>
        internal void AddPoint(double trackPositionPercent, double[] coordinates, bool inPit)
        {
            if (invalidated) return;
            if (coordinates == null || coordinates.Length < 3 || inPit)
            {
                LogProfiler(inPit ? "in pits" : "no coordinates");
                invalidated = true;
                return;
            }
            if (oldCoordinates != null)
            {
                var dx = coordinates[0] - oldCoordinates[0];
                var dz = coordinates[2] - oldCoordinates[2];
                if (Math.Sqrt(dx * dx + dz * dz) > 50)
                {
                    LogProfiler("position jump");
                    invalidated = true;
                    return;
                }
            }
            var index = PositionToIndex(trackPositionPercent);
            if (index >= 0)
            {
                Altitude[index] = coordinates[1];
                X[index] = coordinates[0];
                Y[index] = coordinates[2];
                CollectedPoints[index]++;
            }
            oldCoordinates = coordinates;
            LastTrackPositionPercent = trackPositionPercent;
        }
    }

    public partial class TrackProfileAggregate
    {
        public bool IsSameCombo(string gameCode, string trackId, double trackLength)
        {
            return GameCode == gameCode && TrackId == trackId && TrackLength == trackLength;
        }
    }

    internal static class TrackProfileArrayExtensions
    {
        /// <summary>
        /// count items from start (a negative count: the items before start, read backwards), wrapping around the lap.
        /// </summary>
        public static IEnumerable<double> GetItemsCircular(this double[] items, int start, int count)
        {
            var step = count < 0 ? -1 : 1;
            for (int i = 0; i < Math.Abs(count) && items.Length > 0; i++)
            {
                var index = ((start + step * (count < 0 ? i + 1 : i)) % items.Length + items.Length) % items.Length;
                yield return items[index];
            }
        }

        /// <summary>
        /// As GetItemsCircular, without wrapping: the indexes outside the lap are skipped.
        /// </summary>
        public static IEnumerable<double> GetItems(this double[] items, int start, int count)
        {
            var step = count < 0 ? -1 : 1;
            for (int i = 0; i < Math.Abs(count); i++)
            {
                var index = start + step * (count < 0 ? i + 1 : i);
                if (index >= 0 && index < items.Length) yield return items[index];
            }
        }
    }
}
