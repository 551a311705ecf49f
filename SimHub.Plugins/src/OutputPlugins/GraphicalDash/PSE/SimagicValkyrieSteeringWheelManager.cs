/*
 * Obtains a driver through SimagicWheelDriver or, when that returns null, through
 * SimagicBaseWheelDriver, giving both the same mapping of eight button groups plus a LedRangeMap
 * of RpmLedCount. ReConnectAttempts is null while SimagicBaseWheelDriver reports a connected base
 * and 6 otherwise.
 */
using LanleLio;
using LanleLio.Mapper;
using LanleLio.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SimagicValkyrieSteeringWheelManager : LedsGenericManager<LanleLio.Interfaces.ILedButtonsDriver>
    {
        private const int ProductId = 2062;
        private const int RpmLedCount = 10;
        private const int ButtonLedCount = 8;
        /// <summary>
        /// Equals RpmLedCount plus ButtonLedCount (10 + 8 = 18) and is passed to both drivers.
        /// </summary>
        private const int RawLedCount = 18;

        public override int ForceRefreshDelaySeconds => 1;
        public override int? ReConnectAttempts => SimagicBaseWheelDriver.IsBaseConnected() ? null : 6;

        public override LanleLio.Interfaces.ILedButtonsDriver GetDriver()
        {
            // GetMapper runs once per attempt, so each driver gets its own PhysicalMapper; the
            // base call, made only on null, passes 5000 in place of the empty array and 0, 1, 4.
            return SimagicWheelDriver.GetDevice(GetMapper(), ProductId, RawLedCount, new int[0], 0, 1, 4) ??
                   SimagicBaseWheelDriver.GetDevice(GetMapper(), ProductId, RawLedCount, 5000);
        }

        /// <summary>
        /// Nine entries: ButtonGroupMap 0 to 7 each with 1, then LedRangeMap(0, RpmLedCount).
        /// </summary>
        private static IPhysicalMapper GetMapper()
        {
            return new PhysicalMapper(new IMap[]
            {
                new ButtonGroupMap(0, 1),
                new ButtonGroupMap(1, 1),
                new ButtonGroupMap(2, 1),
                new ButtonGroupMap(3, 1),
                new ButtonGroupMap(4, 1),
                new ButtonGroupMap(5, 1),
                new ButtonGroupMap(6, 1),
                new ButtonGroupMap(7, 1),
                new LedRangeMap(0, RpmLedCount)
            });
        }
    }
}
