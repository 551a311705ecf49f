/*
 * Builds the LED and button driver for a Simagic wheel with eight button LEDs, two twelve-position
 * encoder LED groups and a nine-LED rev bar. It tries the USB driver first and builds the
 * wheelbase-routed driver only when that returns null. Both mappers are written out literally
 * rather than built in loops.
 */
using LanleLio;
using LanleLio.Core;
using LanleLio.Interfaces;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SimagicKtmXbowGT2SteeringWheelManager : LedsGenericManager<ILedButtonsDriver>
    {
        private const int ProductId = 0x080B; // 2059 for KTM_XBOW_GT2
        /// <summary>
        /// Also used as the rev-bar LedRangeMap count in both mappers, so it covers LEDs 0-8.
        /// </summary>
        private const int TelemetryLedCount = 9; // Rev bar
        private const int ButtonLedCount = 8; // Top 8 LEDs at 0-7

        private const int EncoderCount = 2;
        private const int EncoderPositionCount = 12;
        /// <summary>
        /// Not derived from the other constants; update it by hand when they change.
        /// </summary>
        private const int RawLedCount = 41; // 8 + (12 × 2) + 9 = 41 LEDs total


        public override int ForceRefreshDelaySeconds => 1;
        public override int? ReConnectAttempts => SimagicBaseWheelDriver.IsBaseConnected() ? null : 6;

        public override ILedButtonsDriver GetDriver()
        {
            // In the four-encoder managers the entries are 12 + index × 12; here the pair is 8 and
            // 20, and 20 equals 8 + EncoderPositionCount.
            int[] activeButtonCounts = new[]
            {
                ButtonLedCount, // 8 LEDs - Top 8 LEDs (0-7)
                20,
            };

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
            // Single-LED groups 0-7 come first, then groups 8 and 9 of twelve LEDs each for the
            // encoders, then the rev bar. Plain buttons 10 and 11 come last and stand in for the
            // encoder buttons that the base mapper attaches to its groups.
            return new PhysicalMapper(
                new ButtonGroupMap(0, 1),           // LED 0
                new ButtonGroupMap(1, 1),           // LED 1
                new ButtonGroupMap(2, 1),           // LED 2
                new ButtonGroupMap(3, 1),           // LED 3
                new ButtonGroupMap(4, 1),           // LED 4
                new ButtonGroupMap(5, 1),           // LED 5
                new ButtonGroupMap(6, 1),           // LED 6
                new ButtonGroupMap(7, 1),           // LED 7

                new ButtonGroupMap(8, EncoderPositionCount),
                new ButtonGroupMap(9, EncoderPositionCount),


                new LedRangeMap(0, TelemetryLedCount),   // LED Rev bar

                new ButtonMap(10),                // Button 10
                new ButtonMap(11)                // Button 11
            );
        }

        private static IPhysicalMapper GetBaseThroughMapper()
        {
            // Same layout without the trailing buttons: encoder 0 is bound to group 8 and button
            // 10, and encoder 1 to group 9 and button 11.
            return new PhysicalMapper(
                new ButtonGroupMap(0, 1),           // LED 0
                new ButtonGroupMap(1, 1),           // LED 1
                new ButtonGroupMap(2, 1),           // LED 2
                new ButtonGroupMap(3, 1),           // LED 3
                new ButtonGroupMap(4, 1),           // LED 4
                new ButtonGroupMap(5, 1),           // LED 5
                new ButtonGroupMap(6, 1),           // LED 6
                new ButtonGroupMap(7, 1),           // LED 7

                new ButtonEncoderPositionGroupMap(8, EncoderPositionCount, encoderIndex: 0, encoderButton: 10),
                new ButtonEncoderPositionGroupMap(9, EncoderPositionCount, encoderIndex: 1, encoderButton: 11),

                new LedRangeMap(0, TelemetryLedCount)    // LED Rev bar (0-8)
            );
        }

    }
}
