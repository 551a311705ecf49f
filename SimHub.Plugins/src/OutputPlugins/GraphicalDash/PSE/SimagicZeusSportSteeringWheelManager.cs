/*
 * Picks a driver as the other Zeus managers do: a 13-entry active mapping for SimagicWheelDriver,
 * or, only when that returns null, an 11-entry inactive mapping for SimagicBaseWheelDriver. Both
 * pass 2055 and 47, and ReConnectAttempts follows SimagicBaseWheelDriver.IsBaseConnected.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SimagicZeusSportSteeringWheelManager : LedsGenericManager<LanleLio.Interfaces.ILedButtonsDriver>
    {
        public override int ForceRefreshDelaySeconds => 2;
        public override int? ReConnectAttempts => SimagicBaseWheelDriver.IsBaseConnected()?null:6;

        public override LanleLio.Interfaces.ILedButtonsDriver GetDriver()
        {
            // Groups 0 to 7 pass 1, groups 8 and 9 pass 12, then LedRangeMap(0, 15) and plain
            // ButtonMaps 10 and 11 close the list.
            var activeDeviceMaps = new IMap[]
            {
                new ButtonGroupMap(0, 1),
                new ButtonGroupMap(1, 1),
                new ButtonGroupMap(2, 1),
                new ButtonGroupMap(3, 1),
                new ButtonGroupMap(4, 1),
                new ButtonGroupMap(5, 1),
                new ButtonGroupMap(6, 1),
                new ButtonGroupMap(7, 1),
                new ButtonGroupMap(8, 12),
                new ButtonGroupMap(9, 12),
                new LedRangeMap(0, 15),
                new ButtonMap(10),
                new ButtonMap(11)
            };
            // Groups 8 and 9 become encoder position maps whose fourth arguments 10 and 11 are the
            // ButtonMap indexes of the active list, which are left out here.
            var inactiveDeviceMaps = new IMap[]
            {
                new ButtonGroupMap(0, 1),
                new ButtonGroupMap(1, 1),
                new ButtonGroupMap(2, 1),
                new ButtonGroupMap(3, 1),
                new ButtonGroupMap(4, 1),
                new ButtonGroupMap(5, 1),
                new ButtonGroupMap(6, 1),
                new ButtonGroupMap(7, 1),
                new ButtonEncoderPositionGroupMap(8, 12, 0, 10),
                new ButtonEncoderPositionGroupMap(9, 12, 1, 11),
                new LedRangeMap(0, 15)
            };
            // Two values 12 apart starting at 8, matching the two groups that pass 12: 8, 20.
            var rpmIndexes = new[] { 8, 20 };
            return SimagicWheelDriver.GetDevice(new PhysicalMapper(activeDeviceMaps), 2055, 47, rpmIndexes) ??
                   SimagicBaseWheelDriver.GetDevice(new PhysicalMapper(inactiveDeviceMaps), 2055, 47, 5000);
        }
    }
}
