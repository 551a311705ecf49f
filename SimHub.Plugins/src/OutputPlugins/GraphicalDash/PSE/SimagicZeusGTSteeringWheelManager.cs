/*
 * Picks a driver as the Formula manager does, with a 17-entry active mapping for
 * SimagicWheelDriver and a 14-entry inactive mapping for SimagicBaseWheelDriver, both passing 2054
 * and 61. The base call runs only if the direct one returns null.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SimagicZeusGTSteeringWheelManager : LedsGenericManager<LanleLio.Interfaces.ILedButtonsDriver>
    {
        public override int ForceRefreshDelaySeconds => 2;
        public override int? ReConnectAttempts => SimagicBaseWheelDriver.IsBaseConnected()?null:6;
        public override LanleLio.Interfaces.ILedButtonsDriver GetDriver()
        {

            // Groups 0 to 9 pass 1, groups 10 to 12 pass 12, a LedRangeMap(0, 15) sits between
            // groups 12 and 13, then groups 13 to 15 pass 1.
            var activeDeviceMaps = new IMap[]
            {
                new ButtonGroupMap(0,1),
                new ButtonGroupMap(1,1),
                new ButtonGroupMap(2,1),
                new ButtonGroupMap(3,1),
                new ButtonGroupMap(4,1),
                new ButtonGroupMap(5,1),
                new ButtonGroupMap(6,1),
                new ButtonGroupMap(7,1),
                new ButtonGroupMap(8,1),
                new ButtonGroupMap(9,1),
                new ButtonGroupMap(10,12),
                new ButtonGroupMap(11,12),
                new ButtonGroupMap(12,12),
                new LedRangeMap(0, 15),
                new ButtonGroupMap(13,1),
                new ButtonGroupMap(14,1),
                new ButtonGroupMap(15,1)
            };
            // Groups 10 to 12 become encoder position maps whose fourth arguments 13, 14, 15 are
            // the indexes found as plain groups only in the active list; the LedRangeMap moves to
            // the end.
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
                new ButtonGroupMap(8, 1),
                new ButtonGroupMap(9, 1), 
                new ButtonEncoderPositionGroupMap(10, 12, 0,13),
                new ButtonEncoderPositionGroupMap(11, 12, 1,14),
                new ButtonEncoderPositionGroupMap(12, 12, 2,15),
                new LedRangeMap(0, 15)
            };
            // Three values 12 apart starting at 10, matching the three groups that pass 12 in the
            // active list: 10, 22, 34.
            var rpmIndexes = new[] { 10, 22, 34 };
            // The base path passes 5000 where the direct path passes rpmIndexes.
            return SimagicWheelDriver.GetDevice(new PhysicalMapper(activeDeviceMaps),2054, 61, rpmIndexes) ??
                   SimagicBaseWheelDriver.GetDevice(new PhysicalMapper(inactiveDeviceMaps), 2054, 61, 5000);
        }
    }
}
