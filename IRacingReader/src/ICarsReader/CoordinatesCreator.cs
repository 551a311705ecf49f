/*
 * Builds an approximate 3D path for the current lap by dead reckoning from telemetry samples.
 * AddPoint places each new point at the previous point plus the distance travelled since,
 * projected along the previous point's heading and pitch. A change of track name or configuration
 * clears everything, and a change of lap number starts a fresh record. Only samples whose lap
 * percent is above the last stored one are appended, and any sample taken in the pit lane marks
 * the current record invalid.
 */
using GameReaderCommon;
using iRacingSDK;
using Newtonsoft.Json;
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

        IracingDataRecord Data { get; set; } = new IracingDataRecord() { Valid = true };

        private int prevlap = -1;
        public string Trackcode { get; set; }
        public void AddPoint(string trackName, string TrackConfig, float LapPercent, float yawNorth, float Distance, int Sector, int CurrentLap, bool InPitLane, float pitch)
        {
           
            // Heading is rotated by a quarter turn (π/2 radians), and this rotated angle is what
            // gets stored and later used for projection.
            yawNorth -= (float)Math.PI / 2;
            string trackcode = trackName + "_" + TrackConfig;

            if (trackcode != Trackcode)
            {
                Clear();
                Trackcode = trackcode;
            }

            if(CurrentLap!= prevlap)
            {
                Data = new IracingDataRecord() { Valid = true };
                prevlap = CurrentLap;
            }

            // Only strictly increasing lap percent is accepted, so repeated or backward samples
            // within the same lap number are dropped.
            if (Data.CarCoordinates.Count == 0 || LapPercent - (Data.CarCoordinates.Last() as PositionItemEx).LapPercent > 0)
            {

                PositionItemEx c = new PositionItemEx { Distance = Distance, LapPercent = LapPercent, YawNorth = yawNorth, CurrentSector = Sector, Pitch = pitch };
                // The first point of a record sits at 0.001 on every axis, and later points
                // accumulate from it.
                c.Value = new double[3] { 0.001, 0.001, 0.001 };
                if(Data.CarCoordinates.Count > 0)
                {
                    PositionItemEx last = Data.CarCoordinates.Last() as PositionItemEx;
                    float dist = c.Distance - last.Distance;
                    
                    // Example: last yaw 0, pitch 0, dist 10 gives x + 10, y unchanged, z + 0;
                    // positive pitch lowers the second axis by tan(pitch) × dist.
                    c.Value[0] = last.Value[0] + Math.Cos(last.YawNorth)* dist;
                    c.Value[1] = last.Value[1] - Math.Tan(last.Pitch) * dist;
                    c.Value[2] = last.Value[2] + Math.Sin(last.YawNorth)* dist;
                }

                Data.CarCoordinates.Add(c);      
                lastPoint = c;
            }
            //Pit lane coordinates brake lap valid
            if (InPitLane)
            {
                Data.Valid = false;
            }
        }

        public PositionItemEx lastPoint
        {
            get;
            private set;
        } 

        public void Clear()
        {
            prevlap = -1;
            if (Data.CarCoordinates.Count > 0)
            {
                // The replacement record has Valid false, but the next AddPoint normally starts a
                // fresh valid record because prevlap is now -1.
                Data = new IracingDataRecord();
            }
            Trackcode = null;
            lastPoint = null;
        }

        internal PositionItemEx GetLatestPoint()
        {
            return Data?.CarCoordinates?.LastOrDefault() as PositionItemEx;
        }
    }
}
