/*
 * Chooses between two mappings: a 30-entry active list given to SimagicWheelDriver, and a 26-entry
 * inactive list given to SimagicBaseWheelDriver only when the first GetDevice returns null. Both
 * calls pass 2052 and 70, and ForceRefreshDelaySeconds is 2. ReConnectAttempts is null while
 * SimagicBaseWheelDriver reports a connected base, and 6 otherwise.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SimagicZeusFormulaSteeringWheelManager : LedsGenericManager<LanleLio.Interfaces.ILedButtonsDriver>
    {
        public override int ForceRefreshDelaySeconds => 2;
        public override int? ReConnectAttempts => SimagicBaseWheelDriver.IsBaseConnected()?null:6;
        public override LanleLio.Interfaces.ILedButtonsDriver GetDriver()
        {
            // Thirty ButtonGroupMaps with indexes 0 to 29; indexes 16 to 19 pass 12 and all others
            // pass 1.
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
                new ButtonGroupMap(8, 1),
                new ButtonGroupMap(9, 1),
                new ButtonGroupMap(10, 1),
                new ButtonGroupMap(11, 1),
                new ButtonGroupMap(12, 1),
                new ButtonGroupMap(13, 1),
                new ButtonGroupMap(14, 1),
                new ButtonGroupMap(15, 1),
                new ButtonGroupMap(16, 12),
                new ButtonGroupMap(17, 12),
                new ButtonGroupMap(18, 12),
                new ButtonGroupMap(19, 12),
                new ButtonGroupMap(20, 1),
                new ButtonGroupMap(21, 1),
                new ButtonGroupMap(22, 1),
                new ButtonGroupMap(23, 1),
                new ButtonGroupMap(24, 1),
                new ButtonGroupMap(25, 1),
                new ButtonGroupMap(26, 1),
                new ButtonGroupMap(27, 1),
                new ButtonGroupMap(28, 1),
                new ButtonGroupMap(29, 1)
            };
            // Groups 16 to 19 become ButtonEncoderPositionGroupMaps with third arguments 0 to 3
            // and fourth arguments 26 to 29, the indexes that appear as plain groups only in the
            // active list; with those left out this list has 26 entries.
            var inactiveDeviceMaps = new IMap[]
            {
                new ButtonGroupMap(0,1),
                new ButtonGroupMap(1,1),
                new ButtonGroupMap(2,1),
                new ButtonGroupMap(3,1),
                new ButtonGroupMap(4, 1),
                new ButtonGroupMap(5, 1),
                new ButtonGroupMap(6, 1),
                new ButtonGroupMap(7, 1),
                new ButtonGroupMap(8, 1),
                new ButtonGroupMap(9, 1),
                new ButtonGroupMap(10, 1),
                new ButtonGroupMap(11, 1),
                new ButtonGroupMap(12, 1),
                new ButtonGroupMap(13, 1),
                new ButtonGroupMap(14, 1),
                new ButtonGroupMap(15, 1),
                new ButtonEncoderPositionGroupMap(16, 12, 0,26),
                new ButtonEncoderPositionGroupMap(17, 12, 1,27),
                new ButtonEncoderPositionGroupMap(18, 12, 2,28),
                new ButtonEncoderPositionGroupMap(19, 12, 3,29),
                new ButtonGroupMap(20, 1),
                new ButtonGroupMap(21, 1),
                new ButtonGroupMap(22, 1),
                new ButtonGroupMap(23, 1),
                new ButtonGroupMap(24, 1),
                new ButtonGroupMap(25, 1)
            };
            // Four values 12 apart, starting at 16, the first group that passes 12 in the active
            // list: 16, 28, 40, 52; only the direct driver receives them.
            var rpmIndexes = new[] { 16, 28, 40, 52 };
            // Both arrays are built on every call, but the inactive PhysicalMapper is created only
            // when the ?? reaches its right side, where 5000 takes the place of rpmIndexes.
            return SimagicWheelDriver.GetDevice(new PhysicalMapper(activeDeviceMaps),2052, 70, rpmIndexes) ??
                   SimagicBaseWheelDriver.GetDevice(new PhysicalMapper(inactiveDeviceMaps), 2052, 70, 5000);
        }
    }
}
