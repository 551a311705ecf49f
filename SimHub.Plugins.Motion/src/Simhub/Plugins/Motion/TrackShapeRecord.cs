/*
 * Holds the recorded shape of one track for one game, car and track. It maps track position to the
 * most recent pitch and roll magnitudes, along with start and last timestamps and the track
 * length.
 */
using MathNet.Numerics;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion
{
    class TrackShapeRecord
    {
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        public Dictionary<double, ShapeMeasurement> Measurements { get; } = new Dictionary<double, ShapeMeasurement>();

        public float StartTimeMs { get; set; }
        public float LastTimeMs { get; set; }

        public string GameCode { get; set; }
        public string CarId { get; set; }
        public string CarModel { get; set; }
        public string TrackId { get; set; }
        public string TrackCode { get; set; }
        public double TrackLength { get; set; }


        /// <summary>
        /// The position is passed through Round(3) before use as a key, so nearby samples share one
        /// entry and a later sample overwrites the earlier one. Pitch and roll are stored as
        /// magnitudes, so a pitch of -2.5 is stored as 2.5.
        /// </summary>
        public void AddPoint(double trackPosition, double pitch, double roll)
        {
            var roundTrackPosition = trackPosition.Round(3);

            var measuring = Measurements.GetOrAdd(roundTrackPosition, () => new ShapeMeasurement());

            measuring.Pitch = Math.Max(0, Math.Abs(pitch));
            measuring.Roll = Math.Max(0, Math.Abs(roll));
        }

        public class ShapeMeasurement
        {
            public double Pitch;
            public double Roll;
        }
    }
}
