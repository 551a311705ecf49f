// Written for the GLCD map item: the recorded track map scaled for the screen and thinned to one
// point per "density" units, as a searchable tree whose entries link to the previous kept point; no file declared it.
using System.Collections.Generic;
using GameReaderCommon;
using KdTree;
using SimHub.Plugins.DataPlugins.PersistantTracker;

namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public class MapPrescaler
    {
        private DataRecord lastRecord;
        private double lastScale;
        private double lastDensity;
        private KdTree<double, TreeEntry> tree;

        /// <summary>
        /// The tree is rebuilt only when the map, the scale or the density changes.
        /// </summary>
        public KdTree<double, TreeEntry> GetTree(DataRecord record, double scale, double density)
        {
            if (tree != null && record == lastRecord && scale == lastScale && density == lastDensity)
            {
                return tree;
            }

            var result = new KdTree<double, TreeEntry>(3, new KdTree.Math.DoubleMath());
            TreeEntry previous = null;
            foreach (var item in record.CarCoordinates)
            {
                var scaled = new double[] { item.Value[0] * scale, item.Value[1] * scale, item.Value[2] * scale };
                if (previous != null && Distance(previous.Point.Value, scaled) < density)
                {
                    continue;
                }

                var entry = new TreeEntry { Point = new PositionItem { Key = item.Key, Value = scaled, TrackPositionPercent = item.TrackPositionPercent }, PreviousEntry = previous };
                if (previous != null)
                {
                    previous.NextEntry = entry;
                }

                result.Add(scaled, entry);
                previous = entry;
            }

            tree = result;
            lastRecord = record;
            lastScale = scale;
            lastDensity = density;
            return tree;
        }

        public static double Distance(double[] a, double[] b)
        {
            return DataRecord.Distance(a, b);
        }
    }
}
