/*
 * Builds the LED and button driver for a Simagic wheel. The direct USB driver is tried first, and
 * the wheelbase-routed driver is built only if that GetDevice returns null. Both paths share the
 * product id and raw LED count but use different mappers, and AddTelemetryMaps appends the same
 * rev-bar ranges to each.
 */
using System.Collections.Generic;
using System.Linq;
using LanleLio;
using LanleLio.Core;
using LanleLio.Interfaces;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SimagicAlphaGtSteeringWheelManager : LedsGenericManager<ILedButtonsDriver>
    {
        private const int ProductId = 0x080F; // 2063 for Alpha GT
        private const int TelemetryLedCount = 21; // Rev bar
        private const int ButtonLedCount = 12; // Top 12 LEDs at 0-11

        private const int EncoderCount = 4;
        private const int EncoderPositionCount = 12;
        /// <summary>
        /// Not computed from the other constants, so editing any of them means updating this value
        /// by hand.
        /// </summary>
        private const int RawLedCount = 81; // 12 + (12 × 4) + 21 = 81 LEDs total


        public override int ForceRefreshDelaySeconds => 1;
        /// <summary>
        /// Returns null while SimagicBaseWheelDriver reports the base connected, and 6 otherwise.
        /// </summary>
        public override int? ReConnectAttempts => SimagicBaseWheelDriver.IsBaseConnected() ? null : 6;

        public override ILedButtonsDriver GetDriver()
        {
            int[] activeButtonCounts = Enumerable.Range(0, EncoderCount)
                        .Select(index => ButtonLedCount + index * EncoderPositionCount)
                        .ToArray(); // [12, 24, 36, 48] - starting indices after the 12 top LEDs

            // Try USB mode first (primary instance), fall back to base mode
            return SimagicWheelDriver.GetDevice(
                GetUsbMapper(),
                ProductId,
                RawLedCount,
                activeButtonCounts,
                ledOffset: 0,
                brightness: 1,
                maxLedMapToGroupForConsolidation: 4,
                decimation: 2
            ) ?? SimagicBaseWheelDriver.GetDevice(
                GetBaseThroughMapper(),
                ProductId,
                RawLedCount,
                timeoutMS: 5000
            );

        }

        private static IPhysicalMapper GetUsbMapper()
        {
            List<IMap> maps = new();

            // Top 12 LEDs (0-11) - mapped to buttons 0-11
            for (int i = 0; i < ButtonLedCount; i++)
            {
                maps.Add(new ButtonGroupMap(i, 1));
            }

            // 4 Encoder LED groups (12-59) - mapped to buttons 12-15
            for (int r = 0; r < EncoderCount; r++)
            {
                // Group index is 12 + r with twelve LEDs each, so the four groups span 48 LEDs
                // after the twelve single-LED buttons.
                maps.Add(new ButtonGroupMap(ButtonLedCount + r, EncoderPositionCount));
            }            

            AddTelemetryMaps(maps);
            // encoder index
            for (int i = 0; i < EncoderCount; i++)
            {
                // Buttons 16-19, one per encoder; the base mapper folds these into
                // ButtonEncoderPositionGroupMap instead.
                maps.Add(new ButtonMap(16 + i));
            }

            return new PhysicalMapper(maps.ToArray());
        }

        private static IPhysicalMapper GetBaseThroughMapper()
        {
            List<IMap> maps = new();

            // Top 12 LEDs (0-11) - with button mapping
            for (int i = 0; i < ButtonLedCount; i++)
            {
                maps.Add(new ButtonGroupMap(i, 1));
            }

            // 4 Encoder LED groups (12-59)
            for (int i = 0; i < EncoderCount; i++)
            {
                // Each encoder's LED group is bound to its encoder index and to button 16 + i; for
                // example, i = 1 gives group 13 and button 17.
                maps.Add(new ButtonEncoderPositionGroupMap(ButtonLedCount + i, EncoderPositionCount, encoderIndex: i, encoderButton: 16 + i));
            }

            AddTelemetryMaps(maps);

            return new PhysicalMapper(maps.ToArray());
        }

        private static void AddTelemetryMaps(List<IMap> maps)
        {
            // 21 LEDs for revbar
            maps.Add(new LedRangeMap(3, 15)); // rpm 3-17
            // Physical rev-bar order is shift lights 0-2, rpm 3-17, limiter 18-20, but the rpm
            // range is added to the list first.
            maps.Add(new LedRangeMap(0, 3)); // shiftlights 0-2
            maps.Add(new LedRangeMap(18, 3)); // limiter 18-20
        }
    }
}
