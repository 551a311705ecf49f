/*
 * Rebuilds an approximate 3D track outline for one lap by dead reckoning from successive samples
 * of lap fraction, heading, travelled distance and pitch. AddPoint drives the shared state: a
 * change of track name or configuration calls Clear, and a change of lap number starts a fresh
 * record. Each accepted sample is then placed relative to the previous point. GetLatestPoint and
 * lastPoint expose the newest point, and a pit-lane sample marks the current lap's record invalid.
 */
using GameReaderCommon;
using ICarsReader;
using System;
using System.Linq;

namespace ICarsReader
{
    public class PositionItemEx : PositionItem
    {
        public float LapPercent { get; set; }
        public float YawNorth { get; set; }
        public float Distance { get; set; }
        public float Pitch { get; set; }
    }

    public class IracingDataRecord : DataRecordBase
    {
        public bool Valid;
    }
    public class CoordinatesCreator
    {
        public string Trackcode { get; set; }

#pragma warning disable CS8618 // Non-nullable field must contain a value when exiting constructor. Consider declaring as nullable.
        IracingDataRecord Data { get; set; } = new IracingDataRecord() { Valid = true };
#pragma warning restore CS8618 // Non-nullable field must contain a value when exiting constructor. Consider declaring as nullable.

        int prevlap = -1;
        public void AddPoint(string trackName, string TrackConfig, float LapPercent, float yawNorth, float Distance, int Sector, int CurrentLap, bool InPitLane, float pitch)
        {
            // The heading is rotated by π/2 radians before it is stored, so the later cos and sin
            // steps work in that rotated frame.
            yawNorth -= 1.5707964f;

            var tcode = trackName + "_" + TrackConfig;
            if (tcode != Trackcode)
            {
                Clear();
                Trackcode = tcode;
            }

            if (CurrentLap != prevlap)
            {
                Data = new IracingDataRecord() { Valid = true };
                prevlap = CurrentLap;
            }

            // A sample is kept only when its lap fraction is strictly greater than the last stored
            // one, so repeated or backward samples are dropped. The cast assumes every stored
            // coordinate is a PositionItemEx.
            if (Data.CarCoordinates.Count == 0 || LapPercent - (Data.CarCoordinates.Last() as PositionItemEx).LapPercent > 0.0)
            {
                var point = new PositionItemEx { Distance = Distance, LapPercent = LapPercent, YawNorth = yawNorth, CurrentSector = Sector, Pitch = pitch };
                point.Value = new double[] { 0.001, 0.001, 0.001 };
                if (Data.CarCoordinates.Count > 0)
                {
                    var lastPoint = (Data.CarCoordinates.Last() as PositionItemEx);
                    var diff = point.Distance - lastPoint.Distance;
                    // Example: the last point has x=10, yaw 0, pitch 0 and distance 100, and the
                    // new distance is 105, so diff is 5. x becomes 15, while y and z stay
                    // unchanged.
                    point.Value[0] = lastPoint.Value[0] + Math.Cos(lastPoint.YawNorth) * diff;
                    point.Value[1] = lastPoint.Value[1] - (Math.Tan(lastPoint.Pitch) * diff);
                    point.Value[2] = lastPoint.Value[2] + Math.Sin(lastPoint.YawNorth) * diff;
                }
                Data.CarCoordinates.Add(point);
                lastPoint = point;
            }
            if (InPitLane)
            {
                Data.Valid = false;
            }
        }
        public PositionItemEx? lastPoint { get; private set; } = null;
        public void Clear()
        {
            prevlap = -1;
            if (Data.CarCoordinates.Count > 0)
            {
                Data = new IracingDataRecord();
            }
            Trackcode = null;
            lastPoint = null;
        }

        internal PositionItemEx? GetLatestPoint()
        {
            return Data?.CarCoordinates?.LastOrDefault() as PositionItemEx;
        }
    }
}
