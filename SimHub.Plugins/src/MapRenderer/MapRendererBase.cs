/*
 * Holds the settings and shared geometry for map renderers. PrepareData, which runs after Scale is
 * set, does several steps on the source record. It clones and simplifies the record, renumbers
 * sectors from zero, sets the loop-closing count and computes the pixel bounds. Data, the
 * projections, GetColor and GetMapSettings depend on that work. Index 0 of a position is X and
 * index 2 is the vertical map axis.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using TaltaZa.Extensions;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.MapRenderer
{
    public abstract class MapRendererBase
    {
        public Color AlternateSectorColor { get; internal set; }
        public int CloseLoopPoints { get; set; }
        public bool CloseLoop { get; set; } = true;
        public int CoordinatesRangeX { get; protected set; }
        public int CoordinatesRangeY { get; protected set; }
        public bool DrawPoints { get; set; }
        public bool EnableShadow { get; set; }
        public IGameManager GM { get; private set; }
        public bool HighlightTurns { get; set; }
        public double InnerPathWidth { get; set; }
        public int MapHeight { get; protected set; }
        public int MapWidth { get; protected set; }
        public int Margin { get; set; }
        public int MaxValueX { get; protected set; }
        public int MaxValueY { get; protected set; }
        public double MinimumInnerPathWidth { get; set; }
        public double MinimumOuterPathWidth { get; set; }
        public int MinValueX { get; protected set; }
        public int MinValueY { get; protected set; }
        public double OuterPathWidth { get; set; }
        public double Scale { get; protected set; }
        public SeparatorStyle StartLineStyle { get; set; }
        public Color TrackBorderColor { get; set; }
        public Color TrackColor { get; set; }
        public int TurnAngleThreshold { get; set; }
        public Color TurnColor { get; set; }

        /// <summary>
        /// Reads the simplified record, which exists only after PrepareData.
        /// </summary>
        protected List<GameReaderCommon.PositionItem> Data
        {
            get
            {
                return simplifiedRecord.CarCoordinates;
            }
        }

        protected DataRecordBase simplifiedRecord;
        protected DataRecordBase sourceRecord;

        /// <summary>
        /// Ranges use raw X and Z truncated to int; an empty coordinate list makes Max throw.
        /// </summary>
        public MapRendererBase(DataRecordBase record)
        {
            this.sourceRecord = record;
            CoordinatesRangeX = (int)sourceRecord.CarCoordinates.Max(i => i.Value[0]) - (int)sourceRecord.CarCoordinates.Min(i => i.Value[0]);
            CoordinatesRangeY = (int)sourceRecord.CarCoordinates.Max(i => i.Value[2]) - (int)sourceRecord.CarCoordinates.Min(i => i.Value[2]);
            Scale = 1;
            Margin = 50;
            InnerPathWidth = 3;
            OuterPathWidth = 5;
        }

        /// <summary>
        /// Simplifies map based on the given tolerance. Tolerance will be scaled by the passed in scale.
        /// </summary>
        public static void SimplifyMap(DataRecordBase sr, double tolerance, double scale)
        {
            // Merges consecutive points closer than the tolerance, editing the list in place. From
            // PrepareData's 2, scale below 0.1 gives 2×10×8=160, below 0.25 gives 16 and below 0.5
            // gives 12. Otherwise, more than 15000 points doubles it.
            List<PositionItem> coordinates = sr.CarCoordinates;
            if (scale < 0.1)
                tolerance *= 10;
            if (scale < 0.25)
                tolerance *= 8;
            else if (scale < 0.5)
                tolerance *= 6;
            else if (sr.CarCoordinates.Count > 15000)
                tolerance *= 2;

            // A close next point is removed and folded into coordinates[i] as a running average
            // weighted by n-1 earlier points. Stepping i back retests that point against its new
            // neighbour. Point 0 and the last point are never changed.
            double n = 1;
            for (int i = 1; i < coordinates.Count - 2; i++)
            {
                if (DataRecordBase.GetDistanceBetweenPoints(coordinates[i], coordinates[i + 1]) < tolerance)
                {
                    n++;
                    PositionItem p = coordinates[i + 1];
                    PositionItem p2 = coordinates[i];
                    coordinates.RemoveAt(i + 1);
                    coordinates[i].Value = new[]
                     {

                        (p2.Value[0] * (n-1) + p.Value[0]  ) / n,
                        (p2.Value[1] * (n-1) + p.Value[1]  ) / n,
                        (p2.Value[2] * (n-1) + p.Value[2]  ) / n
                    };
                    i = i - 1;
                }
                else
                {
                    n = 1;
                }
            }
        }

        /// <summary>
        /// For example, Scale 0.5 and MinValueX 40 give SCALE_FACTOR 2 and X_OFFSET -80.
        /// </summary>
        public ACSharedMemory.Models.Track.MapSettings GetMapSettings()
        {
            try
            {
                return new ACSharedMemory.Models.Track.MapSettings()
                {
                    WIDTH = MapWidth,
                    HEIGHT = MapHeight,
                    MARGIN = Margin,
                    SCALE_FACTOR = 1 / Scale,
                    X_OFFSET = (-1 * MinValueX) / Scale,
                    Z_OFFSET = (-1 * MinValueY) / Scale,
                    DRAWING_SIZE = 10
                };
            }
            catch
            {
                throw new MapException("An error occured while writing map ini file");
            }
        }

        /// <summary>
        /// Scales, then subtracts the minimum bound, so the leftmost point lands about Margin
        /// pixels in.
        /// </summary>
        public Point toScaledPoint(double[] i)
        {
            return new Point((i[0]) * Scale - MinValueX, (i[2]) * Scale - MinValueY);
        }

        /// <summary>
        /// Compares the direction from 20 points back (not before index 1) with the direction to 20
        /// points ahead (capped at the end). A turn above TurnAngleThreshold wins when
        /// HighlightTurns is set; otherwise odd sectors get AlternateSectorColor.
        /// </summary>
        protected System.Windows.Media.Color GetColor(int idx)
        {
            int mergeCardinality = 20;
            int beforePoints = mergeCardinality;
            int afterPoints = mergeCardinality;
            var evenSector = Data[idx].CurrentSector % 2 != 0;
            int startTurn = Math.Max(1, idx - beforePoints);
            int endTurn = Math.Min(Data.Count - 1, idx + afterPoints);
            if (Math.Abs(System.Windows.Vector.AngleBetween(ToVector(Data[startTurn], Data[idx]), ToVector(Data[idx], Data[endTurn]))) > TurnAngleThreshold && HighlightTurns)
            {
                return TurnColor;
            }
            if (!evenSector)
            {
                return TrackColor;
            }
            return AlternateSectorColor;
        }

        protected void PrepareData()
        {
            // Works on a clone because SimplifyMap edits the list and its items in place.
            simplifiedRecord = sourceRecord.Clone<DataRecordBase>();
            SimplifyMap(simplifiedRecord, 2, Scale);
            var minSector = simplifiedRecord.CarCoordinates.Min(i => i.CurrentSector);
            simplifiedRecord.CarCoordinates.ForEach(i => i.CurrentSector = i.CurrentSector - minSector);

            // CloseLoopPoints becomes 1 for near-identical ends or version 2 records; otherwise it
            // is (int)(20 / dist / 2) + 1, so dist 4 gives 3. Without a near loop, the earlier
            // value stays.
            var dist = DataRecordBase.GetDistanceBetweenPoints(Data.First(), Data.Last());
            if (dist < 40 && CloseLoop)
            {
                if (dist < 0.1 || sourceRecord.Version == 2)
                {
                    CloseLoopPoints = 1;
                }
                else
                {
                    CloseLoopPoints = (int)(20 / dist / 2) + 1;
                }

            }

            // For example, scaled X from 100 to 500 with Margin 50 gives MinValueX 50 and MapWidth
            // 500.
            MinValueX = (int)Data.Min(i => ScaleCoord(i.Value[0])) - Margin;
            MinValueY = (int)Data.Min(i => ScaleCoord(i.Value[2])) - Margin;
            MaxValueX = (int)Data.Max(i => ScaleCoord(i.Value[0])) + Margin;
            MaxValueY = (int)Data.Max(i => ScaleCoord(i.Value[2])) + Margin;
            MapWidth = (MaxValueX - MinValueX);
            MapHeight = (MaxValueY - MinValueY);
        }

        protected double ScaleCoord(double i)
        {
            return i * Scale;
        }

        protected Point toScaledPoint(PositionItem i)
        {
            return new Point((i.Value[0]) * Scale - MinValueX, (i.Value[2]) * Scale - MinValueY);
        }

        protected System.Windows.Vector ToVector(double[] data1, double[] data2)
        {
            return new System.Windows.Vector(data2[0] - data1[0], data2[2] - data1[2]);
        }

        protected System.Windows.Vector ToVector(PositionItem data1, PositionItem data2)
        {
            return new System.Windows.Vector(data2.Value[0] - data1.Value[0], data2.Value[2] - data1.Value[2]);
        }
    }
}
