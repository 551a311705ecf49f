/*
 * Maps each physical LED position to a color through an editable list of entries, one entry per
 * physical LED in list order. The constructor subscribes to the list's change event, so every
 * insert, removal or move renumbers PhysicalIdx to match the list position. GetColor reads the
 * entry at a position. While any entry is in test mode, only test entries light up, with a timed
 * color cycle; otherwise the entry's kind picks a section of the device state, whose color and
 * brightness are combined before ColorHelper reorders the channels.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;

namespace LanleLio.Mapper
{
    public class ConfigurablePhysicalMapper : MapperBase, IPhysicalMapper
    {
        public ConfigurablePhysicalMapper()
        {
            Map.CollectionChanged += Map_CollectionChanged;
        }

        private void Map_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Renumbering starts from zero on every change, so after removing the second of three
            // entries the remaining two get 0 and 1.
            int idx = 0;
            foreach (var i in Map)
            {
                i.PhysicalIdx = idx;
                idx++;
            }
        }

        public ObservableCollection<ConfigurableMap> Map { get; } = new ObservableCollection<ConfigurableMap>();

        public string GetString()
        {
            return string.Join(",\r\n", Map.Select(i => i.GetString()));
        }

        public Color GetColor(int physicalIdx, LedDeviceState state, bool ignoreBrightness = false)
        {
            // Indices at or past the end of Map give black.
            if (Map.Count > physicalIdx)
            {
                var map = Map[physicalIdx];
                // Test mode takes over the whole strip: while any entry is under test, every entry
                // that is not under test is black.
                if (Map.Any(i => i.Test))
                {
                    if (map.Test)
                    {
                        // Time since TestSince picks the color: under 500 ms red, 500 to 999 ms
                        // green, then blue for as long as Test stays set. For example, 700 ms
                        // gives green.
                        var msec = (DateTime.Now - map.TestSince).TotalMilliseconds;
                        if (msec < 500)
                        {
                            return ColorHelper.MixColors(map.ColorOrder, Color.Red);
                        }
                        else if (msec < 1000)
                        {
                            return ColorHelper.MixColors(map.ColorOrder, Color.Green);
                        }
                        else
                        {
                            return ColorHelper.MixColors(map.ColorOrder, Color.Blue);
                        }
                    }

                    return Color.Black;
                }

                // Brightness comes from the state section that matches the kind and is 1 when
                // state is null; kinds not listed here fall through to black.
                switch (map.MappingKind)
                {
                    case MappingKind.Led:
                        return ColorHelper.MixColors(map.ColorOrder, TaltaZa.ColorBrightness.ApplyBrightness(GetColor(state?.LedsState, map.LogicalIdx), state?.RpmBrightness ?? 1, HSLPreference));
                    case MappingKind.Button:
                        return ColorHelper.MixColors(map.ColorOrder, TaltaZa.ColorBrightness.ApplyBrightness(GetColor(state?.ButtonsState, map.LogicalIdx), state?.ButtonsBrightness ?? 1, HSLPreference));
                    case MappingKind.Encoder:
                        return ColorHelper.MixColors(map.ColorOrder, TaltaZa.ColorBrightness.ApplyBrightness(GetColor(state?.EncodersState, map.LogicalIdx), state?.EncodersBrightness ?? 1, HSLPreference));

                    case MappingKind.Matrix:
                        return ColorHelper.MixColors(map.ColorOrder, TaltaZa.ColorBrightness.ApplyBrightness(GetColor(state?.MatrixState, map.LogicalIdx), state?.MatrixBrightness ?? 1, HSLPreference));
                }
            }

            return Color.Black;
        }

        /// <summary>
        /// Never null; the value is the number of map entries.
        /// </summary>
        public int? GetPhysicalLedCount()
        {
            return Map.Count;
        }

        /// <summary>
        /// Delegates to the three-argument overload.
        /// </summary>
        public Color GetColor(int physicalIdx, LedDeviceState state, bool ignoreBrightness, int[] encoderPositions)
        {
            return GetColor(physicalIdx, state, ignoreBrightness);
        }
    }
}
