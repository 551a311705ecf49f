/*
 * Learns sector boundary positions per track by averaging sampled positions, and returns them in
 * index order with an extra sector at position 0 in front.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using TaltaZa.Extensions;

namespace ACSharedMemory
{
    internal class ACCSectorGuess
    {
        /// <summary>
        /// Private but serialized through JsonProperty; maps lowercased track name to sector index
        /// to averaged data.
        /// </summary>
        [JsonProperty]
        private Dictionary<string, Dictionary<int, SectorData>> Sectors = new Dictionary<string, Dictionary<int, SectorData>>();

        public void AddSample(string? trackname, int sectorIndex, double sectorPosition)
        {
            trackname = trackname?.ToLower() ?? "";
            var track = Sectors.GetOrAdd(trackname, () => new Dictionary<int, SectorData>());
            var sector = track.GetOrAdd(sectorIndex, () => new SectorData() { Index = sectorIndex });
            if (sector.Samples < 100)
            {
                // Running mean, e.g. 0.30 over 2 samples plus 0.36 gives (0.60+0.36)/3 = 0.32;
                // after 100 samples the position stays fixed.
                sector.Position = ((sector.Position * sector.Samples) + sectorPosition) / (sector.Samples + 1);
                sector.Samples++;
            }
        }

        public List<SectorData>? GetSectors(string? trackname)
        {
            trackname = trackname?.ToLower() ?? "";

            // TakeWhile stops at the first sector with fewer than 2 samples, dropping every later
            // one; an unknown track yields null.
            var sectors = Sectors?.GetValueOrDefault(trackname)
                ?.OrderBy(i => i.Key)
                ?.TakeWhile(i => i.Value.Samples >= 2)
                ?.Select(i => i.Value)
                ?.ToList();

            // Always put at least sector 1 at 0%
            if (sectors != null && sectors.Any())
            {
                sectors.Insert(0, new SectorData() { Index = 0, Position = 0 });
            }

            return sectors;
        }
    }
}
